/*
 * Tracks how many copies of one card the player owns and that card's upgrade level, and performs
 * upgrades. UpgradeCard first checks the level cap, then IsUpgradable, then the wallet. On success
 * it charges soft currency (or fame in the water park), removes merged copies, grants XP and
 * raises Level. It then refreshes and saves matching coasters, or resets fixed scenario prices. On
 * each failure path it redirects to a shop. The other members answer placement and novelty
 * questions from the same amount, level and card data.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml.Serialization;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Database;

using Evrivik.RCTM.GameSystem;
using Copper.Module.ViewManagerSystem;

using Evrivik.RCTM.L10N;
using UnityEngine.Purchasing;

using Evrivik.RCTM.GeneratedEnums;

using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.Scenario;

namespace Evrivik.RCTM.Cardulum
{
	public class OwnedCard
	{
		/// <summary>
		/// Pairs an upgraded card with the currency cost charged for that upgrade.
		/// </summary>
		public struct CardUpgradedEventCommandStruct
		{
			public OwnedCard cardData;
			public ulong upgradeCost;
		}

		public BaseCardData entityData;
		public int amount;
		/// <summary>
		/// Starts at 1; the first constructor never touches Level, so cards built from data begin
		/// at level 1.
		/// </summary>
		private int level = 1;

		/// <summary>
		/// View identifiers for ViewManager: V_SHOP is only tested for being active, while
		/// V_CURRENCY_SHOP is also opened with a localized message.
		/// </summary>
		private const int V_SHOP = 1482812095;
		private const int V_CURRENCY_SHOP = -1367863870;

		private static readonly string card__upgrade__error__no_upgrade_available = "card__upgrade__error__no_upgrade_available";
		private static readonly string park_expansion__error__not_enough_card_upgrade_title = "park_expansion__error__not_enough_card_upgrade_title";
		private static readonly string park_expansion__error__not_enough_card_upgrade = "park_expansion__error__not_enough_card_upgrade";
		/// <summary>
		/// Title and description shown when a water-park upgrade is redirected to the fame shop.
		/// </summary>
		private static readonly string RedirectTitleFame = "m_Oops";
		private static readonly string RedirectDescriptionFame = "m_You don't have enough Fame.\nWould you like to buy more?";
		
		public OwnedCard (BaseCardData entityData, int amount)
		{
			this.entityData = entityData;
			this.amount = amount;
		}

		/// <summary>
		/// Assigns through the Level property so the stored level is clamped to the card's range;
		/// if the lookup yields null, the setter stores the value unchanged.
		/// </summary>
		public OwnedCard(string id, int amount, int level)
		{
			entityData = CardDatabase.GetCardByIdentificationName(id);
			this.amount = amount;
			Level = level;
		}

		public int Level
		{
			get
			{
				return level;
			}
			set
			{
				if (entityData != null)
				{
					// Math.Max keeps the upper bound at least 1, so with a level amount of 5, a
					// value of 7 becomes 5 and 0 becomes 1, while a card reporting 0 levels always
					// ends at 1.
					level = Mathf.Clamp(value, 1, Math.Max(1, entityData.GetLevelAmount()));
				}
				else
				{
					level = value;
				}
			}
		}

		/// <summary>
		/// Returns true only when the upgrade happened; every failure returns false after opening a
		/// shop or message view.
		/// </summary>
		public bool UpgradeCard()
		{
			if (Level < entityData.GetLevelAmount())
			{
				bool isWaterpark = SystemManager.IsPlayingWaterPark();

				if (IsUpgradable()) // non-waterpark: card amount is enough?
				{
					ulong cost = entityData.GetCostToMerge();

					// The flag passed to the wallet is true unless the shop view is already
					// active.
					if ((!isWaterpark && Wallet.Instance.HasEnoughSoftCurrency(cost, !ViewManager.Instance.IsActiveView(V_SHOP))) || (isWaterpark && Wallet.Instance.HasEnoughFameCurrency(cost, !ViewManager.Instance.IsActiveView(V_SHOP))))
					{
						if (!isWaterpark)
						{
							Wallet.Instance.ConsumeSoftCurrency(cost);
						}
						else
						{
							Wallet.Instance.ConsumeFameCurrency(cost);
						}

						// Copies are only consumed outside the water park, where upgrades cost
						// fame alone.
						if (!isWaterpark)
						{
							amount -= entityData.GetAmountToMerge();
						}
						Account.Instance.AddXP(entityData.GetXpGiven());
						// Goes through the setter, so the new level stays within the clamp.
						Level++;

						if(entityData is BaseCoasterPartData || entityData is CoasterStationData)
						{
							CoasterTypeEnum coasterType;

							if (entityData is BaseCoasterPartData)
							{
								coasterType = ((BaseCoasterPartData)entityData).coasterType;
							}
							else
							{
								coasterType = ((CoasterStationData)entityData).coasterType;
							}

							// Only base coaster parts recompute the coaster type's stats globally;
							// stations skip that step but still refresh the placed coasters below.
							bool isBaseCoasterPartData = BaseCoasterPartData.IsABaseCoasterPart(entityData);
							
							if (isBaseCoasterPartData)
							{
								BaseCoasterData.ComputeAllCoasterStats(coasterType);
							}

							// Each placed coaster of the same type refreshes its bonus stats
							// (modifier parts and special inserts) or its total stats (base
							// parts), then is saved.
							List<ParkEntity> coasters = ParkManager.currentPark.GetAllBYOCoasters();

							if (coasters != null)
							{
								foreach (ParkEntity coaster in coasters)
								{
									CoasterBrick cBrick = coaster.construction.GetBrick<CoasterBrick>();

									if (cBrick.baseCoasterData.coasterType == coasterType)
									{
										if(BaseCoasterPartData.IsACoasterModifierPart(entityData) || entityData is CoasterSpecialInsertData)
										{
											cBrick.UpdateBonusStats();
										}
										else if(isBaseCoasterPartData)
										{
											cBrick.SetTotalStats();
										}

										var csd = new CoasterSaveData(coaster);
										csd.FillSaveDataObject(coaster);
										csd.Save();

										// When the scenario forbids price changes, prices of
										// upgraded entities are reset to their default.
										if (SystemManager.IsPlayingScenario() && !ScenarioManager.Instance.currentScenario.CanChangeEntitiesPrice)
										{
											CollectableBrick collectable = coaster.construction.GetBrick<CollectableBrick>();
											if (collectable != null)
											{
												collectable.ResetPriceToDefault();
											}
										}
									}
								}
							}

							AchievementManager.Instance.CheckCoasterAchievementsData();
						}
						else if (SystemManager.IsPlayingScenario() && !ScenarioManager.Instance.currentScenario.CanChangeEntitiesPrice)
						{
							List<ParkEntity> parkEntities = ParkManager.currentPark.GetParkEntitiesById(entityData.identificationName);

							if (parkEntities != null)
							{
								foreach (ParkEntity parkEntity in parkEntities)
								{
									CollectableBrick collectable = parkEntity.construction.GetBrick<CollectableBrick>();
									if (collectable != null)
									{
										collectable.ResetPriceToDefault();
									}
								}
							}
						}

						entityData.DispatchMissionEvent(ObjectiveEnum.Upgrade, 1);

						return true;
					}
					else
					{
						// Enough copies but not enough currency: opens the shop of the missing
						// currency.
						if (!isWaterpark)
						{
							Wallet.Instance.GotoShop(ShopCategoryEnum.Coins);
						}
						else
						{
							Wallet.Instance.GotoShop(ShopCategoryEnum.Fame);
						}
					}
				}
				else
				{
					// Upgrade not possible: outside the water park copies are lacking, so the
					// cards pack shop opens with an explanation; in the water park fame is
					// lacking.
					if (!isWaterpark)
					{
						Wallet.Instance.GotoShop(ShopCategoryEnum.CardsPack, entityData, park_expansion__error__not_enough_card_upgrade,  park_expansion__error__not_enough_card_upgrade_title);
					}
					else
					{
						Wallet.Instance.GotoShop(ShopCategoryEnum.Fame, entityData, RedirectDescriptionFame,  RedirectTitleFame);
					}
				}
 			}
 			else if (ViewManager.Instance.IsActiveView(V_CURRENCY_SHOP) == false)
			{
				ViewManager.Instance.AddView(V_CURRENCY_SHOP, Localization.Instance.GetLocalizedString(card__upgrade__error__no_upgrade_available));
			}

			return false;
		}

		public bool IsMaxLevel()
		{
			return Level >= entityData.GetLevelAmount();

		}

		/// <summary>
		/// In the water park only fame matters and no copies are needed; elsewhere the copies alone
		/// decide, e.g. 3 owned with 2 to merge is true, while a merge count of 0 is always false.
		/// </summary>
		public bool IsUpgradable()
		{
			if (entityData.HasLevel() && !IsMaxLevel())
			{
				if (SystemManager.IsPlayingWaterPark())
				{
					if (Wallet.Instance.HasEnoughFameCurrency(entityData.GetCostToMerge(), false))
					{
						return true;
					}
				}
				else
				{
					int amountToMerge = entityData.GetAmountToMerge();
					if (amount > 0 && amountToMerge > 0 && amount >= amountToMerge)
					{
						return true;
					}
				}
			}

			return false;
		}

		public bool IsNewCard()
		{
			// Cards unlocked by an achievement count as new only once that achievement is at its
			// last tier.
			if (entityData.achievementUnlock != null && entityData.achievementUnlock != string.Empty && !AchievementDatabase.IsLastTier(entityData.achievementUnlock))
			{
				return false;
			}

			if (entityData.cardType == CardTypeEnum.Color || entityData.cardType == CardTypeEnum.Skin)
			{
				return false;
			}

			if (entityData is BlueprintCoasterData)
			{
				return false;
			}

			if (entityData is BaseCoasterPartData || entityData is CoasterStationData)
			{
				return false;
			}

			if (entityData is BaseCoasterData && ((BaseCoasterData)entityData).IsCoasterIncompleted())
			{
				return false;
			}

			// Cards that pass every exclusion are new while none of them stand in the current
			// park.
			return !IsCardPlaced();
		}

		public bool IsJustReceived()
		{
			OwnedCard card = entityData.ownedCard;
			// True when the card is not placed and either no owned card is linked to the data or
			// the linked one matches this amount and is still at level 1 or below.
			return !IsCardPlaced() && (card == null || (card.amount == amount && card.Level <= 1));
		}

		public bool IsCardPlaced()
		{
			// Without a current park, nothing counts as placed.
			if (ParkManager.currentPark)
			{
				return ParkManager.currentPark.GetParkEntitiesCountById(entityData.identificationName) > 0;
			}

			return false;
		}

		/// <summary>
		/// Returns {limit at the given level, limit at the highest reachable level}, or {0, 0} when
		/// the card has no limitation data; a level below 1 means the current Level.
		/// </summary>
		public int[] GetPlacingLimitations(int level = -1)
		{
			int[] limitationArray = null;

			if (entityData is BaseCoasterData)
			{
				limitationArray = ((BaseCoasterData)entityData).placingLimitation;
			}
			else if (entityData is BaseParkEntityData)
			{
				limitationArray = ((BaseParkEntityData)entityData).placingLimitation;
			}
			else if (entityData is CoasterSpecialInsertData)
			{
				limitationArray = ((CoasterSpecialInsertData)entityData).placingLimitation;
			}

			if (limitationArray != null && limitationArray.Length > 0)
			{
				// look for limitation at the level (minus one cuz level 1 is at array index 0)
				// not more than the last possible level (according to the card data)
				// not less than the defaul limitation (min possible level)
				if (level < 1)
				{
					level = Level;
				}

				int maxLevel = limitationArray.Length-1;
				int cardLevels = entityData.GetLevelAmount();
				if (cardLevels > 0)
				{
					maxLevel = Math.Min(cardLevels-1, maxLevel);
				}

				// Example: array {1,2,3,4}, a card with 3 levels, level 5: maxLevel = min(2,3) = 2
				// and limitIndex = min(4,2) = 2, giving {3,3}.
				int limitIndex = Math.Max(0, Math.Min(level-1, maxLevel));
				int[] limit = {limitationArray[limitIndex], limitationArray[maxLevel]};
				return limit;
			}
			else
			{
				return new int[2];
			}
		}

		public int GetPlacingNumber()
		{
			int num = 0;

			// Special inserts live inside coasters, so their count is summed across every coaster;
			// other cards are counted as park entities by identification name.
			if (entityData is CoasterSpecialInsertData)
			{
				if (ParkManager.currentPark)
				{
					List<ParkEntity> coasters = ParkManager.currentPark.GetAllBYOCoasters();
					if (coasters != null)
					{
						for (int i = 0, count = coasters.Count; i < count; i++)
						{
							CoasterBrick brk = coasters[i].construction.GetBrick<CoasterBrick>();
							if (brk != null)
							{
								num += brk.GetSpecialInsertPlacingNumber((CoasterSpecialInsertData)entityData);
							}
						}
					}
				}
			}
			else if (ParkManager.currentPark)
			{
				num = ParkManager.currentPark.GetParkEntitiesCountById(entityData.identificationName);
			}

			return num;
		}

		public bool CanTradeCard(int amountToTrade)
		{
			return this.amount >= amountToTrade;
		}

		public void TradeCard(int amountToTrade)
		{
			// Does not check the amount itself; CanTradeCard performs that comparison.
			amount -= amountToTrade;
		}
	}
}
//namespace
