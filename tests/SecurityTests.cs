/*
 * Tests DesktopSecurityComponent and DefaultSecurityManager against the in-memory stubs. Those
 * stubs keep static state: the signed-on user, grants, logon state, working set, tsxCore flags and
 * preferences. Parallel runs are therefore turned off, and the constructor resets that state
 * before every test. The helpers build a shell carrying credentials, initialize a component on it,
 * and optionally refresh it so jsmith is signed on. Each test then changes one input, such as the
 * security flag, credentials, session or preference, and asserts the component's answer.
 */
using System;
using Interop.tsAuthInterfaces;
using Sage.AOF;
using Sage.ApplicationServices.UI.Desktop;
using Sage.GoldInterop;
using Sage.Security;
using Sage.UI.AppShell;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sage.ApplicationServices.UI.Desktop.Tests
{
    public class SecurityTests
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so this runs before each one. AddUser
        /// replaces jsmith's password and grant set rather than adding to them.
        /// </summary>
        public SecurityTests()
        {
            SecurityServices.Logout();
            tsxCore.SecurityEnabled = true;
            PasswordAuthentication.Required = false;
            SetSystemSession(true);
            SecurityServices.AddUser("jsmith", "secret", "AR:3001", "Enter Invoice", "Application Administrator", "JC", "EQ:3200", "PJ:3601", "AR:XS_APPLICATION");
        }

        /// <summary>
        /// With present false the session holds a null SystemConnection. The new session replaces
        /// the one stored for Operation scope.
        /// </summary>
        private static void SetSystemSession(bool present)
        {
            Session session = new Session();
            session.SetObject("SystemConnection", present ? new object() : null);
            new WorkingSet().SetValue(Constants.Session, session, WorkingSetScope.Operation);
        }

        private static AppShell Shell(string userId, string password)
        {
            AppShell shell = new AppShell("Desktop");
            shell.GlobalDataStore.SetData("DesktopUserID", userId);
            shell.GlobalDataStore.SetData("DesktopPassword", password);
            return shell;
        }

        /// <summary>
        /// An empty progID means no custom security object. Passing a type's assembly-qualified
        /// name routes application checks to that type.
        /// </summary>
        private static DesktopSecurityComponent Component(AppShell shell, string progID = "")
        {
            DesktopSecurityComponent security = new DesktopSecurityComponent();
            security.Initialize(shell, progID);
            return security;
        }

        private static DesktopSecurityComponent SignedOn()
        {
            DesktopSecurityComponent security = Component(Shell("jsmith", "secret"));
            security.Refresh();
            return security;
        }

        /// <summary>
        /// OnSecurityChanged is private, which shows that registration finds non-public methods.
        /// UserAtCall records who was signed on when the delegate ran.
        /// </summary>
        private class Listener
        {
            public string Message;
            public string UserAtCall;

            private void OnSecurityChanged(string message, object argument)
            {
                Message = message;
                UserAtCall = SecurityServices.CurrentUserIdentifier();
            }
        }

        [Fact]
        public void SecurityChangedBroadcastRefreshesThenReachesRegisteredDelegate()
        {
            AppShell shell = Shell("jsmith", "secret");
            Listener listener = new Listener();
            DefaultSecurityManager.Initialize(shell);
            DefaultSecurityManager.RegisterSecurityChangedDelegate(listener, "OnSecurityChanged");

            shell.Broadcast.SendMessage("Security.Changed", null);

            Assert.Equal("Security.Changed", listener.Message);
            // jsmith is signed on at call time, so the broadcast refreshed the manager before it
            // reached the delegate.
            Assert.Equal("jsmith", listener.UserAtCall);
        }

        [Fact]
        public void RefreshLogsOnOnceWithTheShellCredentials()
        {
            SecurityServices.AddUser("guest", "");
            SecurityServices.AddUser("mjones", "other");
            Component(Shell("guest", "")).Refresh();
            // The stub store holds exactly guest with an empty password, yet no one is signed on,
            // so an empty password never signs on.
            Assert.Null(SecurityServices.CurrentUserIdentifier());

            AppShell shell = Shell("jsmith", "wrong");
            DesktopSecurityComponent security = Component(shell);
            security.Refresh();
            Assert.Equal(SecurityLogonOnceState.LOGON_STATE.NOT_LOGGED_ON, SecurityLogonOnceState.State);
            Assert.Null(SecurityServices.CurrentUserIdentifier());

            shell.GlobalDataStore.SetData("DesktopPassword", "secret");
            security.Refresh();
            // The stub Authenticate sets only INTERNAL_LOGON_IN_PROGRESS, so the move to LOGGED_ON
            // comes from the component.
            Assert.Equal(SecurityLogonOnceState.LOGON_STATE.LOGGED_ON, SecurityLogonOnceState.State);
            Assert.Equal("jsmith", SecurityServices.CurrentUserIdentifier());

            shell.GlobalDataStore.SetData("DesktopUserID", "mjones");
            shell.GlobalDataStore.SetData("DesktopPassword", "other");
            security.Refresh();
            // The component is already logged on, so new credentials are ignored and jsmith stays
            // the current user.
            Assert.Equal("jsmith", SecurityServices.CurrentUserIdentifier());
        }

        [Fact]
        public void IsSecurityEnabledFallsBackToPasswordAuthenticationWhileTsxCoreThrows()
        {
            DesktopSecurityComponent security = new DesktopSecurityComponent();
            PasswordAuthentication.Required = true;
            // With tsxCore answering false, PasswordAuthentication.Required = true is not
            // consulted.
            tsxCore.SecurityEnabled = false;
            Assert.False(security.IsSecurityEnabled());

            // A null flag makes tsxCore throw, and the component then falls back to Required,
            // which is true.
            tsxCore.SecurityEnabled = null;
            Assert.True(security.IsSecurityEnabled());
        }

        [Fact]
        public void IsAuthenticatedNeedsSecurityOnAndACurrentUser()
        {
            DesktopSecurityComponent security = SignedOn();
            Assert.True(security.IsAuthenticated());

            tsxCore.SecurityEnabled = false;
            // The user stays signed on, but with security off IsAuthenticated is false.
            Assert.False(security.IsAuthenticated());
        }

        [Fact]
        public void NumberedFeatureAccessFollowsSecurityUserAndGrant()
        {
            DesktopSecurityComponent security = Component(Shell("jsmith", "secret"));
            tsxCore.SecurityEnabled = false;
            // With security off, even the ungranted 3101 is allowed.
            Assert.True(security.IsAccessAllowed("AR", (ushort)3101));

            tsxCore.SecurityEnabled = true;
            // Security is on but no Refresh has happened yet, so there is no user and the granted
            // 3001 is refused.
            Assert.False(security.IsAccessAllowed("AR", (ushort)3001));

            security.Refresh();
            Assert.True(security.IsAccessAllowed("AR", (ushort)3001));
            Assert.False(security.IsAccessAllowed("AR", (ushort)3101));
            // 40000 is above short.MaxValue (32767), so the checked conversion to short throws
            // OverflowException.
            Assert.Throws<OverflowException>(() => security.IsAccessAllowed("AR", (ushort)40000));
        }

        [Fact]
        public void NamedFeatureAccessMapsThe90GroupsAndChecksOtherNames()
        {
            DesktopSecurityComponent security = SignedOn();
            // For AR with number 3000, Enter Cash Receipt is allowed while Enter Invoice is
            // refused.
            Assert.True(security.IsAccessAllowed("AR", "3000,Enter Cash Receipt"));
            Assert.False(security.IsAccessAllowed("AR", "3000,Enter Invoice"));
            Assert.True(security.IsAccessAllowed("EQ", "3000,Enter Revenue"));
            // EQ and PJ with number 3000 are allowed for any name, while the user holds only
            // EQ:3200 and PJ:3601.
            Assert.True(security.IsAccessAllowed("PJ", "3000,Any Name"));
            // The padded name still passes, matching the Enter Invoice grant, so spaces around the
            // name are ignored.
            Assert.True(security.IsAccessAllowed("AR", "100, Enter Invoice "));
            Assert.True(security.IsAccessAllowed("AR", "3001"));
            Assert.False(security.IsAccessAllowed("AR", "3101"));
            // A value with no leading number throws FormatException.
            Assert.Throws<FormatException>(() => security.IsAccessAllowed("AR", "Enter"));
        }

        [Fact]
        public void ApplicationAccessFollowsRoleActivityLogonStateAndCustomObject()
        {
            DesktopSecurityComponent security = Component(Shell("jsmith", "secret"));
            // There are credentials but no Refresh yet, so JC is refused.
            Assert.False(security.IsAccessAllowed("JC"));
            // A shell with no credentials at all is allowed JC.
            Assert.True(Component(new AppShell("Desktop")).IsAccessAllowed("JC"));
            tsxCore.SecurityEnabled = false;
            Assert.True(security.IsAccessAllowed("PR"));

            tsxCore.SecurityEnabled = true;
            security.Refresh();
            Assert.True(security.IsAccessAllowed("XS_ADMINISTRATOR"));
            Assert.True(security.IsAccessAllowed("JC"));
            Assert.False(security.IsAccessAllowed("PR"));

            // jsmith is still signed on from the Refresh above, since that state is static.
            // CustomSecurity checks application:type, and only AR:XS_APPLICATION of that form is
            // granted, so AR passes and JC fails.
            DesktopSecurityComponent custom = Component(Shell("jsmith", "secret"), typeof(CustomSecurity).AssemblyQualifiedName);
            Assert.True(custom.IsAccessAllowed("AR"));
            Assert.False(custom.IsAccessAllowed("JC"));
        }

        [Fact]
        public void LoginTakesEncodedCredentialsAndNeedsTheSystemSession()
        {
            DesktopSecurityComponent security = new DesktopSecurityComponent();
            // Login takes Base64 UTF-8 encoded credentials, and a wrong password gives false.
            Assert.False(security.Login(StringEncoder.EncodeKey("jsmith"), StringEncoder.EncodeKey("wrong")));
            Assert.True(security.Login(StringEncoder.EncodeKey("jsmith"), StringEncoder.EncodeKey("secret")));
            Assert.Equal("jsmith", SecurityServices.CurrentUserIdentifier());

            SecurityServices.Logout();
            SetSystemSession(false);
            // The credentials are correct but the session's SystemConnection is null, so Login
            // fails and no user is set.
            Assert.False(security.Login(StringEncoder.EncodeKey("jsmith"), StringEncoder.EncodeKey("secret")));
            Assert.Null(SecurityServices.CurrentUserIdentifier());
        }

        [Fact]
        public void LogoutSignsTheUserOff()
        {
            DesktopSecurityComponent security = SignedOn();
            security.Logout();
            Assert.Null(SecurityServices.CurrentUserIdentifier());
            Assert.False(security.IsAuthenticated());
        }

        [Fact]
        public void UserPrefersDisabledForAnyValueButNoDisplay()
        {
            DesktopSecurityComponent security = new DesktopSecurityComponent();
            tsxCore.SetPreference(XPref.XPREF_TSPREF, XPref.XPREF_SECURED_MENU_DISPLAY, null);
            // A missing preference counts as not disabled.
            Assert.False(security.UserPrefersDisabled());
            tsxCore.SetPreference(XPref.XPREF_TSPREF, XPref.XPREF_SECURED_MENU_DISPLAY, " " + XPref.XPREF_SEC_NO_DISPLAY + " ");
            // NoDisplay padded with spaces still counts as NoDisplay.
            Assert.False(security.UserPrefersDisabled());
            tsxCore.SetPreference(XPref.XPREF_TSPREF, XPref.XPREF_SECURED_MENU_DISPLAY, "Disabled");
            // Any other value, here Disabled, makes the user prefer disabled items.
            Assert.True(security.UserPrefersDisabled());
        }
    }
}
