using System.Collections.Generic;
using System.Linq;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Social;

namespace Evrivik.RCTM.Database
{
	/// <summary>
	/// Every card of the game, read from the card tables through GameDataManager, with the lookups
	/// and the weighted draws of the packs, the casino and the mall. All lists stay null until
	/// InitializeDatabase (or LoadAbstractCardDatabase) runs, and again after Dispose.
	/// </summary>
	public static class CardDatabase
	{
		public const string Resto_Foodgod_Foodcourt = "Resto_Foodgod_Foodcourt";

		/// <summary>
		/// Every card, ordered by levelUnlock (the weight boost relies on that order).
		/// </summary>
		public static List<BaseCardData> AllCardDatabase;
		public static Dictionary<string, BaseCardData> AllCardDictionary;

		public static List<RideData> RideDatabase;
		public static List<RestoData> RestoDatabase;
		public static List<ShopData> ShopDatabase;
		public static List<LoveBirdShopData> LoveBirdShopDatabase;
		public static List<PropData> PropDatabase;
		public static List<BaseCardData> PropMenuDatabase;
		public static List<BaseParkEntityData> UtilityDatabase;
		public static List<BathroomData> BathroomDatabase;
		public static List<JanitorBoothData> JanitorBoothDatabase;
		public static List<EntertainerData> EntertainerDatabase;
		public static List<CollectiblePEData> CollectibleDatabase;

		public static List<BaseCoasterData> CoasterDatabase;
		public static List<BYOCoasterData> BYOCoasterDatabase;
		public static List<BlueprintCoasterData> BlueprintCoasterDatabase;
		public static List<CoasterStationData> CoasterStationDatabase;
		public static List<CoasterTrainData> CoasterTrainDatabase;
		public static List<CoasterSpecialInsertData> CoasterSpecialInsertDatabase;
		public static List<CoasterStationModifierData> CoasterStationModifierDatabase;
		public static List<CoasterTrainModifierData> CoasterTrainModifierDatabase;

		public static List<ColorData> ColorDatabase;
		public static List<SkinData> SkinDatabase;

		public static List<CoasterRecipe> coasterRecipeDatabase;
		public static List<CardPerRarityData> cardPerRarityDatabase;
		public static List<CardRarityParameterData> cardCommonParameterDatabase;
		public static List<CardRarityParameterData> cardRareParameterDatabase;
		public static List<CardRarityParameterData> cardEpicParameterDatabase;
		public static List<CardRarityParameterData> cardLegendaryParameterDatabase;
		public static List<BuildMenuFilter> buildMenuFilterDatabase;

		private static List<BuildMenuFilterToHide> buildMenuFilterToHideDatabase;
		private static List<SeasonalThemeIcons> seasonalThemeIconsDatabase;

		/// <summary>
		/// Loads the tables of the park being played (main park unless a scenario or the water park
		/// is playing).
		/// </summary>
		public static void InitializeDatabase()
		{
			LoadAbstractCardDatabase(GameStatus.MainPark);
		}

		/// <summary>
		/// Loads the tables of the given game status, replacing the ones loaded before.
		/// </summary>
		public static void LoadAbstractCardDatabase(GameStatus gameStatusToLoad)
		{
			AllCardDatabase = new List<BaseCardData>();

			RideDatabase = Load<RideData>("Ride", gameStatusToLoad);
			RestoDatabase = Load<RestoData>("Resto", gameStatusToLoad);
			ShopDatabase = Load<ShopData>("Shop", gameStatusToLoad);
			LoveBirdShopDatabase = Load<LoveBirdShopData>("LoveBirdShop", gameStatusToLoad);
			ShopDatabase.AddRange(LoveBirdShopDatabase);
			PropDatabase = Load<PropData>("Prop", gameStatusToLoad);
			PropDatabase.AddRange(Load<GiftTreePropData>("GiftTreeProp", gameStatusToLoad));

			BathroomDatabase = Load<BathroomData>("Bathroom", gameStatusToLoad);
			JanitorBoothDatabase = Load<JanitorBoothData>("JanitorBooth", gameStatusToLoad);
			EntertainerDatabase = Load<EntertainerData>("Entertainer", gameStatusToLoad);
			UtilityDatabase = new List<BaseParkEntityData>();
			UtilityDatabase.AddRange(BathroomDatabase);
			UtilityDatabase.AddRange(JanitorBoothDatabase);
			UtilityDatabase.AddRange(EntertainerDatabase);
			UtilityDatabase.AddRange(Load<CollectorBoothData>("CollectorBooth", gameStatusToLoad));
			UtilityDatabase.AddRange(Load<InfoBoothData>("InfoBooth", gameStatusToLoad));
			UtilityDatabase.AddRange(Load<MaintenanceData>("Maintenance", gameStatusToLoad));
			UtilityDatabase.AddRange(Load<SecurityGuardBoothData>("SecurityGuardBooth", gameStatusToLoad));
			UtilityDatabase.AddRange(Load<PhotoBoothData>("PhotoBooth", gameStatusToLoad));

			BYOCoasterDatabase = Load<BYOCoasterData>("BYOCoaster", gameStatusToLoad);
			BlueprintCoasterDatabase = Load<BlueprintCoasterData>("BlueprintCoaster", gameStatusToLoad);
			CoasterDatabase = new List<BaseCoasterData>();
			CoasterDatabase.AddRange(BYOCoasterDatabase);
			CoasterDatabase.AddRange(BlueprintCoasterDatabase);
			Load<CoasterBaseSetData>("CoasterBaseSet", gameStatusToLoad);
			Load<CoasterChainAndBreakData>("CoasterChainAndBreak", gameStatusToLoad);
			CoasterStationDatabase = Load<CoasterStationData>("CoasterStation", gameStatusToLoad);
			CoasterTrainDatabase = Load<CoasterTrainData>("CoasterTrain", gameStatusToLoad);
			CoasterSpecialInsertDatabase = Load<CoasterSpecialInsertData>("CoasterSpecialInsert", gameStatusToLoad);
			CoasterStationModifierDatabase = Load<CoasterStationModifierData>("CoasterStationModifier", gameStatusToLoad);
			CoasterTrainModifierDatabase = Load<CoasterTrainModifierData>("CoasterTrainModifier", gameStatusToLoad);

			ColorDatabase = Load<ColorData>("Color", gameStatusToLoad);
			SkinDatabase = Load<SkinData>("Skin", gameStatusToLoad);

			CollectibleDatabase = new List<CollectiblePEData>();
			CollectibleDatabase.AddRange(RideDatabase);
			CollectibleDatabase.AddRange(RestoDatabase);
			CollectibleDatabase.AddRange(ShopDatabase);
			CollectibleDatabase.AddRange(CoasterStationDatabase);

			PropMenuDatabase = new List<BaseCardData>();
			AllCardDictionary = new Dictionary<string, BaseCardData>();
			// OrderBy is stable, so cards of one unlock level keep their table order.
			AllCardDatabase = AllCardDatabase.OrderBy(card => card.levelUnlock).ToList();

			for (int i = 0, count = AllCardDatabase.Count; i < count; i++)
			{
				BaseCardData card = AllCardDatabase[i];
				// A repeated id keeps the last row.
				if (card.identificationName != null)
				{
					AllCardDictionary[card.identificationName] = card;
				}
				if (card.cardType == CardTypeEnum.Prop || card.cardType == CardTypeEnum.Compound)
				{
					PropMenuDatabase.Add(card);
				}
			}

			coasterRecipeDatabase = GameDataManager.GetListFromDatabase<CoasterRecipe>("CoasterRecipe", true, gameStatusToLoad);
			cardPerRarityDatabase = GameDataManager.GetListFromDatabase<CardPerRarityData>("CardPerRarity", true, gameStatusToLoad);
			cardCommonParameterDatabase = GameDataManager.GetListFromDatabase<CardRarityParameterData>("CardCommonParameter", true, gameStatusToLoad);
			cardRareParameterDatabase = GameDataManager.GetListFromDatabase<CardRarityParameterData>("CardRareParameter", true, gameStatusToLoad);
			cardEpicParameterDatabase = GameDataManager.GetListFromDatabase<CardRarityParameterData>("CardEpicParameter", true, gameStatusToLoad);
			cardLegendaryParameterDatabase = GameDataManager.GetListFromDatabase<CardRarityParameterData>("CardLegendaryParameter", true, gameStatusToLoad);
			buildMenuFilterDatabase = GameDataManager.GetListFromDatabase<BuildMenuFilter>("BuildMenuFilter", true, gameStatusToLoad);
			buildMenuFilterToHideDatabase = GameDataManager.GetListFromDatabase<BuildMenuFilterToHide>("BuildMenuFilterToHide", true, gameStatusToLoad);
			seasonalThemeIconsDatabase = GameDataManager.GetListFromDatabase<SeasonalThemeIcons>("SeasonalThemeIcons", true, gameStatusToLoad);
		}

		/// <summary>
		/// Reads one card table and adds its cards to AllCardDatabase. A missing table gives an
		/// empty list (GameDataManager has then already reported it).
		/// </summary>
		private static List<T> Load<T>(string tableName, GameStatus gameStatusToLoad) where T : BaseCardData
		{
			List<T> table = GameDataManager.GetListFromDatabase<T>(tableName, true, gameStatusToLoad) ?? new List<T>();
			AllCardDatabase.AddRange(table);
			return table;
		}

		public static void Dispose()
		{
			AllCardDatabase = null;
			AllCardDictionary = null;
			RideDatabase = null;
			RestoDatabase = null;
			ShopDatabase = null;
			LoveBirdShopDatabase = null;
			PropDatabase = null;
			PropMenuDatabase = null;
			UtilityDatabase = null;
			BathroomDatabase = null;
			JanitorBoothDatabase = null;
			EntertainerDatabase = null;
			CollectibleDatabase = null;
			CoasterDatabase = null;
			BYOCoasterDatabase = null;
			BlueprintCoasterDatabase = null;
			CoasterStationDatabase = null;
			CoasterTrainDatabase = null;
			CoasterSpecialInsertDatabase = null;
			CoasterStationModifierDatabase = null;
			CoasterTrainModifierDatabase = null;
			ColorDatabase = null;
			SkinDatabase = null;
			coasterRecipeDatabase = null;
			cardPerRarityDatabase = null;
			cardCommonParameterDatabase = null;
			cardRareParameterDatabase = null;
			cardEpicParameterDatabase = null;
			cardLegendaryParameterDatabase = null;
			buildMenuFilterDatabase = null;
			buildMenuFilterToHideDatabase = null;
			seasonalThemeIconsDatabase = null;
		}

		#region Lookups

		/// <summary>
		/// Null when the database is not loaded, the id is empty or unknown.
		/// </summary>
		public static BaseCardData GetCardByIdentificationName(string identificationName)
		{
			BaseCardData card = null;
			if (AllCardDictionary != null && !string.IsNullOrEmpty(identificationName))
			{
				AllCardDictionary.TryGetValue(identificationName, out card);
			}
			return card;
		}

		public static CoasterSpecialInsertData GetSpecialtyPieceData(string identificationName)
		{
			return GetCardByIdentificationName(identificationName) as CoasterSpecialInsertData;
		}

		/// <summary>
		/// For old saves whose pieces have only a file name: the id of the insert with that file,
		/// preferably of the given coaster type; the file name itself when none has it.
		/// </summary>
		public static string BestGuessSpecialtyPieceId(string filename, CoasterTypeEnum coasterType)
		{
			CoasterSpecialInsertData found = null;
			for (int i = 0, count = CoasterSpecialInsertDatabase.Count; i < count; i++)
			{
				CoasterSpecialInsertData insert = CoasterSpecialInsertDatabase[i];
				if (insert.file == filename)
				{
					if (insert.coasterType == coasterType)
					{
						return insert.identificationName;
					}
					if (found == null)
					{
						found = insert;
					}
				}
			}
			return found != null ? found.identificationName : filename;
		}

		public static List<BaseCardData> GetCardsByRarity(CardRarityEnum rarity)
		{
			return AllCardDatabase.FindAll(card => card.isIn && card.cardRarity == rarity);
		}

		public static List<BaseCardData> GetCardsBySeason(FilterEnum season)
		{
			return AllCardDatabase.FindAll(card => card.isIn && card.seasonal == season);
		}

		public static List<BaseCardData> GetCardsByRarityBySeason(CardRarityEnum rarity, FilterEnum season)
		{
			return AllCardDatabase.FindAll(card => card.isIn && card.cardRarity == rarity && card.seasonal == season);
		}

		/// <summary>
		/// The cards of a build-menu page: a subcategory or filter of None takes any.
		/// </summary>
		public static List<BaseCardData> GetCardsByCat(CategoryEnum category, SubCategoryEnum subCategory, FilterEnum filter)
		{
			return AllCardDatabase.FindAll(card => card.isIn && card.category == category
				&& (subCategory == SubCategoryEnum.None || card.subCategory == subCategory)
				&& (filter == FilterEnum.None || card.filter == filter));
		}

		public static bool IsCategoryEmpty(CategoryEnum category)
		{
			return GetCardsByCat(category, SubCategoryEnum.None, FilterEnum.None).Count == 0;
		}

		public static bool IsSubCategoryEmpty(CategoryEnum category, SubCategoryEnum subCategory)
		{
			return GetCardsByCat(category, subCategory, FilterEnum.None).Count == 0;
		}

		public static bool IsFilterEmpty(CategoryEnum category, SubCategoryEnum subCategory, FilterEnum filter)
		{
			return GetCardsByCat(category, subCategory, filter).Count == 0;
		}

		/// <summary>
		/// True for a build-menu page listed in the BuildMenuFilterToHide table.
		/// </summary>
		public static bool IsFilterToHide(CategoryEnum category, SubCategoryEnum subCategory, FilterEnum filter)
		{
			return buildMenuFilterToHideDatabase.Exists(e => e.category == category && e.subCategory == subCategory && e.filter == filter);
		}

		public static bool IsFilterToHide(BaseCardData card)
		{
			return IsFilterToHide(card.category, card.subCategory, card.filter);
		}

		/// <summary>
		/// The icon of a theme and season pair; an empty string when the table has none.
		/// </summary>
		public static string GetSeasonalThemeIconPath(FilterEnum theme, FilterEnum seasonal)
		{
			SeasonalThemeIcons icons = seasonalThemeIconsDatabase.Find(e => e.theme == theme && e.seasonal == seasonal);
			return icons != null ? icons.icon : string.Empty;
		}

		/// <summary>
		/// Placeable cards that are not seasonal.
		/// </summary>
		public static int GetRegularPlaceableItemsCount()
		{
			return AllCardDatabase.FindAll(card => card.isIn && card is BaseParkEntityData && card.seasonal == FilterEnum.None).Count;
		}

		public static int GetRideCountByType(FilterEnum filter)
		{
			return RideDatabase.FindAll(card => card.isIn && card.filter == filter).Count;
		}

		/// <summary>
		/// One build-your-own coaster per coaster type.
		/// </summary>
		public static int GetCoasterCount()
		{
			return BYOCoasterDatabase.FindAll(card => card.isIn).Count;
		}

		public static int GetPremadeBlueprintCount()
		{
			return BlueprintCoasterDatabase.FindAll(card => card.isIn).Count;
		}

		#endregion

		#region Packs and draws

		/// <summary>
		/// Whether a pack may hold the card: the card is in the game, matches the pack's filter,
		/// tag, season and theme, and its card type is not excluded by the pack.
		/// </summary>
		public static bool IsInclude(BaseCardData card, CardPack pack)
		{
			if (card == null || !card.isIn)
			{
				return false;
			}
			if (pack == null)
			{
				return true;
			}
			if (!string.IsNullOrEmpty(pack.filter) && pack.filter != card.filter.ToString())
			{
				return false;
			}
			if (!string.IsNullOrEmpty(pack.tag) && pack.tag != card.tag)
			{
				return false;
			}
			if (card.seasonal != pack.seasonal || (pack.theme != FilterEnum.None && card.theme != pack.theme))
			{
				return false;
			}

			switch (card.cardType)
			{
				case CardTypeEnum.BaseSet: return !pack.excludeBaseSet;
				case CardTypeEnum.Blueprint: return !pack.excludeBlueprint;
				case CardTypeEnum.Color: return !pack.excludeColor;
				case CardTypeEnum.FlatRide: return !pack.excludeFlatRide;
				case CardTypeEnum.Prop: return !pack.excludeProp;
				case CardTypeEnum.Resto: return !pack.excludeResto;
				case CardTypeEnum.Shop: return !pack.excludeShop;
				case CardTypeEnum.SpecialInsert: return !pack.excludeSpecialnsert;
				case CardTypeEnum.Station: return !pack.excludeStation;
				case CardTypeEnum.Train: return !pack.excludeTrain;
				case CardTypeEnum.Utilities: return !pack.excludeUtilities;
				case CardTypeEnum.Compound: return !pack.excludeCompound;
				case CardTypeEnum.Skin: return pack.includeSkin;
			}
			return true;
		}

		/// <summary>
		/// A card of the rarity, drawn by weight. seasonal: -1 any card, 0 only cards of no season,
		/// otherwise only cards of the current season. Cards already in generatedPack are left out.
		/// With tryUseExisting, owned cards of a weight above 0 are drawn first when there are any.
		/// </summary>
		public static BaseCardData GetWeightedRandomCardOfRarity(CardRarityEnum rarity, CardPack pack = null, CardPack generatedPack = null, int seasonal = -1, bool tryUseExisting = false, bool checkLevelUnlock = true)
		{
			List<BaseCardData> candidates = new List<BaseCardData>();
			for (int i = 0, count = AllCardDatabase.Count; i < count; i++)
			{
				BaseCardData card = AllCardDatabase[i];
				if (card.cardRarity != rarity || !IsDrawable(card, pack, generatedPack, checkLevelUnlock))
				{
					continue;
				}
				if (seasonal == 0 && card.seasonal != FilterEnum.None)
				{
					continue;
				}
				if (seasonal > 0 && card.seasonal != SeasonalManager.Instance.SeasonEnum)
				{
					continue;
				}
				candidates.Add(card);
			}

			if (tryUseExisting)
			{
				List<BaseCardData> owned = candidates.FindAll(card => card.ownedCard != null && card.GetWeight(pack) > 0);
				if (owned.Count > 0)
				{
					candidates = owned;
				}
			}
			return PickWeighted(candidates, pack);
		}

		/// <summary>
		/// A card the player does not own yet and that is not in generatedPack, drawn by weight.
		/// </summary>
		public static BaseCardData GetWeightedRandomCardNotOwn(CardPack pack = null, CardPack generatedPack = null)
		{
			List<BaseCardData> candidates = new List<BaseCardData>();
			for (int i = 0, count = AllCardDatabase.Count; i < count; i++)
			{
				BaseCardData card = AllCardDatabase[i];
				if (card.ownedCard == null && IsDrawable(card, pack, generatedPack, true))
				{
					candidates.Add(card);
				}
			}
			return PickWeighted(candidates, pack);
		}

		/// <summary>
		/// A card of the list that is a T, drawn by weight.
		/// </summary>
		public static T GetWeightedRandomCardOfType<T, TT>(List<TT> list, CardPack pack = null, CardPack generatedPack = null) where T : BaseCardData where TT : BaseCardData
		{
			List<BaseCardData> candidates = new List<BaseCardData>();
			for (int i = 0, count = list.Count; i < count; i++)
			{
				T card = list[i] as T;
				if (card != null && IsDrawable(card, pack, generatedPack, true))
				{
					candidates.Add(card);
				}
			}
			return PickWeighted(candidates, pack) as T;
		}

		/// <summary>
		/// A filler card: its rarity drawn by the pack's filler weights, then a card of that rarity.
		/// </summary>
		public static BaseCardData GetWeightedRandomFiller(CardPack pack, CardPack generatedPack = null)
		{
			CardRarityEnum[] rarities = { CardRarityEnum.Common, CardRarityEnum.Rare, CardRarityEnum.Epic, CardRarityEnum.Legendary, CardRarityEnum.Special };
			int[] weights = { pack.fillerWeightCommon, pack.fillerWeightRare, pack.fillerWeightEpic, pack.fillerWeightLegendary, pack.fillerWeightSpecial };
			int total = 0;
			for (int i = 0; i < weights.Length; i++)
			{
				total += weights[i] > 0 ? weights[i] : 0;
			}
			if (total <= 0)
			{
				return null;
			}

			int roll = RandomNumberGenerator.Instance.Range(0, total);
			for (int i = 0; i < weights.Length; i++)
			{
				if (weights[i] <= 0)
				{
					continue;
				}
				if (roll < weights[i])
				{
					return GetWeightedRandomCardOfRarity(rarities[i], pack, generatedPack);
				}
				roll -= weights[i];
			}
			return null;
		}

		private static bool IsDrawable(BaseCardData card, CardPack pack, CardPack generatedPack, bool checkLevelUnlock)
		{
			if (!IsInclude(card, pack))
			{
				return false;
			}
			if (checkLevelUnlock && card.levelUnlock > Account.Instance.PlayerLevel)
			{
				return false;
			}
			return generatedPack == null || generatedPack.GetCardById(card.identificationName) == null;
		}

		/// <summary>
		/// Null when no candidate has a positive weight.
		/// </summary>
		private static BaseCardData PickWeighted(List<BaseCardData> candidates, CardPack pack)
		{
			int total = 0;
			int[] weights = new int[candidates.Count];
			for (int i = 0; i < weights.Length; i++)
			{
				weights[i] = candidates[i].GetWeight(pack);
				total += weights[i];
			}
			if (total <= 0)
			{
				return null;
			}

			int roll = RandomNumberGenerator.Instance.Range(0, total);
			for (int i = 0; i < weights.Length; i++)
			{
				if (roll < weights[i])
				{
					return candidates[i];
				}
				roll -= weights[i];
			}
			return null;
		}

		#endregion
	}
}
