/*
 * Fallback leaf that puts the peep on a random walk and reports Running. It also clears the
 * behavior state, so no use-entity step follows it.
 */
using UnityEngine;
using CarbonCore.Unity.Utils.Contracts.BehaviorTree;
using CarbonCore.Unity.Utils.Logic.BehaviorTree;
using CarbonCore.Unity.Utils.Logic.Enums;

namespace Evrivik.RCTM.AI.Peeps
{
    public class NodeWalkRandomDestination : BehaviorTreeLeafNode
    {
        public NodeWalkRandomDestination()
            : base()
        {
        }

        protected override void DoExecute(BehaviorTreeContext context)
        {
            PeepBehaviorContext currentContext = context as PeepBehaviorContext;

            Actor peepActor = currentContext.actor;

            // Passes false as the second argument, the same as NodeUseRide's refusal walk-back;
            // only the post-ride walk passes true.
            peepActor.CurrentAction = new RandomWalkAction(peepActor, false);

            this.Status = BehaviorTreeStatus.Running;

            currentContext.State = PeepBehaviorContext.BehaviorState.None;
        }
    }
}
