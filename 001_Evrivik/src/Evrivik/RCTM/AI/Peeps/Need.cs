/*
 * Holds one need level for a peep together with the entity card types that can satisfy it.
 */
using UnityEngine;
using Evrivik.RCTM.GeneratedEnums;

namespace Evrivik.RCTM.AI.Peeps
{
    public class Need
    {
        #region Statics

        public static readonly float Max_Need_Value = 100;
        public static readonly float Min_Need_Value = -1;

        #endregion Statics

        protected float percentage;
        protected CardTypeEnum[] relatedEntityTypes;

        /// <summary>
        /// Every new need starts full at Max_Need_Value (100); the params array is kept as passed,
        /// so a call with no types gives an empty array.
        /// </summary>
        public Need(params CardTypeEnum[] relatedEntityTypes)
        {
            this.relatedEntityTypes = relatedEntityTypes;
            this.percentage = Max_Need_Value;
        }

        public float Percentage
        {
            get { return percentage; }
            set { percentage = value; }
        }

        public CardTypeEnum[] RelatedEntityTypes
        {
            get { return relatedEntityTypes; }
        }
    }
}
