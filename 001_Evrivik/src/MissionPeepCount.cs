/*
 * Generates a reach mission on visitor count. counter1 starts at the current peep count, read from
 * the HUD or from the park manager. objective1 adds extra visitors, estimated as the capacity soft
 * currency could buy, scaled by the current occupancy ratio, capped at the maximum and checked
 * against the minimum. GetMaxCapacity supplies per-level capacity for collectible and bathroom
 * data only.
 */
using UnityEngine;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Cardulum;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Views;
using Evrivik.RCTM;

public class MissionPeepCount : MissionObjectiveReach, IEventObserver
{
	public MissionPeepCount () : base ()
	{}

	public override void Generate ()
	{
		int peepCount = GetCurrentPeepCount();
		// A negative count skips all of Generate, leaving counter1 and objective1 untouched.
		if(peepCount >= 0) { // Validates is this number is ready
			counter1 = (ulong)peepCount;

			if( !mission.missionTable.tutoOrStart ) {
				int currentPeepCount = ParkManager.currentParkManager.GetCurrentPeepCount();
				float currentParkCapacity = ParkManager.currentPark.ParkStatistics.currentParkCapacity;

				// Scales buyable capacity by occupancy and rounds up, so 300 peeps in 400 capacity
				// with 200 buyable gives 150.
				int buildableUpgradableCapacity = Mathf.CeilToInt( Mathf.Max( 0f, (float) currentPeepCount / currentParkCapacity * (float) GetBuildableUpgradableCapacity() ) );

				int maxCapacity = GetMaxObjective1();

				buildableUpgradableCapacity = Mathf.Min( buildableUpgradableCapacity, maxCapacity );

				int minCapacity = GetMinObjective1();

				if( minCapacity <= buildableUpgradableCapacity && buildableUpgradableCapacity > 0) {
					objective1 = (ulong)buildableUpgradableCapacity + counter1;
				} else {

				}
			}
		}
	}

	protected int GetCurrentPeepCount()
	{
		MainHUDView mainHUDView = ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewEnum.MainHUDView);

		int peepCount = mainHUDView.GetCurrentPeepAmountValue();
		// A negative HUD value falls back to the park manager's count, which may still be
		// negative.
		if(peepCount < 0 && ParkManager.currentParkManager != null) {
			peepCount = ParkManager.currentParkManager.GetCurrentPeepCount();
		}

		return peepCount;
	}

	protected int GetBuildableUpgradableCapacity()
	{
		int buildableCapacity = 0;

		ulong wallet	= Wallet.Instance.SoftCurrency;
		CardInventory cardInventory = CardInventory.Instance;

		// First pass spends the wallet placing remaining copies of each card at its current level;
		// the first placement it can't afford ends the whole estimate.
		for(int i = 0, imax = cardInventory.Cards.Count; i < imax; i++) {
			OwnedCard ownedCard = cardInventory.Cards[i];
			if(ownedCard.entityData.HasLevel()) {
				int level 		= ownedCard.Level;
				int amount 		= ownedCard.amount;

				int amountAvailable = cardInventory.GetParkEntityAmountAvailableFromBox(ownedCard.entityData.identificationName);
				amount = ownedCard.GetPlacingLimitations(level)[0] - ownedCard.GetPlacingNumber() - amountAvailable;

				int capacity;
				if( amount > 0 && GetMaxCapacity( ownedCard.entityData, ownedCard.Level, out capacity ) ) {
					ulong currentCost = ownedCard.entityData.GetPlacingCost();

					for(int j = 0; j < amount; j++) {
						if(wallet >= currentCost) {
							wallet -= currentCost;
							buildableCapacity += capacity;
						} else {
							return buildableCapacity;
						}
					}
				}
			}
		}

		// Second pass uses the wallet left over to simulate merges. Each paid merge adds the
		// capacity gain from level j-1 to j for every entity already placed or added in this
		// simulation.
		if(ParkManager.currentPark) {
			for(int i = 0, imax = cardInventory.Cards.Count; i < imax; i++) {
				OwnedCard ownedCard = cardInventory.Cards[i];
				if(ownedCard.entityData.HasLevel()) {
					int amount 					= ownedCard.amount;
					int auxiliarParkEntityCount	= 0;
					for( int j = ownedCard.Level, jmax = ownedCard.entityData.GetLevelAmount(); j < jmax; j++ ) {
						int amountToMerge = ownedCard.entityData.GetAmountToMerge(j);
						if(amountToMerge > 0 && amount >= amountToMerge) {
							amount 						-= amountToMerge;
							ulong currentMergeCost 		= ownedCard.entityData.GetCostToMerge();
							if(wallet >= currentMergeCost) {
								wallet		-= currentMergeCost;
								int currentCapacity, previousCapacity;
								if( GetMaxCapacity( ownedCard.entityData, j, out currentCapacity ) && GetMaxCapacity(ownedCard.entityData, j - 1, out previousCapacity) ) {
									int parkEntityCount = ParkManager.currentPark.GetParkEntitiesCountById(ownedCard.entityData.identificationName);
									buildableCapacity += (parkEntityCount + auxiliarParkEntityCount) * (currentCapacity - previousCapacity);
								}

								// Above level 1, each merge also buys the extra placement slots
								// gained between the limits of level j and j+1, each adding
								// level-j capacity.
								if( j > 1 ) {
									int parkEntityCapacity = ownedCard.GetPlacingLimitations(j + 1)[0] - ownedCard.GetPlacingLimitations(j)[0];
									parkEntityCapacity = Mathf.Max(0, parkEntityCapacity);
									ulong currentCost = ownedCard.entityData.GetPlacingCost();

									for(int k = 0; k < parkEntityCapacity; k++) {
										int capacity;
										if( GetMaxCapacity( ownedCard.entityData, j, out capacity) ) {
											if(wallet >= currentCost) {
												auxiliarParkEntityCount++;

												wallet -= currentCost;
												buildableCapacity += capacity;
											} else {
												return buildableCapacity;
											}
										}
									}
								}
							} else {
								return buildableCapacity;
							}
						} else {
							break;
						}
					}
				}
			}
		}

		return buildableCapacity;
	}

	/// <summary>
	/// Checks CollectiblePEData first, then BathroomData; any other data gives false and result 0,
	/// and callers skip it.
	/// </summary>
	public bool GetMaxCapacity( BaseCardData parkEntityData, int level, out int result )
	{
		if(parkEntityData is CollectiblePEData) {
			return ((CollectiblePEData)parkEntityData).MaxCapacity( level, out result );
		} else if(parkEntityData is BathroomData) {
			return ((BathroomData)parkEntityData).MaxCapacity( level, out result );
		}

		result = 0;
		return false;
	}
}
