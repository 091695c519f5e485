// Stand-in for the vendor's cloud account and geolocation API (a sign-in service, not available
// here). It signs users in on a plain page and redirects with tokens in the fragment, and answers
// token info, account info, the device list and device packages for the tokens it issued,
// refresh, sign-out, client-credential tokens, device search and the geolocation lookup. It also
// serves the release file the update check reads, naming an installer it serves too.
using Newtonsoft.Json.Linq;
using Stubs.Hosting;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;

namespace CloudService
{
    public class CloudDevice
    {
        public string DeviceId, DeviceName, DomainName, Model;
        public int ExternalPort = 8080, InternalPort = 8080, ExternalSecurePort = 443, InternalSecurePort = 443;
        public bool PackageEnabled;
        /// <summary>Enabled services of the package, for example "QBelt".</summary>
        public List<string> EnabledServices = new List<string>();
    }

    public class CloudAccount
    {
        public string Password, FirstName, LastName, UserId = Guid.NewGuid().ToString("N");
        public List<CloudDevice> Devices = new List<CloudDevice>();
    }

    public class CloudServiceServer : HttpHost
    {
        private const int InvalidAccessToken = 1013001;
        public const string PackageName = "DRAVANIX";

        public Dictionary<string, CloudAccount> Accounts = new Dictionary<string, CloudAccount>();
        /// <summary>Issued access and refresh tokens with their account e-mail ("" for client-credential tokens).</summary>
        public Dictionary<string, string> AccessTokens = new Dictionary<string, string>();
        public Dictionary<string, string> RefreshTokens = new Dictionary<string, string>();
        /// <summary>Known places by IP address: country name, country code, latitude, longitude.</summary>
        public Dictionary<string, Tuple<string, string, double, double>> Locations = new Dictionary<string, Tuple<string, string, double, double>>();
        /// <summary>The version and build number the release file offers.</summary>
        public string ReleaseVersion = "99.0", ReleaseBuild = "0";

        public static void Main(string[] args)
        {
            var cloud = new CloudServiceServer();
            cloud.Accounts["user@example.com"] = new CloudAccount { Password = "password", FirstName = "Test", LastName = "User" };
            cloud.Locations["127.0.0.1"] = Tuple.Create("Local", "ZZ", 0d, 0d);
            if (args.Length > 2)
            {
                cloud.ReleaseVersion = args[1];
                cloud.ReleaseBuild = args[2];
            }
            cloud.Start(args.Length > 0 ? int.Parse(args[0]) : 8443);
            Console.WriteLine("Cloud stand-in on " + cloud.BaseUri + " (user@example.com / password); Enter stops it.");
            Console.ReadLine();
            cloud.Stop();
        }

        /// <summary>Signs in as the browser page does; returns the access and refresh token, or null.</summary>
        public Tuple<string, string> SignIn(string email, string password)
        {
            CloudAccount account;
            if (email == null || !Accounts.TryGetValue(email, out account) || account.Password != password)
                return null;
            return IssueTokens(email);
        }

        private Tuple<string, string> IssueTokens(string owner)
        {
            var tokens = Tuple.Create(NewToken(), NewToken());
            AccessTokens[tokens.Item1] = owner;
            RefreshTokens[tokens.Item2] = owner;
            return tokens;
        }

        protected override void Handle(HttpListenerContext context, string path, NameValueCollection q, string body)
        {
            var post = context.Request.HttpMethod == "POST";
            switch (path)
            {
                case "/oauth/authorize":
                    var tokens = post ? SignIn(q["email"], q["password"]) : null;
                    if (tokens != null)
                        Redirect(context, q["redirect_uri"] + "#access_token=" + tokens.Item1 + "&refresh_token=" + tokens.Item2 + "&token_type=bearer");
                    else
                        Reply(context, 200, "text/html", "<html><body><form method=\"post\">" + (post ? "<p>Wrong e-mail or password.</p>" : "") +
                            "<input name=\"email\"/><input name=\"password\" type=\"password\"/><input type=\"hidden\" name=\"redirect_uri\" value=\"" + WebUtility.HtmlEncode(q["redirect_uri"]) + "\"/><button>Sign in</button></form></body></html>");
                    return;
                case "/SoftwareReleaseS.xml":
                    Reply(context, 200, "text/xml", "<docRoot><utility><application><applicationName>com.zenratec.dravanix</applicationName><platform><platformName>Windows</platformName><software><version>" +
                        ReleaseVersion + "</version><buildNumber>" + ReleaseBuild + "</buildNumber><downloadURL>" + BaseUri + "/DRAVANIXDeviceClient.exe</downloadURL></software></platform></application></utility></docRoot>");
                    return;
                case "/DRAVANIXDeviceClient.exe":
                    Reply(context, 200, "application/octet-stream", "stand-in installer");
                    return;
                case "/oauth/token":
                    Token(context, q);
                    return;
                case "/oauth/signout":
                    var known = q["access_token"] != null && AccessTokens.Remove(q["access_token"]);
                    Json(context, 200, known ? new JObject() : new JObject { { "error", "invalid_token" }, { "error_description", "unknown access token" } });
                    return;
            }
            string owner;
            if (!AccessTokens.TryGetValue(q["access_token"] ?? string.Empty, out owner))
            {
                Json(context, 401, new JObject { { "code", InvalidAccessToken }, { "message", "invalid access token" } });
                return;
            }
            CloudAccount account;
            Accounts.TryGetValue(owner, out account);
            var segments = path.Split('/');
            if (path == "/oauth/tokeninfo" && account != null)
                Json(context, 200, JObject.FromObject(new { scope = "all", expires_in = 3600, client_id = "client", user_id = account.UserId, user = new { id = account.UserId, email = owner, display_name = account.FirstName } }));
            else if (path == "/v1.1/user/me" && account != null)
                Result(context, JObject.FromObject(new { first_name = account.FirstName, last_name = account.LastName, email = owner, user_id = account.UserId }));
            else if (path == "/v1.1/device" && account != null)
            {
                int offset, limit;
                int.TryParse(q["offset"], out offset);
                if (!int.TryParse(q["limit"], out limit)) limit = 100;
                Result(context, new JArray(account.Devices.Skip(offset).Take(limit).Select(Device)));
            }
            else if (path == "/v1.1/device/search")
                Result(context, new JArray(Accounts.Values.SelectMany(a => a.Devices).Where(d => d.DeviceName == q["device_name"]).Select(Device)));
            else if (segments.Length == 5 && segments[2] == "device" && segments[4] == "package" && account != null && account.Devices.Any(d => d.DeviceId == segments[3]))
            {
                var device = account.Devices.First(d => d.DeviceId == segments[3]);
                Result(context, new JArray(JObject.FromObject(new
                {
                    name = PackageName,
                    status = device.PackageEnabled ? "enabled" : "disabled",
                    services = device.EnabledServices.Select(s => new { service_name = s, status = "enabled" })
                })));
            }
            else if (path == "/v1.1/utility/geo/search")
            {
                // Without public_ip, or with an empty one, the caller's own address is looked up.
                var ip = string.IsNullOrEmpty(q["public_ip"]) ? context.Request.RemoteEndPoint.Address.ToString() : q["public_ip"];
                Tuple<string, string, double, double> place;
                if (Locations.TryGetValue(ip, out place))
                    Result(context, JObject.FromObject(new { public_ip = ip, country_name = place.Item1, country_code = place.Item2, latitude = place.Item3, longitude = place.Item4 }));
                else
                    Json(context, 404, new JObject { { "code", 1010404 }, { "message", "no location for " + ip } });
            }
            else
                Json(context, 404, new JObject { { "code", 1010404 }, { "message", "not found" } });
        }

        private void Token(HttpListenerContext context, NameValueCollection q)
        {
            string owner;
            Tuple<string, string> tokens = null;
            if (q["grant_type"] == "refresh_token" && RefreshTokens.TryGetValue(q["refresh_token"] ?? string.Empty, out owner))
            {
                // The old pair stops working once a new one is issued.
                RefreshTokens.Remove(q["refresh_token"]);
                foreach (var old in AccessTokens.Where(t => t.Value == owner).Select(t => t.Key).ToList())
                    AccessTokens.Remove(old);
                tokens = IssueTokens(owner);
            }
            else if (q["grant_type"] == "client_credentials")
                tokens = IssueTokens(string.Empty);
            if (tokens == null)
                Json(context, 400, new JObject { { "error", "invalid_grant" } });
            else
                Json(context, 200, new JObject { { "access_token", tokens.Item1 }, { "refresh_token", tokens.Item2 }, { "token_type", "bearer" } });
        }

        private static JObject Device(CloudDevice d)
        {
            return JObject.FromObject(new
            {
                device_id = d.DeviceId,
                device_name = d.DeviceName,
                domain_name = d.DomainName,
                info = new { host_name = d.DeviceName, model_name = d.Model, fw_model_name = d.Model },
                model_info = new { name = d.Model, fw_model_name = d.Model },
                local_services = new[]
                {
                    new { service_name = "WebAdministration", external_port = d.ExternalPort, internal_port = d.InternalPort, enabled = true },
                    new { service_name = "Secured WebAdministration", external_port = d.ExternalSecurePort, internal_port = d.InternalSecurePort, enabled = true }
                }
            });
        }

        private static void Result(HttpListenerContext context, JToken result)
        {
            Json(context, 200, new JObject { { "code", 0 }, { "message", "OK" }, { "result", result } });
        }

        private static void Json(HttpListenerContext context, int status, JObject reply)
        {
            Reply(context, status, "application/json", reply.ToString());
        }
    }
}
