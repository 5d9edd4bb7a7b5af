using Evrivik.RCTM.GeneratedEnums;

namespace Copper.Data
{
	/// <summary>
	/// A row of the CardRarityUnlockLevel table: the player level that unlocks a card rarity.
	/// </summary>
	[System.Serializable]
	public class CardRarityUnlockLevel
	{
		public CardRarityEnum cardRarity;
		public int levelUnlock;
	}
}
