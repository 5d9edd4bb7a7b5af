/*
 * Flattens the player's gifting records into serializable lists. Two string-to-string maps become
 * paired ID and date-time lists, and the per-friend reward counts become paired ID and count
 * lists. Entry i of each ID list belongs with entry i of its partner list, in the order the
 * dictionaries enumerate.
 */
using System.Collections.Generic;

using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.Social;

public class PlayerGiftingInfoSaveData : SaveData<PlayerGiftingInfo, PlayerGiftingInfoSaveData> 
{
    /// <summary>
    /// Paired by index with dateTimes; both are filled from mappingPlayerIDToDateTime.
    /// </summary>
    public List<string> playerID = new List<string>();
    public List<string> dateTimes = new List<string>();

    /// <summary>
    /// Paired by index; both are filled from mappingPlayerIDToDateTimeGifting.
    /// </summary>
    public List<string> playerIDGifting = new List<string>();
    public List<string> dateTimesGifting = new List<string>();

    public string visitRewardDateTime;
    public int nbOfRewardsReceivedTotal;

    /// <summary>
    /// Paired by index with nbOfRewardReceivedByFriend; both are filled from
    /// nbRewardReceivedByPlayerId.
    /// </summary>
    public List<string> visitedFriendID = new List<string>();
    public List<int> nbOfRewardReceivedByFriend = new List<int>();

    public bool hasReceivedVisitingCards;

    // Empty Constructor
    public PlayerGiftingInfoSaveData()
    {

    }

    public override string SAVE_PATH
    {
        get { return SaveManager.FILENAME_PLAYER_GIFTING_INFO_SAVE_DATA; }
    }

    public override bool SaveToPlayfab
    {
        get { return true; }
    }

    protected override PlayerGiftingInfoSaveData CompileSaveData(PlayerGiftingInfo playerGiftingInfoToSave)
    {
        // Both lists are cleared together so that the pair stays aligned after the loop appends.
        this.playerID.Clear();
        this.dateTimes.Clear();
        foreach (KeyValuePair<string, string> keyValue in playerGiftingInfoToSave.mappingPlayerIDToDateTime)
        {
            playerID.Add(keyValue.Key);
            dateTimes.Add(keyValue.Value);
        }

        playerIDGifting.Clear();
        dateTimesGifting.Clear();
        foreach (KeyValuePair<string, string> keyValue in playerGiftingInfoToSave.mappingPlayerIDToDateTimeGifting)
        {
            playerIDGifting.Add(keyValue.Key);
            dateTimesGifting.Add(keyValue.Value);
        }

        visitRewardDateTime = playerGiftingInfoToSave.visitRewardDateTime;
        nbOfRewardsReceivedTotal = playerGiftingInfoToSave.nbOfRewardsReceivedTotal;

        foreach (KeyValuePair<string, int> keyValue in playerGiftingInfoToSave.nbRewardReceivedByPlayerId)
        {
            visitedFriendID.Add(keyValue.Key);
            nbOfRewardReceivedByFriend.Add(keyValue.Value);
        }

        hasReceivedVisitingCards = playerGiftingInfoToSave.hasReceivedVisitingCards;

        return this;
    }

    public void ForceSave()
    {
        SaveManager.ForceSave<PlayerGiftingInfo, PlayerGiftingInfoSaveData>(this);
    }

}
