/*
 * Saves a set into a temporary folder, reloads it from the same file and checks what survived.
 * Each test gets its own folder, which Dispose deletes.
 */
using System;
using System.IO;
using Xunit;

namespace InstallerUX.Tests
{
    public class PublicPersistentSetTests : IDisposable
    {
        // A rooted name replaces the common application data folder
        private readonly string mFolder = Path.Combine(Path.GetTempPath(), "userinst-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(mFolder))
                Directory.Delete(mFolder, true);
        }

        [Fact]
        public void ChangesSurviveAReload()
        {
            string name = Path.Combine(mFolder, "userinst");
            var set = new PublicPersistentSet(name);
            Assert.True(set.Load());
            Assert.False(set.HasValues());

            Assert.True(set.Add("alice", force: false));
            Assert.True(set.Add("bob", force: false));
            // A duplicate value fails without force. With force the set is saved again and the
            // call succeeds.
            Assert.False(set.Add("bob", force: false));
            Assert.True(set.Add("bob", force: true));
            // The value is present, so it is removed and saved whether or not force is set.
            Assert.True(set.Remove("alice", true));

            var reloaded = new PublicPersistentSet(name);
            Assert.True(reloaded.Load());
            Assert.Equal(new[] { "bob" }, reloaded.GetValues());
            Assert.True(reloaded.Contains("bob"));
            // The value is already gone and force is off, so Remove fails.
            Assert.False(reloaded.Remove("alice", false));
        }
    }
}
