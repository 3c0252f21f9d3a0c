using System;
using System.Collections.Generic;

namespace BatteryInfo
{
    /// <summary>
    /// Holds charge-tracking state (counts, charge history, record counters, timestamps), which
    /// Startup can overwrite from another instance.
    /// </summary>
    public class Stats
    {
        public DateTime LastRecordTime { get; set; }
        
        public int ChargesNumber { get; set; }
        
        public DateTime LastChargeTime { get; set; }
        
        public bool IsCharging { get; set; }
        
        public List<int> ChargesHistory { get; set; }
        public int RecordTimes { get; set; }
        public int RecordHistoryTimes { get; set; }

        /// <summary>
        /// Starts not charging, with zero counters, an empty history and both timestamps at tick
        /// zero, which equals DateTime.MinValue.
        /// </summary>
        public Stats()
        {
            IsCharging = false;
            ChargesNumber = 0;
            LastChargeTime = new DateTime(0);
            LastRecordTime = new DateTime(0);
            ChargesHistory = new List<int>();
            RecordTimes = 0;
            RecordHistoryTimes = 0;
        }

        /// <summary>
        /// Copies each property from value, which must not be null. ChargesHistory is assigned by
        /// reference, so both instances then share one list.
        /// </summary>
        public void Startup(Stats value)
        {
            IsCharging = value.IsCharging;
            ChargesNumber = value.ChargesNumber;
            LastChargeTime = value.LastChargeTime;
            LastRecordTime = value.LastRecordTime;
            ChargesHistory = value.ChargesHistory;
            RecordTimes = value.RecordTimes;
            RecordHistoryTimes = value.RecordHistoryTimes;
        }
    }
}
