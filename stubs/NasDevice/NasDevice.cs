// Stand-in for the NAS device's web API (a device, not available here). It answers the sign-in
// CGIs (with 2-step verification and an optional redirect), the package, surrounding-scan,
// sysinfo and file CGIs (text/xml and JSON) and the dravanix privilege, config, provider, misc
// and connection calls (JSON), keeping what they change: accounts, sessions (which can expire:
// error 39), the service package, VPN servers, tunnels and privileges.
using Newtonsoft.Json.Linq;
using Stubs.Hosting;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace NasDevice
{
    public class NasAccount
    {
        public string Password;
        public bool IsAdmin;
        /// <summary>Code of the authenticator app; null when 2-step verification is off.</summary>
        public string TwoStepCode;
        public string SecurityQuestion;
        public string SecurityAnswer;
        /// <summary>Bits of the VPN servers (1 PPTP, 2 L2TP, 4 OpenVPN, 16 QBelt) the account may use.</summary>
        public int Privilege;
        public int EmergencyTries;
        public int MailsSent;
    }

    public class SurroundingNas
    {
        public string Name, Ip, Model;
        public int Port, SecurePort;
    }

    public class ProviderServer
    {
        public string Hostname, Name, CountryCode, Region;
        public double Latitude, Longitude;
    }

    public class NasDeviceServer : HttpHost
    {
        private const int EmergencyTryLimit = 5;
        private const int TunnelTypes = 0xFF00;

        public string HostName = "NAS-STANDIN";
        public string ModelName = "DX-100";
        public Dictionary<string, NasAccount> Accounts = new Dictionary<string, NasAccount>();
        /// <summary>Session id to account name; cleared by ExpireSessions.</summary>
        public Dictionary<string, string> Sessions = new Dictionary<string, string>();
        public Dictionary<string, string> Qtokens = new Dictionary<string, string>();
        /// <summary>When set, authLogin.cgi answers with a redirect here (for example to HTTPS).</summary>
        public string RedirectTo;

        public string PackageName = "DRAVANIX";
        /// <summary>missing, complete (after install); enabled by the install or by enable.</summary>
        public string PackageStatus = "missing";
        public bool PackageEnabled;
        public string PackageVersion = "2.1.0";

        /// <summary>VPN server settings and tunnels, each with its "type" bit; tunnels also hold an "index".</summary>
        public List<JObject> VpnServers = new List<JObject>();
        public List<JObject> Tunnels = new List<JObject>();
        private int nextTunnelIndex = 1;

        public List<SurroundingNas> Surrounding = new List<SurroundingNas>();
        public List<string> SharedFolders = new List<string>();
        public string ProviderUser, ProviderPassword;
        public List<ProviderServer> ProviderServers = new List<ProviderServer>();
        public int ProviderUdpPort = 1194;
        /// <summary>Temporary connection keys by device MAC address.</summary>
        public Dictionary<string, string> TemporaryAccounts = new Dictionary<string, string>();

        public NasDeviceServer()
        {
            foreach (var type in new[] { 1, 2, 4, 16 })
            {
                // The servers only hold settings: enabling one through config/modify flips its
                // enable flag, and this stub starts no VPN service.
                VpnServers.Add(new JObject { { "type", type }, { "enable", false }, { "auth", 2 }, { "enc", 1 }, { "psk", "" }, { "port", type == 4 ? 1194 : 0 }, { "compress", true }, { "gateway", true } });
            }
        }

        /// <summary>Every session times out: the next call with an old id gets error 39.</summary>
        public void ExpireSessions()
        {
            Sessions.Clear();
        }

        public static void Main(string[] args)
        {
            var nas = new NasDeviceServer();
            nas.Accounts["admin"] = new NasAccount { Password = args.Length > 1 ? args[1] : "admin", IsAdmin = true };
            nas.SharedFolders.AddRange(new[] { "Public", "Multimedia" });
            nas.Start(args.Length > 0 ? int.Parse(args[0]) : 8080);
            Console.WriteLine("NAS stand-in on " + nas.BaseUri + " (user admin); Enter stops it.");
            Console.ReadLine();
            nas.Stop();
        }

        protected override void Handle(HttpListenerContext context, string path, NameValueCollection q, string body)
        {
            string user;
            Sessions.TryGetValue(q["sid"] ?? string.Empty, out user);
            switch (path)
            {
                case "/cgi-bin/authLogin.cgi":
                    if (RedirectTo != null)
                        Redirect(context, RedirectTo);
                    else
                        Xml(context, SignIn(q));
                    return;
                case "/cgi-bin/authLogout.cgi":
                    Sessions.Remove(q["sid"] ?? string.Empty);
                    Xml(context, new object[] { new XElement("ts", DateTimeOffset.UtcNow.ToUnixTimeSeconds()) });
                    return;
            }
            if (path.StartsWith("/cgi-bin/"))
            {
                Xml(context, user == null ? new object[] { new XElement("authPassed", 0) } : Cgi(path, q, user));
                return;
            }
            if (path == "/dravanix/config/download" && user != null)
            {
                // The client profile of the NAS's OpenVPN server, for the address the client used.
                var server = VpnServers.First(s => (int)s["type"] == 4);
                // Only the host the request came to, the stored port and the compress flag reach
                // this profile; this stub adds no keys or certificates.
                Reply(context, 200, "application/octet-stream", string.Format("client\ndev tun\nproto udp\nremote {0} {1}\nauth-user-pass\n{2}", context.Request.Url.Host, server["port"], (bool)server["compress"] ? "comp-lzo\n" : ""));
                return;
            }
            JToken data = null;
            int error = user == null ? 39 : Dravanix(path, q, user, body, out data);
            var reply = new JObject { { "error", error } };
            if (error == 0 && data != null)
                reply["data"] = data;
            Reply(context, 200, "application/json", reply.ToString());
        }

        #region CGI

        private object[] SignIn(NameValueCollection q)
        {
            var sid = q["sid"];
            if (sid != null && q["user"] == null)
            {
                string owner;
                return Sessions.TryGetValue(sid, out owner)
                    ? new object[] { new XElement("authPassed", 1), new XElement("username", owner), new XElement("hostname", HostName), new XElement("isAdmin", Accounts[owner].IsAdmin ? 1 : 0) }
                    : new object[] { new XElement("authPassed", 0) };
            }
            var name = q["user"] ?? string.Empty;
            NasAccount account;
            if (!Accounts.TryGetValue(name, out account) || DecodePassword(q["pwd"]) != account.Password)
                return new object[] { new XElement("authPassed", 0), new XElement("errorValue", -1) };
            var tries = new object[] { new XElement("emergency_try_count", account.EmergencyTries), new XElement("emergency_try_limit", EmergencyTryLimit) };
            if (q["get_question"] == "1")
                return new object[] { new XElement("security_question_no", 0), new XElement("system_question_text", account.SecurityQuestion) }.Concat(tries).ToArray();
            if (q["send_mail"] == "1")
            {
                // No mail is sent in this stub; only the MailsSent count rises.
                account.MailsSent++;
                return new object[] { new XElement("send_result", 1) }.Concat(tries).ToArray();
            }
            if (account.TwoStepCode != null && !(q["qtoken"] != null && Qtokens.ContainsKey(q["qtoken"]) && Qtokens[q["qtoken"]] == name))
            {
                var code = q["security_code"];
                var expected = q["security_answer"] == "1" ? account.SecurityAnswer : account.TwoStepCode;
                if (code == null || account.EmergencyTries >= EmergencyTryLimit || code != expected)
                {
                    if (code != null)
                        account.EmergencyTries++;
                    var need = new object[] { new XElement("authPassed", 0), new XElement("need_2sv", 1), new XElement("lost_phone", 0),
                        new XElement("emergency_try_count", account.EmergencyTries), new XElement("emergency_try_limit", EmergencyTryLimit) };
                    return need;
                }
                account.EmergencyTries = 0;
            }
            var newSid = NewToken().Substring(0, 8);
            Sessions[newSid] = name;
            var reply = new List<object> { new XElement("authPassed", 1), new XElement("authSid", newSid), new XElement("isAdmin", account.IsAdmin ? 1 : 0), new XElement("username", name),
                new XElement("model", new XElement("modelName", ModelName), new XElement("displayModelName", ModelName)) };
            if (q["remme"] == "1")
            {
                var qtoken = NewToken();
                Qtokens[qtoken] = name;
                reply.Add(new XElement("qtoken", qtoken));
            }
            return reply.ToArray();
        }

        private object[] Cgi(string path, NameValueCollection q, string user)
        {
            var passed = new XElement("authPassed", 1);
            switch (path + "|" + q["subfunc"] + q["func"])
            {
                case "/cgi-bin/application/appRequest.cgi|qpkg":
                    if (q["qname"] != PackageName)
                        return new object[] { passed, new XElement("result", -1) };
                    if (q["apply"] != "status" && !Accounts[user].IsAdmin)
                        return new object[] { new XElement("authPassed", 0) };
                    // An install only sets PackageStatus and PackageEnabled; this stub fetches and
                    // installs nothing.
                    if (q["apply"] == "install")
                    {
                        // The device enables a package it installs (the client then asks no more).
                        PackageStatus = "complete";
                        PackageEnabled = true;
                        return new object[] { passed, new XElement("result", 0) };
                    }
                    if (q["apply"] == "enable" && PackageStatus == "complete")
                        PackageEnabled = true;
                    return new object[] { passed, new XElement("func", new XElement("name", "qpkg"), new XElement("ownContent", new XElement("qItem", new XElement("name", PackageName),
                        new XElement("attr", new XElement("status", PackageStatus), new XElement("enable", PackageEnabled ? "TRUE" : "FALSE"), new XElement("version", PackageStatus == "complete" ? PackageVersion : ""))))) };
                case "/cgi-bin/sys/sysRequest.cgi|surrounding_nas":
                    // Reports only the entries placed in Surrounding; this stub scans no network.
                    return new object[] { passed, new XElement("func", new XElement("name", "surrounding_nas"), new XElement("ownContent", new XElement("nasTotal", Surrounding.Count),
                        Surrounding.Select(n => new XElement("nas", new XElement("name", n.Name), new XElement("ip", n.Ip), new XElement("port", n.Port), new XElement("aPort", n.SecurePort), new XElement("modelName", n.Model), new XElement("displayModelName", n.Model))))) };
                case "/cgi-bin/sysinfoReq.cgi|":
                    // Installed packages are the applications the NAS lists.
                    return new object[] { new XElement("status", 1), new XElement("hostname", HostName), new XElement("apps", PackageStatus != "complete" ? null :
                        new XElement("App", new XElement("id", PackageName), new XElement("name", PackageName), new XElement("l", PackageName), new XElement("display", 1), new XElement("url", "/" + PackageName.ToLower() + "/"))) };
            }
            return new object[] { passed, new XElement("result", -1) };
        }

        private static string DecodePassword(string encoded)
        {
            try { return Encoding.UTF8.GetString(Convert.FromBase64String((encoded ?? string.Empty).Replace(' ', '+'))); }
            catch (FormatException) { return null; }
        }

        private void Xml(HttpListenerContext context, object[] content)
        {
            var document = new XElement("QDocRoot", new XAttribute("version", "1.0"), content);
            Reply(context, 200, "text/xml", document.ToString());
        }

        #endregion CGI

        #region dravanix API

        private int Dravanix(string path, NameValueCollection q, string user, string body, out JToken data)
        {
            data = null;
            int type;
            int.TryParse(q["type"], out type);
            var admin = Accounts[user].IsAdmin;
            switch (path)
            {
                case "/dravanix/privilege/get":
                    data = new JObject(Accounts.Select(a => new JProperty(a.Key, a.Value.Privilege)));
                    return 0;
                case "/dravanix/privilege/set":
                    if (!admin) return 41;
                    foreach (var entry in q.GetValues("user[]") ?? new string[0])
                    {
                        var parts = entry.Split('|');
                        NasAccount account;
                        if (parts.Length != 2 || !Accounts.TryGetValue(parts[0], out account)) return 9;
                        account.Privilege = int.Parse(parts[1]);
                    }
                    return 0;
                case "/dravanix/config/show":
                    data = new JArray(VpnServers.Concat(Tunnels).Where(c => ((int)c["type"] & type) != 0));
                    return 0;
                case "/dravanix/config/modify":
                    if (!admin) return 41;
                    var server = VpnServers.FirstOrDefault(s => (int)s["type"] == type);
                    if (server != null)
                    {
                        server["enable"] = q["enable"] == "1";
                        data = new JArray(server);
                        return 0;
                    }
                    return SaveTunnel(Tunnels.FirstOrDefault(t => (string)t["index"] == q["index"] && (int)t["type"] == type), q, type, out data);
                case "/dravanix/config/add":
                    if (!admin) return 41;
                    return SaveTunnel(new JObject(), q, type, out data);
                case "/dravanix/config/connect":
                case "/dravanix/config/disconnect":
                case "/dravanix/config/remove":
                    var tunnel = Tunnels.FirstOrDefault(t => (string)t["index"] == q["index"] && (int)t["type"] == type);
                    if (tunnel == null) return 30;
                    // Connect and disconnect only set status to 1 or 0; this stub opens and closes
                    // no tunnel.
                    if (path.EndsWith("remove"))
                        Tunnels.Remove(tunnel);
                    else
                        tunnel["status"] = path == "/dravanix/config/connect" ? 1 : 0;
                    data = tunnel;
                    return 0;
                case "/dravanix/config/check":
                case "/dravanix/config/import":
                    return OpenVpnProfile(path, q, body, out data);
                case "/dravanix/provider/goldenfrog":
                    // The name and password are checked against ProviderUser and ProviderPassword,
                    // and the answer comes from ProviderServers; this stub makes no call to the
                    // provider.
                    if (q["username"] != ProviderUser || q["password"] != ProviderPassword) return 17;
                    data = JObject.FromObject(new
                    {
                        servers = ProviderServers.Select(s => new { hostname = s.Hostname, name = s.Name, country_code = s.CountryCode, region = s.Region, latitude = s.Latitude, longitude = s.Longitude }),
                        openvpn = new { udp = new[] { new[] { ProviderUdpPort } } }
                    });
                    return 0;
                case "/dravanix/misc/ping":
                    data = new JObject { { q["host"] ?? string.Empty, Ping(q["host"]) } };
                    return 0;
                case "/dravanix/misc/dns":
                    IPAddress address;
                    // No name is looked up here: only text that parses as an IP address gets
                    // status true, so any host name gets an empty object.
                    data = IPAddress.TryParse(q["host"], out address) ? new JObject { { "status", true } } : new JObject();
                    return 0;
                case "/dravanix/misc/nic":
                    // These are the network interfaces of the machine running this stub, followed
                    // by the stored tunnels.
                    var interfaces = NetworkInterface.GetAllNetworkInterfaces().Select(n => new JObject { { "ifname", n.Name }, { "display_name", n.Description }, { "interface_type", n.NetworkInterfaceType.ToString() } })
                        .Concat(Tunnels.Select(t => new JObject { { "index", t["index"] }, { "name", t["profile"] }, { "type", t["type"] }, { "metadata", t["metadata"] } }));
                    data = new JObject { { "interface", new JArray(interfaces) } };
                    return 0;
                case "/dravanix/connection/temporary":
                    if (string.IsNullOrEmpty(q["mac"])) return 36;
                    data = TemporaryAccounts[q["mac"]] = NewToken();
                    return 0;
            }
            return 35;
        }

        /// <summary>Adds (tunnel without index) or edits a tunnel from the request's fields.</summary>
        private int SaveTunnel(JObject tunnel, NameValueCollection q, int type, out JToken data)
        {
            data = null;
            if (tunnel == null) return 30;
            if ((type & TunnelTypes) == 0) return 3;
            if (string.IsNullOrEmpty(q["name"])) return 13;
            if (string.IsNullOrEmpty(q["host"])) return 11;
            if (Tunnels.Any(t => t != tunnel && (string)t["profile"] == q["name"])) return 6;
            if (tunnel["index"] == null)
            {
                tunnel["index"] = nextTunnelIndex++;
                tunnel["status"] = 0;
                Tunnels.Add(tunnel);
            }
            tunnel["type"] = type;
            tunnel["profile"] = q["name"];
            tunnel["server_ip"] = q["host"];
            foreach (var key in new[] { "user", "pass", "psk", "metadata" })
                tunnel[key] = q[key];
            // The numbers the tunnel holds, 0 where none was sent.
            foreach (var key in new[] { "auth", "enc", "mask", "port" })
            {
                int number;
                tunnel[key] = int.TryParse(q[key], out number) ? number : 0;
            }
            foreach (var key in new[] { "share", "reconnect", "gateway" })
                tunnel[key] = q[key] == "1";
            data = tunnel;
            return 0;
        }

        private int OpenVpnProfile(string path, NameValueCollection q, string body, out JToken data)
        {
            data = null;
            var remote = Regex.Match(body, @"^\s*remote\s+(\S+)(?:\s+(\d+))?", RegexOptions.Multiline);
            if (!remote.Success) return 23;
            var port = remote.Groups[2].Success ? int.Parse(remote.Groups[2].Value) : 1194;
            var proto = Regex.Match(body, @"^\s*proto\s+(\S+)", RegexOptions.Multiline);
            if (path.EndsWith("check"))
            {
                // Reads only the remote, proto, auth-user-pass and comp-lzo lines; files is always
                // an empty object in this stub, whatever the profile embeds.
                data = new JObject { { "server_ip", remote.Groups[1].Value }, { "port", port }, { "proto", proto.Success ? proto.Groups[1].Value : "udp" },
                    { "auth_user_pass", Regex.IsMatch(body, @"^\s*auth-user-pass", RegexOptions.Multiline) }, { "compress", Regex.IsMatch(body, @"^\s*comp-lzo", RegexOptions.Multiline) }, { "files", new JObject() } };
                return 0;
            }
            var fields = new NameValueCollection(q) { { "host", remote.Groups[1].Value }, { "port", port.ToString() } };
            JToken tunnel;
            var error = SaveTunnel(new JObject(), fields, 1024, out tunnel);
            if (error == 0)
            {
                tunnel["proto"] = proto.Success ? proto.Groups[1].Value : "udp";
                data = tunnel;
            }
            return error;
        }

        /// <summary>Round trip in ms to the host, -1 when it does not answer.</summary>
        private static long Ping(string host)
        {
            try
            {
                // The round trip is measured from the machine running this stub, not from a NAS.
                var reply = new Ping().Send(host, 1000);
                return reply.Status == IPStatus.Success ? reply.RoundtripTime : -1;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        #endregion dravanix API
    }
}
