/*
 * Parts of a usage session report and the small types around them. Each serializable part writes
 * its fields to a ReportStreamWriter and reads them back from a ReportStreamReader in the same
 * order and with the same types, so a change to one method of a pair must be made to the other.
 * EventLog stores its end time only as milliseconds after SessionStartTime, so that start must be
 * set before reading and must match the one used when writing. AppInfo reports the version number
 * from BatteryConfig's defaults.
 */
using System;
using System.Collections.Generic;

namespace Analytics
{
    /// <summary>
    /// Network status of a session: -1 unknown, 0 none, 1 other, 2 Wi-Fi, 3 cellular.
    /// </summary>
    enum ConnectionType : sbyte { NegativeOne = -1, Zero, One, Two, Three }

    class AppInfo
    {
        public static string GetAppVersion()
        {
            return BatteryConfig.DefaultSettings.CurrentVersionNumber;
        }
    }

    class LocationInfo : IReportSerializable
    {
        public void ReadFromStream(ReportStreamReader reader) { }
        public void WriteToStream(ReportStreamWriter writer) { }
    }

    class EventSegment
    {
    }

    /// <summary>
    /// An event logged during a session; its end time is kept relative to the session's start.
    /// </summary>
    class EventLog : IReportSerializable
    {
        public string EventName { get; set; }
        public bool Timed { get; set; }
        public DateTime SessionStartTime { get; set; }
        public DateTime EndTime { get; set; }
        public List<EventSegment> Parameters { get; set; }

        public void ReadFromStream(ReportStreamReader reader)
        {
            EventName = reader.ReadString();
            Timed = reader.ReadBoolean();
            // With SessionStartTime at 10:00:00, a stored 90000 gives an EndTime of 10:01:30; if
            // SessionStartTime is left at its default, the end time is counted from
            // DateTime.MinValue.
            EndTime = SessionStartTime.AddMilliseconds(reader.ReadInt64());
        }

        public void WriteToStream(ReportStreamWriter writer)
        {
            writer.Write(EventName);
            writer.Write(Timed);
            // The cast drops any fraction of a millisecond, so an end 1500.7 ms after the start is
            // written as 1500, and an end before the start gives a negative count.
            writer.Write((long)EndTime.Subtract(SessionStartTime).TotalMilliseconds);
        }
    }

    class EventSummary : IReportSerializable
    {
        public string Name { get; set; }
        public int Count { get; set; }

        public void ReadFromStream(ReportStreamReader reader)
        {
            Name = reader.ReadString();
            // Read back as a 32-bit int, matching the Int32 that WriteToStream writes.
            Count = reader.ReadInt32();
        }

        public void WriteToStream(ReportStreamWriter writer)
        {
            writer.Write(Name);
            writer.Write(Count);
        }
    }

    class ErrorLog : IReportSerializable
    {
        public string Message { get; set; }

        public void ReadFromStream(ReportStreamReader reader)
        {
            Message = reader.ReadString();
        }

        public void WriteToStream(ReportStreamWriter writer)
        {
            writer.Write(Message);
        }
    }
}

namespace ZalsaNo.Models
{
    enum Gender { Unknown = -1 }
}
