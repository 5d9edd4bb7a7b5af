/*
 * Holds one scenario's configuration and tracks its three tiered goals. The constructor copies a
 * ScenarioData record. SetGoalCriteria then turns its parallel criteria, value and second-value
 * arrays into three ScenarioGoal entries. SetGoalReward resolves reward IDs into per-goal lists
 * plus a final completion list; it must run second because its array is sized from the goal count.
 * Once monitoring starts, a coroutine calls UpdateGoalStatus every second, which asks the derived
 * class to evaluate each unfinished goal, usually through the protected Check methods; these
 * measure the park, store progress, and save and refresh the goal view when a value changes.
 */
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.IAP;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Views;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Evrivik.RCTM.Scenario
{
	/// <summary>
	/// One measurable condition of a goal, built from one index of the scenario's parallel criteria
	/// arrays and updated in place as progress is measured.
	/// </summary>
	[Serializable]
	public class GoalCriteria
	{
		/// <summary>
		/// String hash code of the criteria name, such as the hash of "RidesCount"; compare it only
		/// against hashes computed the same way.
		/// </summary>
		public int criteriaHash;

		public int goal;

		/// <summary>
		/// Per-item threshold used by the checks that filter entities, such as the average
		/// satisfaction a ride must reach, or the nausea it must stay under, to be counted.
		/// </summary>
		public int secondGoal;

		/// <summary>
		/// Last measured value; the Check methods overwrite it and save only when it differs, and
		/// ResetGoalCriteria sets it back to 0.
		/// </summary>
		public int goalProgress;

		/// <summary>
		/// True when the criteria name contains "Below", as with "FoodBelow", where the check
		/// completes at or under the goal instead of at or over it.
		/// </summary>
		public bool isBelowGoal;
	}

	/// <summary>
	/// Derived scenarios supply the level size and the per-goal evaluation in
	/// UpdateGoalCriteriaStatus; everything else about goals and rewards is handled here.
	/// </summary>
	public abstract class Scenario
	{
		public struct Reward
		{
			public string rewardID;

			public RewardTypeEnum type;

			public int value;

			public string[] card;
		}

		public enum Status
		{
			Idle,
			InProgress,
			Completed
		}

		/// <summary>
		/// NeverPlayed is -1 so the remaining tiers count up from None at 0 to Gold at 3.
		/// </summary>
		public enum ScenarioGoalTier
		{
			NeverPlayed = -1,
			None,
			Bronze,
			Silver,
			Gold
		}

		/// <summary>
		/// Only InProgress goals are re-evaluated by UpdateGoalStatus; Claimed marks are restored
		/// from the account's saved results by SetPreviousGoalStatus.
		/// </summary>
		public enum ScenarioGoalStatus
		{
			InProgress,
			Completed,
			Claimed
		}

		/// <summary>
		/// Three goals after SetGoalCriteria, in tier order: index 0 for goal 1 up to index 2 for
		/// goal 3.
		/// </summary>
		public List<ScenarioGoal> listOfScenarioGoal;

		/// <summary>
		/// One reward list per goal followed by one extra list at the last index for the completion
		/// rewards; with three goals the array has four entries.
		/// </summary>
		public List<Reward>[] listOfScenarioRewards;

		protected DateTime? startTime;

		public string[] CompletionReward;

		public bool starting;

		/// <summary>
		/// Must be assigned before IsLandmarkAvailable is called; nothing in this class assigns it.
		/// </summary>
		protected List<LandmarksIconMarkerManager.LandmarksMarker> listOfAvailableLandmarks;

		protected bool forceFreeRides;

		private static readonly string BelowKey = "Below";

		/// <summary>
		/// Protected defaults exposed through read-only properties; a derived scenario can change
		/// them to alter the park rules it applies.
		/// </summary>
		protected bool canChangeEntitiesPrice = true;

		protected int limitedPathAmount = -1;

		/// <summary>
		/// Stays -1 until something changes it; while negative, CheckGatherCoinsCompleted neither
		/// completes nor records progress.
		/// </summary>
		protected int coinsGatheredAmount = -1;

		/// <summary>
		/// Fetched lazily by the HUD-based checks, so the view manager is queried only until a view
		/// is found.
		/// </summary>
		protected MainHUDView mainHudView;

		/// <summary>
		/// Loop flag for the Update coroutine; clearing it ends the loop after the current
		/// one-second wait.
		/// </summary>
		private bool monitoringGoal;

		/// <summary>
		/// Kept so the coroutine can be stopped and so StartGoalMonitoring never starts a second
		/// one.
		/// </summary>
		private IEnumerator monitoringGoalCoroutine;

		/// <summary>
		/// A single wait object reused by every loop iteration rather than allocating one per
		/// second.
		/// </summary>
		private WaitForSeconds updateWait = new WaitForSeconds(1f);

		/// <summary>
		/// Copies the raw arrays first, then builds goals before rewards, since SetGoalReward sizes
		/// its array from listOfScenarioGoal.Count.
		/// </summary>
		public Scenario(ScenarioData scenarioData)
		{
			IdentificationName = scenarioData.identificationName;
			ScenarioLayout = scenarioData.layout;
			StartingCardSet = scenarioData.startingCardSet;
			Duration = scenarioData.duration;
			Twist = scenarioData.twist;
			TwistValue = scenarioData.twistValue;
			CompletionReward = scenarioData.completionReward;
			IsIn = scenarioData.isIn;
			LocDescID = scenarioData.locDescID;
			LocExtendedDescID = scenarioData.locExtendedDescID;
			LocNameID = scenarioData.locNameID;
			Seasonal = scenarioData.seasonal;
			Goal1Criterias = scenarioData.goal1Criteria;
			Goal2Criterias = scenarioData.goal2Criteria;
			Goal3Criterias = scenarioData.goal3Criteria;
			Goal1Values = scenarioData.goal1Value;
			Goal2Values = scenarioData.goal2Value;
			Goal3Values = scenarioData.goal3Value;
			Goal1SecondValues = scenarioData.goal1SecondValue;
			Goal2SecondValues = scenarioData.goal2SecondValue;
			Goal3SecondValues = scenarioData.goal3SecondValue;
			Goal1Rewards = scenarioData.rewardGoal1;
			Goal2Rewards = scenarioData.rewardGoal2;
			Goal3Rewards = scenarioData.rewardGoal3;
			SetGoalCriteria(scenarioData);
			SetGoalReward(scenarioData);
		}

		/// <summary>
		/// UpdateGoalStatus reads goalStatus right after this call to detect a completion;
		/// isPreviousCompleted tells whether the lower tier is already Completed or Claimed.
		/// </summary>
		public abstract void UpdateGoalCriteriaStatus(ScenarioGoal scenarioGoal, bool isPreviousCompleted);

		public abstract int GetLevelWidth();

		public abstract int GetLevelHeight();

		public DateTime? StartTime
		{
			get
			{
				return startTime;
			}
			set
			{
				if (startTime != value)
				{
					startTime = value;
				}
			}
		}

		public bool IsIn { get; set; }

		public string IdentificationName { get; set; }

		public string LocNameID { get; set; }

		public string LocDescID { get; set; }

		public string LocExtendedDescID { get; set; }

		public string Seasonal { get; set; }

		public int Duration { get; set; }

		public string ScenarioLayout { get; set; }

		public string StartingCardSet { get; set; }

		public string[] Twist { get; set; }

		public int[] TwistValue { get; set; }

		public string[] Goal1Criterias { get; set; }

		public string[] Goal2Criterias { get; set; }

		public string[] Goal3Criterias { get; set; }

		public int[] Goal1Values { get; set; }

		public int[] Goal2Values { get; set; }

		public int[] Goal3Values { get; set; }

		public int[] Goal1SecondValues { get; set; }

		public int[] Goal2SecondValues { get; set; }

		public int[] Goal3SecondValues { get; set; }

		public string[] Goal1Rewards { get; set; }

		public string[] Goal2Rewards { get; set; }

		public string[] Goal3Rewards { get; set; }

		public Status CurrentStatus { get; set; }

		public int CoinsGatheredAmount
		{
			get
			{
				return coinsGatheredAmount;
			}
		}

		/// <summary>
		/// Replaces any earlier goal list and always creates three goals, even for an empty
		/// criteria array. The value arrays are indexed with the criteria index, so each must be at
		/// least as long as its criteria array. Example: goal1Criteria ["PeepCount","FoodBelow"]
		/// with values [500,20] gives two criteria, the second with isBelowGoal true.
		/// </summary>
		public void SetGoalCriteria(ScenarioData scenarioData)
		{
			listOfScenarioGoal = new List<ScenarioGoal>();
			ScenarioGoal scenarioGoal = new ScenarioGoal();
			scenarioGoal.listOfGoalCriteria = new List<GoalCriteria>();
			listOfScenarioGoal.Add(scenarioGoal);
			for (int i = 0; i < scenarioData.goal1Criteria.Length; i++)
			{
				GoalCriteria goalCriteria = new GoalCriteria();
				goalCriteria.criteriaHash = scenarioData.goal1Criteria[i].GetHashCode();
				goalCriteria.goal = scenarioData.goal1Value[i];
				goalCriteria.secondGoal = scenarioData.goal1SecondValue[i];
				goalCriteria.isBelowGoal = scenarioData.goal1Criteria[i].Contains(BelowKey);
				scenarioGoal.listOfGoalCriteria.Add(goalCriteria);
			}
			scenarioGoal = new ScenarioGoal();
			scenarioGoal.listOfGoalCriteria = new List<GoalCriteria>();
			listOfScenarioGoal.Add(scenarioGoal);
			for (int j = 0; j < scenarioData.goal2Criteria.Length; j++)
			{
				GoalCriteria goalCriteria = new GoalCriteria();
				goalCriteria.criteriaHash = scenarioData.goal2Criteria[j].GetHashCode();
				goalCriteria.goal = scenarioData.goal2Value[j];
				goalCriteria.secondGoal = scenarioData.goal2SecondValue[j];
				goalCriteria.isBelowGoal = scenarioData.goal2Criteria[j].Contains(BelowKey);
				scenarioGoal.listOfGoalCriteria.Add(goalCriteria);
			}
			scenarioGoal = new ScenarioGoal();
			scenarioGoal.listOfGoalCriteria = new List<GoalCriteria>();
			listOfScenarioGoal.Add(scenarioGoal);
			for (int k = 0; k < scenarioData.goal3Criteria.Length; k++)
			{
				GoalCriteria goalCriteria = new GoalCriteria();
				goalCriteria.criteriaHash = scenarioData.goal3Criteria[k].GetHashCode();
				goalCriteria.goal = scenarioData.goal3Value[k];
				goalCriteria.secondGoal = scenarioData.goal3SecondValue[k];
				goalCriteria.isBelowGoal = scenarioData.goal3Criteria[k].Contains(BelowKey);
				scenarioGoal.listOfGoalCriteria.Add(goalCriteria);
			}
		}

		/// <summary>
		/// Puts every goal back to InProgress and zeroes its progress, including goals that were
		/// Claimed.
		/// </summary>
		private void ResetGoalCriteria()
		{
			foreach (ScenarioGoal scenarioGoal in listOfScenarioGoal)
			{
				scenarioGoal.goalStatus = ScenarioGoalStatus.InProgress;
				foreach (GoalCriteria goalCriteria in scenarioGoal.listOfGoalCriteria)
				{
					goalCriteria.goalProgress = 0;
				}
			}
		}

		/// <summary>
		/// Slots 0 and 1 read goal 1 and goal 2 reward IDs and every later slot reads goal 3's;
		/// each ID is looked up in the reward database and its four fields are copied into a
		/// Reward.
		/// </summary>
		public void SetGoalReward(ScenarioData scenarioData)
		{
			listOfScenarioRewards = new List<Reward>[listOfScenarioGoal.Count + 1];
			int slot = 0;
			while (slot < listOfScenarioGoal.Count)
			{
				string[] rewardIDs;
				switch (slot)
				{
				case 0:
					rewardIDs = scenarioData.rewardGoal1;
					break;
				case 1:
					rewardIDs = scenarioData.rewardGoal2;
					break;
				default:
					rewardIDs = scenarioData.rewardGoal3;
					break;
				}
				listOfScenarioRewards[slot] = new List<Reward>();
				for (int i = 0; i < rewardIDs.Length; i++)
				{
					RewardData rewardData = RewardDatabase.GetRewardDataByID(rewardIDs[i]);
					Reward reward = default(Reward);
					reward.rewardID = rewardData.rewardID;
					reward.type = rewardData.type;
					reward.value = rewardData.value;
					reward.card = rewardData.card;
					listOfScenarioRewards[slot].Add(reward);
				}
				slot++;
			}
			// The extra last slot, beyond the goals, holds the scenario completion rewards.
			slot = listOfScenarioRewards.Length - 1;
			listOfScenarioRewards[slot] = new List<Reward>();
			int j = 0;
			for (int completionRewardCount = scenarioData.completionReward.Length; j < completionRewardCount; j++)
			{
				RewardData rewardData = RewardDatabase.GetRewardDataByID(scenarioData.completionReward[j]);
				Reward reward = default(Reward);
				reward.rewardID = rewardData.rewardID;
				reward.type = rewardData.type;
				reward.value = rewardData.value;
				reward.card = rewardData.card;
				listOfScenarioRewards[slot].Add(reward);
			}
		}

		/// <summary>
		/// The account stores, per scenario index, a count of claimed tiers, and that many goals
		/// from the front are marked Claimed: a stored 2 marks goals 0 and 1 and leaves goal 2
		/// untouched. An index past the stored results counts as 0, and a stored count must not
		/// exceed the number of goals.
		/// </summary>
		public void SetPreviousGoalStatus(int scenarioIndex)
		{
			int claimedTierCount = 0;
			if (Account.Instance.ScenarioResults.Count > scenarioIndex)
			{
				claimedTierCount = Account.Instance.ScenarioResults[scenarioIndex];
			}
			if (claimedTierCount > 0)
			{
				for (int i = 0; i < claimedTierCount; i++)
				{
					listOfScenarioGoal[i].goalStatus = ScenarioGoalStatus.Claimed;
				}
			}
		}

		/// <summary>
		/// Matches twist names by string hash and returns the TwistValue at the same index for the
		/// first match, or -1 when no twist matches.
		/// </summary>
		public int GetTwistValue(int twistHash)
		{
			for (int i = 0; i < Twist.Length; i++)
			{
				if (Twist[i].GetHashCode() == twistHash)
				{
					return TwistValue[i];
				}
			}
			return -1;
		}

		/// <summary>
		/// Resetting first makes every goal InProgress, then the account's claimed tiers are
		/// reapplied; the reverse order would wipe the Claimed marks.
		/// </summary>
		public void ResetScenarioData(int scenarioId)
		{
			ResetGoalCriteria();
			SetPreviousGoalStatus(scenarioId);
			CurrentStatus = Status.Idle;
			StartTime = null;
		}

		/// <summary>
		/// True when no goal is still InProgress, which also holds for an empty list.
		/// </summary>
		private bool IsScenarioGoalCompleted()
		{
			for (int i = 0; i < listOfScenarioGoal.Count; i++)
			{
				ScenarioGoal scenarioGoal = listOfScenarioGoal[i];
				if (scenarioGoal.goalStatus == ScenarioGoalStatus.InProgress)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Does nothing while no park manager exists. Goals are visited in tier order and only
		/// InProgress ones are evaluated, so a goal completing in this pass lets the next tier see
		/// isPreviousCompleted true in the same pass; the first goal always gets true. Because
		/// finished goals are skipped, the analytics event is sent once per change to Completed.
		/// </summary>
		public void UpdateGoalStatus()
		{
			if (ParkManager.currentParkManager != null)
			{
				for (int i = 0; i < listOfScenarioGoal.Count; i++)
				{
					ScenarioGoal scenarioGoal = listOfScenarioGoal[i];
					if (scenarioGoal.goalStatus == ScenarioGoalStatus.InProgress)
					{
						bool isPreviousCompleted = ((i > 0) ? (listOfScenarioGoal[i - 1].goalStatus != ScenarioGoalStatus.InProgress) : true);
						UpdateGoalCriteriaStatus(scenarioGoal, isPreviousCompleted);
						if (scenarioGoal.goalStatus == ScenarioGoalStatus.Completed)
						{
							// daysPast counts days used: with a 7-day duration and 2.3 days
							// remaining, 2.3 rounds up to 3 and daysPast is 4; without a remaining
							// time it stays 0.
							TimeSpan? scenarioRemaningTime = ScenarioManager.Instance.ScenarioRemaningTime;
							int daysPast = 0;
							if (scenarioRemaningTime.HasValue)
							{
								daysPast = Duration - Mathf.CeilToInt((float)scenarioRemaningTime.Value.TotalDays);
							}
							// The tier is reported 1-based, so the first goal is tier 1.
							AnalyticsWrapper.SendEvent(AnalyticsConstants.ScenarioGoalCompleteEventName, new Dictionary<string, object>
							{
								{
									"scenarioGoalCompletePlayerLevel",
									Account.Instance.PlayerLevel
								},
								{
									"scenarioGoalCompleteScenarioID",
									ScenarioManager.scenarioType.ToString()
								},
								{
									"scenarioGoalCompleteTier",
									i + 1
								},
								{
									"scenarioGoalCompleteDaysPast",
									daysPast
								},
								{
									"scenarioGoalCompleteIsVIP",
									InAppPurchaseManager.Instance.isVIP
								}
							}, false);
						}
					}
				}
			}
		}

		public void SaveData()
		{
			SaveData<Scenario, ScenarioSaveData>.CreateSaveDataObject(this).Save();
		}

		/// <summary>
		/// Refreshes the goal view before persisting goal state; passing isCompleted makes the HUD
		/// goal button recount its badge on its next Update.
		/// </summary>
		public void SaveGoalData(bool isCompleted = false)
		{
			RefreshGoalsUI();
			SaveData<Scenario, ScenarioGoalSaveData>.CreateSaveDataObject(this).Save();
			if (isCompleted)
			{
				ScenarioGoalButton.NeedRefresh = true;
			}
		}

		/// <summary>
		/// Repeated calls only set the flag; a coroutine is started only when none is stored.
		/// </summary>
		public void StartGoalMonitoring()
		{
			monitoringGoal = true;
			if (monitoringGoalCoroutine == null)
			{
				monitoringGoalCoroutine = Update();
				CoroutineRunner.RunCoroutine(monitoringGoalCoroutine);
			}
		}

		/// <summary>
		/// Stops the coroutine at once and clears the handle so a later StartGoalMonitoring can
		/// start a fresh one.
		/// </summary>
		public void StopGoalMonitoring()
		{
			monitoringGoal = false;
			if (monitoringGoalCoroutine != null)
			{
				CoroutineRunner.StopCoroutine(monitoringGoalCoroutine);
				monitoringGoalCoroutine = null;
			}
		}

		/// <summary>
		/// Waits before each check, so the first evaluation happens one second after monitoring
		/// starts.
		/// </summary>
		private IEnumerator Update()
		{
			while (monitoringGoal)
			{
				yield return updateWait;
				UpdateGoalStatus();
			}
		}

		public bool IsLandmarkAvailable(LandmarksIconMarkerManager.LandmarksMarker landmarksMarker)
		{
			// Matches by the list's equality comparison.
			return listOfAvailableLandmarks.IndexOf(landmarksMarker) >= 0;
		}

		public bool CanChangeEntitiesPrice
		{
			get
			{
				return canChangeEntitiesPrice;
			}
		}

		public bool ForceFreeRides
		{
			get
			{
				return forceFreeRides;
			}
		}

		public int LimitedPathAmount
		{
			get
			{
				return limitedPathAmount;
			}
		}

		/// <summary>
		/// Adds to the running total rather than replacing it.
		/// </summary>
		public void SetGatherCoinsValue(int value)
		{
			coinsGatheredAmount += value;
		}

		public void RefreshGoalsUI()
		{
			// The goal view is redrawn only while it is open.
			if (ViewManager.Instance.IsActiveView(ViewEnum.ScenarioGoalView))
			{
				ViewManager.Instance.UpdateView(ViewEnum.ScenarioGoalView, true);
			}
		}

		/// <summary>
		/// The Check methods share one pattern: measure a current value, report completion when
		/// goal is at most that value, and store and save progress only when it changed, so saving
		/// and view refreshes happen on change rather than every second. With no park or HUD they
		/// return false and leave progress alone. Satisfaction is floored here, so 79.9 counts as
		/// 79 against a goal of 80.
		/// </summary>
		protected bool CheckPeepSatisfactionCompleted(GoalCriteria goalCriteria)
		{
			bool completed = false;
			if (mainHudView == null)
			{
				mainHudView = ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewEnum.MainHUDView);
			}
			if (mainHudView != null)
			{
				int peepSatisfaction = Mathf.FloorToInt(mainHudView.GetCurrentPeepSatisfactionValue());
				if (goalCriteria.goal <= peepSatisfaction)
				{
					completed = true;
				}
				if (goalCriteria.goalProgress != peepSatisfaction)
				{
					goalCriteria.goalProgress = peepSatisfaction;
					SaveGoalData();
				}
			}
			return completed;
		}

		/// <summary>
		/// Only rides connected to the entrance count.
		/// </summary>
		protected bool CheckRidesCountCompleted(GoalCriteria goalCriteria)
		{
			bool completed = false;
			if (ParkManager.currentPark != null)
			{
				List<ParkEntity> allRides = ParkManager.currentPark.GetAllRides();
				int connectedRideCount = 0;
				if (allRides != null)
				{
					for (int i = 0; i < allRides.Count; i++)
					{
						ParkEntity parkEntity = allRides[i];
						if (parkEntity.ConnectedToEntrance)
						{
							connectedRideCount++;
						}
					}
				}
				if (goalCriteria.goal <= connectedRideCount)
				{
					completed = true;
				}
				if (goalCriteria.goalProgress != connectedRideCount)
				{
					goalCriteria.goalProgress = connectedRideCount;
					SaveGoalData();
				}
			}
			return completed;
		}

		/// <summary>
		/// Counts every decoration, connected or not.
		/// </summary>
		protected bool CheckPropsCountCompleted(GoalCriteria goalCriteria)
		{
			bool completed = false;
			if (ParkManager.currentPark != null)
			{
				List<ParkEntity> allDecorations = ParkManager.currentPark.GetAllDecorations();
				int decorationCount = 0;
				if (allDecorations != null)
				{
					decorationCount = allDecorations.Count;
				}
				if (goalCriteria.goal <= decorationCount)
				{
					completed = true;
				}
				if (goalCriteria.goalProgress != decorationCount)
				{
					goalCriteria.goalProgress = decorationCount;
					SaveGoalData();
				}
			}
			return completed;
		}

		protected bool CheckPeepCountCompleted(GoalCriteria goalCriteria)
		{
			bool completed = false;
			if (mainHudView == null)
			{
				mainHudView = ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewEnum.MainHUDView);
			}
			if (mainHudView != null)
			{
				int currentPeepAmountValue = mainHudView.GetCurrentPeepAmountValue();
				if (goalCriteria.goal <= currentPeepAmountValue)
				{
					completed = true;
				}
				if (goalCriteria.goalProgress != currentPeepAmountValue)
				{
					goalCriteria.goalProgress = currentPeepAmountValue;
					SaveGoalData();
				}
			}
			return completed;
		}

		/// <summary>
		/// A connected ride counts when its BasicBrick average satisfaction reaches secondGoal.
		/// Example: goal 3 and secondGoal 70 with connected rides at 80, 65, 90 and 72 gives 3 and
		/// completes; rides without a BasicBrick are not counted.
		/// </summary>
		protected bool CheckRideSatisfactionCountCompleted(GoalCriteria goalCriteria)
		{
			bool result = false;
			if (ParkManager.currentPark != null)
			{
				List<ParkEntity> allRides = ParkManager.currentPark.GetAllRides();
				int satisfiedRideCount = 0;
				if (allRides != null)
				{
					for (int i = 0; i < allRides.Count; i++)
					{
						ParkEntity parkEntity = allRides[i];
						if (parkEntity.ConnectedToEntrance)
						{
							BasicBrick brick = parkEntity.construction.GetBrick<BasicBrick>();
							if (brick != null && goalCriteria.secondGoal <= brick.AvgSatisfaction)
							{
								satisfiedRideCount++;
							}
						}
					}
				}
				if (goalCriteria.goal <= satisfiedRideCount)
				{
					result = true;
				}
				if (goalCriteria.goalProgress != satisfiedRideCount)
				{
					goalCriteria.goalProgress = satisfiedRideCount;
					SaveGoalData();
				}
			}
			return result;
		}

		/// <summary>
		/// Same as the satisfaction count, but the per-ride threshold applies to the DecoratedBrick
		/// decoration value.
		/// </summary>
		protected bool CheckRideDecorationCountCompleted(GoalCriteria goalCriteria)
		{
			bool result = false;
			if (ParkManager.currentPark != null)
			{
				List<ParkEntity> allRides = ParkManager.currentPark.GetAllRides();
				int decoratedRideCount = 0;
				if (allRides != null)
				{
					for (int i = 0; i < allRides.Count; i++)
					{
						ParkEntity parkEntity = allRides[i];
						if (parkEntity.ConnectedToEntrance)
						{
							DecoratedBrick brick = parkEntity.construction.GetBrick<DecoratedBrick>();
							if (brick != null && goalCriteria.secondGoal <= brick.DecoValue)
							{
								decoratedRideCount++;
							}
						}
					}
				}
				if (goalCriteria.goal <= decoratedRideCount)
				{
					result = true;
				}
				if (goalCriteria.goalProgress != decoratedRideCount)
				{
					goalCriteria.goalProgress = decoratedRideCount;
					SaveGoalData();
				}
			}
			return result;
		}

		/// <summary>
		/// Applies the secondGoal satisfaction threshold to the connected entities from
		/// GetAllRestos.
		/// </summary>
		protected bool CheckRestoSatisfactionCountCompleted(GoalCriteria goalCriteria)
		{
			bool result = false;
			if (ParkManager.currentPark != null)
			{
				List<ParkEntity> allRestos = ParkManager.currentPark.GetAllRestos();
				int satisfiedRestoCount = 0;
				if (allRestos != null)
				{
					for (int i = 0; i < allRestos.Count; i++)
					{
						ParkEntity parkEntity = allRestos[i];
						if (parkEntity.ConnectedToEntrance)
						{
							BasicBrick brick = parkEntity.construction.GetBrick<BasicBrick>();
							if (brick != null && goalCriteria.secondGoal <= brick.AvgSatisfaction)
							{
								satisfiedRestoCount++;
							}
						}
					}
				}
				if (goalCriteria.goal <= satisfiedRestoCount)
				{
					result = true;
				}
				if (goalCriteria.goalProgress != satisfiedRestoCount)
				{
					goalCriteria.goalProgress = satisfiedRestoCount;
					SaveGoalData();
				}
			}
			return result;
		}

		/// <summary>
		/// Sums the modified cash flow of connected collectable entities plus the entrance's hourly
		/// revenue. Completion compares the float total while progress stores it truncated: 99.7
		/// against a goal of 100 is not complete and records 99.
		/// </summary>
		protected bool CheckRevenuePerHourCompleted(GoalCriteria goalCriteria)
		{
			bool result = false;
			if (ParkManager.currentPark != null)
			{
				List<ParkEntity> allCollectableEntities = ParkManager.currentPark.GetAllCollectableEntities();
				float revenuePerHour = 0f;
				if (allCollectableEntities != null)
				{
					for (int i = 0; i < allCollectableEntities.Count; i++)
					{
						ParkEntity parkEntity = allCollectableEntities[i];
						if (parkEntity.ConnectedToEntrance)
						{
							BasicBrick brick = parkEntity.construction.GetBrick<BasicBrick>();
							if (brick != null)
							{
								revenuePerHour += brick.GetCashFlowWithModifiers();
							}
						}
					}
				}
				ParkEntrance parkEntrance = ParkManager.currentPark.GetParkEntrance();
				if (parkEntrance != null)
				{
					revenuePerHour += (float)parkEntrance.GetHourlyRevenue();
				}
				if (goalCriteria.goal <= revenuePerHour)
				{
					result = true;
				}
				if (goalCriteria.goalProgress != (int)revenuePerHour)
				{
					goalCriteria.goalProgress = (int)revenuePerHour;
					SaveGoalData();
				}
			}
			return result;
		}

		/// <summary>
		/// Uses the park's total entity amount, so every kind of entity counts.
		/// </summary>
		protected bool CheckBuildingsCountCompleted(GoalCriteria goalCriteria)
		{
			bool completed = false;
			if (ParkManager.currentPark != null)
			{
				int totalParkEntitiesAmount = ParkManager.currentPark.GetTotalParkEntitiesAmount();
				if (goalCriteria.goal <= totalParkEntitiesAmount)
				{
					completed = true;
				}
				if (goalCriteria.goalProgress != totalParkEntitiesAmount)
				{
					goalCriteria.goalProgress = totalParkEntitiesAmount;
					SaveGoalData();
				}
			}
			return completed;
		}

		/// <summary>
		/// Reads the running total kept by SetGatherCoinsValue instead of querying the park.
		/// </summary>
		protected bool CheckGatherCoinsCompleted(GoalCriteria goalCriteria)
		{
			bool completed = false;
			if (coinsGatheredAmount >= 0)
			{
				if (goalCriteria.goal <= coinsGatheredAmount)
				{
					completed = true;
				}
				if (goalCriteria.goalProgress != coinsGatheredAmount)
				{
					goalCriteria.goalProgress = coinsGatheredAmount;
					SaveGoalData();
				}
			}
			return completed;
		}

		/// <summary>
		/// Averages over every ride, connected or not; a ride without a DecoratedBrick adds 0 but
		/// still counts in the divisor. Example: values 10 and 15 plus one ride without the brick
		/// give 25 / 3, floored to 8. No rides gives 0.
		/// </summary>
		protected bool CheckAverageDecorationCompleted(GoalCriteria goalCriteria)
		{
			bool result = false;
			if (ParkManager.currentPark != null)
			{
				List<ParkEntity> allRides = ParkManager.currentPark.GetAllRides();
				int averageDecoration = 0;
				if (allRides != null)
				{
					int count = allRides.Count;
					if (count > 0)
					{
						int decorationTotal = 0;
						for (int i = 0; i < allRides.Count; i++)
						{
							DecoratedBrick brick = allRides[i].construction.GetBrick<DecoratedBrick>();
							if (brick != null)
							{
								decorationTotal += brick.DecoValue;
							}
						}
						averageDecoration = Mathf.FloorToInt((float)decorationTotal / (float)count);
					}
				}
				if (goalCriteria.goal <= averageDecoration)
				{
					result = true;
				}
				if (goalCriteria.goalProgress != averageDecoration)
				{
					goalCriteria.goalProgress = averageDecoration;
					SaveGoalData();
				}
			}
			return result;
		}

		/// <summary>
		/// Counts decorations whose data sub-category is Compound.
		/// </summary>
		protected bool CheckCompoundsCountCompleted(GoalCriteria goalCriteria)
		{
			bool completed = false;
			if (ParkManager.currentPark != null)
			{
				List<ParkEntity> allDecorations = ParkManager.currentPark.GetAllDecorations();
				int compoundCount = 0;
				if (allDecorations != null)
				{
					foreach (ParkEntity decoration in allDecorations)
					{
						if (decoration.parkEntityData.subCategory == SubCategoryEnum.Compound)
						{
							compoundCount++;
						}
					}
				}
				if (goalCriteria.goal <= compoundCount)
				{
					completed = true;
				}
				if (goalCriteria.goalProgress != compoundCount)
				{
					goalCriteria.goalProgress = compoundCount;
					SaveGoalData();
				}
			}
			return completed;
		}

		/// <summary>
		/// Counts connected rides whose nausea at their current level is strictly below secondGoal;
		/// rides for which Nausea returns false are not counted.
		/// </summary>
		protected bool CheckRideLessNauseaCountCompleted(GoalCriteria goalCriteria)
		{
			bool result = false;
			if (ParkManager.currentPark != null)
			{
				List<ParkEntity> allRides = ParkManager.currentPark.GetAllRides();
				int lowNauseaRideCount = 0;
				if (allRides != null)
				{
					for (int i = 0; i < allRides.Count; i++)
					{
						ParkEntity parkEntity = allRides[i];
						if (parkEntity.ConnectedToEntrance)
						{
							int nausea = 0;
							if (parkEntity.Nausea(parkEntity.Level, out nausea) && nausea < goalCriteria.secondGoal)
							{
								lowNauseaRideCount++;
							}
						}
					}
				}
				if (goalCriteria.goal <= lowNauseaRideCount)
				{
					result = true;
				}
				if (goalCriteria.goalProgress != lowNauseaRideCount)
				{
					goalCriteria.goalProgress = lowNauseaRideCount;
					SaveGoalData();
				}
			}
			return result;
		}

		/// <summary>
		/// Inverted comparison: completes when the HUD's previous peep food value is at or below
		/// goal, such as 18 against a goal of 20.
		/// </summary>
		protected bool CheckFoodSatisfactionBelowCompleted(GoalCriteria goalCriteria)
		{
			bool completed = false;
			if (mainHudView == null)
			{
				mainHudView = ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewEnum.MainHUDView);
			}
			if (mainHudView != null)
			{
				int previousPeepFood = mainHudView.GetPreviousPeepFood();
				if (previousPeepFood <= goalCriteria.goal)
				{
					completed = true;
				}
				if (goalCriteria.goalProgress != previousPeepFood)
				{
					goalCriteria.goalProgress = previousPeepFood;
					SaveGoalData();
				}
			}
			return completed;
		}
	}
}
