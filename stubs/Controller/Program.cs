// Stands in for the Wi-Fi controller devices (loco, layout, sound) that the app talks to over
// HTTP. Command-line front end of ControllerHost.
//
// Usage: dotnet run --project stubs/Controller -- SPEC [SPEC...]
//
// SPEC = KIND:ADDRESS:NAME[:FIELD][:key=value...]
//   loco:127.0.0.2:Loco1[:PRODUCT]            a loco; PRODUCT with "WDMI"/"WFD" = DCC, "WUFP" = Wi-Fi DC
//                                             (default LOCO-1)
//   layout:127.0.0.4:Yard:CAPS                a layout controller
//   sound:127.0.0.5:Sounds                    a sound controller (capability 50, three manual
//                                             scheduled sounds: Horn, Bell, Whistle)
//   device:127.0.0.6:Combo:CAPS[:PRODUCT]     one device combining capabilities (discover
//                                             answers with a JSON-array Capability string)
//   CAPS = TYPE/CHANNEL/NAME[,TYPE/CHANNEL/NAME...]; TYPE 21 = loco, 50 = sound, 10, 11, 12, 20,
//   30, 31, 34 = layout types (e.g. 10/1/Switch1,20/2/Light1).
//   ADDRESS must be 127.x.x.x; several joined with '+' are served by the same device
//   (e.g. 127.0.0.2+127.0.0.1, for the flows where the phone joins the device's own access point).
//   Options (key=value, after the fields above):
//     product=TEXT   product string
//     channel=N      loco or sound channel (loco and sound kinds)
//     ssid=TEXT      the device's own access point SSID (default ESP_ + last address byte in hex)
//     apssid=TEXT    the network it is installed on (default none)
//     dcc=N          loco DCC address (settings dcAddr/dccChan and CV1; default 3)
//
// Standard input, one command a line:
//   show             print each device's state as JSON
//   stop ADDRESS     stop serving (requests are refused, as when the device goes away)
//   start ADDRESS    serve again
//   quit
// Every request received is printed on standard output: ADDRESS METHOD PATH BODY.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;

namespace Controller
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: Controller loco:127.0.0.2:Loco1[:PRODUCT] | layout:ADDR:NAME:TYPE/CH/NAME,... | sound:ADDR:NAME | device:ADDR:NAME:CAPS (see Program.cs)");
                return 1;
            }
            object consoleLock = new object();
            using (ControllerHost host = new ControllerHost())
            {
                host.Log = line => { lock (consoleLock) { Console.WriteLine(line); } };
                foreach (string spec in args)
                    AddSpec(host, spec);
                host.Start();
                foreach (ControllerDevice device in host.Devices)
                    Console.WriteLine($"serving {string.Join("+", device.Addresses)} {device.Name} ({device.Product}) ssid {device.SSid}");

                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 0)
                        continue;
                    ControllerDevice target = words.Length > 1 ? host.Find(words[1]) : null;
                    switch (words[0])
                    {
                        case "show":
                            foreach (ControllerDevice device in host.Devices)
                                lock (consoleLock) { Console.WriteLine(device.StateJson().ToString(Formatting.None)); }
                            break;
                        case "stop":
                        case "start":
                            if (target == null)
                            {
                                Console.WriteLine("no device at " + (words.Length > 1 ? words[1] : "?"));
                                break;
                            }
                            if (words[0] == "stop")
                                target.Stop();
                            else
                                target.Start();
                            Console.WriteLine($"{words[0]} {string.Join("+", target.Addresses)}: running={target.IsRunning}");
                            break;
                        case "quit":
                            return 0;
                        default:
                            Console.WriteLine("commands: show | stop ADDRESS | start ADDRESS | quit");
                            break;
                    }
                }
                // Standard input closed: keep serving until the process is ended.
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }

        public static ControllerDevice AddSpec(ControllerHost host, string spec)
        {
            string[] fields = spec.Split(':');
            if (fields.Length < 3)
                throw new ArgumentException("bad device spec: " + spec);
            string kind = fields[0];
            string address = fields[1];
            string name = fields[2];
            List<string> positional = fields.Skip(3).Where(f => !f.Contains('=')).ToList();
            Dictionary<string, string> options = fields.Skip(3).Where(f => f.Contains('='))
                .ToDictionary(f => f.Substring(0, f.IndexOf('=')), f => f.Substring(f.IndexOf('=') + 1));
            options.TryGetValue("product", out string product);
            int channel = options.TryGetValue("channel", out string channelText) ? int.Parse(channelText) : 0;

            ControllerDevice device;
            switch (kind)
            {
                case "loco":
                    device = host.AddLoco(address, name, product ?? positional.FirstOrDefault(), channel);
                    break;
                case "layout":
                    device = host.AddDevice(address, name, product ?? "LAYOUT-1", ParseCapabilities(positional.FirstOrDefault()));
                    break;
                case "sound":
                    device = host.AddSound(address, name, channel);
                    break;
                case "device":
                    device = host.AddDevice(address, name, product ?? positional.Skip(1).FirstOrDefault() ?? "COMBO-1", ParseCapabilities(positional.FirstOrDefault()));
                    break;
                default:
                    throw new ArgumentException("unknown device kind: " + kind);
            }
            if (options.TryGetValue("ssid", out string ssid))
                device.SSid = ssid;
            if (options.TryGetValue("apssid", out string apSsid))
                device.APSSID = apSsid;
            if (options.TryGetValue("dcc", out string dcc))
            {
                device.SetSetting("dcAddr", int.Parse(dcc));
                device.SetCv(1, int.Parse(dcc));
            }
            return device;
        }

        private static IEnumerable<DeviceCapability> ParseCapabilities(string text)
        {
            if (string.IsNullOrEmpty(text))
                throw new ArgumentException("capabilities missing: TYPE/CHANNEL/NAME,...");
            return text.Split(',').Select(c =>
            {
                string[] parts = c.Split('/');
                return new DeviceCapability(int.Parse(parts[0]), parts.Length > 1 ? int.Parse(parts[1]) : 0, parts.Length > 2 ? parts[2] : null);
            }).ToList();
        }
    }
}
