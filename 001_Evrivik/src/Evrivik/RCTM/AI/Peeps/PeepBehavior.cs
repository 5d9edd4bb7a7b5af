/*
 * Selects a behavior tree for an actor and runs it against a shared context. Staff actors get the
 * entertainer or janitor tree according to their staffType, and every other actor gets the guest
 * root tree. The context pairs the awareness with the actor and is reused on each Execute.
 */
using CarbonCore.Unity.Utils.Contracts.BehaviorTree;
using CarbonCore.Unity.Utils.Logic.BehaviorTree;
using Evrivik.RCTM.Utils;

namespace Evrivik.RCTM.AI.Peeps
{
    public class PeepBehavior
    {
        readonly BehaviorTree PeepBehaviorTree;
        readonly PeepBehaviorContext behaviorTreeContext;

        public PeepBehavior(Awareness awareness, Actor peep)
        {
            if (peep is StaffActor) {
                StaffActor staffActor = (peep as StaffActor);
                switch (staffActor.staffType) {
                    case StaffPeepComponent.StaffType.Entertainer:
                        PeepBehaviorTree = new BehaviorTree
                        {
                            Root = PeepTrees.EntertainerWander()
                        };
                        break;
                    case StaffPeepComponent.StaffType.Janitor:
                        PeepBehaviorTree = new BehaviorTree
                        {
                            Root = PeepTrees.JanitorBehaviour()
                        };
                        break;
                }
            } else {
                PeepBehaviorTree = new BehaviorTree
                {
                    Root = PeepTrees.PeepBehaviorRoot()
                };
            }

            // The context is built once here and passed to every later tick.
            behaviorTreeContext = new PeepBehaviorContext(awareness, peep);
        }

        public void Execute()
        {
            // A tick is skipped when the context has no awareness component.
            if (behaviorTreeContext.awarenessComponent == null) return;
            PeepBehaviorTree.Execute(behaviorTreeContext);
        }

    }
}
