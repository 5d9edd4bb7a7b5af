/*
 * Plays a wave animation on the acting actor and ends the action when the actor's controller
 * reports that the animation finished, leaving the action result untouched.
 */
using Assets.Scripts.AI.Peeps.Events;
using Evrivik.RCTM.Core.AI;
using System;
using UnityEngine;

namespace Evrivik.RCTM.AI.Peeps
{
    public class EntertainerWaveAction : Evrivik.RCTM.Core.AI.Action
    {
        public EntertainerWaveAction(IActionContext context) : base(context) { }

        public override void Start()
        {
            Actor actor = this.actionContext as Actor;
            AnimateEventArgs animate = new AnimateEventArgs();
            animate.type = AnimateEventArgs.AnimType.Wave;
            // The handler is attached before Animate so it is already in place when the controller
            // raises its end callback.
            actor.Controller.actionEndedCallback += WaveEnded;
            actor.Animate(animate);

            base.Start();
        }

        public override void End()
        {
            base.End();
        }

        public void WaveEnded(EventArgs args)
        {
            Actor actor = this.actionContext as Actor;
            actor.Controller.actionEndedCallback -= WaveEnded;
            End();
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
