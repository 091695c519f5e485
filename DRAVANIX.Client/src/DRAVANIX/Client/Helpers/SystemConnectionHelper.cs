/*
 * Drives one system VPN connection through static state that every caller shares.
 * ConnectSystemProtocol creates a phonebook entry, dials, and blocks on an AutoResetEvent until
 * the dial-completed callback or CancelCurentOperation releases it. It then reports success, an
 * error code or a cancellation, moving CurrentConnectionState among CONNECTING, CONNECTED,
 * DISCONNECTING and DISCONNECTED. A successful dial starts a watchdog thread that checks the link
 * every five seconds and publishes SystemConnectionInterruptedEvent when it drops. Logger and
 * EventAggregator must be assigned before callbacks or the watchdog run, since they are used
 * without null checks.
 */
using Prism.Events;
using DRAVANIX.Client.EventAggregator;
using DRAVANIX.Client.Model;
using DRAVANIX.Core.Logger;
using DRAVANIX.Protocol.Core.Common;
using System.Net;
using System;
using System.Threading;
using System.Threading.Tasks;
using DRAVANIX.Client.Core.Synchronize;
using System.Windows;
using DRAVANIX.Protocol.Core.EventArguments;
using DRAVANIX.Client.Constants;
using DRAVANIX.Protocol.Core.Synchronize;
using DRAVANIX.Client.Manager.Implementation;

namespace DRAVANIX.Client.Helpers
{
    class SystemConnectionHelper
    {
        /// <summary>
        /// A new source is created for each connect and disconnect; Task.Run honors the token only
        /// before its delegate starts.
        /// </summary>
        static CancellationTokenSource cancellationTokenVPN;
        /// <summary>
        /// Built lazily on first access, so Application.Current must exist by then. The two dialer
        /// callbacks and a synchronizing object over the application dispatcher are wired in.
        /// </summary>
        internal static Manager.Contracts.IDashboardVPNManager DashboardVPNManagerInstance
        {
            get
            {
                if (dashboardVPNManager == null)
                {
                    EventHandler<VPNDialCompletedEventArgs> systemDialCompleted = new EventHandler<VPNDialCompletedEventArgs>(dialer_SystemDialCompleted);
                    EventHandler<VPNConnectionStateChangedEventArgs> systemDialingCallBack = new EventHandler<VPNConnectionStateChangedEventArgs>(dialer_SystemDialingCallback);

                    SynchronizeManager synchronizingObject = new SynchronizeManager(new DispatcherSynchronizingObject(System.Windows.Application.Current.Dispatcher));
                    dashboardVPNManager = new DashboardVPNManager(synchronizingObject, systemDialingCallBack, systemDialCompleted);
                }
                return dashboardVPNManager;
            }
        }

        /// <summary>
        /// Auto-reset: each Set releases one WaitOne in ConnectSystemProtocol.
        /// </summary>
        static AutoResetEvent waitSystemDialEvent = new AutoResetEvent(false);
        static VPNConnectionHandle vpnConnectionHandle = null;
        static Manager.Contracts.IDashboardVPNManager dashboardVPNManager;
        /// <summary>
        /// The last state callback of the current dial, cleared to null at the start of each
        /// connect.
        /// </summary>
        static VPNConnectionStateChangedEventArgs lastCallbackArgs;
        /// <summary>
        /// Shared by the dial and disconnect paths, and each of them overwrites it.
        /// </summary>
        static bool isOperationSuccessful;
        /// <summary>
        /// Consumed and cleared by whichever of ConnectSystemProtocol or DisconnectSystemProtocol
        /// checks it first.
        /// </summary>
        static bool isCancelOperationRequested = false;
        public static DashboardState CurrentConnectionState = DashboardState.DISCONNECTED;
        public static string ProjectedIPAddress = string.Empty;
        public static string ProjectedServerIPAddress = string.Empty;


        /// <summary>
        /// On success it records the projected addresses and starts the watchdog; on failure it
        /// stops the watchdog and closes the handle.
        /// </summary>
        static async void dialer_SystemDialCompleted(object sender, Object e)
        {
            VPNDialCompletedEventArgs args = e as VPNDialCompletedEventArgs;
            if (args.IsConnected)
            {
                isOperationSuccessful = true;

                String serverAddress = String.Empty;
                String address = String.Empty;

                // The addresses keep the empty values set at connect start unless this call
                // returns true.
                if (DashboardVPNManagerInstance.GetProjectedIPAddress(vpnConnectionHandle, ref serverAddress, ref address))
                {
                    ProjectedServerIPAddress = serverAddress;
                    ProjectedIPAddress = address;
                }

                StartWatchdog();
            }
            else
            {
                StopWatchdog();
                isOperationSuccessful = false;
                DisposeVPNHandle();
            }
            
            // Set comes last so the waiting connect reads the final isOperationSuccessful and
            // handle.
            waitSystemDialEvent.Set();
        }

        static async void dialer_SystemDialingCallback(object sender, Object e)
        {
            // Kept so that a failed connect can report the last ErrorCode.
            lastCallbackArgs = e as VPNConnectionStateChangedEventArgs;
            if (lastCallbackArgs.ErrorCode == 0)
            {
                Logger.LogInfo("VPN connection callback status:{0}, subEntryId:{1}, callbackId:{2}", lastCallbackArgs.State, lastCallbackArgs.SubEntryId.ToString(), lastCallbackArgs.CallbackId.ToString());

            }
            else
            {
                Logger.LogInfo("VPN connection Error:{0}, {1}", lastCallbackArgs.ErrorCode.ToString(), lastCallbackArgs.ErrorMessage);
            }
        }

        public static async Task<QTHConnectionReturnType> ConnectSystemProtocol(VPNPhonebookEntry entry, NetworkCredential credential, bool isRetryAttempt = false)
        {
            QTHConnectionReturnType returnValue = new QTHConnectionReturnType();

            // All shared state is reset before dialing, so results from an earlier attempt cannot
            // leak into this one.
            CurrentConnectionState = DRAVANIX.Client.Constants.DashboardState.CONNECTING;
            isOperationSuccessful = false;
            lastCallbackArgs = null;
            cancellationTokenVPN = new CancellationTokenSource();
            CancellationToken token = cancellationTokenVPN.Token;
            ProjectedIPAddress = string.Empty;
            ProjectedServerIPAddress = string.Empty;

            // Stops any watcher from a previous connection before a new handle replaces the one it
            // polls.
            StopWatchdog();
            bool result = DashboardVPNManagerInstance.CreateEntryInPhoneBook(entry);
            if (result)
            {
                // Clears a Set left by an earlier cancel, so WaitOne blocks until this dial
                // completes.
                waitSystemDialEvent.Reset();
                vpnConnectionHandle = DashboardVPNManagerInstance.DialVPN(null, "ZENRATEC_DRAVANIX", entry.PhoneNumber, credential);
                await Task.Run(() =>
                {
                    // There is no timeout: only the completed callback or CancelCurentOperation
                    // ends this wait.
                    waitSystemDialEvent.WaitOne();
                }, token);
            }

            if (isCancelOperationRequested)
            {
                // The flag is cleared before DisconnectVPN, so DisconnectSystemProtocol does not
                // report the same cancellation again.
                isCancelOperationRequested = false;
                if (isOperationSuccessful)
                {
                    returnValue.IsCancelInitiated = true;
                    var disconnectResult = await DisconnectVPN();
                    CurrentConnectionState = DRAVANIX.Client.Constants.DashboardState.DISCONNECTED;
                }
                else
                {
                    returnValue.IsCancelInitiated = true;
                    // The dial did not succeed, so the disconnect is forced and the handle is
                    // closed even if the disconnect fails.
                    var disconnectResult = await DisconnectVPN(true);
                    CurrentConnectionState = DRAVANIX.Client.Constants.DashboardState.DISCONNECTED;
                }
            }
            else
            {
                if (isOperationSuccessful)
                {
                    returnValue.IsOperationSuccessful = true;
                    CurrentConnectionState = DRAVANIX.Client.Constants.DashboardState.CONNECTED;
                }
                else
                {
                    // The error code is reported only when a state callback arrived during this
                    // connect. If the phonebook entry could not be created, no callback came.
                    if (lastCallbackArgs != null)
                    {
                        // The error code comes from the last state callback of this dial, which
                        // was cleared before dialing.
                        returnValue.Arg = lastCallbackArgs.ErrorCode;
                    }
                    returnValue.IsOperationSuccessful = false;
                    CurrentConnectionState = DRAVANIX.Client.Constants.DashboardState.DISCONNECTED;
                    // Any handle still held is disconnected and closed even though the dial
                    // failed.
                    var disconnectResult = await DisconnectVPN(true);
                }
            }
            return returnValue;
        }
       
        /// <summary>
        /// When a normal disconnect fails, it retries with force, which closes the handle
        /// regardless of the second result.
        /// </summary>
        public static async Task<QTHConnectionReturnType> DisconnectVPN(bool isForceDisconnect = false)
        {
            StopWatchdog();
            var disconnectResult = await DisconnectSystemProtocol(isForceDisconnect);
            if (!isOperationSuccessful && !isForceDisconnect)
            {
                disconnectResult = await DisconnectSystemProtocol(true);
            }
            return disconnectResult;
        }
        static async Task<QTHConnectionReturnType> DisconnectSystemProtocol(bool isForceDisconnect = false)
        {
            QTHConnectionReturnType returnValue = new QTHConnectionReturnType();

            // With no handle, the result reflects whatever isOperationSuccessful already held.
            if (vpnConnectionHandle != null)
            {
                CurrentConnectionState = DRAVANIX.Client.Constants.DashboardState.DISCONNECTING;
                isOperationSuccessful = false;
                cancellationTokenVPN = new CancellationTokenSource();
                CancellationToken token = cancellationTokenVPN.Token;

                await Task.Run(() =>
                {
                    // Runs on the thread pool so the caller's thread is not blocked during the
                    // disconnect.
                    isOperationSuccessful = DashboardVPNManagerInstance.DisconnectVPNConnection(vpnConnectionHandle);
                }, token);
            }

            if(isOperationSuccessful)
            {
                DisposeVPNHandle();
                returnValue.IsOperationSuccessful = true;
                CurrentConnectionState = DashboardState.DISCONNECTED;
            }
            else
            {
                // A forced disconnect closes the handle even on failure; a failed normal one keeps
                // it so a retry can try again.
                if(isForceDisconnect)
                {
                    DisposeVPNHandle();
                }
                returnValue.IsOperationSuccessful = false;
                CurrentConnectionState = DashboardState.DISCONNECTED;
            }

            // Reports a cancellation requested while this disconnect was in progress.
            if (isCancelOperationRequested)
            {
                isCancelOperationRequested = false;
                returnValue.IsCancelInitiated = true;  
            }
            return returnValue;
        }

        /// <summary>
        /// Returns true when the caller should wait for the in-progress connect or disconnect to
        /// observe the cancellation, and false when this method acted itself.
        /// </summary>
        public static async Task<bool> CancelCurentOperation()
        {
            bool waitForCurrentOperation = true;
            // Releases a connect blocked in WaitOne; a later connect resets the event before
            // waiting.
            waitSystemDialEvent.Set();
            if (CurrentConnectionState == DashboardState.CONNECTING || CurrentConnectionState == DashboardState.DISCONNECTING)
            {
                isCancelOperationRequested = true;
            }
            else if (CurrentConnectionState == DashboardState.CONNECTED)
            {
                waitForCurrentOperation = false;
                await DisconnectVPN();
            }
            else
            {
                waitForCurrentOperation = false;
                // Other states call the manager directly with the current handle, without changing
                // the state.
                DashboardVPNManagerInstance.DisconnectVPNConnection(vpnConnectionHandle);
            }
            return waitForCurrentOperation;  
        }

        static Thread watchingThread = null;
        static ManualResetEvent exitWatchEvent = new ManualResetEvent(false);

        /// <summary>
        /// Dispose the VPN Handle
        /// </summary>
        static void DisposeVPNHandle()
        {
                // The state becomes DISCONNECTED before Close, so it holds even if Close throws;
                // errors are logged, not rethrown.
                try
                {
                    CurrentConnectionState = DashboardState.DISCONNECTED;
                    if (vpnConnectionHandle != null)
                    {
                        vpnConnectionHandle.Close();
                        vpnConnectionHandle = null;
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError("Error while deleting VPN connection handle", ex);
                } 
        }

        private static void StartWatchdog()
        {
            // The ManualResetEvent stays set after StopWatchdog, so it must be reset or the new
            // watcher would exit at once.
            exitWatchEvent.Reset();
            watchingThread = new Thread(new ThreadStart(VPNStatusWatcher));
            watchingThread.Start();
        }

        private static void StopWatchdog()
        {
            if (watchingThread != null)
            {
                exitWatchEvent.Set(); // Set the event to exit the thread
                // A thread still running after one second is dropped from the field without being
                // waited on further.
                watchingThread.Join(1000); // Wait for maximum 1 second for thread to complete.
                watchingThread = null;
            }
        }

        private static void VPNStatusWatcher()
        {
            while (true)
            {
                // The five-second wait is both the poll interval and the exit signal.
                if (exitWatchEvent.WaitOne(5000))
                    return;

                if (!DashboardVPNManagerInstance.IsVPNConnectionAlive(vpnConnectionHandle))
                {
                    // Published from this background thread with E_DISCONNECT; returning
                    // afterwards means one drop sends one notification.
                    EventAggregator.GetEvent<SystemConnectionInterruptedEvent>().Publish(new QTHConnectionReturnType() { Arg = (int)QTH_ERRORCODE.E_DISCONNECT, IsOperationSuccessful = false });
                    return;
                }
            }
        }
        public static ILogger Logger { get; set; }
        public static IEventAggregator EventAggregator;
    }
}
