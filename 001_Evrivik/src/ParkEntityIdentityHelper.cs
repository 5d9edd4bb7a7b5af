/*
 * Classifies park content at three levels: BaseCardData, OwnedCard (through entityData) and
 * ParkEntity (through parkEntityData). Most checks are type tests on the data class, except flat
 * rides, which check cardType, and food courts, which check foodType. The owned-card and entity
 * wrappers only add a null check and call the data-level rules, so the two private influence
 * helpers decide the influence answer at all three levels. Every boolean check gives false for
 * null input.
 */
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;

/// <summary>
/// What a park entity, its card data or an owned card is (a booth, a prop, a food court...), and
/// whether it influences other entities (props, maintenance, info and collector booths) or the path
/// tiles around it (janitor, security guard, entertainer, gift tree, love bird shop, food court).
/// </summary>
public static class ParkEntityIdentityHelper
{
	#region Card data

	/// <summary>
	/// An is test is false for null and true for any subclass of the tested data type, which holds
	/// for every type test below.
	/// </summary>
	public static bool IsParkEntityCoaster(BaseCardData data)
	{
		return data is BaseCoasterData;
	}

	public static bool IsParkEntityFlatRide(BaseCardData data)
	{
		// Unlike its neighbours, this looks at cardType, so a flat ride is recognised whatever its
		// data class is.
		return data != null && data.cardType == CardTypeEnum.FlatRide;
	}

	public static bool IsParkEntityResto(BaseCardData data)
	{
		return data is RestoData;
	}

	/// <summary>
	/// A restaurant that serves every kind of food.
	/// </summary>
	public static bool IsParkEntityDataFoodCourt(BaseCardData data)
	{
		RestoData resto = data as RestoData;
		// A food court is still a RestoData, so IsParkEntityResto is true for it as well.
		return resto != null && resto.foodType == FoodTypeEnum.All;
	}

	public static bool IsParkEntityDataFoodgodCourt(BaseCardData data)
	{
		// Matched by identification name alone, so this is independent of
		// IsParkEntityDataFoodCourt and its food type.
		return data != null && data.identificationName == CardDatabase.Resto_Foodgod_Foodcourt;
	}

	public static bool IsParkEntityDataBathroomBooth(BaseCardData data)
	{
		return data is BathroomData;
	}

	public static bool IsParkEntityDataCollectorBooth(BaseCardData data)
	{
		return data is CollectorBoothData;
	}

	public static bool IsParkEntityDataEntertainerBooth(BaseCardData data)
	{
		return data is EntertainerData;
	}

	public static bool IsParkEntityDataInfoBooth(BaseCardData data)
	{
		return data is InfoBoothData;
	}

	public static bool IsParkEntityDataJanitorBooth(BaseCardData data)
	{
		return data is JanitorBoothData;
	}

	public static bool DoesParkEntityDataInfluenceOthers(BaseCardData data)
	{
		// Data counts if either helper accepts it. For example, a janitor booth passes only
		// through DataInfluencesPathTiles.
		return DataInfluencesOtherParkEntities(data) || DataInfluencesPathTiles(data);
	}

	private static bool DataInfluencesOtherParkEntities(BaseCardData data)
	{
		return data is PropData || data is MaintenanceData || data is InfoBoothData || data is CollectorBoothData;
	}

	private static bool DataInfluencesPathTiles(BaseCardData data)
	{
		// Of the restaurants, only the all-food one affects path tiles; a RestoData with any other
		// foodType gives false here.
		return data is JanitorBoothData || data is SecurityGuardBoothData || data is EntertainerData
			|| data is GiftTreePropData || data is LoveBirdShopData || IsParkEntityDataFoodCourt(data);
	}

	/// <summary>
	/// The card type's name as the cards show it.
	/// </summary>
	public static string GetParkEntityTypeNameForDisplay(BaseCardData data)
	{
		// Null data shows as an empty string rather than a type name.
		return data != null ? EnumToStringConverter.GetStringValueForCardType(data.cardType) : string.Empty;
	}

	#endregion

	#region Owned cards

	public static bool IsCardProp(OwnedCard card)
	{
		return card != null && card.entityData is PropData;
	}

	public static bool IsCardBathroomBooth(OwnedCard card)
	{
		return card != null && card.entityData is BathroomData;
	}

	public static bool IsCardCollectorBooth(OwnedCard card)
	{
		return card != null && card.entityData is CollectorBoothData;
	}

	public static bool IsCardEntertainerBooth(OwnedCard card)
	{
		return card != null && card.entityData is EntertainerData;
	}

	public static bool IsCardInfoBooth(OwnedCard card)
	{
		return card != null && card.entityData is InfoBoothData;
	}

	public static bool IsCardJanitorBooth(OwnedCard card)
	{
		return card != null && card.entityData is JanitorBoothData;
	}

	public static bool IsCardMaintenanceBooth(OwnedCard card)
	{
		return card != null && card.entityData is MaintenanceData;
	}

	public static bool IsCardSecurityGuardBooth(OwnedCard card)
	{
		return card != null && card.entityData is SecurityGuardBoothData;
	}

	public static bool IsCardFoodCourt(OwnedCard card)
	{
		// Delegates to the data rule, so owned cards and placed entities agree on what a food
		// court is.
		return card != null && IsParkEntityDataFoodCourt(card.entityData);
	}

	public static bool DoesCardTypeInfluenceOthers(OwnedCard card)
	{
		// False for a null card. A null entityData fails every type test and the food-court check
		// too.
		return card != null && DoesParkEntityDataInfluenceOthers(card.entityData);
	}

	#endregion

	#region Park entities

	public static bool IsParkEntityProp(ParkEntity entity)
	{
		return entity != null && entity.parkEntityData is PropData;
	}

	public static bool IsParkEntityGiftTreeDecoration(ParkEntity entity)
	{
		return entity != null && entity.parkEntityData is GiftTreePropData;
	}

	public static bool IsParkEntityLoveBirdShop(ParkEntity entity)
	{
		return entity != null && entity.parkEntityData is LoveBirdShopData;
	}

	public static bool IsParkEntityFoodCourt(ParkEntity entity)
	{
		return entity != null && IsParkEntityDataFoodCourt(entity.parkEntityData);
	}

	public static bool IsParkEntityBathroomBooth(ParkEntity entity)
	{
		return entity != null && entity.parkEntityData is BathroomData;
	}

	public static bool IsParkEntityCollectorBooth(ParkEntity entity)
	{
		return entity != null && entity.parkEntityData is CollectorBoothData;
	}

	public static bool IsParkEntityEntertainer(ParkEntity entity)
	{
		return entity != null && entity.parkEntityData is EntertainerData;
	}

	public static bool IsParkEntityInfoBooth(ParkEntity entity)
	{
		return entity != null && entity.parkEntityData is InfoBoothData;
	}

	public static bool IsParkEntityJanitorBooth(ParkEntity entity)
	{
		return entity != null && entity.parkEntityData is JanitorBoothData;
	}

	public static bool IsParkEntityMaintenanceBooth(ParkEntity entity)
	{
		return entity != null && entity.parkEntityData is MaintenanceData;
	}

	public static bool IsParkEntitySecurityGuardBooth(ParkEntity entity)
	{
		return entity != null && entity.parkEntityData is SecurityGuardBoothData;
	}

	/// <summary>
	/// The entities that an info booth's bonus reaches.
	/// </summary>
	public static bool IsParkEntityInfluencableByInfoBooth(ParkEntity entity)
	{
		// Beyond the null check, the rule belongs wholly to
		// CollectableBrick.CanBeAffectedByInfoBooths.
		return entity != null && CollectableBrick.CanBeAffectedByInfoBooths(entity);
	}

	public static bool InfluencesOtherParkEntities(ParkEntity entity)
	{
		// Uses the same data rule as for cards, so editing the private helpers changes entity and
		// card answers together.
		return entity != null && DataInfluencesOtherParkEntities(entity.parkEntityData);
	}

	public static bool InfluencesPathTiles(ParkEntity entity)
	{
		return entity != null && DataInfluencesPathTiles(entity.parkEntityData);
	}

	#endregion
}
