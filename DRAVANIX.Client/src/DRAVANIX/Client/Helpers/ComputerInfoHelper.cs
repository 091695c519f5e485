/*
 * Reads Windows version facts from the local machine's registry key SOFTWARE\Microsoft\Windows
 * NT\CurrentVersion and turns them into a readable OS name. TryGetRegistryKey is the single point
 * of registry access. WinMajorVersion and WinMinorVersion each try a numeric value first and fall
 * back to parsing the dotted CurrentVersion string. IsServer reads InstallationType. GetOSVersion
 * reads all three and hands them to GetWindowsVersion for the name lookup. A failed read yields 0
 * rather than an exception, which ends in "Unknown" or in a client rather than server name.
 */
using System;
using Microsoft.Win32;

namespace DRAVANIX.Client.Helpers
{
    public static class ComputerInfoHelper
    {
        /// <summary>
        /// Returns true only when the subkey opens and the named value exists. On every false
        /// return, value is left null.
        /// </summary>
        private static bool TryGetRegistryKey(string path, string key, out dynamic value)
        {
            value = null;
            // Any exception from opening or reading the key is swallowed and reported as false, so
            // callers only branch on the boolean.
            try
            {
                // The using block disposes the key handle on every return path, including the
                // early return when the subkey is missing.
                using (var rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(path))
                {
                    if (rk == null) return false;
                    value = rk.GetValue(key);
                    return value != null;
                }
            }
            catch
            {
                return false;
            }
        }

        public static uint WinMajorVersion
        {
            get
            {
                dynamic value;
                // The numeric value is preferred. When it is found, the else branch converts it
                // straight to uint without parsing.
                if (!(TryGetRegistryKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "CurrentMajorVersionNumber"
                    , out value)))
                {
                    if (!(TryGetRegistryKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "CurrentVersion"
                    , out value)))
                    {
                        return 0;
                    }
                    else
                    {
                        // For example, a CurrentVersion of "6.3" splits into "6" and "3" and gives
                        // major 6. A string with any other number of dot-separated parts, such as
                        // "6.3.1", gives 0.
                        string[] version = ((string)value).Split('.');
                        if (version.Length != 2) return 0;
                        uint major;
                        return uint.TryParse(version[0], out major) ? major : 0;
                    }
                }
                else
                {
                    return (uint)value;
                }

            }
        }
        public static uint WinMinorVersion
        {
            get
            {
                dynamic value;
                if (!(TryGetRegistryKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "CurrentMinorVersionNumber"
                    , out value)))
                {
                    if (!(TryGetRegistryKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "CurrentVersion"
                    , out value)))
                    {
                        return 0;
                    }
                    else
                    {
                        // Same split as the major version, but the second part is taken, so "6.1"
                        // gives minor 1 and an unparsable part gives 0.
                        string[] version = ((string)value).Split('.');
                        if (version.Length != 2) return 0;
                        uint minor;
                        return uint.TryParse(version[1], out minor) ? minor : 0;
                    }
                }
                else
                {
                    return (uint)value;
                }
            }
        }
        /// <summary>
        /// Returns 1 for any readable InstallationType other than exactly "Client". It returns 0
        /// for "Client" or when the value can't be read.
        /// </summary>
        public static uint IsServer
        {
            get
            {
                dynamic value;
                if (TryGetRegistryKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "InstallationType"
                    , out value)) return value.Equals("Client") ? 0u : 1;
                else return 0;
            }
        }
        public static string GetOSVersion()
        {
            // Turns the uint flag into the bool that GetWindowsVersion expects. Only exactly 1
            // counts as server.
            var isServer = IsServer == 1 ? true : false;
            var major = WinMajorVersion;
            var minor = WinMinorVersion;
            return GetWindowsVersion(major, minor, isServer);

        }
        /// <summary>
        /// Matches the major version first, and only for majors 5 and 6 then matches the minor. An
        /// unmatched minor leaves "Unknown". For example, major 6, minor 1 and isServer false gives
        /// "Windows 7", while major 10 gives "Windows 10" whatever the minor.
        /// </summary>
        private static string GetWindowsVersion(uint majorVersion, uint minorVersion, bool isServer)
        {
            string result = "Unknown";
            switch (majorVersion)
            {
                // Majors 3 and 4 ignore both the minor version and the server flag.
                case 3:
                    result = "Windows NT 3.51";
                    break;
                case 4:
                    result = "Windows NT 4.0";
                    break;
                case 5:
                    switch (minorVersion)
                    {
                        case 0: result = "Windows 2000"; break;
                        case 1: result = "Windows XP"; break;
                        case 2: result = isServer ? "Windows Server 2003 R2" : "Windows 2003"; break;
                    }
                    break;
                case 6:
                    switch (minorVersion)
                    {
                        case 0: result = isServer ? "Windows Server 2008" : "Windows Vista"; break;
                        case 1: result = isServer ? "Windows Server 2008 R2" : "Windows 7"; break;
                        case 2: result = isServer ? "Windows Server 2012" : "Windows 8"; break;
                        case 3: result = isServer ? "Windows Server 2012 R2" : "Windows 8.1"; break;
                    }
                    break;
                case 10:
                    result = isServer ? "Windows Server 2016" : "Windows 10"; break;
            }
            return result;
        }
    }
}
