/*
 * Sets, queries and removes the auto-start entry for an executable path.
 */
using Welberel.Util;
using Xunit;

namespace Welberel.Tests
{
    public class RegistryUtilTests
    {
        [Fact]
        public void AutoStartIsSetQueriedAndUnset()
        {
            RegistryUtil.SetAutoStart("/opt/welberel/welberel.exe");
            try
            {
                Assert.True(RegistryUtil.IsAutoStartEnabled());
                // Given a path, the query also requires the stored path to match.
                Assert.True(RegistryUtil.IsAutoStartEnabled("/opt/welberel/welberel.exe"));
                Assert.False(RegistryUtil.IsAutoStartEnabled("/elsewhere/welberel.exe"));
            }
            finally
            {
                // Unset runs in finally, so a failed assertion leaves no entry behind; the last
                // call checks that removing an absent entry does not throw.
                RegistryUtil.UnsetAutoStart();
            }
            Assert.False(RegistryUtil.IsAutoStartEnabled());
            RegistryUtil.UnsetAutoStart();
        }
    }
}
