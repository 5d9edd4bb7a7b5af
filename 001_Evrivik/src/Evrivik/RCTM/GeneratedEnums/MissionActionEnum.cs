/*
 * Actions a mission can ask for, numbered in declaration order from None (0) to AcquireCardAny
 * (21).
 */
namespace Evrivik.RCTM.GeneratedEnums
{
	public enum MissionActionEnum
	{
		None,
		Place,
		Upgrade,
		AcquireCard,
		Gather,
		CollectBuilding,
		Spend,
		OpenPack,
		FixRide,
		ConnectPath,
		Visit,
		Reach,
		Augment,
		Research,
		Marketing,
		Expand,
		Send,
		Tap,
		PlaceShop,
		UpgradeCommon,
		PlaceProp,
		AcquireCardAny
	}
}
