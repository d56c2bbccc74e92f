/*
 * Modifier keys as bit flags. For example, Control|Shift is 6.
 */
using System;

namespace Welberel.Util
{
    [Flags]
    public enum KeyModifiers : uint
    {
        None = 0,
        Alt = 1,
        Control = 2,
        Shift = 4,
        Win = 8
    }
}
