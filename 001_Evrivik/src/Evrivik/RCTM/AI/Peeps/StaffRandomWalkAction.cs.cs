/*
 * Runs a staff actor's wandering step. On start it shows the actor, subscribes to the controller's
 * action-ended callback, then sends the actor to a neighbouring block or, failing that, to a
 * random staff destination. When the walk ends, the outcome and final position come from the event
 * args, the handler unsubscribes, and the action ends.
 */
using Assets.Scripts.AI.Peeps.Events;
using Evrivik.RCTM.Core.AI;
using System;
using UnityEngine;

namespace Evrivik.RCTM.AI.Peeps
{
    public class StaffRandomWalkAction : Evrivik.RCTM.Core.AI.Action
    {
        public Vector3 finalPosition;
        protected bool sendToNeighbour;

        public StaffRandomWalkAction(IActionContext context, bool sendToNeighbour = false) : base(context)
        {
            this.sendToNeighbour = sendToNeighbour;
        }

        public override void Start()
        {
            Actor actor = actionContext as Actor;

            var showArgs = new AnimateEventArgs() { type = AnimateEventArgs.AnimType.Show };
            actor.Animate(showArgs);

            // Subscribed before a destination is chosen, so an end report raised during that call
            // still reaches WalkEnded.
            actor.Controller.actionEndedCallback += WalkEnded;

            if (sendToNeighbour)
            {
                // A false return clears the flag, so the random destination below is used instead.
                sendToNeighbour = actor.Controller.SendToNeighbourBlock();
            }

            if (!sendToNeighbour)
            {
                actor.Controller.SelectRandomStaffDestination();
            }
            base.Start();
        }

        public override void End()
        {
            base.End();
        }

        public void WalkEnded(EventArgs args)
        {
            WalkingFinishedEventArgs walkingStatusArgs = args as WalkingFinishedEventArgs;
            if (walkingStatusArgs != null)
            {
                result = walkingStatusArgs.Result;
                finalPosition = walkingStatusArgs.FinalPosition;
            }
            else
            {
                // Any other args type counts as failure, and finalPosition keeps its previous
                // value.
                result = false;
            }

            Actor actor = actionContext as Actor;
            // Unsubscribing before End stops a later walk from calling this handler again.
            actor.Controller.actionEndedCallback -= WalkEnded;
            End();
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
