/// <summary>
/// Steps of the start-up loading, dispatched to the loading view.
/// </summary>
public enum LoadingEvents
{
	GameDataChecking,
	GameAssetsDownloading,
	AccountLoading,
	SaveGameLoading,
	PreparingParkHub,
	PreparingPark,
	ShouldShowTips
}
