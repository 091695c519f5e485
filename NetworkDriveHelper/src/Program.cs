/*
 * Runs a background process that hides its console window on Windows NT and then hosts
 * NetworkDriveRemote over a .NET Remoting IPC channel, so local clients can reach it by name. Main
 * registers the channel and the service type, then blocks; the service answers only while that
 * wait lasts. Setup errors are printed and the process ends.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;

namespace NetworkDriveHelper
{
    class Program
    {
        [DllImport("kernel32.dll")]
        static extern IntPtr GetConsoleWindow();
        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        static void Main(string[] args)
        {
            // kernel32/user32 are Windows only: elsewhere (Mono) there is no console window to hide.
            IntPtr consoleWindow = Environment.OSVersion.Platform == PlatformID.Win32NT ? GetConsoleWindow() : IntPtr.Zero;
            if (consoleWindow != IntPtr.Zero)
            {
                ShowWindow(consoleWindow, 0); // Hide console window
            }

            Console.WriteLine("Network Drive Server started...");

            try
            {
                // Create an IPC channel reachable only by the account this helper runs under.
                IDictionary channelProperties = new Hashtable();
                // Clients must connect with this same port name and the object URI registered
                // below.
                channelProperties["portName"] = "DRAVANIXNetworkDriveIPChannel";
                channelProperties["authorizedGroup"] = WindowsIdentity.GetCurrent().Name;
                // Requests exclusive use of the port name for this process.
                channelProperties["exclusiveAddressUse"] = true;

                BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
                // Low limits which types the binary formatter will deserialize from incoming
                // calls.
                serverProvider.TypeFilterLevel = TypeFilterLevel.Low;

                IpcChannel ipcChannel = new IpcChannel(channelProperties, null, serverProvider);

                // Register as an available service with the name NetworkDriveRemoteObj
                ChannelServices.RegisterChannel(ipcChannel, false);
                // SingleCall creates a fresh NetworkDriveRemote for each incoming call, so no
                // instance state survives between calls.
                RemotingConfiguration.RegisterWellKnownServiceType(
                    typeof(NetworkDriveRemote),
                    "NetworkDriveRemoteObj",
                    WellKnownObjectMode.SingleCall);

                Console.WriteLine("Please enter to stop the server");
                // Returns on Enter, or at once with null if standard input is closed, and Main
                // then returns, ending the server.
                Console.ReadLine();

            }catch (Exception e)
            {
                // Main returns after this message, so the process exits without serving.
                Console.WriteLine("Network Drive Server closed... {0}", e.Message);
            }

        }
    }
}
