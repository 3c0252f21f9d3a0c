/*
 * Shows the profit-sharing contracts page, which only loads its XAML layout and adds no behaviour
 * of its own.
 */
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using System.Net.NetworkInformation;
using Microsoft.Phone.Info;
using BatteryInfo;


namespace WP8_Battery
{
    public partial class ProfitSharingContracts : PhoneApplicationPage
    {
        public ProfitSharingContracts()
        {
            InitializeComponent();


        }

    }
}
