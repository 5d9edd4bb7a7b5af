/*
 * Static factory that builds the behavior trees for visitors, entertainers and janitors from the
 * node classes. The visitor tree is a root selector whose children run in priority order: use a
 * reached ride, test for leaving the park, then choose a need and walk to something that serves
 * it. Each call builds new node instances, so trees are not shared between peeps.
 */
using UnityEngine;
using CarbonCore.Unity.Utils.Contracts.BehaviorTree;
using CarbonCore.Unity.Utils.Logic.BehaviorTree;
using CarbonCore.Unity.Utils.Logic.Composites;
using CarbonCore.Unity.Utils.Logic.Enums;
using Assets.Scripts.AI.Peeps.Events;

namespace Evrivik.RCTM.AI.Peeps
{
    public static class PeepTrees
    {
        public static BehaviorTreeNode PeepBehaviorRoot()
        {
            NodePeepRootSelector root = new NodePeepRootSelector();
            // Placed first so that a peep whose state is Ready_To_Use_Entity or Just_Used_Entity
            // is handled before any new destination is chosen; in any other state this child fails
            // and the selector moves on.
            root.AddChild(new NodeUseRide());
            root.AddChild(new NodeLeavingParkTest());
            root.AddChild(SelectDestinationForNeedsAndWalk());

            return root;
        }

        public static BehaviorTreeNode SelectDestinationForNeedsAndWalk()
        {
            NodeSelectNeedToAttend root = new NodeSelectNeedToAttend();
            // Three identical find-then-walk branches, one per need slot, followed by a random
            // walk as the last child.
            root.AddChild(SelectDestinationAndWalk());
            root.AddChild(SelectDestinationAndWalk());
            root.AddChild(SelectDestinationAndWalk());
            root.AddChild(new NodeWalkRandomDestination());
            return root;
        }

        public static BehaviorTreeNode SelectDestinationAndWalk()
        {
            // Sequence of finding an entity and then walking to it; the walk leaf fails when no
            // destination was set.
            NodePeepRootSequence walkAndUseEntity = new NodePeepRootSequence();
            walkAndUseEntity.AddChild(new NodeFindEntity());
            walkAndUseEntity.AddChild(new NodeWalkToDestination());

            return walkAndUseEntity;
        }

        public static BehaviorTreeNode EntertainerWander()
        {
            NodePeepRootSelector root = new NodePeepRootSelector();
            root.AddChild(new NodeFindStaffDestination());
            root.AddChild(new NodeEntertainerWave());

            return root;
        }

        public static BehaviorTreeNode JanitorBehaviour()
        {
            NodePeepRootSelector root = new NodePeepRootSelector();
            root.AddChild(new NodeJanitorFindTrash());
            root.AddChild(new NodeJanitorClean());

            return root;
        }
    }
}
