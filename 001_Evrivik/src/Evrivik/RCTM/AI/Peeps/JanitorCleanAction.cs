/*
 * Plays the clean animation and, when the controller reports it finished, marks the action
 * successful, tells JanitorSystem which position was cleaned, and ends the action.
 */
using Assets.Scripts.AI.Peeps.Events;
using Evrivik.RCTM.Core.AI;
using System;
using UnityEngine;

namespace Evrivik.RCTM.AI.Peeps
{
    public class JanitorCleanAction : Evrivik.RCTM.Core.AI.Action
    {
        public JanitorCleanAction(IActionContext context) : base(context) { }

        public override void Start()
        {
            Actor actor = this.actionContext as Actor;
            AnimateEventArgs animate = new AnimateEventArgs();
            animate.type = AnimateEventArgs.AnimType.Clean;
            actor.Controller.actionEndedCallback += CleanEnded;
            actor.Animate(animate);

            base.Start();
        }

        public override void End()
        {
            base.End();
        }

        public void CleanEnded(EventArgs args)
        {
            Actor actor = this.actionContext as Actor;
            // Detaching first stops later controller callbacks from reaching this finished action,
            // and the dispatch uses the actor's position at the moment the animation ended.
            actor.Controller.actionEndedCallback -= CleanEnded;
            result = true;
            JanitorSystem.DispatchTrashCleander(actor.ActorPosition);
            End();
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
