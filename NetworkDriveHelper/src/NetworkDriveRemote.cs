using System;
using System.Collections.Generic;

namespace NetworkDriveHelper
{
    /// <summary>
    /// The object Program publishes as NetworkDriveRemoteObj. SingleCall makes a new instance for
    /// every call, so the letters this helper mapped are kept in a static list for UnmapAllVPNDrives.
    /// </summary>
    public class NetworkDriveRemote : MarshalByRefObject, NetworkDriveHelperinterface
    {
        private static readonly List<String> mappedDrives = new List<String>();

        /// <summary>
        /// Letters A to Z that no drive uses, pushed in order, so the first Pop gives the highest one.
        /// </summary>
        public Stack<String> GetUnusedDrives()
        {
            Stack<String> unusedDrives = new Stack<String>();
            for (char letter = 'A'; letter <= 'Z'; letter++)
            {
                if (!NetworkDrive.IsDriveMapped(letter.ToString()))
                {
                    unusedDrives.Push(letter.ToString());
                }
            }
            return unusedDrives;
        }

        public int MapDrive(String letter, String targetPath, String username, String password)
        {
            int result = NetworkDrive.MapNetworkDrive(letter, targetPath, username, password);
            if (result == (int)ErrorCode.ERROR_SUCCESS)
            {
                lock (mappedDrives)
                {
                    if (!mappedDrives.Contains(letter))
                    {
                        mappedDrives.Add(letter);
                    }
                }
            }
            return result;
        }

        public void UnmapDrive(String letter)
        {
            NetworkDrive.DisconnectNetworkDrive(letter, true);
            lock (mappedDrives)
            {
                mappedDrives.Remove(letter);
            }
        }

        public void UnmapAllVPNDrives()
        {
            lock (mappedDrives)
            {
                foreach (String letter in mappedDrives)
                {
                    NetworkDrive.DisconnectNetworkDrive(letter, true);
                }
                mappedDrives.Clear();
            }
        }
    }
}
