/*
 * Behavior-tree nodes that drive peep and staff actors through a shared PeepBehaviorContext, whose
 * State field carries progress between ticks. Each leaf casts the context, reads or writes State,
 * and sets Status to Success or Failure. The staff leaves start a new action on the actor only
 * when State is not already theirs, so a second run in a row fails. NodeFindEntity and
 * NodeSelectNeedToAttend step State through one cycle: None, lowest need, middle need, highest
 * need, then None again. The composite nodes fix Selector or Sequence mode and leave child
 * handling to the library base class.
 */
using System.Collections.Generic;
using System.Linq;
using CarbonCore.Unity.Utils.Logic.BehaviorTree;
using Evrivik.RCTM.GeneratedEnums;
using UnityEngine;

namespace Evrivik.RCTM.AI.Peeps
{
    using Carbon = global::CarbonCore.Unity.Utils.Logic;

    public class NodeEntertainerWave : BehaviorTreeLeafNode
    {
        public NodeEntertainerWave()
        {
        }

        protected override void DoExecute(BehaviorTreeContext context)
        {
            // Callers must pass a PeepBehaviorContext, since the actor is read straight from the
            // cast result.
            PeepBehaviorContext c = context as PeepBehaviorContext;
            Actor actor = c.actor;

            // The first tick outside StaffWave starts the wave action and records the state. A
            // following tick while State is still StaffWave fails and leaves the running action in
            // place.
            if (c.State != PeepBehaviorContext.BehaviorState.StaffWave)
            {
                actor.CurrentAction = new EntertainerWaveAction(actor);
                c.State = PeepBehaviorContext.BehaviorState.StaffWave;
                Status = Carbon.Enums.BehaviorTreeStatus.Success;
            }
            else
            {
                Status = Carbon.Enums.BehaviorTreeStatus.Failure;
            }
        }
    }

    public class NodeFindEntity : BehaviorTreeLeafNode
    {
        public NodeFindEntity()
        {
        }

        protected override void DoExecute(BehaviorTreeContext context)
        {
            PeepBehaviorContext c = context as PeepBehaviorContext;
            Actor actor = c.actor;

            // choose a destination 
            ParkEntity destinationEntity = null;
            CardTypeEnum[] cardTypeEnums = null;
            // Maps the current search tier to the card types the actor's needs ask for. Any other
            // state, None included, sets Failure here, but execution goes on with cardTypeEnums
            // still null. Example: from None, no destination is found, Status stays Failure, and
            // the branch below moves State to FindEntityForLowestNeed.
            switch (c.State)
            {
                case PeepBehaviorContext.BehaviorState.FindEntityForLowestNeed:
                    cardTypeEnums = actor.PeepNeeds.GetMinNeedEntityTypes();
                    break;
                case PeepBehaviorContext.BehaviorState.FindEntityForMiddleNeed:
                    cardTypeEnums = actor.PeepNeeds.GetMiddleNeedEntityTypes();
                    break;
                case PeepBehaviorContext.BehaviorState.FindEntityForHighestNeed:
                    cardTypeEnums = actor.PeepNeeds.GetMaxNeedEntityTypes();
                    break;
                default:
                    Status = Carbon.Enums.BehaviorTreeStatus.Failure;
                    break;
            }

            // find entities that fulfill the card enums
            if (cardTypeEnums != null && cardTypeEnums.Length > 0)
            {
                // Only asked when the tier produced at least one card type; a null or empty result
                // leaves destinationEntity null.
                List<ParkEntity> entities = c.awarenessComponent.GetEntitiesForTypes(ref cardTypeEnums);
                if (entities != null && entities.Count > 0)
                {
                    // randomly choose a result
                    int index = RandomNumberGenerator.Instance.Range(0, entities.Count);
                    destinationEntity = entities[index];
                }
            }

            // On success State is left as it was, so the next search starts from the same need
            // tier.
            if (destinationEntity != null)
            {
                actor.DestinationEntity = destinationEntity;
                Status = Carbon.Enums.BehaviorTreeStatus.Success;
            }
            else
            {
                Status = Carbon.Enums.BehaviorTreeStatus.Failure;
                // A failed search moves to the next tier. Starting at the lowest tier, three
                // failures in a row give Middle, Highest, then None, and one more failure from
                // None reaches Lowest again. States outside this cycle, such as the staff states,
                // are kept.
                switch (c.State)
                {
                    case PeepBehaviorContext.BehaviorState.None:
                        c.State = PeepBehaviorContext.BehaviorState.FindEntityForLowestNeed;
                        break;
                    case PeepBehaviorContext.BehaviorState.FindEntityForLowestNeed:
                        c.State = PeepBehaviorContext.BehaviorState.FindEntityForMiddleNeed;
                        break;
                    case PeepBehaviorContext.BehaviorState.FindEntityForMiddleNeed:
                        c.State = PeepBehaviorContext.BehaviorState.FindEntityForHighestNeed;
                        break;
                    case PeepBehaviorContext.BehaviorState.FindEntityForHighestNeed:
                        c.State = PeepBehaviorContext.BehaviorState.None;
                        break;
                    default:
                        break;
                }
            }
        }
    }

    public class NodeFindStaffDestination : BehaviorTreeLeafNode
    {
        public NodeFindStaffDestination()
        {
        }

        protected override void DoExecute(BehaviorTreeContext context)
        {
            PeepBehaviorContext c = context as PeepBehaviorContext;
            Actor actor = c.actor;

            // Same one-shot pattern as the wave node: enter StaffWander once with a new random
            // walk action, then fail while State stays StaffWander.
            if (c.State != PeepBehaviorContext.BehaviorState.StaffWander)
            {
                actor.CurrentAction = new StaffRandomWalkAction(actor, false);
                c.State = PeepBehaviorContext.BehaviorState.StaffWander;
                Status = Carbon.Enums.BehaviorTreeStatus.Success;
            }
            else
            {
                Status = Carbon.Enums.BehaviorTreeStatus.Failure;
            }
        }
    }

    public class NodeJanitorClean : BehaviorTreeLeafNode
    {
        public NodeJanitorClean()
        {
        }

        protected override void DoExecute(BehaviorTreeContext context)
        {
            PeepBehaviorContext c = context as PeepBehaviorContext;
            Actor actor = c.actor;

            // Starts a clean action only on entry to StaffClean; repeated ticks in that state
            // fail.
            if (c.State != PeepBehaviorContext.BehaviorState.StaffClean)
            {
                actor.CurrentAction = new JanitorCleanAction(actor);
                c.State = PeepBehaviorContext.BehaviorState.StaffClean;
                Status = Carbon.Enums.BehaviorTreeStatus.Success;
            }
            else
            {
                Status = Carbon.Enums.BehaviorTreeStatus.Failure;
            }
        }
    }

    public class NodeJanitorFindTrash : BehaviorTreeLeafNode
    {
        public NodeJanitorFindTrash()
        {
        }

        protected override void DoExecute(BehaviorTreeContext context)
        {
            PeepBehaviorContext c = context as PeepBehaviorContext;
            // Only a StaffActor can be sent to look for trash; any other actor fails at once
            // without touching State.
            StaffActor staff = c.actor as StaffActor;

            if (staff == null)
            {
                Status = Carbon.Enums.BehaviorTreeStatus.Failure;
                return;
            }

            // Succeeds once on entry to StaffFindTrash by starting the find-trash action, then
            // fails while State stays there.
            if (c.State != PeepBehaviorContext.BehaviorState.StaffFindTrash)
            {
                staff.CurrentAction = new JanitorFindTrashAction(staff);
                c.State = PeepBehaviorContext.BehaviorState.StaffFindTrash;
                Status = Carbon.Enums.BehaviorTreeStatus.Success;
            }
            else
            {
                Status = Carbon.Enums.BehaviorTreeStatus.Failure;
            }
        }
    }

    public class NodePeepRootSelector : BehaviorTreeCompositeNode
    {
        /// <summary>
        /// Adds nothing to the base composite beyond choosing Selector mode.
        /// </summary>
        public NodePeepRootSelector() { Mode = Carbon.Enums.BehaviorTreeCompositeMode.Selector; }

        protected override void DoExecute(BehaviorTreeContext context)
        {
            base.DoExecute(context);
        }
    }

    public class NodePeepRootSequence : BehaviorTreeCompositeNode
    {
        /// <summary>
        /// Adds nothing to the base composite beyond choosing Sequence mode.
        /// </summary>
        public NodePeepRootSequence() { Mode = Carbon.Enums.BehaviorTreeCompositeMode.Sequence; }

        protected override void DoExecute(BehaviorTreeContext context)
        {
            base.DoExecute(context);
        }
    }

    public class NodeSelectNeedToAttend : BehaviorTreeCompositeNode
    {
        /// <summary>
        /// Moves the need tier one step before its children run, so children such as NodeFindEntity
        /// read the updated State.
        /// </summary>
        public NodeSelectNeedToAttend() { Mode = Carbon.Enums.BehaviorTreeCompositeMode.Selector; }

        protected override void DoExecute(BehaviorTreeContext context)
        {
            PeepBehaviorContext c = context as PeepBehaviorContext;
            // If a child that also advances State on failure, like NodeFindEntity, runs under this
            // node, a failed search moves State two steps in one execution, e.g. from None to
            // Lowest here and then to Middle in the child.
            switch (c.State)
            {
                case PeepBehaviorContext.BehaviorState.None:
                    c.State = PeepBehaviorContext.BehaviorState.FindEntityForLowestNeed;
                    break;
                case PeepBehaviorContext.BehaviorState.FindEntityForLowestNeed:
                    c.State = PeepBehaviorContext.BehaviorState.FindEntityForMiddleNeed;
                    break;
                case PeepBehaviorContext.BehaviorState.FindEntityForMiddleNeed:
                    c.State = PeepBehaviorContext.BehaviorState.FindEntityForHighestNeed;
                    break;
                case PeepBehaviorContext.BehaviorState.FindEntityForHighestNeed:
                    c.State = PeepBehaviorContext.BehaviorState.None;
                    break;
                default:
                    break;
            }

            // Children run in Selector mode only after State has already been moved.
            base.DoExecute(context);
        }
    }
}
