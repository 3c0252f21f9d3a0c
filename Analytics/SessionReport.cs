/*
 * Builds, writes and reads a fixed-layout report made of a header followed by a property list and
 * a session list, through the `IReportSerializable` pair `ReadFromStream` and `WriteToStream`. The
 * full constructor fills the report from live values and derives its timestamps from the session
 * list. The parameterless constructor leaves the scalar fields at their defaults so
 * `ReadFromStream` can fill them. The two stream methods must handle fields in the same order and
 * with the same widths, or later fields shift.
 */
using System;
using System.Collections.Generic;

namespace Analytics
{
    internal class SessionReport: IReportSerializable
    {
        #region Fields
        /// <summary>
        /// These constants are only surfaced through the header properties. `PROTOCOL_VERSION`
        /// backs both `ProtocolVersion` and `FormatVersion`.
        /// </summary>
        private const int PROTOCOL_VERSION = 15;
        private const int RESERVED_SHORT = 0;
        private const long RESERVED_LONG = 0L;
        private const ushort RESERVED_FLAGS = 0;
        private const ushort MESSAGE_TYPE = 15;
        private const int RESERVED_TRAILER = 0;
        private const int PLATFORM_CODE = 9;
        #endregion

        #region Constructors

        /// <summary>
        /// Default Constructor
        /// </summary>
        public SessionReport()
        {
            Logger.Log("RequestHeader creating");
            // Only the lists are initialised here; timestamps and strings stay at their defaults
            // until `ReadFromStream` runs.
            this.Properties = new List<PropertyEntry>();
            this.Sessions = new List<SessionRecord>();
        }

        /// <summary>
        /// Instantiate SessionReport with params
        /// </summary>
        public SessionReport(string apiKey, string appVersion, DateTime initialTimestamp, List<PropertyEntry> properties, List<SessionRecord> sessions)
        {
            Logger.Log("RequestHeader creating with all params");
            // `TimeStamp` is taken from the clock at construction, not from `initialTimestamp`.
            TimeStamp = DateTime.Now;
            APIKey = apiKey;
            AppVersion = appVersion;
            FlurryID = GenerateFlurryId();
            InitialTimeStamp = AppSettings.InitialTimeStamp;
            // Uses the last session's start when any sessions exist. For example, sessions
            // starting at 10:00 and 10:30 give 10:30. With a null or empty list it falls back to
            // `initialTimestamp`, which is otherwise unused.
            SessionTimeStamp = sessions == null || sessions.Count <= 0 ? initialTimestamp : sessions[sessions.Count - 1].StartTime;
            Properties = properties;
            Sessions = sessions;

            // With no stored setting, `InitialTimeStamp` takes the value of `SessionTimeStamp`
            // computed just above, so it must be assigned before this check.
            if (InitialTimeStamp == DateTime.MinValue) // if timestamp is incorrect, initialize to the session's timestamp.
            {
                InitialTimeStamp = SessionTimeStamp;
            }
        }
        #endregion

        #region Header Values
        public ushort ProtocolVersion
        {
            get { return PROTOCOL_VERSION; }
        }

        public ushort ReservedShort
        {
            get { return RESERVED_SHORT; }
        }

        public long ReservedLong
        {
            get { return RESERVED_LONG; }
        }

        public ushort ReservedFlags
        {
            get { return RESERVED_FLAGS; }
        }

        public ushort PlatformCode
        {
            get { return PLATFORM_CODE; }
        }

        /// <summary>
        /// Returns the same constant as `ProtocolVersion`, so both header slots carry 15.
        /// </summary>
        public ushort FormatVersion
        {
            get { return PROTOCOL_VERSION; }
        }

        public ushort ReservedTrailer
        {
            get { return RESERVED_TRAILER; }
        }
        #endregion

        #region Properties
        public DateTime TimeStamp { get; private set; }
        public string APIKey { get; private set; }
        public string AppVersion { get; private set; }
        public string FlurryID { get; private set; }
        public DateTime InitialTimeStamp { get; private set; }
        public DateTime SessionTimeStamp { get; private set; }
        public List<PropertyEntry> Properties { get; private set; }
        public List<SessionRecord> Sessions { get; private set; }
        #endregion

        #region Methods

        /// <summary>
        /// Populate the request header from the specified stream
        /// </summary>
        public void ReadFromStream(ReportStreamReader readableStream)
        {
            Logger.Log("RequestHeader.ReadFromStream");
            // The six leading reads consume `ProtocolVersion`, `ReservedShort`, `ReservedLong`,
            // `ReservedFlags`, `PlatformCode` and `FormatVersion` in write order, with matching
            // 2/2/8/2/2/2 widths. Their values are dropped because the properties return
            // constants.
            readableStream.ReadUInt16();
            readableStream.ReadUInt16();
            readableStream.ReadInt64();
            readableStream.ReadUInt16();
            readableStream.ReadUInt16();
            readableStream.ReadUInt16();
            TimeStamp = readableStream.ReadDateTime();
            APIKey = readableStream.ReadString();
            AppVersion = readableStream.ReadString();
            // Skips the `ushort` `ReservedTrailer` that `WriteToStream` places between
            // `AppVersion` and `FlurryID`.
            readableStream.ReadUInt16();
            FlurryID = readableStream.ReadString();
            InitialTimeStamp = readableStream.ReadDateTime();
            SessionTimeStamp = readableStream.ReadDateTime();
            // Replaces any lists set by a constructor with the ones read from the stream.
            Properties = readableStream.ReadList<PropertyEntry>();
            Sessions = readableStream.ReadList<SessionRecord>();
            Logger.Log("RequestHeader.ReadFromStream completed");
        }

        public void WriteToStream(ReportStreamWriter writableStream)
        {
            Logger.Log(StringLookup.GetString(1072));
            // Field order here defines the wire layout that `ReadFromStream` mirrors. Reordering
            // or changing a type breaks reading of everything after it.
            writableStream.Write(ProtocolVersion);
            writableStream.Write(ReservedShort);
            writableStream.Write(ReservedLong);
            writableStream.Write(ReservedFlags);

            writableStream.Write(PlatformCode);
            writableStream.Write(FormatVersion);

            writableStream.WriteDateTime(TimeStamp);
            writableStream.Write(APIKey);
            writableStream.Write(AppVersion);
            // `ReservedTrailer` is typed `ushort`, so it is written as two bytes even though its
            // backing constant is an `int`.
            writableStream.Write(ReservedTrailer);
            writableStream.Write(FlurryID);
            writableStream.WriteDateTime(InitialTimeStamp);
            writableStream.WriteDateTime(SessionTimeStamp);
            writableStream.WriteList<PropertyEntry>(Properties);
            writableStream.WriteList<SessionRecord>(Sessions);
            Logger.Log(StringLookup.GetString(1125));
        }

        private static String GenerateFlurryId()
        {
            String uniqueId = "FTP";

            // Attempt to retrieve the device unique ID
            PropertyEntry uniqueIdProperty;
            // The device value is appended only when the lookup succeeds, returns an entry, and
            // that entry's `Value` is non-empty. Any other outcome yields the bare prefix.
            if (ExtendedPropertyHelper.TryGetDeviceProperty("DeviceUniqueId", out uniqueIdProperty)
                && uniqueIdProperty != null
                && !string.IsNullOrEmpty(uniqueIdProperty.Value))
            {
                return uniqueId + uniqueIdProperty.Value;
            }

            Logger.Log("Generate FlurryID: " + uniqueId);
            // Without a device ID every report gets the same identifier, the bare prefix.
            return uniqueId;
        } 
        #endregion
    }
}
