/*
 * Sets up the Tips_Recharge page and then localizes its header and note texts. SetLocalization
 * must run after InitializeComponent, because that call creates the named text blocks it writes
 * to.
 */
using System.Windows;
using HelperLibrary;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Net.NetworkInformation;
using Windows.Phone.System.Analytics;
using Microsoft.Phone.Shell;
using System.Windows.Threading;
using Windows.Phone.System.Power;
using BatterySetting;
using System.Windows.Media.Animation;

namespace WP8_Battery
{
    public partial class Tips_Recharge : PhoneApplicationPage
    {
        public Tips_Recharge()
        {
            InitializeComponent();
            SetLocalization();
        }

        void SetLocalization()
        {
            // Only Simplified Chinese replaces the texts, and any other culture keeps the text set
            // in XAML.
            if (UICultureHelper.GetUICulture() == UICultureType.SimplifiedChinese)
            {
                TextBlock_AppTitle.Text = "电池+";
                TextBlock_MainTitle.Text = "充电技巧";
                TextBlock_Note.Text = "小技巧：你可以点击标题来展开更多的内容";
            }
        }
    }
}
