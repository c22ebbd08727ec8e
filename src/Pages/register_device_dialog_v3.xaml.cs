/*
 * Collects a product serial number, submits it to a registration API and shows the outcome by
 * switching among three panels: entry, a try-again message and a success result. The constructor
 * can prefill the serial, and SubmitBtn_Click swaps in a progress button while _Register runs.
 * _Register maps the API's integer result code to telemetry events, log lines, updates of the
 * shared model's local-device status and one of the panels. Result stays Cancel unless the dialog
 * is closed from a success button, so callers can read Result and ErrorMessage after it closes.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Management;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Net.Http;
using BriveriaApi;
using BriveriaApi.Utils;
using System.Web;
using BriveriaApi.Api;
using UserCenter.Utils;
using System.Windows.Threading;
using BaseUI.Dialog;
using BriveriaApi.Api.ProductRegistration;

namespace UserCenter.Pages
{
    /// <summary>
    /// RegisterDeviceDialogV3.xaml 的互動邏輯
    /// </summary>
    public partial class RegisterDeviceDialogV3 : CustomDialogBase
    {
        /// <summary>
        /// Passed as the class tag in every exception telemetry call below.
        /// </summary>
        private static string ClassName = "RegisterDeviceDialogV3";

        /// <summary>
        /// Starts as Cancel and becomes OK only in the two success-panel button handlers; every
        /// other close path leaves it at Cancel.
        /// </summary>
        public MessageBoxResult Result = MessageBoxResult.Cancel;
        /// <summary>
        /// Holds the last message shown on the try-again panel and is cleared when the success
        /// panel is shown.
        /// </summary>
        public string ErrorMessage = string.Empty;

        private UserCenterRootV3 m_Root;
        private UserCenterPluginModel m_Model;

        /// <summary>
        /// A serial passed in here prefills the box; submit is enabled only when that serial is
        /// non-blank.
        /// </summary>
        public RegisterDeviceDialogV3(UserCenterRootV3 root, string sn = null)
        :base(root.m_ThemeDelegator)
        {
            InitializeComponent();
            // Merges the current language's resource dictionary so that localized resource lookups
            // in this dialog resolve.
            Resources.MergedDictionaries.Add(LanguageManager.GetCurrentLanguageDictionary());

            m_Root = root;
            m_Model = UserCenterPluginModel.GetInstance();

            if (!string.IsNullOrWhiteSpace(sn))
            {
                SnTb.Text = sn;
                SubmitBtn.IsEnabled = true;
            }
            else
            {
                SubmitBtn.IsEnabled = false;
            }
            // Binds the dialog to the shared model singleton, the same object _Register updates.
            DataContext = m_Model;

            this.SizeChanged += RegisterDeviceDialogV3_SizeChanged;
            this.Loaded += RegisterDeviceDialogV3_Loaded;
        }

        private void RegisterDeviceDialogV3_Loaded(object sender, RoutedEventArgs e)
        {
            SnTb.Focus();
        }

        /// <summary>
        /// Re-centres the dialog over the main window whenever the dialog's size changes; for
        /// example, a main window at Left 100 and 1200 wide holding a 400-wide dialog gives (1200 -
        /// 400) / 2 + 100 = 500.
        /// </summary>
        private void RegisterDeviceDialogV3_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var window = Application.Current.MainWindow;
            // A maximized main window is treated as starting at 0,0; its position and size are
            // truncated to whole numbers.
            var rect = new System.Drawing.Rectangle(
                window.WindowState == WindowState.Maximized ? 0 : (int)window.Left,
                window.WindowState == WindowState.Maximized ? 0 : (int)window.Top,
                (int)window.ActualWidth,
                (int)window.ActualHeight);

            var left = (rect.Width - this.ActualWidth) / 2d + rect.Left;
            var top = (rect.Height - this.ActualHeight) / 2d + rect.Top;
            this.Left = left;
            this.Top = top;
        }

        /// <summary>
        /// Records the message for callers and shows only the try-again panel.
        /// </summary>
        private void ShowMessageDialog(string message)
        {
            ErrorMessage = message;
            RegisterTryAgainTextBlock.Text = message;

            RegisterDeviceGrid.Visibility = Visibility.Collapsed;
            TryAgainGrid.Visibility = Visibility.Visible;
            ResultGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Returns to the entry panel; the serial text box is not cleared, so the user can correct
        /// the value and resubmit.
        /// </summary>
        private void ShowRegisterDialog()
        {
            RegisterDeviceGrid.Visibility = Visibility.Visible;
            TryAgainGrid.Visibility = Visibility.Collapsed;
            ResultGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shows the result panel. When the model's AdobeQualified value is blank, a single OK
        /// button is shown; otherwise the two-button grid is shown.
        /// </summary>
        public void ShowSuccessDialog(string message1, string message2)
        {
            ErrorMessage = string.Empty;
            RegisterSuccessTextBlock1.Text = message1;
            RegisterSuccessTextBlock2.Text = message2;

            RegisterDeviceGrid.Visibility = Visibility.Collapsed;
            TryAgainGrid.Visibility = Visibility.Collapsed;
            ResultGrid.Visibility = Visibility.Visible;

            if(string.IsNullOrWhiteSpace(m_Model.AdobeQualified))
            {
                RegisterSuccessOkButton.Visibility = Visibility.Visible;
                Result2ButtonGrid.Visibility = Visibility.Collapsed;
            }
            else
            {
                RegisterSuccessOkButton.Visibility = Visibility.Collapsed;
                Result2ButtonGrid.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// True for the USA or Canada; only those regions run the extra check after a successful
        /// registration.
        /// </summary>
        private bool CurrentRegionAdpEnabled()
        {
            return Win32Utils.MiscUtils.IsUSA() || Win32Utils.MiscUtils.IsCanada();
        }

        /// <summary>
        /// Validates the serial, calls the registration API and shows the matching panel;
        /// exceptions from the API call end on the try-again panel with the server-error message.
        /// </summary>
        private async Task _Register()
        {
            // A null text becomes empty, and surrounding spaces are removed, so "  AB12 " is sent
            // as "AB12".
            string Sn = SnTb.Text == null ? string.Empty : SnTb.Text.Trim();
            FileLogger3.WriteLog(FileLogger3.Module_Account, "Register SN: " + Sn);
            // An empty or whitespace-only entry never reaches the API and shows the empty-serial
            // message instead.
            if (string.IsNullOrEmpty(Sn))
            {
                ShowMessageDialog((string)m_Model.GetDynamicMember("RegisterErrorEmptySn"));
                return;
            }
            try
            {
                // The click event is sent before the call; each branch below then sends a success
                // or fail event for the same action.
                m_Root.BISendEventForChild(BI.Event.Defines.BI_SUBJECTS.MYASUS_ACCOUNT_CENTER, "Account_Member_ProductRegister_Send", BI.Event.Defines.BI_BEHAVIOR.Click, BI.Event.Defines.BI_PAGES.MYASUS_MEMBER_CENTER_PRODUCT, "3", string.Empty);
                // The API returns an integer code. Codes 1, 2, 3 and 6 have their own branches,
                // and every other value takes the default branch.
                switch (await ApiUtility.GetResults<int>(
                    new RegisterProductApi(Sn,
                    m_Model.UserProfile.Value<string>("CusId"),
                    Win32Utils.MiscUtils.GetUwpVersion())))
                {
                    // Code 2 (logged as registered by another account) changes the local status
                    // only when the submitted serial is this device's serial.
                    case 2:
                        if (Sn == m_Model.CurrentDeviceSN)
                        {
                            m_Model.LocalDeviceRegistered = UserCenterPluginModel.DeviceRegisterStatus.DeviceRegisteredOther;
                        }
                        m_Root.BISendEventForChild(BI.Event.Defines.BI_SUBJECTS.MYASUS_ACCOUNT_CENTER, "Account_Member_ProductRegister_Send", BI.Event.Defines.BI_BEHAVIOR.APIFail , BI.Event.Defines.BI_PAGES.MYASUS_MEMBER_CENTER_PRODUCT, "3", string.Empty);
                        ShowMessageDialog((string)m_Model.GetDynamicMember("RegisterErrorRegisted"));
                        FileLogger3.WriteLog(FileLogger3.Module_Account, "this device already registered by other account");
                        break;
                    // Code 3 (logged as already registered) marks this device as registered when
                    // the serial matches it, but still shows the error panel.
                    case 3:
                        if (Sn == m_Model.CurrentDeviceSN)
                        {
                            m_Model.LocalDeviceRegistered = UserCenterPluginModel.DeviceRegisterStatus.DeviceRegistered;
                        }
                        m_Root.BISendEventForChild(BI.Event.Defines.BI_SUBJECTS.MYASUS_ACCOUNT_CENTER, "Account_Member_ProductRegister_Send", BI.Event.Defines.BI_BEHAVIOR.APIFail, BI.Event.Defines.BI_PAGES.MYASUS_MEMBER_CENTER_PRODUCT, "3", string.Empty);
                        ShowMessageDialog((string)m_Model.GetDynamicMember("RegisterErrorRegisted"));
                        FileLogger3.WriteLog(FileLogger3.Module_Account, "this device already registered");
                        break;
                    // Code 1 is the only success path and the only one that can show the success
                    // panel.
                    case 1:
                        m_Root.BISendEventForChild(BI.Event.Defines.BI_SUBJECTS.MYASUS_ACCOUNT_CENTER, "Account_Member_ProductRegister_Send", BI.Event.Defines.BI_BEHAVIOR.APISuccess, BI.Event.Defines.BI_PAGES.MYASUS_MEMBER_CENTER_PRODUCT, "3", string.Empty);
                        FileLogger3.WriteLog(FileLogger3.Module_Account, "Device registered OK");
                        // This is awaited before the status update, so an exception thrown here
                        // falls to the outer catch blocks and shows the server-error message.
                        await UserCenter.Utils.RedeemUtils.SetTaskSetRedeemQueryArrayInvalidAsync(-1);

                        if (Sn == m_Model.CurrentDeviceSN)
                        {
                            m_Model.LocalDeviceRegistered = UserCenterPluginModel.DeviceRegisterStatus.DeviceRegistered;
                        }
                        // The success panel is shown on both paths below: a failed check only
                        // blanks the first message line.
                        if (CurrentRegionAdpEnabled())
                        {
                            FileLogger3.WriteLog(FileLogger3.Module_Account, "Device ADP");
                            try
                            {
                                await Win32Utils.ApiUtils.LADPCheck(Sn);
                                ShowSuccessDialog(
                                    (string)m_Model.GetDynamicMember("RegisterErrorSuccessAdp"),
                                    string.IsNullOrWhiteSpace(m_Model.AdobeQualified) ? string.Empty : (string)m_Model.GetDynamicMember("AdobeRedemptionMessage"));
                            }
                            catch (Exception ex)
                            {
                                // The check's failure is logged and reported, then success is
                                // shown with an empty first line and the optional redemption line.
                                FileLogger3.WriteLog(FileLogger3.Module_Account, "ADP: " + ex.Message + ", " + ex.StackTrace);
                                MetroEventSource.Log.FunctionException(ClassName, ex.Message, ex.StackTrace, "_Register");

                                ShowSuccessDialog(
                                    string.Empty,
                                    string.IsNullOrWhiteSpace(m_Model.AdobeQualified) ? string.Empty : (string)m_Model.GetDynamicMember("AdobeRedemptionMessage"));
                            }
                        }
                        else
                        {
                            // Outside the two regions no region message is shown; the second line
                            // is the redemption message only when AdobeQualified is non-blank.
                            ShowSuccessDialog(
                                    string.Empty,
                                    string.IsNullOrWhiteSpace(m_Model.AdobeQualified) ? string.Empty : (string)m_Model.GetDynamicMember("AdobeRedemptionMessage"));
                        }

                        break;
                    // Code 6 (logged as invalid serial) shows the invalid-serial message.
                    case 6:
                        m_Root.BISendEventForChild(BI.Event.Defines.BI_SUBJECTS.MYASUS_ACCOUNT_CENTER, "Account_Member_ProductRegister_Send", BI.Event.Defines.BI_BEHAVIOR.APIFail, BI.Event.Defines.BI_PAGES.MYASUS_MEMBER_CENTER_PRODUCT, "3", string.Empty);
                        ShowMessageDialog((string)m_Model.GetDynamicMember("RegisterErrorInvalidSn"));
                        FileLogger3.WriteLog(FileLogger3.Module_Account, "Device SN Invalid");
                        break;
                    // Unlisted codes, including 0 and negative values, show the general error.
                    default:
                        m_Root.BISendEventForChild(BI.Event.Defines.BI_SUBJECTS.MYASUS_ACCOUNT_CENTER, "Account_Member_ProductRegister_Send", BI.Event.Defines.BI_BEHAVIOR.APIFail, BI.Event.Defines.BI_PAGES.MYASUS_MEMBER_CENTER_PRODUCT, "3", string.Empty);
                        ShowMessageDialog((string)m_Model.GetDynamicMember("RegisterErrorGeneral"));
                        FileLogger3.WriteLog(FileLogger3.Module_Account, "Device Register Generail fail");
                        break;

                }
            }
            catch (HttpResponseException ex)
            {
                // The more specific exception types are caught first; all three handlers send a
                // fail event and show the same server-error message.
                m_Root.BISendEventForChild(BI.Event.Defines.BI_SUBJECTS.MYASUS_ACCOUNT_CENTER, "Account_Member_ProductRegister_Send", BI.Event.Defines.BI_BEHAVIOR.APIFail, BI.Event.Defines.BI_PAGES.MYASUS_MEMBER_CENTER_PRODUCT, "3", string.Empty);
                FileLogger3.WriteLog(FileLogger3.Module_Account, "RP HttpResponse: " + ex.Message + ", " + ex.StackTrace);
                MetroEventSource.Log.FunctionException(ClassName, ex.Message, ex.StackTrace, "_Register");
                ShowMessageDialog((string)m_Model.GetDynamicMember("ServerNoResponse"));
            }
            catch (IncorrectResponseStatusException ex)
            {
                m_Root.BISendEventForChild(BI.Event.Defines.BI_SUBJECTS.MYASUS_ACCOUNT_CENTER, "Account_Member_ProductRegister_Send", BI.Event.Defines.BI_BEHAVIOR.APIFail, BI.Event.Defines.BI_PAGES.MYASUS_MEMBER_CENTER_PRODUCT, "3", string.Empty);
                FileLogger3.WriteLog(FileLogger3.Module_Account, "RP IncorrectResponseStatus: " + ex.Message);
                // The HTTP status code is prefixed to the message in telemetry; the file log
                // records only the message.
                MetroEventSource.Log.FunctionException(ClassName, ex.StatusCode + ", " + ex.Message, ex.StackTrace, "_Register");
                ShowMessageDialog((string)m_Model.GetDynamicMember("ServerNoResponse"));
            }
            catch (Exception ex)
            {
                m_Root.BISendEventForChild(BI.Event.Defines.BI_SUBJECTS.MYASUS_ACCOUNT_CENTER, "Account_Member_ProductRegister_Send", BI.Event.Defines.BI_BEHAVIOR.APIFail, BI.Event.Defines.BI_PAGES.MYASUS_MEMBER_CENTER_PRODUCT, "3", string.Empty);
                FileLogger3.WriteLog(FileLogger3.Module_Account, "RP: " + ex.Message + ", " + ex.StackTrace);
                MetroEventSource.Log.FunctionException(ClassName, ex.Message, ex.StackTrace, "_Register");
                ShowMessageDialog((string)m_Model.GetDynamicMember("ServerNoResponse"));
            }
            return;
        }
        /// <summary>
        /// Does nothing unless the user is logged in. The progress button replaces submit while the
        /// call runs, and because _Register catches API failures itself, submit is restored
        /// afterwards.
        /// </summary>
        private async void SubmitBtn_Click(object sender, RoutedEventArgs e)
        {
            if (m_Model.HasLogin)
            {
                SubmitBtn.Visibility = Visibility.Collapsed;
                SubmitProcessBtn.Visibility = Visibility.Visible;

                await _Register();

                SubmitProcessBtn.Visibility = Visibility.Collapsed;
                SubmitBtn.Visibility = Visibility.Visible;
            }
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Submit is enabled only for non-blank text, and any earlier hint is cleared on each edit.
        /// </summary>
        private void SnTb_TextChanged(object sender, TextChangedEventArgs e)
        {
            SubmitBtn.IsEnabled = !string.IsNullOrWhiteSpace(SnTb.Text);
            ErrorHintTextBlock.Text = string.Empty;
        }

        private void RegisterSuccessOkButton_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.OK;
            this.Close();
        }

        /// <summary>
        /// Opens the FAQ address read from the string resources; a failure to start it is only
        /// logged and is not shown to the user.
        /// </summary>
        private void FindSnFAQBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(StringGetter.GetString("URL_RegisterFAQURL"));
            }
            catch (Exception ex)
            {
                MiscUtils.WriteExceptionLog(ex, "", "FindSnFAQBtn_Click");
                MetroEventSource.Log.FunctionException(ClassName, ex.Message, ex.StackTrace, "FindSnFAQBtn_Click");
            }

        }

        /// <summary>
        /// Goes back to the entry panel with the typed serial kept.
        /// </summary>
        private void RegisterTryAgainOkButton_Click(object sender, RoutedEventArgs e)
        {
            ShowRegisterDialog();
        }

        /// <summary>
        /// Closes without setting Result, so it remains Cancel.
        /// </summary>
        private void RegisterTryAgainCancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Opens the redemption address only when it is non-blank, then closes with Result set to
        /// OK either way.
        /// </summary>
        private void RegisterSuccessOkAdobeButton_Click(object sender, RoutedEventArgs e)
        {
            if(!string.IsNullOrWhiteSpace(m_Model.AdobeRedemptionUrl))
            {
                Process.Start(m_Model.AdobeRedemptionUrl);
            }
            Result = MessageBoxResult.OK;
            this.Close();
        }
    }
}
