/*
 * A behavior tree leaf that decides whether a peep leaves the park. It succeeds when any of fun,
 * hygiene or satiety is at or below a gauge threshold, no time alive is left, leaving is forced,
 * or the number of visited entities has reached the activity maximum. Otherwise it fails and
 * changes nothing. On success it sends the actor walking to the world's entrance block, marks both
 * the context and the actor as exiting, and may have the actor express a leaving thought.
 */
using CarbonCore.Unity.Utils.Logic.BehaviorTree;
using CarbonCore.Unity.Utils.Logic.Enums;
using UnityEngine;

namespace Evrivik.RCTM.AI.Peeps
{
    public class NodeLeavingParkTest : BehaviorTreeLeafNode
    {
        public NodeLeavingParkTest() : base()
        {
        }

        override protected void DoExecute(CarbonCore.Unity.Utils.Logic.BehaviorTree.BehaviorTreeContext context)
        {
            // The context must be a PeepBehaviorContext, since its actor is read straight away.
            PeepBehaviorContext myContext = context as PeepBehaviorContext;

            Actor actor = myContext.actor;

            float gaugeDislikeMin = SimulationParameters.GetPeepNeedGaugeValue(0, false);

            bool tooManyActivities = (actor.visitedEntitiesId.Count >= SimulationParameters.GetMaxPeepActivities());
            bool isSkillLimitExceded = (actor.TimeAliveLeft <= 0);
            if (
                ((actor.PeepNeeds.Fun <= gaugeDislikeMin) || (actor.PeepNeeds.Hygiene <= gaugeDislikeMin) || (actor.PeepNeeds.Satiety <= gaugeDislikeMin))
                || (isSkillLimitExceded)
                || (actor.ForceLeavePark)
                || (tooManyActivities)
                )
            {
                Assets.Scripts.AI.Peeps.Events.PeepThoughtEventArgs.ThoughtType thoughtType = Assets.Scripts.AI.Peeps.Events.PeepThoughtEventArgs.ThoughtType.None;
                WorldBlock entrance = ParkManager.currentParkManager.GetWorld().EntranceBlock;
                // The destination entity is cleared before a walk to the entrance replaces the
                // current action.
                actor.DestinationEntity = null;
                actor.CurrentAction = new WalkToDestinationAction(actor, entrance, true);
                myContext.State = PeepBehaviorContext.BehaviorState.Exit;
                actor.Exit = true;

                Actor.PeepSatisfactionState state = actor.GetStatisfactionState();
                // At most one thought is expressed. Reaching the time or activity limit gives a
                // leaving thought chosen by satisfaction state, even when leaving is also forced,
                // while a forced leave alone gives none. Otherwise, when the DecidedToLeavePark
                // bubble is flagged, Fun, Hygiene and Satiety are checked in that order against
                // Need.Min_Need_Value, a bound separate from the gauge threshold. The first need
                // that is low and passes its presim check wins; if none does, no thought is
                // expressed.
                if (isSkillLimitExceded || tooManyActivities)
                {
                    thoughtType = PeepsThoughtsDisplayManager.Instance.GetLeavingThought(state);
                }
                else if (!actor.ForceLeavePark)
                {
                    if (PeepsThoughtsDisplayManager.Instance.Parameters.ShouldFlagBubble(Assets.Scripts.AI.Peeps.Events.PeepThoughtEventArgs.ThoughtType.DecidedToLeavePark))
                    {
                        if (actor.PeepNeeds.Fun <= Need.Min_Need_Value
                            && PeepsThoughtsDisplayManager.Instance.CheckPresimSatisfactionThresholds(Assets.Scripts.AI.Peeps.Events.PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkLowFun, null))
                        {
                            thoughtType = Assets.Scripts.AI.Peeps.Events.PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkLowFun;
                        }
                        else if (actor.PeepNeeds.Hygiene <= Need.Min_Need_Value
                            && PeepsThoughtsDisplayManager.Instance.CheckPresimSatisfactionThresholds(Assets.Scripts.AI.Peeps.Events.PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkLowHygiene, null))
                        {
                            thoughtType = Assets.Scripts.AI.Peeps.Events.PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkLowHygiene;
                        }
                        else if (actor.PeepNeeds.Satiety <= Need.Min_Need_Value
                            && PeepsThoughtsDisplayManager.Instance.CheckPresimSatisfactionThresholds(Assets.Scripts.AI.Peeps.Events.PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkLowFood, actor))
                        {
                            thoughtType = Assets.Scripts.AI.Peeps.Events.PeepThoughtEventArgs.ThoughtType.DecidedToLeaveParkLowFood;
                        }
                    }
                }

                if (thoughtType != Assets.Scripts.AI.Peeps.Events.PeepThoughtEventArgs.ThoughtType.None)
                {
                    Assets.Scripts.AI.Peeps.Events.PeepThoughtEventArgs args = new Assets.Scripts.AI.Peeps.Events.PeepThoughtEventArgs();
                    args.type = thoughtType;
                    actor.ExpressIdea(args);
                }

                this.Status = BehaviorTreeStatus.Success;
            }
            else
            {
                this.Status = BehaviorTreeStatus.Failure;
            }
        }
    }
}
