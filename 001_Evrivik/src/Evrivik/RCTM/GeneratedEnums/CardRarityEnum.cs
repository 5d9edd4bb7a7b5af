/*
 * Rarities are listed alphabetically, so Rare (4) sorts above Epic (2).
 */
namespace Evrivik.RCTM.GeneratedEnums
{
	public enum CardRarityEnum
	{
		None,
		Common,
		Epic,
		Legendary,
		Rare,
		Special,
		/// <summary>
		/// TotalCount is 6, one past Special.
		/// </summary>
		TotalCount
	}
}
