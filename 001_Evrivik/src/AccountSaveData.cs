/*
 * Flattens the player's Account into a serializable snapshot: CompileSaveData copies account
 * values into this object's public fields and returns the same instance. DateTime values become
 * strings through JsonUtilityX.DateTime2String, and the unlocked fence numbers become one
 * character string. The overridden properties route the snapshot to the account file under
 * SaveManager and mark it for PlayFab saving and as shared, and ForceSave hands the instance to
 * SaveManager.ForceSave.
 */
using System.Collections.Generic;
using System.Text;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Scenario;

public class AccountSaveData : SaveData<Account, AccountSaveData> {
	public int playerLevel;

	public bool VIP;
	public string VIPPopup;
	public string VIPCard;

	public int playerExperience;
	/// <summary>
	/// Timestamps such as this one are held as strings produced by JsonUtilityX.DateTime2String
	/// rather than as DateTime values.
	/// </summary>
	public string lastDailyRewardDateTime;
	public string lastVideoRewardDateTime;
	public bool dailyRewardVideoShown;

	public bool hasConnectedToFacebook;
	public bool hasConnectedToGamingNetwork;

	public bool hasAskedForPushNotifications;
	public bool hasDismissedNotifications;
	public bool hasRescheduledNotifPopup;

	public bool isParkStateParkEditorMode;

	public string lastAnnouncementTypeShown;
	public int lastAnnouncementVersionShown;

	/// <summary>
	/// One character per unlocked fence, built in CompileSaveData; see the encoding there.
	/// </summary>
	public string allUnlockedFencesID;
	public List<string> allUnlockedFramesID = new List<string>();

	public int globalRank;
	public int localRank;

	public bool newFrameAvailable;

	public List<string> collectivePriceChangeEntitiesIds;

	/// <summary>
	/// These initial values (no active scenario, three unlocked scenarios) hold only until
	/// CompileSaveData overwrites them from the account.
	/// </summary>
	public ScenarioManager.ScenarioType activeScenario = ScenarioManager.ScenarioType.None;
	public List<int> scenarioResults = new List<int>();
	public int unlockedScenariosNumber = 3;
	public string scenarioResearchTimeDone;
	public List<string> scenarioCardsToGive = new List<string>();
	public bool scenarioPlayerLevelUp;

	public bool hasReceivedFirstHeart;

	public int nextProgressionPack;

	public string lastMainParkSessionPlayed;
	public string lastScenarioSessionPlayed;

	public int seasonalClaimedBracket;
	public string currentSeason;

	public override string SAVE_PATH {
		get { return SaveManager.FILENAME_ACCOUNT; }
	}

	public override bool SaveToPlayfab {
		get { return true; }
	}

	public override bool IsShared {
		get { return true; }
	}

	/// <summary>
	/// Reads the account and overwrites the matching fields in place, so those fields reflect the
	/// account only as of this call; the instance itself is returned rather than a new copy.
	/// </summary>
	protected override AccountSaveData CompileSaveData(Account accountToSave) {
		allUnlockedFramesID.Clear();

		playerLevel = accountToSave.PlayerLevel;

		VIP = accountToSave.VIP;
		VIPPopup = JsonUtilityX.DateTime2String(accountToSave.VipPopup);
		VIPCard = JsonUtilityX.DateTime2String(accountToSave.VipCard);

		playerExperience = accountToSave.PlayerXP;
		lastDailyRewardDateTime = JsonUtilityX.DateTime2String(accountToSave.LastDailyRewardDateTime);
		lastVideoRewardDateTime = JsonUtilityX.DateTime2String(accountToSave.LastVideoRewardDateTime);
		dailyRewardVideoShown = accountToSave.DailyRewardVideoShown;

		hasConnectedToFacebook = accountToSave.HasConnectedToFacebook;
		hasConnectedToGamingNetwork = accountToSave.HasConnectedToGamingNetwork;

		hasAskedForPushNotifications = accountToSave.HasAskedForPushNotifications;
		hasDismissedNotifications = accountToSave.HasDismissedNotifications;
		hasRescheduledNotifPopup = accountToSave.HasRescheduledNotifPopup;

		isParkStateParkEditorMode = accountToSave.IsParkStateParkEditorMode;

		lastAnnouncementTypeShown = accountToSave.GetLastAnnouncementTypeSeen();
		lastAnnouncementVersionShown = accountToSave.GetLastAnnouncementVersionSeen();

		globalRank = accountToSave.GlobalRank;
		localRank = accountToSave.LocalRank;

		allUnlockedFramesID = accountToSave.UnlockedFrames;

		newFrameAvailable = accountToSave.NewFrameAvailable;

		scenarioResults = accountToSave.ScenarioResults;
		unlockedScenariosNumber = accountToSave.UnlockedScenariosNumber;

		StringBuilder stringBuilder = new StringBuilder();
		List<int> unlockedFences = accountToSave.UnlockedFences;
		// Each fence number is shifted by the character '0' and stored as one char, so [1, 3, 7]
		// becomes "137"; a number of 10 or more falls outside the digit range, e.g. 12 becomes
		// '<'.
		for(int i = 0, length = unlockedFences.Count; i < length; i++) {
			stringBuilder.Append((char)(unlockedFences[i] + '0'));
		}
		allUnlockedFencesID = stringBuilder.ToString();

		activeScenario = accountToSave.ActiveScenario;
		scenarioResearchTimeDone = JsonUtilityX.DateTime2String(accountToSave.ScenarioResearchTimeDone);
		scenarioCardsToGive = accountToSave.ScenarioCardsToGive;
		scenarioPlayerLevelUp = accountToSave.ScenarioPlayerLevelUp;

		hasReceivedFirstHeart = accountToSave.HasReceivedFirstHeart;

		nextProgressionPack = accountToSave.NextProgressionPack;
		
		lastMainParkSessionPlayed = JsonUtilityX.DateTime2String(accountToSave.LastMainParkSessionPlayed);
		lastScenarioSessionPlayed = JsonUtilityX.DateTime2String(accountToSave.LastScenarioSessionPlayed);

		seasonalClaimedBracket = accountToSave.SeasonalClaimedBracket;
		currentSeason = accountToSave.CurrentSeason;

		return this;
	}
	
	/// <summary>
	/// Passes this snapshot to SaveManager.ForceSave as it stands; nothing here recompiles it, so
	/// its fields hold whatever the last CompileSaveData call set.
	/// </summary>
	public void ForceSave() {
		SaveManager.ForceSave(this);
	}
}
