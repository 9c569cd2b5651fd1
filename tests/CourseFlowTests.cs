/*
 * Builds small behaviour trees, pushes each onto a runner and calls Update once per simulated
 * frame. Engine time only moves when EngineLoop.Tick is called before Update, so a delay node sees
 * elapsed time only through those ticks.
 */
using Dravilix.Morton3D.Runtime;
using UnityEngine;
using VeryFS.BehaviorTree.Runtime;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>The course player's flow: behaviour trees of the player's actions, ticked each frame.</summary>
    public class CourseFlowTests
    {
        [Fact]
        public void StepAfterADelayRunsOnlyOnceTheDelayHasPassed()
        {
            int reached = 0;
            BehaviorTree tree = new BehaviorTreeBuilder("lesson")
                .Sequence()
                .Do(new DelayAction(1f))
                .Do("after delay", () => { reached++; return BTNodeStatus.Success; })
                .End()
                .Build();
            var runner = new BehaviorTreeRunner();
            runner.PushTree(tree);

            // Ten frames of 0.05 make 0.5 of simulated time, half the 1 delay. The step after it
            // must not have run yet, and the tree must still be running.
            for (int frame = 0; frame < 10; frame++)
            {
                EngineLoop.Tick(0.05f);
                runner.Update();
            }
            Assert.Equal(0, reached);
            Assert.True(runner.isRunning);

            // Up to 30 more frames (1.5 more) are allowed, but the loop stops once the runner
            // finishes, so a counter of 1 shows the step ran exactly once.
            for (int frame = 0; frame < 30 && runner.isRunning; frame++)
            {
                EngineLoop.Tick(0.05f);
                runner.Update();
            }
            Assert.Equal(1, reached);
            Assert.False(runner.isRunning);
        }

        [Fact]
        public void FailingConditionStopsTheSequence()
        {
            bool reached = false;
            BehaviorTree tree = new BehaviorTreeBuilder("check")
                .Sequence()
                .Condition("answered", () => false)
                .Do("next", () => { reached = true; return BTNodeStatus.Success; })
                .End()
                .Build();
            var runner = new BehaviorTreeRunner();
            runner.PushTree(tree);
            // No ticks are needed here: the condition fails on the first update, and five updates
            // show the step after it is still never reached.
            for (int frame = 0; frame < 5; frame++)
            {
                runner.Update();
            }
            Assert.False(reached);
        }
    }
}
