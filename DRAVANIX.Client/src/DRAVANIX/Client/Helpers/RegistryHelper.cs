namespace DRAVANIX.Client.Helpers
{
    using Microsoft.Win32;
    using Microsoft.Win32.TaskScheduler;
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using System.Security;

    /// <summary>
    /// Holds startup state, the embedded browser emulation mode stored in HKLM, and a logon task.
    /// Every failure is swallowed and reported only as a default or false result.
    /// </summary>
    public static class RegistryHelper
    {
        public const string ApplicationRootKey = @"SOFTWARE\ZENRATEC\DRAVANIX";
        private const string InternetExplorerRootKey = @"Software\Microsoft\Internet Explorer";
        private const string SystemStartupRootKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string BrowserEmulationKey = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";
        private static bool isAppFromStartup = false;

        public static int GetInternetExplorerMajorVersion()
        {
            int result = 0;

            try
            {
                RegistryKey ieKey = Registry.LocalMachine.OpenSubKey(InternetExplorerRootKey);
                if (ieKey != null)
                {
                    // svcVersion is checked before Version. Only the digits before the first dot
                    // are parsed, for example "11.0.9600" gives 11, and a missing or unparsable
                    // value gives 0.
                    object value = ieKey.GetValue("svcVersion", null) ?? ieKey.GetValue("Version", null);
                    if (value != null)
                    {
                        string version = value.ToString();
                        int separator = version.IndexOf('.');
                        if (separator != -1)
                        {
                            int.TryParse(version.Substring(0, separator), out result);
                        }
                    }
                }
            }
            catch (SecurityException)
            {
                // The user does not have the permissions required to read from the registry key.
            }
            catch (UnauthorizedAccessException)
            {
                // The user does not have the necessary registry rights.
            }
            return result;
        }

        /// <summary>
        /// Used from Startup
        /// </summary>
        public static void SetApplicationStartState(bool val)
        {
            isAppFromStartup = val;
        }

        /// <summary>
        /// When true, the DRAVANIX Device Client was started from Startup
        /// </summary>
        public static bool GetApplicationStartState()
        {
            return isAppFromStartup;
        }

        public static BrowserEmulationVersion GetBrowserEmulationVersion()
        {
            RegistryKey regKey = null;
            BrowserEmulationVersion emulationVersion = BrowserEmulationVersion.Default;

            try
            {
                // Opened writable even though it is only read, so a user without write rights gets
                // null and reads Default.
                regKey = Registry.LocalMachine.OpenSubKey(BrowserEmulationKey, true);

                if (regKey != null)
                {
                    string appName = Process.GetCurrentProcess().ProcessName + ".exe";
                    object value = regKey.GetValue(appName, null);

                    if (value != null)
                    {
                        // The stored DWORD maps directly onto the enum. A value the enum does not
                        // define is still cast without any error.
                        emulationVersion = (BrowserEmulationVersion)Convert.ToInt32(value);
                    }
                }
            }
            catch (SecurityException)
            {
                // The user does not have the permissions required to read from the registry key.
            }
            catch (UnauthorizedAccessException)
            {
                // The user does not have the necessary registry rights.
            }
            finally
            {
                if (regKey != null)
                    regKey.Close();
            }

            return emulationVersion;
        }

        public static bool SetBrowserEmulationVersion(BrowserEmulationVersion browserEmulationVersion)
        {
            bool result = false;
            RegistryKey regKey = null;

            try
            {
                regKey = Registry.LocalMachine.OpenSubKey(BrowserEmulationKey, true);

                // If the path is not correct or
                // if the user haven't privileges to access the registry
                if (regKey != null)
                {
                    string appName = Process.GetCurrentProcess().ProcessName + ".exe";

                    // Default is stored as the absence of a value, which matches how
                    // GetBrowserEmulationVersion reads a missing value.
                    if (browserEmulationVersion != BrowserEmulationVersion.Default)
                    {
                        // Create key value
                        regKey.SetValue(appName, (int)browserEmulationVersion, RegistryValueKind.DWord);
                    }
                    else
                    {
                        // Delete key value if exists
                        regKey.DeleteValue(appName, false);
                    }

                    // True means the key was opened and written, not that the browser control has
                    // picked up the new mode.
                    result = true;
                }
            }
            catch (SecurityException)
            {
                // The user does not have the permissions required to read from the registry key.
            }
            catch (UnauthorizedAccessException)
            {
                // The user does not have the necessary registry rights.
            }
            finally
            {
                if (regKey != null)
                    regKey.Close();
            }

            return result;
        }

        public static bool SetBrowserEmulationVersion()
        {
            int ieVersion = RegistryHelper.GetInternetExplorerMajorVersion();

            BrowserEmulationVersion emulationCode;
            // Any version of 11 or above uses the newest mode. Versions below 8, including 0 when
            // detection failed, fall back to Version7.
            if (ieVersion >= 11)
            {
                emulationCode = BrowserEmulationVersion.Version11Edge;
            }
            else
            {
                switch (ieVersion)
                {
                    case 10:
                        emulationCode = BrowserEmulationVersion.Version10;
                        break;
                    case 9:
                        emulationCode = BrowserEmulationVersion.Version9;
                        break;
                    case 8:
                        emulationCode = BrowserEmulationVersion.Version8;
                        break;
                    default:
                        emulationCode = BrowserEmulationVersion.Version7;
                        break;
                }
            }

            return SetBrowserEmulationVersion(emulationCode);
        }

        public static bool IsBrowserEmulationSet()
        {
            return (GetBrowserEmulationVersion() != BrowserEmulationVersion.Default);
        }

        public static void AddApplicationToStartup()
        {
            try
             {
                string appLocation = Assembly.GetEntryAssembly().Location;
                // This formatted string is never used. The action below passes the same flag
                // separately.
                string arguments = string.Format("\"{0}\" /fromStartup", appLocation);

                // Create a new task definition and assign properties
                using (TaskService taskService = new TaskService())
                {
                    var taskDefinition = taskService.NewTask();
                    taskDefinition.RegistrationInfo.Description = "Auto Launch DRAVANIX Device Client";

                    taskDefinition.Triggers.Add(new LogonTrigger());

                    //adding the exe path to be run at logon
                    taskDefinition.Actions.Add(new ExecAction(appLocation, "/fromStartup", null));

                    //to set if the task runs as administrator
                    taskDefinition.Principal.RunLevel = TaskRunLevel.Highest;

                    // Register the task in the root folder of the local machine
                    taskService.RootFolder.RegisterTaskDefinition("ZENRATEC DRAVANIX Client", taskDefinition);
                }
            }
            catch
            {
            }
        }

        public static void RemoveApplicationFromStartup()
        {
            try
            {
                using (TaskService taskService = new TaskService())
                {
                    // Deleting a task that does not exist throws, and that exception is swallowed.
                    taskService.RootFolder.DeleteTask("ZENRATEC DRAVANIX Client");
                }
            }
            catch
            {
            }
        }
    }
}
