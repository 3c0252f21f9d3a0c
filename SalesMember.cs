/*
 * Creates a profit-sharing member record for this device and holds the random source shared across
 * the app. CreateNewProfitSharingMember does its work only while App.PSM is null. It encodes the
 * device's unique ID in Base64, draws candidate codes from GenerateProfitSharingCode and checks
 * each one with the cloud service, then builds the member, stores it in App.PSM and uploads it.
 * Because the method is async void, callers cannot await it, and the outcome is reported through
 * the Events success or failure notifications instead.
 */
using System;
using Microsoft.Phone.Info;
using System.Linq.Expressions;
using System.Device.Location;
using WP8_Battery.Model;


namespace WP8_Battery
{
    public class RandomHelper
    {
        public RandomHelper()
        {

        }

        /// <summary>
        /// A single instance seeded from a new Guid's hash code and shared by every caller, so
        /// repeated draws continue one sequence instead of creating new generators that could start
        /// from the same seed.
        /// </summary>
        public static Random _rnd = new Random(Guid.NewGuid().GetHashCode());

    }

    class SalesMember
    {

        /// <summary>
        /// 账户信息
        /// </summary>
        public async static void CreateNewProfitSharingMember()
        {
            byte[] deviceUniqueId = (byte[])DeviceExtendedProperties.GetValue("DeviceUniqueId");

            string sUDID = Convert.ToBase64String(deviceUniqueId);

            // Nothing happens once a member exists, so repeated calls do not create a second
            // record.
            if (App.PSM == null)
            {
                int mLuck = 0;

                string sPSC = "";

                do
                {
                    sPSC = GenerateProfitSharingCode();
                    bool isAvaiable = await ProfitSharingMemberCloudServices.CheckProfitSharingCodeIsAvailable(sPSC);
                    if (isAvaiable == false)
                    {
                        mLuck = 1;
                    }


                }
                while (mLuck == 0);

                // A new member starts with empty payment details, zero earnings and zero payments
                // issued, stamped with the current UTC time.
                ProfitSharingMember mNewPSM = new ProfitSharingMember();

                mNewPSM.PaymentAccount = "";
                mNewPSM.PaymentAccountType = "";
                mNewPSM.UDID = sUDID;
                mNewPSM.ProfitSharingCode = sPSC;
                mNewPSM.Earnings = 0;
                mNewPSM.PaymentIssued = 0;
                mNewPSM.LastUpdate = DateTime.UtcNow;
                mNewPSM.Culture = HelperLibrary.UICultureHelper.GetUICulture();


                // App.PSM is set before the upload; on failure it is reset to null so that a later
                // call passes the null check above and tries again.
                App.PSM = mNewPSM;
                bool isSubmited = await ProfitSharingMemberCloudServices.UpdateProfitSharingMember(App.PSM);

                if (isSubmited)
                {
                    Events.OnNewProfitSharingMemberCreateSuccessed();
                }
                else
                {
                    App.PSM = null;
                    Events.OnNewProfitSharingMemberCreateFailed();
                }

            }

        }

        private static string GenerateProfitSharingCode()
        {
            string sPSC = "";


            // Builds four groups of three characters, each a digit 0 to 9 followed by two
            // lowercase letters, since Next(97, 123) yields codes 97 to 122, which are a to z. A
            // result looks like 4kd0pz7ma2xe and is always 12 characters long.
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    if (j == 0)
                    {
                        int mLuck = RandomHelper._rnd.Next(0, 10);
                        sPSC = sPSC + mLuck.ToString();
                    }
                    else
                    {
                        char mLuck = Chr(RandomHelper._rnd.Next(97, 123));
                        sPSC = sPSC + mLuck.ToString();
                    }
                }
            }

            return sPSC;

        }

        private static char Chr(int Num)
        {
            return Convert.ToChar(Num);
        }

    }



    

}
