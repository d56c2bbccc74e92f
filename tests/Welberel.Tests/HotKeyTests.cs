/*
 * Checks that a HotKey matches only its exact key and full set of modifiers, and that its text
 * lists the modifiers in a fixed order. Also checks that a new HotKey has Id -1, and that a null
 * or never-registered HotKey reports not registered.
 */
using System.Windows.Forms;
using Welberel.Util;
using Xunit;

namespace Welberel.Tests
{
    public class HotKeyTests
    {
        [Fact]
        public void MatchesOnlyItsKeyAndModifiersAndReadsAsShortcut()
        {
            // The virtual-key code 87 is Keys.W, which the assertions below use.
            HotKey hotkey = new HotKey((uint)(KeyModifiers.Win | KeyModifiers.Control), 87);

            Assert.True(HotKey.SameKeyAndModifier(hotkey, Keys.W, KeyModifiers.Control | KeyModifiers.Win));
            Assert.False(HotKey.SameKeyAndModifier(hotkey, Keys.W, KeyModifiers.Win));
            Assert.False(HotKey.SameKeyAndModifier(hotkey, Keys.Q, KeyModifiers.Control | KeyModifiers.Win));
            // Control comes before Win in the text, whatever order the flags were combined in.
            Assert.Equal("Control + Win + W", hotkey.ToString());
            Assert.Equal(-1, hotkey.Id);
        }

        [Fact]
        public void DisabledShortcutMatchesNothingAndIsNotRegistered()
        {
            Assert.False(HotKey.SameKeyAndModifier(null, Keys.W, KeyModifiers.Win));
            Assert.False(HotKey.Registered(null));
            // A new HotKey is not registered until its IsRegistered flag is set.
            Assert.False(HotKey.Registered(new HotKey(8, 87)));
        }
    }
}
