/*
 * Walks a peep to a given block, passing the actor's DestinationEntity and an entrance flag to the
 * controller, and then charges the needs cost of the trip. WalkEnded converts the reported
 * distance into blocks and stores the result and final position. End applies capped per-block
 * decay and the janitor-coverage hygiene penalty. A failed walk in a park with at most one entity
 * flags the peep to leave.
 */
using UnityEngine;
using Evrivik.RCTM.Core.AI;
using System;
using Assets.Scripts.AI.Peeps.Events;
using Evrivik.RCTM.Influence;

namespace Evrivik.RCTM.AI.Peeps
{
    public class WalkToDestinationAction : Evrivik.RCTM.Core.AI.Action
    {
        protected WorldBlock destination;
        /// <summary>
        /// Blocks walked, reset by each Start; it stays zero when the walk ends without
        /// WalkingFinishedEventArgs, so only the hygiene penalty is charged.
        /// </summary>
        public int blocksWalked;
        protected Vector3 finalPosition;
        protected bool isWalkingToEntrance;

        public WalkToDestinationAction(IActionContext context, WorldBlock destination, bool isWalkingToEntrance = false) : base(context) {
            this.destination = destination;
            this.isWalkingToEntrance = isWalkingToEntrance;
        }

        public override void Start()
        {
            blocksWalked = 0;
            Actor actor = this.actionContext as Actor;
            AnimateEventArgs animate = new AnimateEventArgs();
            animate.type = AnimateEventArgs.AnimType.Show;
            actor.Animate(animate);
            actor.Controller.actionEndedCallback += WalkEnded;
            actor.Controller.GoToDestination(destination, actor.DestinationEntity, false, isWalkingToEntrance);
            base.Start();
        }

        public override void End()
        {
            Actor actor = this.actionContext as Actor;

            PeepTravelOvertimeDecayData travelData = SimulationParameters.GetPeepTravelOvertimeDecayData();

            // For example, with maxHygienePerTileDecay 3 and 7 blocks walked, hygiene changes by 3
            // times hygienePerTileDecay, plus the penalty.
            int blockFunMultiplier = Math.Min(travelData.maxFunPerTileDecay, blocksWalked);
            int blockHygieneMultiplier = Math.Min(travelData.maxHygienePerTileDecay, blocksWalked);
            int blockFoodMultiplier = Math.Min(travelData.maxFoodPerTileDecay, blocksWalked);

            // check if hygiene should be decreased by janitor being nearby
            float hygienePenalty = InfluenceSystem.Instance.GetHygienePenaltyFromJanitorCoverage();

            actor.PeepNeeds.AddValuesToNeeds(blockFunMultiplier * travelData.funPerTileDecay, 
                                            blockHygieneMultiplier * travelData.hygienePerTileDecay + hygienePenalty, 
                                            blockFoodMultiplier * travelData.foodPerTileDecay);
            

            //Check if it still has any reason to stay in park
            if (!result 
                && ParkManager.currentPark != null 
                && ParkManager.currentPark.GetTotalParkEntitiesAmount() <= 1)
            {
                // Unlike a random walk, leaving is forced only when this walk failed and the park
                // has one entity or none.
                actor.ForceLeavePark = true;
            }
            base.End();
        }

        protected void WalkEnded(EventArgs args)
        {
            WalkingFinishedEventArgs result = args as WalkingFinishedEventArgs;
            if (result != null)
            {
                // Integer division, so a reported distance of 29 counts as 2 blocks.
                blocksWalked = result.Distance / 10;
                this.result = result.Result;
                this.finalPosition = result.FinalPosition;
            }
            else
            {
                this.result = false;
            }

            Actor actor = this.actionContext as Actor;
            actor.Controller.actionEndedCallback -= WalkEnded;
            End();
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
