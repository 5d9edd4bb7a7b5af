/*
 * Walks a peep to a neighbouring block or a random destination and then charges the needs cost of
 * the trip. Start shows the actor, hooks WalkEnded to the controller and picks the target.
 * WalkEnded converts the reported distance into blocks and stores the result. End applies capped
 * per-block decay plus a janitor-coverage hygiene penalty, and flags the peep to leave when the
 * park has no entities.
 */
using UnityEngine;
using Evrivik.RCTM.Core.AI;
using System;
using Assets.Scripts.AI.Peeps.Events;
using Evrivik.RCTM.Influence;

namespace Evrivik.RCTM.AI.Peeps
{
    public class RandomWalkAction : Evrivik.RCTM.Core.AI.Action
    {
        /// <summary>
        /// Walked distance in blocks, reset by each Start; it stays zero when the walk ends without
        /// WalkingFinishedEventArgs, so only the hygiene penalty is then charged.
        /// </summary>
        public int blocks;
        protected Vector3 finalPosition;
        protected bool sendToNeighbour;

        public RandomWalkAction(IActionContext context, bool sendToNeighbour = false) : base(context) {
            this.sendToNeighbour = sendToNeighbour;
        }

        public override void Start()
        {
            blocks = 0;

            Actor actor = this.actionContext as Actor;
            AnimateEventArgs animate = new AnimateEventArgs();
            animate.type = AnimateEventArgs.AnimType.Show;
            actor.Animate(animate);
            actor.Controller.actionEndedCallback += WalkEnded;

            //Is actor being sent to neighbour
            if (sendToNeighbour) {
                // The field is overwritten with the outcome. If no neighbour block is chosen, the
                // random destination below is used, and a later Start on this instance tries a
                // neighbour only if this attempt succeeded.
                sendToNeighbour = actor.Controller.SendToNeighbourBlock();
            }

            if (!sendToNeighbour) {
                actor.Controller.SelectRandomDestination(false);
            }
            
            base.Start();
        }

        public override void End()
        {
            Actor actor = this.actionContext as Actor;

            PeepTravelOvertimeDecayData travelData = SimulationParameters.GetPeepTravelOvertimeDecayData();

            // Each decay is capped per need; for example, with maxFunPerTileDecay 5, an 8 block
            // walk charges 5 times funPerTileDecay.
            int blockFunMultiplier = Math.Min(travelData.maxFunPerTileDecay, blocks);
            int blockHygieneMultiplier = Math.Min(travelData.maxHygienePerTileDecay, blocks);
            int blockFoodMultiplier = Math.Min(travelData.maxFoodPerTileDecay, blocks);

            // check if hygiene should be decreased by janitor being nearby
            float hygienePenalty = InfluenceSystem.Instance.GetHygienePenaltyFromJanitorCoverage();

            actor.PeepNeeds.AddValuesToNeeds(blockFunMultiplier * travelData.funPerTileDecay,
                                            blockHygieneMultiplier * travelData.hygienePerTileDecay + hygienePenalty,
                                            blockFoodMultiplier * travelData.foodPerTileDecay);
            //Check if it still has any reason to stay in park
            if (ParkManager.currentPark != null && ParkManager.currentPark.GetTotalParkEntitiesAmount() < 1)
            {
                actor.ForceLeavePark = true;
            }

            base.End();
        }

        protected void WalkEnded(EventArgs args)
        {
            WalkingFinishedEventArgs result = args as WalkingFinishedEventArgs;
            if (result != null)
            {
                // Integer division, so a distance of 47 counts as 4 blocks.
                blocks = result.Distance / 10;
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
