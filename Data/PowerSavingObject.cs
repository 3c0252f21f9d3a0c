/*
 * Builds a fixed list of battery-saving tips as a collection of ConversationObject items, each
 * made from a title, a short teaser ending in an ellipsis, and one BodyObject holding the full
 * text. The constructor reads the UI culture through UICultureHelper and fills the list from one
 * of three branches: Simplified Chinese, Traditional Chinese, or English for every other culture.
 * All three branches create the same eleven topics with the same variable names and add them in
 * the same order, so a given index points to the same topic in each language. Nothing is loaded
 * from outside; all the text is written into the code.
 */
using System.Collections.ObjectModel;
using System.Linq;
using HelperLibrary;

namespace WP8_Battery.Data
{
    /// <summary>
    /// Inherits ObservableCollection so that anything bound to it is told about each Add through
    /// CollectionChanged. Here every item is added inside the constructor, so the list is already
    /// full by the time a caller gets the object.
    /// </summary>
    public class PowerSavingObject : ObservableCollection<ConversationObject>
    {
        /// <summary>
        /// Takes no arguments and has no other setup, so the content depends only on the UI culture
        /// at the moment the object is built. Building it again after the culture changes gives a
        /// list in the new language.
        /// </summary>
        public PowerSavingObject()
        {
            // GetUICulture is called here and may be called again in the else-if check below. If
            // the culture is neither SimplifiedChinese nor TraditionalChinese, control goes to the
            // English branch, so there is no case where the list stays empty.
            if (UICultureHelper.GetUICulture() == UICultureType.SimplifiedChinese)
            {
                // Every topic follows the same two steps: create a ConversationObject from a title
                // and a teaser, then Add exactly one BodyObject with the full text. To add a new
                // topic, repeat both steps and then add a matching this.Add call below.
                var MaintenanceManual = new ConversationObject("绝佳的省电秘诀","遵照省电秘诀来提升电池续航力...");
                // The first topic is an introduction that tells the reader to swipe up or down for
                // the other tips, so it only reads correctly while it stays first in the list.
                MaintenanceManual.Add(new BodyObject("电池+的省电秘诀，可以帮助您增加Windows手机电量寿命。适当的养护之下，例如调整设置和维持良好的使用习惯，您可以有效提升电池续航力。接下来，请向上或向下滑动，获得更多的细节。"));
                var UpdateSoftware = new ConversationObject("更新系统软件","将手机作业系统更新至最新版本...");
                // Body strings use \n to split the explanation from the steps in Settings. Any
                // layout that shows these strings has to respect the line break for the two parts
                // to appear separately.
                UpdateSoftware.Add(new BodyObject("由于微软或手机厂商的工程师可能会随时优化手机作业系统，来增加电池效能，所以请务必确保您的手机已经获得最新的作业系统。\n请前往设置 > 手机更新，并点击查找更新，来取得最新的作业系统更新。"));
                var LimitLocationServices = new ConversationObject("关闭或限制定位服务","只在需要时打开定位服务...");
                LimitLocationServices.Add(new BodyObject("过度使用定位服务的应用程序，如地图或导航，都可能会降低电池寿命。\n要关闭定位服务，前往 设置 > 定位 > 定位服务，请切记，只在需要时打开定位服务，可有效增加电池寿命。"));
                var TurnOffPushNotifications = new ConversationObject("关闭推送通知","留意软件内的推送通知服务...");
                TurnOffPushNotifications.Add(new BodyObject("从Windows Phone商店下载的应用程序，可能包含了推送通知服务，这些推送服务的功能，主要是透过网络定期的数据传输，来达到实时提醒您的功能。依靠推送通知的软件（如微信这类短信软件）可能会影响电池寿命。\n要关闭推送通知，请前往你的应用程序里头，将推送通知设定为关闭。"));
                var Use3rdPartyApps = new ConversationObject("减少使用第三方的软件","少玩3D游戏最省电...");
                Use3rdPartyApps.Add(new BodyObject("部分软件可能会防止屏幕变暗，或大量使用定位服务，这都可能会大量的消耗电量。要省电，最好的方式就是减少使用这些软件，例如少玩最耗电的3D游戏，这都可以帮助手机提升电池的寿命。"));

                // In both Chinese branches, the Bluetooth, Wi-Fi, 3G and airplane-mode bodies also
                // point to the app's power-saving shortcut tile as a faster way to change the
                // setting. The English bodies give only the path in Settings.
                var bluetooth = new ConversationObject("关闭蓝牙","您可以关闭蓝牙来节省电量...");
                bluetooth.Add(new BodyObject("如果你很少使用蓝牙耳机或车用免持听筒套件，您可以关闭蓝牙来节省电量。\n你可以前往设置 > 蓝牙，关闭它以节省电力。更快的方式是透过电池+的「省电快捷磁贴」，来关闭蓝牙功能。"));
                var wifi = new ConversationObject("关闭WiFi","您可以把WiFi关闭以节省电量...");
                wifi.Add(new BodyObject("如果您很少使用无线网络，您可以把它关闭以节省电量。请注意，如果您经常使用您的Windows手机浏览网页，最好的方式还是采用WiFi而不是3G数据网络，因为相较之下，WiFi还是较为省电的选择。\n你可以前往设置 > Wi-Fi来关闭WiFi。更快的方式是透过电池+的「省电快捷磁贴」，来关闭Wi-Fi功能。"));              
                var network = new ConversationObject("关闭3G手机网络","3G手机网络，其实非常耗电...");
                network.Add(new BodyObject("使用3G手机网络来传输网络数据，其实是非常消耗电量的，尤其是在3G网络覆盖不佳的地区，电量消耗更是加倍。\n要关闭3G手机网络，请前往设置>手机网络，将数据连接设置为“关”。 更快的方式是透过电池+的「省电快捷磁贴」，来关闭3G手机网络。"));
                var flightMode = new ConversationObject("使用飞行模式", "处于收讯不佳，請打开飞行模式...");
                flightMode.Add(new BodyObject("如果您没有关闭WiFI或3G手机网络，您的Windows 手机将会随时总试图来保持网络联机状态，如果你是处于收讯不佳、或是没有无线网络的地区，它可以会因此消耗更多的电量。在这样的情况下，打开飞行模式，可以有效增加电池的续航力。\n要打开飞行模式，请前往设置>飞行模式，打开飞行模式。更快的方式是透过电池+的「省电快捷磁贴」，来打开飞行模式。"));
                var brightness = new ConversationObject("调整亮度", "把屏幕调暗来增加电池寿命...");
                brightness.Add(new BodyObject("调暗屏幕是一种方式延长电池寿命的好办法。\n请前往设置>亮度，打开自动调节，或是将级别调整为低，可以有效增加电池寿命。"));
                var lockTime = new ConversationObject("屏幕休眠模式", "设定合理的屏幕休眠时间...");
                // The screen-timeout body gives 1 minute as an example value. It is text only and
                // does not set anything.
                lockTime.Add(new BodyObject("当手机不被使用时，有时候你会忘了关闭屏幕，这是相当耗电的。所以最好的办法是你应该要设定屏幕休眠时间，在休眠的状态下，您一样可以接收电话和短信，在 Windows手机中，您还可以设置自动锁定的时间间隔。\n请前往设置>锁屏界面，往下拉后，来到屏幕超时，设定一个比较短的时间，例如1分钟后自动锁屏，可以有效提升手机的续航力。")); 
                
                // The order of these calls is the display order. Each item already holds its body
                // when it enters the collection, so a listener that reacts to CollectionChanged
                // sees the full text right away.
                this.Add(MaintenanceManual);
                this.Add(UpdateSoftware);
                this.Add(LimitLocationServices);
                this.Add(TurnOffPushNotifications);
                this.Add(Use3rdPartyApps);
                this.Add(bluetooth);
                this.Add(wifi);
                this.Add(network);
                this.Add(flightMode);
                this.Add(brightness);
                // This is the eleventh Add, which makes Count equal to 11 for the Simplified
                // Chinese list.
                this.Add(lockTime);
            }
            else if(UICultureHelper.GetUICulture() == UICultureType.TraditionalChinese)
            {
                // The Traditional Chinese branch keeps the structure of the Simplified branch: the
                // same eleven variables, one BodyObject each, and the same Add order. Only the
                // strings change, so a change to one branch's structure has to be made in the
                // other two branches as well.
                var MaintenanceManual = new ConversationObject("絕佳的省電秘訣", "遵照省電秘訣來提升電池續航力...");
                MaintenanceManual.Add(new BodyObject("電池+的省電秘訣，可以幫助您增加Windows手機電量壽命。適當的養護之下，例如調整設置和維持良好的使用習慣，您可以有效提升電池續航力。接下來，請向上或向下滑動，獲得更多的細節。"));
                var UpdateSoftware = new ConversationObject("更新系統軟體", "將手機作業系統更新至最新版本...");
                UpdateSoftware.Add(new BodyObject("由於微軟或手機廠商的工程師可能會隨時優化手機作業系統，來增加電池效能，所以請務必確保您的手機已經獲得最新的作業系統。\n請前往設置 > 手機更新，並點擊查找更新，來取得最新的作業系統更新。"));
                var LimitLocationServices = new ConversationObject("關閉或限制定位服務", "只在需要時打開定位服務...");
                LimitLocationServices.Add(new BodyObject("過度使用定位服務的應用程式，如地圖或導航，都可能會降低電池壽命。\n要關閉定位服務，前往 設置 > 定位 > 定位服務，請切記，只在需要時打開定位服務，可有效增加電池壽命。"));
                var TurnOffPushNotifications = new ConversationObject("關閉推送通知", "留意軟體內的推送通知服務...");
                TurnOffPushNotifications.Add(new BodyObject("從Windows Phone商店下載的應用程式，可能包含了推送通知服務，這些推送服務的功能，主要是透過網路定期的資料傳輸，來達到即時提醒您的功能。依靠推送通知的軟體（如微信這類短信軟體）可能會影響電池壽命。\n要關閉推送通知，請前往你的應用程式裡頭，將推送通知設定為關閉。"));
                var Use3rdPartyApps = new ConversationObject("減少使用協力廠商的軟體", "少玩3D遊戲最省電...");
                Use3rdPartyApps.Add(new BodyObject("部分軟體可能會防止螢幕變暗，或大量使用定位服務，這都可能會大量的消耗電量。要省電，最好的方式就是減少使用這些軟體，例如少玩最耗電的3D遊戲，這都可以幫助手機提升電池的壽命。"));

                // As in the Simplified branch, these four connectivity topics mention the shortcut
                // tile in their bodies.
                var bluetooth = new ConversationObject("關閉藍牙", "您可以關閉藍牙來節省電量...");
                bluetooth.Add(new BodyObject("如果你很少使用藍牙耳機或車用免持聽筒套件，您可以關閉藍牙來節省電量。\n你可以前往設置 > 藍牙，關閉它以節省電力。更快的方式是透過電池+的「省電快捷磁貼」，來關閉藍牙功能。"));
                var wifi = new ConversationObject("關閉WiFi", "您可以把WiFi關閉以節省電量...");
                wifi.Add(new BodyObject("如果您很少使用無線網路，您可以把它關閉以節省電量。請注意，如果您經常使用您的Windows手機流覽網頁，最好的方式還是採用WiFi而不是3G資料網路，因為相較之下，WiFi還是較為省電的選擇。\n你可以前往設置 > Wi-Fi來關閉WiFi。更快的方式是透過電池+的「省電快捷磁貼」，來關閉Wi-Fi功能。"));
                var network = new ConversationObject("關閉3G手機網路", "3G手機網路，其實非常耗電...");
                network.Add(new BodyObject("使用3G手機網路來傳輸網路資料，其實是非常消耗電量的，尤其是在3G網路覆蓋不佳的地區，電量消耗更是加倍。\n要關閉3G手機網路，請前往設置>手機網路，將資料連接設置為“關”。 更快的方式是透過電池+的「省電快捷磁貼」，來關閉3G手機網路。"));
                var flightMode = new ConversationObject("使用飛行模式", "處於收訊不佳，請打開飛行模式...");
                flightMode.Add(new BodyObject("如果您沒有關閉WiFI或3G手機網路，您的Windows 手機將會隨時總試圖來保持網路連線狀態，如果你是處於收訊不佳、或是沒有無線網路的地區，它可以會因此消耗更多的電量。在這樣的情況下，打開飛行模式，可以有效增加電池的續航力。\n要打開飛行模式，請前往設置>飛行模式，打開飛行模式。更快的方式是透過電池+的「省電快捷磁貼」，來打開飛行模式。"));
                var brightness = new ConversationObject("調整亮度", "把螢幕調暗來增加電池壽命...");
                brightness.Add(new BodyObject("調暗螢幕是一種方式延長電池壽命的好辦法。\n請前往設置>亮度，打開自動調節，或是將級別調整為低，可以有效增加電池壽命。"));
                var lockTime = new ConversationObject("螢幕休眠模式", "設定合理的螢幕休眠時間...");
                lockTime.Add(new BodyObject("當手機不被使用時，有時候你會忘了關閉螢幕，這是相當耗電的。所以最好的辦法是你應該要設定螢幕休眠時間，在休眠的狀態下，您一樣可以接收電話和短信，在 Windows手機中，您還可以設置自動鎖定的時間間隔。\n請前往設置>鎖屏介面，往下拉後，來到螢幕超時，設定一個比較短的時間，例如1分鐘後自動鎖屏，可以有效提升手機的續航力。"));

                // This Add order matches the other branches, which keeps index-based access
                // consistent across languages.
                this.Add(MaintenanceManual);
                this.Add(UpdateSoftware);
                this.Add(LimitLocationServices);
                this.Add(TurnOffPushNotifications);
                this.Add(Use3rdPartyApps);
                this.Add(bluetooth);
                this.Add(wifi);
                this.Add(network);
                this.Add(flightMode);
                this.Add(brightness);
                this.Add(lockTime);
            }
            else
            {
                // This English branch is the fallback for any culture value other than the two
                // Chinese ones, including unrecognised ones.
                var MaintenanceManual = new ConversationObject("Maintenance Manual","With appropriate maintenance, such as adjusting settings...");
                MaintenanceManual.Add(new BodyObject("Battery+ of Windows Phone shortens with use. With appropriate maintenance, such as adjusting settings and following good usage habits, you can double the life of your battery. Slide up or down for more details."));
                var UpdateSoftware = new ConversationObject("Update Your Software", "Always make sure your has the latest software...");
                UpdateSoftware.Add(new BodyObject("Always make sure your Windows Phone has the latest software from setting > phone update, as engineers may find new way to optimize battery performance. Using the latest version from setting > phone update, you can update your Windows Phone with latest software."));
                var LimitLocationServices = new ConversationObject("Limit Use of Location Services", "Applications that actively use location services such as...");
                LimitLocationServices.Add(new BodyObject("Applications that actively use location services such as Map may reduce battery lifetime.\nTo disable location services, go to Setting > location > Location services or use location services only when needed."));
                var TurnOffPushNotifications = new ConversationObject("Turn Off Push Notifications", "Some applications from the Windows Phone Store use the...");
                TurnOffPushNotifications.Add(new BodyObject("Some applications from the Windows Phone Store use the Push Notifications services to alert you of new data. Application that extensively rely on push notifications (such as instant messaging applications) may impact battery life.\nTo disable push notifications, go to your applications and set Notifications to Off."));
                var Use3rdPartyApps = new ConversationObject("Use Fewer 3rd-party Apps", "Excessive use of applications such as games...");
                Use3rdPartyApps.Add(new BodyObject("Excessive use of applications such as games that prevent the screen from dimming or shutting off or applications that use location services can reduce battery lifetime."));
                // The English connectivity topics (Bluetooth, Wi-Fi, 3G, airplane mode) give only
                // the steps in Settings and do not mention a shortcut tile.
                var bluetooth = new ConversationObject("Turn Off Bluetooth", "If you rarely use Bluetooth headset or car kit...");
                bluetooth.Add(new BodyObject("If you rarely use Bluetooth headset or car kit, you can turn off Bluetooth to save power.\nGo to settings > Bluetooth and set Bluetooth to Off."));
                var wifi = new ConversationObject("Turn Off WiFi", "If you rarely use WiFi, you can turn it off to save power...");
                wifi.Add(new BodyObject("If you rarely use WiFi, you can turn it off to save power. Note that if you frequently use your Windows Phone to browse the web, battery lifetime may be improved by using WiFi instead of cellular data networks.\nGo to settings > Wi-Fi and set Wi-Fi to Off."));
                var network = new ConversationObject("Turn Off 3G", "Using 3G cellular networks loads data faster...");
                network.Add(new BodyObject("Using 3G cellular networks loads data faster, but may also decrease battery lifetime, especially in areas with limited 3G coverage.\nTo disable 3G, go to settings > cellular > Data connection and set to Off."));                
                var flightMode = new ConversationObject("Use Airplane Mode", "Turning on Airplane Mode can increase battery lift in these situations...");
                flightMode.Add(new BodyObject("Because your Windows Phone always tries to maintain a connection with the cellular network, it may use more power in low or no coverage areas. Turning on Airplane Mode can increase battery lift in these situations.\nTo Turn on Airplane Mode, go to setting and set Airplane Mode to On."));
                var brightness = new ConversationObject("Adjust Brightness", "Dimming the screen is another way to extend battery life...");
                brightness.Add(new BodyObject("Dimming the screen is another way to extend battery life.\nGo to settings > Brightness and turning on Auto Brightness allows the screen to adjust its brightness automatically. Go to Setting > Brightness, set Auto Brightness to On."));       
                var lockTime = new ConversationObject("Lock Your Windows Phone", "you should lock your Windows Phone when you aren’t using it...");
                lockTime.Add(new BodyObject("It may seem obvious, but you should lock your Windows Phone when you aren’t using it. You will be able to receive calls and text messages while it is locked, but nothing happens if you touch the screen. To lock Windows Phone, press the Sleep/Wake button. You can also set the Auto Lock interval.\nTo set Auto Lock, go to Settings > lock screen > screen times out after and set the interval to a short time, such as 1 min.")); 
                
                // These are the same eleven Adds in the same order, so the English list also ends
                // with Count equal to 11.
                this.Add(MaintenanceManual);
                this.Add(UpdateSoftware);
                this.Add(LimitLocationServices);
                this.Add(TurnOffPushNotifications);
                this.Add(Use3rdPartyApps);
                this.Add(bluetooth);
                this.Add(wifi);
                this.Add(network);
                this.Add(flightMode);
                this.Add(brightness);
                this.Add(lockTime);
            }
        }
    }
}
