/*
 * Links a profit-sharing member record to this device. Two text boxes show a resource placeholder
 * when empty, and two buttons either create a new member or look one up. A lookup sends the
 * entered UDID and code to the cloud service. It then overwrites the found member's UDID with this
 * device's Base64 unique ID and saves it, keeping the member in App.PSM only if the save succeeds.
 * Events report loading, success and failure.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Phone.Shell;
using Windows.Storage;

namespace WP8_Battery
{
    public partial class Control_Registration : UserControl
    {
        /// <summary>
        /// Wires both buttons and gives each text box the same three handlers: GotFocus clears the
        /// placeholder, LostFocus restores it when the box is blank, and Enter ends editing.
        /// </summary>
        public Control_Registration()
        {
            InitializeComponent();
            Button_CreateMember.Click += new RoutedEventHandler(Button_CreateMember_Click);
            Button_FindMember.Click += new RoutedEventHandler(Button_FindMember_Click);
            TextBox_ProfitSharing.GotFocus += new RoutedEventHandler(TextBox_ProfitSharing_GotFocus);
            TextBox_ProfitSharing.LostFocus += new RoutedEventHandler(TextBox_ProfitSharing_LostFocus);
            TextBox_ProfitSharing.KeyDown += new KeyEventHandler(TextBox_ProfitSharing_KeyDown);
            TextBox_UDID.GotFocus += new RoutedEventHandler(TextBox_UDID_GotFocus);
            TextBox_UDID.LostFocus += new RoutedEventHandler(TextBox_UDID_LostFocus);
            TextBox_UDID.KeyDown += new KeyEventHandler(TextBox_UDID_KeyDown);
        }

        /// <summary>
        /// Moving focus to the control itself takes focus off the text box, which fires LostFocus
        /// and its placeholder check.
        /// </summary>
        private void TextBox_ProfitSharing_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                this.Focus();
        }
        /// <summary>
        /// Whitespace-only input counts as empty and is replaced by the placeholder; Select(0, 0)
        /// clears any selection and puts the caret at the start.
        /// </summary>
        private void TextBox_ProfitSharing_LostFocus(object sender, RoutedEventArgs e)
        {
            if (TextBox_ProfitSharing.Text.Trim() == "")
                TextBox_ProfitSharing.Text = WP8_Battery.Resources.AppResources.ProfitSharingRegistrationEnterProfitSharingCode;
            TextBox_ProfitSharing.Select(0, 0);
        }
        /// <summary>
        /// Clears the box only when its text equals the placeholder exactly, so typed values
        /// survive refocusing.
        /// </summary>
        private void TextBox_ProfitSharing_GotFocus(object sender, RoutedEventArgs e)
        {
            if (TextBox_ProfitSharing.Text == WP8_Battery.Resources.AppResources.ProfitSharingRegistrationEnterProfitSharingCode)
                TextBox_ProfitSharing.Text = "";
        }

        private void TextBox_UDID_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                this.Focus();
        }
        /// <summary>
        /// Follows the same placeholder rules as the profit-sharing box, using the UDID prompt.
        /// </summary>
        private void TextBox_UDID_LostFocus(object sender, RoutedEventArgs e)
        {
            if (TextBox_UDID.Text.Trim() == "")
                TextBox_UDID.Text = WP8_Battery.Resources.AppResources.ProfitSharingRegistrationEnterUDID;
            TextBox_UDID.Select(0, 0);
        }
        private void TextBox_UDID_GotFocus(object sender, RoutedEventArgs e)
        {
            if (TextBox_UDID.Text == WP8_Battery.Resources.AppResources.ProfitSharingRegistrationEnterUDID)
                TextBox_UDID.Text = "";
        }

        /// <summary>
        /// Raises loading first, then hands creation to SalesMember.
        /// </summary>
        private void Button_CreateMember_Click(object sender, RoutedEventArgs e)
        {
            Events.OnLoading();
            SalesMember.CreateNewProfitSharingMember();
        }

        private async void Button_FindMember_Click(object sender, RoutedEventArgs e)
        {
            Events.OnLoading();

            // The platform returns the device ID as bytes; Base64 turns it into the string stored
            // on the member record.
            var UDID = (byte[])Microsoft.Phone.Info.DeviceExtendedProperties.GetValue("DeviceUniqueId");
            //Convert To String
            string DeviceIDAsString = System.Convert.ToBase64String(UDID);

            // Lookup uses the trimmed box texts, so a box still showing its placeholder sends the
            // placeholder text. A null result is treated as failure.
            App.PSM = await ProfitSharingMemberCloudServices.LoadProfitSharingMembersFromCloud(TextBox_UDID.Text.Trim(),
                                                        TextBox_ProfitSharing.Text.Trim());
            if (App.PSM != null)
            {
                App.PSM.UDID = DeviceIDAsString;
                // The found member is rebound to this device before saving. If the save fails,
                // App.PSM is reset so a member whose new UDID was not saved is not kept.
                var mResult = await ProfitSharingMemberCloudServices.UpdateProfitSharingMemberByID(App.PSM);
                if (mResult)
                {
                    Events.OnFindProfitSharingMemberSuccessed();
                    MessageBox.Show(WP8_Battery.Resources.AppResources.FindMemberSuccessMessage, WP8_Battery.Resources.AppResources.FindMemberSuccessTitle, MessageBoxButton.OK);
                }
                else
                {
                    App.PSM = null; Events.OnFindProfitSharingMemberFailed();
                    MessageBox.Show(WP8_Battery.Resources.AppResources.FindMemberErrorMessage, WP8_Battery.Resources.AppResources.FindMemberErrorTitle, MessageBoxButton.OK);
                }
            }
            else
            { 
                Events.OnFindProfitSharingMemberFailed();
                MessageBox.Show(WP8_Battery.Resources.AppResources.FindMemberErrorMessage, WP8_Battery.Resources.AppResources.FindMemberErrorTitle, MessageBoxButton.OK);
            }
        }


    }
}
