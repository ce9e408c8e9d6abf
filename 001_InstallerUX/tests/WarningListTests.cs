/*
 * Checks that AcknowledgedAll follows each warning, including one added after construction.
 */
using System.Collections.Generic;
using Xunit;

namespace InstallerUX.Tests
{
    public class WarningListTests
    {
        [Fact]
        public void AcknowledgedAllFollowsEveryWarning()
        {
            var first = new Warning("WPS", "title", "text");
            var list = new WarningList(new List<Warning> { first });
            var changes = new List<string>();
            list.PropertyChanged += (_, e) => changes.Add(e.PropertyName);

            var added = new Warning("SCP", "title", "text");
            list.Add(added);
            Assert.Equal(2, list.Count);
            Assert.Equal(new[] { first, added }, list.Items);

            first.Acknowledged = true;
            Assert.False(list.AcknowledgedAll);
            added.Acknowledged = true;
            Assert.True(list.AcknowledgedAll);
            Assert.Contains("AcknowledgedAll", changes);
            // The four notifications are Count and AcknowledgedAll from Add, then one
            // AcknowledgedAll for each of the two acknowledgements.
            Assert.Equal(4, changes.Count);
        }
    }
}
