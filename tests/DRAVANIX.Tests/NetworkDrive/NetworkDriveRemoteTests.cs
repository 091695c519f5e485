/*
 * Runs the network-drive helper as its own process and queries it through .NET Remoting over an
 * IPC channel. The test reads the process's output until the stop prompt, registers an IPC client
 * channel once per process, and gets a proxy for the remote object. It compares the returned stack
 * of unused drive letters with the letters A to Z that are not logical drives here, in reverse
 * order. Writing a line to the process's input stops it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using NetworkDriveHelper;
using Xunit;

namespace DRAVANIX.Tests.NetworkDrive
{
    public class NetworkDriveRemoteTests
    {
        // Starts NetworkDriveHelper.exe as its own process (under Mono when the tests run there) and asks it over IPC.
        [Fact]
        public void ServerStartsAndServesUnusedDriveLettersOverIpc()
        {
            string exe = typeof(NetworkDriveHelperinterface).Assembly.Location;
            bool mono = Type.GetType("Mono.Runtime") != null;
            // Under Mono the test's own runtime executable launches the helper assembly, which is
            // quoted so a path with spaces stays one argument.
            ProcessStartInfo start = new ProcessStartInfo(mono ? Process.GetCurrentProcess().MainModule.FileName : exe, mono ? "\"" + exe + "\"" : "")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using (Process server = Process.Start(start))
            {
                try
                {
                    string line;
                    // Reads output until the prompt that shows the server is listening; a null
                    // line means the process ended without printing it.
                    while ((line = server.StandardOutput.ReadLine()) != null && line != "Please enter to stop the server") { }
                    Assert.NotNull(line);

                    // Channel registration is process-wide and registering a second channel with
                    // the same name throws, so the default client channel is added only once.
                    if (ChannelServices.GetChannel("ipc client") == null)
                    {
                        ChannelServices.RegisterChannel(new IpcClientChannel(), false);
                    }
                    NetworkDriveHelperinterface remote = (NetworkDriveHelperinterface)Activator.GetObject(
                        typeof(NetworkDriveHelperinterface), "ipc://DRAVANIXNetworkDriveIPChannel/NetworkDriveRemoteObj");
                    Stack<String> drives = remote.GetUnusedDrives();

                    string[] used = Environment.GetLogicalDrives();
                    IEnumerable<string> free = Enumerable.Range('A', 26).Select(c => ((char)c).ToString()).Where(l => !used.Contains(l + ":\\"));
                    // Reverse because the letters come back as a stack with the highest letter on
                    // top: with only C: in use, the expected order runs Z, Y down to D, then B,
                    // then A.
                    Assert.Equal(free.Reverse(), drives);
                }
                finally
                {
                    // An empty line answers the prompt and stops the server; the wait is capped at
                    // 5 seconds.
                    server.StandardInput.WriteLine();
                    server.WaitForExit(5000);
                }
            }
        }
    }
}
