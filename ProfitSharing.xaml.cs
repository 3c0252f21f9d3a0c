/*
 * Drives the profit-sharing page. When App.PSM holds no member, the page overlays a registration
 * control, and static Events raised by the lookup or creation flow show or hide the loading
 * overlay, remove that control and fill the page through LoadProfitSharingMemberData. Submitting
 * another member's code adds a sales history entry, raises Earnings by one and saves the member,
 * and undoes these steps in reverse order when the save fails. Saving payment details copies the
 * inputs into App.PSM, saves it and restores the earlier values on failure. Other handlers manage
 * placeholder text, compose emails and navigate.
 */
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System;
using System.Linq;
using Microsoft.Phone.Info;
using WP8_Battery.Model;
using WP8_Battery.Resources;


namespace WP8_Battery
{
    public partial class ProfitSharing : PhoneApplicationPage
    {
        /// <summary>
        /// Shown only while App.PSM is null, and set back to null when a member is found or
        /// created, so it is removed from LayoutRoot at most once.
        /// </summary>
        Control_Registration ucRegistration;
        /// <summary>
        /// These two fields hold the account and account type from before a save, so a failed cloud
        /// update can restore them, and they are cleared to empty after either outcome.
        /// </summary>
        private string PaymentAccountTemporary = "";
        private string PaymentAccountTypeTemporary = "";

        public ProfitSharing()
        {
            InitializeComponent();

            HyperlinkButton_ProfitSharingContracts1.Click += HyperlinkButton_ProfitSharingContracts_Click;
            HyperlinkButton_ProfitSharingContracts2.Click += HyperlinkButton_ProfitSharingContracts_Click;
            HyperlinkButton_GetUIDI.Click += HyperlinkButton_GetUIDI_Click;
            Button_SendProfitSharingCode.Click += Button_SendProfitSharingCode_Click;
            Button_SendProfitSharingCodeAndUDID.Click += Button_SendProfitSharingCodeAndUDID_Click;

            // ucRegistration is always null in a fresh constructor, so App.PSM alone decides
            // whether the registration overlay is added.
            if (App.PSM == null && ucRegistration == null)
            {
                ucRegistration = new Control_Registration();
                LayoutRoot.Children.Add(ucRegistration);
            }
            // The static events deliver lookup and creation results raised elsewhere; their
            // success handlers remove the overlay and fill the page.
            Events.NewProfitSharingMemberCreateFailed += Events_NewProfitSharingMemberCreateFailed;
            Events.NewProfitSharingMemberCreateSuccessed += Events_NewProfitSharingMemberCreateSuccessed;
            Events.FindProfitSharingMemberFailed += Events_FindProfitSharingMemberFailed;
            Events.FindProfitSharingMemberSuccessed += Events_FindProfitSharingMemberSuccessed;
            Events.Loading += Events_Loading;
            // When a member is already loaded, the page is filled at once instead of waiting for
            // an event.
            if (App.PSM != null) LoadProfitSharingMemberData();

            // The focus handlers swap the placeholder text in and out, and pressing Enter moves
            // focus to the page, which fires LostFocus.
            TextBox_ProfitSharingCodeInput.GotFocus += TextBox_ProfitSharingCodeInput_GotFocus;
            TextBox_ProfitSharingCodeInput.LostFocus += TextBox_ProfitSharingCodeInput_LostFocus;
            TextBox_ProfitSharingCodeInput.KeyDown += TextBox_ProfitSharingCodeInput_KeyDown;

            TextBox_PaymentAccount.GotFocus += TextBox_PaymentAccount_GotFocus;
            TextBox_PaymentAccount.LostFocus += TextBox_PaymentAccount_LostFocus;
            TextBox_PaymentAccount.KeyDown += TextBox_PaymentAccount_KeyDown;
            Button_SavePayment.Click += Button_SavePayment_Click;

            Button_SubmitProfitSharingCode.Click += Button_SubmitProfitSharingCode_Click;
        }

        /// <summary>
        /// Runs three dependent steps: add a sales history entry, raise Earnings locally, then save
        /// the member. If a later step fails, the earlier ones are undone in reverse order. The
        /// loading overlay opens first, and each branch closes it.
        /// </summary>
        private async void Button_SubmitProfitSharingCode_Click(object sender, RoutedEventArgs e)
        {
            OpenLoading();

            //檢查分享註冊碼是否等同自身，若相同則因不能註冊自身而進行相關處理；
            if (App.PSM.ProfitSharingCode == TextBox_ProfitSharingCodeInput.Text.Trim())
            {
                // A member's own code is rejected before any cloud call, and the input is reset to
                // the placeholder.
                MessageBox.Show(AppResources.SubmitProfitSharingCodeError1Message, AppResources.SubmitProfitSharingCodeError1Title, MessageBoxButton.OK);
                TextBox_ProfitSharingCodeInput.Text = AppResources.ProfitSharingEnterProfitSharingCodeInfo;
                CloseLoading();
                return;
            }

            //新增SalesHistory進行註冊分享碼，若註冊成功則繼續更新ProfitSharingMember；否則因失敗而進行相關處理；
            if (await SalesHistoryCloudServices.UpdateSalesHistory(App.PSM.ProfitSharingCode,TextBox_ProfitSharingCodeInput.Text.Trim()))
            {
                // The increment happens before the save so the saved record carries it; for
                // example, Earnings 4 becomes 5, which the page shows as 10.
                App.PSM.Earnings += 1;

                //更新ProfitSharingMember，若成功則因註冊成功而進行相關處理；否則回復已註冊之分享碼而進行相關處理；
                if (await ProfitSharingMemberCloudServices.UpdateProfitSharingMember(App.PSM))
                {
                    MessageBox.Show(AppResources.SubmitProfitSharingCodeSuccessMessage, AppResources.SubmitProfitSharingCodeSuccessTitle, MessageBoxButton.OK);
                }
                else
                {
                    // The local increment is undone first so App.PSM matches the unsaved cloud
                    // record, and then the sales history entry just added is deleted.
                    App.PSM.Earnings -= 1;
                    //刪除新註冊失敗之SalesHistory，若刪除成功則進行相關處理；否則告知使用者須重新嘗試；
                    if (await SalesHistoryCloudServices.DelSalesHistory(App.PSM.ProfitSharingCode, TextBox_ProfitSharingCodeInput.Text.Trim()))
                    {
                        MessageBox.Show(AppResources.SubmitProfitSharingCodeError2Message, AppResources.SubmitProfitSharingCodeError2Title, MessageBoxButton.OK);
                    }
                    else
                    {
                        // If the rollback delete also fails, OK opens an email draft that carries
                        // both codes so the mismatch can be reported; Cancel does nothing more.
                        var messageBoxResult = MessageBox.Show(AppResources.SubmitProfitSharingCodeError3Message, AppResources.SubmitProfitSharingCodeError3Title, MessageBoxButton.OKCancel);
                        if (messageBoxResult == MessageBoxResult.OK)
                        {
                            var emailComposeTask = new EmailComposeTask
                            {
                                To = "support@mail.example",
                                Subject = "[电池+] 注册分润码失败",
                                Body = "电池+开发团队您好,\n" +
                                        "我遇到了一项问题，软件显示我的分润码是正确的，但因为不明原因无法注册成功，" +
                                        "同时也暂时无法再使用者组分润码进行注册，以下是您所需要的数据：\n" +
                                        "准备注册的分润码： " + TextBox_ProfitSharingCodeInput.Text.Trim() + "\n" +
                                        "我的分润码； " + App.PSM.ProfitSharingCode + "\n" +
                                        "请帮我解决此问题，谢谢。"
                            };
                            emailComposeTask.Show();
                        }

                    }
                }

                // After a sales history entry was added, both the saved and the rolled-back paths
                // reset the input and reload the page, which shows the resulting Earnings.
                TextBox_ProfitSharingCodeInput.Text = AppResources.ProfitSharingEnterProfitSharingCodeInfo;
                CloseLoading();
                LoadProfitSharingMemberData();

            }
            else
            {
                // The sales history entry was not added, so nothing on the member changed and only
                // the input and overlay are reset.
                TextBox_ProfitSharingCodeInput.Text = AppResources.ProfitSharingEnterProfitSharingCodeInfo;
                CloseLoading();
            }

        }

        /// <summary>
        /// Copies the edited account and selected type into App.PSM, saving the placeholder text as
        /// an empty account, stamps the UI culture and saves the member. On failure, the backed-up
        /// values are put back.
        /// </summary>
        private async void Button_SavePayment_Click(object sender, RoutedEventArgs e)
        {
            OpenLoading();

            //進行帳號類別臨時儲存以方便之後若更新失敗進行帳號以及帳號類別的回復動作；
            PaymentAccountTemporary = App.PSM.PaymentAccount;
            PaymentAccountTypeTemporary = App.PSM.PaymentAccountType;

            //更新帳號以及帳號類別資訊；
            App.PSM.PaymentAccount = TextBox_PaymentAccount.Text == AppResources.ProfitSharingEnterAccountInfo ? "" : TextBox_PaymentAccount.Text.Trim();

            // If neither radio button is checked, the earlier account type is kept as it was.
            if (RadioButton_PaymentAccountTypeAlipay.IsChecked == true)
            {
                App.PSM.PaymentAccountType = PaymentAccountType.Alipay.ToString();
            }
            else if (RadioButton_PaymentAccountTypePaypal.IsChecked == true)
            {
                App.PSM.PaymentAccountType = PaymentAccountType.PayPal.ToString();
            }

            //載入區域訊息以供辨認使用者以地區來預設支付類別；
            App.PSM.Culture = HelperLibrary.UICultureHelper.GetUICulture();

            //更新帳號以及帳號類別資訊至Azure
            if (await ProfitSharingMemberCloudServices.UpdateProfitSharingMember(App.PSM))
            {
                CloseLoading();
                MessageBox.Show(AppResources.SavePaymentSuccessMessage, AppResources.SavePaymentSuccessTitle, MessageBoxButton.OK);

                // The backups are emptied after a successful save, just as on the failure path, so
                // each save starts from fresh values.
                PaymentAccountTemporary = "";
                PaymentAccountTypeTemporary = ""; ;
            }
            else
            {
                CloseLoading();
                MessageBox.Show(AppResources.SavePaymentErrorMessage, AppResources.SavePaymentErrorTitle, MessageBoxButton.OK);

                // Restores the values captured before the edit and then reloads, so the text box
                // and radio buttons show the restored data instead of the rejected input.
                App.PSM.PaymentAccount = PaymentAccountTemporary;
                App.PSM.PaymentAccountType = PaymentAccountTypeTemporary;

                PaymentAccountTemporary = "";
                PaymentAccountTypeTemporary = ""; ;

                LoadProfitSharingMemberData();
            }


        }

        /// <summary>
        /// Only the exact placeholder text is cleared on focus; anything the user typed is kept.
        /// </summary>
        private void TextBox_PaymentAccount_GotFocus(object sender, RoutedEventArgs e)
        {
            if (TextBox_PaymentAccount.Text == AppResources.ProfitSharingEnterAccountInfo)
            {
                TextBox_PaymentAccount.Text = "";
            }
        }

        /// <summary>
        /// Empty or whitespace-only input goes back to the placeholder, and Select(0, 0) drops any
        /// selection and puts the caret at the start.
        /// </summary>
        private void TextBox_PaymentAccount_LostFocus(object sender, RoutedEventArgs e)
        {
            if (TextBox_PaymentAccount.Text.Trim() == "")
            {
                TextBox_PaymentAccount.Text = AppResources.ProfitSharingEnterAccountInfo;
            }
            TextBox_PaymentAccount.Select(0, 0);
        }

        /// <summary>
        /// Moving focus to the page takes it off the text box and so triggers its LostFocus
        /// handler.
        /// </summary>
        private void TextBox_PaymentAccount_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                this.Focus();
            }
        }

        /// <summary>
        /// Handles the code input's placeholder the same way as the payment account box.
        /// </summary>
        private void TextBox_ProfitSharingCodeInput_GotFocus(object sender, RoutedEventArgs e)
        {
            if (TextBox_ProfitSharingCodeInput.Text == AppResources.ProfitSharingEnterProfitSharingCodeInfo)
            {
                TextBox_ProfitSharingCodeInput.Text = "";
            }
        }

        /// <summary>
        /// An input left blank shows the placeholder again, and the submit handler likewise resets
        /// the input to this text.
        /// </summary>
        private void TextBox_ProfitSharingCodeInput_LostFocus(object sender, RoutedEventArgs e)
        {
            if (TextBox_ProfitSharingCodeInput.Text.Trim() == "")
            {
                TextBox_ProfitSharingCodeInput.Text = AppResources.ProfitSharingEnterProfitSharingCodeInfo;
            }
            TextBox_ProfitSharingCodeInput.Select(0, 0);
        }

        private void TextBox_ProfitSharingCodeInput_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                this.Focus();
            }
        }

        /// <summary>
        /// The resource format receives the member's code as {0} and the UDID as {1}; no recipient
        /// is set, so the user picks one in the mail app.
        /// </summary>
        private void Button_SendProfitSharingCodeAndUDID_Click(object sender, RoutedEventArgs e)
        {
            var emailComposeTask = new EmailComposeTask
            {
                Subject = AppResources.SendProfitSharingCodeAndUDIDSubject,
                Body = String.Format(AppResources.SendProfitSharingCodeAndUDIDBody,App.PSM.ProfitSharingCode,App.PSM.UDID)
            };
            emailComposeTask.Show();
        }

        /// <summary>
        /// Same as the handler above, but the format gets only the code as {0}.
        /// </summary>
        private void Button_SendProfitSharingCode_Click(object sender, RoutedEventArgs e)
        {
            var emailComposeTask = new EmailComposeTask
            {
                Subject = AppResources.SendProfitSharingCodeSubject,
                Body = String.Format(AppResources.SendProfitSharingCodeBody,App.PSM.ProfitSharingCode)
            };
            emailComposeTask.Show();
        }

        //
        //說明：取得UDID
        //
        private void HyperlinkButton_GetUIDI_Click(object sender, RoutedEventArgs e)
        {
            // Reads the device's unique ID as a byte array and shows it Base64-encoded inside the
            // resource message.
            byte[] uniqueDeviceID = (byte[])Microsoft.Phone.Info.DeviceExtendedProperties.GetValue("DeviceUniqueId");
            string sUniqueDeviceID = System.Convert.ToBase64String(uniqueDeviceID);
            MessageBox.Show(String.Format(AppResources.GetUIDIMessage,sUniqueDeviceID),AppResources.GetUIDITitle,MessageBoxButton.OK);
        }

        /// <summary>
        /// Needs App.PSM and its PaymentAccount to be non-null. An empty account shows the
        /// placeholder, and an account type that matches neither enum name nor the empty string
        /// leaves the radio buttons unchanged.
        /// </summary>
        private void LoadProfitSharingMemberData()
        {
            TextBlock_ProfitSharingCode.Text = App.PSM.ProfitSharingCode;

            if (App.PSM.PaymentAccount.Trim() == "")
            {
                TextBox_PaymentAccount.Text = AppResources.ProfitSharingEnterAccountInfo;
            }
            else
            {
                TextBox_PaymentAccount.Text = App.PSM.PaymentAccount;
            }

            if (App.PSM.PaymentAccountType == PaymentAccountType.Alipay.ToString())
            {
                RadioButton_PaymentAccountTypeAlipay.IsChecked = true;
            }
            else if (App.PSM.PaymentAccountType == PaymentAccountType.PayPal.ToString())
            {
                RadioButton_PaymentAccountTypePaypal.IsChecked = true;
            }
            else if (App.PSM.PaymentAccountType == "")
            {
                RadioButton_PaymentAccountTypeAlipay.IsChecked = false;
                RadioButton_PaymentAccountTypePaypal.IsChecked = false;
            }

            // The page shows twice the stored counts; for example, Earnings 3 appears as "6".
            TextBlock_Earnings.Text = (App.PSM.Earnings * 2).ToString();
            TextBlock_PaymentIssued.Text = (App.PSM.PaymentIssued * 2).ToString();

            

        }

        /// <summary>
        /// A member was found, so the overlay closes, the registration control is removed if it is
        /// still present, and the fields are filled.
        /// </summary>
        private void Events_FindProfitSharingMemberSuccessed(object sender, EventArgs e)
        {
            CloseLoading();
            if (ucRegistration != null)
            {
                LayoutRoot.Children.Remove(ucRegistration);
                ucRegistration = null;
            }

            LoadProfitSharingMemberData();
        }

        /// <summary>
        /// Only the loading overlay closes, and the registration control stays on screen.
        /// </summary>
        private void Events_FindProfitSharingMemberFailed(object sender, EventArgs e)
        {
            CloseLoading();
        }

        

        /// <summary>
        /// Lets code that raises the static Loading event show this page's overlay.
        /// </summary>
        private void Events_Loading(object sender, EventArgs e)
        {
            OpenLoading();
        }

        /// <summary>
        /// The visibility and the indeterminate animation change together, so the progress bar
        /// animates only while the overlay is shown.
        /// </summary>
        private void OpenLoading()
        {
            Grid_Loading.Visibility = System.Windows.Visibility.Visible;
            ProgressBar_Loading.IsIndeterminate = true;
        }

        /// <summary>
        /// Reverses OpenLoading exactly, and the bar's animation stops while the overlay is
        /// collapsed.
        /// </summary>
        private void CloseLoading()
        {
            Grid_Loading.Visibility = System.Windows.Visibility.Collapsed;
            ProgressBar_Loading.IsIndeterminate = false;
        }

        /// <summary>
        /// Follows the same steps as the lookup success handler, then confirms the creation to the
        /// user.
        /// </summary>
        private void Events_NewProfitSharingMemberCreateSuccessed(object sender, EventArgs e)
        {
            CloseLoading();
            if (ucRegistration != null)
            {
                LayoutRoot.Children.Remove(ucRegistration);
                ucRegistration = null;
            }

            LoadProfitSharingMemberData();

            MessageBox.Show(AppResources.NewProfitSharingMemberCreateSuccessedMessage,
                AppResources.NewProfitSharingMemberCreateSuccessedTitle, MessageBoxButton.OK);
        }

        /// <summary>
        /// Only the overlay closes and an error is shown; the registration control stays on screen.
        /// </summary>
        private void Events_NewProfitSharingMemberCreateFailed(object sender, EventArgs e)
        {
            CloseLoading();

            MessageBox.Show(AppResources.NewProfitSharingMemberCreateErrorMessage,
                AppResources.NewProfitSharingMemberCreateErrorTitle, MessageBoxButton.OK);
        
        }

        /// <summary>
        /// Both contract links share this handler and open the contracts page by relative URI.
        /// </summary>
        private void HyperlinkButton_ProfitSharingContracts_Click(object sender, RoutedEventArgs e)
        {
            String URI = "/ProfitSharingContracts.xaml";

            NavigationService.Navigate(new Uri(URI, UriKind.Relative));
        }
        


    }
}
