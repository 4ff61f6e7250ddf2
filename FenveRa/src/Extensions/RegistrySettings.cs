using System;
using Microsoft.Win32;

namespace FenveRa.Extensions
{
    /// <summary>
    /// Switches read from DWORD values of the add-in's key under HKEY_CURRENT_USER; a missing
    /// value leaves the switch off.
    /// </summary>
    internal static class RegistrySettings
    {
        public static bool DisableWndProcHook;
        public static bool DisableRetWndProcHook;
        public static bool DisableGetMessageHook;
        public static bool DisableKeyboardHook;
        public static bool StartIntResourceNET;

        public static void Load(string keyName)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyName, false))
            {
                if (key == null)
                    return;
                DisableWndProcHook = ReadBool(key, "DisableWndProcHook");
                DisableRetWndProcHook = ReadBool(key, "DisableRetWndProcHook");
                DisableGetMessageHook = ReadBool(key, "DisableGetMessageHook");
                DisableKeyboardHook = ReadBool(key, "DisableKeyboardHook");
                StartIntResourceNET = ReadBool(key, "StartIntResourceNET");
            }
        }

        private static bool ReadBool(RegistryKey key, string name)
        {
            return Convert.ToInt32(key.GetValue(name, 0)) != 0;
        }
    }
}
