/*
 * Holds the battery app's alert, tile, invite and sleep-mode options as plain settable properties.
 * The constructor fills in defaults with every switch turned on. Startup overwrites this instance
 * in place with every value from another instance, including the helper counter, so any code
 * already holding a reference to this object sees the copied values without swapping objects.
 */
using System;

namespace BatterySetting
{
    public class Setting
    {
        public bool IsStartAnimationOpened { get; set; }

        public bool IsLowBatteryAlertOpened { get; set; }

        public bool IsChargingCompletedAlertOpened { get; set; }

        public bool IsPowerConsumptionAlertOpened { get; set; }

        public bool IsFreeAppsPromoOpened { get; set; }

        public bool IsNewUpdateAlertOpened { get; set; }

        public bool IsShowBatteryLifeOnSmallTileOpened { get; set; }

        /////////////////////////////////////////////////////////
        // 3 property, which declare that user invite to join to 
        // social networks, to like facebook page these fields
        // wound be changed after user do some action
        /////////////////////////////////////////////////////////
        public bool IsInviteOpenProfitSharing { get; set; }

        public bool IsInviteRate { get; set; }

        public bool IsInviteJoinToSocialNetWork { get; set; }
        ///////////////////////////////////////////////////////////////

        public bool IsSleepModeOpened { get; set; }

        /// <summary>
        /// Nullable, so either sleep-mode bound can be absent; this class never checks that From
        /// comes before To.
        /// </summary>
        public DateTime? SleepModeTo { get; set; }

        public DateTime? SleepModeFrom { get; set; }

        /// <summary>
        /// Plain ints with no range check here; the defaults are 20 for this threshold and 15 for
        /// the low-battery one.
        /// </summary>
        public int PowerConsumptionPercentage { get; set; }

        public int ChargingCompletedNumber { get; set; }

        public int LowBatteryPercentage { get; set; }


        ///////////////////////////////////////////
        /// HelperFields
        //////////////////////////////////////////
        
        /// <summary>
        /// This field is helper. We need this field to count, 
        /// how meny time user charged the pnone. If value of the 
        /// CurrentChargingCompletedNumber == ChargingCompletedNumber
        /// (that is user define time), then we need to show alert that
        /// battery is full. 
        /// </summary>
        public int CurrentChargingCompletedNumber { get; set; }


        public Setting()
        {
            IsStartAnimationOpened = true;

            IsLowBatteryAlertOpened = true;

            IsChargingCompletedAlertOpened = true;

            IsPowerConsumptionAlertOpened = true;

            IsFreeAppsPromoOpened = true;

            IsNewUpdateAlertOpened = true;

            IsShowBatteryLifeOnSmallTileOpened = true;

            IsInviteJoinToSocialNetWork = true;

            IsInviteOpenProfitSharing = true;

            IsInviteRate = true;

            IsSleepModeOpened = true;

            // The default From falls on the day before this To, so the default quiet window runs
            // from 22:30 across midnight to 07:30.
            SleepModeTo = new DateTime(2014, 1, 2, 7, 30, 0);

            SleepModeFrom = new DateTime(2014, 1, 1, 22, 30, 0);

            PowerConsumptionPercentage = 20;

            ChargingCompletedNumber = 3;

            LowBatteryPercentage = 15;

            // Starts the counter at zero so a new settings object has counted no completed charges
            // toward the default threshold of 3.
            CurrentChargingCompletedNumber = 0;
        }


        /// <summary>
        /// Copies value field by field rather than replacing the object; a null value throws
        /// NullReferenceException on the first read, before any field here is changed.
        /// </summary>
        public void Startup(Setting value)
        {
            IsStartAnimationOpened = value.IsStartAnimationOpened;

            IsLowBatteryAlertOpened = value.IsLowBatteryAlertOpened;

            IsChargingCompletedAlertOpened = value.IsChargingCompletedAlertOpened;

            IsPowerConsumptionAlertOpened = value.IsPowerConsumptionAlertOpened;

            IsFreeAppsPromoOpened = value.IsFreeAppsPromoOpened;

            IsNewUpdateAlertOpened = value.IsNewUpdateAlertOpened;

            IsShowBatteryLifeOnSmallTileOpened = value.IsShowBatteryLifeOnSmallTileOpened;

            IsInviteJoinToSocialNetWork = value.IsInviteJoinToSocialNetWork;

            IsInviteOpenProfitSharing = value.IsInviteOpenProfitSharing;

            IsInviteRate = value.IsInviteRate;

            IsSleepModeOpened = value.IsSleepModeOpened;

            SleepModeTo = value.SleepModeTo;
            
            SleepModeFrom = value.SleepModeFrom;

            PowerConsumptionPercentage = value.PowerConsumptionPercentage;

            ChargingCompletedNumber = value.ChargingCompletedNumber;

            LowBatteryPercentage = value.LowBatteryPercentage;

            // The helper counter is copied too, so copying from another instance also carries over
            // its progress toward ChargingCompletedNumber instead of restarting at zero.
            CurrentChargingCompletedNumber = value.CurrentChargingCompletedNumber;
        }
    }
}
