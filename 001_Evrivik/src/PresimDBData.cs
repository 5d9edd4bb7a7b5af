/*
 * Holds the presim tuning tables: three lists that InitializeParametersFromDB fills from the game
 * database. The calculator reads them through the index enums declared here, and a small constant
 * class sits beside them.
 */
using Evrivik.RCTM.Social;
using System;
using System.Collections.Generic;
using Evrivik.RCTM.AI;
using Evrivik.RCTM.GameSystem;

//Consts file to fix ScriptableObjects and Static Classes
public class PresimConsts
{
    /// <summary>
    /// Same value as the calculator's private MAX_LEVEL_CHECK.
    /// </summary>
    public const int MAX_LEVEL_CHECK = 100;
}
    
public class PresimParameters
{
        /// <summary>
        /// The calculator casts these enum values to int and uses them as list indexes, as it does
        /// for the two enums below. The database rows must therefore come in this exact order, and
        /// a missing row throws when indexed.
        /// </summary>
        public enum AdjustmentIndex
        {
            Toilet, Resto, Ride, Shop
        }

        public enum AdjustmentBonusTypesIndex
        {
            RestoDiversity, InfoBooth, DecoSatisfaction, DecoLoad, Janitor, Entertainer, InfoBoothLoad
        }

        public enum InitialCoverageValueEnum
        {
            Family, Thrill
        }

        [Serializable]
        public class AdjustmentValues
        {
            public string building;
            /// <summary>
            /// Share of a base score kept at zero coverage; full coverage keeps all of it.
            /// </summary>
            public float coverageAdjustment;
            public float needAdjustment;
            public float capacityAdjustment;
            public float satisfactionAdjustment;
            public float scalingAdjustment;
            /// <summary>
            /// Scales the reference-level value that a building's own value is divided by in
            /// building satisfaction.
            /// </summary>
            public float maxNeedAdjustment;
            public float buildingNeedAdjustment;
        }

        [Serializable]
        public class AdjustmentBonusValues
        {
            public string bonusType;
            public float bonus;
        }

        [Serializable]
        public class InitialCoverageValue
        {
            public string rideType;
            public float value;
        }

        [NonSerialized]
        public List<AdjustmentValues> adjustmentValues = new List<AdjustmentValues>();

        public List<AdjustmentBonusValues> bonusValues = new List<AdjustmentBonusValues>();

        public List<InitialCoverageValue> initialCoverageValues = new List<InitialCoverageValue>();

        /// <summary>
        /// Replaces each list with the rows read from the named table.
        /// </summary>
        public void InitializeParametersFromDB()
        {
            adjustmentValues = GameDataManager.GetListFromDatabase<AdjustmentValues>( "AdjustmentValues", true, GameStatus.MainPark);
            bonusValues = GameDataManager.GetListFromDatabase<AdjustmentBonusValues>("BonusValues", true, GameStatus.MainPark);
            initialCoverageValues = GameDataManager.GetListFromDatabase<InitialCoverageValue>( "InitialValue", true, GameStatus.MainPark);
        }
}
