/*
 * Weighting kinds for a choice, with None at 0.
 */
namespace Evrivik.RCTM.GeneratedEnums
{
	public enum ChoiceWeightTypeEnum
	{
		None,
		Ipref,
		PriceRatio,
		Level,
		Recent
	}
}
