/*
 * Pairs a coaster identifier string with a card identifier string.
 */
using System;

namespace Evrivik.RCTM.Database
{
    [Serializable]
    public class CoasterRecipe
    {
        public string coaster;
        public string card;
    }
}
