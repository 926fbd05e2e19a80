/*
 * Exposes one shared desktop security component through static members, each of which forwards
 * straight to it. The static constructor creates that component before any member runs, so every
 * caller in the process sees the same logon state, broadcast registration and cached data. Call
 * Initialize with the shell first; until then the component holds no shell, so Refresh attempts no
 * logon.
 */
namespace Sage.ApplicationServices.UI.Desktop
{
    using Sage.UI.AppShell;

    public class DefaultSecurityManager
    {
        private static IDesktopSecurity _securityComponent = null;

        static DefaultSecurityManager()
        {
            _securityComponent = new DesktopSecurityComponent();
        }

        public static void Initialize(IAppShell appshell) 
        {
            // An empty ProgID means IsAccessAllowed(string) never uses a custom security object
            // when set up through this path.
            _securityComponent.Initialize(appshell, string.Empty);
        }

        /// <summary>
        /// Gives direct access to the shared instance, for example to call an Initialize overload
        /// that takes a ProgID.
        /// </summary>
        public static IDesktopSecurity InternalSecurityProvider
        {
            get
            {
                return _securityComponent;
            }
        }

        public static void RegisterSecurityChangedDelegate(object impl, string methodName)
        {
            _securityComponent.RegisterSecurityChangedDelegate(impl, methodName);
        }

        public static void Refresh()
        {
            _securityComponent.Refresh();
        }

        public static bool IsSecurityEnabled()
        {
            return _securityComponent.IsSecurityEnabled();
        }


        public static bool IsAuthenticated()
        {
            return _securityComponent.IsAuthenticated();
        }
        
        public static bool IsAccessAllowed(string solution, ushort featureID)
        {
            return _securityComponent.IsAccessAllowed(solution, featureID);
        }

        public static bool IsAccessAllowed( string solution, string namedFeatureID)
        {
            return _securityComponent.IsAccessAllowed(solution, namedFeatureID);
        }

        public static bool IsAccessAllowed(string solution)
        {
            return _securityComponent.IsAccessAllowed(solution);
        }

        public static bool Login(string uid, string password)
        {
            return _securityComponent.Login(uid, password);
        }

        public static bool UserPrefersDisabled()
        {
            return _securityComponent.UserPrefersDisabled();
        }

        public static void Logout()
        {
            _securityComponent.Logout();
        }

    }
}
