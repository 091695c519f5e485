/*
 * Reads and rewrites an OpenVPN client configuration file in place. The constructor resets
 * defaults, then ReadConfig scans the file line by line and stores each recognised directive's
 * value in fields exposed as properties. Callers change those properties and call SaveConfig.
 * SaveConfig rereads the file, replaces the value of each recognised directive, drops or adds
 * comp-lzo and redirect-gateway lines to match the flags, and renames the file after EntryName.
 * Protocol and cipher are converted between file text and enum values through their Description
 * attributes.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;

namespace DRAVANIX.Client.Helpers
{
    public class OpenVPNConfig
    {
        public const string ZENRATEC_OPENVPN_FILE_NAME = "Resources\\OpenVPN_ZENRATEC.ovpn";
        // For OpenVpn
        private const string CONFIG_ITEM_CLIENT = "client";
        /// <summary>
        /// Directive keywords are compared exactly against the first token of a trimmed line, so
        /// matching is case-sensitive and "Remote" would not be recognised.
        /// </summary>
        private const string CONFIG_ITEM_DEV = "dev";
        private const string CONFIG_ITEM_SCRIPT_SECURITY = "script-security";
        private const string CONFIG_ITEM_PROTOCOL = "proto";
        private const string CONFIG_ITEM_REMOTE = "remote";
        private const string CONFIG_ITEM_RESOLVE_RETRY = "resolv-retry";
        private const string CONFIG_ITEM_NOBIND = "nobind";
        private const string CONFIG_ITEM_CA = "ca";
        private const string CONFIG_ITEM_AUTH_USER_PASS = "auth-user-pass";
        private const string CONFIG_ITEM_RENEG_SEC = "reneg-sec";
        private const string CONFIG_ITEM_CIPHER = "cipher";
        private const string CONFIG_ITEM_COMP_LZO = "comp-lzo";
        private const string CONFIG_ITEM_REDIRECT_GATEWAY = "redirect-gateway";
        private const string CONFIG_ITEM_ROUTE_NOPULL = "route-noexec";

        /// <summary>
        /// Only the start tag is checked: ReadConfig uses it to set IsIntegratedCA, and SaveConfig
        /// uses it to decide where added options go.
        /// </summary>
        private const string CONFIG_ITEM_CA_TAG_START = "<ca>";
        private const string CONFIG_ITEM_CA_TAG_END = "</ca>";

        public string ConfigFilePath
        {
            get { return configFilePath; }
            set { configFilePath = value; }
        }

        private string configFilePath = string.Empty;

        public string EntryName
        {
            get { return entryName; }
            set { entryName = value; }
        }

        private string entryName = string.Empty;

        /// <summary>
        /// Reset sets this to 1194, and it changes only when a remote line carries a third token.
        /// </summary>
        public int VPNPort
        {
            get { return vpnPort; }
            set { vpnPort = value; }
        }

        /// <summary>
        /// ReadConfig clears this before scanning and the last remote line wins; an empty value
        /// afterwards means the file had no usable remote line.
        /// </summary>
        public string RemoteIP
        {
            get { return remoteIP; }
            set { remoteIP = value; }
        }

        public string CAPath
        {
            get { return caPath; }
            set { caPath = value; }
        }

        public ProtoTypes Proto
        {
            get { return proto; }
            set { proto = value; }
        }

        public CiperTypes Cipher
        {
            get { return cipher; }
            set { cipher = value; }
        }

        public bool RedirectGateway
        {
            get { return redirectGateway; }
            set { redirectGateway = value; }
        }

        /// <summary>
        /// Set by ReadConfig when a line starts with &lt;ca&gt;; SaveConfig then inserts missing
        /// options before that line instead of at the end.
        /// </summary>
        public bool IsIntegratedCA
        {
            get { return isIntegratedCA; }
            set { isIntegratedCA = value; }
        }

        public bool IsCompress
        {
            get { return isCompress; }
            set { isCompress = value; }
        }

        /// <summary>
        /// Holds only the first token after auth-user-pass, so a path containing spaces is cut at
        /// the first space.
        /// </summary>
        public string AuthFile
        {
            get { return authFile; }
            set { authFile = value; }
        }

        #region member variables

        /// <summary>
        /// devString and resolveRetry have no public property; they are read from the file and
        /// written back by SaveConfig unchanged.
        /// </summary>
        private string devString;
        /// <summary>
        /// scriptSecurity and renegSeconds round-trip the same way; int.TryParse stores 0 in them
        /// when the value is not a number.
        /// </summary>
        private int scriptSecurity;
        private ProtoTypes proto;
        private string remoteIP;
        private int vpnPort;
        private string resolveRetry;
        private string caPath;
        private int renegSeconds;
        private CiperTypes cipher;
        private bool isCompress;
        private bool redirectGateway;
        private bool isIntegratedCA;
        private string authFile = string.Empty;
        #endregion member variables

        /// <summary>
        /// Reading happens at once, so a missing file throws from the constructor. EntryName is set
        /// only when a remote line was found, and is the file name without its last extension:
        /// "home.vpn.ovpn" gives "home.vpn".
        /// </summary>
        public OpenVPNConfig(string configFile) {
            Reset();
            configFilePath = configFile;
            if (ReadConfig())
            {
                var name = Path.GetFileName(configFilePath);
                EntryName = name.Substring(0, name.LastIndexOf('.'));
            }
        }

        /// <summary>
        /// Defaults for options absent from the file. Proto and cipher are not set here and start
        /// as their first enum members, udp and none.
        /// </summary>
        private void Reset() {
            scriptSecurity = 3;
            vpnPort = 1194;
            renegSeconds = 0;
            isCompress = false;
            redirectGateway = false;
            isIntegratedCA = false;
        }

        /// <summary>
        /// Returns the first field whose Description equals the text, or whose name equals it when
        /// it has no Description. Matching is case-sensitive, so "UDP" is not found and
        /// ArgumentException is thrown. A member that has a Description is never matched by its
        /// name.
        /// </summary>
        public T GetValueFromDescription<T>(string description)
        {
            var type = typeof(T);
            if (!type.IsEnum) throw new InvalidOperationException();
            foreach (var field in type.GetFields())
            {
                var attribute = Attribute.GetCustomAttribute(field, typeof (DescriptionAttribute)) as DescriptionAttribute;
                if (attribute != null)
                {
                    if (attribute.Description == description)
                        return (T)field.GetValue(null);
                }
                else
                {
                    if (field.Name == description)
                        return (T)field.GetValue(null);
                }
            }
            throw new ArgumentException("Not found.", "description");
        }

        public string GetDescription(Enum value)
        {
            // Returns the first non-blank Description text of the member named by value, otherwise
            // the member name; OPENVPN_PROTO_TCP gives "tcp".
            MemberInfo member = value.GetType().GetMember(value.ToString()).FirstOrDefault();
            object[] attributes = member == null ? new DescriptionAttribute[1] : member.GetCustomAttributes(typeof(DescriptionAttribute), true);
            if (attributes != null)
            {
                foreach (var attribute in attributes)
                {
                    DescriptionAttribute desAttr = attribute as DescriptionAttribute;
                    if (!string.IsNullOrWhiteSpace(desAttr.Description))
                    {
                        return desAttr.Description;
                    }
                }
            }
            return value.ToString();
        }

        /// <summary>
        /// False only when the line names a value that no member of T describes, such as a GCM
        /// cipher; such a line is neither read nor rewritten.
        /// </summary>
        private bool IsKnownValue<T>(string[] tokens)
        {
            // A line with no value counts as known, so SaveConfig rewrites a bare "proto" or
            // "cipher" line from the property. Comparison is exact, so "cipher aes-256-cbc" in
            // lower case counts as unknown and is kept as written.
            return tokens.Count() < 2 || Enum.GetValues(typeof(T)).Cast<Enum>().Any(value => GetDescription(value) == tokens[1]);
        }

        /// <summary>
        /// The Description texts are the exact tokens read from and written to the file.
        /// </summary>
        public enum ProtoTypes
        {
            [Description("udp")]
            OPENVPN_PROTO_UDP,
            [Description("tcp")]
            OPENVPN_PROTO_TCP
        }

        public enum CiperTypes
        {
            [Description("none")]
            OPENVPN_FLAG_CIPHER_NONE,
            [Description("AES-128-CBC")]
            OPENVPN_FLAG_CIPHER_128,
            [Description("AES-256-CBC")]
            OPENVPN_FLAG_CIPHER_256
        }

        public bool ReadConfig()
        {
            RemoteIP = string.Empty;
            string[] lines = File.ReadAllLines(configFilePath);
            foreach (var line in lines)
            {
                string newLine = line.Trim();
                String[] tokens = newLine.Split(' ');
                // Each line matches at most one branch by its first token, and a later occurrence
                // of a directive overwrites an earlier one.
                if (tokens[0] == CONFIG_ITEM_DEV && tokens.Count() > 1)
                {
                    devString = tokens[1];
                }
                else if (tokens[0] == CONFIG_ITEM_SCRIPT_SECURITY && tokens.Count() > 1)
                {
                    int.TryParse(tokens[1], out scriptSecurity);
                }
                else if (tokens[0] == CONFIG_ITEM_PROTOCOL && tokens.Count() > 1 && IsKnownValue<ProtoTypes>(tokens))
                {
                    // A protocol or cipher value the enums do not name is skipped here and kept
                    // as written by SaveConfig.
                    Proto = GetValueFromDescription<ProtoTypes>(tokens[1]);
                }
                else if (tokens[0] == CONFIG_ITEM_REMOTE && tokens.Count() > 1)
                {
                    RemoteIP = tokens[1];
                    if (tokens.Count() > 2)
                        int.TryParse(tokens[2], out vpnPort);
                }
                else if (tokens[0] == CONFIG_ITEM_RESOLVE_RETRY && tokens.Count() > 1)
                {
                    resolveRetry = tokens[1];
                }
                else if (tokens[0] == CONFIG_ITEM_CA)
                {
                    // Takes everything after "ca " rather than tokens[1], so a quoted path with
                    // spaces survives the split; ca "C:\My Certs\ca.crt" gives C:\My Certs\ca.crt.
                    string tmpCAPath = newLine.Substring(CONFIG_ITEM_CA.Length + 1).Trim();
                    CAPath = tmpCAPath.Replace("\"", "");
                }
                else if (tokens[0] == CONFIG_ITEM_CA_TAG_START)
                {
                    // Only the opening tag is noted; the certificate lines inside the block fall
                    // through every branch.
                    IsIntegratedCA = true;
                }
                else if (tokens[0] == CONFIG_ITEM_RENEG_SEC && tokens.Count() > 1)
                {
                    int.TryParse(tokens[1], out renegSeconds);
                }
                else if (tokens[0] == CONFIG_ITEM_CIPHER && tokens.Count() > 1 && IsKnownValue<CiperTypes>(tokens))
                {
                    Cipher = GetValueFromDescription<CiperTypes>(tokens[1]);
                }
                else if (tokens[0] == CONFIG_ITEM_COMP_LZO)
                {
                    // Presence alone turns these flags on, whatever follows the keyword; when the
                    // line is absent they stay false from Reset.
                    IsCompress = true;
                }
                else if (tokens[0] == CONFIG_ITEM_REDIRECT_GATEWAY)
                {
                    RedirectGateway = true;
                }
                else if (tokens[0] == CONFIG_ITEM_AUTH_USER_PASS && tokens.Count() > 1)
                {
                    AuthFile = tokens[1];
                }
            }
            // Success means a remote host was found, and the constructor uses this to decide
            // whether to set EntryName.
            if (string.IsNullOrEmpty(RemoteIP))
                return false;
            else
                return true;
        }

        public bool SaveConfig()
        {
            try
            {
                // Rereads the file rather than rebuilding it, so comments and unhandled directives
                // keep their place and order.
                string[] lines = File.ReadAllLines(configFilePath);
                // These mean a line still has to be added; they are cleared when a matching line
                // is found and kept.
                bool isNeedCompress = IsCompress;
                bool isNeedRedirectG = RedirectGateway;
                for (int index=0; index < lines.Count(); index++)
                {
                    string newLine = lines[index].Trim();
                    String[] tokens = newLine.Split(' ');
                    //tokens[0] is first character string, until meeting space
                    if (tokens[0] == CONFIG_ITEM_DEV)
                    {
                        lines[index] = string.Format("{0} {1}", CONFIG_ITEM_DEV, devString);
                    }
                    else if (tokens[0] == CONFIG_ITEM_SCRIPT_SECURITY)
                    {
                        lines[index] = string.Format("{0} {1}", CONFIG_ITEM_SCRIPT_SECURITY, scriptSecurity.ToString());
                    }
                    else if (tokens[0] == CONFIG_ITEM_PROTOCOL && IsKnownValue<ProtoTypes>(tokens))
                    {
                        lines[index] = string.Format("{0} {1}", CONFIG_ITEM_PROTOCOL, GetDescription(Proto));
                    }
                    else if (tokens[0] == CONFIG_ITEM_REMOTE)
                    {
                        lines[index] = string.Format("{0} {1} {2}", CONFIG_ITEM_REMOTE, RemoteIP, vpnPort.ToString());
                    }
                    else if (tokens[0] == CONFIG_ITEM_RESOLVE_RETRY)
                    {
                        // An empty value is written as "infinite".
                        if (string.IsNullOrEmpty(resolveRetry))
                            lines[index] = string.Format("{0} infinite", CONFIG_ITEM_RESOLVE_RETRY);
                        else
                            lines[index] = string.Format("{0} {1}", CONFIG_ITEM_RESOLVE_RETRY, resolveRetry);
                    }
                    else if (tokens[0] == CONFIG_ITEM_RENEG_SEC)
                    {
                        lines[index] = string.Format("{0} {1}", CONFIG_ITEM_RENEG_SEC, renegSeconds.ToString());
                    }
                    else if (tokens[0] == CONFIG_ITEM_AUTH_USER_PASS)
                    {
                        lines[index] = string.Format("{0} {1}", CONFIG_ITEM_AUTH_USER_PASS, AuthFile);
                    }
                    else if(tokens[0] == CONFIG_ITEM_CA)
                    {
                        // A path with spaces is quoted so that ReadConfig's substring-and-unquote
                        // step restores it; an empty CAPath is written as ca.crt.
                        if (string.IsNullOrEmpty(CAPath))
                            lines[index] = string.Format("{0} ca.crt", CONFIG_ITEM_CA);
                        else
                            lines[index] = CAPath.Contains(" ") ? string.Format("{0} \"{1}\"", CONFIG_ITEM_CA, CAPath) : string.Format("{0} {1}", CONFIG_ITEM_CA, CAPath);
                    }
                    else if (tokens[0] == CONFIG_ITEM_CIPHER && IsKnownValue<CiperTypes>(tokens))
                    {
                        lines[index] = string.Format("{0} {1}", CONFIG_ITEM_CIPHER, GetDescription(Cipher));
                    }
                    else if (tokens[0] == CONFIG_ITEM_COMP_LZO)
                    {
                        // Emptied lines are dropped when writing, as are blank lines already in
                        // the file.
                        if (!IsCompress)
                            lines[index] = string.Empty;
                        else
                            isNeedCompress = false; 
                    }
                    else if (tokens[0] == CONFIG_ITEM_REDIRECT_GATEWAY)
                    {
                        if (!RedirectGateway)
                            lines[index] = string.Empty;
                        else
                            isNeedRedirectG = false;
                    }
                }
                // StreamWriter overwrites the file. Any exception here or earlier makes SaveConfig
                // return false, possibly after part of the file has been written.
                using (var writer = new StreamWriter(configFilePath))
                {
                    foreach (string singleLine in lines)
                    {
                        if (!string.IsNullOrEmpty(singleLine))
                        {
                            // Missing comp-lzo and redirect-gateway lines go just before the
                            // inline <ca> block, since options after it would sit outside the main
                            // option list. With no inline certificate they are added at the end
                            // of the file.
                            if (singleLine.Contains(CONFIG_ITEM_CA_TAG_START) && IsIntegratedCA)
                            {
                                if (isNeedCompress)
                                {
                                    writer.WriteLine(CONFIG_ITEM_COMP_LZO);
                                    isNeedCompress = false;
                                }
                                if (isNeedRedirectG)
                                {
                                    writer.WriteLine(string.Format("{0} def1", CONFIG_ITEM_REDIRECT_GATEWAY));
                                    isNeedRedirectG = false;
                                }
                                // A blank line separates the added options from the certificate
                                // block.
                                writer.WriteLine("");
                            }
                            writer.WriteLine(singleLine);
                        }
                    }
                    // Still set only when the file had no such line and no inline <ca> block took
                    // it.
                    if (isNeedCompress)
                    {
                        writer.WriteLine(CONFIG_ITEM_COMP_LZO);
                    }
                    if (isNeedRedirectG)
                    {
                        writer.WriteLine(string.Format("{0} def1", CONFIG_ITEM_REDIRECT_GATEWAY));
                    }
                }
                var directoryPath = Path.GetDirectoryName(configFilePath);
                var fileName = Path.GetFileName(configFilePath);
                // Renames the file when EntryName no longer matches; EntryName "office" moves
                // C:\vpn\home.ovpn to C:\vpn\office.ovpn. configFilePath is updated so later calls
                // use the new name. If MoveTo throws, the method returns false even though the
                // content was already saved.
                if (fileName != string.Format("{0}.ovpn", EntryName))
                {
                    var fileInfo = new FileInfo(configFilePath);
                    if (fileInfo.Exists)
                    {
                        var newConfigFilePath = string.Format("{0}\\{1}.ovpn", directoryPath, EntryName);
                        fileInfo.MoveTo(newConfigFilePath);
                        configFilePath = newConfigFilePath;
                    }
                }
            } catch(Exception) {
                return false;
            }
            return true;
        }
    }
}
