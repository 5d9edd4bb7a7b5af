/// <summary>
/// Event names for marketing and train station campaigns and for pausing the train.
/// </summary>
public enum CampaignBoostEvents
{
	OnMarketingCampaignStateChanged,
	OnCloseMarketingCampaignFeedBack,
	OnTrainStationCampaignStarted,
	OnTrainStationCampaignStopped,
	OnTrainShouldPause,
	OnTrainShouldResume
}
