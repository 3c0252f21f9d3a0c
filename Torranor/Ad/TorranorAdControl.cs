/*
 * Hosts an HTML ad inside a WebBrowser that it adds to a caller's Grid, and for non-interstitial
 * types reloads the ad on a DispatcherTimer. The constructor builds the base ad URL and the
 * browser; when the browser loads, it first navigates to a tiny page whose script reports the
 * browser's user agent, and that notification starts CPD. CPD loads or requests the client ids cid
 * and cuid from isolated storage or a registration endpoint, then CPDContinue sends the ad
 * request. The HTML response is injected with NavigateToString, and LoadCompleted queries page
 * scripts for session, size, cid and status to raise AdReceived, DefaultAdReceived or the failure
 * path. Timer ticks re-request only while the ad is not covered by another element, and link
 * clicks are cancelled and reopened on a full-screen page. Network callbacks run off the UI thread
 * and hand UI work back through the dispatcher, so the fields shared between them (cid, cuid,
 * adFailed, iaBaseRequest) are written from both sides.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO.IsolatedStorage;
using System.IO;
using System.Net;

// ===============================
// Embedded Mini Browser Required References
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

using System.Xml;

// ===============================
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Info;
using System.Security.Cryptography;
using MD5;
using System.Threading;
using System.Windows.Threading;
using System.Linq;

namespace Torranor.Ad
{
    class TorranorAdControl
    {
        protected const string SERVER_VERSION = "2.0.1";
        protected const string SDK_VERSION = "1.1.1";

        /// <summary>
        /// Resolves to "2.0.1-WP-S-1.1.1" and is sent as the v parameter of both the ad request and
        /// the createClient post.
        /// </summary>
        protected const string version = SERVER_VERSION + "-" + "WP-S" + "-" + SDK_VERSION;//1.1.1

        /// <summary>
        /// Parameterless callbacks; each raising site checks its event for null, so a host may
        /// leave any of them unsubscribed.
        /// </summary>
        public delegate void IaAdReceived();
        public delegate void IaDefaultAdReceived();
        public delegate void IaAdFailed();
        public delegate void IaAdClicked();

        public event IaAdReceived AdReceived;
        public event IaDefaultAdReceived DefaultAdReceived;
        public event IaAdFailed AdFailed;
        public event IaAdClicked AdClicked;

        #region Member Access

        private Grid iaRoot;
        private WebBrowser iaWebBrowser;
        /// <summary>
        /// Null for interstitials; every use of it is either guarded by a null check or reachable
        /// only when a timer exists.
        /// </summary>
        private DispatcherTimer timer;

        private TorranorAd.IaAdType iaAdType;
        /// <summary>
        /// Built once by SetBaseRequest; CPD may append &amp;cuid= to it later, and GetRequestUrl
        /// adds cid and a timestamp to a copy for each request.
        /// </summary>
        private string iaBaseRequest;
        private string sessionId;

        /// <summary>
        /// Stays null until read from cid.txt, returned by createClient or reported by the ad
        /// page's GetIaCid script; while null, it is left out of requests.
        /// </summary>
        private string cid = null;
        private string cuid = null;
        private string dsha = null;
        private string dmd = null;

        private string aid;

        private string adAlignment;

        /// <summary>
        /// Null until the browser's first script notification supplies navigator.userAgent; ad and
        /// createClient requests send it as their User-Agent header.
        /// </summary>
        private string userAgent;

        /// <summary>
        /// isFirst is true until the first LoadCompleted, which belongs to the user-agent page and
        /// is skipped; isLoaded follows the browser's Loaded and Unloaded events; isClicked marks
        /// that an interstitial was tapped.
        /// </summary>
        private bool isFirst;
        private bool isLoaded;
        private bool isClicked;

        /// <summary>
        /// Limits the CPD retry after a failed createClient to one per control instance, so a
        /// server that keeps failing cannot cause a loop of retries.
        /// </summary>
        private bool CreateClientRequestSent = false;

        /// <summary>
        /// A value of -1 means the size is not set; LoadCompleted compares these with the width and
        /// height the ad page reports.
        /// </summary>
        private int optionalWidth = -1;
        private int optionalHeight = -1;
        private int requiredWidth = -1;
        private int requiredHeight = -1;

        /// <summary>
        /// Cleared by RequestAd and set by the response callback; ReloadAd also re-requests while
        /// it is set, even if the control is obstructed.
        /// </summary>
        private bool adFailed;

        #endregion

        #region Constructor

        /// <summary>
        /// Turns the optional parameter dictionary into its query-string fragment and then chains
        /// to the main constructor.
        /// </summary>
        public TorranorAdControl(
            string appId,
            TorranorAd.IaAdType adType,
            Grid rootGrid,
            int reloadTime,
            string distIdStr,
            Dictionary<TorranorAd.IaOptionalParams, string> optionalParams)
            : this(appId, adType, rootGrid, reloadTime, distIdStr, GetOptionalParamsStr(optionalParams), optionalParams)
        {
        }

        public TorranorAdControl(
            string appId,
            TorranorAd.IaAdType adType,
            Grid rootGrid,
            int reloadTime,
            string distIdStr,
            string optionalParamsStr,
            Dictionary<TorranorAd.IaOptionalParams, string> optionalParams)
        {
            // aid and iaAdType must be set before SetBaseRequest, which reads both of them to
            // choose the endpoint and the aid parameter.
            aid = appId;
            iaAdType = adType;
            iaRoot = rootGrid;
            // The Unloaded handler stops the timer and removes the global touch handler.
            iaRoot.Unloaded += new RoutedEventHandler(iaRoot_Unloaded);
            SetBaseRequest(distIdStr, optionalParamsStr);
            
            // Interstitials get no timer and are loaded only once.
            if(iaAdType == TorranorAd.IaAdType.IaAdType_Interstitial)
            {
                timer = null;
            }
            else
            {
                timer = new DispatcherTimer();
                //default timer to 300 secs
                if (reloadTime > 0)
                {
                    if (reloadTime < 30)
                    {
                        timer.Interval = TimeSpan.FromSeconds(30);
                    }
                    else if (reloadTime > 300)
                    {
                        timer.Interval = TimeSpan.FromSeconds(300);
                    }
                    else
                    {
                        timer.Interval = TimeSpan.FromSeconds(reloadTime);
                    }
                }
                else if (reloadTime == 0)
                {
                    timer.Interval = TimeSpan.FromSeconds(300);
                }
                else
                {
                    timer.Interval = TimeSpan.FromSeconds(60);
                }
                timer.Tick += new EventHandler(OnTimerTick);
            }
            
            // The browser starts collapsed and has scripting on, because both the user-agent page
            // and the ad markup rely on window.external.notify and InvokeScript.
            iaWebBrowser = new WebBrowser();
            iaWebBrowser.Visibility = Visibility.Collapsed;
            iaWebBrowser.IsScriptEnabled = true;
            iaWebBrowser.Loaded += new RoutedEventHandler(iaWebBrowser_Loaded);
            iaWebBrowser.Navigating += new EventHandler<NavigatingEventArgs>(iaWebBrowser_Navigating);
            iaWebBrowser.LoadCompleted += new LoadCompletedEventHandler(iaWebBrowser_LoadCompleted);
            iaWebBrowser.ScriptNotify += new EventHandler<NotifyEventArgs>(iaWebBrowser_ScriptNotify);
            iaWebBrowser.Unloaded += new RoutedEventHandler(iaWebBrowser_Unloaded);
            iaWebBrowser.MouseMove += new MouseEventHandler(iaWebBrowser_MouseMove);
            // Touch.FrameReported is a static, application-wide event, so this subscription keeps
            // a reference to the control until iaRoot_Unloaded removes it.
            Touch.FrameReported += new TouchFrameEventHandler(Touch_FrameReported);
            isLoaded = false;
            isFirst = true;
            isClicked = false;

            // Banner and text ads use a fixed 480x80 area; interstitials are sized to the root
            // visual later, in CPDContinue.
            if (iaAdType != TorranorAd.IaAdType.IaAdType_Interstitial)
            {
                iaWebBrowser.Margin = new Thickness(0, 0, 0, 0);
                iaWebBrowser.Width = 480;
                iaWebBrowser.Height = 80;
                iaWebBrowser.MaxHeight = 80;
            }
            rootGrid.Children.Add(iaWebBrowser);
        }

        //Embedded browser mouse move event
        private void iaWebBrowser_MouseMove(object sender, MouseEventArgs e)
        {
            // The browser is disabled while the pointer moves over it, and Touch_FrameReported
            // enables it again when the primary touch is lifted.
            iaWebBrowser.IsEnabled = false;
        }

        //Main screen touch up event
        private void Touch_FrameReported(object sender, TouchFrameEventArgs e)
        {
            try
            {
                // The point is taken relative to iaRoot, but only its Action is used; any
                // exception here is swallowed so that the global touch stream never throws into
                // the app.
                TouchPoint primaryTouch = e.GetPrimaryTouchPoint(iaRoot);
                if (primaryTouch.Action == TouchAction.Up)
                {
                    if (iaWebBrowser.IsEnabled == false)
                    {
                        iaWebBrowser.IsEnabled = true;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same disable-and-enable pairing as MouseMove and the touch-up handler, keyed to the left
        /// button going down and up.
        /// </summary>
        private void iaWebBrowser_MouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            iaWebBrowser.IsEnabled = false;
        }

        private void iaWebBrowser_MouseLeftButtonUp(object sender, MouseEventArgs e)
        {
            iaWebBrowser.IsEnabled = true;
        }

        private void iaRoot_Unloaded(object sender, RoutedEventArgs e)
        {
            if (timer != null)
            {
                timer.Stop();
            }
            // Removing with a new delegate instance works because delegate equality compares the
            // target and the method, not the instance.
            Touch.FrameReported -= new TouchFrameEventHandler(Touch_FrameReported);
        }

        #endregion

        #region Web Request Helpers

        /// <summary>
        /// The URL is built from the ad type's endpoint followed by aid, version, distribution id,
        /// network type, hashed device id, screen size and the optional parameters, in that order.
        /// </summary>
        private void SetBaseRequest(string distIdStr, string optionalParamsStr)
        {
            iaBaseRequest = "http://wv.adserver.example/simpleM2M/";

            if (iaAdType == TorranorAd.IaAdType.IaAdType_Interstitial)
            {
                iaBaseRequest = iaBaseRequest + "clientRequestWVFullScreenTouch?";
            }
            else if (iaAdType == TorranorAd.IaAdType.IaAdType_Text)
            {
                iaBaseRequest = iaBaseRequest + "clientRequestWVTextOnly?";
            }
            else
            {
                iaBaseRequest = iaBaseRequest + "clientRequestWVBannerOnly?";
            }

            // aid and distIdStr are appended exactly as given.
            iaBaseRequest = iaBaseRequest + "aid=" + aid;

            iaBaseRequest = iaBaseRequest + "&v=" + version;

            iaBaseRequest = iaBaseRequest + "&po=" + distIdStr;

            String netType = "";
            // For example, a type name containing "Mobile" gives nt=3G and one containing
            // "Wireless" gives nt=WIFI; any other type leaves nt out.
            netType = Microsoft.Phone.Net.NetworkInformation.NetworkInterface.NetworkInterfaceType.ToString();
            if (netType.ToLower().Contains("mob"))
            {
                iaBaseRequest = iaBaseRequest + "&nt=" + "3G";
            }
            else if (netType.ToLower().Contains("wi"))
            {
                iaBaseRequest = iaBaseRequest + "&nt=" + "WIFI";
            }

            // Starts empty, so when the DeviceUniqueId property is unavailable no hashes are
            // computed and dsha and dmd stay null, which also keeps them out of createClient.
            byte[] uId = new byte[0];
            object temp;
            if ((DeviceExtendedProperties.TryGetValue("DeviceUniqueId", out temp)))
            {
                uId = (byte[])temp;
            }

            if (uId != null && uId.Length > 0)
            {
                //sha1
                SHA1Managed sha1 = new SHA1Managed();
                byte[] sha1Uid = sha1.ComputeHash(uId);
                // BitConverter.ToString yields uppercase pairs joined by dashes ("AB-CD-…");
                // removing the dashes leaves 40 hex characters for SHA-1 and 32 for MD5.
                dsha = BitConverter.ToString(sha1Uid).Replace("-", "");
                iaBaseRequest = iaBaseRequest + "&dsha=" + dsha;

                //md5
                MD5.MD5Managed md5 = new MD5.MD5Managed();
                byte[] md5DevId = md5.ComputeHash(uId);
                dmd = BitConverter.ToString(md5DevId).Replace("-", "");
                iaBaseRequest = iaBaseRequest + "&dmd=" + dmd;
            }

            //The problem here is that when the app it opened thw RootVisual is not yet set
            if (Application.Current != null && Application.Current.RootVisual != null)
            {
                // RenderSize is zero before layout, so w and h are each added only when positive;
                // either one may be missing.
                Size activityRootViewDisplay = Application.Current.RootVisual.RenderSize;
                if (activityRootViewDisplay.Width > 0)
                {
                    iaBaseRequest = iaBaseRequest + "&w=" + Application.Current.RootVisual.RenderSize.Width.ToString();
                }
                if (activityRootViewDisplay.Height > 0)
                {
                    iaBaseRequest = iaBaseRequest + "&h=" + Application.Current.RootVisual.RenderSize.Height.ToString();
                }
            }

            // The optional fragment already starts each parameter with "&" and has had its spaces
            // removed, so it is appended as it is.
            iaBaseRequest = iaBaseRequest + optionalParamsStr;
        }

        /// <summary>
        /// Produces uppercase hex with two characters per byte, the same as BitConverter output
        /// with the dashes removed; for example, 0x3C gives "3C", and an empty array gives "".
        /// </summary>
        public static string bytesToHex(byte[] b)
        {
            char[] hexDigit = {
                '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };
            StringBuilder buf = new StringBuilder();
            foreach (byte by in b)
            {
                buf.Append(hexDigit[(by >> 4) & 0x0f]);
                buf.Append(hexDigit[by & 0x0f]);
            }
            return buf.ToString();
        }


        /// <summary>
        /// cid is added per request, not to the base URL, because it can change after construction;
        /// the UTC tick count makes each URL differ between calls.
        /// </summary>
        private string GetRequestUrl()
        {
            string newRequest = iaBaseRequest;
            if (cid != null)
            {
                newRequest = newRequest + "&cid=" + cid;
            }

            newRequest = newRequest + "&t=" + DateTimeOffset.Now.UtcTicks.ToString();

            return newRequest;
        }

        #endregion

        #region Web Request
        
        /// <summary>
        /// The response is handled in HandleGetWebPageResponse, which gets the request through the
        /// state object.
        /// </summary>
        private void RequestAd()
        {
            try{
                // Cleared before each send so that only this request's outcome sets the flag.
                adFailed = false;
                HttpWebRequest myWebRequest;
                myWebRequest = WebRequest.Create(new Uri(GetRequestUrl(), UriKind.Absolute)) as HttpWebRequest;
                myWebRequest.Headers["User-Agent"] = userAgent;

                WebRequestUpdateState myRequestState = new WebRequestUpdateState();

                //sets the AsyncWebRequest to started the request
                myRequestState.AsyncWebRequest = myWebRequest;

                //the call to get the response
                myWebRequest.BeginGetResponse(new AsyncCallback(HandleGetWebPageResponse), myRequestState);
            }catch(Exception){
            }
        }

        /// <summary>
        /// Raises AdFailed at once, then queues a timer restart on the dispatcher; stopping before
        /// starting resets the countdown to a full interval.
        /// </summary>
        private void HandleAdFailed() {
            if (AdFailed != null)
            {
                AdFailed();
            }

            Deployment.Current.Dispatcher.BeginInvoke(delegate
            {
                if (timer != null)
                {
                    if (timer.IsEnabled)
                    {
                        timer.Stop();
                    }
                    timer.Start();

                    // Collapses a failed banner or text ad until a later tick shows the control
                    // again.
                    if (iaAdType != TorranorAd.IaAdType.IaAdType_Interstitial)
                    {
                        iaWebBrowser.Visibility = Visibility.Collapsed;
                    }
                }
            }
            );

            // An interstitial has no timer, so a failure closes the page it is on by navigating
            // back; this expects RootVisual to be a PhoneApplicationFrame whose content is a
            // PhoneApplicationPage.
            if (iaAdType == TorranorAd.IaAdType.IaAdType_Interstitial)
            {
                PhoneApplicationFrame phoneApplicationFrame = (PhoneApplicationFrame)Application.Current.RootVisual;
                PhoneApplicationPage phoneApplicationPage = phoneApplicationFrame.Content as PhoneApplicationPage;
                phoneApplicationPage.NavigationService.GoBack();
            }
        }

        /// <summary>
        /// Loads cid and cuid from storage, starts createClient when cid is missing or stale, and
        /// then sends the ad request without waiting, so the first request uses whatever cid is on
        /// hand.
        /// </summary>
        private void CPD()
        {
            //read cid from local file. If none available, request cid from server
            bool getCid = false;
            string filename = "cid.txt";
            IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication();
            if (isolatedStorageFile.FileExists(filename))
            {
                using (IsolatedStorageFileStream fileStream = new IsolatedStorageFileStream(filename, FileMode.Open, isolatedStorageFile))
                {
                    try
                    {
                        // The whole file is read in one call; the returned count is not checked.
                        long numBytes = fileStream.Length;
                        byte[] buffer = new byte[numBytes];
                        int bytesRead = fileStream.Read(buffer, 0, (int)numBytes);
                        // A stale cid is still loaded here and used until createClient or the ad
                        // page replaces it.
                        cid = Encoding.UTF8.GetString(buffer, 0, (int)numBytes);
                        DateTimeOffset date = isolatedStorageFile.GetLastWriteTime(filename);
                        DateTime cidDate = DateTime.Now;
                        // A cid written more than 24 hours ago is refreshed; for example, a file
                        // last written 25 hours ago sets getCid.
                        if (date.AddHours(24).CompareTo(cidDate) < 0)
                        {
                            getCid = true;
                        }
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                getCid = true;
            }

            string recovery_cuid = ReadFromLocalFile("cuid.txt");
            if (recovery_cuid != null)
            {
                cuid = recovery_cuid;
                // The Contains check stops cuid from being appended twice when CPD runs again as a
                // retry.
                if (cuid != null && !iaBaseRequest.Contains("&cuid="))
                {
                    iaBaseRequest = iaBaseRequest + "&cuid=" + cuid;
                }
            }

            if (getCid)
            {
                CreateClient();
            }


            CPDContinue();
        }

        /// <summary>
        /// Returns the whole file decoded as UTF-8, or null if the file is missing or the read
        /// throws.
        /// </summary>
        private string ReadFromLocalFile(string filename)
        {
            IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication();
            if (isolatedStorageFile.FileExists(filename))
            {
                using (IsolatedStorageFileStream fileStream = new IsolatedStorageFileStream(filename, FileMode.Open, isolatedStorageFile))
                {
                    try
                    {
                        long numBytes = fileStream.Length;
                        byte[] buffer = new byte[numBytes];
                        int bytesRead = fileStream.Read(buffer, 0, (int)numBytes);
                        return Encoding.UTF8.GetString(buffer, 0, (int)numBytes);
                    }
                    catch
                    {
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Posts a URL-encoded form to the registration endpoint and passes an OK response to
        /// ParseCPDXml; a non-OK status schedules a single retry of CPD.
        /// </summary>
        private void CreateClient()
        {
            string CPDPostParams;
            string url;
            url = "http://register.adserver.example/simpleM2M/actions/createClient?";
            CPDPostParams = "cn=" + aid + "&v=" + version;
            if (cid != null)
            {
                CPDPostParams = CPDPostParams + "&cid=" + cid;
            }
            if (cuid != null) // client pid
            {
                CPDPostParams = CPDPostParams + "&cuid=" + cuid;
            }
            //Add device id to request
            if (dsha != null)
            {
                CPDPostParams = CPDPostParams + "&dsha=" + dsha;
            }
            if (dmd != null)
            {
                CPDPostParams = CPDPostParams + "&dmd=" + dmd;
            }

            try
            {
                HttpWebRequest request = WebRequest.Create(new Uri(url)) as HttpWebRequest;
                request.Headers["User-Agent"] = userAgent;
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                // Two nested async steps: first the request stream is obtained and written, then
                // the response is awaited; failing to get the stream ends the attempt without
                // notice.
                request.BeginGetRequestStream((ar) =>
                {
                    Stream postStream;
                    try
                    {
                        postStream = request.EndGetRequestStream(ar);
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    // Disposing the writer closes the request stream, which completes the body
                    // before BeginGetResponse is called.
                    using (StreamWriter reqWriter = new StreamWriter(postStream))
                    {
                        reqWriter.Write(CPDPostParams);
                    }

                    // Start the asynchronous operation to get the response.
                    request.BeginGetResponse((a) =>
                        {
                            try
                            {
                                // End the operation.
                                HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(a);

                                if (response.StatusCode == HttpStatusCode.OK)
                                {
                                    Stream responseStream = response.GetResponseStream();
                                    using (StreamReader sr = new StreamReader(responseStream))
                                    {
                                        //Need to return this response 
                                        string strContent = sr.ReadToEnd();
                                        ParseCPDXml(strContent);
                                        sr.Close();
                                    }
                                }
                                else
                                {
                                    //try another request
                                    if (!CreateClientRequestSent)
                                    {
                                        CreateClientRequestSent = true;
                                        // The retry goes through the dispatcher because CPD ends
                                        // in CPDContinue, which touches the browser; it therefore
                                        // also sends another ad request.
                                        Deployment.Current.Dispatcher.BeginInvoke(CPD);
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }

                        }, null);
                }, null);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs on the response callback thread. It expects a handShake element whose status
        /// attribute is "OK" and then cid and cuid elements in that order; if handShake is missing,
        /// GetAttribute returns null and the retry branch runs.
        /// </summary>
        private void ParseCPDXml(string xmlResponse)
        {
            // XML errors raised outside the inner try propagate to CreateClient's response
            // callback, which swallows them without a retry.
            using (XmlReader myXMLReader = XmlReader.Create(new StringReader(xmlResponse)))
            {
                myXMLReader.ReadToFollowing("handShake");
                String status = myXMLReader.GetAttribute("status");
                if ("OK".Equals(status))
                {
                    try
                    {
                        myXMLReader.ReadToFollowing("cid");
                        cid = myXMLReader.ReadElementContentAsString();
                        myXMLReader.ReadToFollowing("cuid");
                        cuid = myXMLReader.ReadElementContentAsString();

                        // Both values are saved on background threads, so this method returns
                        // before the files are written.
                        WriteToLocalFile("cid.txt", cid);
                        WriteToLocalFile("cuid.txt", cuid);
                    }
                    catch (Exception)
                    {
                        // Probably ReadElementContentAsString() exception. try another request 
                        if (!CreateClientRequestSent)
                        {
                            CreateClientRequestSent = true;
                            Deployment.Current.Dispatcher.BeginInvoke(CPD);
                        }
                    }
                }
                else
                {
                    //try another request
                    if (!CreateClientRequestSent)
                    {
                        CreateClientRequestSent = true;
                        Deployment.Current.Dispatcher.BeginInvoke(CPD);
                    }
                }
            }
        }

        /// <summary>
        /// Each write runs on its own new thread and the caller does not wait, so the cid and cuid
        /// writes may run at the same time on their separate files.
        /// </summary>
        private void WriteToLocalFile(string filename, string content)
        {
            WriteThreadParameters parameters = new WriteThreadParameters(content, filename);
            ParameterizedThreadStart thread = new ParameterizedThreadStart(WriteThread);
            Thread t = new Thread(thread);
            t.Start(parameters);
        }

        /// <summary>
        /// Carries the request into the BeginGetResponse callback through AsyncState; the response
        /// is stored on it after EndGetResponse.
        /// </summary>
        public class WebRequestUpdateState
        {
            public HttpWebRequest AsyncWebRequest { get; set; }
            public HttpWebResponse AsyncWebResponse { get; set; }
        }

        internal class WriteThreadParameters
        {
            public string Content;
            public string Filename;

            public WriteThreadParameters(string content, string filename)
            {
                this.Content = content;
                this.Filename = filename;
            }
        }

        private void WriteThread(object obj)
        {
            WriteThreadParameters parameters = (WriteThreadParameters)obj;
            string content = parameters.Content;
            string filename = parameters.Filename;
            // Write the new file

            if (content.Length > 0)
            {
                IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication();
                Byte[] contentBytes = Encoding.UTF8.GetBytes(content);
                using (IsolatedStorageFileStream fileStream = isolatedStorageFile.OpenFile(filename, FileMode.Create))
                {
                    fileStream.Write(contentBytes, 0, contentBytes.Length);
                }
            }
        }

        #endregion

        #region Embedded Browser Control

        /// <summary>
        /// Removing before adding keeps exactly one touch subscription, restoring the one
        /// iaRoot_Unloaded may have removed.
        /// </summary>
        private void iaWebBrowser_Loaded(object sender, RoutedEventArgs e)
        {
            Touch.FrameReported -= new TouchFrameEventHandler(Touch_FrameReported);
            Touch.FrameReported += new TouchFrameEventHandler(Touch_FrameReported);
            // After an interstitial has been clicked, returning to it reloads nothing and does not
            // mark it loaded.
            if (isClicked == true &&
                iaAdType == TorranorAd.IaAdType.IaAdType_Interstitial)
            {
                // do nothing
            }
            else
            {
                isLoaded = true;
                // On the first load, the browser fetches the user agent; on later loads, such as
                // returning to the page, only the reload timer restarts.
                if (isFirst == true)
                {
                    // The onload handler sends navigator.userAgent to iaWebBrowser_ScriptNotify,
                    // which starts the request chain.
                    iaWebBrowser.NavigateToString("<html><body onload=\"window.external.notify(navigator.userAgent);\"></body></html>");
                }
                else if (timer != null)
                {
                    timer.Start();
                }

            }
        }

        private void CPDContinue()
        {
            // The request is asynchronous, so the sizing below runs before any response arrives.
            RequestAd();
            if (iaAdType == TorranorAd.IaAdType.IaAdType_Interstitial)
            {
                // Interstitials fill the root visual's rendered size; banner and text ads stay
                // collapsed until a response or tick shows them.
                Size activityRootViewDisplay = Application.Current.RootVisual.RenderSize;
                iaWebBrowser.Width = activityRootViewDisplay.Width;
                iaWebBrowser.Height = activityRootViewDisplay.Height;
                iaWebBrowser.Margin = new Thickness(0, 0, 0, 0);
                iaWebBrowser.Visibility = Visibility.Visible;
            }
            else
            {
                iaWebBrowser.Visibility = Visibility.Collapsed;
            }
        }

        private void iaWebBrowser_Unloaded(object sender, RoutedEventArgs e)
        {
            isLoaded = false;
        }

        /// <summary>
        /// Every script notification is treated as the user agent and reruns CPD, so the ad
        /// markup's notifications would start a new cycle too.
        /// </summary>
        private void iaWebBrowser_ScriptNotify(object sender, NotifyEventArgs e)
        {
            if (iaAdType != TorranorAd.IaAdType.IaAdType_Interstitial)
            {
                iaWebBrowser.Visibility = Visibility.Visible;
            }
            // WinPhone return the "navigator.userAgent"
            userAgent = e.Value;
            CPD();
        }

        /// <summary>
        /// Runs off the UI thread; it reads the body only for HTTP 200, marks other statuses and
        /// exceptions as failures, and in finally always queues the UI work.
        /// </summary>
        private void HandleGetWebPageResponse(IAsyncResult asyncResult)
        {
            string sWebPage = string.Empty;
            WebRequestUpdateState requestState = (WebRequestUpdateState)asyncResult.AsyncState;
            try
            {
                HttpWebRequest webRequest = requestState.AsyncWebRequest;

                requestState.AsyncWebResponse = (HttpWebResponse)webRequest.EndGetResponse(asyncResult);
                if (requestState.AsyncWebResponse.StatusCode == HttpStatusCode.OK)
                {
                    using (StreamReader reader = new StreamReader(requestState.AsyncWebResponse.GetResponseStream(), Encoding.UTF8))
                    {
                        sWebPage = reader.ReadToEnd();
                        reader.Close();
                    }
                }else{
                    adFailed = true;
                }

            }
            catch (Exception)
            {
                adFailed = true;
            }
            finally
            {
                // In the UI step, a failure calls HandleAdFailed, the alignment is applied, and a
                // non-empty body is shown; an empty body without the failure flag is also handled
                // as a failure, so neither path reports it twice.
                Deployment.Current.Dispatcher.BeginInvoke(delegate
                {
                    if (adFailed)
                    {
                        HandleAdFailed();
                    }

                    AlignAd(adAlignment);

                    if (sWebPage.Length > 0)
                    {
                        // Cleared until LoadCompleted reads the new ad's session from the page.
                        sessionId = "";
                        // The body is injected only while the browser is in the visual tree; the
                        // timer still restarts so the next tick tries again.
                        if (isLoaded == true)
                        {
                            //have to make the document start with <html> on InvokeScript else it cold give Access denied exception
                            iaWebBrowser.NavigateToString("<html><head></head><body id=\"iaBody\">" + sWebPage + "</body></html>");
                        }
                        if (timer != null)
                        {
                            timer.Start();
                        }
                    }
                    else if (!adFailed)
                    {
                        HandleAdFailed();
                    }
                }
                );
            }

        }

        /// <summary>
        /// Positions the host Grid, not the browser; a null or unmatched value falls to default and
        /// leaves the current alignment as it was.
        /// </summary>
        private void AlignAd(String adAlignment)
        {
            switch (adAlignment)
            {
                case "TOP_CENTER":
                    iaRoot.HorizontalAlignment = HorizontalAlignment.Center;
                    iaRoot.VerticalAlignment = VerticalAlignment.Top;
                    break;
                case "BOTTOM_LEFT":
                    iaRoot.HorizontalAlignment = HorizontalAlignment.Left;
                    iaRoot.VerticalAlignment = VerticalAlignment.Bottom;
                    break;
                case "TOP_RIGHT":
                    iaRoot.HorizontalAlignment = HorizontalAlignment.Right;
                    iaRoot.VerticalAlignment = VerticalAlignment.Top;
                    break;
                case "BOTTOM_CENTER":
                    iaRoot.HorizontalAlignment = HorizontalAlignment.Center;
                    iaRoot.VerticalAlignment = VerticalAlignment.Bottom;
                    break;
                case "BOTTOM_RIGHT":
                    iaRoot.HorizontalAlignment = HorizontalAlignment.Right;
                    iaRoot.VerticalAlignment = VerticalAlignment.Bottom;
                    break;
                case "CENTER_LEFT":
                    iaRoot.HorizontalAlignment = HorizontalAlignment.Left;
                    iaRoot.VerticalAlignment = VerticalAlignment.Center;
                    break;
                case "CENTER":
                    iaRoot.HorizontalAlignment = HorizontalAlignment.Center;
                    iaRoot.VerticalAlignment = VerticalAlignment.Center;
                    break;
                case "CENTER_RIGHT":
                    iaRoot.HorizontalAlignment = HorizontalAlignment.Right;
                    iaRoot.VerticalAlignment = VerticalAlignment.Center;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Navigations containing "torranor-skip" close the current page; any other URI without
        /// "clientRequest" counts as a click, is cancelled in place and reopens on the full-screen
        /// page.
        /// </summary>
        private void iaWebBrowser_Navigating(object sender, NavigatingEventArgs e)
        {
            string sUri = e.Uri.ToString();
            PhoneApplicationFrame phoneApplicationFrame = (PhoneApplicationFrame)Application.Current.RootVisual;
            PhoneApplicationPage phoneApplicationPage = phoneApplicationFrame.Content as PhoneApplicationPage;
            if (sUri.Contains("torranor-skip"))
            {
                e.Cancel = true;
                phoneApplicationPage.NavigationService.GoBack();
            }
            else if (!sUri.Contains("clientRequest"))
            {
                e.Cancel = true;

                if (AdClicked != null)
                {
                    AdClicked();
                }
                isClicked = true;
                // The target URI is escaped so that it survives as a single url query value on the
                // full-screen page.
                phoneApplicationPage.NavigationService.Navigate(new Uri("/Torranor.Ad;component/TorranorFullScreenPage.xaml?url=" + Uri.EscapeDataString(sUri), UriKind.Relative));
            }
        }

        /// <summary>
        /// The first completion is the user-agent page and is skipped; later completions query
        /// functions that the ad markup is expected to define.
        /// </summary>
        private void iaWebBrowser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            // try ignoring the first load
            if (isFirst)
            {
                isFirst = false;
                return;
            }

            try
            {
                if (iaAdType != TorranorAd.IaAdType.IaAdType_Interstitial)
                {
                    iaWebBrowser.Visibility = Visibility.Visible;
                }

                sessionId = iaWebBrowser.InvokeScript("eval", "GetIaSession();") as string;

                // Convert.ToInt32 on a null string gives 0, so a missing result leads to the
                // fallback below, which reads the size of the element with id iaAd.
                int aw = Convert.ToInt32(iaWebBrowser.InvokeScript("eval", "GetIaAdWidth();") as string);
                int ah = Convert.ToInt32(iaWebBrowser.InvokeScript("eval", "GetIaAdHeight();") as string);

                try
                {
                    //second attempt at getting the optimized width and height
                    iaWebBrowser.InvokeScript("eval", "function getAdWidth() { return document.getElementById('iaAd').width.toString(); }");
                    iaWebBrowser.InvokeScript("eval", "function getAdHeight() { return document.getElementById('iaAd').height.toString(); }");

                    if (aw == 0)
                    {
                        aw = Convert.ToInt32(iaWebBrowser.InvokeScript("eval", "getAdWidth();") as string);
                    }
                    if (ah == 0)
                    {
                        ah = Convert.ToInt32(iaWebBrowser.InvokeScript("eval", "getAdHeight();") as string);
                    }
                }
                catch (Exception)
                {
                }

                // An optional size applies only when the ad reports exactly that value, while a
                // required size always overrides; for example, optionalWidth 320 with aw 320 gives
                // 320, and requiredWidth 300 then sets it to 300.
                if (optionalWidth > -1 && optionalWidth == aw)
                {
                    iaWebBrowser.Width = aw;
                }
                if (optionalHeight > -1 && optionalHeight == ah)
                {
                    iaWebBrowser.Height = ah;
                }
                if (requiredWidth > -1)
                {
                    iaWebBrowser.Width = requiredWidth;
                }
                if (requiredHeight > -1)
                {
                    iaWebBrowser.Height = requiredHeight;
                }

                //save the cid
                string tempCid = iaWebBrowser.InvokeScript("eval", "GetIaCid();") as string;
                // A null result throws here and lands in the outer catch; a new, non-empty cid
                // replaces the stored one.
                if (tempCid.Length > 0 && !tempCid.Equals(cid))
                {
                    cid = tempCid;
                    WriteToLocalFile("cid.txt", cid);
                }

                //call delegates
                string error = iaWebBrowser.InvokeScript("eval", "GetIaError();") as string;
                // "OK" and "Unknown App Id" both raise AdReceived, "House Ad" raises
                // DefaultAdReceived, and any other status takes the failure path.
                if (error.Equals("OK") || error.Equals("Unknown App Id"))
                {
                    if (AdReceived != null)
                    {
                        AdReceived();
                    }
                }
                else if (error.Equals("House Ad"))
                {
                    if (DefaultAdReceived != null)
                    {
                        DefaultAdReceived();
                    }
                }
                else{
                    HandleAdFailed();
                }

            }
            catch (Exception)
            {
                // When a script query fails, banner and text ads retry at once through ReloadAd,
                // and interstitials report failure.
                if (timer != null)
                {
                    ReloadAd();
                }
                else
                {
                    HandleAdFailed();
                }
            }
        }

        #endregion

        #region Reload

        private void OnTimerTick(object sender, EventArgs e)
        {
            // A collapsed banner is shown again before reloading; ReloadAd may collapse it again
            // if the control is covered.
            if (iaAdType != TorranorAd.IaAdType.IaAdType_Interstitial)
            {
                iaWebBrowser.Visibility = Visibility.Visible;
            }
            ReloadAd();
        }

        private void ReloadAd()
        {
            // Stopping first and starting at the end restarts the full interval after every
            // attempt, whatever its outcome.
            timer.Stop();

            try
            {
                // A new ad is requested only while nothing covers the browser, or after a failure.
                if (!IsElementObstructed(iaWebBrowser) || adFailed)
                {
                    RequestAd();
                }
                else
                {
                    // when the element is obstructed, hide it 
                    // so that it doesn't receive mouse events
                    iaWebBrowser.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception)
            {
                iaWebBrowser.Visibility = Visibility.Collapsed;
            }

            timer.Start();
        }

        /// <summary>
        /// Walks up the visual tree from the target's parent and returns null if no
        /// PhoneApplicationPage is found.
        /// </summary>
        private static PhoneApplicationPage GetPage(DependencyObject target)
        {
            DependencyObject page = VisualTreeHelper.GetParent(target);
            while (page != null && !(page is PhoneApplicationPage))
            {
                page = VisualTreeHelper.GetParent(page);
            }

            return page as PhoneApplicationPage;
        }

        /// <summary>
        /// Same upward walk as GetPage, stopping at the PhoneApplicationFrame instead.
        /// </summary>
        private static PhoneApplicationFrame GetFrame(DependencyObject target)
        {
            DependencyObject frame = VisualTreeHelper.GetParent(target);
            while (frame != null && !(frame is PhoneApplicationFrame))
            {
                frame = VisualTreeHelper.GetParent(frame);
            }

            return frame as PhoneApplicationFrame;
        }

        /// <summary>
        /// Portrait orientations return the bounds unchanged; landscape values swap X with Y and
        /// width with height.
        /// </summary>
        private static Rect TransformBoundsToPortrait(Rect bounds, PhoneApplicationPage page)
        {
            if ((page.Orientation & PageOrientation.Portrait) > 0)
                return bounds;

            Rect transformedBounds;
            if (page.Orientation == PageOrientation.LandscapeLeft ||
                page.Orientation == PageOrientation.LandscapeRight ||
                page.Orientation == PageOrientation.Landscape)
            {
                transformedBounds = new Rect(
                    bounds.Y,
                    bounds.X,
                    bounds.Height,
                    bounds.Width
                    );
            }
            else
            {
                // Any other orientation mirrors the X axis against a height of 800; for example, X
                // 10 and width 100 give a Y of 690.
                transformedBounds = new Rect(
                    bounds.Y,
                    800.0 - bounds.X - bounds.Width,
                    bounds.Height,
                    bounds.Width
                    );
            }

            return transformedBounds;
        }

        /// <summary>
        /// Maps the target's own rectangle into page coordinates and hit-tests it; the target is
        /// obstructed when the topmost element found is neither the target nor inside it, and an
        /// empty result counts as not obstructed.
        /// </summary>
        private static bool IsElementObstructed(FrameworkElement target)
        {
            PhoneApplicationPage page = GetPage(target);

            GeneralTransform transformToRoot = target.TransformToVisual(page);
            Rect bounds = transformToRoot.TransformBounds(new Rect(
                0,
                0,
                target.ActualWidth,
                target.ActualHeight
                ));

            IEnumerable<UIElement> elements = VisualTreeHelper.FindElementsInHostCoordinates(bounds, page);

            return elements != null && elements.Count() > 0 &&
                   !IsElementChildOf(elements.First(), target);
        }

        /// <summary>
        /// Returns true when the element is the parent or any ancestor of the element is, checking
        /// the element itself first.
        /// </summary>
        private static bool IsElementChildOf(DependencyObject element, DependencyObject parent)
        {
            while (element != null)
            {
                if (element == parent)
                {
                    return true;
                }

                element = VisualTreeHelper.GetParent(element);
            }

            return false;
        }

        #endregion

        /// <summary>
        /// A null dictionary gives "". Age must be 1 to 3 characters and parse to a whole number
        /// from 1 to 119 ("25" passes; "2.5" and "0" do not). Gender must be one of the six listed
        /// spellings, and the other values are accepted when non-empty.
        /// </summary>
        public static string GetOptionalParamsStr(Dictionary<TorranorAd.IaOptionalParams, string> optionalParams)
        {
            string optionalParamsStr = "";
            String value;

            if (optionalParams != null)
            {
                if (optionalParams.ContainsKey(TorranorAd.IaOptionalParams.Key_Age) &&
                    optionalParams.TryGetValue(TorranorAd.IaOptionalParams.Key_Age, out value) &&
                    value.Length > 0 && value.Length < 4)
                {
                    double age = 0;
                    // Double.TryParse uses the current culture, so the parsed value follows the
                    // device's number format.
                    bool isAgeNumeric = Double.TryParse(value, out age);

                    if (isAgeNumeric == true && age % 1 == 0 && age > 0 && age < 120)
                    {
                        optionalParamsStr = optionalParamsStr + "&a=" + value;
                    }
                }
                if (optionalParams.ContainsKey(TorranorAd.IaOptionalParams.Key_Gender) &&
                    optionalParams.TryGetValue(TorranorAd.IaOptionalParams.Key_Gender, out value) &&
                    value.Length > 0)
                {
                    if (value.Equals("M") || value.Equals("m") || value.Equals("F") || value.Equals("f") || value.Equals("Male") || value.Equals("Female"))
                    {
                        optionalParamsStr = optionalParamsStr + "&g=" + value;
                    }
                }
                if (optionalParams.ContainsKey(TorranorAd.IaOptionalParams.Key_Gps_Coordinates) &&
                    optionalParams.TryGetValue(TorranorAd.IaOptionalParams.Key_Gps_Coordinates, out value) &&
                    value.Length > 0)
                {
                    optionalParamsStr = optionalParamsStr + "&lg=" + value;
                }
                if (optionalParams.ContainsKey(TorranorAd.IaOptionalParams.Key_Keywords) &&
                    optionalParams.TryGetValue(TorranorAd.IaOptionalParams.Key_Keywords, out value) &&
                    value.Length > 0)
                {
                    optionalParamsStr = optionalParamsStr + "&k=" + value;
                }
                if (optionalParams.ContainsKey(TorranorAd.IaOptionalParams.Key_Location) &&
                    optionalParams.TryGetValue(TorranorAd.IaOptionalParams.Key_Location, out value) &&
                    value.Length > 0)
                {
                    optionalParamsStr = optionalParamsStr + "&l=" + value;
                }
            }

            // Remove all spaces.
            optionalParamsStr = optionalParamsStr.Replace(" ", "");

            // After space removal, keywords such as "red shoes" are sent as "redshoes".
            return optionalParamsStr;
        }
    }
}
