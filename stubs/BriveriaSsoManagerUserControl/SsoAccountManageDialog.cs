// Stand-in for the maker's SSO account controls (assembly BriveriaSsoManagerUserControl): the dialog that manages
// one account of the drop-down. It shows the account and offers "Sign out of all accounts", confirmed with Yes/No:
// Yes raises LogoutAllYesHandler, signs every account out (BriveriaSsoLoginManager.LogoutAll, whose LogoutEvent the
// plug-in answers) and closes; No raises LogoutAllNoHandler. And Close. Built in code; texts in English for every
// language.
using System.Windows;
using System.Windows.Controls;
using BaseUI;
using BaseUI.Dialog;
using BriveriaApi.Api.MemberCenter;

namespace SsoManagerUserControl
{
    public class SsoAccountManageDialog : CustomDialogBase
    {
        public event RoutedEventHandler LogoutAllYesHandler;
        public event RoutedEventHandler LogoutAllNoHandler;

        private readonly ThemeDelegator m_ThemeDelegator;

        public SsoAccountManageDialog(SsoAccountItem item, ThemeDelegator themeDelegator)
            : base(themeDelegator)
        {
            m_ThemeDelegator = themeDelegator;
            Title = "Manage account";

            StackPanel panel = new StackPanel() { Margin = new Thickness(24), MinWidth = 320 };
            panel.Children.Add(new TextBlock() { Text = item?.AccountName ?? string.Empty, FontSize = 16, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap });
            panel.Children.Add(new TextBlock() { Text = item?.CusId ?? string.Empty, Margin = new Thickness(0, 4, 0, 16), TextWrapping = TextWrapping.Wrap });

            Button logoutAllButton = new Button() { Content = "Sign out of all accounts", Padding = new Thickness(8, 2, 8, 2) };
            logoutAllButton.Click += LogoutAllButton_Click;
            Button closeButton = new Button() { Content = "Close", Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(8, 0, 0, 0), IsCancel = true };
            closeButton.Click += (sender, e) => Close();
            StackPanel buttons = new StackPanel() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(logoutAllButton);
            buttons.Children.Add(closeButton);
            panel.Children.Add(buttons);
            Content = panel;
        }

        // The texts are English in every language.
        public void SetLanguage(string languageCode)
        {
        }

        private void LogoutAllButton_Click(object sender, RoutedEventArgs e)
        {
            CustomizedAlertDialog dialog = new CustomizedAlertDialog(m_ThemeDelegator, "TwoButton", string.Empty,
                "Sign out of all accounts on this computer?", "Yes", "No");
            dialog.Owner = this;
            dialog.ShowDialog();
            if (dialog.Result == MessageBoxResult.OK)
            {
                LogoutAllYesHandler?.Invoke(this, e);
                BriveriaSsoLoginManager.GetInstance().LogoutAll();
                Close();
            }
            else
            {
                LogoutAllNoHandler?.Invoke(this, e);
            }
        }
    }
}
