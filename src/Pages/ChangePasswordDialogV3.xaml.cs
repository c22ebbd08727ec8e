/*
 * Changes the signed-in account's password. Send first checks the three fields (all filled, the new one long
 * enough, the confirmation equal to it) and shows the matching message under them; then it checks the current
 * password with the sign-in manager and changes it (ErrorCode's ERROR_USERCENTER_EDIT_PASSWORD_01 when the current
 * password is wrong, _02 when the change is refused, _03 on an exception). After a change the dialog closes with
 * Result OK and tells the user: done, or, when the account's ticket no longer holds, sign in again (and signs out).
 */
using System;
using System.Windows;

using BaseUI.Dialog;
using BriveriaApi;
using BriveriaApi.Api.MemberCenter;
using BriveriaApi.Utils;
using UserCenter.Utils;

namespace UserCenter.Pages
{
    /// <summary>
    /// ChangePasswordDialogV3.xaml 的互動邏輯
    /// </summary>
    public partial class ChangePasswordDialogV3 : CustomDialogBase
    {
        private static string ClassName = nameof(ChangePasswordDialogV3);
        /// <summary>
        /// Nothing in the program names the shortest password (PasswordErrorTooShot only says "too short"); eight
        /// characters is taken.
        /// </summary>
        private const int PasswordMinLength = 8;
        public MessageBoxResult Result = MessageBoxResult.Cancel;
        private UserCenterRootV3 m_Root;
        private UserCenterPluginModel m_Model;
        private BriveriaSsoLoginManager m_LoginManager = BriveriaSsoLoginManager.GetInstance();

        public ChangePasswordDialogV3(UserCenterRootV3 root)
            : base(root.m_ThemeDelegator)
        {
            InitializeComponent();
            Resources.MergedDictionaries.Add(LanguageManager.GetCurrentLanguageDictionary());

            m_Root = root;
            m_Model = UserCenterPluginModel.GetInstance();
            this.DataContext = m_Model;
            this.FlowDirection = m_Model.FlowDirectionR2L ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            this.Loaded += (sender, e) => OriginalPasswordBox.Focus();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.Cancel;
            this.Close();
        }

        private async void SendBtn_Click(object sender, RoutedEventArgs e)
        {
            MetroEventSource.Log.FunctionInAndOut(ClassName, InAndOut.In, "SendBtn_Click");
            string originalPassword = OriginalPasswordBox.Password;
            string newPassword = NewPasswordBox.Password;
            string confirmPassword = ConfirmPasswordBox.Password;

            if (originalPassword.Length == 0 || newPassword.Length == 0 || confirmPassword.Length == 0)
            {
                ShowMessage(LanguageManager.TEXT_PASSWORD_ERROR_INCOMPLETE);
                return;
            }
            if (newPassword.Length < PasswordMinLength)
            {
                ShowMessage(LanguageManager.TEXT_PASSWORD_ERROR_TOO_SHORT);
                return;
            }
            if (newPassword != confirmPassword)
            {
                ShowMessage(LanguageManager.TEXT_PASSWORD_ERROR_MISMATCH);
                return;
            }

            try
            {
                // 先確認目前的密碼，再修改
                if (!m_LoginManager.CheckPassword(originalPassword))
                {
                    FileLogger3.WriteLog(FileLogger3.Module_Account, "Change password: 0x" + ErrorCode.ERROR_USERCENTER_EDIT_PASSWORD_01.ToString("X"));
                    ShowMessage(LanguageManager.TEXT_PASSWORD_ERROR_CURRENT_PASSWORD);
                    return;
                }
                if (!m_LoginManager.ChangePassword(originalPassword, newPassword))
                {
                    FileLogger3.WriteLog(FileLogger3.Module_Account, "Change password: 0x" + ErrorCode.ERROR_USERCENTER_EDIT_PASSWORD_02.ToString("X"));
                    ShowMessage(LanguageManager.TEXT_PASSWORD_ERROR_GENERAL);
                    return;
                }
            }
            catch (Exception ex)
            {
                FileLogger3.WriteLog(FileLogger3.Module_Account, "Change password: 0x" + ErrorCode.ERROR_USERCENTER_EDIT_PASSWORD_03.ToString("X") + " " + ex.Message);
                ShowMessage(LanguageManager.TEXT_PASSWORD_ERROR_GENERAL);
                return;
            }

            // 密碼已修改：帳號的 ticket 不再有效時，需重新登入
            bool reLogin = false;
            try
            {
                await m_LoginManager.RefreshMemberInfo(m_Model.CusId, m_Model.Ticket);
            }
            catch (IncorrectResponseStatusException ex)
            {
                FileLogger3.WriteLog(FileLogger3.Module_Account, "Change password done, ticket: " + ex.Message);
                reLogin = true;
            }
            catch (Exception ex)
            {
                FileLogger3.WriteLog(FileLogger3.Module_Account, "Change password done, refresh: " + ex.Message);
            }

            Result = MessageBoxResult.OK;
            this.Close();

            CustomizedAlertDialog dialog = MessageDialogCreator.Create1BtnDialog(
                m_Root.m_ThemeDelegator,
                LanguageManager.GetDynamicMember(reLogin ? LanguageManager.TEXT_PASSWORD_ERROR_SUCCESS_RELOGIN : LanguageManager.TEXT_PASSWORD_ERROR_SUCCESS),
                LanguageManager.GetDynamicMember(LanguageManager.TEXT_CENTER_POPUP_CONFIRM),
                LanguageManager.GetDynamicMember(LanguageManager.TEXT_PASSWORD_TITLE));
            dialog.ShowDialog();

            if (reLogin)
            {
                MetroEventSource.Log.FunctionInner(ClassName, "Now to logout", "SendBtn_Click");
                await m_LoginManager.Logout();
            }
            MetroEventSource.Log.FunctionInAndOut(ClassName, InAndOut.Out, "SendBtn_Click");
        }

        private void ShowMessage(string key)
        {
            PasswordMessageText.Text = LanguageManager.GetDynamicMember(key);
            PasswordMessageText.Visibility = Visibility.Visible;
        }
    }
}
