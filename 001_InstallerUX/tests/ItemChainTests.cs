/*
 * Walks chains through their commands and checks where the position lands, which events fire and
 * when each command is enabled.
 */
using System.Collections.Generic;
using Xunit;

namespace InstallerUX.Tests
{
    public class ItemChainTests
    {
        [Fact]
        public void NextWalksTheItemsThenReachesTheEnd()
        {
            var chain = new ItemChain<string>(allowRewind: true);
            var shown = new List<string>();
            int ends = 0;
            chain.ItemChanged += (_, item) => shown.Add(item);
            chain.EndReached += (_, __) => ends++;
            chain.Append("warnings");
            chain.Append("R");

            // The position starts at -1, so the first Next shows item 0 and the second shows item
            // 1.
            chain.CommandNext.Execute(null);
            chain.CommandNext.Execute(null);
            Assert.Equal(new[] { "warnings", "R" }, shown);
            Assert.True(chain.IsFirst("warnings"));
            Assert.True(chain.IsLast("R"));
            Assert.Equal(0, ends);

            // Next on the last item moves the position to Count, which is 2, and raises
            // EndReached. CanExecute then fails because the position is no longer below Count.
            chain.CommandNext.Execute(null);
            Assert.Equal(1, ends);
            Assert.False(chain.CommandNext.CanExecute(null));
        }

        [Fact]
        public void PreviousOnTheFirstItemRewindsOnlyWhenAllowed()
        {
            var rewinding = new ItemChain<string>(allowRewind: true);
            int origins = 0;
            rewinding.OriginReached += (_, __) => origins++;
            rewinding.Append("only");
            rewinding.CommandNext.Execute(null);
            // Previous from position 0 moves to -1 and raises OriginReached.
            rewinding.CommandPrevious.Execute(null);
            Assert.Equal(1, origins);

            // Back before the first item, Next shows it again
            string shown = null;
            rewinding.ItemChanged += (_, item) => shown = item;
            // From -1, Next moves to 0 and raises ItemChanged again.
            rewinding.CommandNext.Execute(null);
            Assert.Equal("only", shown);

            var fixedStart = new ItemChain<string>(allowRewind: false);
            fixedStart.Append("only");
            fixedStart.CommandNext.Execute(null);
            // Without rewinding, Previous is enabled only beyond the first item.
            Assert.False(fixedStart.CommandPrevious.CanExecute(null));
        }

        [Fact]
        public void AnEmptyChainCannotAdvanceUntilAnItemIsAdded()
        {
            var chain = new ItemChain<string>(allowRewind: true);
            string added = null;
            chain.ItemAdded += (_, item) => added = item;
            // With no items, Next stays disabled even though the position, -1, is below Count.
            Assert.False(chain.CommandNext.CanExecute(null));

            chain.Append("item");
            Assert.Equal("item", added);
            Assert.True(chain.CommandNext.CanExecute(null));
        }
    }
}
