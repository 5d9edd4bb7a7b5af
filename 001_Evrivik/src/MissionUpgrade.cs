/*
 * Generates and tracks card-upgrade objectives filtered by param, which is either a rarity or a
 * seasonal tag. Generate draws from Any, Common, Rare, Epic and the current season's entry. It
 * keeps the first candidate whose simulated upgrade count, capped at the max, reaches the min.
 * GetUpgradbleCount simulates merges against the wallet. HandleEvent counts upgrade events whose
 * card matches param by rarity or seasonal value. GetDisplayName looks up the localized text by
 * param's index.
 */
using System;
using System.Collections.Generic;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using UnityEngine;

public class MissionUpgrade : MissionObjective, IEventObserver
{
	/// <summary>
	/// Four non-seasonal entries come first here, so seasonal tags start at index 4.
	/// </summary>
	protected const int							seasonIndex = 4;
	protected static readonly string[]			paramArray = new string[] {
		"Any",
		"Common",
		"Rare",
		"Epic",
        "Vltine",
        "Easter",
        "Summer",
        "Xmas",
        "Barbie",
        "Hlwn"
    };
	/// <summary>
	/// Read by the same index as paramArray, so both arrays must keep the same order and length.
	/// </summary>
	protected static readonly string[]			locArray = new string[] {
		"mission__upgrade__card",
		"mission__upgrade__common_card",
		"mission__upgrade__rare_card",
		"mission__upgrade__epic_card",
        "mission__upgrade__valentine",
        "mission__upgrade__easter",
        "mission__upgrade__summer",
        "mission__upgrade__xmas",
        "mission__upgrade__barbie",
        "mission__upgrade__halloween"
    };

	public override void Generate()
	{
		if (mission.missionTable.tutoOrStart)
		{
			param = paramArray[0];
		} 
		else
		{
			List<string> paramList = new List<string>();
			for (int i = 0; i < seasonIndex; i++)
			{
				paramList.Add(paramArray[i]);
			}
			string seasonString = SeasonalManager.Instance.SeasonEnum.ToString();
			if(string.IsNullOrEmpty(seasonString) == false)
			{
				// At most one seasonal entry is added; the loop breaks on the first name match.
				for (int i = seasonIndex, count = paramArray.Length; i < count; i++)
				{
					if(seasonString == paramArray[i])
					{
						paramList.Add(paramArray[i]);
						break;
					}
				}
			}

			// Each candidate that fails is removed, so the loop ends. If none succeed, objective1
			// is left unchanged.
			while (paramList.Count > 0)
			{
				int randomValue = RandomNumberGenerator.Instance.Range(0, paramList.Count);
				param = paramList[randomValue];
				int counter = GetUpgradbleCount();
				int max = GetMaxObjective1();
				counter = Mathf.Min(counter, max);
				int min = GetMinObjective1();
				if (min <= counter)
				{
					objective1 = (ulong)counter;
					return;
				}
				else
				{
					paramList.Remove(param);
				}
			}
		}			
	}

	/// <summary>
	/// Counts the merges the player could afford now, card by card and level by level, from one
	/// shared copy of the soft currency. For example, take a card at level 1 of 3 with 10 copies,
	/// needing 4 then 5 copies at 100 coins each. With 250 coins it yields 2 merges and leaves 50
	/// coins.
	/// </summary>
	protected int GetUpgradbleCount()
	{
		int counter = 0;
		ulong softCurrency = Wallet.Instance.SoftCurrency;
        CardInventory cardInventory = CardInventory.Instance;
        for (int i = 0, count = cardInventory.Cards.Count; i < count; i++)
        {
            OwnedCard card = cardInventory.Cards[i];
			if(card.entityData.HasLevel() == false)
				continue;
			// A card is skipped unless param is Any or matches its rarity or seasonal name.
			if(param != Any
				&& card.entityData.cardRarity.ToString() != param
				&& card.entityData.seasonal.ToString() != param)
				continue;

			int cardAmount = card.amount;
			int level = card.Level;
			int maxLevel = card.entityData.GetLevelAmount();
			while(level < maxLevel)
			{
				int cardAmountRequired = card.entityData.GetAmountToMerge(level);
				// A card stops merging at its max level, when it has too few copies, or when the
				// required amount is zero.
				if(cardAmountRequired > 0 && cardAmount >= cardAmountRequired)
				{
					cardAmount -= cardAmountRequired;
					ulong price = card.entityData.GetCostToMerge();
					if(softCurrency >= price)
					{
						softCurrency -= price;
						counter++;
					}
					else
					{
						// Running out of coins ends the whole count, so later cards in the
						// inventory are not considered.
						return counter;
					}
				}
				else
				{
					break;
				}
				level++;
			}
		}
		return counter;
	}

	public override void HandleEvent(IComparable gameEvent, object data)
	{
		if (SystemManager.IsVisitingFriendPark() || mission.state == MissionState.Closed || mission.state == MissionState.Resolved)
			return;

		// The data must be an object array holding a ulong amount at position 0 and a card
		// identification name at position 1.
		if (gameEvent is ObjectiveEnum && ((ObjectiveEnum)gameEvent == mission.missionTable.objective || action != ObjectiveEnum.None && (ObjectiveEnum)gameEvent == action))
		{
			ulong value = (ulong)((object[])data)[0];
			string cardName = (string)((object[])data)[1];
			
			if (string.IsNullOrEmpty(mission.missionTable.setSpecific) || mission.missionTable.setSpecific == cardName)
			{
				BaseCardData card = CardDatabase.GetCardByIdentificationName(cardName);
				if(card != null)
				{
					// Cards match by rarity here, not by card type as in placement missions.
					if(param == Any || card.cardRarity.ToString() == param || card.seasonal.ToString() == param)
					{
						SetCounter1(counter1 + value);
						mission.CheckObjective();
						MissionManager.Instance.Refresh();
						MissionManager.Instance.SaveMission();
					}
				}
			}
		}
	}

	public override string GetDisplayName()
	{
		if(mission.missionTable.tutoOrStart)
		{
			return base.GetDisplayName();
		}

		// A param that is not in paramArray falls through to the mission id as the name.
		for (int i = 0, count = paramArray.Length; i < count; i++)
		{
			if (paramArray[i] == param)
			{
				Localization loc = Localization.Instance;
				string amountText = loc.StringFormatGameCurrency(objective1, false);
				string missionText = string.Format(GetLocalizedString(locArray[i]), amountText);
				return DisplayTag(missionText);
			}
		}
		return mission.missionId;
	}
}
