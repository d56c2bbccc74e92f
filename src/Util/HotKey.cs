using System.Collections.Generic;
using System.Windows.Forms;

namespace Welberel.Util
{
    /// <summary>
    /// A global shortcut: a key and its modifiers, as the settings store them. KeyboardHook
    /// assigns the Id and tracks whether the shortcut is registered.
    /// </summary>
    public class HotKey
    {
        private static readonly KeyModifiers[] SHOWN_ORDER = { KeyModifiers.Control, KeyModifiers.Alt, KeyModifiers.Shift, KeyModifiers.Win };

        private readonly KeyModifiers modifiers;
        private readonly Keys key;

        public HotKey(uint modifiers, int virtualKey)
        {
            this.modifiers = (KeyModifiers)modifiers;
            this.key = (Keys)virtualKey;
            this.Id = -1;
        }

        public int Id { get; set; }

        public bool IsRegistered { get; set; }

        public KeyModifiers Modifiers
        {
            get { return modifiers; }
        }

        public Keys Key
        {
            get { return key; }
        }

        /// <summary>
        /// A null hotkey is a disabled shortcut and matches nothing.
        /// </summary>
        public static bool SameKeyAndModifier(HotKey hotkey, Keys key, KeyModifiers modifiers)
        {
            return hotkey != null && hotkey.key == key && hotkey.modifiers == modifiers;
        }

        public static bool Registered(HotKey hotkey)
        {
            return hotkey != null && hotkey.IsRegistered;
        }

        /// <summary>
        /// The readable form, such as "Win + W".
        /// </summary>
        public override string ToString()
        {
            List<string> parts = new List<string>();
            foreach (KeyModifiers modifier in SHOWN_ORDER)
            {
                if ((modifiers & modifier) != 0)
                {
                    parts.Add(modifier.ToString());
                }
            }
            parts.Add(key.ToString());
            return string.Join(" + ", parts);
        }
    }
}
