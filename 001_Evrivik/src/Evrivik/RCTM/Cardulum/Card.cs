using Evrivik.RCTM.Player;
using UnityEngine;

namespace Evrivik.RCTM.Cardulum
{
    /// <summary>
    /// A computed card object, tied to its base stats of <see cref="BaseCardData"/>
    /// and with an added amount of the current instance
    /// </summary>
    public class Card
    {
        public BaseCardData entityData;
        public int amount;
        public int remainingAmount;
        public int convertedCoins;

        /// <summary>
        /// remainingAmount and convertedCoins stay 0 until ConvertExceedsToCoins runs.
        /// </summary>
        public Card(BaseCardData entityData, int amount)
        {
            this.entityData = entityData;
            this.amount = amount;
        }

        /// <summary>
        /// Counts how many cards exceed their max storage and converts them to coins for the corresponding amount
        /// remainingAmount is adjusted
        /// </summary>
        public void ConvertExceedsToCoins()
        {
            // Example: amount 10 with room for 7 converts 3 cards and keeps 7. With room for 10 or
            // more, nothing converts.
            int cappedAmount = Mathf.Max(0, this.amount - this.entityData.GetRemainingStoredSum());
            this.remainingAmount = this.amount - cappedAmount;
            this.convertedCoins = cappedAmount * this.entityData.GetGoldValue();
            if (this.convertedCoins > 0)
            {
                // Each call credits the wallet again.
                Wallet.Instance.AddSoftCurrency((ulong)this.convertedCoins, true);
            }
        }
    }
}
