/*
 * Manages a value named "welberel" under the current user's Run key, which Windows reads to start
 * programs at logon. SetAutoStart writes the executable path, the IsAutoStartEnabled overloads
 * check for presence or an exact path match, and UnsetAutoStart removes the value.
 */
using Microsoft.Win32;
using System;

namespace Welberel.Util
{
    class RegistryUtil
    {
        private static readonly string KEY_NAME = "welberel";
        private static readonly string RUN_LOCATION = @"Software\Microsoft\Windows\CurrentVersion\Run";

        public static void SetAutoStart(string exeLocation)
        {
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(RUN_LOCATION))
            {
                rk.SetValue(KEY_NAME, exeLocation);
            }
        }

        public static bool IsAutoStartEnabled()
        {
            // OpenSubKey returns null when the Run key is missing, which counts as not enabled.
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(RUN_LOCATION))
            {
                if (rk == null)
                {
                    return false;
                }

                // A non-string value under this name makes the cast throw.
                String val = (String)rk.GetValue(KEY_NAME);
                return val != null;
            }
        }

        public static bool IsAutoStartEnabled(string exeLocation)
        {
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(RUN_LOCATION))
            {
                if (rk == null)
                {
                    return false;
                }

                String val = (String)rk.GetValue(KEY_NAME);

                if (val == null)
                {
                    return false;
                }

                // Case-sensitive ordinal comparison, so the same path written in different letter
                // case returns false.
                return val.Equals(exeLocation);
            }
        }

        public static void UnsetAutoStart()
        {
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(RUN_LOCATION))
            {
                // DeleteValue throws when the name is absent, so it is called only when the value
                // exists.
                if (rk.GetValue(KEY_NAME) != null)
                {
                    rk.DeleteValue(KEY_NAME);
                }
            }
        }
    }
}
