/*
 * Per-peep blackboard shared by all behavior-tree nodes: it holds the awareness component, the
 * actor, and a state value that nodes set and read to hand work from one tick to the next.
 */
using CarbonCore.Unity.Utils.Logic.BehaviorTree;

namespace Evrivik.RCTM.AI.Peeps
{
    public class PeepBehaviorContext : BehaviorTreeContext
    {
        public enum BehaviorState
        {
            None,
            FindEntityForLowestNeed,
            FindEntityForMiddleNeed,
            FindEntityForHighestNeed,
            Ready_To_Use_Entity,
            Just_Used_Entity,
            StaffWander,
            StaffWave,
            StaffFindTrash,
            StaffClean,
            Exit
        }

        public PeepBehaviorContext(Awareness awareness, Actor peep)
            : base()
        {
            this.awarenessComponent = awareness;
            this.actor = peep;
            // New contexts start in None, so NodeUseRide fails on its first run and the tree falls
            // through to destination selection.
            this.behaviorState = BehaviorState.None;
        }

        private BehaviorState behaviorState;

        /// <summary>
        /// Plain read-write state with no checks; the nodes themselves enforce the order (walk sets
        /// Ready_To_Use_Entity, use sets Just_Used_Entity, and the others reset it to None).
        /// </summary>
        public BehaviorState State
        {
            get { return this.behaviorState; }
            set { this.behaviorState = value; }
        }

        public Awareness awarenessComponent;
        public Actor actor;
    }
}
