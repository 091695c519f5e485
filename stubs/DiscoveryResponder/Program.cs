// Runs the discovery responder by hand: DiscoveryResponder.exe [address] name,model,displayModel,mac,httpPort,httpsPort ...
using System;
using System.Linq;
using System.Net;

namespace DiscoveryResponder
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            IPAddress address;
            if (args.Length > 0 && IPAddress.TryParse(args[0], out address))
            {
                args = args.Skip(1).ToArray();
            }
            else
            {
                address = IPAddress.Loopback;
            }

            var devices = args.Select(arg => arg.Split(',')).Select(f => new NASDevice
            {
                Name = f[0],
                Model = f[1],
                DisplayModel = f[2],
                MACAddress = f[3],
                HttpPort = int.Parse(f[4]),
                HttpsPort = int.Parse(f[5])
            }).ToArray();

            using (new Responder(address, devices))
            {
                Console.WriteLine("Answering discovery on {0}:{1} for {2} NAS; Enter stops.", address, Responder.Port, devices.Length);
                Console.ReadLine();
            }
        }
    }
}
