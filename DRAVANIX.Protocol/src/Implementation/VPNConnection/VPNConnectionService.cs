using DRAVANIX.Protocol.Contracts.VPNConnection;
using DRAVANIX.Protocol.Core.Common;
using DRAVANIX.Protocol.Core.Constants;
using DRAVANIX.Protocol.Core.Synchronize;
using System;
using System.ComponentModel;
using System.Net;
using static DRAVANIX.Protocol.Implementation.VPNConnection.Native.NativeDelegates;
using static DRAVANIX.Protocol.Implementation.VPNConnection.Native.NativeEnums;
using static DRAVANIX.Protocol.Implementation.VPNConnection.Native.NativeStructs;

namespace DRAVANIX.Protocol.Implementation.VPNConnection
{
    using DRAVANIX.Protocol.Core.EventArguments;
    using DRAVANIX.Protocol.Core.Exceptions;
    using System.Threading;

    /// <summary>
    /// Runs one RAS dial at a time. isBusy, guarded by lockSync, stays true from the start of a
    /// dial until it connects, fails, times out or is hung up. Every lock here is on the same
    /// object, and C# monitors are reentrant, so the nested lock calls below never block their own
    /// thread.
    /// </summary>
    public class VPNConnectionService : IVPNConnectionService, IDisposable
    {
        private readonly object lockSync = new object();
        private bool isBusy;
        private AsyncOperation asyncOperation;
        private VPNConnectionHandle connectionHandle;
        /// <summary>
        /// Kept in a field so the delegate handed to the native dial stays reachable for as long as
        /// RAS may call it.
        /// </summary>
        private RasDialFunc2 rasDialFunc2Callback;
        private ISynchronizeManager synchronizeManager;
        private SendOrPostCallback dravanixDialCompletedCallback;
        private event EventHandler<VPNConnectionStateChangedEventArgs> DRAVANIXConnectionStateChanged;
        private Timer connectionTimer;

        public event EventHandler<VPNDialCompletedEventArgs> DialVPNCompleted;
        [DefaultValue(null)]
        public string PhoneBookPath { get; set; }

        [DefaultValue(null)]
        public string EntryName { get; set; }

        [DefaultValue(null)]
        public string PhoneNumber { get; set; }

        public bool IsBusy
        {
            get
            {
                lock (lockSync)
                {
                    return isBusy;
                }
            }
            // Takes no lock itself; every writer already holds lockSync.
            private set
            {
                isBusy = value;
            }
        }

        [DefaultValue(null)]
        public string CallbackNumber { get; set; }

        [DefaultValue(200000)]
        public int ConnectionTimeout { get; set; }

        public IntPtr CallbackId { get; set; }

        public NetworkCredential Credentials { get; set; }

        [DefaultValue(0)]
        public int SubEntryId { get; set; }

        /// <summary>
        /// Initializes the service with the <see cref="ISynchronizeManager"/> and the dial callbacks.
        /// </summary>
        public VPNConnectionService(ISynchronizeManager synchronizeManager, EventHandler<VPNConnectionStateChangedEventArgs> dialStateCallback,
            EventHandler<VPNDialCompletedEventArgs> dialCompletedcallback)
        {
            this.synchronizeManager       = synchronizeManager;
            dravanixDialCompletedCallback    = new SendOrPostCallback(VPNDialCompletedCallback);
            rasDialFunc2Callback         = new RasDialFunc2(RasDialCallback);
            DialVPNCompleted             += dialCompletedcallback;
            DRAVANIXConnectionStateChanged  += dialStateCallback;
            // 20000 ms, so a dial that never reaches Connected is abandoned after 20 seconds.
            // Timeout.Infinite turns the timer off.
            ConnectionTimeout            = 20000;
        }

        /// <summary>
        /// Connects the VPN with specified details.
        /// </summary>
        /// <param name="phoneBookPath">Phonebook path</param>
        /// <param name="entryName">Name of the VPN entry</param>
        /// <param name="phoneNumber">Phone number of the entry to be connected</param>
        /// <param name="credentials">Username and password used for authentication</param>
        /// <returns>Handle of the connection being dialed.</returns>
        public VPNConnectionHandle DialVPN(string phoneBookPath, string entryName, string phoneNumber, NetworkCredential credentials)
        {
            PhoneBookPath = phoneBookPath;
            EntryName     = entryName;
            PhoneNumber   = phoneNumber;
            Credentials   = credentials;

            return DialVPNAsyncInternal();
        }

        /// <summary>
        /// Disconnects the VPN connection network.
        /// </summary>
        /// <param name="connectionHandle">Handle of the connection to hang up</param>
        /// <returns>True if the operation is completed successfully.  Otherwise, false.</returns>
        public bool DisconnectVPN(VPNConnectionHandle connectionHandle)
        {
            bool result = false;
            lock (lockSync)
            {
                result = DisconnectVPNInternal(connectionHandle);
            }
            return result;
        }

        /// <summary>
        /// Creates or updates the VPN entry in the phonebook.
        /// </summary>
        public bool CreateEntryInPhoneBook(VPNPhonebookEntry phoneBook)
        {
            return CreatePhoneBookEntryInternal(phoneBook);
        }

        public bool GetProjectedIPAddress(VPNConnectionHandle connectionHandle, ref string serverAddress, ref string address)
        {
            return GetProjectedIPAddressInternal(connectionHandle, ref serverAddress, ref address);
        }

        public bool IsVPNConnectionAlive(VPNConnectionHandle connectionHandle)
        {
            return IsVPNConnectionAliveInternal(connectionHandle);
        }

        /// <summary>
        /// Creates or updates the VPN entry in the phonebook.
        /// </summary>
        private bool CreatePhoneBookEntryInternal(VPNPhonebookEntry phoneBook)
        {
            return PhoneBookDialer.Instance.CreateOrUpdatePhoneBookEntry(phoneBook);
        }

        /// <summary>
        /// Connects the VPN with specified details.
        /// </summary>
        /// <returns>Handle of the connection being dialed.</returns>
        private VPNConnectionHandle DialVPNAsyncInternal()
        {
            // If a dial is already running, nothing new starts and the handle of the running dial
            // is returned.
            lock (lockSync)
            {
                //check if another thread was executing
                if (!IsBusy)
                {
                    IsBusy = true;
                    try
                    {
                        RASDIALPARAMS dialParams = GetRASDialParameters();

                        // With no EntryName nothing is dialed, and the last stored handle,
                        // possibly null, is returned.
                        if (!string.IsNullOrEmpty(EntryName))
                        {
                            // Captures the calling thread's synchronization context so
                            // DialVPNCompleted is later posted back to it.
                            this.asyncOperation = AsyncOperationManager.CreateOperation(null);

                            // Only one timeout may be pending, so a timer left from an earlier
                            // dial is disposed first.
                            if (this.connectionTimer != null)
                            {
                                connectionTimer.Dispose();
                                connectionTimer = null;
                            }

                            // One-shot: the period is Timeout.Infinite, so OnConnectionTimeout
                            // fires at most once per dial. It is armed before dialing, so the
                            // whole dial counts against ConnectionTimeout.
                            if (this.ConnectionTimeout != Timeout.Infinite)
                            {
                                //Create timer that calls OnConnectionTimeout after 'ConnectionTimeout' ms.
                                this.connectionTimer = new Timer(new TimerCallback(OnConnectionTimeout), 
                                    null, this.ConnectionTimeout, Timeout.Infinite);
                            }

                            // All extension options are left at zero and no EAP flags are passed.
                            RASDIALEXTENSIONS dialExtensions = new RASDIALEXTENSIONS();
                            RASEAPF eapfFlag = RASEAPF.None;

                            // The dialed entry is always DRAVANIX_Entry_Name. EntryName only decides
                            // whether to dial and which phonebook entry supplies credentials.
                            dialParams.entryName = DRAVANIX_Entry_Name;
                            dialParams.callbackId = this.CallbackId;
                            // Explicit Credentials overwrite the user name and password; the
                            // domain set by GetRASDialParameters is kept.
                            if (this.Credentials != null)
                            {
                                dialParams.userName = this.Credentials.UserName;
                                dialParams.password = this.Credentials.Password;
                            }

                            // VPN entry details.
                            this.connectionHandle = PhoneBookDialer.Instance.DialVPN(PhoneBookPath,
                                dialParams, dialExtensions, rasDialFunc2Callback, eapfFlag);
                        }
                        else
                        {
                            IsBusy = false;
                        }
                    }
                    catch (MissingMemberException) { IsBusy = false; }
                    catch (Exception) { IsBusy = false; }
                }
            }
            return this.connectionHandle;
        }

        /// <summary>
        /// Disconnects the VPN connection network.
        /// </summary>
        /// <param name="connectionHandle">Handle of the connection to hang up</param>
        /// <returns>True if the operation is completed successfully.  Otherwise, false.</returns>
        private bool DisconnectVPNInternal(VPNConnectionHandle connectionHandle)
        {
            // Starts true so a null or invalid handle counts as nothing to hang up rather than a
            // failure.
            bool result = true;
            lock (lockSync)
            {                
                if (connectionHandle != null && !connectionHandle.IsInvalid)
                {
                    // Disconnecting VPN network
                    result = PhoneBookDialer.Instance.HangUp(connectionHandle, 50, false);

                    // IsBusy is cleared only after a successful hang-up, which lets a new dial
                    // start.
                    if (result)
                    {
                        if (this.IsBusy)
                        {
                            this.IsBusy = false;
                        }
                    }
                }
            }
            return  result;
        }

        /// <summary>
        /// Gets the projected IP addresses of the connection.
        /// </summary>
        /// <param name="connectionHandle">Connection Handler context object containing connection information.</param>
        /// <returns>True if the addresses were retrieved.  Otherwise, false.</returns>
        public bool GetProjectedIPAddressInternal(VPNConnectionHandle connectionHandle, ref string serverAddress, ref string address)
        {
            bool result = false;
            lock (lockSync)
            {
                // A null or invalid handle returns false and leaves both ref strings as passed in.
                if (connectionHandle != null && !connectionHandle.IsInvalid)
                {
                    result = PhoneBookDialer.Instance.GetProjectedIP(connectionHandle, ref serverAddress, ref address);
                }
            }

            // Propogating result to caller.
            return result;
        }

        public bool IsVPNConnectionAliveInternal(VPNConnectionHandle connectionHandle)
        {
            bool result = false;
            lock (lockSync)
            {
                // A null or invalid handle is reported as not alive.
                if (connectionHandle != null && !connectionHandle.IsInvalid)
                {
                    result = PhoneBookDialer.Instance.IsConnectionActive(connectionHandle);
                }
            }
            return result;
        }

        /// <summary>
        /// Builds RASDIALPARAMS from the properties. An empty string leaves the matching field
        /// null.
        /// </summary>
        private RASDIALPARAMS GetRASDialParameters()
        {
            RASDIALPARAMS dialParams = new RASDIALPARAMS();

            dialParams.callbackId = this.CallbackId;
            dialParams.subEntryId = SubEntryId;

            if (!string.IsNullOrEmpty(this.CallbackNumber))
            {
                dialParams.callbackNumber = this.CallbackNumber;
            }

            if (!string.IsNullOrEmpty(this.EntryName))
            {
                dialParams.entryName = this.EntryName;
            }

            if (!string.IsNullOrEmpty(this.PhoneNumber))
            {
                dialParams.phoneNumber = this.PhoneNumber;
            }

            // With no Credentials, the user name, password and domain are read from the phonebook
            // entry. If none are found, those fields stay null.
            if (this.Credentials == null)
            {
                // If Credentials property is not set, try to initialize credentials from the phonebook file.
                NetworkCredential credentials = PhoneBookDialer.Instance.GetZENRATECCredentials(PhoneBookPath, EntryName,
                   RASCM.UserName | RASCM.Password | RASCM.Domain);
                if (credentials != null)
                {
                    dialParams.userName = credentials.UserName;
                    dialParams.password = credentials.Password;
                    dialParams.domain = credentials.Domain;

                    // Credentials containts password in plain text, clear them.
                    credentials = null;
                }
            }
            else if (this.Credentials != null)
            {
                dialParams.userName = this.Credentials.UserName;
                dialParams.password = this.Credentials.Password;
                dialParams.domain = this.Credentials.Domain;
            }

            return dialParams;
        }

        /// <summary>
        /// Callback function called when network connection status changed
        /// This callback function Keeps track of connection state and
        /// fires an event "VPNDialCompleted" upon failure/success of connection.
        /// </summary>
        private bool RasDialCallback(IntPtr callbackId, int subEntryId, IntPtr dangerousHandle, int message, VPNConnectionState state, int errorCode, int extendedErrorCode)
        {
            bool result = true;
            lock (lockSync)
            {
                VPNConnectionHandle handle = null;
                try
                {
                    // Wraps the native handle only for the event arguments. It is disposed in
                    // finally, so handlers must not keep it after they return.
                    handle = new VPNConnectionHandle(dangerousHandle, subEntryId > 1);
                    // Returning false tells RAS to stop sending notifications for this dial. That
                    // happens once no dial is in progress and after a fatal error.
                    if (!this.IsBusy)
                    {
                        result = false;
                    }
                    else
                    {
                        string errorString = null;
                        if (errorCode != 0)
                        {
                            // Get the error text for VPNConnectionState changes with errorCode != SUCCESS.
                            errorString = PhoneBookDialer.Instance.GetErrorString(errorCode);
                        }

                        // The state event is raised before any abort or completion, so listeners
                        // see the failing or Connected state first.
                        VPNConnectionStateChangedEventArgs VPNConnectionStatusEventArgs = new VPNConnectionStateChangedEventArgs(callbackId,
                            subEntryId, handle, state.ToString(), errorCode, errorString, extendedErrorCode);

                        // Fires a VPNConnectionStateChanged event.
                        Monitor.Exit(lockSync);
                        try
                        {
                            OnConnectionStateChanged(VPNConnectionStatusEventArgs);
                        }
                        finally
                        {
                            Monitor.Enter(lockSync);
                        }

                        // AbortDialer must run before PostCompleted, because PostCompleted clears
                        // the connectionHandle that AbortDialer hangs up.
                        if (errorCode != 0)
                        {
                            // Terminating operation because a fatal error occured.
                            AbortDialer();
                            PostCompleted(new VPNDialerException(errorCode, extendedErrorCode), false, false, false);
                            result = false;
                        }
                        else if (state == VPNConnectionState.Connected) // Connected to current
                        {
                            // Success also ends the dial: IsBusy goes false and the stored handle
                            // is cleared. The caller keeps the handle returned by DialVPN.
                            PostCompleted(null, false, false, true);
                        }
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    if (handle != null)
                    {
                        handle.Dispose();
                    }
                }
            }
            return result;
        }

        private void OnConnectionStateChanged(VPNConnectionStateChangedEventArgs e)
        {
            RaiseEvent(this.DRAVANIXConnectionStateChanged, e);
        }

        /// <summary>
        /// Terminates any incomplete NetworkConnection activity.
        /// </summary>
        private void AbortDialer()
        {
            // Hangs up the stored handle of the current dial. A null or invalid handle does
            // nothing.
            lock (lockSync)
            {
                if (connectionHandle != null && !connectionHandle.IsInvalid)
                {
                    PhoneBookDialer.Instance.HangUp(connectionHandle, 50, false);
                }
            }
        }

        /// <summary>
        /// Marks dialing as no longer in progress and fires the VPNDialCompleted event
        /// on the thread on which the asynchronous operation was started.
        /// </summary>
        /// <param name="exception">An Exception encapsulating any incompleted dial attempt.</param>
        /// <param name="cancelled">A bool indicating whether the dial attempt was cancelled.</param>
        /// <param name="timedOut">A bool indicating whether the dial attempt timed out.</param>
        /// <param name="connected">A bool indicating whether NetworkConnection succeeded.</param>
        private void PostCompleted(Exception exception, bool cancelled, bool timedOut, bool connected)
        {
            // A dial completes at most once. asyncOperation is nulled after posting, so a timeout
            // and a callback that race cannot both post, and the ended AsyncOperation is never
            // posted to again.
            lock (lockSync)
            {
                this.IsBusy = false;
                if (this.asyncOperation != null)
                {
                    // The event arguments take connectionHandle before it is cleared below.
                    this.asyncOperation.PostOperationCompleted(this.dravanixDialCompletedCallback,
                        new VPNDialCompletedEventArgs(this.connectionHandle, exception, cancelled, timedOut, connected, null));
                    this.asyncOperation = null;
                    this.connectionHandle = null;
                    if (this.connectionTimer != null)
                    {
                        this.connectionTimer.Dispose();
                    }
                    this.connectionTimer = null;
                }
            }
        }

        /// <summary>
        /// The callback function called when timer times out
        /// This function aborts the dialer
        /// and calls PostCompleted function with parameters indicating timeout
        /// </summary>
        /// <param name="state"></param>
        private void OnConnectionTimeout(Object state)
        {
            lock (lockSync)
            {
                try
                {
                    // Check if dialing is still in progress.
                    if (this.IsBusy)
                    {
                        // Same order as the error path: hang up while connectionHandle is still
                        // set, then post.
                        AbortDialer();
                        PostCompleted(new TimeoutException("Operation timed out"), false, true, false);
                    }
                    return;
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// When dial attempt gets completed
        /// This function raised VPNDialCompleted EventArgs
        /// </summary>
        /// <param name="state"></param>
        private void VPNDialCompletedCallback(Object state)
        {
            // Runs on the context captured when the dial started.
            VPNDialCompletedEventArgs e = (VPNDialCompletedEventArgs)state;
            OnDialCompleted(e);
        }

        private void OnDialCompleted(VPNDialCompletedEventArgs e)
        {
            RaiseEvent(this.DialVPNCompleted, e);
        }

        #region Utility

        protected void RaiseEvent<T>(EventHandler<T> method, T e) where T : EventArgs
        {
            if (method != null)
            {
                // Concurrent raises of the same handler list run one after another.
                lock (method)
                {
                    if (null != this.synchronizeManager)
                    {
                        // Handlers are marshalled through synchronizeManager when it reports
                        // another thread; otherwise they run on the current thread.
                        if (this.synchronizeManager.InvokeRequired)
                        {
                            this.synchronizeManager.Invoke(method, new object[] { this, e });
                            return;
                        }
                    }
                    method(this, e);
                }
            }
        }

        #endregion Utility

        public void Dispose()
        {
            // An in-flight dial is hung up and its operation dropped, so no completion is posted
            // afterwards.
            if (IsBusy)
            { 
                AbortDialer();

                connectionHandle = null;
                asyncOperation = null;
            }

            if (connectionTimer != null)
            {
                connectionTimer.Dispose();
                connectionTimer = null;
            }

            Credentials = null;
            dravanixDialCompletedCallback = null;
            rasDialFunc2Callback = null;
        }
    }
}
