/*
 * Links a security component to shell messaging: Initialize listens for the "Security.Changed"
 * broadcast, and each such message refreshes the component and is then resent on a local message
 * board. Delegates registered through RegisterSecurityChangedDelegate sit on that local board, so
 * the message reaches them only after the refresh, and only once at least one has been registered.
 */
using Sage.Messaging;
using Sage.UI.AppShell;
using System.Diagnostics;

namespace Sage.ApplicationServices.UI.Desktop
{
    internal class SecurityRefresher
    {
        private IAppShell _appshell = null;
        private IMessageTargetDispatcher _broadcast = null;
        private IMessageTargetDispatcher _local = null;
        private IMessageBoard _mb = null;
        private readonly IDesktopSecurity _parent;
        private readonly string SECURITY_MSG_ID = "Security.Changed"; //$XLAT$

        public SecurityRefresher(IDesktopSecurity parent)
        {
            _parent = parent;
        }

        internal void Initialize(IAppShell appshell)
        {
            if (_appshell == null)
            {
                _appshell = appshell;
            }

            if (_broadcast == null)
            {
                IMessageTargetDispatchers sink = (IMessageTargetDispatchers)appshell;
                _broadcast = sink["BROADCAST"]; //$XLAT$
                // Registration is by method name, so renaming OnRefreshSecurity breaks the link;
                // the cast above throws InvalidCastException if the shell doesn't implement
                // IMessageTargetDispatchers.
                _broadcast.RegisterMessageTargetDelegate(SECURITY_MSG_ID, this, "OnRefreshSecurity"); //$XLAT$
            }
        }

        internal void RegisterSecurityChangedDelegate(object impl, string methodName)
        {
            if (_local == null)
            {
                _mb = MessageBoardFactory.CreateMessageBoardFromDefaultCatalogFile();
                _local = new MessageTargetDispatcher(_mb);
            }

            _local.RegisterMessageTargetDelegate(SECURITY_MSG_ID, impl, methodName);
        }
        
        private void OnRefreshSecurity(string xmlTypeDescriptor, object argument)
        {
            Trace.WriteLine("*** OnRefreshSecurity CALLED ID: " + _appshell.ID);
            _parent.Refresh();
            if (_mb != null)
            {
                _mb.SendMessage(xmlTypeDescriptor, null);
            }
        }

    }

}
