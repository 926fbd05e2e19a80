/*
 * Runs one pass of the desktop security flow from the command line, given a user ID and password.
 * Main stores the credentials in the shell's global data store, puts a session holding a system
 * connection in the process-wide working set, and turns security on. It then registers a user with
 * grants, gives the shell to DefaultSecurityManager and registers OnSecurityChanged by name. Next
 * it refreshes, prints the status and access checks, broadcasts Security.Changed, and logs out.
 * The shell, session and registration must exist before Refresh, as the tests also set them up
 * first.
 */
using System;
using System.Diagnostics;
using Sage.AOF;
using Sage.ApplicationServices.UI.Desktop;
using Sage.GoldInterop;
using Sage.Security;
using Sage.UI.AppShell;

namespace Example
{
    /// <summary>
    /// Plays the desktop shell's part: keeps the credentials, opens the system session and hands
    /// itself to DefaultSecurityManager.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            // Fewer than two arguments prints usage and returns 1. Otherwise args[0] is the user
            // ID and args[1] the password.
            if (args.Length < 2)
            {
                Console.WriteLine("usage: dotnet run --project example -- USERID PASSWORD");
                return 1;
            }

            // Sends Trace output to the console, so trace lines written during the checks appear
            // with the printed results.
            Trace.Listeners.Add(new ConsoleTraceListener());

            AppShell shell = new AppShell("Desktop");
            // Refresh reads these two keys. In the tests, changing them before a Refresh changes
            // who gets signed on.
            shell.GlobalDataStore.SetData("DesktopUserID", args[0]);
            shell.GlobalDataStore.SetData("DesktopPassword", args[1]);
            Session session = new Session();
            // A non-null SystemConnection is needed: the tests expect Login to fail when this
            // object is null.
            session.SetObject("SystemConnection", new object());
            new WorkingSet().SetValue(Constants.Session, session, WorkingSetScope.Operation);
            tsxCore.SecurityEnabled = true;
            // With NoDisplay here, the tests expect UserPrefersDisabled to print false.
            tsxCore.SetPreference(XPref.XPREF_TSPREF, XPref.XPREF_SECURED_MENU_DISPLAY, XPref.XPREF_SEC_NO_DISPLAY);

            // Only the arguments jsmith and secret match this user. Any other pair leaves no
            // current user, and the grant checks below then report no access.
            SecurityServices.AddUser("jsmith", "secret", "AR:3001", "Enter Invoice", "Application Administrator", "JC");

            DefaultSecurityManager.Initialize(shell);
            // The method is found by name through reflection on the shell's broadcast board, so a
            // private method works. The tests assert that such a method is called.
            DefaultSecurityManager.RegisterSecurityChangedDelegate(new Program(), "OnSecurityChanged");

            // Signs on once with the shell's credentials. A later Refresh does not switch users.
            DefaultSecurityManager.Refresh();
            Console.WriteLine("IsSecurityEnabled: " + DefaultSecurityManager.IsSecurityEnabled());
            Console.WriteLine("IsAuthenticated: " + DefaultSecurityManager.IsAuthenticated());
            Console.WriteLine("UserPrefersDisabled: " + DefaultSecurityManager.UserPrefersDisabled());
            // AR:3001 is granted and AR:3101 is not. Once jsmith is signed on, the tests expect
            // the first check to be true and the second false.
            Console.WriteLine("AR 3001: " + DefaultSecurityManager.IsAccessAllowed("AR", 3001));
            Console.WriteLine("AR 3101: " + DefaultSecurityManager.IsAccessAllowed("AR", 3101));
            Console.WriteLine("AR 3000,Enter Cash Receipt: " + DefaultSecurityManager.IsAccessAllowed("AR", "3000,Enter Cash Receipt"));
            Console.WriteLine("AR 100,Enter Invoice: " + DefaultSecurityManager.IsAccessAllowed("AR", "100,Enter Invoice"));
            Console.WriteLine("XS_ADMINISTRATOR: " + DefaultSecurityManager.IsAccessAllowed("XS_ADMINISTRATOR"));
            Console.WriteLine("JC: " + DefaultSecurityManager.IsAccessAllowed("JC"));
            Console.WriteLine("PR: " + DefaultSecurityManager.IsAccessAllowed("PR"));

            // The tests show this message makes the manager refresh and then call the registered
            // delegate, so the user is still signed on inside OnSecurityChanged.
            shell.Broadcast.SendMessage("Security.Changed", null);

            // Clears the current user, so both lines below are expected to print false.
            DefaultSecurityManager.Logout();
            Console.WriteLine("IsAuthenticated after Logout: " + DefaultSecurityManager.IsAuthenticated());
            Console.WriteLine("JC after Logout: " + DefaultSecurityManager.IsAccessAllowed("JC"));
            return 0;
        }

        /// <summary>
        /// The board invokes it with exactly (messageType, argument). A method with a different
        /// parameter list would make the reflective call throw.
        /// </summary>
        private void OnSecurityChanged(string message, object argument)
        {
            Console.WriteLine("Security changed: " + message);
        }
    }
}
