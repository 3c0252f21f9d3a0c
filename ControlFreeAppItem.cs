/*
 * Tappable control that, on a tap without dragging, opens either a web page or a store app page
 * named by AppId. Pressing plays SB_TapIn and releasing plays SB_TapOut. The delta handler raises
 * IsDelta when a finger moves, and the completion handler reads and clears it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Tasks;
using System.Text.RegularExpressions;

namespace WP8_Battery
{
    public partial class ControlFreeAppItem : UserControl
    {
        public string AppId { get; set; }
        /// <summary>
        /// True once any movement occurs during the current manipulation, marking it as a drag.
        /// </summary>
        private bool IsDelta;
        public ControlFreeAppItem()
        {
            InitializeComponent();
            LayoutRoot.ManipulationStarted += LayoutRoot_ManipulationStarted;
            LayoutRoot.ManipulationCompleted += LayoutRoot_ManipulationCompleted;
            LayoutRoot.ManipulationDelta += new EventHandler<ManipulationDeltaEventArgs>(LayoutRoot_ManipulationDelta);
            AppId = "";
            IsDelta = false;
        }

        private void LayoutRoot_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            IsDelta = true;
        }

        private void LayoutRoot_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            SB_TapIn.Begin();
        }

        private void LayoutRoot_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            SB_TapOut.Begin();
            // A drag only plays the release animation, and the flag is cleared so the next gesture
            // starts fresh.
            if (IsDelta)
            {
                IsDelta = false;
                return;
            }
            // With the default empty AppId, a tap only animates.
            if (AppId != "")
            {
                // Matches anywhere in AppId, not just at its start, in these three casings only.
                String pattern = "http|HTTP|Http";
                Regex headerRegex = new Regex(pattern);
                if (headerRegex.IsMatch(AppId))
                {
                    WebBrowserTask webBrowserTask = new WebBrowserTask();
                    webBrowserTask.Uri = new Uri(AppId);
                    webBrowserTask.Show(); 
                }
                else
                {
                    MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();
                    marketplaceDetailTask.ContentType = MarketplaceContentType.Applications;
                    marketplaceDetailTask.ContentIdentifier = AppId;
                    marketplaceDetailTask.Show();
                }
            }
        }
    }
}
