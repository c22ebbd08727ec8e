// Stand-in for the maker's SSO account controls (assembly BriveriaSsoManagerUserControl): the account drop-down of
// the account page. It lists the accounts signed in on this machine, each with a "Manage" button, and an
// "Add account" button. Choosing another account raises LoginOtherAccountHandler and asks to confirm (Yes/No
// handlers). ResetAccountList rebuilds the list and reports the counts through SsoAccountRefreshedHandler. For now
// the list is empty. Built in code; texts in English for every language.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BaseUI;
using BaseUI.Dialog;

namespace SsoManagerUserControl
{
    public delegate void SsoAccountRefreshed(int numCurrentAccount, int numAvailableAccount);

    public class SsoManagerDropDown : UserControl
    {
        public event RoutedEventHandler AddNewSsoButtonClickHandler;
        public event RoutedEventHandler LoginOtherAccountHandler;
        public event RoutedEventHandler LoginOtherAccountYesHandler;
        public event RoutedEventHandler LoginOtherAccountNoHandler;
        public event Action<SsoAccountItem> ManageSsoAccountClickHandler;
        public event SsoAccountRefreshed SsoAccountRefreshedHandler;

        private readonly List<SsoAccountItem> m_Accounts = new List<SsoAccountItem>();
        private readonly StackPanel m_AccountPanel = new StackPanel();
        private int m_Theme;

        public SsoManagerDropDown()
        {
            MinWidth = 280;
            Button addButton = new Button() { Content = "Add account", Margin = new Thickness(0, 8, 0, 0), Padding = new Thickness(8, 2, 8, 2), HorizontalAlignment = HorizontalAlignment.Left };
            addButton.Click += (sender, e) => AddNewSsoButtonClickHandler?.Invoke(this, e);

            StackPanel panel = new StackPanel() { Margin = new Thickness(12) };
            panel.Children.Add(m_AccountPanel);
            panel.Children.Add(addButton);
            Content = new Border() { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Child = panel };
            SetTheme(0);
        }

        // The texts are English in every language.
        public void SetLanguage(string languageCode)
        {
        }

        public void SetTheme(int theme)
        {
            m_Theme = theme;
            Background = theme == 0 ? Brushes.White : new SolidColorBrush(Color.FromRgb(0x20, 0x20, 0x20));
            Foreground = theme == 0 ? Brushes.Black : Brushes.White;
        }

        public void ResetAccountList()
        {
            m_Accounts.Clear();
            // The accounts signed in on this machine are not listed yet.
            m_AccountPanel.Children.Clear();
            foreach (SsoAccountItem account in m_Accounts)
            {
                m_AccountPanel.Children.Add(CreateAccountRow(account));
            }
            if (m_Accounts.Count == 0)
            {
                m_AccountPanel.Children.Add(new TextBlock() { Text = "No other account is signed in.", Margin = new Thickness(0, 0, 0, 4) });
            }
            SsoAccountRefreshedHandler?.Invoke(m_Accounts.Count, m_Accounts.Count);
        }

        private UIElement CreateAccountRow(SsoAccountItem account)
        {
            Button accountButton = new Button() { Content = account.AccountName, Padding = new Thickness(8, 2, 8, 2), HorizontalContentAlignment = HorizontalAlignment.Left };
            accountButton.Click += (sender, e) => LoginOtherAccount(e);
            Button manageButton = new Button() { Content = "Manage", Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(8, 0, 0, 0) };
            manageButton.Click += (sender, e) => ManageSsoAccountClickHandler?.Invoke(account);

            DockPanel row = new DockPanel() { Margin = new Thickness(0, 0, 0, 4) };
            DockPanel.SetDock(manageButton, Dock.Right);
            row.Children.Add(manageButton);
            row.Children.Add(accountButton);
            return row;
        }

        private void LoginOtherAccount(RoutedEventArgs e)
        {
            LoginOtherAccountHandler?.Invoke(this, e);
            CustomizedAlertDialog dialog = new CustomizedAlertDialog(new ThemeDelegator(this) { Theme = m_Theme }, "TwoButton", string.Empty,
                "Sign in with this account? The current account will be signed out.", "Yes", "No");
            dialog.ShowDialog();
            if (dialog.Result == MessageBoxResult.OK)
            {
                LoginOtherAccountYesHandler?.Invoke(this, e);
            }
            else
            {
                LoginOtherAccountNoHandler?.Invoke(this, e);
            }
        }
    }
}
