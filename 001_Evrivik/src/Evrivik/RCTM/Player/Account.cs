using System;
using System.Collections.Generic;
using Copper.Utils;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Scenario;
using Evrivik.RCTM.UI;

namespace Evrivik.RCTM.Player
{
	/// <summary>
	/// The player's account: level and XP, VIP dates, unlocked fences and frames, scenario results
	/// and the flags of the one-time popups. Loaded and saved through AccountSaveData; every change
	/// made after LoadAccount is saved.
	/// </summary>
	public class Account
	{
		private static Account instance;

		public static Account Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new Account();
				}
				return instance;
			}
		}

		public bool isLoaded;

		private AccountSaveData saveData;

		private int playerLevel = 1;
		private int playerXP;
		private bool vip;
		private DateTime? vipPopup;
		private DateTime? vipCard;
		private DateTime? lastDailyRewardDateTime;
		private DateTime? lastVideoRewardDateTime;
		private bool dailyRewardVideoShown;
		private bool hasConnectedToFacebook;
		private bool hasConnectedToGamingNetwork;
		private bool hasAskedForPushNotifications;
		private bool hasDismissedNotifications;
		private bool hasRescheduledNotifPopup;
		private bool isParkStateParkEditorMode;
		private string lastAnnouncementTypeSeen;
		private int lastAnnouncementVersionSeen;
		private List<int> unlockedFences = new List<int>();
		private List<string> unlockedFrames = new List<string>();
		private int globalRank;
		private int localRank;
		private bool newFrameAvailable;
		private ScenarioManager.ScenarioType activeScenario = ScenarioManager.ScenarioType.None;
		private List<int> scenarioResults = new List<int>();
		private int unlockedScenariosNumber;
		private DateTime? scenarioResearchTimeDone;
		private List<string> scenarioCardsToGive = new List<string>();
		private bool scenarioPlayerLevelUp;
		private bool hasReceivedFirstHeart;
		private int nextProgressionPack;
		private DateTime? lastMainParkSessionPlayed;
		private DateTime? lastScenarioSessionPlayed;
		private int seasonalClaimedBracket;
		private string currentSeason;

		/// <summary>
		/// Price changes made for every entity of a kind, kept until the main park takes them over.
		/// </summary>
		public List<string> collectivePriceChangeEntitiesIds = new List<string>();

		private Account()
		{
		}

		public int PlayerLevel { get { return playerLevel; } set { playerLevel = value; Save(); } }
		/// <summary>XP earned inside the current level; it restarts from the rest at each level-up.</summary>
		public int PlayerXP { get { return playerXP; } }
		public bool VIP { get { return vip; } set { vip = value; Save(); } }
		public DateTime? VipPopup { get { return vipPopup; } set { vipPopup = value; Save(); } }
		public DateTime? VipCard { get { return vipCard; } set { vipCard = value; Save(); } }
		public DateTime? LastDailyRewardDateTime { get { return lastDailyRewardDateTime; } set { lastDailyRewardDateTime = value; Save(); } }
		public DateTime? LastVideoRewardDateTime { get { return lastVideoRewardDateTime; } set { lastVideoRewardDateTime = value; Save(); } }
		public bool DailyRewardVideoShown { get { return dailyRewardVideoShown; } set { dailyRewardVideoShown = value; Save(); } }
		public bool HasConnectedToFacebook { get { return hasConnectedToFacebook; } set { hasConnectedToFacebook = value; Save(); } }
		public bool HasConnectedToGamingNetwork { get { return hasConnectedToGamingNetwork; } set { hasConnectedToGamingNetwork = value; Save(); } }
		public bool HasAskedForPushNotifications { get { return hasAskedForPushNotifications; } set { hasAskedForPushNotifications = value; Save(); } }
		public bool HasDismissedNotifications { get { return hasDismissedNotifications; } set { hasDismissedNotifications = value; Save(); } }
		public bool HasRescheduledNotifPopup { get { return hasRescheduledNotifPopup; } set { hasRescheduledNotifPopup = value; Save(); } }
		public bool IsParkStateParkEditorMode { get { return isParkStateParkEditorMode; } set { isParkStateParkEditorMode = value; Save(); } }
		public int GlobalRank { get { return globalRank; } }
		public int LocalRank { get { return localRank; } }
		public bool NewFrameAvailable { get { return newFrameAvailable; } set { newFrameAvailable = value; Save(); } }
		public List<int> UnlockedFences { get { return unlockedFences; } }
		/// <summary>A copy: AccountSaveData clears its frame list before each refill.</summary>
		public List<string> UnlockedFrames { get { return new List<string>(unlockedFrames); } }
		public ScenarioManager.ScenarioType ActiveScenario { get { return activeScenario; } set { activeScenario = value; Save(); } }
		/// <summary>One entry a scenario, by scenario id: -1 while never finished, else the goals reached.</summary>
		public List<int> ScenarioResults { get { return scenarioResults; } }
		public int UnlockedScenariosNumber { get { return unlockedScenariosNumber; } }
		public DateTime? ScenarioResearchTimeDone { get { return scenarioResearchTimeDone; } set { scenarioResearchTimeDone = value; Save(); } }
		public List<string> ScenarioCardsToGive { get { return scenarioCardsToGive; } }
		public bool ScenarioPlayerLevelUp { get { return scenarioPlayerLevelUp; } set { scenarioPlayerLevelUp = value; Save(); } }
		public bool HasReceivedFirstHeart { get { return hasReceivedFirstHeart; } set { hasReceivedFirstHeart = value; Save(); } }
		public int NextProgressionPack { get { return nextProgressionPack; } set { nextProgressionPack = value; Save(); } }
		public DateTime? LastMainParkSessionPlayed { get { return lastMainParkSessionPlayed; } }
		public DateTime? LastScenarioSessionPlayed { get { return lastScenarioSessionPlayed; } }
		public int SeasonalClaimedBracket { get { return seasonalClaimedBracket; } set { seasonalClaimedBracket = value; Save(); } }
		public string CurrentSeason { get { return currentSeason; } set { currentSeason = value; Save(); } }

		/// <summary>
		/// Whether a change of the simulation calls for a compensation gift; the account keeps no
		/// such change, so it stays false.
		/// </summary>
		public bool ShouldGiftPlayerForSimulationChange { get; }

		/// <summary>
		/// Reads the saved account. With no saved account, a new one (level 1) is made and written.
		/// </summary>
		public void LoadAccount()
		{
			AccountSaveData data = SaveData<Account, AccountSaveData>.LoadSaveData();
			bool isNew = data == null;
			if (isNew)
			{
				data = new AccountSaveData();
			}

			playerLevel = Math.Max(1, data.playerLevel);
			playerXP = data.playerExperience;
			vip = data.VIP;
			vipPopup = JsonUtilityX.String2DateTime(data.VIPPopup);
			vipCard = JsonUtilityX.String2DateTime(data.VIPCard);
			lastDailyRewardDateTime = JsonUtilityX.String2DateTime(data.lastDailyRewardDateTime);
			lastVideoRewardDateTime = JsonUtilityX.String2DateTime(data.lastVideoRewardDateTime);
			dailyRewardVideoShown = data.dailyRewardVideoShown;
			hasConnectedToFacebook = data.hasConnectedToFacebook;
			hasConnectedToGamingNetwork = data.hasConnectedToGamingNetwork;
			hasAskedForPushNotifications = data.hasAskedForPushNotifications;
			hasDismissedNotifications = data.hasDismissedNotifications;
			hasRescheduledNotifPopup = data.hasRescheduledNotifPopup;
			isParkStateParkEditorMode = data.isParkStateParkEditorMode;
			lastAnnouncementTypeSeen = data.lastAnnouncementTypeShown;
			lastAnnouncementVersionSeen = data.lastAnnouncementVersionShown;

			// Fences come packed one char per entry, each value added to '0' (see AccountSaveData).
			unlockedFences = new List<int>();
			if (!string.IsNullOrEmpty(data.allUnlockedFencesID))
			{
				foreach (char fence in data.allUnlockedFencesID)
				{
					unlockedFences.Add(fence - '0');
				}
			}
			unlockedFrames = data.allUnlockedFramesID != null ? new List<string>(data.allUnlockedFramesID) : new List<string>();

			globalRank = data.globalRank;
			localRank = data.localRank;
			newFrameAvailable = data.newFrameAvailable;
			// AccountSaveData does not copy this list when it is refilled, so both share one list.
			if (data.collectivePriceChangeEntitiesIds == null)
			{
				data.collectivePriceChangeEntitiesIds = new List<string>();
			}
			collectivePriceChangeEntitiesIds = data.collectivePriceChangeEntitiesIds;

			activeScenario = data.activeScenario;
			scenarioResults = data.scenarioResults != null ? new List<int>(data.scenarioResults) : new List<int>();
			// Every scenario has an entry, -1 until it is first finished.
			int scenarioCount = Enum.GetValues(typeof(ScenarioManager.ScenarioType)).Length - 1;
			while (scenarioResults.Count < scenarioCount)
			{
				scenarioResults.Add(-1);
			}
			unlockedScenariosNumber = data.unlockedScenariosNumber;
			scenarioResearchTimeDone = JsonUtilityX.String2DateTime(data.scenarioResearchTimeDone);
			scenarioCardsToGive = data.scenarioCardsToGive != null ? new List<string>(data.scenarioCardsToGive) : new List<string>();
			scenarioPlayerLevelUp = data.scenarioPlayerLevelUp;
			hasReceivedFirstHeart = data.hasReceivedFirstHeart;
			nextProgressionPack = data.nextProgressionPack;
			lastMainParkSessionPlayed = JsonUtilityX.String2DateTime(data.lastMainParkSessionPlayed);
			lastScenarioSessionPlayed = JsonUtilityX.String2DateTime(data.lastScenarioSessionPlayed);
			seasonalClaimedBracket = data.seasonalClaimedBracket;
			currentSeason = data.currentSeason;

			saveData = data;
			isLoaded = true;

			if (isNew)
			{
				saveData.FillSaveDataObject(this);
				saveData.ForceSave();
			}
		}

		/// <summary>
		/// Writes the account through its save record. Nothing is written before LoadAccount, so
		/// the default values never overwrite a saved account.
		/// </summary>
		public void Save()
		{
			if (!isLoaded)
			{
				return;
			}
			saveData.FillSaveDataObject(this);
			saveData.Save();
		}

		/// <summary>
		/// Adds XP and levels up while the XP fills the current level, up to the last level of the
		/// table. A level-up is told with UIEvent.AddLevelEvent and the number of levels gained.
		/// </summary>
		public void AddXP(int xp)
		{
			playerXP += xp;
			int levelsGained = 0;
			int maxLevel = Evrivik.RCTM.Player.PlayerLevel.GetMaxPlayerLevel();
			while (playerLevel < maxLevel)
			{
				int xpNeeded = Evrivik.RCTM.Player.PlayerLevel.GetXpNeeded(playerLevel);
				if (xpNeeded <= 0 || playerXP < xpNeeded)
				{
					break;
				}
				playerXP -= xpNeeded;
				playerLevel++;
				levelsGained++;
			}
			Save();

			if (levelsGained > 0)
			{
				if (SystemManager.IsPlayingScenario())
				{
					scenarioPlayerLevelUp = true;
					Save();
				}
				EventSystem.Dispatch<UIEvent>(UIEvent.AddLevelEvent, levelsGained);
			}
		}

		/// <summary>
		/// True when adding this XP would fill the current level.
		/// </summary>
		public bool WillPlayerLevelUp(int xp)
		{
			if (playerLevel >= Evrivik.RCTM.Player.PlayerLevel.GetMaxPlayerLevel())
			{
				return false;
			}
			int xpNeeded = Evrivik.RCTM.Player.PlayerLevel.GetXpNeeded(playerLevel);
			return xpNeeded > 0 && playerXP + xp >= xpNeeded;
		}

		public bool IsFenceUnlocked(int fenceId)
		{
			return unlockedFences.Contains(fenceId);
		}

		public void AddUnlockedFence(int fenceId)
		{
			if (!unlockedFences.Contains(fenceId))
			{
				unlockedFences.Add(fenceId);
				Save();
			}
		}

		public bool IsFrameUnlocked(string frameId)
		{
			return unlockedFrames.Contains(frameId);
		}

		/// <summary>
		/// Returns false when the frame was already unlocked.
		/// </summary>
		public bool AddUnlockedFrame(string frameId)
		{
			if (unlockedFrames.Contains(frameId))
			{
				return false;
			}
			unlockedFrames.Add(frameId);
			Save();
			return true;
		}

		public string GetLastAnnouncementTypeSeen()
		{
			return lastAnnouncementTypeSeen;
		}

		public int GetLastAnnouncementVersionSeen()
		{
			return lastAnnouncementVersionSeen;
		}

		public void StoreLastSeenAnnouncement(Announcement announcement)
		{
			lastAnnouncementTypeSeen = announcement.GetAnnouncementType();
			lastAnnouncementVersionSeen = announcement.GetAnnouncementVersionNumber();
			Save();
		}

		public void SetNewRank(int newGlobalRank, int newLocalRank)
		{
			globalRank = newGlobalRank;
			localRank = newLocalRank;
			Save();
		}

		/// <summary>
		/// Stamps the current time as the last session of the park being played (main or scenario).
		/// </summary>
		public void SetLastSessionPlayed()
		{
			DateTime? now = TimeManager.Instance.GetDateTime();
			if (SystemManager.IsPlayingMainPark())
			{
				lastMainParkSessionPlayed = now;
			}
			else if (SystemManager.IsPlayingScenario())
			{
				lastScenarioSessionPlayed = now;
			}
			Save();
		}

		public void ResetCollectivePriceChangeEntitiesIds()
		{
			collectivePriceChangeEntitiesIds.Clear();
			Save();
		}

		public void AddUnlockedScenario()
		{
			unlockedScenariosNumber++;
			Save();
		}

		/// <summary>
		/// Keeps the best result of a scenario: a replay with fewer goals keeps the earlier result.
		/// </summary>
		public void AddNewScenarioResult(int scenarioId, int winningTier)
		{
			while (scenarioResults.Count <= scenarioId)
			{
				scenarioResults.Add(-1);
			}
			scenarioResults[scenarioId] = Math.Max(scenarioResults[scenarioId], winningTier);
			Save();
		}

		public void AddScenarioCardsToGive(List<string> cardIds)
		{
			foreach (string cardId in cardIds)
			{
				if (!scenarioCardsToGive.Contains(cardId))
				{
					scenarioCardsToGive.Add(cardId);
				}
			}
			Save();
		}

		public void ClearScenarioCardsToGive()
		{
			scenarioCardsToGive.Clear();
			Save();
		}
	}
}
