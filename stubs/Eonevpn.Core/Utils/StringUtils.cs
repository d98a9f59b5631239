/*
 * Stand-in for the core library's string helpers (Eonevpn.Core.Utils): reads a hotkey setting such
 * as "Alt + 1", one of the choices of the settings page.
 */
using System;
using System.Windows.Input;

namespace Eonevpn.Core.Utils
{
    public static class StringUtils
    {
        /// <summary>
        /// Whether the setting names the key; false for "사용 안함" and empty.
        /// </summary>
        public static bool IsMatchKey(string? keySetting, Key key)
        {
            if (string.IsNullOrWhiteSpace(keySetting)) return false;
            var parts = keySetting.Split('+');
            if (parts.Length != 2 || !parts[0].Trim().Equals("Alt", StringComparison.OrdinalIgnoreCase)) return false;

            var name = parts[1].Trim();
            if (name.Length == 1 && char.IsDigit(name[0])) name = "D" + name;
            return Enum.TryParse(name, true, out Key setKey) && setKey == key;
        }
    }
}
