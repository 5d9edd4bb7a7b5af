using System.Collections;
using System.Collections.Generic;
using Copper.Utils;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using UnityEngine;

public class MissionPlayerLevel : MissionObjectiveReach, IEventObserver
{
	public override void Generate()
	{
		int value = Account.Instance.PlayerLevel;
		counter1 = (ulong)value;

		if(mission.missionTable.tutoOrStart == false)
		{
			// min is a percentage of the XP needed for the current level. Example: 50 means the player needs
			// XP of at least half that amount.
			float progress = (float)Account.Instance.PlayerXP / PlayerLevel.GetXpNeeded(value);
			float min = GetMinObjective1() / 100f;
			if (min <= progress)
			{
				int obtainableLevel = GetObtainableLevel();
				// The target is never more than one level above the current level.
				obtainableLevel = Mathf.Min(obtainableLevel, value + 1);
							
				// If no level-up is reachable, objective1 stays unset.
				if (obtainableLevel != value) 
				{
					objective1 = (ulong)obtainableLevel;
				}
			}
		}
	}

	public override void Start()
	{
		base.Start();
		// A level objective that is already met is dispatched one frame later so this mission can
		// complete.
		if(objective1 <= (ulong)Account.Instance.PlayerLevel)
		{
			CoroutineRunner.RunCoroutine(DelayDispatchLevelCheck());
		}
	}

	IEnumerator DelayDispatchLevelCheck()
	{
		// Wait for eventSystem registration
		yield return null;
		EventSystem.Dispatch(ObjectiveEnum.PlayerLevel, Account.Instance.PlayerLevel);
	}

	/// <summary>
	/// Get the obtainable level based on current player level, XP, soft currency and mergeable cards.
	/// </summary>
	protected int GetObtainableLevel()
	{
		int level = Account.Instance.PlayerLevel;
		int xp = Account.Instance.PlayerXP + GetObtainableXp();

		int xpToNextLevel = PlayerLevel.GetXpNeeded(level);

		// Carries surplus XP into the next level and stops at the max level. Example: 150 XP with
		// needs of 100 then 80 gives one level up with 50 XP left over.
		while (xp >= xpToNextLevel && level < PlayerLevel.GetMaxPlayerLevel())
		{
			xp -= xpToNextLevel;
			level++;
			xpToNextLevel = PlayerLevel.GetXpNeeded(level);
		}

		return level;
	}

	/// <summary>
	/// Get the obtainable global XP based on current global XP, soft currency and mergeable cards.
	/// </summary>
	protected int GetObtainableXp()
	{
		int xp = 0;

		ulong softCurrency = Wallet.Instance.SoftCurrency;

		// Mission XP
        Mission[] missions = MissionManager.Instance.Missions;
        // Only the first three mission slots are checked. The array must hold at least three
        // entries.
        for (int i = 0; i < 3; i++)
        {
            Mission mission = missions[i];
			if (mission != null && mission.state == MissionState.Resolved)
			{
				xp += mission.GetXp(false);
			}
		}

		// Challenge XP
		if(SystemManager.IsPlayingMainPark())
		{
			ChallengeManager challengeManager = ChallengeManager.Instance;
			ChallengeTable challengeTable = challengeManager.GetCurrentChallenge();
			if(challengeTable != null && challengeManager.IsGoalValid && challengeManager.CurrentChallengeState == ChallengeManager.ChallengeState.Resolved)
			{
				xp += challengeTable.rewardXp;
			}
		}

		// Card merge XP
		CardInventory cardInventory = CardInventory.Instance;
		for (int i = 0, count = cardInventory.Cards.Count; i < count; i++)
		{
			OwnedCard card = cardInventory.Cards[i];
			if(card.entityData.HasLevel() == false)
				continue;
			int cardAmount = card.amount;
			int level = card.Level;
			int maxLevel = card.entityData.GetLevelAmount();
			while(level < maxLevel)
			{
				int cardAmountRequired = card.entityData.GetAmountToMerge(level);
				// Merges are simulated level by level, spending cards and coins from shared copies
				// of the totals, in inventory order.
				if(cardAmountRequired > 0 && cardAmount >= cardAmountRequired)
				{
					cardAmount -= cardAmountRequired;
					ulong price = card.entityData.GetCostToMerge();
					if(softCurrency >= price)
					{
						softCurrency -= price;
						xp += card.entityData.GetXpGiven(level);
					}
					else
					{
						// Once the coins run out, no later card can merge either, so the total so
						// far is returned.
						return xp;
					}
				}
				else
				{
					break;
				}
				level++;
			}
		}
		return xp;
	}
}
