/*
 * Generates a mall mission once the player's level reaches the mall unlock level. objective1 is
 * the number of mall cards the player could buy with soft currency, rounded down to
 * roundObjective, capped at the maximum and left unset below the minimum. GetPurchasableCardCount
 * simulates the purchases on its own copy of the cost indexes, so the mall's arrays are not
 * changed.
 */
using UnityEngine;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM;
using Evrivik.RCTM.Database;

public class MissionMall : MissionObjective, IEventObserver
{
	public MissionMall () : base ()
	{}

	public override void Generate ()
	{
		if( !mission.missionTable.tutoOrStart && Account.Instance.PlayerLevel >= LandmarkDatabase.GetMallOtherVariables().unlockLevel ) {
			int min = GetMinObjective1();
			int max = GetMaxObjective1();

			int purchasableCardCount = GetPurchasableCardCount();
			int roundingValues = mission.missionTable.roundObjective;

			// roundObjective must be non-zero; for example, 13 cards with 5 gives 10.
			purchasableCardCount = (purchasableCardCount / roundingValues) * roundingValues;

			purchasableCardCount = Mathf.Min( purchasableCardCount, max );

			if( min <= purchasableCardCount ) {
				objective1 = (ulong)purchasableCardCount;
			} else {
				
			}
		} else {
		}
	}

	protected int GetPurchasableCardCount()
	{
		int totalPurchased = 0;

		ulong stock = Wallet.Instance.SoftCurrency;

		Mall mall = LandmarksManager.Instance.Mall;
		if( mall.cards != null && mall.costIndexes != null && mall.costIndexes.Length > 0 ) {
			int[] costIndexes = new int[mall.costIndexes.Length];
			for(int i = 0, imax = mall.cards.Length; i < imax; i++ ) {
				costIndexes[i] = mall.costIndexes[i];
			}

			ulong lastCheck = ulong.MaxValue;

			// Makes repeated passes over the cards while the previous pass spent something; a pass
			// that buys nothing leaves stock equal to lastCheck and ends the loop.
			while(stock != lastCheck) {
				lastCheck = stock;

				for(int i = 0, imax = mall.cards.Length; i < imax; i++ ) {
					BaseCardData cardData = CardDatabase.GetCardByIdentificationName(mall.cards[i]);

					if(cardData != null) {
						MallCost mallCost = LandmarkDatabase.GetMallCost( cardData.cardRarity );
						if(mallCost != null) {
							MallDropChance mallDropChance = LandmarkDatabase.GetMallDropChance( i );
							// Only slots priced in coins are simulated; other currencies are
							// skipped.
							if(mallDropChance != null && mallDropChance.cost == CurrencyTypeEnum.Coin) {
								// Each simulated buy raises that slot's price: coins 100,
								// increment 50 and index 2 cost 200.
								ulong currentMallCost = (ulong)(mallCost.coins + costIndexes[i] * mallCost.coinsIncrement);

								if(stock >= currentMallCost) {
									costIndexes[i]++;
									stock -= currentMallCost;
									totalPurchased++;
								} else {
									// The first coin-priced card the player can't afford ends the
									// whole count, even if a later card is cheaper.
									return totalPurchased;
								}
							}
						}
					}
				}
			}
		}

		return totalPurchased;
	}
}
