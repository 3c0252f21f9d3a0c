using System;
using System.IO.IsolatedStorage;
using System.IO;
using System.Windows;
using Microsoft.WindowsAzure.MobileServices;
using PhoneHost;

namespace WP8_Battery.Tests
{
    /// <summary>A new phone for one test: empty storage, English, the default device values, its own internet.</summary>
    public sealed class TestPhone : IDisposable
    {
        public TestWeb Web { get; private set; }

        /// <summary>The mobile service's tables, as JSON files.</summary>
        public string Cloud { get; private set; }

        public TestPhone()
        {
            Web = new TestWeb();
            // The cloud lives inside the web folder, so disposing the web deletes the service's
            // tables too.
            Cloud = Path.Combine(Web.Folder, "cloud");
            // Set before anything launches, so the service client reads and writes this test's
            // tables.
            MobileServiceClient.DataFolder = Cloud;
            WipeStorage();
            Phone.SetCulture("en-US");
            Phone.SetNetwork("wifi");
            Phone.SetBattery(80, false, TimeSpan.FromHours(10));
            Phone.Reset();
        }

        public Application Launch(string uri = null)
        {
            return Phone.Launch(typeof(App).Assembly, uri);
        }

        /// <summary>The app is closed by the user and started again, as a new process.</summary>
        public Application Restart(string uri = null)
        {
            Phone.Close();
            return Launch(uri);
        }

        /// <summary>Another phone, with its own storage and device id, on the same internet and mobile service.</summary>
        public void SwitchTo(string deviceId)
        {
            // Close before wiping storage. Cloud is kept, so members made on earlier devices can
            // still be found.
            Phone.Close();
            WipeStorage();
            Phone.SetDeviceId(deviceId);
        }

        private static void WipeStorage()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                store.Remove();
        }

        public void Dispose()
        {
            Phone.Close();
            // Phone is shared by every test, so culture and device id go back to their defaults
            // for the next one.
            Phone.SetCulture("en-US");
            Phone.SetDeviceId("battery-plus-phone");
            Web.Dispose();
            WipeStorage();
        }
    }
}
