/*
 * Enumerates game-state transitions and requests. Many states have a paired Quit member, such as
 * CoasterBuildingState and QuitCoasterBuildingState.
 */
namespace Evrivik.RCTM.GameState
{
	public enum GameStateEvent
	{
		/// <summary>
		/// Values are implicit and sequential from 0, so inserting a member shifts the numeric
		/// value of every member after it.
		/// </summary>
		CanOpenPark,
		ParkLoading,
		ParkBeingEntered,
		ParkEntered,
		ParkExited,
		NormalGameState,
		CleanUIGameState,
		EntityBuildingState,
		TerraformEditorState,
		CoasterBuildingState,
		QuitCoasterBuildingState,
		HeatmapsState,
		QuitHeatmapsState,
		ParkEditorModeState,
		QuitParkEditorModeState,
		OpenParkEntityEditorHUDView,
		CheckParkEntitiesConnections,
		ReloadParkRequested,
		ShouldReloadPark,
		ColorVariationState,
		QuitColorVariationState,
		ScreenShotState,
		QuitScreenShotState,
		DismissSelectionState,
		BlueprintSelectionState,
		QuitBlueprintSelectionState,
		ResetCoasterTrack,
		TradingFairLandmarkState,
		QuitTradingFairLandmarkState,
		HeliportLandmarkState,
		QuitHeliportLandmarkState,
		MiniGameState,
		QuitMiniGameState,
		ScenarioEndScreenshotState,
		CasinoLandmarkState,
		QuitCasinoLandmarkState,
		ParkEditorLoaded
	}
}
