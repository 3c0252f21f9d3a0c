using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Phone.Tasks;

namespace TelvoVan.Models
{
    /// <summary>
    /// This class encapsulates all network related actions (communication with Ad Service).
    /// </summary>
    class NetworkManager
    {
        /// <summary>
        /// Gets or sets TelvoVan App ID used to identify app showing ads.
        /// </summary>
        public string AppId { get; set; }

        /// <summary>
        /// Gets or sets a vlaue indicating whether the network manager returns test ads or not.
        /// </summary>
        public bool IsTest { get; set; }

        /// <summary>
        /// Gets or sets a domain with the Ad Service.
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// Gets or sets a domain with the Image Service.
        /// </summary>
        public string ImageHost { get; set; }

        /// <summary>
        /// Gets or sets the port for web service communication.
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Holds the value passed to the constructor. The request queries send
        /// InstallationInfo.ControlVersion, not this property.
        /// </summary>
        public string ControlVersion { get; set; }

        /// <summary>
        /// Gets or sets a unique ID assigned for every TelvoVan host installation.
        /// </summary>
        public string InstallationId { get; set; }

        /// <summary>
        /// Must be set before any request URI is built. Every builder reads it without a null
        /// check, and all device and app fields in the queries come from it.
        /// </summary>
        public InstallationInfo InstallationInfo { get; set; }

        /// <summary>
        /// An event raised when a new ad has been downloaded.
        /// </summary>
        public event EventHandler<AdLoadedEventArgs> AdLoaded;

        /// <summary>
        /// An event raised when a new ad loading error occures.
        /// </summary>
        public event EventHandler<AdLoadingErrorEventArgs> AdLoadingError;

        /// <summary>
        /// An event raised when a previous ad click has been successfully reported.
        /// </summary>
        public event EventHandler<EventArgs> ClickLogCompleted;

        /// <summary>
        /// An event raised when an ad image has been successfully downloaded.
        /// </summary>
        public event EventHandler<ImageLoadedEventArgs> ImageLoaded;

        /// <summary>
        /// An event raised when a previous installation has been successfully reported.
        /// </summary>
        public event EventHandler<EventArgs> InstallationLogCompleted;

        /// <summary>
        /// An event raised when an ad impression has been successfully reported.
        /// </summary>
        public event EventHandler<EventArgs> AdImpressionLogCompleted;

        /// <summary>
        /// The internal field for some kind of bug fix - prevents multible execution of click actions.
        /// </summary>
        private bool clickLoggingInProgress;

        /// <summary>
        /// The internal field for some kind of bug fix - prevents multible execution of click actions.
        /// </summary>
        private DateTime lastClickHandled = DateTime.MinValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkManager"/> class.
        /// </summary>
        /// <param name="controlVersion">Version of the Ad control</param>
        public NetworkManager(string controlVersion)
        {
            ControlVersion = controlVersion;

            // Default settings
            IsTest = false;
            // The defaults point at the production hosts over plain HTTP on port 80. Callers may
            // override Host, ImageHost and Port before the first request.
            Host = "s.adservice.example";
            ImageHost = "files.adservice.example";
            Port = 80;
        }

        /// <summary>
        /// Builds the GetAd request. The fields from hostAppId through scaleFactor appear in the
        /// same order in every Serve2 request built by this class.
        /// </summary>
        private Uri GetAdRequestUri()
        {
            UriBuilder uriBuilder = new UriBuilder("http", Host, Port);
            uriBuilder.Path = "Serve2/GetAd";

            QueryStringBuilder qs = new QueryStringBuilder();
            qs.AddArgument("hostAppId", InstallationInfo.HostAppId);
            qs.AddArgument("installationId", InstallationInfo.InstallationId);
            qs.AddArgument("controlVersion", InstallationInfo.ControlVersion);
            qs.AddArgument("isTest", IsTest.ToString());
            qs.AddArgument("deviceManufacturer", InstallationInfo.DeviceManufacturer);
            qs.AddArgument("deviceName", InstallationInfo.DeviceName);
            qs.AddArgument("deviceFirmwareVersion", InstallationInfo.DeviceFirmwareVersion);
            qs.AddArgument("deviceHardwareVersion", InstallationInfo.DeviceHardwareVersion);
            qs.AddArgument("osPlatform", InstallationInfo.OSPlatform);
            qs.AddArgument("osVersion", InstallationInfo.OSVersion);
            qs.AddArgument("devPlatform", InstallationInfo.DevPlatform);
            qs.AddArgument("deviceId", InstallationInfo.DeviceId);
            qs.AddArgument("userId", InstallationInfo.UserId);
            qs.AddArgument("culture", InstallationInfo.Culture);
            qs.AddArgument("uiCulture", InstallationInfo.UICulture);
            qs.AddArgument("mobileOperator", InstallationInfo.MobileOperator);
            qs.AddArgument("connectionType", InstallationInfo.ConnectionType);
            qs.AddArgument("scaleFactor", InstallationInfo.ScaleFactor.ToString());
            // The value only has to differ between requests so that cached responses are not
            // reused. It may be negative once the tick counter wraps.
            qs.AddArgument("nocache", Environment.TickCount.ToString());

            // Optional parameters
            try
            {
                if (InstallationInfo.ScreenWidth != null)
                {
                    qs.AddArgument("screenWidth", InstallationInfo.ScreenWidth.Value.ToString());
                }
                if (InstallationInfo.ScreenHeight != null)
                {
                    qs.AddArgument("screenHeight", InstallationInfo.ScreenHeight.ToString());
                }
                if (InstallationInfo.DPI != null)
                {
                    // The invariant culture keeps "." as the decimal separator on every device
                    // locale. For example, a DPI of 264.5 is sent as "264.50", never "264,50". The
                    // screen diagonal below uses one decimal, so 4.3 becomes "4.3".
                    qs.AddArgument("DPI", InstallationInfo.DPI.Value.ToString("0.00", CultureInfo.InvariantCulture));
                }
                if (InstallationInfo.ScreenDiagonal != null)
                {
                    qs.AddArgument("screenDiagonal", InstallationInfo.ScreenDiagonal.Value.ToString("0.0", CultureInfo.InvariantCulture));
                }
            }
            catch
            {
                // There was some kind of minimal error on sending these parameters, decided not to make a bigger deal.
            }

            uriBuilder.Query = qs.ToString();
            return uriBuilder.Uri;
        }

        /// <summary>
        /// Returns SHA-1 of the UTF-8 bytes as lowercase hex, two digits per byte, so the result is
        /// always 40 characters. A byte 0x0A becomes "0a", not "a".
        /// </summary>
        private string GenerateHash(string value)
        {
            UTF8Encoding encoder = new UTF8Encoding();
            byte[] bytes = encoder.GetBytes(value);

            SHA1Managed sha1 = new SHA1Managed();
            string result = "";
            byte[] hash = sha1.ComputeHash(bytes);

            foreach (byte temp in hash)
            {
                result += string.Format("{0:x2}", temp);
            }
            return result;
        }

        /// <summary>
        /// Adds adType, hash, textAdId and time from the displayed ad to the common fields, so the
        /// server can tie the impression to that ad.
        /// </summary>
        private Uri GetLogAdImpressionUri(TextAdInfo ad)
        {
            UriBuilder uriBuilder = new UriBuilder("http", Host, Port);
            uriBuilder.Path = "Serve2/LogAdImpression";

            QueryStringBuilder qs = new QueryStringBuilder();
            qs.AddArgument("hostAppId", InstallationInfo.HostAppId);
            qs.AddArgument("installationId", InstallationInfo.InstallationId);
            qs.AddArgument("controlVersion", InstallationInfo.ControlVersion);
            qs.AddArgument("isTest", IsTest.ToString());
            qs.AddArgument("deviceManufacturer", InstallationInfo.DeviceManufacturer);
            qs.AddArgument("deviceName", InstallationInfo.DeviceName);
            qs.AddArgument("deviceFirmwareVersion", InstallationInfo.DeviceFirmwareVersion);
            qs.AddArgument("deviceHardwareVersion", InstallationInfo.DeviceHardwareVersion);
            qs.AddArgument("osPlatform", InstallationInfo.OSPlatform);
            qs.AddArgument("osVersion", InstallationInfo.OSVersion);
            qs.AddArgument("devPlatform", InstallationInfo.DevPlatform);
            qs.AddArgument("deviceId", InstallationInfo.DeviceId);
            qs.AddArgument("userId", InstallationInfo.UserId);
            qs.AddArgument("culture", InstallationInfo.Culture);
            qs.AddArgument("uiCulture", InstallationInfo.UICulture);
            qs.AddArgument("mobileOperator", InstallationInfo.MobileOperator);
            qs.AddArgument("connectionType", InstallationInfo.ConnectionType);
            qs.AddArgument("scaleFactor", InstallationInfo.ScaleFactor.ToString());
            qs.AddArgument("adType", ad.AdType);
            // The server receives SHA-1 of ad.Hash followed directly by the installation ID, with
            // no separator. Changing the order or adding a separator changes every hash sent.
            qs.AddArgument("hash", GenerateHash(String.Format("{0}{1}", ad.Hash, InstallationInfo.InstallationId)));
            qs.AddArgument("textAdId", ad.TextAdId.ToString());
            qs.AddArgument("time", ad.Time.ToString());
            qs.AddArgument("nocache", Environment.TickCount.ToString());

            // Optional parameters
            try
            {
                if (InstallationInfo.ScreenWidth != null)
                {
                    qs.AddArgument("screenWidth", InstallationInfo.ScreenWidth.Value.ToString());
                }
                if (InstallationInfo.ScreenHeight != null)
                {
                    qs.AddArgument("screenHeight", InstallationInfo.ScreenHeight.ToString());
                }
                if (InstallationInfo.DPI != null)
                {
                    qs.AddArgument("DPI", InstallationInfo.DPI.Value.ToString("0.00", CultureInfo.InvariantCulture));
                }
                if (InstallationInfo.ScreenDiagonal != null)
                {
                    qs.AddArgument("screenDiagonal", InstallationInfo.ScreenDiagonal.Value.ToString("0.0", CultureInfo.InvariantCulture));
                }
            }
            catch
            {
                // There was some kind of minimal error on sending these parameters, decided not to make a bigger deal.
            }

            uriBuilder.Query = qs.ToString();
            return uriBuilder.Uri;
        }

        /// <summary>
        /// Shared by LogPreviousClick and DisplayWebPage, so both send identical click fields.
        /// </summary>
        private Uri GetClickLogRequestUri(int adId, string clickedAdType)
        {
            UriBuilder uriBuilder = new UriBuilder("http", Host, Port);
            uriBuilder.Path = "Serve2/LogAdClick";

            QueryStringBuilder qs = new QueryStringBuilder();
            qs.AddArgument("hostAppId", InstallationInfo.HostAppId);
            qs.AddArgument("installationId", InstallationInfo.InstallationId);
            qs.AddArgument("controlVersion", InstallationInfo.ControlVersion);
            qs.AddArgument("isTest", IsTest.ToString());
            qs.AddArgument("deviceManufacturer", InstallationInfo.DeviceManufacturer);
            qs.AddArgument("deviceName", InstallationInfo.DeviceName);
            qs.AddArgument("deviceFirmwareVersion", InstallationInfo.DeviceFirmwareVersion);
            qs.AddArgument("deviceHardwareVersion", InstallationInfo.DeviceHardwareVersion);
            qs.AddArgument("osPlatform", InstallationInfo.OSPlatform);
            qs.AddArgument("osVersion", InstallationInfo.OSVersion);
            qs.AddArgument("devPlatform", InstallationInfo.DevPlatform);
            qs.AddArgument("deviceId", InstallationInfo.DeviceId);
            qs.AddArgument("userId", InstallationInfo.UserId);
            qs.AddArgument("culture", InstallationInfo.Culture);
            qs.AddArgument("uiCulture", InstallationInfo.UICulture);
            qs.AddArgument("mobileOperator", InstallationInfo.MobileOperator);
            qs.AddArgument("connectionType", InstallationInfo.ConnectionType);
            qs.AddArgument("scaleFactor", InstallationInfo.ScaleFactor.ToString());
            qs.AddArgument("adType", clickedAdType);
            qs.AddArgument("textAdId", adId.ToString());
            qs.AddArgument("nocache", Environment.TickCount.ToString());

            // Optional parameters
            try
            {
                if (InstallationInfo.ScreenWidth != null)
                {
                    qs.AddArgument("screenWidth", InstallationInfo.ScreenWidth.Value.ToString());
                }
                if (InstallationInfo.ScreenHeight != null)
                {
                    qs.AddArgument("screenHeight", InstallationInfo.ScreenHeight.ToString());
                }
                if (InstallationInfo.DPI != null)
                {
                    qs.AddArgument("DPI", InstallationInfo.DPI.Value.ToString("0.00", CultureInfo.InvariantCulture));
                }
                if (InstallationInfo.ScreenDiagonal != null)
                {
                    qs.AddArgument("screenDiagonal", InstallationInfo.ScreenDiagonal.Value.ToString("0.0", CultureInfo.InvariantCulture));
                }
            }
            catch
            {
                // There was some kind of minimal error on sending these parameters, decided not to make a bigger deal.
            }

            uriBuilder.Query = qs.ToString();
            return uriBuilder.Uri;
        }

        public Uri GetImageRequestUri(int adId)
        {
            return new UriBuilder("http", ImageHost, Port)
            {
                Path = String.Format("imageads/{0}.png", adId)
            }.Uri;
        }

        public Uri GetLogInstallationUri()
        {
            UriBuilder uriBuilder = new UriBuilder("http", Host, Port);
            uriBuilder.Path = "Serve2/LogInstallation";

            QueryStringBuilder qs = new QueryStringBuilder();
            qs.AddArgument("hostAppId", InstallationInfo.HostAppId);
            qs.AddArgument("installationId", InstallationInfo.InstallationId);
            qs.AddArgument("controlVersion", InstallationInfo.ControlVersion);
            qs.AddArgument("isTest", IsTest.ToString());
            qs.AddArgument("deviceManufacturer", InstallationInfo.DeviceManufacturer);
            qs.AddArgument("deviceName", InstallationInfo.DeviceName);
            qs.AddArgument("deviceFirmwareVersion", InstallationInfo.DeviceFirmwareVersion);
            qs.AddArgument("deviceHardwareVersion", InstallationInfo.DeviceHardwareVersion);
            qs.AddArgument("osPlatform", InstallationInfo.OSPlatform);
            qs.AddArgument("osVersion", InstallationInfo.OSVersion);
            qs.AddArgument("devPlatform", InstallationInfo.DevPlatform);
            qs.AddArgument("deviceId", InstallationInfo.DeviceId);
            qs.AddArgument("userId", InstallationInfo.UserId);
            qs.AddArgument("culture", InstallationInfo.Culture);
            qs.AddArgument("uiCulture", InstallationInfo.UICulture);
            qs.AddArgument("mobileOperator", InstallationInfo.MobileOperator);
            qs.AddArgument("connectionType", InstallationInfo.ConnectionType);
            qs.AddArgument("scaleFactor", InstallationInfo.ScaleFactor.ToString());

            // Optional parameters
            try
            {
                if (InstallationInfo.ScreenWidth != null)
                {
                    qs.AddArgument("screenWidth", InstallationInfo.ScreenWidth.Value.ToString());
                }
                if (InstallationInfo.ScreenHeight != null)
                {
                    qs.AddArgument("screenHeight", InstallationInfo.ScreenHeight.ToString());
                }
                if (InstallationInfo.DPI != null)
                {
                    qs.AddArgument("DPI", InstallationInfo.DPI.Value.ToString("0.00", CultureInfo.InvariantCulture));
                }
                if (InstallationInfo.ScreenDiagonal != null)
                {
                    qs.AddArgument("screenDiagonal", InstallationInfo.ScreenDiagonal.Value.ToString("0.0", CultureInfo.InvariantCulture));
                }
            }
            catch
            {
                // There was some kind of minimal error on sending these parameters, decided not to make a bigger deal.
            }

            uriBuilder.Query = qs.ToString();
            return uriBuilder.Uri;
        }

        public void LoadNewAd()
        {
            try
            {
                // Only failures that happen after the request starts reach AdLoadingError. A
                // synchronous failure here, such as InstallationInfo being null, is swallowed, and
                // no event is raised.
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(GetAdRequestUri());
                request.BeginGetResponse(LoadNewAdCallback, request);
            }
            catch
            {
                // We don't need to handle errors here.
            }
        }

        /// <summary>
        /// Does nothing unless the operation has completed. Deserialisation and stream failures are
        /// reported through AdLoadingError, the same as network failures.
        /// </summary>
        private void LoadNewAdCallback(IAsyncResult asyncResult)
        {
            if (asyncResult.IsCompleted)
            {
                HttpWebRequest webrequest = (HttpWebRequest)asyncResult.AsyncState;
                try
                {
                    TextAdInfo adInfo;
                    // The response is disposed before the event is queued, so the ad must be fully
                    // read here.
                    using (HttpWebResponse webresponse = (HttpWebResponse)webrequest.EndGetResponse(asyncResult))
                    {
                        DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(TextAdInfo));
                        adInfo = (TextAdInfo)serializer.ReadObject(webresponse.GetResponseStream());
                    }

                    // The callback runs off the UI thread. Events are raised through the
                    // dispatcher so handlers can touch UI elements.
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        OnAdLoaded(adInfo);
                    });
                }
                catch (Exception excp)
                {
                    // excp is captured by the lambda, so the handler gets the exception thrown by
                    // the request or by deserialisation.
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        OnAdLoadingError(excp);
                    });
                }
            }
        }

        internal void LogAdImpression(TextAdInfo ad)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(GetLogAdImpressionUri(ad));
                request.BeginGetResponse(LogAdImpressionCallback, request);
            }
            catch
            {
                // Just drop this error, no user notifications are neccesary.
            }
        }

        /// <summary>
        /// Impression logging has no retry and no in-progress guard, so concurrent calls each send
        /// their own request.
        /// </summary>
        private void LogAdImpressionCallback(IAsyncResult asyncResult)
        {
            if (asyncResult.IsCompleted)
            {
                // Access the request we sent so that we can clean up.
                HttpWebRequest webrequest = (HttpWebRequest)asyncResult.AsyncState;
                try
                {
                    HttpWebResponse webresponse = (HttpWebResponse)webrequest.EndGetResponse(asyncResult);

                    // Read the response stream into a string we can use.
                    string responsestring = "";
                    using (StreamReader readstream = new StreamReader(webresponse.GetResponseStream()))
                    {
                        responsestring = readstream.ReadToEnd();
                    }

                    // Only a body of exactly "OK" (case-sensitive, with no whitespace) raises
                    // AdImpressionLogCompleted. Anything else is dropped silently.
                    if (responsestring == "OK")
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            OnLogAdImpressionCompleted();
                        });
                    }
                }
                catch
                {
                    // We don't care about the errors here - the impression just doesn't get logged, there's nothing we can do.
                }
            }
        }

        /// <summary>
        /// Opens the store page for marketplaceAppId. Unlike DisplayWebPage, this sends nothing to
        /// the ad service.
        /// </summary>
        public void DisplayMarketplace(string marketplaceAppId)
        {
            // Our first bug fix first - prevent multible click actions on double tap etc.
            if (DateTime.Now > this.lastClickHandled.AddSeconds(1))
            {
                this.lastClickHandled = DateTime.Now;
                MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();
                marketplaceDetailTask.ContentIdentifier = marketplaceAppId;
                marketplaceDetailTask.Show();
            }
        }

        public void DisplayWebPage(int adId, string clickedAdType)
        {
            // Our first bug fix first - prevent multible click actions on double tap etc.
            if (DateTime.Now > this.lastClickHandled.AddSeconds(1))
            {
                this.lastClickHandled = DateTime.Now;
                WebBrowserTask webBrowserTask = new WebBrowserTask();
                // The browser is sent to the same LogAdClick address that LogPreviousClick
                // requests, with the same query fields.
                webBrowserTask.Uri = GetClickLogRequestUri(adId, clickedAdType);
                webBrowserTask.Show();
            }
        }

        public void DisplayPhone(string phoneNumber)
        {
            // Our first bug fix first - prevent multible click actions on double tap etc.
            if (DateTime.Now > this.lastClickHandled.AddSeconds(1))
            {
                this.lastClickHandled = DateTime.Now;
                PhoneCallTask phoneCallTask = new PhoneCallTask();
                phoneCallTask.PhoneNumber = phoneNumber;
                phoneCallTask.Show();
            }
        }

        /// <summary>
        /// Call after an ad click to record it. At most one click log is in flight per instance.
        /// </summary>
        public void LogPreviousClick(int adId, string clickedAdType)
        {
            if (!this.clickLoggingInProgress)
            {
                // This is our bug fix - we can't gurantee that the clicks will not interfere. We thus allow only one click log to take place at any given moment.
                try
                {
                    // The flag is set before the request starts. It stays true until the server
                    // answers, and is cleared in one of three places: OnClickLogCompleted on an
                    // "OK" answer, the else branch for any other body, or either catch block.
                    // While it is true, further calls to LogPreviousClick are ignored rather than
                    // queued.
                    this.clickLoggingInProgress = true;
                    HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(GetClickLogRequestUri(adId, clickedAdType));
                    request.BeginGetResponse(LogPreviousClickCallback, request);
                }
                catch
                {
                    // Creating or starting the request threw synchronously, so no callback will
                    // ever run to clear the flag. It must be cleared here or click logging would
                    // stay blocked for the life of this instance.
                    this.clickLoggingInProgress = false;
                    // Just drop this error, no user notifications are neccesary.
                }
            }
        }

        private void LogPreviousClickCallback(IAsyncResult asyncResult)
        {
            if (asyncResult.IsCompleted)
            {
                // Access the request we sent so that we can clean up.
                HttpWebRequest webrequest = (HttpWebRequest)asyncResult.AsyncState;
                try
                {
                    HttpWebResponse webresponse = (HttpWebResponse)webrequest.EndGetResponse(asyncResult);

                    // Read the response stream into a string we can use.
                    string responsestring = "";
                    using (StreamReader readstream = new StreamReader(webresponse.GetResponseStream()))
                    {
                        responsestring = readstream.ReadToEnd();
                    }

                    if (responsestring == "OK")
                    {
                        // Until this queued call runs, clickLoggingInProgress is still true.
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            OnClickLogCompleted();
                        });
                    }
                    else
                    {
                        // Any body other than exactly "OK" counts as a failed log. The flag is
                        // released so a later click can be logged, but no event is raised.
                        this.clickLoggingInProgress = false;
                    }
                }
                catch
                {
                    // We don't care about the errors here - the click just doesn't get logged, there's nothing we can do.
                    this.clickLoggingInProgress = false;
                }
            }
        }

        private void OnAdLoaded(TextAdInfo newAd)
        {
            // Copying the delegate first means a subscriber that detaches between the check and
            // the call cannot cause a null invocation.
            EventHandler<AdLoadedEventArgs> handler = AdLoaded;
            if (handler != null)
            {
                handler(this, new AdLoadedEventArgs(newAd));
            }
        }

        private void OnAdLoadingError(Exception error)
        {
            EventHandler<AdLoadingErrorEventArgs> handler = AdLoadingError;
            if (handler != null)
            {
                handler(this, new AdLoadingErrorEventArgs(error));
            }
        }

        private void OnClickLogCompleted()
        {
            // The flag is cleared before handlers run, so a ClickLogCompleted handler may start
            // another click log. This runs on the dispatcher, so after an "OK" answer the flag
            // stays true until the UI thread gets to this call.
            this.clickLoggingInProgress = false; //this is our bug fix - can't just let it first log, then lead it to executing any other actions
            if (ClickLogCompleted != null)
            {
                ClickLogCompleted(this, new EventArgs());
            }
        }

        private void OnLogAdImpressionCompleted()
        {
            EventHandler<EventArgs> handler = AdImpressionLogCompleted;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        public void LoadAdImage(TextAdInfo ad)
        {
            try
            {
                // The image is fetched from ad.ImageURL as supplied by the server, not from
                // GetImageRequestUri.
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(ad.ImageURL);
                // Buffering makes the whole response arrive before the callback runs. This is what
                // lets LoadAdImageCallback read BaseStream.Length and size its array from it.
                request.AllowReadStreamBuffering = true;
                request.BeginGetResponse(LoadAdImageCallback, request);
            }
            catch
            {
                // We don't handle the error here.
            }
        }

        private void LoadAdImageCallback(IAsyncResult asyncResult)
        {
            if (asyncResult.IsCompleted)
            {
                // Access the request we sent so that we can clean up.
                HttpWebRequest webrequest = (HttpWebRequest)asyncResult.AsyncState;
                try
                {
                    HttpWebResponse webresponse = (HttpWebResponse)webrequest.EndGetResponse(asyncResult);

                    using (BinaryReader br = new BinaryReader(webresponse.GetResponseStream()))
                    {
                        // The array is sized from the buffered stream length, so a 0-length body
                        // yields an empty array that is still passed to ImageLoaded.
                        byte[] imageData = new byte[br.BaseStream.Length];
                        br.Read(imageData, 0, (int)br.BaseStream.Length);
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            OnImageLoaded(imageData);
                        });
                    }
                }
                catch (Exception excp)
                {
                    // Image download failures raise the same AdLoadingError event as ad request
                    // failures.
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        OnAdLoadingError(excp);
                    });
                }
            }
        }

        private void OnImageLoaded(byte[] imageData)
        {
            if (ImageLoaded != null)
            {
                ImageLoaded(this, new ImageLoadedEventArgs(imageData));
            }
        }

        /// <summary>
        /// The outcome is reported only through InstallationLogCompleted. Failures at any stage are
        /// dropped without notice.
        /// </summary>
        public void ReportInstallation()
        {
            try
            {
                //'hostAppId' is the id of the host app creating the installation
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(GetLogInstallationUri());

                request.BeginGetResponse(LogInstallationCallback, request);
            }
            catch
            {
                //failed to report installation
            }
        }

        private void LogInstallationCallback(IAsyncResult asyncResult)
        {
            if (asyncResult.IsCompleted)
            {
                // access the request we sent so that we can clean up
                HttpWebRequest webrequest = (HttpWebRequest)asyncResult.AsyncState;
                try
                {
                    HttpWebResponse webresponse = (HttpWebResponse)webrequest.EndGetResponse(asyncResult);

                    // read the response stream into a string we can use
                    string responseString = "";
                    using (StreamReader readStream = new StreamReader(webresponse.GetResponseStream()))
                    {
                        responseString = readStream.ReadToEnd();
                    }

                    // As with the impression and click logs, InstallationLogCompleted is raised
                    // only for an exact "OK" body.
                    if (responseString == "OK")
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            OnInstallationLogCompleted();
                        });
                    }
                }
                catch
                {
                    //failed to report installation
                }
            }
        }

        private void OnInstallationLogCompleted()
        {
            EventHandler<EventArgs> handler = InstallationLogCompleted;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }
    }
}
