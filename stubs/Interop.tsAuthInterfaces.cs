// Stand-in for the Interop.tsAuthInterfaces assembly, so this library builds and runs without it.
using Sage.Security;

namespace Interop.tsAuthInterfaces
{
    public class PasswordAuthentication
    {
        public static bool Required { get; set; }

        public bool AuthenticationRequired()
        {
            return Required;
        }
    }

    public interface ISecurity
    {
        bool IsAccessAllowed(string application, string securityType);
    }

    /// <summary>
    /// A solution's own security object: allows an application when the current user holds
    /// "application:securityType".
    /// </summary>
    public class CustomSecurity : ISecurity
    {
        public bool IsAccessAllowed(string application, string securityType)
        {
            return SecurityServices.AccessAllowed(application + ":" + securityType);
        }
    }
}
