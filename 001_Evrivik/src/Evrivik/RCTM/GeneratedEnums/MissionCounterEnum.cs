/*
 * Counter kinds, split between flat amounts and ratios, with None at 0.
 */
namespace Evrivik.RCTM.GeneratedEnums
{
	public enum MissionCounterEnum
	{
		None,
		SetSpecific,
		RandomNotPlaced,
		FlatAmount,
		MaxOwnedRatio,
		CurrentRatio,
		CurrentFlat
	}
}
