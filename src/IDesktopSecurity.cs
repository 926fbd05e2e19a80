/*
 * Contract the static security facade forwards to: a shell must be supplied through Initialize
 * before Refresh can log on, and the access checks answer by feature number, by "number,name"
 * string or by solution.
 */
using Sage.UI.AppShell;
namespace Sage.ApplicationServices.UI.Desktop
{
    public interface IDesktopSecurity
    {
        void Initialize(IAppShell appshell, string progID);
        void Initialize(IAppShell appshell, string assembly, string type);

        void Refresh();
        bool IsSecurityEnabled();
        bool Login(string uid, string password);
        void Logout();        
        bool IsAuthenticated();
        bool IsAccessAllowed(string solution, ushort featureID);

        bool IsAccessAllowed(string solution, string namedFeatureID);
        bool IsAccessAllowed(string solution);
        bool UserPrefersDisabled();
        void RegisterSecurityChangedDelegate(object impl, string methodName);

    }
}
