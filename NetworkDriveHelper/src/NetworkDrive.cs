using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using FileExplorer.Shell;

namespace NetworkDriveHelper
{
    /// <summary>
    /// P/Invoke wrapper class to gain access to network drive API from Unmanaged DLLs (mpr.dll)
    /// </summary>
    class NetworkDrive
    {

        /// <summary>
        /// Field order and types must match the native NETRESOURCE layout (four ints, then four
        /// strings), because WNetAddConnection2 reads this struct by position.
        /// </summary>
        public struct NETRESOURCE
        {
            public int oResourceScope;
            public int oResourceType;
            public int oDisplayType;
            public int oResourceUsage;
            public String sLocalName;
            public String sRemoteName;
            public String sComments;
            public String sProvider;
        }

        public enum ResourceScope : int
        {
            RESOURCE_CONNECTED = 1,
            RESOURCE_GLOBALNET = 2,
            RESOURCE_REMEMBERED = 3,
            RESOURCE_RECENT = 4,
            RESOURCE_CONTEXT = 5
        }
        public enum ResourceType : int
        {
            RESOURCETYPE_ANY = 0,
            RESOURCETYPE_DISK = 1,
            RESOURCETYPE_PRINT = 2,
            RESOURCETYPE_RESERVED = 3
        }

        public enum ResourceUsage : int
        {
            RESOURCEUSAGE_CONNECTABLE = 1,
            RESOURCEUSAGE_CONTAINER = 2,
            RESOURCEUSAGE_NOLOCALDEVICE = 4,
            RESOURCEUSAGE_SIBLING = 8,
            RESOURCEUSAGE_ATTACHED = 16,
            /// <summary>
            /// Combines connectable, container and attached: 1 | 2 | 16 = 19.
            /// </summary>
            RESOURCEUSAGE_ALL = (RESOURCEUSAGE_CONNECTABLE | RESOURCEUSAGE_CONTAINER | RESOURCEUSAGE_ATTACHED)
        }

        public enum ResourceDisplayType : int
        {
            RESOURCEDISPLAYTYPE_GENERIC = 0x0,
            RESOURCEDISPLAYTYPE_DOMAIN = 0x1,
            RESOURCEDISPLAYTYPE_SERVER = 0x2,
            RESOURCEDISPLAYTYPE_SHARE = 0x3,
            RESOURCEDISPLAYTYPE_FILE = 0x4,
            RESOURCEDISPLAYTYPE_GROUP = 0x5,
            RESOURCEDISPLAYTYPE_NETWORK = 0x6,
            RESOURCEDISPLAYTYPE_ROOT = 0x7,
            RESOURCEDISPLAYTYPE_SHAREADMIN = 0x8,
            RESOURCEDISPLAYTYPE_DIRECTORY = 0x9,
            RESOURCEDISPLAYTYPE_TREE = 0xa,
            RESOURCEDISPLAYTYPE_NDSCONTAINER = 0xb
        }
        List<String> serverNames = new List<String>();

        private enum ErrorCodes : int
        {
            NO_ERROR = 0,
            /// <summary>
            /// 259 is the normal end of an enumeration, not a failure, so the loop stops on it
            /// without treating it as an error.
            /// </summary>
            ERROR_NO_MORE_ITEMS = 259
        }

        // obtains user-context information for calling an enumeration function
        [DllImport("mpr.dll")]
        private static extern int WNetOpenEnum(int dwScope, int dwType, int dwUsage, IntPtr p, out IntPtr lphEnum);

        // ends network resource enumeration and frees the handle
        [DllImport("mpr.dll")]
        private static extern int WNetCloseEnum(IntPtr hEnum);
        /// <summary>
        /// Sets display name(label) for the given network path.
        /// </summary>
        /// <param name="rootPath"> network path in \\server.somedomain.com\share\ format.</param>
        /// <param name="newLabel">Display name</param>
        public static void SetNetworkDriveLabel(string rootPath, string newLabel)
        {
            // The path is parsed and renamed relative to the Computer folder (CSIDL_DRIVES), so
            // rootPath must be a name that folder can resolve.
            ShellAPI.IShellFolder ShellFolder = null;
            ShellAPI.SHGetDesktopFolder(ref ShellFolder);

            ShellAPI.IShellFolder ipsfRoot = null;
            IntPtr pIdlDrives = IntPtr.Zero;
            ShellAPI.SHGetSpecialFolderLocation(IntPtr.Zero, ShellAPI.CSIDL.CSIDL_DRIVES, ref pIdlDrives);
            ShellFolder.BindToObject(pIdlDrives, IntPtr.Zero, ref ShellAPI.IID_IShellFolder, out ipsfRoot);

            uint pchEaten = 0;
            uint pdwAttributes = 0;
            IntPtr relativePIDL = IntPtr.Zero;
            ipsfRoot.ParseDisplayName(IntPtr.Zero, IntPtr.Zero, rootPath, out pchEaten, out relativePIDL, ref pdwAttributes);

            IntPtr rNewPIDL = IntPtr.Zero;
            // SHGDN_INFOLDER sets only the name shown inside that folder. The share path itself is
            // unchanged.
            ipsfRoot.SetNameOf(IntPtr.Zero, relativePIDL, newLabel, ShellAPI.SHGNO.SHGDN_INFOLDER, out rNewPIDL);
        }

        public void EnumerateServers(NETRESOURCE pRsrc, ResourceScope scope, ResourceType type, ResourceUsage usage, ResourceDisplayType displayType)
        {
            // cbBuffer and cEntries are passed by ref, so each call can overwrite them. The same
            // buffer is reused for every call and is freed once at the end.
            uint cbBuffer = 16384;      // 16K is a good size
            IntPtr buffer = Marshal.AllocHGlobal((int)cbBuffer);

            IntPtr enumHandle = IntPtr.Zero;

            int iRet;

            uint cEntries = 1;

            // A resource with a remote name is enumerated as a container; otherwise the network root is used.
            IntPtr pRsrcPtr = IntPtr.Zero;
            if (pRsrc.sRemoteName != null)
            {
                pRsrcPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NETRESOURCE)));
                Marshal.StructureToPtr(pRsrc, pRsrcPtr, false);
            }

            // The enumeration always covers global-network disk resources with usage 0, whatever
            // scope and type are passed in.
            iRet = WNetOpenEnum((int)ResourceScope.RESOURCE_GLOBALNET, (int)ResourceType.RESOURCETYPE_DISK, 0, pRsrcPtr, out enumHandle);
            if (iRet == (int)ErrorCodes.NO_ERROR)
            {
                // We could enumerate all at onetime by passing in a large
                // buffer and a count of -1 but that could fail through lack
                // of memory so we'll play it safe instead.
                do
                {
                    iRet = WNetEnumResource(enumHandle, ref cEntries, buffer, ref cbBuffer);
                    if (iRet == (int)ErrorCodes.NO_ERROR)
                    {
                        for (int i = 0; i < cEntries; i++)
                        {
                            IntPtr structPtr = IntPtr.Add(buffer, i * Marshal.SizeOf(typeof(NETRESOURCE)));

                            NETRESOURCE pressource = Marshal.PtrToStructure<NETRESOURCE>(structPtr);

                            if (pressource.oDisplayType == (int)displayType)
                            {
                                serverNames.Add(pressource.sRemoteName);
                            }

                            if ((pressource.oResourceUsage & (int)ResourceUsage.RESOURCEUSAGE_CONTAINER) == (int)ResourceUsage.RESOURCEUSAGE_CONTAINER)
                            {
                                EnumerateServers(pressource, scope, type, usage, displayType);
                            }
                        }
                    }
                    else if (iRet != (int)ErrorCodes.ERROR_NO_MORE_ITEMS)
                    {
                        // Any error other than end-of-items stops the walk. The handle is still
                        // closed below.
                        break;
                    }
                } while (iRet != (int)ErrorCodes.ERROR_NO_MORE_ITEMS);

                // if you forget to do this, you'll most likely get
                // an out of memory error after 32504 iterations
                WNetCloseEnum(enumHandle);
            }

            // Runs whether or not WNetOpenEnum succeeded, so the buffer is never leaked.
            Marshal.FreeHGlobal(buffer);
            if (pRsrcPtr != IntPtr.Zero)
            {
                Marshal.DestroyStructure<NETRESOURCE>(pRsrcPtr);
                Marshal.FreeHGlobal(pRsrcPtr);
            }
        }

        // enumerates network resources
        [DllImport("mpr.dll")]
        private static extern int WNetEnumResource(IntPtr hEnum, ref uint lpcCount, IntPtr buffer, ref uint lpBufferSize);

        // The WNetEnumResource function continues a network-resource enumeration
        // started by the WNetOpenEnum function and returns an array of structures
        // containing the results.

        // Declarations

        // DLL Libraries used

        [DllImport("mpr.dll")]
        private static extern int WNetAddConnection2(ref NETRESOURCE oNetworkResource, string sPassword, string sUserName, int iFlags);


        [DllImport("mpr.dll")]
        static extern int WNetCancelConnection2(string sLocalName, uint iFlags, int iForce);

        [DllImport("mpr.dll")]
        static extern int WNetCancelConnection(string sLocalName, int iForce);

        /// <summary>
        /// Returns 0 on success, otherwise the Win32 error from the last WNetAddConnection2
        /// attempt. An empty sNetworkPath throws, because Substring gets a start of -1.
        /// </summary>
        public static int MapNetworkDrive(string sDriveLetter, string sNetworkPath, string username, string password)
        {
            // A trailing backslash is stripped, so "\\srv\share\" becomes "\\srv\share".
            if (sNetworkPath.Substring(sNetworkPath.Length - 1, 1) == "\\")
            {
                sNetworkPath = sNetworkPath.Substring(0, sNetworkPath.Length - 1);
            }

            NETRESOURCE oNetworkResource;
            oNetworkResource = new NETRESOURCE();
            oNetworkResource.oResourceType = (int)ResourceType.RESOURCETYPE_DISK;	// connect to a drive.
            // The letter is expected without a colon, e.g. "Z" becomes "Z:".
            oNetworkResource.sLocalName = sDriveLetter + ":";
            oNetworkResource.sRemoteName = sNetworkPath;
            // A letter that is already in use is force-disconnected first. The result of that
            // disconnect is not checked.
            if (IsDriveMapped(sDriveLetter))
            {
                NetworkDrive.DisconnectNetworkDrive(sDriveLetter, true);   ////Unmap network drive if it already mapped to clean session.
            }

            ErrorCode lastError = ErrorCode.ERROR_SUCCESS;
            bool keepTrying = false;
            // At most 3 attempts in total for errors that are retried.
            int iRetries = 3;
            do
            {
                // Flags 0 leaves the mapping out of the user profile, so it is not restored at the
                // next logon.
                int ret = WNetAddConnection2(ref oNetworkResource, password, username, 0);
                if (ret != (int)ErrorCode.ERROR_SUCCESS)
                {
                    // Some non transient nerwork error that User needs to know
                    // so don't bother retrying
                    bool bRetry = true;
                    // Credential errors end the loop on the first attempt, because keepTrying stays
                    // false.
                    if (ret == (int)ErrorCode.ERROR_LOGON_FAILURE || ret == (int)ErrorCode.ERROR_INVALID_PASSWORD)
                    {
                        // Don't re-try - user needs to be told
                        lastError = (ErrorCode)ret;
                        bRetry = false;
                        keepTrying = false;

                    }
                    else if (ret == (int)ErrorCode.ERROR_BAD_NETPATH || ret == (int)ErrorCode.ERROR_NETWORK_BUSY)
                    {
                        bRetry = true;  // keep trying for these two

                    }
                    else if (ret == (int)ErrorCode.ERROR_SESSION_CREDENTIAL_CONFLICT)
                    {
                        // Don't re-try - user needs to be told - except in the case
                        // where we are trying to connect to a server using an IP Address
                        // and IPC$ used Thus we need to recover from a bit of self
                        // inflicted damage.

                        int iRC = WNetCancelConnection(sNetworkPath, 0);
                        // Not-connected here means there is no session on the full share path, so
                        // the session on the server name alone is cancelled instead.
                        if (iRC == (int)ErrorCode.ERROR_NOT_CONNECTED)
                        {
                            // Just kill of the \\ServerName the bit before the first \
                            // after the \\ prefix string and try again.

                            // Take the string (Net path) from position 2, skipping
                            // the \\ prefix in \\Server\Resource
                            String serverAndShare = sNetworkPath.Substring(2);
                            String[] pathParts;

                            // pathParts[0] is the server part: "\\srv\share" gives "srv".
                            pathParts = serverAndShare.Split(new[] { '\\' });

                            // Now cancel the connection to a share (i.e. \\server)
                            // rather then a resource like \\server\share
                            iRC = WNetCancelConnection(pathParts[0], 0);
                        }
                        // if error we should still have one more retry left in this
                        // loop before the loop gives up!
                        bRetry = true;

                    }
                    // Attempts run with iRetries at 3, 2 and 1; after the third failure it drops to 0 and
                    // the loop ends with that error.
                    if (bRetry == true)
                    {
                        // decrement retry counter and verify that
                        // we haven't run out of attempts.
                        if (--iRetries > 0)
                        {
                            lastError = (ErrorCode)ret;
                            keepTrying = true; // don't exit out of loop, we still have retries left.
                        }
                        else
                        {
                            lastError = (ErrorCode)ret;
                            keepTrying = false; // exit out of loop, out of retries.
                        }
                    }
                }
                else
                {
                    lastError = ErrorCode.ERROR_SUCCESS;
                }
                //// MapNetworkDrive returns a value other than 0 if there is an error
            } while ((lastError != (int)ErrorCode.ERROR_SUCCESS) & (keepTrying == true));
            return ((int)lastError);

        }

        /// <summary>
        /// Force 1 drops the connection even if files are open on it. Flags 0 leaves the user
        /// profile untouched.
        /// </summary>
        public static int DisconnectNetworkDrive(string sDriveLetter, bool bForceDisconnect)
        {
            // disconnect drive
            if (bForceDisconnect)
                return WNetCancelConnection2(sDriveLetter + ":", 0, 1);
            else
                return WNetCancelConnection2(sDriveLetter + ":", 0, 0);
        }
        /// <summary>
        /// GetLogicalDrives returns entries like "Z:\" and the comparison is case-sensitive, so the
        /// letter must match that casing.
        /// </summary>
        public static bool IsDriveMapped(string sDriveLetter)
        {
            string[] drives = Environment.GetLogicalDrives();
            for (int ln = 0; ln < drives.Length; ln++)
            {
                if (sDriveLetter + ":\\" == drives[ln])
                {
                    return true;
                }
            }
            return false;

        }
    }
}
