// Stand-in for the FileExplorer.Shell wrapper around shell32 (Windows): only the declarations
// NetworkDrive.SetNetworkDriveLabel calls. shell32 is Windows only; nothing here runs under Mono.
using System;
using System.Runtime.InteropServices;

namespace FileExplorer.Shell
{
    public static class ShellAPI
    {
        public static Guid IID_IShellFolder = new Guid("000214E6-0000-0000-C000-000000000046");

        /// <summary>
        /// Windows defines many more CSIDL values; this enum keeps only CSIDL_DRIVES.
        /// </summary>
        public enum CSIDL : int
        {
            CSIDL_DRIVES = 0x0011
        }

        /// <summary>
        /// Windows has further SHGDN flags, such as SHGDN_FORPARSING and SHGDN_FOREDITING; this
        /// enum holds only these two.
        /// </summary>
        public enum SHGNO : uint
        {
            SHGDN_NORMAL = 0x0000,
            SHGDN_INFOLDER = 0x0001
        }

        [DllImport("shell32.dll")]
        public static extern int SHGetDesktopFolder(ref IShellFolder ppshf);

        [DllImport("shell32.dll")]
        public static extern int SHGetSpecialFolderLocation(IntPtr hwndOwner, CSIDL nFolder, ref IntPtr ppidl);

        // The slots keep the native vtable order; only ParseDisplayName, BindToObject and SetNameOf are called.
        [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("000214E6-0000-0000-C000-000000000046")]
        public interface IShellFolder
        {
            [PreserveSig]
            int ParseDisplayName(IntPtr hwnd, IntPtr pbc, [MarshalAs(UnmanagedType.LPWStr)] string pszDisplayName,
                out uint pchEaten, out IntPtr ppidl, ref uint pdwAttributes);
            [PreserveSig]
            int EnumObjects(IntPtr hwnd, int grfFlags, out IntPtr ppenumIDList);
            [PreserveSig]
            int BindToObject(IntPtr pidl, IntPtr pbc, ref Guid riid, out IShellFolder ppv);
            [PreserveSig]
            int BindToStorage(IntPtr pidl, IntPtr pbc, ref Guid riid, out IntPtr ppv);
            [PreserveSig]
            int CompareIDs(IntPtr lParam, IntPtr pidl1, IntPtr pidl2);
            [PreserveSig]
            int CreateViewObject(IntPtr hwndOwner, ref Guid riid, out IntPtr ppv);
            [PreserveSig]
            int GetAttributesOf(uint cidl, IntPtr apidl, ref uint rgfInOut);
            [PreserveSig]
            int GetUIObjectOf(IntPtr hwndOwner, uint cidl, IntPtr apidl, ref Guid riid, IntPtr rgfReserved, out IntPtr ppv);
            [PreserveSig]
            int GetDisplayNameOf(IntPtr pidl, uint uFlags, IntPtr pName);
            [PreserveSig]
            int SetNameOf(IntPtr hwnd, IntPtr pidl, [MarshalAs(UnmanagedType.LPWStr)] string pszName, SHGNO uFlags, out IntPtr ppidlOut);
        }
    }
}
