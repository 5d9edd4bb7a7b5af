using System.Collections;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;

/// <summary>
/// Shared state of the celebrations: the FX manager that GameInit hands over, whether the game is
/// in its normal state (no editor, ceremony or visit), and the level-up ceremony.
/// </summary>
public static class CelebrationManager
{
	public static CelebrationFXManager celebrationFXManager;

	/// <summary>
	/// Follows the last GameStateEvent: true only in NormalGameState.
	/// </summary>
	public static bool IsInNormalGameState;

	/// <summary>
	/// True from PlayLevelUpCelebration until the level-up view is closed.
	/// </summary>
	public static bool levelUpCeremonyOngoing;

	/// <summary>
	/// Opens the level-up view, which shows the account's new level, and starts the shop's level pack
	/// (from its unlock level on). Nothing happens for zero or
	/// fewer levels, or while a ceremony is already on.
	/// </summary>
	public static void PlayLevelUpCelebration(int levels)
	{
		if (levels <= 0 || levelUpCeremonyOngoing)
		{
			return;
		}

		levelUpCeremonyOngoing = true;
		Shop.Instance.StartLevelPack();
		ViewManager.Instance.AddView(ViewEnum.LevelUpView, Account.Instance.PlayerLevel);
		CoroutineRunner.RunCoroutine(WaitForLevelUpViewClosed());
	}

	private static IEnumerator WaitForLevelUpViewClosed()
	{
		yield return null;
		while (ViewManager.Instance.IsActiveView(ViewEnum.LevelUpView))
		{
			yield return null;
		}
		levelUpCeremonyOngoing = false;
	}
}
