/*
 * Serializable records: one holds per-rarity level amount, gold value and store, receive and give
 * limits for cards; the other holds per-level merge amount, merge cost and experience given.
 */
using System;
using Evrivik.RCTM.GeneratedEnums;

namespace Evrivik.RCTM.Database
{
    [Serializable]
    public class CardPerRarityData
    {
        public CardRarityEnum rarity;
        public int levelAmount;
        public int goldValue;
        public int maxStored;
        public int maxReceive;
        public int maxGive;
    }

    [Serializable]
    public class CardRarityParameterData
    {
        public int level;
        public int amountToMerge;
        public ulong costToMerge;
        public int xpGiven;
    }
}
