// Stand-in for the Sage.Security assembly, so this library builds and runs without it.
using System;
using System.Collections.Generic;
using System.Text;

namespace Sage.Security
{
    /// <summary>
    /// The security service in memory: users with their passwords and grants, and the one signed on.
    /// </summary>
    public static class SecurityServices
    {
        private static readonly Dictionary<string, string> _passwords = new Dictionary<string, string>();
        private static readonly Dictionary<string, HashSet<string>> _grants = new Dictionary<string, HashSet<string>>();
        private static string _currentUser;

        public static void AddUser(string id, string password, params string[] grants)
        {
            _passwords[id] = password;
            _grants[id] = new HashSet<string>(grants);
        }

        internal static bool SignOn(string id, string password)
        {
            string stored;
            if (id == null || !_passwords.TryGetValue(id, out stored) || stored != password)
            {
                return false;
            }
            _currentUser = id;
            return true;
        }

        public static string CurrentUserIdentifier()
        {
            return _currentUser;
        }

        public static bool AccessAllowed(short featureID, string solution)
        {
            return AccessAllowed(solution + ":" + featureID);
        }

        public static bool AccessAllowed(string featureName)
        {
            return _currentUser != null && _grants[_currentUser].Contains(featureName);
        }

        public static bool CurrentUserIsRoleMember(string role)
        {
            return AccessAllowed(role);
        }

        public static bool AccessAllowedAlternateActivityPrefix(string activity)
        {
            return AccessAllowed(activity);
        }

        public static void Logout()
        {
            _currentUser = null;
            SecurityLogonOnceState.State = SecurityLogonOnceState.LOGON_STATE.NOT_LOGGED_ON;
        }
    }

    public class SecurityState
    {
        public bool AuthenticateToken(string id, string token)
        {
            return Authenticate(id, token);
        }

        public bool Authenticate(string id, string password)
        {
            if (!SecurityServices.SignOn(id, password))
            {
                return false;
            }
            if (SecurityLogonOnceState.State != SecurityLogonOnceState.LOGON_STATE.LOGGED_ON)
            {
                SecurityLogonOnceState.State = SecurityLogonOnceState.LOGON_STATE.INTERNAL_LOGON_IN_PROGRESS;
            }
            return true;
        }
    }

    public static class SecurityLogonOnceState
    {
        public enum LOGON_STATE
        {
            NOT_LOGGED_ON,
            INTERNAL_LOGON_IN_PROGRESS,
            LOGGED_ON
        }

        public static LOGON_STATE State { get; set; } = LOGON_STATE.NOT_LOGGED_ON;
    }

    /// <summary>
    /// A reversible encoding of credentials: Base64 of UTF-8.
    /// </summary>
    public static class StringEncoder
    {
        public static string EncodeKey(string value)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
        }

        public static string DecodeKey(string value)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(value));
        }
    }
}
