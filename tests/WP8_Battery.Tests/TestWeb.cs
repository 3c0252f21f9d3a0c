using System;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;
using Internet;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WP8_Battery.Tests
{
    /// <summary>The internet of one test: files it serves at HOST/PATH, reached through the proxy setting.</summary>
    public sealed class TestWeb : IDisposable
    {
        public string Folder { get; private set; }
        public WebServer Server { get; private set; }

        public TestWeb()
        {
            // A new GUID folder for each test keeps one test's served files away from the next.
            Folder = Path.Combine(Path.GetTempPath(), "battery-web-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Server = new WebServer(Folder);
            // Every WebRequest now goes through this server, which answers from Folder.
            WebRequest.DefaultWebProxy = new WebProxy(Server.ProxyUri);
        }

        public void Serve(string address, string content)
        {
            Serve(address, Encoding.UTF8.GetBytes(content));
        }

        /// <summary>Serves bytes as a server sends them (a text has no byte-order mark).</summary>
        public void Serve(string address, byte[] content)
        {
            var uri = new Uri(address);
            string file = Path.Combine(Folder, uri.Host, uri.AbsolutePath.TrimStart('/'));
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, content);
        }

        /// <summary>Pumps the UI thread until the condition holds (false after ten seconds).</summary>
        public static bool PumpUntil(Func<bool> condition)
        {
            return Deployment.Current.Dispatcher.RunUntil(condition, TimeSpan.FromSeconds(10));
        }

        public void Dispose()
        {
            Server.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
