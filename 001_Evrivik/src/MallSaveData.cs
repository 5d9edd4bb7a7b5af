/*
 * Saves a Mall's cards, cost indexes, reroll cost index and its day and week end times, stored
 * under the mall file and also sent to Playfab. Delete removes both the server copy and the local
 * file.
 */
using System.Linq;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.Social;
using UnityEngine;

public class MallSaveData : SaveData<Mall, MallSaveData>
{
    public string[] cards;
    public int[] costIndexes;
    public int rerollCostIndexes = -1;
    public string dayEndsInTime;
    public string weekEndsInTime;
    
    public override string SAVE_PATH => SaveManager.FILENAME_MALL;
    
    public override bool SaveToPlayfab => true;

    protected override MallSaveData CompileSaveData(Mall mall)
    {
        // Null card or cost collections leave the previously compiled arrays in place.
        if (mall.cards != null) cards = mall.cards.ToArray();
        if (mall.costIndexes != null) costIndexes = mall.costIndexes.ToArray();
        rerollCostIndexes = mall.rerollCostIndexes;
        dayEndsInTime = JsonUtilityX.DateTime2String(mall.dayEndsInTime);
        weekEndsInTime = JsonUtilityX.DateTime2String(mall.weekEndsInTime);

        return this;
    }
    
    public void ForceSave()
    {
        SaveManager.ForceSave<Mall, MallSaveData>(this);
    }

    /// <summary>
    /// Asks the server to delete its copy under SAVE_PATH before deleting the local file of the
    /// same name.
    /// </summary>
    public void Delete()
    {
        SocialPlatformsManager.Instance.DeleteDataFromServer(SAVE_PATH, false);
        SaveManager.DeleteFile(SAVE_PATH);
    }
}
