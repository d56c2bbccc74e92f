/*
 * Checks that while a SingleInstance is alive, a second one in the same process is not the first.
 */
using Welberel.Util;
using Xunit;

namespace Welberel.Tests
{
    public class SingleInstanceTests
    {
        [Fact]
        public void OnlyTheFirstLaunchIsTheFirstInstance()
        {
            using (SingleInstance first = new SingleInstance())
            {
                Assert.True(first.IsFirstInstance);
                // Each is disposed by using, which releases the claim for later tests.
                using (SingleInstance second = new SingleInstance())
                {
                    Assert.False(second.IsFirstInstance);
                }
            }
        }
    }
}
