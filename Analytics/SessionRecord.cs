using System;
using System.Collections.Generic;

using System.Globalization;
using System.Linq;

namespace Analytics
{
    /// <summary>
    /// CLASS: SessionRecord
    /// EXTENDS: IReportSerializable
    /// Models and encapsulates a single user session.
    /// </summary>
    class SessionRecord: IReportSerializable
    {
        //const
        public const string SessionIdPrefix = "Session_";
        /// <summary>
        /// Limits: beyond 1000 events the oldest is dropped, at most 100 distinct event names are
        /// summarised, and only the latest 10 errors are kept.
        /// </summary>
        private const int MaxEventLogs = 1000;
        private const int MaxEventSummaries = 100;
        private const int MaxErrorLogs = 10;
        private const int FirstDayOfMonth = 1;

        private string appVersion;           //AppVersion
        private DateTime startTime;         //StartTime
        private DateTime endTime;         //EndTime
        private long pauseTime;             //PauseTime
        private string locale;           //Locale
        private string timeZone;           //TimeZone
        private ConnectionType networkStatus;    //NetworkStatus
        private string userId;           //UserId
        private LocationInfo location;          //Location
        private int pageViewCount;              //PageViewCount
        private SByte jailbroken;            // Jailbroken/Registered defaults to -1, 0=false 1=true
        private SByte cracked;            // Cracked defaults to -1, 0=false 1=true
        private ZalsaNo.Models.Gender userGender;    // UserGender defaults to Unknown
        private DateTime userBirthdate;         //UserBirthdate

        private List<EventLog> eventLogs; //EventLogs
        private bool eventLogComplete;  //EventLogComplete;
        private int numErrors;          //NumErrors;
        private List<ErrorLog> errorLogs; //ErrorLogs    
        
        /// <summary>
        /// CONSTRUCTOR: SessionRecord
        /// </summary>
        public SessionRecord()
        {
            Logger.Log(StringLookup.GetString(2101));
            AppVersion = AppInfo.GetAppVersion();
            // Local time; SessionId and every event offset derive from it.
            StartTime = DateTime.Now;
            // EndTime starts equal to StartTime, so SessionDuration is 0 until EndTime is set.
            EndTime = StartTime;
            PauseTime = 0;
            // The current culture name with one looked-up string replaced by another.
            Locale = CultureInfo.CurrentCulture.Name.Replace(StringLookup.GetString(1540)
                                                            , StringLookup.GetString(2140));
            TimeZone = GetTimeZone();
            // Network status, the jailbroken and cracked flags and the gender all start at -1,
            // meaning unknown.
            NetworkStatus = ConnectionType.NegativeOne;
            Location = null;
            UserId = "";
            PageViewCount = 0;
            Jailbroken = -1;
            Cracked = -1;
            UserGender = ZalsaNo.Models.Gender.Unknown;
            EventLogs = new List<EventLog>();
            // Stays true until AddEventLog has to drop an entry.
            EventLogComplete = true;
            NumErrors = 0;
            ErrorLogs = new List<ErrorLog>();
        }

        /// <summary>
        /// PROPERTY: SessionId
        /// Returns the id generated for this session (by starttime)
        /// </summary>
        public string SessionId
        {
            // Ticks are 100-nanosecond units, so dividing by 10000 gives milliseconds. A StartTime
            // one second after DateTime.MinValue gives the prefix followed by 1000. Sessions
            // started in the same millisecond get the same id.
            get { return StringLookup.GetString(1353) + (StartTime.Ticks / 10000); }
        }
        /// <summary>
        /// PROPERTY: ReportVersion
        /// Returns the block version (v1 for session objects)
        /// </summary>
        public ushort ReportVersion
        {
            get
            {
                // Written as the first field of every session block.
                return 1;
            }
        }

#region Accessors
        /// <summary>
        /// PROPERTY: AppVersion
        /// Application Version
        /// </summary>
        public string AppVersion
        {
            get
            {
                return appVersion;
            }
            set
            {
                appVersion = value;
            }
        }
        /// <summary>
        /// PROPERTY: StartTime
        /// When the session started
        /// </summary>
        public DateTime StartTime
        {
            get
            {
                return startTime;
            }
            private set
            {
                startTime = value;
            }
        }
        /// <summary>
        /// PROPERTY: EndTime
        /// When the session ended
        /// </summary>
        public DateTime EndTime
        {
            get
            {
                return endTime;
            }
            set
            {
                endTime = value;
            }
        }
        /// <summary>
        /// PROPERTY: SessionDuration
        /// Session duration in milliseconds
        /// </summary>
        public long SessionDuration { get { return (long)EndTime.Subtract(StartTime).TotalMilliseconds; } }
        
        /// <summary>
        /// PROPERTY: PauseTime
        /// How long the session has been paused / backgrounded
        /// </summary>
        public long PauseTime
        {
            get
            {
                return pauseTime;
            }
            set
            {
                pauseTime = value;
            }
        }
        /// <summary>
        /// PROPERTY: Locale
        /// The locale of the device this session ran on
        /// </summary>
        public string Locale
        {
            get
            {
                return locale;
            }
            set
            {
                locale = value;
            }
        }
        /// <summary>
        /// PROPERTY: TimeZone
        /// The timezone of the device on which this session ran
        /// </summary>
        public string TimeZone
        {
            get
            {
                return timeZone;
            }
            set
            {
                timeZone = value;
            }
        }
        /// <summary>
        /// PROPERTY: NetworkStatus
        /// The type of network connectivity available
        /// </summary>
        public ConnectionType NetworkStatus
        {
            get
            {
                return networkStatus;
            }
            set
            {
                networkStatus = value;
            }
        }
        /// <summary>
        /// PROPERTY: UserId
        /// The user id
        /// </summary>
        public string UserId
        {
            get
            {
                return userId;
            }
            set
            {
                userId = value;
            }
        }
        /// <summary>
        /// PROPERTY: Location
        /// Holds the user location
        /// </summary>
        public LocationInfo Location
        {
            get
            {
                return location;
            }
            set
            {
                location = value;
            }
        }
        /// <summary>
        /// PROPERTY: HasLocation
        /// Whether a location is set
        /// </summary>
        public bool HasLocation
        {
            get { return Location != null; }
        }

        /// <summary>
        /// PROPERTY: PageViewCount
        /// The number of page views during this session
        /// </summary>
        public int PageViewCount
        {
            get
            {
                return pageViewCount;
            }
            set
            {
                pageViewCount = value;
            }
        }
        /// <summary>
        /// PROPERTY: Jailbroken
        /// Whether this device is jailbroken
        /// </summary>
        public SByte Jailbroken
        {
            get
            {
                return jailbroken;
            }
            set
            {
                jailbroken = value;
            }
        }
        /// <summary>
        /// PROPERTY: Cracked
        /// Whether this is a pirated/cracked app
        /// </summary>
        public SByte Cracked
        {
            get
            {
                return cracked;
            }
            set
            {
                cracked = value;
            }
        }
        /// <summary>
        /// PROPERTY: UserGender
        /// The gender of the app's user
        /// </summary>
        public ZalsaNo.Models.Gender UserGender
        {
            get
            {
                return userGender;
            }
            set
            {
                userGender = value;
            }
        }
        /// <summary>
        /// PROPERTY: UserBirthdate
        /// The birthdate of the app's user
        /// </summary>
        public DateTime UserBirthdate
        {
            get
            {
                return userBirthdate;
            }
            private set
            {
                userBirthdate = value;
            }
        }
        /// <summary>
        /// PROPERTY: EventLogs
        /// List of event logs logged during the session
        /// </summary>
        private List<EventLog> EventLogs
        {
            get
            {
                return eventLogs;
            }
            set
            {
                eventLogs = value;
            }
        }
        /// <summary>
        /// PROPERTY: EventLogComplete
        /// Whether no event logs have been discarded
        /// </summary>
        public bool EventLogComplete
        {
            get
            {
                return eventLogComplete;
            }
            set
            {
                eventLogComplete = value;
            }
        }
        /// <summary>
        /// PROPERTY: NumErrors
        /// Number of errors logged
        /// </summary>
        public int NumErrors
        {
            get
            {
                return numErrors;
            }
            set
            {
                numErrors = value;
            }
        }
        /// <summary>
        /// PROPERTY: ErrorLogs
        /// List of error logs logged during the session
        /// </summary>
        private List<ErrorLog> ErrorLogs
        {
            get
            {
                return errorLogs;
            }
            set
            {
                errorLogs = value;
            }
        }
#endregion

        /// <summary>
        /// Default flags written at the end of the block
        /// </summary>
        public ushort DefaultFlags
        {
            get
            {
                // Written as the last field of the block.
                return 0;
            }
        }
        /// <summary>
        /// Number of stored error logs
        /// </summary>
        public int ErrorLogCount
        {
            get
            {
                // Counts stored logs only, so it is at most 10. NumErrors counts every error ever
                // added.
                return ErrorLogs.Count;
            }
        }
        /// <summary>
        /// Number of stored event logs
        /// </summary>
        public int EventLogCount
        {
            get
            {
                return EventLogs.Count;
            }
        }

        /// <summary>
        /// Reads the session from a report block
        /// </summary>
        /// <param name="reader"></param>
        public void ReadFromStream(ReportStreamReader reader)
        {
            // Fields are read in exactly the order WriteToStream writes them. Adding, removing or
            // reordering a field on one side breaks every later read. EndTime is rebuilt as
            // StartTime plus the stored milliseconds. The birthdate is read only when its flag is
            // true, so otherwise it stays DateTime.MinValue. Event summaries are read only to move
            // past them, because WriteToStream rebuilds them from the event logs. StartTime has to
            // be read before the event logs, since it is handed to ReadEventLogs.
            Logger.Log(StringLookup.GetString(1370));

            // The block version is consumed so the next read starts at AppVersion; its value is
            // not checked.
            reader.ReadUInt16();

            //AppVersion
            AppVersion = reader.ReadString();
            //StartTime
            StartTime = reader.ReadDateTime();
            //EndTime
            EndTime = StartTime.Add(TimeSpan.FromMilliseconds(reader.ReadInt64()));
            //PauseTime
            PauseTime = reader.ReadInt64();
            //Locale
            Locale = reader.ReadString();
            //TimeZone
            TimeZone = reader.ReadString();
            //NetworkStatus
            NetworkStatus = (ConnectionType)reader.ReadSByte();
            //UserId
            UserId = reader.ReadString();
            //Location
            Location = reader.ReadObject<LocationInfo>();
            //PageViewCount
            PageViewCount = reader.ReadInt32();
            //Jailbroken
            Jailbroken = reader.ReadSByte();
            //Cracked
            Cracked = reader.ReadSByte();
            //UserGender
            UserGender = (ZalsaNo.Models.Gender)Convert.ToInt16(reader.ReadSByte());
            //UserBirthdate
            if (reader.ReadBoolean()) 
            UserBirthdate = reader.ReadDateTime();
            //EventSummaries
            List<EventSummary> eventSummaries = reader.ReadList<EventSummary>();
            //EventLogs
            EventLogs = reader.ReadEventLogs<EventLog>(StartTime);
            
            //EventLogsComplete
            EventLogComplete = reader.ReadBoolean();
            //NumErrors
            NumErrors = reader.ReadInt32();
            //LogErrors
            ErrorLogs = reader.ReadList<ErrorLog>();
            //Flags
            reader.ReadUInt16();
            Logger.Log(StringLookup.GetString(1411));
        }
        /// <summary>
        /// Writes the session as a report block
        /// </summary>
        /// <param name="writer"></param>
        public void WriteToStream(ReportStreamWriter writer)
        {Logger.Log(StringLookup.GetString(1448));
            //Block version
            writer.Write(ReportVersion);
            //AppVersion
            writer.Write(AppVersion);
            //StartTime
            writer.WriteDateTime(StartTime);
            //(End - Start) in UTC
            writer.Write((long)EndTime.ToUniversalTime().Subtract(StartTime.ToUniversalTime()).TotalMilliseconds);
            //PauseTime
            writer.Write(PauseTime);
            //Locale
            writer.Write(Locale);
            //TimeZone
            writer.Write(TimeZone);
            //NetworkStatus
            writer.Write((sbyte)NetworkStatus);
            //UserId
            writer.Write(UserId);
            //Location
            writer.WriteObject<LocationInfo>(Location);
            //PageViewCount
            writer.Write(PageViewCount);
            //Jailbroken
            writer.Write(Jailbroken);
            //Cracked
            writer.Write(Cracked);
            //UserGender
            writer.Write((sbyte)UserGender);
            //Birthdate flag
            writer.Write(UserBirthdate != DateTime.MinValue);
            //UserBirthdate
            if (UserBirthdate != DateTime.MinValue) writer.WriteDateTime(UserBirthdate);
            //EventSummaries
            writer.WriteList<EventSummary>(GetEventSummaries());
            //EventLogs
            writer.WriteList<EventLog>(EventLogs);
            //EventLogsComplete
            writer.Write(EventLogComplete);
            //NumErrors
            writer.Write(NumErrors);
            //LogErrors
            writer.WriteList<ErrorLog>(ErrorLogs);
            //Flags
            writer.Write(DefaultFlags);
            // EndTime was written as a difference of UTC values, so a daylight-saving change
            // during the session does not add or remove an hour. The birthdate follows its flag
            // only when it differs from DateTime.MinValue, which marks it as unset. Gender goes
            // out as an sbyte and is read back through Int16, so its values must fit in -128..127.
            Logger.Log(StringLookup.GetString(1491));
        }
        /// <summary>
        /// Creates the timezone string
        /// </summary>
        /// <returns></returns>
        private string GetTimeZone()
        {                                    
            
            string tz = "";
            if (TimeZoneInfo.Local != null)
            {
                Decimal hours = Convert.ToDecimal(TimeZoneInfo.Local.BaseUtcOffset.TotalHours);
                // Truncation is toward zero, so +5.5 becomes 5 and -3.5 becomes -3; half-hour
                // parts of the offset are lost.
                var totalHours = (int) (Decimal.Truncate(hours));
                
                // Daylight saving adds one whole hour to the base offset, checked once, when the
                // session is created.
                if (TimeZoneInfo.Local.IsDaylightSavingTime(DateTime.Now)) { totalHours++; }
                // The string is the prefix, then a sign string chosen by whether the hours are
                // negative, then the absolute hour count. A base offset of -5 during daylight
                // saving gives the negative sign and 4.
                tz = StringLookup.GetString(1530) + (totalHours<0?StringLookup.GetString(1540):StringLookup.GetString(1537)) + Math.Abs(totalHours);
            }
            return tz;
        }              

        /// <summary>
        /// Counts the event logs by name (returns block)
        /// </summary>
        /// <returns></returns>
        private List<EventSummary> GetEventSummaries()        
        {   Logger.Log(StringLookup.GetString(1543));
            var eventCounts = new Dictionary<string,int>();
            
            //Count events by name..
            foreach (EventLog o in EventLogs)
            {                
                // Events with a null name are left out of the summaries.
                if (o.EventName != null)
                {                    
                    if (eventCounts.ContainsKey(o.EventName)) { eventCounts[o.EventName] = eventCounts[o.EventName] + 1; }
                    else { eventCounts.Add(o.EventName, 1); }
                }
            }

            //Create Summary Objects..
            var summaries = new List<EventSummary>();
            // Dictionary key order decides which names are kept under the cap. With more than 100
            // distinct names, the survivors are not picked by count or recency.
            foreach (var name in eventCounts.Keys)
            {
                summaries.Add(new EventSummary(){Name= name,Count=eventCounts[name]});
                // Stops at 100 summaries. The log line reports the cap and the total number of
                // distinct names.
                if (summaries.Count >= MaxEventSummaries) {
                    Logger.Log(StringLookup.GetString(1638)
                            + MaxEventSummaries
                            + StringLookup.GetString(1717)
                            + eventCounts.Keys.Count); break;
                }
            }            
            return summaries;            
        }

        /// <summary>
        /// Adds an event log to the session
        /// </summary>
        /// <param name="eventLog"></param>
        public void AddEventLog(EventLog eventLog)
        {
            // The logged count is the size the list will have after this add.
            Logger.Log(StringLookup.GetString(1742)
                                                    + eventLog.EventName
                                                    + StringLookup.GetString(1779)
                                                    + (EventLogs.Count + 1));
            // Stamps the session start so the event's end time is written as an offset from it;
            // without this the offset would be measured from DateTime.MinValue.
            eventLog.SessionStartTime = StartTime;
            EventLogs.Add(eventLog);
            
            // Dispose of objects if we have too many to store
            if (EventLogs.Count > MaxEventLogs)
            {Logger.Log(StringLookup.GetString(1802) + EventLogs[0].EventName);
                // Drops the oldest entry so the newest 1000 stay, and marks the log incomplete.
                // Nothing here sets EventLogComplete back to true.
                EventLogs.RemoveAt(0);
                EventLogComplete = false;
            }
        }

        /// <summary>
        /// Ends the latest timed event with the given name
        /// and merges the given parameters
        /// </summary>
        /// <param name="eventName"></param>
        /// <param name="parameters"></param>
        public void EndEvent(string eventName, List<EventSegment> parameters)
        {
            Logger.Log(StringLookup.GetString(579) + eventName);
            
            // Searches from the newest entry backwards, so only the most recent timed event with
            // this name is ended. Untimed events and unmatched names leave everything unchanged.
            int i = EventLogs.Count - 1;            
            while (i >= 0)
            {
                if (EventLogs[i].Timed && eventName.Equals(EventLogs[i].EventName))
                {
                    Logger.Log(StringLookup.GetString(1879));
                    EventLogs[i].EndTime = DateTime.Now;
                    // Union keeps the existing parameters first and skips duplicates. EventSegment
                    // has no equality of its own, so duplicates are judged by reference.
                    EventLogs[i].Parameters = new List<EventSegment>(EventLogs[i].Parameters.Union(parameters));
                    return;
                }
                i--;
            }
        }

        /// <summary>
        /// Adds an error log to the session
        /// </summary>
        /// <param name="errorLog"></param>
        public void AddErrorLog(ErrorLog errorLog)
        {
            // Counts every error, including ones later dropped from ErrorLogs, so NumErrors can
            // exceed the 10 stored.
            NumErrors++;
            Logger.Log(StringLookup.GetString(1944)
                                                    + errorLog.Message
                                                    + StringLookup.GetString(1779)
                                                    + NumErrors);

            ErrorLogs.Add(errorLog);

            // Dispose of objects if we have too many to store
            if (ErrorLogs.Count > MaxErrorLogs)
            {Logger.Log(StringLookup.GetString(1987) + ErrorLogs[0].Message);
                // Drops the oldest so only the latest 10 remain.
                ErrorLogs.RemoveAt(0);
            }
        }       


        /// <summary>
        /// Sets the user birthdate from the given age
        /// </summary>
        /// 
        public void SetBirthdateFromAge(int age)
        {
            // The day is forced to the 1st, so only year and month carry meaning: age 30 given on
            // any day of month M of year Y yields the 1st of M in year Y-30.
            DateTime temp = DateTime.Now.AddYears(age * -1);
            UserBirthdate = new DateTime(temp.Year, temp.Month, FirstDayOfMonth);
            Logger.Log(StringLookup.GetString(2064) + UserBirthdate.ToString());
        }
    }
}
