/*
 * Sets a random trading-fair objective within the table's bounds. It requires a non-tutorial,
 * non-start table, a player level at or above the fair's unlock level, and at least one tradable
 * card.
 */
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;

public class MissionTradingFair : MissionObjective, IEventObserver
{
	/// <summary>
	/// Generate a mission in Tutorial or regular mode. No need for tuto override
	/// </summary>
	public override void Generate()
	{
		// When any condition fails, objective1 keeps its previous value.
		if (mission.missionTable.tutoOrStart == false
			&& Account.Instance.PlayerLevel >= LandmarkDatabase.GetTradingFairUnlockLevel
			&& HasCardToTrade())
		{
			int min = GetMinObjective1();
			int max = GetMaxObjective1();
			int value = RandomNumberGenerator.Instance.Range(min, max + 1);
			objective1 = (ulong)value;
		}
	}

	/// <summary>
	/// A card can be traded when fair data exists for its rarity and the player owns at least
	/// amountGiven copies. It is also rejected when the fair's output is Special and every Special
	/// card is already owned. The method returns true at the first valid card, and false for an
	/// empty inventory.
	/// </summary>
	protected bool HasCardToTrade()
	{
		System.Collections.Generic.List<Evrivik.RCTM.Cardulum.OwnedCard> cards = Evrivik.RCTM.Cardulum.CardInventory.Instance.Cards;
		for (int i = 0, count = cards.Count; i < count; i++)
		{
			Evrivik.RCTM.Cardulum.OwnedCard card = cards[i];
			TradingFairData tfData = LandmarkDatabase.GetTradingFairData(card.entityData.cardRarity);
			bool isValid = true;
			if(tfData == null)
			{
				isValid = false;
			}
			else if(card.amount < tfData.amountGiven)
			{
				isValid = false;
			}
			else if(tfData.rarityOutput == CardRarityEnum.Special
				&& Evrivik.RCTM.Cardulum.CardInventory.Instance.IsOwningAllCardsFromRarity(tfData.rarityOutput, true))
			{
				isValid = false;
			}
			if(isValid)
				return true;
		}
		return false;
	}
}
