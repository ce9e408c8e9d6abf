/*
 * Checks that the scheduler keeps its list order and runs only the actions whose condition matches
 * the outcome.
 */
using System.Collections.Generic;
using Xunit;

namespace InstallerUX.Tests
{
    public class FinalActionSchedulerTests
    {
        [Fact]
        public void RunsInOrderTheActionsWhoseConditionHolds()
        {
            var scheduler = new FinalActionScheduler();
            var ran = new List<string>();
            scheduler.PushBack(FinalActionScheduler.ExecuteOn.Success, _ => ran.Add("record user"));
            scheduler.PushBack(FinalActionScheduler.ExecuteOn.Always, success => ran.Add("always " + success));
            // PushFront puts this action before the two that were added earlier, so it runs first.
            scheduler.PushFront(FinalActionScheduler.ExecuteOn.Always, _ => ran.Add("launch"));

            scheduler.Execute(true);
            Assert.Equal(new[] { "launch", "record user", "always True" }, ran);

            ran.Clear();
            // With a false outcome the Success action is skipped, while both Always actions still
            // run and receive False.
            scheduler.Execute(false);
            Assert.Equal(new[] { "launch", "always False" }, ran);
        }
    }
}
