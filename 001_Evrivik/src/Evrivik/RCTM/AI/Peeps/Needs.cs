/*
 * Holds a peep's three need levels (fun, satiety and hygiene), each tied to the card types that
 * can satisfy it, and ranks them as lowest, middle and highest. Each setter clamps the levels and
 * then re-ranks them through UpdateMaxMinMiddleValues. That method sorts the levels and then moves
 * hygiene or satiety out of the lowest slot when it is at or above its configured threshold. The
 * Get...NeedEntityTypes methods turn the ranking into card types for callers.
 * CalculateNeedsSatisfaction is a separate static calculation that reads only its arguments and
 * the thresholds.
 */
using Evrivik.RCTM.GeneratedEnums;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evrivik.RCTM.AI.Peeps
{
    public class Needs
    {
        public enum NeedType
        {
            Fun = 0,
            Satiety = 1,
            Hygiene = 2
        }

        /// <summary>
        /// Each constructor adds exactly one Need per NeedType, so the indexers below always find
        /// their key.
        /// </summary>
        private Dictionary<NeedType, Need> needsTable;

        /// <summary>
        /// These hold the highest, middle and lowest need after the last ranking, and they index
        /// needsTable in the getters below.
        /// </summary>
        private NeedType maxNeed;
        private NeedType middleNeed;
        private NeedType minNeed;

        /// <summary>
        /// Percentages are not set here, and the ranking is set by hand to the order that
        /// UpdateMaxMinMiddleValues gives when all three levels are equal.
        /// </summary>
        public Needs()
        {
            needsTable = new Dictionary<NeedType, Need>();
            needsTable.Add(NeedType.Hygiene, new Need(CardTypeEnum.Utilities));
            needsTable.Add(NeedType.Satiety, new Need(CardTypeEnum.Resto));
            needsTable.Add(NeedType.Fun, new Need(CardTypeEnum.BYO, CardTypeEnum.FlatRide, CardTypeEnum.Shop));
            maxNeed = NeedType.Hygiene;
            middleNeed = NeedType.Satiety;
            minNeed = NeedType.Fun;
        }

        /// <summary>
        /// The argument order is fun, hygiene, satiety, and the values are stored without clamping
        /// before ranking.
        /// </summary>
        public Needs(float fun,  float hygiene, float satiety)
        {
            needsTable = new Dictionary<NeedType, Need>();
            needsTable.Add(NeedType.Fun, new Need(CardTypeEnum.BYO, CardTypeEnum.FlatRide, CardTypeEnum.Shop));
            needsTable.Add(NeedType.Satiety, new Need(CardTypeEnum.Resto));
            needsTable.Add(NeedType.Hygiene, new Need(CardTypeEnum.Utilities));
            needsTable[NeedType.Fun].Percentage = fun;
            needsTable[NeedType.Satiety].Percentage = satiety;
            needsTable[NeedType.Hygiene].Percentage = hygiene;
            UpdateMaxMinMiddleValues();
        }

        /// <summary>
        /// Builds fresh Need objects and copies only the three percentages, so changing one
        /// instance's levels later does not change the other's.
        /// </summary>
        public Needs(Needs from)
        {
            needsTable = new Dictionary<NeedType, Need>();
            needsTable.Add(NeedType.Fun, new Need(CardTypeEnum.BYO, CardTypeEnum.FlatRide, CardTypeEnum.Shop));
            needsTable.Add(NeedType.Satiety, new Need(CardTypeEnum.Resto));
            needsTable.Add(NeedType.Hygiene, new Need(CardTypeEnum.Utilities));
            needsTable[NeedType.Fun].Percentage = from.Fun;
            needsTable[NeedType.Satiety].Percentage = from.Satiety;
            needsTable[NeedType.Hygiene].Percentage = from.Hygiene;
            UpdateMaxMinMiddleValues();
        }

        /// <summary>
        /// Restarts the needs to the max possible value.
        /// </summary>
        public void RestartNeeds()
        {
            // Setting all three levels to the same maximum matches the hardcoded ranking below,
            // which is the order the sort gives for equal levels.
            needsTable[NeedType.Fun].Percentage = Need.Max_Need_Value;
            needsTable[NeedType.Satiety].Percentage = Need.Max_Need_Value;
            needsTable[NeedType.Hygiene].Percentage = Need.Max_Need_Value;
            maxNeed = NeedType.Hygiene;
            middleNeed = NeedType.Satiety;
            minNeed = NeedType.Fun;          
        }

        public float Fun
        {
            get { return needsTable[NeedType.Fun].Percentage; }
        }

        public float Satiety
        {
            get { return needsTable[NeedType.Satiety].Percentage; }
        }

        public float Hygiene
        {
            get { return needsTable[NeedType.Hygiene].Percentage; }
        }

        /// <summary>
        /// Adds the deltas and clamps each result into Need's min to max range; for example, with a
        /// maximum of 100, hygiene 90 plus 25 ends at 100. The parameter order is fun, hygiene,
        /// satiety.
        /// </summary>
        public void AddValuesToNeeds(float Fun, float Hygiene, float Satiety)
        {
            needsTable[NeedType.Hygiene].Percentage += Hygiene;
            needsTable[NeedType.Fun].Percentage += Fun;
            needsTable[NeedType.Satiety].Percentage += Satiety;

            ClampNeed(needsTable[NeedType.Hygiene]);
            ClampNeed(needsTable[NeedType.Fun]);
            ClampNeed(needsTable[NeedType.Satiety]);

            //Calculate max min middle need values
            UpdateMaxMinMiddleValues();
        }

        public void SetNeedsToValues(float Fun, float Hygiene, float Satiety)
        {
            needsTable[NeedType.Hygiene].Percentage = Hygiene;
            needsTable[NeedType.Fun].Percentage = Fun;
            needsTable[NeedType.Satiety].Percentage = Satiety;

            ClampNeed(needsTable[NeedType.Hygiene]);
            ClampNeed(needsTable[NeedType.Fun]);
            ClampNeed(needsTable[NeedType.Satiety]);

            //Calculate max min middle need values
            UpdateMaxMinMiddleValues();
        }

        /// <summary>
        /// Clamps in place by raising the value to Min_Need_Value first and then lowering it to
        /// Max_Need_Value.
        /// </summary>
        protected void ClampNeed(Need need)
        {
            need.Percentage = Math.Max(Need.Min_Need_Value, need.Percentage);
            need.Percentage = Math.Min(Need.Max_Need_Value, need.Percentage);
        }

        protected void UpdateMaxMinMiddleValues()
        {
            PeepNeedThresholdData needThresholdData = SimulationParameters.GetPeepNeedThresholdData();
            
            //Get needs levels
            float funLvl = needsTable[NeedType.Fun].Percentage;
            float foodLvl = needsTable[NeedType.Satiety].Percentage;
            float hygieneLvl = needsTable[NeedType.Hygiene].Percentage;


            // The nested comparisons sort the three levels in ascending order; on ties, Fun is
            // placed lowest, then Satiety, then Hygiene.
            NeedType currentLow, currentMiddle, currentHigh;

            //get low and Highest need value
            if (funLvl <= foodLvl)
            {
                if (funLvl <= hygieneLvl)
                {
                    currentLow = NeedType.Fun;
                    if (foodLvl <= hygieneLvl)
                    {
                        currentMiddle = NeedType.Satiety;
                        currentHigh = NeedType.Hygiene;
                    }
                    else
                    {
                        currentMiddle = NeedType.Hygiene;
                        currentHigh = NeedType.Satiety;
                    }
                }
                else
                {
                    currentLow = NeedType.Hygiene;
                    currentMiddle = NeedType.Fun;
                    currentHigh = NeedType.Satiety;
                }
            }
            else
            {
                if (foodLvl <= hygieneLvl)
                {
                    currentLow = NeedType.Satiety;

                    if (funLvl <= hygieneLvl)
                    {
                        currentMiddle = NeedType.Fun;
                        currentHigh = NeedType.Hygiene;
                    }else {
                        currentMiddle = NeedType.Hygiene;
                        currentHigh = NeedType.Fun;
                    }
                }
                else
                {
                    currentLow = NeedType.Hygiene;
                    currentMiddle = NeedType.Satiety;
                    currentHigh = NeedType.Fun;
                }
            }

            // Check if hygiene is not below threshold
            if (currentLow == NeedType.Hygiene && hygieneLvl >= needThresholdData.hygiene)
            {
                //swap low and middle
                NeedType newMiddle = currentLow;
                currentLow = currentMiddle;
                currentMiddle = newMiddle;
            }

            //Check if food is not below threshold
            if (currentLow == NeedType.Satiety && foodLvl >= needThresholdData.food)
            {
                currentLow = NeedType.Fun;
                if (currentMiddle == NeedType.Fun)
                {
                    currentMiddle = NeedType.Satiety;
                }
                else
                {
                    currentHigh = NeedType.Satiety;
                }
            }
            minNeed = currentLow;
            middleNeed = currentMiddle;
            maxNeed = currentHigh;
        }

        public CardTypeEnum[] GetMaxNeedEntityTypes()
        {
            return needsTable[maxNeed].RelatedEntityTypes;
        }

        /// <summary>
        /// Returns the card types tied to the lowest ranked level; for example, Resto when satiety
        /// ranks lowest.
        /// </summary>
        public CardTypeEnum[] GetMinNeedEntityTypes()
        {
            return needsTable[minNeed].RelatedEntityTypes;
        }

        public CardTypeEnum[] GetMiddleNeedEntityTypes()
        {
            return needsTable[middleNeed].RelatedEntityTypes;
        }

        /// <summary>
        /// This is static and uses no instance. Fun is clamped to 0 to 100. Food and hygiene count
        /// as a full 100 at or above their threshold, and below it they lose their factor in points
        /// per unit.
        /// </summary>
        public static void CalculateNeedsSatisfaction(float fun, float food, float hygiene, 
            out float calculatedFun, out float calculatedFood, 
            out float calculatedHygiene, out float calculatedSatisfaction)
        {
            PeepNeedThresholdData needThresholdData = SimulationParameters.GetPeepNeedThresholdData();

            //Clamp Fun value
            if (fun > 100f)
            {
                calculatedFun = 100f;
            }
            else if (fun < 0f)
            {
                calculatedFun = 0f;
            }
            else
            {
                calculatedFun = fun;
            }

            
            if(food >= needThresholdData.food)
            {
                calculatedFood = 100f;
            }
            else
            {
                // For example, with a food threshold of 40 and a foodFactor of 2, food 30 gives
                // 100 - (10 * 2) = 80; the clamp catches factors that overshoot either end.
                calculatedFood = 100f - ((needThresholdData.food - food) * needThresholdData.foodFactor);

                if (calculatedFood > 100f)
                {
                    calculatedFood = 100f;
                }
                else if (calculatedFood < 0f)
                {
                    calculatedFood = 0f;
                }
            }

            if(hygiene >= needThresholdData.hygiene)
            {
                calculatedHygiene = 100f;
            }
            else
            {
                calculatedHygiene = 100f - ((needThresholdData.hygiene - hygiene) * needThresholdData.hygieneFactor);

                if (calculatedHygiene > 100f)
                {
                    calculatedHygiene = 100f;
                }
                else if (calculatedHygiene < 0f)
                {
                    calculatedHygiene = 0f;
                }
            }

            // A plain average of the three scores; for example, fun 60, food 80 and hygiene 100
            // give 80.
            calculatedSatisfaction = (calculatedFun + calculatedFood + calculatedHygiene) / 3f;

            if (calculatedSatisfaction > 100f)
            {
                calculatedSatisfaction = 100f;
            }
        }

    }
}
