/*
 * Maps NAS model names to icon images in two ways: through a native icon library whose handle is
 * built from a registry-configured XML path and a per-user download folder, and through a built-in
 * chain of prefix and bay-number rules. InitialNASIconHelper must run before GetDBImagePath so
 * that the shared native handle exists. UninitialNASIconHelper releases that handle and lets a
 * later init create a fresh one. GetImagePath tries the server model name first and the display
 * model name second, both through GetServerImageFromName. Each lookup path ends in the unknown
 * icon when no rule or library answer applies.
 */
using DRAVANIX.Core.Common;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace DRAVANIX.Core.Common
{
    public static class NASIconHelper
    {
        /// <summary>
        /// Holds the DBXmlPath value read from the registry on each init. It is null when the key
        /// exists but lacks that value, and it reaches the native library only when the handle is
        /// first created.
        /// </summary>
        private static string customDBXMLPath = "";
        /// <summary>
        /// Native icon library object. IntPtr.Zero means not created yet or already released, and
        /// both init and uninit use that value as their guard.
        /// </summary>
        private static IntPtr qtIconDBHelper = IntPtr.Zero;

        /// <summary>
        /// The three segments are joined with backslashes into a subkey path opened under
        /// HKEY_CURRENT_USER by InitialNASIconHelper.
        /// </summary>
        private const string RegistryPathSW = @"SOFTWARE";
        private const string RegistryPathZENRATEC = @"ZENRATEC";
        private const string RegistryPathDRAVANIX = @"DRAVANIX";

        private const string RegistryKeyDBXml = @"DBXmlPath";

        /// <summary>
        /// Every native import here uses the Cdecl convention, and string arguments are marshalled
        /// as ANSI LPStr.
        /// </summary>
        [DllImport("QServerIconLibDll.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int SimpleTest();

        /// <summary>
        /// Creates the native object and returns its handle. It takes the application folder, the
        /// online DB download folder, a mode, the custom DB XML path and a region number.
        /// </summary>
        [DllImport("QServerIconLibDll.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr InitialIconLibDll(
            [MarshalAs(UnmanagedType.LPStr)] string appPath, [MarshalAs(UnmanagedType.LPStr)] string downloadOnlineDbPath, int mode, [MarshalAs(UnmanagedType.LPStr)] string onlineDbXml, int region);

        [DllImport("QServerIconLibDll.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void UninitialIconLibDll(IntPtr pObj);

        /// <summary>
        /// Writes the icon path for a model at the given width and height into the caller's buffer,
        /// limited to iconPathSize characters. It shares its name with the managed GetImagePath and
        /// is told apart only by its parameter list.
        /// </summary>
        [DllImport("QServerIconLibDll.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GetImagePath(IntPtr pObj, [MarshalAs(UnmanagedType.LPStr)] string modelname, int w, int h, StringBuilder iconPath, int iconPathSize);
            
        /// <summary>
        /// Re-reads the registry on every call but creates the native object only while the handle
        /// is zero. A second call before UninitialNASIconHelper therefore keeps the old object and
        /// ignores a changed XML path.
        /// </summary>
        public static void InitialNASIconHelper()
        {
            // Reset first so that a registry key removed since an earlier call does not leave that
            // call's path behind.
            customDBXMLPath = "";

            // read from registry that installer writes.
            string RegPath = string.Format("{0}\\{1}\\{2}", RegistryPathSW, RegistryPathZENRATEC, RegistryPathDRAVANIX);

            // OpenSubKey returns null when the key is absent, which leaves the path empty.
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(RegPath);
            if (rk != null)
            {
                customDBXMLPath = (string)rk.GetValue(RegistryKeyDBXml);
            }

            if (qtIconDBHelper == IntPtr.Zero)
            {
                string path = AppDomain.CurrentDomain.BaseDirectory;
                // Per-user roaming folder for the online icon DB. It is created up front, so the
                // library always receives an existing directory.
                string onlineIconDBDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\DRAVANIX\\OnlineIconDB";
                if (!Directory.Exists(onlineIconDBDir))
                {
                    Directory.CreateDirectory(onlineIconDBDir);
                }

                // Mode 1 and the region from user settings are passed as fixed inputs. If the
                // library returns zero, the handle stays zero and the next init call tries again.
                qtIconDBHelper = InitialIconLibDll(path, onlineIconDBDir, 1, customDBXMLPath, DRAVANIXUserSettings.Default.SelectedRegion);
            }
        }

        /// <summary>
        /// Releases the native object and zeroes the handle. A repeated call then does nothing, and
        /// the next InitialNASIconHelper builds a new object.
        /// </summary>
        public static void UninitialNASIconHelper()
        {
            if (qtIconDBHelper != IntPtr.Zero)
            {
                UninitialIconLibDll(qtIconDBHelper);
                qtIconDBHelper = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Returns either a path from the native library or the relative path of the bundled
        /// unknown icon. Only displayModelName is sent to the library; modelName counts only in the
        /// both-empty check.
        /// </summary>
        public static string GetDBImagePath(string modelName, string displayModelName)
        {
            // For example, a null modelName with an empty displayModelName skips the native call
            // entirely. One non-empty name is enough to proceed, even when displayModelName is the
            // empty one sent onward.
            if (string.IsNullOrEmpty(modelName) && string.IsNullOrEmpty(displayModelName))
            {
                return "../../Resources/Images/NASIconImages/qbu_ic_nas_unknown.png";
            }

            // The 256-character capacity matches the iconPathSize argument, and the library is
            // asked for a 40 by 40 image.
            StringBuilder iconPath = new StringBuilder(256);

            GetImagePath(qtIconDBHelper, displayModelName, 40, 40, iconPath, 256);
            // An empty buffer means the library reported no icon, which maps to the same fallback
            // as empty names.
            string path = iconPath.ToString();
            if (path != "")
            {
                return path;
            }
            else
            {
             return "../../Resources/Images/NASIconImages/qbu_ic_nas_unknown.png";
            }
        }

        /// <summary>
        /// Returns a bare file name, not a path as GetDBImagePath does. The display name is used
        /// only when the server name yields the unknown icon; for example, a null modelName with
        /// displayModelName 'TS-453' gives qbu_ic_nas_4.png.
        /// </summary>
        public static string GetImagePath(string modelName, string displayModelName)
        {
            try
            {
                // server model name
                string imgName = GetServerImageFromName(modelName);
                if (imgName == "qbu_ic_nas_unknown.png")
                {
                    // client display model name
                    imgName = GetServerImageFromName(displayModelName);
                }

                return imgName;
            }
            catch (Exception)
            {

                // Any exception from either lookup yields the unknown icon name instead of
                // propagating to the caller.
                return "qbu_ic_nas_unknown.png";
            }
        }

        /// <summary>
        /// Applies rules in a fixed order: special prefixes and exact names first, then series and
        /// bay number parsed around the first hyphen, then a Q-series prefix table while the result
        /// is still unknown. Branches that return directly skip that final table; the others assign
        /// result and fall through to it.
        /// </summary>
        private static string GetServerImageFromName(string modelName)
        {
            // Default for any path that matches no rule. The final Q-series table runs only while
            // result still holds this value.
            string result = "qbu_ic_nas_unknown.png";

            // Null, empty or whitespace-only names return the default at once.
            if (string.IsNullOrWhiteSpace(modelName))
                return result;
            // Lowercased once so that every comparison below is case-insensitive. ToLower without
            // arguments uses the current culture.
            string lowerModelName = modelName.ToLower();
            // These prefixes return directly and bypass both the generic parsing and the final
            // Q-series table.
            if (lowerModelName.StartsWith("ipc-hsw") || lowerModelName.StartsWith("tank"))
            {
                return "qbu_ic_iei_default.png";
            }

            // From here on the first matching branch decides, so a rule listed earlier wins over a
            // later, more general one.
            if (lowerModelName.StartsWith("tgb") || lowerModelName.StartsWith("qgenie"))
            {
                result = "qbu_ic_qgenie.png";
            }
            else if (lowerModelName.StartsWith("qb"))
            {
                result = "qbu_ic_qboat.png";
            }
            else if (lowerModelName.StartsWith("vqts") || lowerModelName.StartsWith("ts-kvm"))
            {
                result = "ic_nas_0b_t6.png";
            }
            else if (isESNAS(lowerModelName))
            {
                // Any name beginning with 'es' lands here. Names starting 'tes' do not, because
                // the test is a prefix test.
                result = "qbu_ic_nas_4u.png";
            }
            else if (lowerModelName.StartsWith("ts-251c") || lowerModelName.StartsWith("ts-212p"))
            {
                // Without this branch the generic rule would read 251 as bay base 2 and return
                // qbu_ic_nas_2.png.
                return "qbu_ic_nas_2_212p.png";
            }
            else if (lowerModelName.StartsWith("ts-112p"))
            {
                return "qbu_ic_nas_1_112p.png";
            }
            else if (lowerModelName.StartsWith("ts-128"))
            {
                // The generic rule would give qbu_ic_nas_1.png for 'ts-128', since 128 / 100 = 1;
                // this branch returns the tas icon instead.
                return "qbu_ic_tas_1.png";
            }
            else if (lowerModelName.StartsWith("ts-228"))
            {
                return "qbu_ic_tas_2.png";
            }
            else if (lowerModelName == "d1")
            {
                // These tests are exact matches, unlike the prefix tests around them. 'd1'
                // matches, while 'd1x' goes on to the generic rules and ends unknown.
                return "qbu_ic_tas_1.png";
            }
            else if (lowerModelName == "d2" || lowerModelName == "d2 pro")
            {
                return "qbu_ic_nas_2.png";
            }
            else if (lowerModelName == "d4" || lowerModelName == "d4 pro")
            {
                return "qbu_ic_nas_4.png";
            }
            else if (lowerModelName == "s2")
            {
                return "qbu_ic_nas_hs.png";
            }
            else if (lowerModelName.StartsWith("tes-30a85u") || lowerModelName.StartsWith("tes-3085u"))
            {
                // This rule takes precedence over the 85 rule below, which would give
                // qbu_ic_nas_2479u.png for 'tes-3085u' (3085 % 100 = 85, 3085 / 100 = 30, and the
                // 'u' sets isDeskTop). 'tes-30a85u' would otherwise parse only 30 and end unknown.
                return "qbu_ic_nas_4u_ts_24.png";
            }
            else
            {
                // Generic parsing treats the text before the first hyphen as the series and the
                // text after it as the disk factor. Any further segments are ignored.
                string[] split = lowerModelName.Split('-');
                if (split != null && split.Length > 0)
                {
                    string seriesName = split[0];
                    if (seriesName.StartsWith("is"))
                    {
                        result = "qbu_ic_nas_is.png";
                    }
                    else if (seriesName.StartsWith("hs"))
                    {
                        result = "qbu_ic_nas_hs.png";
                    }
                    else if (seriesName.StartsWith("tas"))
                    {
                        if (split.Length > 1 && split[1] != null && split[1] != "")
                        {

                            // Only the first character after the hyphen matters. 'tas-268' gives
                            // digit 2 and qbu_ic_tas_2.png, any other digit gives
                            // qbu_ic_tas_1.png, a letter gives unknown, and no second segment
                            // leaves the default.
                            string bayNum = split[1].Substring(0, 1);
                            Regex isNum = new Regex("[0-9]");
                            if (isNum.IsMatch(bayNum))
                            {
                                int bayint;
                                int.TryParse(bayNum, out bayint);
                                if (bayint == 2)
                                    result = "qbu_ic_tas_2.png";
                                else
                                    result = "qbu_ic_tas_1.png";
                            }
                            else
                            {
                                result = "qbu_ic_nas_unknown.png";
                            }
                        }
                    }
                    else
                    {
                        string diskFactor = "";
                        // A series with no text after a hyphen, such as 'ts' alone, keeps the
                        // unknown icon and goes on to the Q-series table.
                        if (split.Length > 1 && split[1] != null && split[1] != "")
                        {
                            diskFactor = split[1];
                            bool isDeskTop = false;
                            bool is4U = false;
                            bool isMini = false;
                            bool isS = false;
                            bool is53b = false;
                            bool is_br = false;

                            // At most one flag is set, by the first match in this order: 'u' ('tu'
                            // for is4U), 'mini', 's', '53b', 'br'. A factor containing both 's'
                            // and 'br' therefore sets only isS, and a 'u' anywhere wins over the
                            // rest.
                            if (diskFactor.Contains("u"))
                            {
                                if (diskFactor.Contains("tu"))
                                    is4U = true;
                                else
                                    isDeskTop = true;
                            }
                            else if (diskFactor.Contains("mini"))
                            {
                                isMini = true;
                            }
                            else if (diskFactor.Contains("s"))
                            {
                                isS = true;
                            }
                            else if (diskFactor.Contains("53b"))
                            {
                                is53b = true;
                            }
                            else if (diskFactor.Contains("br"))
                            {
                                is_br = true;
                            }

                            // Captures the first run of digits: '1277xu' gives '1277' and 'h1688x'
                            // gives '1688'. With no digits the whole factor is tried, and it then
                            // fails to parse.
                            Regex regex = new Regex(@"[^0-9]*([0-9]+).*");

                            string bayString;

                            MatchCollection matches = regex.Matches(diskFactor);
                            if (matches != null && matches.Count > 0)
                            {
                                bayString = matches[0].Groups[1].Value.Trim();
                            }
                            else
                            {
                                bayString = diskFactor.Trim();
                            }

                            int bayNum;
                            // A digit run too long for int also fails TryParse and ends in the
                            // unknown icon.
                            if (String.IsNullOrEmpty(bayString) || !int.TryParse(bayString, out bayNum))
                            {
                                result = "qbu_ic_nas_unknown.png";
                            }
                            else if (seriesName.StartsWith("ts") || seriesName.StartsWith("gs") || seriesName.StartsWith("cs") || seriesName.StartsWith("ss") || seriesName.StartsWith("tvs") || seriesName.StartsWith("tes"))
                            {
                                // The bay base is bayInt / 100 and the suffix is bayInt % 100;
                                // 'ts-1282' gives base 12 and suffix 82, hence
                                // qbu_ic_nas_1282.png. Suffixes 82, 77, 85 (with isDeskTop) and 73
                                // (tvs only) are tested first. Inside those branches an unlisted
                                // base keeps the unknown icon instead of falling to the plain base
                                // rules.
                                int bayInt;
                                int.TryParse(bayString, out bayInt);
                                int bayBase = bayInt / 100;
                                if (bayInt % 100 == 82)
                                {
                                    // The flags win over the base. 'tvs-882st2' sets isS through
                                    // its 's' and gets qbu_ic_nas_tvs_882st2.png, and a 'tu'
                                    // factor gets qbu_ic_nas_1580mu.png whatever its base.
                                    if (is4U)
                                    {
                                        result = "qbu_ic_nas_1580mu.png";
                                    }
                                    else if (isS)
                                    {
                                        result = "qbu_ic_nas_tvs_882st2.png";
                                    }
                                    else if (is_br)
                                    {
                                        result = "qbu_ic_nas_tvs_882br.png";
                                    }
                                    else if (bayBase == 6)
                                    {
                                        result = "qbu_ic_nas_682.png";
                                    }
                                    else if (bayBase == 8)
                                    {
                                        result = "qbu_ic_nas_882.png";
                                    }
                                    else if (bayBase == 12)
                                    {
                                        result = "qbu_ic_nas_1282.png";
                                    }
                                }
                                else if (bayInt % 100 == 77)
                                {
                                    // With isDeskTop the 77 suffix maps bases 8, 9, 12, 16 and 24;
                                    // for example 'ts-1677xu' gives qbu_ic_nas_4u.png. Without
                                    // isDeskTop only 6, 8, 12 and 16 are mapped.
                                    if (isDeskTop)
                                    {
                                        if (bayBase == 8)
                                        {
                                            result = "qbu_ic_nas_2u.png";
                                        }
                                        else if (bayBase == 9)
                                        {
                                            result = "ic_nas_9.png";
                                        }
                                        else if (bayBase == 12)
                                        {
                                            result = "qbu_ic_nas_3u.png";
                                        }
                                        else if (bayBase == 16)
                                        {
                                            result = "qbu_ic_nas_4u.png";
                                        }
                                        else if (bayBase == 24)
                                        {
                                            result = "qbu_ic_nas_4u_ts_24.png";
                                        }
                                    }
                                    else if (bayBase == 6)
                                    {
                                        result = "qbu_ic_nas_682.png";
                                    }
                                    else if (bayBase == 8)
                                    {
                                        result = "qbu_ic_nas_882.png";
                                    }
                                    else if (bayBase == 12)
                                    {
                                        result = "qbu_ic_nas_1282.png";
                                    }
                                    else if (bayBase == 16)
                                    {
                                        result = "qbu_ic_nas_16.png";
                                    }
                                }
                                else if (bayInt % 100 == 85 & isDeskTop)
                                {
                                    // Reached only when the factor has 'u' without 'tu'.
                                    // 'ts-1885xu' gives base 18 and qbu_ic_nas_3u.png, while an 85
                                    // suffix without isDeskTop falls through to the rules below.
                                    if (bayBase == 18)
                                    {
                                        result = "qbu_ic_nas_3u.png";
                                    }
                                    else if (bayBase == 30)
                                    {
                                        result = "qbu_ic_nas_2479u.png";
                                    }
                                }
                                else if (bayInt % 100 == 73 && seriesName.StartsWith("tvs"))
                                {
                                    // For the tvs series only: 'tvs-673' gives
                                    // qbu_ic_nas_tvs_73_6.png. 'ts-473' skips this branch and
                                    // takes the plain base rule, qbu_ic_nas_4.png.
                                    if (bayBase == 4)
                                    {
                                        result = "qbu_ic_nas_tvs_73_4.png";
                                    }
                                    else if (bayBase == 6)
                                    {
                                        result = "qbu_ic_nas_tvs_73_6.png";
                                    }
                                    else if (bayBase == 8)
                                    {
                                        result = "qbu_ic_nas_tvs_73_8.png";
                                    }
                                }
                                else if (isDeskTop)
                                {
                                    // Rack ranges by base: 1 to 4 gives 1u, 5 to 8 gives 2u, 9 to
                                    // 12 gives 3u, 13 to 16 gives 4u, and above 16 gives the
                                    // 24-bay icon. Base 0, as in 'ts-79u', keeps the unknown icon.
                                    if (bayBase > 0 && bayBase <= 4)
                                    {
                                        result = "qbu_ic_nas_1u.png";
                                    }
                                    else if (bayBase > 4 && bayBase <= 8)
                                    {
                                        result = "qbu_ic_nas_2u.png";
                                    }
                                    else if (bayBase > 8 && bayBase <= 12)
                                    {
                                        result = "qbu_ic_nas_3u.png";
                                    }
                                    else if (bayBase > 12 && bayBase <= 16)
                                    {
                                        result = "qbu_ic_nas_4u.png";
                                    }
                                    else if (bayBase > 16)
                                    {
                                        result = "qbu_ic_nas_4u_ts_24.png";
                                    }
                                }
                                else if (isMini)
                                {
                                    // 'ts-453bmini' lands here rather than in the 53b branch,
                                    // because 'mini' is tested before '53b' when the flags are
                                    // set.
                                    if (bayBase > 0)
                                    {
                                        result = "qbu_ic_nas_mini.png";
                                    }
                                }
                                else if (is53b)
                                {
                                    // 'ts-453b' gives qbu_ic_x53b_4.png. Any base other than 2, 4
                                    // or 6 leaves the unknown icon.
                                    if (bayBase == 2)
                                    {
                                        result = "qbu_ic_x53b_2.png";
                                    }
                                    else if (bayBase == 4)
                                    {
                                        result = "qbu_ic_x53b_4.png";
                                    }
                                    else if (bayBase == 6)
                                    {
                                        result = "qbu_ic_x53b_6.png";
                                    }
                                    else if (bayBase > 0)
                                    {
                                        result = "qbu_ic_nas_unknown.png";
                                    }
                                }
                                else if (bayBase == 1)
                                {
                                    // Plain base rules: 7 and 0 have no icon and stay unknown, 10
                                    // to 15 share qbu_ic_nas_10.png, and 16 or more share
                                    // qbu_ic_nas_16.png. isS, is_br and is4U are tested only under
                                    // suffix 82.
                                    result = "qbu_ic_nas_1.png";
                                }
                                else if (bayBase == 2)
                                {
                                    result = "qbu_ic_nas_2.png";
                                }
                                else if (bayBase == 3)
                                {
                                    result = "ic_ts_328.png";
                                }
                                else if (bayBase == 4)
                                {
                                    result = "qbu_ic_nas_4.png";
                                }
                                else if (bayBase == 5)
                                {
                                    result = "qbu_ic_nas_5.png";
                                }
                                else if (bayBase == 6)
                                {
                                    result = "qbu_ic_nas_6.png";
                                }
                                else if (bayBase == 8)
                                {
                                    result = "qbu_ic_nas_8.png";
                                }
                                else if (bayBase == 9)
                                {
                                    result = "ic_nas_9.png";
                                }
                                else if (bayBase >= 10 && bayBase <= 15)
                                {
                                    result = "qbu_ic_nas_10.png";
                                }
                                else if (bayBase >= 16)
                                {
                                    result = "qbu_ic_nas_16.png";
                                }

                            }
                            else if (seriesName.StartsWith("vs") || seriesName.StartsWith("tds"))
                            {
                                // The vs and tds series divide by 1000 instead of 100. 'vs-8148'
                                // gives 8 and qbu_ic_nas_8.png, while any three-digit number gives
                                // 0 and stays unknown.
                                int bayInt;
                                int.TryParse(bayString, out bayInt);
                                bayInt = bayInt / 1000;
                                if (isDeskTop)
                                {
                                    // Rack ranges match the ts branch up to 12. Anything above 12
                                    // maps to qbu_ic_nas_4u.png, with no 24-bay icon.
                                    if (bayInt > 0 && bayInt <= 4)
                                    {
                                        result = "qbu_ic_nas_1u.png";
                                    }
                                    else if (bayInt > 4 && bayInt <= 8)
                                    {
                                        result = "qbu_ic_nas_2u.png";
                                    }
                                    else if (bayInt > 8 && bayInt <= 12)
                                    {
                                        result = "qbu_ic_nas_3u.png";
                                    }
                                    else if (bayInt > 12)
                                    {
                                        result = "qbu_ic_nas_4u.png";
                                    }
                                }
                                else if (isMini)
                                {
                                    if (bayInt > 0)
                                    {
                                        result = "qbu_ic_nas_mini.png";
                                    }
                                }
                                else if (bayInt == 1)
                                {
                                    // Without flags only 1, 2, 4, 5, 6, 8 and 10 or more are
                                    // mapped; 3, 7 and 9 stay unknown.
                                    result = "qbu_ic_nas_1.png";
                                }
                                else if (bayInt == 2)
                                {
                                    result = "qbu_ic_nas_2.png";
                                }
                                else if (bayInt == 4)
                                {
                                    result = "qbu_ic_nas_4.png";
                                }
                                else if (bayInt == 5)
                                {
                                    result = "qbu_ic_nas_5.png";
                                }
                                else if (bayInt == 6)
                                {
                                    result = "qbu_ic_nas_6.png";
                                }
                                else if (bayInt == 8)
                                {
                                    result = "qbu_ic_nas_8.png";
                                }
                                else if (bayInt >= 10)
                                {
                                    result = "qbu_ic_nas_10.png";
                                }
                            }
                            else if (seriesName.StartsWith("tbs"))
                            {
                                // Every tbs model with a parseable number after the hyphen gets
                                // this one icon, whatever the number.
                                result = "qbu_ic_nas_tbs453a.png";
                            }
                            else if (split.Length > 1 && split[1] != null && split[1] != "")
                            {
                                // Any other series uses the hundreds rule with all flags ignored.
                                // For example, 'xx-651' gives 6 and qbu_ic_nas_6.png, while 3, 7
                                // and 9 stay unknown.
                                int bayInt;
                                int.TryParse(bayString, out bayInt);
                                bayInt = bayInt / 100;
                                if (bayInt == 1)
                                {
                                    result = "qbu_ic_nas_1.png";
                                }
                                else if (bayInt == 2)
                                {
                                    result = "qbu_ic_nas_2.png";
                                }
                                else if (bayInt == 4)
                                {
                                    result = "qbu_ic_nas_4.png";
                                }
                                else if (bayInt == 5)
                                {
                                    result = "qbu_ic_nas_5.png";
                                }
                                else if (bayInt == 6)
                                {
                                    result = "qbu_ic_nas_6.png";
                                }
                                else if (bayInt == 8)
                                {
                                    result = "qbu_ic_nas_8.png";
                                }
                                else if (bayInt >= 10)
                                {
                                    result = "qbu_ic_nas_10.png";
                                }
                            }
                        }
                    }
                }
                else
                {
                    result = "qbu_ic_nas_unknown.png";
                }
            }

            if (result == "qbu_ic_nas_unknown.png")
            {
                // A second chance for names still unknown: the text before the first hyphen is
                // matched against Q-series prefixes. For example, 'q600' has no hyphen, so the
                // generic rules leave it unknown, and this table gives qbu_ic_nas_1.png.
                string[] split = lowerModelName.Split('-');
                if (split != null && split.Length > 0)
                {
                    string seriesName = split[0];
                    if (seriesName.StartsWith("q600"))
                    {
                        result = "qbu_ic_nas_1.png";
                    }
                    else if (seriesName.StartsWith("q700"))
                    {
                        result = "qbu_ic_nas_2_212p.png";
                    }
                    else if (seriesName.StartsWith("q703"))
                    {
                        result = "qbu_ic_nas_2.png";
                    }
                    else if (seriesName.StartsWith("q800"))
                    {
                        result = "qbu_ic_nas_4.png";
                    }
                    else if (seriesName.StartsWith("q802"))
                    {
                        result = "qbu_ic_nas_4.png";
                    }
                    else if (seriesName.StartsWith("q902"))
                    {
                        result = "qbu_ic_nas_6.png";
                    }
                    else if (seriesName.StartsWith("qe805"))
                    {
                        result = "qbu_ic_nas_4.png";
                    }
                    else if (seriesName.StartsWith("qr802"))
                    {
                        result = "qbu_ic_nas_4u.png";
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Lowercases again, so it also works on mixed-case input, although this class's caller
        /// already passes a lowercase name.
        /// </summary>
        private static bool isESNAS(string modelName)
        {
            bool result = false;
            if (modelName.ToLower().StartsWith("es"))
            {
                result = true;
            }
            return result;
        }
    }
}
