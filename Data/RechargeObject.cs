/*
 * Builds a fixed list of charging and battery-care tips as ConversationObject items, each with a
 * title, a teaser and one BodyObject. The constructor picks Simplified Chinese, Traditional
 * Chinese, or English for any other UI culture, and each branch adds the same six topics in the
 * same order. All the text is written into the code.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using HelperLibrary;

namespace WP8_Battery.Data
{
    /// <summary>
    /// An ObservableCollection filled only by its constructor, so a bound view gets the complete
    /// list of six items.
    /// </summary>
    public class RechargeObject : ObservableCollection<ConversationObject>
    {
        /// <summary>
        /// The content depends on the UI culture when the object is created. Nothing updates the
        /// list afterwards.
        /// </summary>
        public RechargeObject()
        {
            // GetUICulture may be called twice, once here and once in the else-if check. Any value
            // other than the two Chinese cultures gives the English list.
            if (UICultureHelper.GetUICulture() == UICultureType.SimplifiedChinese)
            {
                // Each topic is created with a title and a teaser, and then gets exactly one
                // BodyObject that holds the full text.
                var chargingTips = new ConversationObject("充电技巧", "请使用原厂的充电设备...");
                chargingTips.Add(new BodyObject("为了能够更有效率地为您的Windows 手机进行充电，秘诀就是尽可能使用原厂的充电设备。如果您打算使用USB进行充电，请确保您的计算机是开机。\n请特别留意，如果您的计算机是处于关机或休眠的状态，有可能使手机电量消耗殆尽。"));
                var normalCharge = new ConversationObject("正常充放电", "切勿頻繁的充放電...");
                // Values such as the 50% level here, 6 hours in the next topic and 20% in the last
                // one exist only as text for the reader. No code here reads them or acts on them.
                normalCharge.Add(new BodyObject("您的电池寿命，取决于充放电次数，请于电量减少至50%时再行充电周期，可有效增加电池寿命。"));
                var AvoidOverCharge = new ConversationObject("避免过度充电", "充电时间不宜过久...");
                AvoidOverCharge.Add(new BodyObject("请控制充电时间，在充饱电后，请于6小时内将手机从充电器上移除。"));
                var LetItBreathe = new ConversationObject("保持通风", "充电时请保持手机及充电设备的通风...");
                LetItBreathe.Add(new BodyObject("当您的Windows手机在充电时，会产生多余的热量，因此请让手机和充电设备保持在通风的状况，避免充电时过热，进而影响电池寿命，也请勿于包包内使用移动电源，这除了会影响电池寿命，也有可能导致过热并引起火灾。"));
                var Temperature = new ConversationObject("避免手机温度过高", "让您的手机维持在最舒适的温度状态...");
                // This text gives 0° to 35°C as the working range and 22°C as the best
                // temperature.
                Temperature.Add(new BodyObject("体温过高会不舒适，手机也和你一样。Windows 手机能够在0°到35°C时正常工作，不过最佳的温度是在22°C，如果能保持这个温度，可以确保手机良好运作，电池寿命也会跟着增加。"));
                var ChargeCycle = new ConversationObject("维持正常充电周期", "通过定期充电来保养锂电池...");
                ChargeCycle.Add(new BodyObject("若要适当保养锂电池，重要的是要保持电池中的电子处于活跃状态移动。因此，如果您长时间不使用手机，每月也一定要充电一次。\n另外，当电源小于20％，打开“电池+”让您的Windows手机开始充电，我们的应用程序将在充电时保护您的电池。"));

                // The Add order sets the display order: charging tips, normal charging,
                // overcharging, ventilation, temperature, charge cycle.
                this.Add(chargingTips);
                this.Add(normalCharge);
                this.Add(AvoidOverCharge);
                this.Add(LetItBreathe);
                this.Add(Temperature);
                this.Add(ChargeCycle);
            }
            else if(UICultureHelper.GetUICulture() == UICultureType.TraditionalChinese)
            {
                // The Traditional Chinese branch uses the same six variables and the same Add
                // order as the Simplified branch, so topic indexes match across languages.
                var chargingTips = new ConversationObject("充電技巧", "請使用原廠的充電設備...");
                chargingTips.Add(new BodyObject("為了能夠更有效率地為您的Windows 手機進行充電，秘訣就是盡可能使用原廠的充電設備。如果您打算使用USB進行充電，請確保您的電腦是開機。\n請特別留意，如果您的電腦是處於關機或休眠的狀態，有可能使手機電量消耗殆盡。"));
                var normalCharge = new ConversationObject("正常充放電", "切勿頻繁的充放電...");
                normalCharge.Add(new BodyObject("您的電池壽命，取決於充放電次數，請於電量減少至50%時再行充電週期，可有效增加電池壽命。"));
                var AvoidOverCharge = new ConversationObject("避免過度充電", "充電時間不宜過久...");
                AvoidOverCharge.Add(new BodyObject("請控制充電時間，在充飽電後，請於6小時內將手機從充電器上移除。"));
                var LetItBreathe = new ConversationObject("保持通風", "充電時請保持手機及充電設備的通風...");
                LetItBreathe.Add(new BodyObject("當您的Windows手機在充電時，會產生多餘的熱量，因此請讓手機和充電設備保持在通風的狀況，避免充電時過熱，進而影響電池壽命，也請勿于包包內使用移動電源，這除了會影響電池壽命，也有可能導致過熱並引起火災。"));
                var Temperature = new ConversationObject("避免手機溫度過高", "讓您的手機維持在最舒適的溫度狀態...");
                Temperature.Add(new BodyObject("體溫過高會不舒適，手機也和你一樣。Windows 手機能夠在0°到35°C時正常工作，不過最佳的溫度是在22°C，如果能保持這個溫度，可以確保手機良好運作，電池壽命也會跟著增加。"));
                var ChargeCycle = new ConversationObject("維持正常充電週期", "通過定期充電來保養鋰電池...");
                ChargeCycle.Add(new BodyObject("若要適當保養鋰電池，重要的是要保持電池中的電子處於活躍狀態移動。因此，如果您長時間不使用手機，每月也一定要充電一次。\n另外，當電源小於20％，打開“電池+”讓您的Windows手機開始充電，我們的應用程式將在充電時保護您的電池。"));

                this.Add(chargingTips);
                this.Add(normalCharge);
                this.Add(AvoidOverCharge);
                this.Add(LetItBreathe);
                this.Add(Temperature);
                this.Add(ChargeCycle);
            }
            else
            {
                // This English branch is reached for any culture value other than the two Chinese
                // ones.
                var chargingTips = new ConversationObject("Charging Tips", "Use its own power adapter...");
                chargingTips.Add(new BodyObject ("To Charge the fastest for the Windows Phone, use its own power adapter.\nWhen using the USB charging for the Windows Phone Make sure your computer is turned on. If the Windows Phone is closed or connected to the computer to sleep, Windows Phone battery may drain."));
                var normalCharge = new ConversationObject("Normal Charge", "Charge your Windows Phone usually depends...");
                normalCharge.Add(new BodyObject("Charge your Windows Phone usually depends on usage to reduce the cycle times and extend the battery’s life."));
                var AvoidOverCharge = new ConversationObject("Avoid Over Charge", "Control the charging time...");
                AvoidOverCharge.Add(new BodyObject("Control the charging time, unplug your Windows Phone within 6h after charging completed."));
                var LetItBreathe = new ConversationObject("Let It Breathe", "Charging your Windows Phone while in certain...");
                LetItBreathe.Add(new BodyObject("Charging your Windows Phone while in certain carrying cases may generate excess heat, which can affect battery capacity. If you notice that your Windows Phone gets hot when you charge it, take it out of its case first."));
                var Temperature = new ConversationObject("Windows Phone Temperature Range", "Your Windows Phone works best from 0° to 35° C...");
                Temperature.Add(new BodyObject("Your Windows Phone works best from 0° to 35° C. Keep your Windows Phone close as possible to the room temperature (22° C)"));
                var ChargeCycle = new ConversationObject("Regular Charge Cycle", "Excessive use of applications such as games...");
                ChargeCycle.Add(new BodyObject("For proper maintenance of a lithium based battery, it’s important to keep the electrons in it moving occasionally. Be sure to go through at least one charge cycle per month.\nWhen the power is less than 20%, turn on “Battery+” and charge your Windows Phone. Our application will protect your battery while charging."));
                // These are the same six Adds in the same order as the Chinese branches, so Count
                // is 6 whichever branch runs.
                this.Add(chargingTips);
                this.Add(normalCharge);
                this.Add(AvoidOverCharge);
                this.Add(LetItBreathe);
                this.Add(Temperature);
                this.Add(ChargeCycle);
            }
        }
    }
}
