// Stand-in for the Sage.GoldInterop assembly, so this library builds and runs without it.
using System;
using System.Collections.Generic;

namespace Sage.GoldInterop
{
    public static class XPref
    {
        public const string XPREF_TSPREF = "TSPREF";
        public const string XPREF_SECURED_MENU_DISPLAY = "SecuredMenuDisplay";
        public const string XPREF_SEC_NO_DISPLAY = "NoDisplay";
    }

    public static class tsxCore
    {
        public enum PrefLocation
        {
            MERGE_DEFAULT
        }

        private static readonly Dictionary<string, string> _preferences = new Dictionary<string, string>();

        /// <summary>
        /// Null while no company is open.
        /// </summary>
        public static bool? SecurityEnabled { get; set; }

        public static bool IsSecurityEnabled()
        {
            if (SecurityEnabled == null)
            {
                throw new InvalidOperationException("No company is open.");
            }
            return SecurityEnabled.Value;
        }

        public static void SetPreference(string section, string key, string value)
        {
            _preferences[section + "/" + key] = value;
        }

        public static string GetPreference(PrefLocation location, string section, string key)
        {
            string value;
            _preferences.TryGetValue(section + "/" + key, out value);
            return value;
        }
    }
}
