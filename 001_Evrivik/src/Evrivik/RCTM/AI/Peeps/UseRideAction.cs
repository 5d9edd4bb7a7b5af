/*
 * Runs a peep's visit to its destination entity. Start hides the actor, marks it as using a ride
 * and waits on the actor's actionEvent; finishUsing then frees one place of capacity and calls
 * End. End changes the needs according to the entity's card type, adding a first-visit bonus, a
 * price ratio multiplier and decoration or preference bonuses where they apply. It then picks at
 * most one thought, trying special feedback first and then a fixed chain of fallbacks, and
 * expresses it if one was found.
 */
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Core.AI;
using Evrivik.RCTM.Influence;
using Evrivik.RCTM.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Evrivik.RCTM.AI.Peeps
{
    public class UseRideAction : Evrivik.RCTM.Core.AI.Action
    {
        /// <summary>
        /// This is set to true in Start, and End applies needs and thoughts only while it is true.
        /// </summary>
        protected bool success;

        public UseRideAction(IActionContext context) : base(context) { }

        /// <summary>
        /// The actor stays hidden during the visit, and UsingRide stays true until finishUsing
        /// clears it.
        /// </summary>
        public override void Start()
        {
            Actor actor = this.actionContext as Actor;
            success = true;

            Assets.Scripts.AI.Peeps.Events.AnimateEventArgs animate = new Assets.Scripts.AI.Peeps.Events.AnimateEventArgs();
            animate.type = Assets.Scripts.AI.Peeps.Events.AnimateEventArgs.AnimType.Hide;
            actor.Animate(animate);
            // finishUsing, not the controller callback, ends this action, so the handler stays
            // attached until the actor raises actionEvent.
            actor.actionEvent += finishUsing;
            actor.UsingRide = true;

            base.Start();
        }

        public override void End()
        {
            // Each rate stays 0 unless its card type branch sets it, so a failed lookup adds
            // nothing beyond the activity decay.
            float funRate = 0f;
            float hygieneRate = 0f;
            float foodRate = 0f;

            Actor actor = this.actionContext as Actor;

            // Activity decay is added to the needs a visit does not feed; for example, a shop
            // visit adds its fun, plus decay on hygiene and food.
            PeepActivityOvertimeDecayData activityData = SimulationParameters.GetPeepActivityOvertimeDecayData();

            if (success)
            {
                PeepsThoughtsDisplayManager displayManager = PeepsThoughtsDisplayManager.Instance;
                Assets.Scripts.AI.Peeps.Events.PeepThoughtEventArgs.ThoughtType thoughtFeedback = Assets.Scripts.AI.Peeps.Events.PeepThoughtEventArgs.ThoughtType.None;
                ParkEntity parkEntityThought = null;

                // First Time visited ride
                // List.find to return null if not found
                int firstTimeFunBonus = actor.visitedEntitiesId.Find(delegate (String id) { return string.Compare(id, actor.DestinationEntity.parkEntityData.identificationName) == 0; }) != null ? 0 : SimulationParameters.GetFirstTimeBonusValue();
                // Recording the id makes each later visit to the same entity give no bonus; if the
                // configured bonus is 0, the id is not recorded.
                if (firstTimeFunBonus != 0)
                {
                    actor.visitedEntitiesId.Add(actor.DestinationEntity.parkEntityData.identificationName);
                }

                //Get ride price bonus info
                SimulationParameters.RidePriceRatioBonusInfo ridePriceRatioBonusInfo = null;
                CollectableBrick collectable = actor.DestinationEntity.construction.GetBrick<CollectableBrick>();
                // Entities without a CollectableBrick get no bonus info, which leads to the
                // logging path below and a neutral multiplier of 1.
                if(collectable != null)
                {
                    ridePriceRatioBonusInfo = SimulationParameters.GetRidePriceBonus(collectable.GetPriceDifference());
                }
                //Set percent bonus to apply

                float ridePriceRatioBonus = 1.0f;
                if (ridePriceRatioBonusInfo == null)
                {
                    DebugLogger.Instance.Log(actor, DebugLogger.DebugMsgType.GeneralMsg, "Error: could not find ride price bonus information, check the database!");
                }
                else
                {
                    ridePriceRatioBonus = ridePriceRatioBonusInfo.ridePriceBonus.priceRatioBonus;
                }


                
                // Card types without a case leave the needs unchanged but still go through the
                // thought selection below.
                switch (actor.DestinationEntity.parkEntityData.cardType)
                {
                    case CardTypeEnum.BYO:
                    case CardTypeEnum.FlatRide:
                        int rideExc;
                        int rideInt;
                        int nausea;
                        // Fun is added only when both excitement and intensity are available for
                        // the entity's level; otherwise the first-visit bonus is not applied
                        // either.
                        if ((actor.DestinationEntity.Excitement(actor.DestinationEntity.Level, out rideExc)) && (actor.DestinationEntity.Intensity(actor.DestinationEntity.Level, out rideInt)))
                        {
                            // Intensity preference modifier
                            int funFromIntModifier = SimulationParameters.GetIPrefBonusValue(rideInt, actor.Profile.peepCategory.ridePreference);

                            // Decoration modifier
                            int funFromDecorationModifier = 0;
                            DecoratedBrick decorationBrick = actor.DestinationEntity.construction.GetBrick<DecoratedBrick>();
                            if (decorationBrick != null)
                            {
                                funFromDecorationModifier = decorationBrick.DecoValue;
                            }

                            // For example, excitement 40, an intensity modifier of 10, a price
                            // ratio of 1.2, a first-visit bonus of 15, decoration 3 and a deco
                            // bonus of 2 give (40 + 10) * 1.2 + 15 + 3 * 2 = 81.
                            funRate = (rideExc + funFromIntModifier) * (ridePriceRatioBonus) + firstTimeFunBonus + funFromDecorationModifier * SimulationParameters.GetDecoBonusValue();

                            //Prepare results
                            if (funFromIntModifier > 0)
                            {
                                thoughtFeedback = Assets.Scripts.AI.Peeps.Events.PeepThoughtEventArgs.ThoughtType.FavoriteRideFeedback;
                                parkEntityThought = actor.DestinationEntity;
                            }
                            

                        }

                        // Check if peep is near garbage

                        if (actor.Awareness.GetCurrentBlock().HasGarbageNearby())
                        {
                            // Nearby garbage replaces any favourite ride thought chosen above and
                            // still points the thought at the destination entity.
                            thoughtFeedback = displayManager.GetJanitorDirtyTriggerThought();
                            parkEntityThought = actor.DestinationEntity;
                        }

                        if (actor.DestinationEntity.Nausea(actor.DestinationEntity.Level, out nausea))
                        {
                            // Nausea lowers hygiene by the nausea value times a factor looked up
                            // from that same value.
                            hygieneRate = -nausea * SimulationParameters.GetHygieneBonusValue(nausea);
                        }

                        // The arguments are fun, hygiene, satiety, and activity decay is added to
                        // hygiene and food on top of the ride's own effect.
                        actor.PeepNeeds.AddValuesToNeeds(funRate, hygieneRate+activityData.hygienePerActivityDecay, activityData.foodPerActivityDecay);
                        break;

                    case CardTypeEnum.Shop:
                        int shopFun;
                        if (actor.DestinationEntity.parkEntityData is ShopData && ((ShopData)actor.DestinationEntity.parkEntityData).Fun(actor.DestinationEntity.Level, out shopFun))
                        {
                            // Shops scale fun by the price ratio and add the first-visit bonus,
                            // but get no intensity or decoration modifiers.
                            funRate = shopFun * ridePriceRatioBonus + firstTimeFunBonus;
                        }
                        actor.PeepNeeds.AddValuesToNeeds(funRate, activityData.hygienePerActivityDecay, activityData.foodPerActivityDecay);
                        break;

                    case CardTypeEnum.Resto:
                        int restoFood;
                        int hygieneOut;
                        if (actor.DestinationEntity.parkEntityData is RestoData && ((RestoData)actor.DestinationEntity.parkEntityData).Food(actor.DestinationEntity.Level, out restoFood))
                        {
                            int foodPriceBonus = 0;
                            if (actor.DestinationEntity.parkEntityData is RestoData)
                            {
                                RestoData restoData = (RestoData)actor.DestinationEntity.parkEntityData;
                                // A matching food preference, or a restaurant serving all food
                                // types, adds the preference bonus and also leads to the favourite
                                // food thought.
                                if (actor.Profile.foodPreference == restoData.foodType
                                    || restoData.foodType == FoodTypeEnum.All)
                                {
                                    foodPriceBonus = SimulationParameters.GetFoodPreferenceBonusValue();
                                }
                            }
                            foodRate = restoFood + foodPriceBonus;

                            //Prepare results
                            if (foodPriceBonus > 0)
                            {
                                thoughtFeedback = Assets.Scripts.AI.Peeps.Events.PeepThoughtEventArgs.ThoughtType.FavoriteFoodFeedback;
                                parkEntityThought = actor.DestinationEntity;
                            }
                        }

                        if (actor.DestinationEntity.parkEntityData is RestoData && ((RestoData)actor.DestinationEntity.parkEntityData).Hygiene(actor.DestinationEntity.Level, out hygieneOut))
                        {
                            hygieneRate = -hygieneOut;
                        }
                        // Fun gets only the activity decay here, while food carries the
                        // restaurant's food value plus any preference bonus.
                        actor.PeepNeeds.AddValuesToNeeds(activityData.funPerActivityDecay, hygieneRate+activityData.hygienePerActivityDecay, foodRate);
                        break;

                    case CardTypeEnum.Utilities:
                        if (actor.DestinationEntity.parkEntityData is BathroomData)
                        {
                            // A bathroom adds 100 to hygiene, which AddValuesToNeeds clamps to the
                            // maximum; unlike the other types, no hygiene activity decay is added.
                            hygieneRate = 100f;
                        }
                        actor.PeepNeeds.AddValuesToNeeds(activityData.funPerActivityDecay, hygieneRate, activityData.foodPerActivityDecay);
                        break;
                }

                // Try to trigger needs, directional thoughts if no special feedback was found
                if (thoughtFeedback == Assets.Scripts.AI.Peeps.Events.PeepThoughtEventArgs.ThoughtType.None)
                {
                    // Price ratio thought
                    if (ridePriceRatioBonusInfo != null && ridePriceRatioBonusInfo.status == SimulationParameters.GetBestEntrancePriceBonusEnumValue())
                    {
                        // The good deal thought needs bonus info whose status equals the best
                        // entrance price bonus value.
                        thoughtFeedback = Assets.Scripts.AI.Peeps.Events.PeepThoughtEventArgs.ThoughtType.FoundGoodDeal;
                        parkEntityThought = actor.DestinationEntity;
                    }

                    // Building decoration thought
                    else if (displayManager.ShouldNoticeDecoration(actor.DestinationEntity))
                    {
                        // Good deal, decoration, entertainer and mid-life mood form an else-if
                        // chain, so only the first test that passes gets the chance to set a
                        // thought.
                        thoughtFeedback = Assets.Scripts.AI.Peeps.Events.PeepThoughtEventArgs.ThoughtType.DecorationFeedback;
                        parkEntityThought = actor.DestinationEntity;
                    }
                    else if (displayManager.ShouldNoticeEntertainer((GuestActor)actor, out parkEntityThought))
                    {
                        // If the check passes but reports no entity, no thought is set and the
                        // fallbacks below still run.
                        if (parkEntityThought != null)
                        {
                            thoughtFeedback = Assets.Scripts.AI.Peeps.Events.PeepThoughtEventArgs.ThoughtType.EntertainerFeedback;
                        }                        
                    }
                    else if (!actor.MidLifeMoodThoughtHandled && displayManager.ShouldPeepDisplayMidLifeMoodThought(actor.visitedEntitiesId.Count))
                    {
                        // The flag is set first, which keeps this branch from running again for
                        // this actor while the flag stays set.
                        actor.MidLifeMoodThoughtHandled = true;

                        thoughtFeedback = displayManager.GetMoodThought(actor.GetStatisfactionState());
                    }
                    if (thoughtFeedback == Assets.Scripts.AI.Peeps.Events.PeepThoughtEventArgs.ThoughtType.None)
                    {
                        // Needs are passed as fractions rather than percentages; for example, fun
                        // 45 is passed as 0.45.
                        thoughtFeedback = displayManager.GetCriticalConditionThought(actor.PeepNeeds.Fun / 100f, actor.PeepNeeds.Satiety / 100f, actor.PeepNeeds.Hygiene / 100f, actor);
                    }
                    // InfoPoint coverage feedback if no other was found
                    if (thoughtFeedback == Assets.Scripts.AI.Peeps.Events.PeepThoughtEventArgs.ThoughtType.None)
                    {
                        // Each fallback runs only while no thought has been found, so the order
                        // sets priority: info, mechanic, janitor and entertainer coverage, then
                        // capacity, then quality.
                        thoughtFeedback = displayManager.GetInfoBoothCoverageThought();
                    }
                    // MechanicPoint coverage feedback if no other was found
                    if (thoughtFeedback == Assets.Scripts.AI.Peeps.Events.PeepThoughtEventArgs.ThoughtType.None)
                    {
                        thoughtFeedback = displayManager.GetMechanicBoothCoverage();
                    }
                    // JanitorPoint coverage feedback if no other was found
                    if (thoughtFeedback == Assets.Scripts.AI.Peeps.Events.PeepThoughtEventArgs.ThoughtType.None)
                    {
                        thoughtFeedback = displayManager.GetJanitorBoothCoverage();
                    }
                    // EntertainerPoint coverage feedback if no other was found
                    if (thoughtFeedback == Assets.Scripts.AI.Peeps.Events.PeepThoughtEventArgs.ThoughtType.None)
                    {
                        thoughtFeedback = displayManager.GetEntertainerBoothCoverage();
                    }
                    if (thoughtFeedback == Assets.Scripts.AI.Peeps.Events.PeepThoughtEventArgs.ThoughtType.None)
                    {
                        thoughtFeedback = displayManager.GetBuildingCapacityThought(actor.DestinationEntity, actor);
                    }
                    if (thoughtFeedback == Assets.Scripts.AI.Peeps.Events.PeepThoughtEventArgs.ThoughtType.None)
                    {
                        thoughtFeedback = displayManager.GetBuildingQualityThought(actor.DestinationEntity, actor);
                    }
                }
                // At most one thought is expressed per visit, aimed at parkEntityThought, which
                // may be null for need or coverage thoughts.
                if (thoughtFeedback != Assets.Scripts.AI.Peeps.Events.PeepThoughtEventArgs.ThoughtType.None)
                {
                    Assets.Scripts.AI.Peeps.Events.PeepThoughtEventArgs evArgs = new Assets.Scripts.AI.Peeps.Events.PeepThoughtEventArgs();
                    evArgs.type = thoughtFeedback;
                    evArgs.parkEntityThoughtAbout = parkEntityThought;
                    actor.ExpressIdea(evArgs);
                }

            }
            base.End();
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Frees one place of the destination's capacity through its BasicBrick, if it has one, and
        /// detaches itself before End so a repeated actionEvent does not reach this handler again.
        /// </summary>
        protected void finishUsing(EventArgs args) {
            Actor actor = this.actionContext as Actor;

            // Remove Peep from capacity
            var basicBrick = actor.DestinationEntity.construction.GetBrick<BasicBrick>();

            if (basicBrick != null)
            {
                basicBrick.RemovePeepFromEntity(1);
            }

            actor.actionEvent -= finishUsing;

            actor.UsingRide = false;

            //Finish action reporting result
            End();

        }
    }
}
