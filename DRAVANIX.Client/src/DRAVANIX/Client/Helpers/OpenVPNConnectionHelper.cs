/*
 * Runs an external openvpn.exe for one connection at a time, with all state held in static fields.
 * prepareWorkEnvironment copies the chosen config, and a separate CA file if there is one, into a
 * temp folder and writes a credentials file there. ConnectDRAVANIXProtocol then starts the process
 * with redirected output and blocks on connectWaitEvent. Each output line goes through
 * OpenVPNProcess_DataReceived, which routes it by currentStatus to a connecting or a connected
 * parser; the parsers update currentStatus and either wake the waiting connect or publish an
 * interruption event. After a successful connect, a watchdog thread polls for process exit and the
 * process id is stored in the current user's registry.
 */
using Prism.Events;
using DRAVANIX.Client.Constants;
using DRAVANIX.Client.EventAggregator;
using DRAVANIX.Client.Model;
using DRAVANIX.Core;
using DRAVANIX.Core.Logger;
using DRAVANIX.Protocol.Core.EventArguments;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace DRAVANIX.Client.Helpers
{
    class OpenVPNConnectionHelper
    {
        /// <summary>
        /// The values match the Win32 console control event codes, because they are passed straight
        /// to GenerateConsoleCtrlEvent.
        /// </summary>
        public enum ConsoleCtrlEvent
        {
            CTRL_C = 0,
            CTRL_BREAK = 1,
            CTRL_CLOSE = 2,
            CTRL_LOGOFF = 5,
            CTRL_SHUTDOWN = 6
        }
        private delegate bool HandlerRoutine(ConsoleCtrlEvent CtrlType);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool GenerateConsoleCtrlEvent(ConsoleCtrlEvent sigevent, int dwProcessGroupId);

        [DllImport("user32")]
        private static extern int GetWindowThreadProcessId(IntPtr hWnd, out int processId);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool AttachConsole(uint dwProcessId);

        [DllImport("kernel32.dll", SetLastError = true, ExactSpelling = true)]
        static extern bool FreeConsole();
        [DllImport("Kernel32", SetLastError = true)]
        private static extern bool SetConsoleCtrlHandler(HandlerRoutine Handler, bool Add);

        #region private vars
        public enum OpenVPNStatus
        {
            OpenVPN_Status_Connecting = 0,
            OpenVPN_Status_Connected = 1,
            OpenVPN_Status_Reconnecting=2,
            OpenVPN_Status_Disconnecting=3,
            OpenVPN_Status_Disconnect=4
        }
        /// <summary>
        /// Shared by the connect, cancel, disconnect, watchdog and output-reader threads; the
        /// output parsers read it on every line to decide how to treat that line.
        /// </summary>
        private static OpenVPNStatus currentStatus { get; set; } = OpenVPNStatus.OpenVPN_Status_Disconnect;
        /// <summary>
        /// Auto-reset, so each Set releases one waiting connect and the event then returns to
        /// unsignalled.
        /// </summary>
        static AutoResetEvent connectWaitEvent = new AutoResetEvent(false);
        /// <summary>
        /// Cached path to openvpn.exe, filled on first use by getOpenVPNexec and kept for the life
        /// of the process.
        /// </summary>
        private static string openVPNExec = string.Empty;


        /// <summary>
        /// Only ever incremented, so each connect attempt gets a new exit event name.
        /// </summary>
        private static int instanceCount = 0;
        const string DRAVANIX_WIN32_OPENVPN_EXIT_EVENT_NAME = "DravaNix_Exit_Event_{0}";
        const string OPENVPN_OUTPUT_REQUIRE_USER = "Enter Auth Username:";
        const string OPENVPN_OUTPUT_REQUIRE_PASSWORD = "Enter Auth Password:";
        const string OPENVPN_OUTPUT_CONNECTED = "Initialization Sequence Completed";
        const string OPENVPN_MSG_SUCCESSFUL_ARP_FLUSH = "Successful ARP Flush";
        const string OPENVPN_MSG_PROJECTION_INFORMATION = "Notified TAP-Windows driver to set a DHCP IP";
        const string OPENVPN_MSG_PROJECTION_INFORMATION_WIN32 = "Notified TAP-Win32 driver to set a DHCP IP";
        const string OPENVPN_MSG_PROJECTION_INFORMATION_FLAG = "netmask of";
        const string OPENVPN_MSG_EXITING = "Exiting";
        const string OPENVPN_MSG_PROCESS_EXITING = "process exiting";
        const string OPENVPN_MSG_ERROR_CERTIFICATE_EXPIRED = "error=certificate has expired";
        const string OPENVPN_MSG_ERROR_CERTIFICATE_NOT_YET_VALID = "error=certificate is not yet valid";
        const string OPENVPN_MSG_ERROR_AUTH_FAILED_CONTROL_MESSAGE = "Received control message: AUTH_FAILED";
        const string OPENVPN_MSG_ERROR_CERTIFICATE_FILE_ERROR = "--ca fails with";
        const string OPENVPN_MSG_ERROR_CANNOT_RESOLVE_HOST = "Cannot resolve host address";
        const string OPENVPN_MSG_ERROR_CONNECTION_RESET_BY_PEER = "Connection reset by peer";
        const string OPENVPN_MSG_ERROR_CONNECTION_REFUSED = "Connection refused";
        const string OPENVPN_MSG_ERROR_CERTIFICATE_VERIFY_FAILED = "certificate verify failed";
        const string OPENVPN_MSG_ERROR_CIPHER_WARNING = "'cipher' is used inconsistently";
        const string OPENVPN_MSG_ERROR_CONNECTIVITY = "check your network connectivity";
        const string OPENVPN_MSG_ERROR_CONNECTION_TIMEOUT= "WSAETIMEDOUT";
        const string OPENVPN_MSG_ERROR_TIMEOUT_RESTART = "Inactivity timeout (--ping-restart), restarting";
        const string OPENVPN_MSG_ERROR_DECRYPT_PACKET_ERROR = "Decrypt packet error";

        /// <summary>
        /// Must be assigned before connecting, because FailureAfterConnected and the watchdog
        /// publish through it with no null check.
        /// </summary>
        public static IEventAggregator EventAggregator;

        /// <summary>
        /// Derives openvpn.exe from the configured config folder. For a setting "C:\X\config\", the
        /// last 7 characters ("config\") are cut, giving "C:\X\bin\openvpn.exe". Any other setting
        /// gets "..\bin\openvpn.exe" appended with no separator added, so "C:\X\cfg\" gives
        /// "C:\X\cfg\..\bin\openvpn.exe". The method returns false only when the setting is empty;
        /// it does not check that the file exists.
        /// </summary>
        private static bool getOpenVPNexec()
        {
            if (string.IsNullOrEmpty(openVPNExec))
            {
                if (!string.IsNullOrEmpty(DRAVANIXUserSettings.Default.OpenVPNConfigPath))
                {
                    if (DRAVANIXUserSettings.Default.OpenVPNConfigPath.EndsWith(@"config\"))
                    {
                        openVPNExec = DRAVANIXUserSettings.Default.OpenVPNConfigPath.Substring(0,
                            DRAVANIXUserSettings.Default.OpenVPNConfigPath.Length - 7) + @"bin\openvpn.exe";
                    }
                    else
                    {
                        openVPNExec = DRAVANIXUserSettings.Default.OpenVPNConfigPath + @"..\bin\openvpn.exe";
                    }
                }

            }
            return !string.IsNullOrEmpty(openVPNExec);
        }

        static string workingDir = string.Empty;
        static Thread watchingThread = null;
        static ManualResetEvent exitWatchEvent = new ManualResetEvent(false);
        /// <summary>
        /// Read by Console_CancelKeyPress to decide whether a Ctrl-C reaching this process is
        /// cancelled.
        /// </summary>
        public static volatile bool SENDING_CTRL_C_TO_CHILD = false;
        #endregion
        /// <summary>
        /// Built lazily under the user's temp path. Path.GetTempPath ends with a backslash, so the
        /// result is for example "...\Temp\DRAVANIX_OpenVPN".
        /// </summary>
        private static string WorkingDir
        {
            get
            { 
                if (string.IsNullOrEmpty(workingDir))
                {
                    workingDir = string.Format(@"{0}DRAVANIX_OpenVPN", Path.GetTempPath());
                }
                return workingDir;
            }
        }

        /// <summary>
        /// Builds the working copy that openvpn.exe is started on. It contains no await, so it
        /// finishes before returning, and it returns null when the source config is missing or any
        /// step throws. The returned config is the temp copy, with its auth file setting pointing
        /// at the credentials file beside it.
        /// </summary>
        public static async Task<OpenVPNConfig> prepareWorkEnvironment(string configPath, System.Net.NetworkCredential credential)
        {
            try
            {

                if (!File.Exists(configPath))
                {
                    Logger.LogError("OpenVPN, Cannot find config file:{0}", configPath);
                    return null;
                }
                if (!Directory.Exists(WorkingDir))
                {
                    Directory.CreateDirectory(WorkingDir);
                }
                OpenVPNConfig config = new OpenVPNConfig(configPath);//load the config

                //1. copy to temp folder
                string workConfigName = string.Format(@"{0}\{1}.ovpn", WorkingDir, config.EntryName);
                File.Copy(configPath, workConfigName, true);

                // A CA file named by a relative path is copied next to the temp config so that the
                // same relative name still resolves from the working folder.
                if (!config.IsIntegratedCA)
                {
                    string CASource = string.Format(@"{0}\{1}", Path.GetDirectoryName(config.ConfigFilePath), config.CAPath);
                    string CADest = string.Format(@"{0}\{1}", WorkingDir, config.CAPath);
                    File.Copy(CASource, CADest, true);
                }

                //2. create username/password file if required
                OpenVPNConfig workingConfig = new OpenVPNConfig(workConfigName);
                string passFileName = string.Format(@"{0}\{1}", WorkingDir, "ovpnpass.txt");
                // Any credentials file left from an earlier run is removed first, because the
                // stream below uses CreateNew, which fails if the file exists.
                if (File.Exists(passFileName))
                {
                    File.Delete(passFileName);
                }
                // Inheritance is turned off and only the current Windows user gets access, so the
                // new file does not take the temp folder's permissions.
                FileSecurity passFileSecurity = new FileSecurity();
                passFileSecurity.SetAccessRuleProtection(true, false);
                passFileSecurity.AddAccessRule(new FileSystemAccessRule(WindowsIdentity.GetCurrent().User,
                    FileSystemRights.FullControl, AccessControlType.Allow));
                using (FileStream passStream = new FileStream(passFileName, FileMode.CreateNew, FileSystemRights.Write,
                    FileShare.None, 4096, FileOptions.None, passFileSecurity))
                using (StreamWriter passWriter = new StreamWriter(passStream))
                {
                    // Username on the first line and password on the second.
                    passWriter.WriteLine(credential.UserName);
                    passWriter.WriteLine(credential.Password);
                }
                // The name is relative; it resolves because the process is started with the
                // working folder as its current directory.
                workingConfig.AuthFile = "ovpnpass.txt";
                workingConfig.SaveConfig();

                return workingConfig;
            }
            catch (Exception e)
            {
                Logger.LogError("OpenVPN - prepareWorkEnvironment, exception:{0}\n{1}", e.Message, e.StackTrace);
                return null;
            }
       }

        private event EventHandler<VPNConnectionStateChangedEventArgs> DRAVANIXConnectionStateChanged;
        /// <summary>
        /// Used without null checks throughout, so it must be set before any connect or disconnect.
        /// </summary>
        public static ILogger Logger
        {
            get; set;
        }


        /// <summary>
        /// Maps the internal status to the dashboard state. Reconnecting has no case, so it reports
        /// DISCONNECTED.
        /// </summary>
        public static DashboardState CurrentConnectionState
        {
            get
            {
                var connectionState = DashboardState.DISCONNECTED;
                switch (currentStatus)
                {
                    case OpenVPNStatus.OpenVPN_Status_Connecting:
                        connectionState = DashboardState.CONNECTING;
                        break;
                    case OpenVPNStatus.OpenVPN_Status_Connected:
                        connectionState = DashboardState.CONNECTED;
                        break;
                    case OpenVPNStatus.OpenVPN_Status_Disconnect:
                        connectionState = DashboardState.DISCONNECTED;
                        break;
                    case OpenVPNStatus.OpenVPN_Status_Disconnecting:
                        connectionState = DashboardState.DISCONNECTING;
                        break;
                }

                return connectionState;
            }

        }

        public static string ProjectedServerIPAddress { get; set; }

        private const string OpenVPNPID = "OpenVPNPID";
        static Process connectionProcess;
        static System.Threading.CancellationTokenSource cancellationTokenVPN = null;

        /// <summary>
        /// Returns 0 when the key or value is absent or reading throws. The cast to int works
        /// because SaveConnectedProcessId stores the value as a DWord.
        /// </summary>
        public static int GetLastConnectedPid()
        {
            int pId = 0;

            try
            {
                Microsoft.Win32.RegistryKey windowsRegKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\ZENRATEC\DRAVANIX");
                if (windowsRegKey != null)
                {
                    var lastPid = windowsRegKey.GetValue(OpenVPNPID, null);
                    if (lastPid != null)
                    {
                        pId = (int)lastPid;
                    }
                }
            }
            catch (Exception)
            {
            }

            return pId;
        }
        /// <summary>
        /// A processId of 0 removes the stored value instead of writing 0. Any registry error,
        /// including removing a value that is not there, is logged and swallowed.
        /// </summary>
        public static void SaveConnectedProcessId(int processId)
        {
            try
            {
                Microsoft.Win32.RegistryKey windowsRegKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\ZENRATEC\DRAVANIX", true);
                if (windowsRegKey == null)
                {
                    windowsRegKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\ZENRATEC\DRAVANIX");
                }

                if (windowsRegKey != null)
                {
                    if (processId == 0)
                    {
                        windowsRegKey.DeleteValue(OpenVPNPID);
                    }
                    else
                    {
                        windowsRegKey.SetValue(OpenVPNPID, processId, Microsoft.Win32.RegistryValueKind.DWord);
                    }
                }
            }
            catch (Exception)
            {
                Logger.LogError("Save OpenVPN Process Id Fail");
            }
        }

        /// <summary>
        /// Returns null if the working copy cannot be prepared or openvpn.exe cannot be found.
        /// Otherwise it blocks until the output parser or a cancel signals connectWaitEvent, and
        /// then reports success only when currentStatus is Connected. Any non-success result tears
        /// the process down through DisconnectVPN.
        /// </summary>
        public static async Task<QTHConnectionReturnType> ConnectDRAVANIXProtocol(string configPath, System.Net.NetworkCredential credential, bool isRetryAttempt = false)
        {
            QTHConnectionReturnType returnValue = new QTHConnectionReturnType();

            OpenVPNConfig Entry = await prepareWorkEnvironment(configPath, credential);
            if (Entry == null)
                return null;

            if (string.IsNullOrEmpty(openVPNExec))
            {
                if (!getOpenVPNexec())
                    return null;

            }
            if (!File.Exists(openVPNExec))
            {
                return null;
            }

            // Each attempt gets a new exit event name, for example "DravaNix_Exit_Event_0" then
            // "DravaNix_Exit_Event_1", so a later process never shares the previous one's name.
            string exitEventName = String.Format(DRAVANIX_WIN32_OPENVPN_EXIT_EVENT_NAME, instanceCount++);
            // The temp config's name is passed relative to the working directory set below, and
            // --keepalive is fixed at 10 and 60 seconds for every attempt.
            string arguments = String.Format(" --keepalive 10 60 --service {0} 0 --config \"{1}\".ovpn", exitEventName, Entry.EntryName);

            connectionProcess = new Process();
            connectionProcess.StartInfo.UseShellExecute = false;
            connectionProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(Entry.ConfigFilePath);
            connectionProcess.StartInfo.FileName = openVPNExec;
            connectionProcess.StartInfo.Arguments = arguments;
            connectionProcess.StartInfo.RedirectStandardInput = true;
            connectionProcess.StartInfo.RedirectStandardOutput = true;
            connectionProcess.StartInfo.RedirectStandardError = true;
            connectionProcess.StartInfo.CreateNoWindow = true;
            connectionProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            connectionProcess.OutputDataReceived += OpenVPNProcess_DataReceived;
            connectionProcess.ErrorDataReceived += OpenVPNProcess_DataReceived;
            bool started = connectionProcess.Start();
            // The status is set before output reading begins, so the very first lines are routed
            // to the connecting parser.
            currentStatus = OpenVPNStatus.OpenVPN_Status_Connecting;
            connectionProcess.BeginOutputReadLine();
            connectionProcess.BeginErrorReadLine();
            cancellationTokenVPN = new System.Threading.CancellationTokenSource();
            var token = cancellationTokenVPN.Token;
            // The output parser sets this event, on success or on a recognised failure, and
            // CancelCurentOperation sets it on a cancel; it has no timeout of its own.
            connectWaitEvent.Reset();  // wait for the dial callback to be triggered to prove that the connection is timeout.
            // Cancelling the token stops this await only if the task has not begun running; once
            // WaitOne is running, only the event set by CancelCurentOperation ends it.
            await Task.Run(() => { connectWaitEvent.WaitOne(); }, token);

            //clean working dir after connection established
            //remove username/password file
            string authFile = Path.GetDirectoryName(Entry.ConfigFilePath) + @"\" + Entry.AuthFile;
            // The credentials file is removed once the wait ends, whether the connect succeeded,
            // failed or was cancelled.
            if(File.Exists(authFile))
            {
                File.Delete(authFile);
            }
            if (token.IsCancellationRequested)
            {
                await DisconnectVPN(true);
                returnValue.IsCancelInitiated = true;
            }

            // On a cancel, currentStatus has already been set to Disconnect by DisconnectVPN, so
            // the cancelled path also falls into the failure branch.
            if (currentStatus == OpenVPNStatus.OpenVPN_Status_Connected)
            {
                returnValue.IsOperationSuccessful = true;
                StartWatchdog();

                // The id is saved only after a confirmed connect, so that GetLastConnectedPid can
                // find the process later.
                SaveConnectedProcessId(connectionProcess.Id);
            }
            else
            {
                returnValue.Arg = 0;
                returnValue.IsOperationSuccessful = false;
                var disconnectResult=await DisconnectVPN(true);
            }
            return returnValue;
        }

        /// <summary>
        /// Hooked in by StopProgram. When the flag is true, the Ctrl-C that StopProgram broadcasts
        /// on the shared console does not end this process.
        /// </summary>
        private static void Console_CancelKeyPress(object sender, ConsoleCancelEventArgs e)
        {
            e.Cancel= SENDING_CTRL_C_TO_CHILD;
        }
        /// <summary>
        /// Stops the child the way a console user would. The process detaches from its own console,
        /// attaches to the child's console, ignores Ctrl-C for itself, and sends CTRL_C to process
        /// group 0, which reaches every process on that console. If the attach fails, no signal is
        /// sent, and WaitForExit still blocks until the child exits by some other route.
        /// </summary>
        public static void StopProgram(Process proc)
        {
            Console.CancelKeyPress += Console_CancelKeyPress;
            int targetPID = proc.Id;
            FreeConsole();
            if (AttachConsole((uint)targetPID))
            {
                // Disable Ctrl-C handling for our program
                SetConsoleCtrlHandler(null, true);

                try
                {
                    GenerateConsoleCtrlEvent(ConsoleCtrlEvent.CTRL_C, 0);
                }
                catch (Exception e)
                {
                    Logger.LogInfo("Exception as sending Ctrl-C:{0}", e.Message);  
                }

                // Must wait here. If we don't and re-enable Ctrl-C
                // handling below too fast, we might terminate ourselves.
                Thread.Sleep(2000);

                FreeConsole();

                // Re-enable Ctrl-C handling or any subsequently started
                // programs will inherit the disabled state.
                SetConsoleCtrlHandler(null, false);
            }

            // Blocks with no timeout, so callers hold their thread until openvpn.exe has exited.
            proc.WaitForExit();
            proc.Close();
            proc = null;
        }


        /// <summary>
        /// Always returns null. The status changes to Disconnecting first so that output lines
        /// arriving during shutdown are dropped by OpenVPNProcess_DataReceived. The watchdog is
        /// stopped before the process so that this exit is not published as an interruption. The
        /// stored pid is cleared at the end.
        /// </summary>
        public static async Task<QTHConnectionReturnType> DisconnectVPN(bool isForceDisconnect = false)
        {
            currentStatus = OpenVPNStatus.OpenVPN_Status_Disconnecting;
            StopWatchdog();
            if (connectionProcess != null && !connectionProcess.HasExited)
            {
                IntPtr handle = connectionProcess.MainWindowHandle;
                int processId;
                var PID=GetWindowThreadProcessId(connectionProcess.Handle, out processId);
                StopProgram(connectionProcess);
                connectionProcess = null;
            }
            currentStatus = OpenVPNStatus.OpenVPN_Status_Disconnect;
            SaveConnectedProcessId(0);
            return null;
        }

        /// <summary>
        /// Acts only while Connecting or Reconnecting and returns true when it did. The token is
        /// cancelled before the event is set, so the resumed connect sees IsCancellationRequested
        /// and marks the result as cancelled.
        /// </summary>
        public static async Task<bool> CancelCurentOperation()
        {
            if (currentStatus == OpenVPNStatus.OpenVPN_Status_Connecting || currentStatus == OpenVPNStatus.OpenVPN_Status_Reconnecting)
            {
                cancellationTokenVPN.Cancel();
                StopWatchdog();
                // The process is handed off first: StopProgram closes it, and the connect that
                // resumes must find no process rather than a closed one.
                Process process = connectionProcess;
                connectionProcess = null;
                StopProgram(process);
                // Set last, after StopProgram has waited for the exit, so the connect only resumes
                // once the process is gone.
                connectWaitEvent.Set();
                return true;
            }

            return false;
        }
        private static void DisposeVPNHandle()
        {

        }
        /// <summary>
        /// The status is set to Disconnect before the event is set, so the woken connect sees
        /// failure, and any further output is ignored.
        /// </summary>
        private static void FailureInConnecting(string errOutput)
        {
            Logger.LogInfo("VPN connection Error:{0}", errOutput);
            currentStatus = OpenVPNStatus.OpenVPN_Status_Disconnect;
            connectWaitEvent.Set();
        }
        private static void MonitorOpenVPNWhileConnecting(string opvpnOutput)
        {
            if(opvpnOutput.IndexOf(OPENVPN_OUTPUT_CONNECTED)>0)
            {
                currentStatus = OpenVPNStatus.OpenVPN_Status_Connected;
                connectWaitEvent.Set();
            }
            else if(opvpnOutput.IndexOf(OPENVPN_MSG_PROJECTION_INFORMATION)>0 || opvpnOutput.IndexOf(OPENVPN_MSG_PROJECTION_INFORMATION_WIN32) > 0)
            {
                int proj=opvpnOutput.IndexOf(OPENVPN_MSG_PROJECTION_INFORMATION_FLAG);
                if (proj > 0)
                {
                    proj+= OPENVPN_MSG_PROJECTION_INFORMATION_FLAG.Length;
                    string projectionInfo = opvpnOutput.Substring(proj, 16);
                    proj = projectionInfo.LastIndexOf('/');
                    string serverIP = projectionInfo;
                    if (proj > 0)
                        serverIP = projectionInfo.Substring(0, proj);
                    proj =serverIP.LastIndexOf('.');
                    if(proj>0)
                        ProjectedServerIPAddress = string.Format("{0}.1", serverIP.Substring(0, proj)).Trim();
                    else
                        ProjectedServerIPAddress = serverIP.Trim();
                }
            }
            else if(opvpnOutput.IndexOf(OPENVPN_MSG_EXITING)>0 || opvpnOutput.IndexOf(OPENVPN_MSG_PROCESS_EXITING)>0)
            {
                FailureInConnecting(opvpnOutput);
            }
            else if (opvpnOutput.IndexOf(OPENVPN_MSG_ERROR_TIMEOUT_RESTART) > 0)
            {
                FailureInConnecting(opvpnOutput);
            }
            else if (opvpnOutput.IndexOf(OPENVPN_MSG_ERROR_CERTIFICATE_NOT_YET_VALID) > 0 || opvpnOutput.IndexOf(OPENVPN_MSG_ERROR_CERTIFICATE_EXPIRED) > 0)
            {
                FailureInConnecting(opvpnOutput);
            }
            else if (opvpnOutput.IndexOf(OPENVPN_MSG_ERROR_AUTH_FAILED_CONTROL_MESSAGE) > 0 )
            {
                FailureInConnecting(opvpnOutput);
            }
            else if (opvpnOutput.IndexOf(OPENVPN_MSG_ERROR_CANNOT_RESOLVE_HOST) > 0)
            {
                FailureInConnecting(opvpnOutput);
            }
            else if (opvpnOutput.IndexOf(OPENVPN_MSG_ERROR_CONNECTION_RESET_BY_PEER) > 0)
            {
                FailureInConnecting(opvpnOutput);
            }
            else if (opvpnOutput.IndexOf(OPENVPN_MSG_ERROR_CONNECTION_REFUSED) > 0)
            {
                FailureInConnecting(opvpnOutput);
            }
            else if (opvpnOutput.IndexOf(OPENVPN_MSG_ERROR_CIPHER_WARNING) > 0)
            {
                FailureInConnecting(opvpnOutput);
            }
            else if (opvpnOutput.IndexOf(OPENVPN_MSG_ERROR_CONNECTIVITY) > 0)
            {
                FailureInConnecting(opvpnOutput);
            }
            else if (opvpnOutput.IndexOf(OPENVPN_MSG_ERROR_CONNECTION_TIMEOUT) > 0)
            {
                FailureInConnecting(opvpnOutput);
            }
            else
            {

            }

        }

        /// <summary>
        /// Sets the status first so that further lines from the dying process are dropped, and then
        /// publishes E_DISCONNECT to subscribers.
        /// </summary>
        private static void FailureAfterConnected(string opvpnOutput)
        {
            currentStatus = OpenVPNStatus.OpenVPN_Status_Disconnect;
            // Off the output reader thread: StopProgram's WaitForExit waits for this reader.
            Task.Run(() => DisconnectVPN(false));
            Logger.LogInfo("VPN Disconnected by:{0}", opvpnOutput);
            EventAggregator.GetEvent<OpenVPNConnectionInterruptedEvent>().Publish(new QTHConnectionReturnType()
            {
                Arg = (int)QTH_ERRORCODE.E_DISCONNECT,
                IsOperationSuccessful = false
            });
        }
        /// <summary>
        /// Only these four phrases end a live connection; every other line is just logged.
        /// </summary>
        private static void MonitorOpenVPNWhileConnected(string opvpnOutput)
        {
            if (opvpnOutput.IndexOf(OPENVPN_MSG_ERROR_DECRYPT_PACKET_ERROR) > 0)
            {
                FailureAfterConnected(opvpnOutput);
            }
            else if (opvpnOutput.IndexOf(OPENVPN_MSG_ERROR_CONNECTION_RESET_BY_PEER) > 0)
            {
                FailureAfterConnected(opvpnOutput);
            }
            else if (opvpnOutput.IndexOf(OPENVPN_MSG_ERROR_TIMEOUT_RESTART) > 0)
            {
                FailureAfterConnected(opvpnOutput);
            }
            else if(opvpnOutput.IndexOf(OPENVPN_MSG_PROCESS_EXITING) > 0)
            {
                FailureAfterConnected(opvpnOutput);
            }else
                Logger.LogInfo("VPN unhandled output:{0}", opvpnOutput);
        }

        [SuppressMessage("Microsoft.Usage", "CA2202")]
        static void OpenVPNProcess_DataReceived(object sendingProcess, DataReceivedEventArgs outLine)
        {
            if (outLine.Data == null)
                return;
            switch(currentStatus)
            {
                case OpenVPNStatus.OpenVPN_Status_Connecting:
                    MonitorOpenVPNWhileConnecting(outLine.Data);
                    break;
                case OpenVPNStatus.OpenVPN_Status_Connected:
                    MonitorOpenVPNWhileConnected(outLine.Data);
                    break;
                case OpenVPNStatus.OpenVPN_Status_Disconnect:
                    break;
            }
        }

        /// <summary>
        /// Reset before starting, so a Set left over from the last StopWatchdog does not end the
        /// new thread at once.
        /// </summary>
        static void StartWatchdog()
        {
            exitWatchEvent.Reset();
            watchingThread = new Thread(new ThreadStart(VPNStatusWatcher));
            watchingThread.Start();
        }

        static void StopWatchdog()
        {
            if (watchingThread != null)
            {
                // Let our thread exit.
                exitWatchEvent.Set();
                // Waits at most one second. The reference is cleared either way, so a slow thread
                // is not joined again.
                watchingThread.Join(1000);
                watchingThread = null;
            }
        }

        /// <summary>
        /// Wakes every 5 seconds and checks connectionProcess. On the first exit it sees, it
        /// publishes one E_DISCONNECT event and ends. A Set on exitWatchEvent ends it without
        /// publishing.
        /// </summary>
        static void VPNStatusWatcher()
        {
            while (true)
            {
                // See if it's exitWatchEvent to be set every 5sec
                if (exitWatchEvent.WaitOne(5000))
                    return;


                if(connectionProcess.HasExited)
                {
                    Logger.LogInfo("OpenVPN Watchdog: Disconnect Detected\n");
                    EventAggregator.GetEvent<OpenVPNConnectionInterruptedEvent>().Publish(new QTHConnectionReturnType()
                    {
                        Arg = (int)QTH_ERRORCODE.E_DISCONNECT,
                        IsOperationSuccessful = false
                    });
                    return;
                }
            }
        }
    }
}
