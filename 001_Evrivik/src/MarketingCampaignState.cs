/// <summary>
/// Whether a marketing campaign is off, free or paid.
/// </summary>
public enum MarketingCampaignState
{
	None,
	Free,
	Paid
}
