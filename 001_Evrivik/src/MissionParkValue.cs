/*
 * Generates and displays a reach mission on park value. counter1 starts at the current ParkValue.
 * Generate estimates how much value money could still add through upgrades, placements and
 * expansions, bounded by the wallet and by a share of hourly revenue. It rounds the resulting park
 * value to three significant digits with DropPrecision and sets objective1 to the current value
 * plus the rounded gain. GetProgressText caps the shown progress at objective1.
 */
using System;
using UnityEngine;
using Evrivik.RCTM.AI;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Views;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM;

public class MissionParkValue : MissionObjectiveReach, IEventObserver
{
	protected static readonly string ACHIEVEMENT_TROPHY_NAME_MARKER = "Achievement";

	public MissionParkValue () : base ()
	{}

	public override void Generate ()
	{
		ulong parkValue = SimulationManager.Instance.ParkValue;

		counter1 = parkValue;

		if( !mission.missionTable.tutoOrStart ) {
			ulong upgradableValue;
			ulong buildableValue;

			GetUpgradableBuildableValue( out upgradableValue, out buildableValue );
			ulong expansionValue = GetExpansionableValue();

			ulong totalPotentialValue = upgradableValue + buildableValue + expansionValue;

			ulong walletValue = Wallet.Instance.SoftCurrency;
			// The spendable amount is the smallest of the wallet, the total potential value, and
			// GetMaxObjective1 percent of hourly revenue.
			if(totalPotentialValue < walletValue) {
				walletValue = totalPotentialValue;
			}

			ulong totalHourlyRevenue = GetTotalHourlyRevenue();
			ulong potentialCash = ((ulong) GetMaxObjective1() * totalHourlyRevenue) / 100;
			if(potentialCash < walletValue) {
				walletValue = potentialCash;
			}

			ulong lastCheck = walletValue;
			// Rounds the new park value down and keeps only the gain. Park value 12,345 with 2,000
			// to spend rounds 14,345 to 14,300, giving an addon of 1,955.
			ulong addon = DropPrecision(parkValue + walletValue);

			if(addon > parkValue) {
				addon -= parkValue;
				
				// Repeats the rounding until the addon stops changing or reaches 0. In the
				// example, 12,345 + 1,955 = 14,300 is already rounded, so the loop stops at 1,955.
				while(lastCheck != addon && addon > 0) {
					lastCheck = addon;
					addon = DropPrecision(parkValue + addon);

					if(addon > parkValue) {
						addon -= parkValue;
					} else {
						addon = 0;
					}
				}
			} else {
				addon = 0;
			}

			// The gain must reach GetMinObjective1 percent of hourly revenue, or objective1 stays
			// unset.
			ulong minCash = ((ulong) GetMinObjective1() * totalHourlyRevenue) / 100;

			if( minCash <= addon ) {
				if( addon > 0 ) {
					objective1 = addon + counter1;
				} else {

				}
			} else {

			}
		}
	}

	protected void GetUpgradableBuildableValue(out ulong upgradableValue, out ulong buildableValue)
	{
		upgradableValue	= 0;
		buildableValue		= 0;

		CardInventory cardInventory = CardInventory.Instance;

		for(int i = 0, imax = cardInventory.Cards.Count; i < imax; i++) {
			OwnedCard ownedCard = cardInventory.Cards[i];
			// Skips photo booth data and prop data whose identification name starts with the
			// marker.
			if(ownedCard.entityData.HasLevel() && !(ownedCard.entityData is PhotoBoothData) && ( !(ownedCard.entityData is PropData) || !ownedCard.entityData.identificationName.StartsWith(ACHIEVEMENT_TROPHY_NAME_MARKER) )) {
				int level 		= ownedCard.Level;
				int amount 		= ownedCard.amount;

				// Simulates successive merges while enough copies remain, adding GetCostToMerge
				// per merge and tracking the level reached.
				for( int j = ownedCard.Level, jmax = ownedCard.entityData.GetLevelAmount(); j < jmax; j++ ) {
					int amountToMerge = ownedCard.entityData.GetAmountToMerge(j);
					if(amountToMerge > 0 && amount >= amountToMerge) {
						amount -= amountToMerge;
						upgradableValue += ownedCard.entityData.GetCostToMerge();
						level = j;
					} else {
						break;
					}
				}

				int amountAvailable = cardInventory.GetParkEntityAmountAvailableFromBox(ownedCard.entityData.identificationName);
				// Remaining placements at the reached level are the first placing limit minus
				// placed and boxed copies, floored at 0 and each valued at placing cost.
				amount = ownedCard.GetPlacingLimitations(level)[0] - ownedCard.GetPlacingNumber() - amountAvailable;
				amount = Mathf.Max(0, amount);
				buildableValue += (ulong)amount * ownedCard.entityData.GetPlacingCost();
			}
		}
	}

	protected ulong GetExpansionableValue()
	{
		ulong totalCost = 0;

		if(ParkManager.currentParkManager != null && SystemManager.IsPlayingMainPark()) {
			ParkExpansion[] parkExpansions = ParkManager.currentParkManager.GetParkExpansions();

			for(int i = 0; i < parkExpansions.Length; i++) {
				// Sums the purchase cost of each locked expansion whose level requirement is met,
				// only in the main park.
				if( parkExpansions[i].IsLocked() && parkExpansions[i].IsRequiredLevelToBuy() ) {
					totalCost += parkExpansions[i].CostToPurchase;
				}
			}
		}

		return totalCost;
	}

	protected ulong DropPrecision( ulong value )
	{
		ulong precisionMultiplier = 1;

		// Keeps three significant digits and zeroes the rest, so 123,456 becomes 123,000; values
		// under 1000 are returned as they are.
		while( value >= 1000 ) {
			value /= 10;
			precisionMultiplier *= 10;
		}

		value *= precisionMultiplier;

		return value;
	}

	public override string GetDisplayName ()
	{
		Localization loc = Localization.Instance;

		string text = GetLocalizedString( mission.missionTable.locId );
		// Formats only when the localized text holds the format0 placeholder.
		if(text.Contains(MissionObjective.format0)) {
			text = string.Format(text, loc.StringFormatFloorParkValue(objective1));
		}

		return DisplayTag(text);
	}

	public override string GetProgressText ()
	{
		Localization loc = Localization.Instance;

		ulong firstCounter;
		// The shown progress never exceeds the target.
		if(counter1 < objective1) {
			firstCounter = counter1;
		} else {
			firstCounter = objective1;
		}

		return string.Format(MissionObjective.format01, loc.StringFormatFloorParkValue(firstCounter), loc.StringFormatFloorParkValue(objective1));
	}
}
