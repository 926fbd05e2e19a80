/*
 * Decides whether desktop users may reach solutions and features, and logs them on with
 * credentials the shell keeps in its global data store. Initialize stores the shell; Refresh then
 * reads the stored user ID and password through DesktopOperator, encodes them and passes them to
 * Login, which decodes them and authenticates only when a system session exists. The numeric and
 * per-solution access checks start from IsSecurityEnabled: while it is false they allow
 * everything, otherwise they consult the current user identifier and the security services. A
 * SecurityRefresher owned by the component calls Refresh again when a security-changed message is
 * broadcast.
 */
namespace Sage.ApplicationServices.UI.Desktop
{
    using System;

    using Sage.UI.AppShell;
    using System.Runtime.InteropServices;
    using Sage.Business.Security;
    using Sage.AOF;
    using Sage.Security;
    using Interop.tsAuthInterfaces;
    using Sage.GoldInterop;

    public partial class DesktopSecurityComponent : IDesktopSecurity
    {
        private IAppShell _appshell;
        /// <summary>
        /// Created in the constructor with this component as its parent, so broadcast security
        /// changes come back to Refresh.
        /// </summary>
        private SecurityRefresher _securityRefresher;
        private const string SOLVINOR_DEV_ID = "807568A0-5E88-4bfe-B856-C0240513767A";

        /// <summary>
        /// Cache for GetCustomSecurityObject, built on first use and reused for the component's
        /// lifetime.
        /// </summary>
        private ISecurity m_SecurityObj;

        /// <summary>
        /// Set only by the two-argument Initialize; when non-empty, IsAccessAllowed(string) hands
        /// the decision to the custom security object.
        /// </summary>
        private string _progID;
        /// <summary>
        /// Fallback source for IsSecurityEnabled when the core check throws.
        /// </summary>
        private PasswordAuthentication _passwordAuthentication = new PasswordAuthentication();

        public DesktopSecurityComponent()
        {
            _securityRefresher = new SecurityRefresher(this);
        }

        public void Initialize(IAppShell appshell, string progID)
        {
            _appshell = appshell;
            // The refresher keeps the first shell it sees and registers for broadcasts once, so a
            // second Initialize with another shell changes _appshell here but not the refresher.
            _securityRefresher.Initialize(appshell);
            _progID = progID;
        }

        public void Initialize(IAppShell appshell, string assembly, string type)
        {
            _appshell = appshell;
            _securityRefresher.Initialize(appshell);
        }
        
        public void RegisterSecurityChangedDelegate(object impl, string methodName)
        {
            _securityRefresher.RegisterSecurityChangedDelegate(impl, methodName);
        }

        public void Refresh()
        {
            // Runs a logon only while the shared state is not LOGGED_ON. Afterwards only
            // INTERNAL_LOGON_IN_PROGRESS is promoted to LOGGED_ON; any other state is left as is,
            // so the next Refresh tries the logon again.
            if (SecurityLogonOnceState.State != SecurityLogonOnceState.LOGON_STATE.LOGGED_ON)
            {
                InternalLogon();
                if (SecurityLogonOnceState.State == SecurityLogonOnceState.LOGON_STATE.INTERNAL_LOGON_IN_PROGRESS )
                {
                    SecurityLogonOnceState.State = SecurityLogonOnceState.LOGON_STATE.LOGGED_ON;
                }
            }
        }

        /// <summary>
        /// Does nothing without a shell or when either stored value is missing. Both values are
        /// encoded here because Login expects encoded input. Failures and exceptions are only
        /// traced, so callers see no error and must ask IsAuthenticated.
        /// </summary>
        private void InternalLogon()
        {
            if (_appshell != null)
            {
                try
                {
                    DesktopOperator op = new DesktopOperator(this._appshell);

                    if (op.HasId && op.HasPassword)
                    {
                        Sage.Diagnostics.InfoTrace.WriteLine(this, string.Format("Logging on: {0} : {1}", op.Id, this._appshell.ID) );

                        bool bOK = Login(StringEncoder.EncodeKey(op.Id), StringEncoder.EncodeKey(op.Password));
                        if (!bOK)
                        {
                            Sage.Diagnostics.ErrorTrace.WriteLine(this, "Logon failed");
                        }
                    }
                }
                catch (Exception ex)
                {
                    string message = string.Format("Logon failed. Details: {0}", ex.Message);
                    Sage.Diagnostics.ErrorTrace.WriteLine(this, message);
                }
            }
        }


        /// <summary>
        /// Asks the core first; if that throws, the error is traced and the password-authentication
        /// setting decides instead. If both throw, security counts as disabled and false is
        /// returned, which opens the numeric and per-solution access checks.
        /// </summary>
        public bool IsSecurityEnabled()
        {
            try
            {
                return tsxCore.IsSecurityEnabled();
            }
            catch (Exception ex)
            {
                string message = string.Format("Error checking IsSecurityEnabled. Details: {0}.", ex.Message);  //$STRINGTABLE:ERROR_SECURITY_CHECK_IS_ENABLED$
                Sage.Diagnostics.ErrorTrace.WriteLine(this, message);
            }

            bool secEnabled = false;
            try
            {
               secEnabled = _passwordAuthentication.AuthenticationRequired();
            }
            catch (Exception ex)
            {
                string message = string.Format("Error checking IsSecurityEnabled. Details: {0}.", ex.Message);  //$STRINGTABLE:ERROR_SECURITY_CHECK_IS_ENABLED$
                Sage.Diagnostics.ErrorTrace.WriteLine(this, message);
            }
            return secEnabled;
        }

        /// <summary>
        /// True only when security is enabled and the current user identifier is non-empty.
        /// </summary>
        public bool IsAuthenticated()
        {
            if (IsSecurityEnabled())
            {
                if (!string.IsNullOrEmpty(SecurityServices.CurrentUserIdentifier()))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Defaults to allowed when security is off and denies when it is on but no user is
        /// current. featureID is narrowed to short, so values above 32767 make Convert.ToInt16
        /// throw OverflowException.
        /// </summary>
        public bool IsAccessAllowed(string solution, ushort featureID)
        {
            bool allowed = true;

            if (IsSecurityEnabled())
            {
                if (!string.IsNullOrEmpty(SecurityServices.CurrentUserIdentifier()))
                {
                    allowed = SecurityServices.AccessAllowed(Convert.ToInt16(featureID), solution);
                }
                else
                {
                    allowed = false;
                }
            }

            return allowed;
        }

        public bool IsAccessAllowed(string solution, string namedFeatureID )
        {
            string[] result;
            // Splits at the first comma only: "3000,Enter Invoice" gives "3000" and "Enter
            // Invoice", while "12" stays one element.
            int index = namedFeatureID.IndexOf(",");
            if (index == -1)
            {
                result = new string[1];
                result[0] = namedFeatureID;
            } else
            {
                result = new string[2];
                result[0] = namedFeatureID.Substring(0, index);
                result[1] = namedFeatureID.Substring(index + 1);
            }

            // Two-part IDs are checked by name. The remapped groups in AR, EQ and PJ go to the
            // numeric overload; anything else, including an AR or EQ name matching none of the
            // listed entries, asks SecurityServices by the trimmed name without the
            // security-enabled or current-user checks. Contains("3000,") matches anywhere in the
            // string, so "13000,X" also takes the remap branches.
            if (result.Length == 2)
            {
                // In 9.0 these numbers changed as a public breaking change.
                // X3PJ-SDRMDU, it would be better for ViewDefinitions to have the new values, however the IDESecurityControl has been given these values.
                if (solution.Equals("AR") && namedFeatureID.Contains("3000,"))   // user feature group mapped 
                {
                    if( namedFeatureID.Contains("Enter Cash Receipt")) {
                        return IsAccessAllowed(solution, 3001);        // User feature is assigned (256, 3000), Security control is "Enter Cash Receipt" = 1001
                    } else if (namedFeatureID.Contains("Enter Invoice") ) {
                        return IsAccessAllowed(solution, 3101);         // User feature is assigned (256, 3000), Security control is "Enter Invoice" = 1101
                    } 
                } else if (solution.Equals("EQ") && namedFeatureID.Contains("3000,") )   // user feature group mapped
                {
                    if (namedFeatureID.Contains("Enter Revenue"))
                    {
                        return IsAccessAllowed(solution, 3200);         // User feature is assigned (768, 3000), Security control is "Enter Revenue" = 1200
                    } else if (namedFeatureID.Contains("Enter Cost"))
                    {
                        return IsAccessAllowed(solution, 3100);         // User feature is assigned (768, 3000), Security control is "Enter Cost" = 1100
                    }
                    else if (namedFeatureID.Contains("Misc Entries"))
                    {
                        return IsAccessAllowed(solution, 3300);         // User feature is assigned (768, 3000), Security control is "Misc Entries" = 1300
                    }
                }
                else if (solution.Equals("PJ") && namedFeatureID.Contains("3000," )) // user feature group mapped
                {
                    return IsAccessAllowed(solution, 3601);             // User feature is assigned (1024, 3000), Security control is "Enter Payroll Elements" = 1601
                }

                return SecurityServices.AccessAllowed(result[1].Trim());
            }

            // One-part IDs must be a number in ushort range: "12" checks feature 12, while "abc"
            // throws FormatException and "70000" throws OverflowException.
            return IsAccessAllowed(solution, Convert.ToUInt16(result[0]));
        }

        /// <summary>
        /// Reads the value stored under the shell ID plus "DataFolder", for example
        /// "Shell1DataFolder", and returns null when it is absent. Needs Initialize first, since
        /// _appshell is dereferenced.
        /// </summary>
        private string GetCurrentDataFolder()
        {
            string strDataFolder = null;
            if (_appshell.GlobalDataStore.Contains(_appshell.ID + "DataFolder"))
            {
                strDataFolder = (string)_appshell.GlobalDataStore.GetData(_appshell.ID + "DataFolder");
            }

            return strDataFolder;
        }

        /// <summary>
        /// Allows everything when security is off. With a ProgID, the custom object decides using
        /// XS_APPLICATION. With a current user, XS_ADMINISTRATOR means membership of the
        /// Application Administrator role and any other name uses the alternate-prefix check. With
        /// no user, stored credentials mean access is refused; with none stored, allowed stays
        /// true.
        /// </summary>
        public bool IsAccessAllowed(string solution)
        {
            bool allowed = true;

            if (IsSecurityEnabled())
            {
                if (!string.IsNullOrEmpty(_progID))
                {
                    ISecurity secObj = GetCustomSecurityObject();
                    allowed = secObj.IsAccessAllowed(solution, "XS_APPLICATION");
                }
                else if (!string.IsNullOrEmpty(SecurityServices.CurrentUserIdentifier()))
                {
                    if (solution.Equals("XS_ADMINISTRATOR"))
                    {
                        allowed = SecurityServices.CurrentUserIsRoleMember("Application Administrator");
                    }
                    else
                    {
                        allowed = SecurityServices.AccessAllowedAlternateActivityPrefix(solution);
                    }
                }
                else
                {
                    DesktopOperator logonData = new DesktopOperator(this._appshell);
                    if (logonData.HasId && logonData.HasPassword)
                    {
                        // Cannot do full INTERNAL_LOGON because login has not completed.
                        return false;
                    }
                }
            }
            
            return allowed;
        }

        /// <summary>
        /// Creates the object named by _progID once. Where COM knows no such ProgID (no COM on
        /// Linux), an assembly-qualified .NET type name serves as the ProgID.
        /// </summary>
        private ISecurity GetCustomSecurityObject()
        {
            if (m_SecurityObj == null)
            {
                // The .NET lookup runs with throwOnError set, so an unknown name throws instead of
                // returning null; an object that doesn't implement ISecurity fails the cast with
                // InvalidCastException.
                Type type = Type.GetTypeFromProgID(_progID) ?? Type.GetType(_progID, true);
                m_SecurityObj = (ISecurity)Activator.CreateInstance(type);
            }

            return m_SecurityObj;
        }

        /// <summary>
        /// uid and password arrive encoded with StringEncoder. Token authentication is tried first,
        /// then plain authentication. Without a system session nothing is tried and false is returned.
        /// </summary>
        public bool Login(string uid, string password)
        {
            bool status = false;

            UserServices oUserServices = new UserServices();

            // The session only gates the attempt; it isn't passed to the authentication calls.
            ISession session = GetSystemSession();
            if (session != null)
            {
                SecurityState securityState = new SecurityState();
                // An exception from either authentication call isn't caught here: InternalLogon
                // traces it, other callers receive it.
                status = securityState.AuthenticateToken(StringEncoder.DecodeKey(uid), StringEncoder.DecodeKey(password));
                if (!status )
                {
                    status = securityState.Authenticate(StringEncoder.DecodeKey(uid), StringEncoder.DecodeKey(password));
                }
            }

            return status;
        }


        public void Logout()
        {
            SecurityServices.Logout();
        }


        private ISession GetSystemSession()
        {
            ISession session = null;
            WorkingSet ws = new WorkingSet();
            // AOF resets the working set for each call, this property is set by SEFUtility.
            if (ws.Contains(Constants.Session, WorkingSetScope.Operation))
            {
                session = ws.GetValue( Constants.Session, WorkingSetScope.Operation) as ISession;
            }

            // A session without a "SystemConnection" object counts as none, so Login returns false
            // without trying.
            if (session != null && session.GetObject("SystemConnection") != null)
            {
                return session;
            }
            return null;
        }

        public bool UserPrefersDisabled()
        {
            // Reads the merged secured-menu display preference. Null or empty gives false;
            // otherwise the trimmed value is compared with the no-display constant, and any other
            // value returns true.
            string pref_val = tsxCore.GetPreference(
                tsxCore.PrefLocation.MERGE_DEFAULT, 
                XPref.XPREF_TSPREF, 
                XPref.XPREF_SECURED_MENU_DISPLAY);
            
            bool disabled_is_preferred = false;
            if (pref_val != null && pref_val != string.Empty)
            {
                pref_val = pref_val.Trim();
                disabled_is_preferred = (pref_val != XPref.XPREF_SEC_NO_DISPLAY);
            }

            return disabled_is_preferred;
        }
    }

    /// <summary>
    /// Snapshot of the user ID and password the shell stored in its global data store, read once at
    /// construction, so later changes to the store aren't seen. Keys are the shell ID plus "UserID"
    /// or "Password", for example "Shell1UserID"; a missing key leaves the field at string.Empty,
    /// which HasId or HasPassword report as false.
    /// </summary>
    [ComVisible(false)]
    public class DesktopOperator
    {
        private string _opId = string.Empty;
        private string _passwd = string.Empty;

        /// <summary>
        /// Private, so no instance exists without a shell to read from.
        /// </summary>
        private DesktopOperator() { }

        public DesktopOperator(IAppShell appshell)
        {
            Sage.Diagnostics.ArgumentValidator.ValidateNonNullReference(appshell, "IAppShell interface", "tsDesktopTasks");

            string sUserID = string.Format("{0}UserID",appshell.ID);
            string sPassword = string.Format("{0}Password", appshell.ID);

            if (appshell.GlobalDataStore.Contains(sUserID))
            {
                _opId = (string)appshell.GlobalDataStore.GetData(sUserID);
            }

            if (appshell.GlobalDataStore.Contains(sPassword))
            {
                _passwd = (string)appshell.GlobalDataStore.GetData(sPassword);
            }
        }

        public bool HasPassword
        {
            get
            {
                return (_passwd != string.Empty);
            }
        }

        public bool HasId
        {
            get
            {
                return (_opId != string.Empty);
            }
        }

        public string Password
        {
            get
            {
                return _passwd;
            }
        }

        public string Id
        {
            get
            {
                return _opId;
            }
        }

    }
}
