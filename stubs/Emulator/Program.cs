// The Emulator: plays the phone's part for Battery+. It starts the app as the phone does, shows the
// current page as text and takes the user's touches and the device's values from standard input, one
// command a line. Everything the app makes the phone do is printed as it happens.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows;
using Internet;
using Microsoft.WindowsAzure.MobileServices;
using PhoneHost;

namespace Emulator
{
    public static class Program
    {
        private const string Usage =
            "options: --web DIR  --cloud DIR  --device-id ID  --culture NAME  --uri URI  --answer ok|cancel (repeatable)\n" +
            "commands: show | tap NAME | swipe NAME DX DY | type NAME TEXT | back | answer ok|cancel |\n" +
            "  battery PERCENT [charging | MINUTES-LEFT] | network wifi|cellular|none | bluetooth on|off | location on|off | sensor accel X Y Z |\n" +
            "  sensor compass HEADING ACCURACY | store PRODUCT PRICE | tile URI | wait SECONDS | quit";

        public static int Main(string[] args)
        {
            string web = null, uri = null;
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--web": web = value; i++; break;
                    case "--cloud": MobileServiceClient.DataFolder = Path.GetFullPath(value); i++; break;
                    case "--device-id": Phone.SetDeviceId(value); i++; break;
                    case "--culture": Phone.SetCulture(value); i++; break;
                    case "--uri": uri = value; i++; break;
                    case "--answer": Phone.Answers.Enqueue(value == "cancel" ? MessageBoxResult.Cancel : MessageBoxResult.OK); i++; break;
                    default:
                        Console.Error.WriteLine(Usage);
                        return 2;
                }
            }

            WebServer internet = null;
            if (web != null)
            {
                internet = new WebServer(web) { Log = Console.Out };
                WebRequest.DefaultWebProxy = new WebProxy(internet.ProxyUri);
            }
            else
            {
                // No internet: the app's requests go to a local port where nothing listens.
                var closed = new TcpListener(IPAddress.Loopback, 0);
                closed.Start();
                int port = ((IPEndPoint)closed.LocalEndpoint).Port;
                closed.Stop();
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port + "/");
            }

            Phone.Reported += line => Console.WriteLine(line);
            Run(() => Phone.Launch(typeof(WP8_Battery.App).Assembly, uri));

            string command;
            while ((command = Console.ReadLine()) != null)
            {
                command = command.Trim();
                if (command.Length == 0 || command.StartsWith("#")) continue;
                Console.WriteLine("> " + command);
                if (command == "quit")
                {
                    Run(Phone.Close);
                    break;
                }
                Run(() => Execute(command, uri));
            }
            if (internet != null) internet.Dispose();
            return 0;
        }

        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
            }
        }

        private static void Execute(string command, string startUri)
        {
            string[] words = command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (!Phone.IsRunning && words[0] != "tile")
            {
                Console.WriteLine("error: the app is not running (tile URI starts it)");
                return;
            }
            CultureInfo number = CultureInfo.InvariantCulture;
            switch (words[0])
            {
                case "show":
                    foreach (string line in Phone.Show()) Console.WriteLine(line);
                    break;
                case "tap":
                    Phone.Tap(command.Substring(4).Trim());
                    break;
                case "swipe":
                    Phone.Swipe(words[1], double.Parse(words[2], number), double.Parse(words[3], number));
                    break;
                case "type":
                    Phone.Type(words[1], words.Length > 2 ? command.Substring(command.IndexOf(words[1], 4) + words[1].Length).Trim() : "");
                    break;
                case "back":
                    Phone.Back();
                    break;
                case "answer":
                    Phone.Answers.Enqueue(words[1] == "cancel" ? MessageBoxResult.Cancel : MessageBoxResult.OK);
                    break;
                case "battery":
                    bool charging = words.Length > 2 && words[2] == "charging";
                    double minutes = words.Length > 2 && !charging ? double.Parse(words[2], number) : 600;
                    Phone.SetBattery(int.Parse(words[1], number), charging, TimeSpan.FromMinutes(minutes));
                    break;
                case "network":
                    Phone.SetNetwork(words[1]);
                    break;
                case "bluetooth":
                    Phone.SetBluetooth(words[1] == "on");
                    break;
                case "location":
                    Phone.SetLocation(words[1] == "on");
                    break;
                case "sensor":
                    if (words[1] == "accel") Phone.Accelerometer(double.Parse(words[2], number), double.Parse(words[3], number), double.Parse(words[4], number));
                    else Phone.Compass(double.Parse(words[2], number), double.Parse(words[3], number));
                    break;
                case "store":
                    Phone.ListProduct(words[1], words[2]);
                    break;
                case "tile":
                    if (Phone.IsRunning) Phone.OpenTile(words[1]);
                    else Phone.Launch(typeof(WP8_Battery.App).Assembly, words[1]);
                    break;
                case "wait":
                    Phone.Wait(TimeSpan.FromSeconds(double.Parse(words[1], number)));
                    break;
                default:
                    Console.WriteLine("error: unknown command. " + Usage);
                    break;
            }
        }
    }
}
