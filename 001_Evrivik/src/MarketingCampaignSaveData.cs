/*
 * Records the current marketing campaign state, whether the train-station campaign has been sent,
 * and the start time of each, with the times converted to strings. The record is stored under the
 * marketing file and sent to Playfab. ForceSave hands this record straight to SaveManager. Delete
 * removes the server copy and then the local file.
 */
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.Social;

public class MarketingCampaignSaveData : SaveData<MarketingCampaignsManager, MarketingCampaignSaveData>
{
    public MarketingCampaignState currentMarketingCampaign;
    public string marketingCampaignStartDateTime;
    public bool isTrainStationCampaignOn;
    public string trainStationStartDateTime;
    
    
    public override string SAVE_PATH => SaveManager.FILENAME_MARKETING;
    
    public override bool SaveToPlayfab => true;

    protected override MarketingCampaignSaveData CompileSaveData(MarketingCampaignsManager campaignToSave)
    {
        currentMarketingCampaign = campaignToSave.CurrentMarketingState;
        marketingCampaignStartDateTime = JsonUtilityX.DateTime2String(campaignToSave.MarketingCampaignStartDateTime);
        
        // The manager's IsTrainStationSent value is stored under the name
        // isTrainStationCampaignOn.
        isTrainStationCampaignOn = campaignToSave.IsTrainStationSent;
        trainStationStartDateTime = JsonUtilityX.DateTime2String(campaignToSave.TrainStationStartDateTime);
        
        return this;
    }
    
    public void ForceSave()
    {
        SaveManager.ForceSave<MarketingCampaignsManager, MarketingCampaignSaveData>(this);
    }

    /// <summary>
    /// Both deletions use the same SAVE_PATH, so the server copy and the local copy are removed
    /// together.
    /// </summary>
    public void Delete()
    {
        SocialPlatformsManager.Instance.DeleteDataFromServer(SAVE_PATH, false);
        SaveManager.DeleteFile(SAVE_PATH);
    }
}
