/*
 * Leaf that walks a peep toward the entrance block, or the nearest block, of its chosen
 * destination entity. It fails when no destination is set or no such block is found. Otherwise it
 * marks the context Ready_To_Use_Entity so NodeUseRide handles arrival on a later tick.
 */
using UnityEngine;
using UnityEngine.Analytics;
using CarbonCore.Unity.Utils.Contracts.BehaviorTree;
using CarbonCore.Unity.Utils.Logic.BehaviorTree;
using CarbonCore.Unity.Utils.Logic.Enums;

namespace Evrivik.RCTM.AI.Peeps
{
    public class NodeWalkToDestination : BehaviorTreeLeafNode
    {
        public NodeWalkToDestination()
            : base()
        {
        }

        protected override void DoExecute(BehaviorTreeContext context)
        {
            PeepBehaviorContext currentContext = context as PeepBehaviorContext;
            Actor peep = currentContext.actor;

            if (peep.DestinationEntity != null)
            {
                WorldBlock levelDestination = currentContext.awarenessComponent.GetEntranceOrNearestNodeToEntity(peep.DestinationEntity);
                if (levelDestination == null)
                {
                    this.Status = BehaviorTreeStatus.Failure;
                }
                else
                {
                    // If the peep already stands on the target block, no walk action is created
                    // and the current action is left as is, but the state still advances so the
                    // use check runs next.
                    if (levelDestination != currentContext.awarenessComponent.GetCurrentBlock())
                    {
                        peep.CurrentAction = new WalkToDestinationAction(peep, levelDestination, false);
                    }
                    
                    currentContext.State = PeepBehaviorContext.BehaviorState.Ready_To_Use_Entity;

                    this.Status = BehaviorTreeStatus.Running;
                }
            }
            else
            {
                this.Status = BehaviorTreeStatus.Failure;
            }
        }
    }
}
