/*
 * Persists per-session analytics records as files in one isolated-storage folder and caps how many
 * are kept. A single eagerly created instance ensures the folder exists, and the static methods
 * list, load, save and delete records there, passing the folder name and, when listing, a second
 * lookup value as the filter. EndSession is the write path: it stamps, saves and then trims, so
 * older files are removed only after a new one is written.
 */
using System.Linq;

namespace Analytics
{
    class AnalyticsSession
    {
        public const string AnalyticsFolder = "Telemetry";

        private AnalyticsSession()
        {
            IsolatedStorageHelper.EnsureDirectory(StringLookup.Get(3680));
        }

        /// <summary>
        /// Created once during type initialization, which runs the constructor's directory check.
        /// </summary>
        private static readonly AnalyticsSession instance = new AnalyticsSession();

        public static AnalyticsSession Instance { get { return instance; } }

        public void Track()
        {
            Logger.Log(StringLookup.Get(3589));
        }

        public static System.Collections.Generic.List<SessionRecord> GetSessions() // load stored sessions
        {
            return IsolatedStorageHelper.LoadAll<SessionRecord>(StringLookup.Get(3680), StringLookup.Get(1353));
        }

        public static SessionRecord GetLatestSession() // load last session
        {
            var fileNames = IsolatedStorageHelper.ListFiles(StringLookup.Get(3680), StringLookup.Get(1353));

            if (fileNames.Count() > 0)
            {
                Logger.Log(StringLookup.Get(3693) + fileNames[fileNames.Count() - 1]);
                // Treats the last name in the listing as the latest session, so the result depends
                // on the order ListFiles returns; with no files the method returns null.
                return IsolatedStorageHelper.Load<SessionRecord>(StringLookup.Get(3680), fileNames[fileNames.Count() - 1]);
            }

            return null;
        }

        public static void EndSession(SessionRecord session) // save
        {
            session.EndTime = System.DateTime.Now;
            IsolatedStorageHelper.EnsureDirectory(StringLookup.Get(3680));
            // The record is stored under its SessionId, the same name DeleteSession takes to
            // remove it.
            IsolatedStorageHelper.Save(StringLookup.Get(3680), session.SessionId, session);
            TrimSessions();
        }

        public static void DeleteSession(string sessionId) // delete
        {
            Logger.Log(StringLookup.Get(3708) + sessionId);
            IsolatedStorageHelper.Delete(StringLookup.Get(3680), sessionId);
        }

        public static System.Collections.Generic.List<SessionRecord> LoadAllSessions() // get all sessions
        {
            System.Collections.Generic.List<SessionRecord> result = new System.Collections.Generic.List<SessionRecord>();

            var fileNames = IsolatedStorageHelper.ListFiles(StringLookup.Get(3680), StringLookup.Get(1353));
            foreach (var fileName in fileNames)
            {
                var data = IsolatedStorageHelper.ReadFileBytes(StringLookup.Get(3680), fileName);
                result.Add(IsolatedStorageHelper.Deserialize<SessionRecord>(data));
            }

            return result;
        }

        private static void TrimSessions() // limit the number of stored sessions
        {
            lock (typeof(AnalyticsSession))
            {
                var fileNames = IsolatedStorageHelper.ListFiles(StringLookup.Get(3680), StringLookup.Get(1353));

                if (fileNames.Length > AppSettings.MaxStoredSessions)
                {
                    // Deletes from the front of the listing and keeps the last MaxStoredSessions
                    // names; with 12 files and a limit of 10, indices 0 and 1 are removed.
                    for (int i = 0; i < fileNames.Length - AppSettings.MaxStoredSessions; i++) // keep the newest sessions
                    {
                        Logger.Log(StringLookup.Get(3743) + fileNames[i]);
                        IsolatedStorageHelper.Delete(StringLookup.Get(3680), fileNames[i]);
                    }
                }
            }
        }

    }
}
