/*
 * Keeps per-friend gift cooldowns, the times friends gifted this player, and visit-reward
 * counters, loading them from and writing them to a PlayerGiftingInfoSaveData record. Load must
 * run first, because the two Add methods close the game if it has not. Each cooldown is stored as
 * the serialized time of the last gift, and GetDelta adds the giftTimer hours to that time and
 * subtracts the current time. A positive delta means the cooldown is still running. Zero or less
 * means it has expired, and the entry is then blanked to an empty string. Save gathers the calls
 * made within one frame into a single write on the next frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Copper.Utils;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.L10N;

namespace Evrivik.RCTM.Social
{
	public class PlayerGiftingInfo
	{
		public const int MaximumGiftedPlayers = 25;
		public const int MaximumVisitRewards = 25;		
		/// <summary>
		/// Keys are friend PlayFab IDs. Values are the serialized time of the last gift sent to
		/// that friend, or empty once the cooldown has passed.
		/// </summary>
		public Dictionary<string, string> mappingPlayerIDToDateTime = new Dictionary<string, string>();		
		public Dictionary<string, string> mappingPlayerIDToDateTimeGifting = new Dictionary<string, string>();	
		public string visitRewardDateTime;
		public int nbOfRewardsReceivedTotal;
		public Dictionary<string, int> nbRewardReceivedByPlayerId = new Dictionary<string, int>();
		public bool hasReceivedVisitingCards;

		/// <summary>
		/// Scratch state reused by GetSmallestDelta on every call, so its contents only matter
		/// during that call.
		/// </summary>
		private TimeSpan smallestGiftedDelta;
		private List<TimeSpan> deltaToCompare = new List<TimeSpan>();

		private bool isLoaded;
		/// <summary>
		/// True while a LateSave coroutine is pending, which keeps a second one from being started.
		/// </summary>
		private bool needLateSave;
				
		public PlayerGiftingInfo()
		{
		}

		public void Load()
		{
			this.isLoaded = true;
			this.mappingPlayerIDToDateTime.Clear();
			this.nbRewardReceivedByPlayerId.Clear();
			this.mappingPlayerIDToDateTimeGifting.Clear();
			PlayerGiftingInfoSaveData playerGiftingInfoSaveData = SaveData<PlayerGiftingInfo, PlayerGiftingInfoSaveData>.LoadSaveData(false, null);
			if (playerGiftingInfoSaveData == null)
			{
				// With no stored record, the cleared dictionaries stay empty and a blank record is
				// written at once.
				playerGiftingInfoSaveData = new PlayerGiftingInfoSaveData();
				playerGiftingInfoSaveData.ForceSave();
			}
			else
			{
				bool hasExpiredEntries = false;
				TimeSpan? timeSpan = null;
				int i = 0;
				int playerCount = playerGiftingInfoSaveData.playerID.Count;
				// The save data holds parallel lists matched by index. Dictionary.Add throws if a
				// saved ID appears twice.
				while (i < playerCount)
				{
					string giftTime = playerGiftingInfoSaveData.dateTimes[i];
					timeSpan = this.GetDelta(JsonUtilityX.String2DateTime(giftTime));
					// A null delta, from no current clock time or no parsable stored time, keeps
					// the stored string unchanged.
					if (timeSpan.HasValue && timeSpan.Value.TotalSeconds <= 0.0)
					{
						giftTime = string.Empty;
						hasExpiredEntries = true;
					}
					this.mappingPlayerIDToDateTime.Add(playerGiftingInfoSaveData.playerID[i], giftTime);
					i++;
				}
				int j = 0;
				int giftingPlayerCount = playerGiftingInfoSaveData.playerIDGifting.Count;
				while (j < giftingPlayerCount)
				{
					this.mappingPlayerIDToDateTimeGifting.Add(playerGiftingInfoSaveData.playerIDGifting[j], playerGiftingInfoSaveData.dateTimesGifting[j]);
					j++;
				}
				int k = 0;
				int visitedFriendCount = playerGiftingInfoSaveData.visitedFriendID.Count;
				while (k < visitedFriendCount)
				{
					int rewardCount = playerGiftingInfoSaveData.nbOfRewardReceivedByFriend[k];
					this.nbRewardReceivedByPlayerId.Add(playerGiftingInfoSaveData.visitedFriendID[k], rewardCount);
					k++;
				}
				this.visitRewardDateTime = playerGiftingInfoSaveData.visitRewardDateTime;
				this.nbOfRewardsReceivedTotal = playerGiftingInfoSaveData.nbOfRewardsReceivedTotal;
				this.hasReceivedVisitingCards = playerGiftingInfoSaveData.hasReceivedVisitingCards;
				// Rewrites the save only when an expired entry was blanked, so the stored copy
				// matches memory.
				if (hasExpiredEntries)
				{
					this.Save();
				}
			}
		}

		public void Save()
		{
			// If Save is called three times in one frame, only the first call starts LateSave, and
			// one write follows.
			if (!this.needLateSave)
			{
				this.needLateSave = true;
				CoroutineRunner.RunCoroutine(this.LateSave());
			}
		}

		private IEnumerator LateSave()
		{
			yield return null;
			// This flag is checked again after the one-frame wait before writing the current
			// state.
			if (this.needLateSave)
			{
				this.needLateSave = false;
				SaveData<PlayerGiftingInfo, PlayerGiftingInfoSaveData>.CreateSaveDataObject(this).Save();
			}
			yield break;
		}

		public void AddPlayerGifted(string playerID, DateTime? dateTime)
		{
			if (!this.isLoaded)
			{
				SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString("error_save_before_load"), "PlayerGiftingInfo:AddPlayerGifted");
				return;
			}
			// Overwrites any earlier entry for this friend, which restarts the cooldown from the
			// given time.
			this.mappingPlayerIDToDateTime[playerID] = JsonUtilityX.DateTime2String(dateTime);
			this.Save();
		}

		public void AddGiftingPlayer(string playerID, DateTime? dateTime)
		{
			if (!this.isLoaded)
			{
				SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString("error_save_before_load"), "PlayerGiftingInfo:AddGiftingPlayer");
				return;
			}
			this.mappingPlayerIDToDateTimeGifting[playerID] = JsonUtilityX.DateTime2String(dateTime);
			this.Save();
		}

		public bool CanGiftPlayer(FriendInfo friendInfo)
		{
			if (friendInfo == null || friendInfo.PlayfabInfo == null || string.IsNullOrEmpty(friendInfo.PlayfabInfo.FriendPlayFabId))
			{
				return false;
			}
			string friendPlayFabId = friendInfo.PlayfabInfo.FriendPlayFabId;
			string giftTime;
			// A friend who was never gifted, or whose entry was already blanked, can be gifted.
			if (!this.mappingPlayerIDToDateTime.TryGetValue(friendPlayFabId, out giftTime) || giftTime == string.Empty)
			{
				return true;
			}
			DateTime? dateTime = JsonUtilityX.String2DateTime(giftTime);
			TimeSpan? delta = this.GetDelta(dateTime);
			// An expired cooldown is blanked and saved right away, without going through the
			// deferred Save.
			if (delta != null && delta.Value.TotalSeconds <= 0.0)
			{
				this.mappingPlayerIDToDateTime[friendPlayFabId] = string.Empty;
				giftTime = string.Empty;
				SaveData<PlayerGiftingInfo, PlayerGiftingInfoSaveData>.CreateSaveDataObject(this).Save();
			}
			// A null delta, where the clock or the stored time is unavailable, also allows
			// gifting.
			return delta == null || giftTime == string.Empty;
		}

		public bool HasReachedGiftingLimit()
		{
			// Fewer than 25 entries can never hold 25 running cooldowns, so the scan is skipped.
			if (this.mappingPlayerIDToDateTime.Count < 25)
			{
				return false;
			}
			int coolingCount = 0;
			foreach (KeyValuePair<string, string> keyValuePair in this.mappingPlayerIDToDateTime)
			{
				// GetValueOrDefault turns a null delta into zero, so such entries are not counted
				// as cooling.
				if (!(keyValuePair.Value == string.Empty) && this.GetDelta(JsonUtilityX.String2DateTime(keyValuePair.Value)).GetValueOrDefault().TotalSeconds > 0.0)
				{
					coolingCount++;
				}
			}
			return coolingCount >= 25;
		}

		public TimeSpan? GetDelta(DateTime? dateTime)
		{
			TimeSpan? result = null;
			DateTime? now = TimeManager.Instance.GetDateTime();
			if (now != null && dateTime != null)
			{
				// Example: a gift sent at 10:00 with giftTimer 24 gives a delta of 14 hours when
				// checked at 20:00 the same day.
				result = new TimeSpan?(dateTime.Value.AddHours((double)SocialInventoryManager.Instance.giftingData.giftTimer).Subtract(now.Value));
			}
			return result;
		}

		public TimeSpan? GetDelta(FriendInfo frendInfo)
		{
			if (frendInfo == null || frendInfo.PlayfabInfo == null || string.IsNullOrEmpty(frendInfo.PlayfabInfo.FriendPlayFabId))
			{
				return null;
			}
			string friendPlayFabId = frendInfo.PlayfabInfo.FriendPlayFabId;
			string giftTime;
			if (this.mappingPlayerIDToDateTime.TryGetValue(friendPlayFabId, out giftTime))
			{
				return this.GetDelta(JsonUtilityX.String2DateTime(giftTime));
			}
			return null;
		}

		public TimeSpan? GetGiftingDelta(FriendInfo friendInfo)
		{
			if (friendInfo != null && friendInfo.PlayfabInfo != null && !string.IsNullOrEmpty(friendInfo.PlayfabInfo.FriendPlayFabId))
			{
				string friendPlayFabId = friendInfo.PlayfabInfo.FriendPlayFabId;
				string giftingTime;
				this.mappingPlayerIDToDateTimeGifting.TryGetValue(friendPlayFabId, out giftingTime);
				if (!string.IsNullOrEmpty(giftingTime))
				{
					DateTime? dateTime = JsonUtilityX.String2DateTime(giftingTime);
					DateTime? now = TimeManager.Instance.GetDateTime();
					if (now != null)
					{
						TimeSpan? result = null;
						if (dateTime != null)
						{
							// Elapsed time since the friend's gift. It grows over time, unlike the
							// countdown from GetDelta.
							result = new TimeSpan?(now.Value.Subtract(dateTime.Value));
						}
						return result;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the shortest remaining cooldown among non-empty entries. Expired entries not yet
		/// blanked give zero or negative values, and null means no entry had a usable delta.
		/// </summary>
		public TimeSpan? GetSmallestDelta()
		{
			this.deltaToCompare.Clear();
			foreach (KeyValuePair<string, string> keyValuePair in this.mappingPlayerIDToDateTime)
			{
				if (keyValuePair.Value != string.Empty)
				{
					TimeSpan? delta = this.GetDelta(JsonUtilityX.String2DateTime(this.mappingPlayerIDToDateTime[keyValuePair.Key]));
					if (delta != null) { this.deltaToCompare.Add(delta.Value); }
				}
			}
			if (this.deltaToCompare.Count > 0)
			{
				this.smallestGiftedDelta = this.deltaToCompare[0];
				int i = 0;
				int count = this.deltaToCompare.Count;
				while (i < count)
				{
					TimeSpan timeSpan = this.deltaToCompare[i];
					if (timeSpan.CompareTo(this.smallestGiftedDelta) < 0)
					{
						this.smallestGiftedDelta = timeSpan;
					}
					i++;
				}
				return new TimeSpan?(this.smallestGiftedDelta);
			}
			return null;
		}

		public TimeSpan? GetTimerTotalTime()
		{
			// The giftTimer value is in hours and goes through minutes. For example, 24 becomes
			// 1440 minutes, which is 24 hours.
			return new TimeSpan?(TimeSpan.FromMinutes((double)(SocialInventoryManager.Instance.giftingData.giftTimer * 60)));
		}

		/// <summary>
		/// Only the in-memory state is cleared. The change is stored only when Save is called
		/// later.
		/// </summary>
		public void ResetVisitingRewards()
		{
			this.visitRewardDateTime = string.Empty;
			this.nbOfRewardsReceivedTotal = 0;
			this.nbRewardReceivedByPlayerId.Clear();
			this.hasReceivedVisitingCards = false;
		}
	}
}
