using System;
using System.Collections;
using System.Collections.Generic;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Views;
using UnityEngine;

/// <summary>
/// The three mission slots of the main park: drawn from the mission table, saved through
/// MissionSaveData, refreshed when their timers run out, and the reward ceremonies of their claims.
/// </summary>
public class MissionManager
{
	public const int MISSION_COUNT = 3;

	private const string MissionTableName = "MissionTable";
	private const string MissionObjectiveRatioTableName = "MissionObjectiveRatio";

	/// <summary>
	/// While true, the reward ceremonies wait (a challenge ceremony is playing).
	/// </summary>
	public static bool DelayMissionFX;

	private static MissionManager instance;
	private static List<MissionTable> missionTables;
	private static List<MissionObjectiveRatio> objectiveRatios;

	private Mission[] missions = new Mission[MISSION_COUNT];
	private bool isLoaded;

	public static MissionManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new MissionManager();
			}
			return instance;
		}
	}

	public Mission[] Missions
	{
		get { return missions; }
	}

	#region Table

	private static void LoadTables()
	{
		if (missionTables == null)
		{
			missionTables = GameDataManager.GetListFromDatabase<MissionTable>(MissionTableName, true, GameStatus.MainPark) ?? new List<MissionTable>();
		}
		if (objectiveRatios == null)
		{
			objectiveRatios = GameDataManager.GetListFromDatabase<MissionObjectiveRatio>(MissionObjectiveRatioTableName, true, GameStatus.MainPark) ?? new List<MissionObjectiveRatio>();
		}
	}

	public static MissionTable GetMissionByMissionId(string missionId)
	{
		LoadTables();
		return string.IsNullOrEmpty(missionId) ? null : missionTables.Find(e => e.missionId == missionId);
	}

	public static MissionTable GetMissionByAssetName(string assetName)
	{
		LoadTables();
		return string.IsNullOrEmpty(assetName) ? null : missionTables.Find(e => e.assetName == assetName);
	}

	/// <summary>
	/// Scale of the objective's goals for its parameter (a card rarity, a season...): the row of
	/// the objective and parameter, else the objective's row with no parameter, else 1.
	/// </summary>
	public static float GetObjectiveRatio(ObjectiveEnum objective, string param)
	{
		LoadTables();
		MissionObjectiveRatio row = objectiveRatios.Find(e => e.objective == objective && e.param == param);
		if (row == null)
		{
			row = objectiveRatios.Find(e => e.objective == objective && string.IsNullOrEmpty(e.param));
		}
		return row != null ? row.ratio : 1f;
	}

	#endregion

	#region Slots

	/// <summary>
	/// Restores the saved missions; a first game starts with the start missions of the table, and
	/// any empty slot gets a new mission.
	/// </summary>
	public void Load()
	{
		LoadTables();
		isLoaded = true;

		MissionSaveData data = SaveData<MissionManager, MissionSaveData>.LoadSaveData();
		if (data != null && data.missions != null)
		{
			for (int i = 0; i < MISSION_COUNT && i < data.missions.Length; i++)
			{
				missions[i] = RestoreMission(data.missions[i], i);
			}
		}
		else
		{
			List<MissionTable> startMissions = missionTables.FindAll(e => e.tutoOrStart);
			for (int i = 0; i < MISSION_COUNT && i < startMissions.Count; i++)
			{
				SetMission(new Mission(startMissions[i], i), i);
			}
		}

		for (int i = 0; i < MISSION_COUNT; i++)
		{
			if (missions[i] == null)
			{
				GenerateMission(i);
			}
		}
		SaveMission();
	}

	private static Mission RestoreMission(MissionItemSaveData item, int position)
	{
		MissionTable table = item != null ? GetMissionByMissionId(item.missionId) : null;
		if (table == null)
		{
			return null;
		}

		Mission mission = new Mission
		{
			missionId = item.missionId,
			xp = item.xp,
			coin = item.coin,
			ticket = item.ticket,
			cardPackId = item.cardPackId,
			state = item.state,
			hasNewBadge = item.hasNewBadge,
			startDateTime = item.startDateTime.String2DateTime(),
			missionTable = table
		};
		// Builds the objective of the row, then puts back the saved progress.
		mission.Initialize(position);
		if (mission.objective == null)
		{
			return null;
		}
		mission.objective.counter1 = item.counter1;
		mission.objective.objective1 = item.objective1;
		mission.objective.objective2 = item.objective2;
		mission.objective.param = item.param;
		mission.objective.Start();
		return mission;
	}

	public Mission GetMission(int position)
	{
		return position >= 0 && position < MISSION_COUNT ? missions[position] : null;
	}

	/// <summary>
	/// Replaces the slot's mission with a new one drawn from the table rows that are neither
	/// tutorial nor start missions nor in another slot. The slot is left empty when no row gives a
	/// valid objective.
	/// </summary>
	public void GenerateMission(int position)
	{
		LoadTables();
		List<MissionTable> candidates = missionTables.FindAll(e => !e.tuto && !e.tutoOrStart && !IsInOtherSlot(e.missionId, position));

		Mission mission = null;
		while (candidates.Count > 0)
		{
			MissionTable table = candidates[RandomNumberGenerator.Instance.Range(0, candidates.Count)];
			mission = new Mission(table, position);
			if (mission.IsValid())
			{
				break;
			}
			mission.Dispose();
			mission = null;
			candidates.Remove(table);
		}

		if (missions[position] != null)
		{
			missions[position].Dispose();
			missions[position] = null;
		}
		if (mission != null)
		{
			SetMission(mission, position);
		}
	}

	private void SetMission(Mission mission, int position)
	{
		if (mission.objective == null)
		{
			return;
		}
		mission.state = MissionState.NotStarted;
		mission.objective.Start();
		missions[position] = mission;
	}

	private bool IsInOtherSlot(string missionId, int position)
	{
		for (int i = 0; i < MISSION_COUNT; i++)
		{
			if (i != position && missions[i] != null && missions[i].missionId == missionId)
			{
				return true;
			}
		}
		return false;
	}

	public bool IsTutoMissionPresent()
	{
		for (int i = 0; i < MISSION_COUNT; i++)
		{
			if (missions[i] != null && missions[i].missionTable != null && missions[i].missionTable.tuto)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// True when a tutorial mission is resolved and waits to be claimed.
	/// </summary>
	public bool IsTutoMissionPresentAndCompleted()
	{
		for (int i = 0; i < MISSION_COUNT; i++)
		{
			if (missions[i] != null && missions[i].missionTable != null && missions[i].missionTable.tuto && missions[i].state == MissionState.Resolved)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Updates every slot (timers, closed slots, reached objectives) and the mission view.
	/// </summary>
	public void Refresh()
	{
		if (!isLoaded)
		{
			return;
		}

		UpdateMissions();
		ViewManager.Instance.UpdateView(ViewEnum.MissionView, new MissionView.MissionViewCommandObject { type = MissionView.MissionViewCommand.RefreshView });
	}

	/// <summary>
	/// Replaces the missions whose timer ran out; saves and refreshes the view only on a change.
	/// </summary>
	public void RegenerateMissions()
	{
		if (isLoaded && UpdateMissions())
		{
			ViewManager.Instance.UpdateView(ViewEnum.MissionView, new MissionView.MissionViewCommandObject { type = MissionView.MissionViewCommand.RefreshView });
		}
	}

	private bool UpdateMissions()
	{
		bool changed = false;
		for (int i = 0; i < MISSION_COUNT; i++)
		{
			if (missions[i] == null)
			{
				GenerateMission(i);
				changed |= missions[i] != null;
				continue;
			}
			changed |= missions[i].UpdateMission();
			if (missions[i] != null)
			{
				missions[i].CheckObjective();
			}
		}
		if (changed)
		{
			SaveMission();
		}
		return changed;
	}

	/// <summary>
	/// Nothing is saved before Load, so an unloaded manager never overwrites the saved missions.
	/// </summary>
	public void SaveMission()
	{
		if (isLoaded)
		{
			SaveData<MissionManager, MissionSaveData>.CreateSaveDataObject(this).Save();
		}
	}

	public bool IsDoubleRewardWeekend(bool force)
	{
		return DoubleReward.IsDoubleRewardWeekend(force);
	}

	public void Dispose()
	{
		for (int i = 0; i < MISSION_COUNT; i++)
		{
			if (missions[i] != null)
			{
				missions[i].Dispose();
				missions[i] = null;
			}
		}
		instance = null;
	}

	#endregion

	#region Ceremonies

	/// <summary>
	/// Coins fly from the reward to the HUD counter, which counts from last to now. A null parent
	/// puts the effect under the HUD.
	/// </summary>
	public void StartCoinCeremony(Vector3 rewardPosition, Transform parent, ulong lastSoftCurrency, ulong newSoftCurrency)
	{
		CoroutineRunner.RunCoroutine(PlayCeremony(CurrencyTypeEnum.Coin, rewardPosition, parent, lastSoftCurrency, newSoftCurrency));
	}

	public void StartTicketCeremony(Vector3 rewardPosition, Transform parent, ulong lastHardCurrency, ulong newHardCurrency)
	{
		CoroutineRunner.RunCoroutine(PlayCeremony(CurrencyTypeEnum.Ticket, rewardPosition, parent, lastHardCurrency, newHardCurrency));
	}

	public void StartXpCeremony(Vector3 rewardPosition, Transform parent)
	{
		CoroutineRunner.RunCoroutine(PlayCeremony(CurrencyTypeEnum.None, rewardPosition, parent, 0, 0));
	}

	private static IEnumerator PlayCeremony(CurrencyTypeEnum currency, Vector3 rewardPosition, Transform parent, ulong lastValue, ulong newValue)
	{
		while (DelayMissionFX)
		{
			yield return null;
		}

		MainHUDView mainHUDView = ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewEnum.MainHUDView);
		if (mainHUDView == null || CelebrationManager.celebrationFXManager == null)
		{
			yield break;
		}
		if (parent == null)
		{
			parent = mainHUDView.transform;
		}

		switch (currency)
		{
			case CurrencyTypeEnum.Coin:
				CelebrationManager.celebrationFXManager.PlayMissionCoinsVFX(rewardPosition, mainHUDView.GetSoftCurrencyHUDPos(), parent, mainHUDView);
				mainHUDView.StartRefreshLerpSoftCurrency(lastValue, newValue);
				break;
			case CurrencyTypeEnum.Ticket:
				CelebrationManager.celebrationFXManager.PlayMissionTicketsVFX(rewardPosition, mainHUDView.GetHardCurrencyHUDPos(), parent, mainHUDView);
				mainHUDView.StartRefreshLerpHardCurrency(lastValue, newValue);
				break;
			default:
				CelebrationManager.celebrationFXManager.PlayMissionXpVFX(rewardPosition, mainHUDView.GetXpHUDPos(), parent);
				break;
		}
	}

	#endregion
}

/// <summary>
/// A row of the mission objective ratio table: the scale of an objective's goals for one parameter.
/// </summary>
[Serializable]
public class MissionObjectiveRatio
{
	public ObjectiveEnum objective;
	public string param;
	public float ratio = 1f;
}
