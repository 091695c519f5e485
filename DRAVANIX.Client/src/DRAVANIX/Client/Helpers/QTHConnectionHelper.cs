/*
 * Runs one connection session with a native QTH library through a static QthNativeWrapper and
 * turns its asynchronous callbacks into awaited results. ConnectQTHProtocol and
 * DisconnectQTHProtocol start a native call, then sleep-poll on a pool thread until a callback or
 * CancelCurentOperation cancels the shared token source, or the attempt limit runs out. Callbacks
 * set the static flags isOperationSuccessful and qthErrorCode and publish progress through the
 * Prism EventAggregator, and the waiting method reads those flags once polling ends.
 * CurrentConnectionState tells the callbacks which phase they belong to, so the same failure ends
 * a pending connect wait but tears down an established session. Logger and EventAggregator must be
 * assigned before any call.
 */
using System;
using DRAVANIX.Client.Constants;
using DRAVANIX.Client.Helpers.Wrapper;
using DRAVANIX.Client.Model;
using System.Threading;
using System.Threading.Tasks;
using DRAVANIX.Client.EventAggregator;
using Prism.Events;
using DRAVANIX.Core.Logger;

namespace DRAVANIX.Client.Helpers
{
    public static class QTHConnectionHelper
    {
        /// <summary>
        /// Replaced at the start of every connect and disconnect wait, so a callback or cancel
        /// request always stops the wait that is currently running.
        /// </summary>
        private static CancellationTokenSource cancellationTokenQTH;
        private static QthNativeWrapper nativeObject;
        /// <summary>
        /// Written by callbacks and read by the waiting method after polling stops. It is reset at
        /// the start of each wait.
        /// </summary>
        private static bool isOperationSuccessful;
        /// <summary>
        /// Set only by CancelCurentOperation. It is cleared by whichever of ConnectQTHProtocol or
        /// DisconnectQTHProtocol checks it first.
        /// </summary>
        private static bool isCancelOperationRequested;
        public static DashboardState CurrentConnectionState = DashboardState.DISCONNECTED;
        private static DRAVANIX_RETURN_CODE qthReturnCode;
        private static int qthErrorCode;
        /// <summary>
        /// Each polling attempt sleeps this many milliseconds. The connect wait therefore lasts at
        /// most 150 × 200 ms = 30 s, and the disconnect wait at most 15 × 200 ms = 3 s.
        /// </summary>
        private static int pollingDelay = 200;
        private static int maxPollingAttemptsConnection = 150;
        private static int maxPollingAttemptsDisconnection = 15;
        /// <summary>
        /// Shared by the connect and disconnect loops, so each wait resets it to 0 before polling.
        /// </summary>
        private static int pollingAttempts;
        /// <summary>
        /// Used unguarded inside callbacks. If it is still null when a callback arrives, the
        /// exception is caught and only logged by ProcessCallbacksFromQTHLibrary.
        /// </summary>
        public static IEventAggregator EventAggregator;

        /// <summary>
        /// Called without a null check in the disconnect path and in the exception handlers, so it
        /// must be set first.
        /// </summary>
        public static ILogger Logger { get; set; }

        public static async Task<QTHConnectionReturnType> ConnectQTHProtocol(QTHConnectionParameters connectionParams, bool isRetryAttempt = false)
        {
            QTHConnectionReturnType returnValue = new QTHConnectionReturnType();
            CurrentConnectionState = DashboardState.CONNECTING;
            isOperationSuccessful = false;
            pollingAttempts = 0;
            cancellationTokenQTH = new CancellationTokenSource();
            CancellationToken token = cancellationTokenQTH.Token;
            // Each connect builds a new wrapper and wires the callback before Init, so no early
            // callback is missed.
            nativeObject = new QthNativeWrapper();
            nativeObject.callBackHandler = CallBackFromQTHLibrary;
            await Task.Run(() =>
            {
                // Init is started without being awaited, so the timeout count starts at once and
                // does not wait for Init to return. The connect result comes only from callbacks.
                Task.Run(() =>
                {
                    nativeObject.Init(connectionParams.UserName, connectionParams.Password, connectionParams.IPAddress, connectionParams.MacAddress, connectionParams.DeviceInfo, connectionParams.PreSharedKey, connectionParams.DNS, connectionParams.VPNPort, connectionParams.RedirectGateway, connectionParams.TapAdapterId);
                });
                // The loop ends early only when the token is cancelled by a DRAVANIX_CONNECT or
                // failure callback, or by CancelCurentOperation. Otherwise it runs for the full 30
                // s and leaves isOperationSuccessful false.
                while (pollingAttempts < maxPollingAttemptsConnection)
                {
                    pollingAttempts++;
                    Thread.Sleep(pollingDelay);
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }
                }
            }, token);

            // A cancel can arrive after the connect already succeeded. In that case a normal
            // disconnect is tried, otherwise a forced one, so the native session is always torn
            // down.
            if (isCancelOperationRequested)
            {
                isCancelOperationRequested = false;
                if (isOperationSuccessful)
                {
                    returnValue.IsCancelInitiated = true;
                    QTHConnectionReturnType disconnectResult = await DisconnectQTH();
                    CurrentConnectionState = DashboardState.DISCONNECTED;
                }
                else
                {
                    returnValue.IsCancelInitiated = true;
                    QTHConnectionReturnType disconnectResult = await DisconnectQTH(true);
                    CurrentConnectionState = DashboardState.DISCONNECTED;
                }
            }
            else if (isOperationSuccessful)
            {
                returnValue.IsOperationSuccessful = true;
                CurrentConnectionState = DashboardState.CONNECTED;
            }
            else
            {
                // Holds the absolute code from the latest failure callback. It is not reset per
                // attempt, so after a plain timeout it still carries an earlier value.
                returnValue.Arg = qthErrorCode;
                returnValue.IsOperationSuccessful = false;
                CurrentConnectionState = DashboardState.DISCONNECTED;
                // A failed or timed-out connect still forces a disconnect, so the half-built
                // native object is released.
                QTHConnectionReturnType disconnectResult = await DisconnectQTH(true);
            }
            return returnValue;
        }

        /// <summary>
        /// If a graceful disconnect gets no DRAVANIX_DISCONNECT confirmation within its wait, the
        /// request is sent a second time with the force flag. A forced attempt is never repeated.
        /// </summary>
        public static async Task<QTHConnectionReturnType> DisconnectQTH(bool isForceDisconnect = false)
        {
            QTHConnectionReturnType disconnectResult = await DisconnectQTHProtocol(isForceDisconnect);
            if (!isOperationSuccessful && !isForceDisconnect)
            {
                Logger.LogError("DisconnectQTH :do disconnect again");
                disconnectResult = await DisconnectQTHProtocol(true);
            }
            return disconnectResult;
        }

        /// <summary>
        /// Sends the disconnect request and waits up to 3 s for the DRAVANIX_DISCONNECT callback. With
        /// no native object it skips straight to reporting failure.
        /// </summary>
        private static async Task<QTHConnectionReturnType> DisconnectQTHProtocol(bool isForceDisconnect = false)
        {
            QTHConnectionReturnType returnValue = new QTHConnectionReturnType();
            if (nativeObject != null)
            {
                CurrentConnectionState = DashboardState.DISCONNECTING;
                isOperationSuccessful = false;
                pollingAttempts = 0;
                // A fresh source lets the DRAVANIX_DISCONNECT callback, or a cancel request, end
                // this 3 s wait instead of the old connect token.
                cancellationTokenQTH = new CancellationTokenSource();
                CancellationToken token = cancellationTokenQTH.Token;

                await Task.Run(() =>
                {
                    // The force flag is passed to the library as 1 or 0.
                    nativeObject.Disconnect(isForceDisconnect ? 1 : 0);
                    while (pollingAttempts < maxPollingAttemptsDisconnection)
                    {
                        pollingAttempts++;
                        Thread.Sleep(pollingDelay);
                        if (token.IsCancellationRequested)
                        {
                            return;
                        }
                    }
                }, token);
            }

            // When nativeObject is null, the flag is not reset above, so the result follows
            // whatever value it last held.
            if (isOperationSuccessful)
            {
                Logger.LogError("DisconnectQTHProtocol :isOperationSuccessful" + isOperationSuccessful);
                DisposeNativeObject();
                returnValue.IsOperationSuccessful = true;
                CurrentConnectionState = DashboardState.DISCONNECTED;
            }
            else
            {
                // An unconfirmed graceful disconnect keeps the native object, so the forced retry
                // in DisconnectQTH still has an object to call.
                if (isForceDisconnect)
                {
                    Logger.LogError("DisconnectQTHProtocol :! isOperationSuccessful and isForceDisconnect");
                    DisposeNativeObject();
                }
                returnValue.IsOperationSuccessful = false;
                CurrentConnectionState = DashboardState.DISCONNECTED;
            }

            // Consumes a cancel request made while disconnecting and reports it as
            // IsCancelInitiated.
            if (isCancelOperationRequested)
            {
                isCancelOperationRequested = false;
                returnValue.IsCancelInitiated = true;
            }
            Logger.LogError("End DisconnectQTHProtocol");
            return returnValue;
        }

        /// <summary>
        /// Assigned as nativeObject.callBackHandler in ConnectQTHProtocol, so every native status
        /// report enters the class here.
        /// </summary>
        private static void CallBackFromQTHLibrary(int type, int arg, string response)
        {
            ProcessCallbacksFromQTHLibrary(type, arg, response);
        }

        private static void ProcessCallbacksFromQTHLibrary(int type, int arg, string response)
        {
            try
            {
                // Types other than success and failure are ignored. Any exception from the
                // handlers is logged here and never reaches the native caller.
                DRAVANIX_RETURN_TYPE returnType = (DRAVANIX_RETURN_TYPE)type;
                switch (returnType)
                {
                    case DRAVANIX_RETURN_TYPE.DRAVANIX_SUCCESS:
                        ProcessSuccesScenarios(arg, response);
                        break;
                    case DRAVANIX_RETURN_TYPE.DRAVANIX_FAILURE:
                        ProcessFailureScenarios(arg, response);
                        break;
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error while ProcessCallbacksFromQTHLibrary: type " + type + "  arg: " + arg, e);
            }
        }

        private static void ProcessSuccesScenarios(int arg, string response)
        {
            // The raw arg is stored in qthReturnCode, but its value is not read anywhere else in
            // this class.
            qthReturnCode = (DRAVANIX_RETURN_CODE)arg;
            switch (qthReturnCode)
            {
                case DRAVANIX_RETURN_CODE.QTH_RC_CONNECTION:
                case DRAVANIX_RETURN_CODE.QTH_RC_SETUP_IPV4_DNS:
                case DRAVANIX_RETURN_CODE.QTH_RC_SETUP_IPV4_ROUTE:
                case DRAVANIX_RETURN_CODE.QTH_RC_SETUP_MTU:
                case DRAVANIX_RETURN_CODE.QTH_RC_AUTHENTICATION:
                    {
                        EventAggregator.GetEvent<QTHConnectionStatusEvent>().Publish(new QTHConnectionReturnType { Arg = arg, IsOperationSuccessful = true, Response = response });
                        break;
                    }

                // Published the same way as the progress codes above. The assigned IP arrives in
                // response.
                case DRAVANIX_RETURN_CODE.QTH_RC_SETUP_IPV4_IP:
                    {
                        EventAggregator.GetEvent<QTHConnectionStatusEvent>().Publish(new QTHConnectionReturnType { Arg = arg, IsOperationSuccessful = true, Response = response } );
                        break;
                    }

                // Only DRAVANIX_CONNECT and DRAVANIX_DISCONNECT end a wait. The other codes are progress
                // steps that are published without stopping the polling loop.
                case DRAVANIX_RETURN_CODE.DRAVANIX_CONNECT:
                    {
                        isOperationSuccessful = true;
                        EventAggregator.GetEvent<QTHConnectionStatusEvent>().Publish(new QTHConnectionReturnType { Arg = arg, IsOperationSuccessful = true, Response = response });
                        cancellationTokenQTH.Cancel();
                        break;
                    }

                // Confirms a disconnect without publishing an event, and wakes
                // DisconnectQTHProtocol from its wait.
                case DRAVANIX_RETURN_CODE.DRAVANIX_DISCONNECT:
                    {
                        isOperationSuccessful = true;
                        cancellationTokenQTH.Cancel();
                        break;
                    }

                // Reply to SendSetOutgoingInterfaceRequest. It only signals success, and the
                // failure reply is handled by E_SET_OUTGOING_INTERFACE_FAILED.
                case DRAVANIX_RETURN_CODE.QTH_RC_SETUP_OUTGOING_INTERFACE:
                    {
                        EventAggregator.GetEvent<SetOutgoingInterfaceResponse>().Publish(true);
                        break;
                    }
                default: break;
            }
        }

        private static void ProcessFailureScenarios(int arg, string response)
        {
            // Failure codes may arrive negative and are normalised, e.g. -7 becomes 7. That
            // positive value is also what ConnectQTHProtocol returns as Arg.
            arg = arg < 0 ? -arg : arg;
            qthErrorCode = arg;
            // Codes above 34 are still recorded in qthErrorCode but trigger no action. For
            // example, -40 becomes 40 and is only stored.
            if (arg <= 34)
            {
                switch ((QTH_ERRORCODE)arg)
                {
                    case QTH_ERRORCODE.E_HEARTBEAT_TIMEOUT:
                        // While connecting, this ends the connect wait as a failure. Once
                        // connected, it drops the native object and publishes an interruption. In
                        // the DISCONNECTING or DISCONNECTED states nothing is done.
                        if (CurrentConnectionState == DashboardState.CONNECTING)
                        {
                            isOperationSuccessful = false;
                            cancellationTokenQTH.Cancel();
                        }
                        else if (CurrentConnectionState == DashboardState.CONNECTED)
                        {
                            DisposeNativeObject();
                            EventAggregator.GetEvent<QTHConnectionInterruptedEvent>().Publish(new QTHConnectionReturnType { Arg = arg, IsOperationSuccessful = false });
                        }
                        break;
                    case QTH_ERRORCODE.E_EPOLL_FAILED:
                    case QTH_ERRORCODE.E_WRITE_TUNNEL_INCOMPLETE:
                    case QTH_ERRORCODE.E_MBEDTLS_READ_FAILED:
                    case QTH_ERRORCODE.E_DTLS_WRITE_FAILED:
                    case QTH_ERRORCODE.E_DISCONNECT:
                        if (CurrentConnectionState == DashboardState.CONNECTING)
                        {
                            isOperationSuccessful = false;
                            cancellationTokenQTH.Cancel();
                        }
                        else if (CurrentConnectionState == DashboardState.CONNECTED)
                        {
                            DisposeNativeObject();
                            EventAggregator.GetEvent<QTHConnectionInterruptedEvent>().Publish(new QTHConnectionReturnType { Arg = arg, IsOperationSuccessful = false });
                        }
                        break;
                    // Unlike the other codes, this one is acted on in every state.
                    case QTH_ERRORCODE.E_SET_OUTGOING_INTERFACE_FAILED:
                        DisposeNativeObject();
                        EventAggregator.GetEvent<QTHConnectionInterruptedEvent>().Publish(new QTHConnectionReturnType { Arg = arg, IsOperationSuccessful = false });
                        break;
                    default:
                        if (CurrentConnectionState == DashboardState.CONNECTING)
                        {
                            isOperationSuccessful = false;
                            cancellationTokenQTH.Cancel();
                        }
                        else if (CurrentConnectionState == DashboardState.CONNECTED)
                        {
                            DisposeNativeObject();
                            EventAggregator.GetEvent<QTHConnectionInterruptedEvent>().Publish(new QTHConnectionReturnType { Arg = arg, IsOperationSuccessful = false });
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Needs a live nativeObject from a connect. The outcome comes back asynchronously as
        /// QTH_RC_SETUP_OUTGOING_INTERFACE or E_SET_OUTGOING_INTERFACE_FAILED.
        /// </summary>
        public static void SendSetOutgoingInterfaceRequest(string interfaceName)
        {
            nativeObject.SetOutgoingInterface(interfaceName, string.Empty);
        }
        /// <summary>
        /// Returns true when a connect or disconnect is still running. That operation then handles
        /// the cancel itself, and the caller should await it. Returns false when this method ran a
        /// disconnect directly: a graceful one when connected, or a forced one in any other state.
        /// </summary>
        public async static Task<bool> CancelCurentOperation()
        {
            bool waitForCurrentOperation = true;
            if (CurrentConnectionState == DashboardState.CONNECTING || CurrentConnectionState == DashboardState.DISCONNECTING)
            {
                isCancelOperationRequested = true;
                // Cancelling stops the polling loop at its next 200 ms check, so the pending
                // operation returns almost at once.
                cancellationTokenQTH.Cancel();
            }
            else if (CurrentConnectionState == DashboardState.CONNECTED)
            {
                waitForCurrentOperation = false;
                await DisconnectQTH();
            }
            else
            {
                waitForCurrentOperation = false;
                await DisconnectQTH(true);
            }

            return waitForCurrentOperation;
        }

        /// <summary>
        /// Deletion runs on its own thread, presumably because it is often started from inside a
        /// library callback. It deletes the object of the session that ended, so a connect started
        /// in the meantime keeps its own object and state.
        /// </summary>
        private static void DisposeNativeObject()
        {
            QthNativeWrapper endedObject = nativeObject;
            Thread deleteNativeObjectThread = new Thread(() => DoDisposeNativeObject(endedObject));
            deleteNativeObjectThread.Start();
        }

        private static void DoDisposeNativeObject(QthNativeWrapper endedObject)
        {
            try
            {
                // The shared field and state are cleared only if no newer connect has replaced the
                // object, while the ended object is deleted in either case.
                if (nativeObject == endedObject)
                {
                    CurrentConnectionState = DashboardState.DISCONNECTED;
                    nativeObject = null;
                }
                if (endedObject != null)
                {
                    endedObject.DeleteNative();
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error while deleting native object", e);
            }
        }
    }
}
