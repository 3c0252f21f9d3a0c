/*
 * Tracks the process's single live analytics session and persists its lifecycle through
 * AppSettings and AnalyticsSession. BeginSession keeps the record when its id matches the
 * persisted CurrentSessionId, otherwise tries to resume the latest stored session, and only then
 * starts a new one. Pause and End both save a matching live record and replace it with a fresh
 * one; only End clears the persisted id. All changes run under a lock on the singleton.
 */
using System;
using System.Threading;

namespace Analytics
{
    internal class SessionManager
    {
        private enum SessionEvent
        {
            Start,
            Pause,
            End
        }

        /// <summary>
        /// The in-memory record counts as the active session only while its SessionId equals
        /// AppSettings.CurrentSessionId.
        /// </summary>
        private SessionRecord currentSession;

        private SessionManager()
        {
            this.currentSession = new SessionRecord();
        }

        private static readonly SessionManager instance = new SessionManager();

        public static SessionManager Instance
        {
            get
            {
                return SessionManager.instance;
            }
        }

        public SessionRecord CurrentSession
        {
            get
            {
                return this.currentSession;
            }
        }

        public void BeginSession()
        {
            // TryContinueSession and ChangeSession take this same lock; Monitor locks are
            // re-entrant, so calling them from inside it does not block.
            lock (this)
            {
                if (!string.IsNullOrEmpty(AppSettings.CurrentSessionId))
                {
                    if (AppSettings.CurrentSessionId.Equals(this.currentSession.SessionId))
                    {
                        return;
                    }
                    if (this.TryContinueSession())
                    {
                        return;
                    }
                }
                this.ChangeSession(SessionManager.SessionEvent.Start);
            }
            // Set only while InitialTimeStamp is still unset, so it keeps the start time of the
            // first session begun and later calls leave it alone.
            if (AppSettings.InitialTimeStamp == DateTime.MinValue)
            {
                AppSettings.InitialTimeStamp = this.currentSession.StartTime;
                Logger.Log("First Session Start Time " + AppSettings.InitialTimeStamp);
            }
        }

        public void PauseSession()
        {
            this.ChangeSession(SessionManager.SessionEvent.Pause);
        }

        public void EndSession()
        {
            this.ChangeSession(SessionManager.SessionEvent.End);
        }

        /// <summary>
        /// Resumes the latest stored session only when it carries the persisted id and ended less
        /// than ContinueSessionSeconds ago; a window of zero or less never resumes.
        /// </summary>
        private bool TryContinueSession()
        {
            lock (this)
            {
                if (!string.IsNullOrEmpty(AppSettings.CurrentSessionId))
                {
                    SessionRecord sessionInfo = AnalyticsSession.GetLatestSession();
                    Logger.Log("Catch session");
                    if (sessionInfo != null)
                    {
                        Logger.Log("Catched session end time" + AppSettings.ContinueSessionSeconds + " sesion " + sessionInfo.EndTime + " time " + DateTime.Now);
                    }
                    if (sessionInfo != null)
                    {
                        if (AppSettings.CurrentSessionId.Equals(sessionInfo.SessionId))
                        {
                            if (AppSettings.ContinueSessionSeconds > 0)
                            {
                                // With ContinueSessionSeconds 30 and a stored end time 10 seconds
                                // ago, 10 s is under 30 s so the session resumes; at 30 s or more
                                // it does not.
                                if (DateTime.Now.Subtract(sessionInfo.EndTime) < new TimeSpan(0, 0, AppSettings.ContinueSessionSeconds))
                                {
                                    Logger.Log("Session Continuing");
                                    this.currentSession = sessionInfo;
                                    // The gap since the stored end time is added as pause, in
                                    // milliseconds: a 10 second gap adds 10000 to PauseTime.
                                    this.currentSession.PauseTime += (long)(DateTime.Now.Subtract(this.currentSession.EndTime)).TotalMilliseconds;
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Saves the live record only when it is the persisted current session, so a record never
        /// started or already ended is not written again.
        /// </summary>
        private void ChangeSession(SessionManager.SessionEvent sessionEvent)
        {
            lock (this)
            {
                if (!string.IsNullOrEmpty(AppSettings.CurrentSessionId))
                {
                    if (AppSettings.CurrentSessionId.Equals(this.currentSession.SessionId))
                    {
                        Logger.Log("Saving Session " + this.currentSession.SessionId);
                        this.currentSession.EndTime = DateTime.Now;
                        AnalyticsSession.EndSession(this.currentSession);
                    }
                }
                this.currentSession = new SessionRecord();
                if (sessionEvent == SessionManager.SessionEvent.Start)
                {
                    // The network lookup runs on its own thread and writes into the record passed
                    // to it, so ChangeSession returns without waiting for it.
                    Thread thread = new Thread(new ParameterizedThreadStart(SessionManager.instance.UpdateNetworkStatus));
                    thread.Start(this.currentSession);
                    AppSettings.CurrentSessionId = this.currentSession.SessionId;
                    AppSettings.ContinueSessionSeconds = AppSettings.DefaultSessionContinueSeconds;
                    Logger.Log("Create New Session " + this.currentSession.SessionId);
                }
                else
                {
                    if (sessionEvent == SessionManager.SessionEvent.End)
                    {
                        AppSettings.CurrentSessionId = "";
                        Logger.Log("Session Expired");
                    }
                    else
                    {
                        // Pause leaves CurrentSessionId set, so the next BeginSession can resume
                        // the saved record through TryContinueSession.
                        Logger.Log("Wrong Id");
                    }
                }
            }
        }

        private void UpdateNetworkStatus(object session)
        {
            ((SessionRecord)session).NetworkStatus = NetworkInfo.GetNetworkStatus();
        }
    }
}
