/*
 * Uploads stored analytics sessions to a configurable endpoint. SendReport collects every stored
 * session except the live one, builds a SessionReport from them plus device properties and the API
 * key, serializes it into memory and posts it asynchronously. OnUploadCompleted clears the
 * throttle and, on HTTP 200, deletes the sessions whose ids were sent. A send is skipped while an
 * earlier one made within the last three minutes has not completed. The pending ids and last send
 * time are shared by these methods under a lock on the singleton.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;

namespace Analytics
{
    internal class UsageReporter
    {
        /// <summary>
        /// Ids of the sessions in the last sent report, kept as a deferred query over that report's
        /// list and read again by OnUploadCompleted to delete them.
        /// </summary>
        private IEnumerable<string> pendingSessionIds;

        private string targetUrl = "http://test.analytics.example:8080/aar.do";

        private readonly TimeSpan minSendInterval = new TimeSpan(0, 3, 0);

        /// <summary>
        /// Stamped just before each upload and reset to MinValue when the upload completes, so
        /// SendReport throttles only on a request still in flight.
        /// </summary>
        private DateTime lastSendTime = DateTime.MinValue;

        private UsageReporter()
        {
            Logger.Log("New URL is " + this.targetUrl);
        }

        private static readonly UsageReporter instance = new UsageReporter();

        public static UsageReporter Instance
        {
            get
            {
                return UsageReporter.instance;
            }
        }

        public void SetTargetUrl(string url)
        {
            this.targetUrl = url;
            Logger.Log("Setting URL is " + this.targetUrl);
        }

        public void ResetTargetUrl()
        {
            this.targetUrl = "http://data.analytics.example/aar.do";
            Logger.Log("Using Default URL is " + this.targetUrl);
        }

        /// <summary>
        /// Blocks the calling thread for SendDelaySeconds, e.g. 5 gives a 5000 ms sleep, then
        /// sends; zero or less sends at once.
        /// </summary>
        public void DelayedSend()
        {
            if (AppSettings.SendDelaySeconds > 0)
            {
                Logger.Log("going to send data after " + AppSettings.SendDelaySeconds);
                Thread.Sleep(AppSettings.SendDelaySeconds * 1000);
            }
            this.SendReport();
        }

        public void SendReport()
        {
            Logger.Log("Die Enter");
            lock (this)
            {
                if (this.lastSendTime != DateTime.MinValue)
                {
                    // E.g. a call 2 minutes after an uncompleted send returns here; one at 3
                    // minutes 1 second goes ahead.
                    if (DateTime.Now.Subtract(this.lastSendTime) <= this.minSendInterval)
                    {
                        Logger.Log("Too Few Requests");
                        return;
                    }
                }
                try
                {
                    List<SessionRecord> list = this.GetPendingSessions();
                    SessionRecord sessionInfoSkip = null;
                    if (list != null && list.Count > 0)
                    {
                        Logger.Log("Catched sessions Count " + list.Count);
                        this.pendingSessionIds = 
                            from k in list
                            select k.SessionId;
                        // The last pending session supplies the app version and, when the live
                        // session is not the persisted one, the start time; with none pending both
                        // come from the live session.
                        sessionInfoSkip = list[list.Count - 1];
                        Logger.Log("To be skipped is " + sessionInfoSkip.SessionId);
                    }
                    else if (SessionManager.Instance != null && SessionManager.Instance.CurrentSession != null)
                    {
                        Logger.Log("Catched sessions is 0 use whats available");
                    }
                    else
                    {
                        Logger.Log("Session Tracker null");
                    }
                    DateTime startTime;
                    // If the in-memory session's id differs from CurrentSessionId, for example
                    // after EndSession cleared it, the live record is not an active session, so
                    // the last pending session's start time is used instead.
                    if (sessionInfoSkip != null && !SessionManager.Instance.CurrentSession.SessionId.Equals(AppSettings.CurrentSessionId))
                    {
                        startTime = sessionInfoSkip.StartTime;
                    }
                    else
                    {
                        startTime = SessionManager.Instance.CurrentSession.StartTime;
                    }
                    string appVersion;
                    if (sessionInfoSkip != null)
                    {
                        appVersion = sessionInfoSkip.AppVersion;
                    }
                    else
                    {
                        appVersion = SessionManager.Instance.CurrentSession.AppVersion;
                    }
                    List<PropertyEntry> deviceProperties = GetDeviceProperties();
                    SessionReport report = new SessionReport(AppSettings.ApiKey, appVersion, startTime, deviceProperties, list);
                    PostUploader uploader = new PostUploader();
                    MemoryStream memoryStream = new MemoryStream();
                    report.WriteToStream(new ReportStreamWriter(memoryStream));
                    Logger.Log("Sending Request to URL: " + this.targetUrl + " Size of the Data: " + memoryStream.Length + " Sessions: " + ((this.pendingSessionIds == null) ? "" : string.Join("."
                        , this.pendingSessionIds.ToArray<string>())));
                    // Stamped before Upload so a second SendReport during the request is
                    // throttled.
                    this.lastSendTime = DateTime.Now;
                    uploader.Upload(new Uri(this.targetUrl, UriKind.Absolute), memoryStream.ToArray(), new PostUploader.ResponseCallback(this.OnUploadCompleted));
                    Logger.Log("Request Sent");
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LogLevel.Error, "Error Sending Data" + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Returns the stored sessions without the one matching CurrentSessionId, since that
        /// session is still open; a null result from the store is passed through.
        /// </summary>
        private List<SessionRecord> GetPendingSessions()
        {
            List<SessionRecord> list = AnalyticsSession.GetSessions();
            if (list != null)
            {
                if (list.Count > 0)
                {
                    if (!string.IsNullOrEmpty(AppSettings.CurrentSessionId))
                    {
                        list = list.Where(k => !k.SessionId.Equals(AppSettings.CurrentSessionId)).ToList<SessionRecord>();
                    }
                }
            }
            return list;
        }

        public void OnUploadCompleted(HttpWebResponse response)
        {
            lock (this)
            {
                // Cleared on every completion, success or not, so the next SendReport is not
                // throttled.
                this.lastSendTime = DateTime.MinValue;
                Logger.Log((response != null) ? ("Response Code is " + response.StatusCode.ToString()) : "Response not found");
                if (response != null)
                {
                    // Only a 200 response deletes sessions; any other code or no response leaves
                    // them stored for the next send.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        if (this.pendingSessionIds != null)
                        {
                            Logger.Log("Going to Delete sessions");
                            foreach (string sessionId in this.pendingSessionIds)
                            {
                                AnalyticsSession.DeleteSession(sessionId);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds two device entries: the OS version and a Device value joined as manufacturer,
        /// dot, model.
        /// </summary>
        private static List<PropertyEntry> GetDeviceProperties()
        {
            List<PropertyEntry> list = new List<PropertyEntry>();
            PropertyEntry osVersionEntry = ExtendedPropertyHelper.ToSetting("Os Version", Environment.OSVersion.Version);
            PropertyEntry deviceMake;
            ExtendedPropertyHelper.TryGetDeviceProperty("DeviceManufacturer", out deviceMake);
            PropertyEntry deviceModel;
            ExtendedPropertyHelper.TryGetDeviceProperty("DeviceName", out deviceModel);
            PropertyEntry deviceEntry = ExtendedPropertyHelper.ToSetting("Device", deviceMake.Value + "." + deviceModel.Value);
            list.Add(osVersionEntry);
            list.Add(deviceEntry);
            return list;
        }
    }
}
