using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Runtime.CompilerServices;

namespace Zentevik.Platform
{
    /// <summary>
    /// Extended class for EventWaitHandle
    /// </summary>
    public class EventEx : IDisposable
    {
        #region Data
        private EventWaitHandle _event;
        #endregion

        #region Internal Functions

        /// <summary>
        /// Sets the named event and returns a wrapper that keeps its handle open. The kernel event
        /// therefore lives at least as long as the wrapper, until it is disposed.
        /// </summary>
        internal static EventEx Signal(string name, EventResetMode mode, SingletonContexts context)
        {
            EventWaitHandle eventWaitHandle = GetEventWaitHandle(name, mode, context);
            eventWaitHandle.Set();
            EventEx eventObject = new EventEx(eventWaitHandle);
            return eventObject;
        }

        private EventEx(EventWaitHandle ev)
        {
            _event = ev;
        }

        private static EventWaitHandle GetEventWaitHandle(string name, EventResetMode mode, SingletonContexts context)
        {
            // The name gets the namespace prefix for the given context, so global and local events
            // with the same base name are distinct.
            name = KernelObjectNamespaceHelper.ApplyNamespace(context, name);

            // for global events grant access to interactive users and to the local system account
            if (context == SingletonContexts.Global)
            {
                EventWaitHandleSecurity security = new EventWaitHandleSecurity();

                // add the interactive users group so that non elevated processes can see the event
                SecurityIdentifier interactiveUsersWKSid = new SecurityIdentifier(WellKnownSidType.InteractiveSid, null);
                EventWaitHandleAccessRule interactiveUsersRule = new EventWaitHandleAccessRule(interactiveUsersWKSid, EventWaitHandleRights.FullControl, AccessControlType.Allow);
                security.AddAccessRule(interactiveUsersRule);

                // add the local system account so that services can see the event
                SecurityIdentifier localSystemWKSid = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
                EventWaitHandleAccessRule localSystemRule = new EventWaitHandleAccessRule(localSystemWKSid, EventWaitHandleRights.FullControl, AccessControlType.Allow);
                security.AddAccessRule(localSystemRule);

                bool createdNew;
                // Opens the event if it already exists, otherwise creates it in the unsignaled
                // state.
                EventWaitHandle waitHandle = new EventWaitHandle(false, mode, name, out createdNew);
                // The rules are applied whether the event was just created or already existed, so
                // an event first made by another process gets them too.
                waitHandle.SetAccessControl(security);

                return waitHandle;
            }
            else
            {
                // Non-global events keep the default security of the creating process.
                return new EventWaitHandle(false, mode, name);
            }
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Sign events
        /// </summary>
        /// <permission cref="PermissionHolder.NoPermission">This operation requires no special permission</permission>
        public bool Signal()
        {
            // Returns the result of Set. After Dispose, _event is null.
            return _event.Set();
        }

        /// <summary>
        /// Reset event
        /// </summary>
        /// <permission cref="PermissionHolder.NoPermission">This operation requires no special permission</permission>
        public bool Reset()
        {
            return _event.Reset();
        }
        #endregion

        #region Implement IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isCalledByUser)
        {
            if (isCalledByUser)
            {
                // Close clears _event, so calling Dispose again does nothing.
                Close();
            }
        }
        #endregion


        /// <summary>
        /// internal implementation of a non blocking signal
        /// </summary>
        internal static bool SignalAndForget(string name, EventResetMode mode, SingletonContexts context)
        {
            // applies the name namespace inside the GetEventWaitHandle method
            using (EventWaitHandle eventWaitHandle = GetEventWaitHandle(name, mode, context))
                return eventWaitHandle.Set();
            // since we are not going to use it anymore we can Dispose
        }


        /// <summary>
        /// internal implementation of a blocking wait
        /// </summary>
        internal static bool Wait(string name, EventResetMode mode, int msTimeout, SingletonContexts context)
        {
            // applies the name namespace inside the GetEventWaitHandle method
            using (EventWaitHandle eventWaitHandle = GetEventWaitHandle(name, mode, context))
                return eventWaitHandle.WaitOne(msTimeout, true);
            // since we are not going to use it anymore we can Dispose
        }

        #region Private Functions
        private void Close()
        {
            if (_event != null)
            {
                _event.Close();
                _event = null;
            }
        }

        #endregion
    }
}
