// Stand-in for the maker's SSO account controls (assembly BriveriaSsoManagerUserControl): the account drop-down of
// the account page. It lists the accounts that the sign-in manager keeps in the store
// (BriveriaSsoLoginManager.GetAccounts), each with a "Manage" button, and an "Add account" button. Choosing another
// account asks inside the drop-down to confirm (a window would take the mouse from the page's popup and close it):
// Yes signs in as that account (BriveriaSsoLoginManager.SwitchAccount), raises LoginOtherAccountYesHandler, then
// LoginOtherAccountHandler (the other account is in); No raises LoginOtherAccountNoHandler. ResetAccountList
// rebuilds the list and reports the number of signed-in (current) accounts and of the other accounts one can switch
// to through SsoAccountRefreshedHandler. Built in code; texts in English for every language.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BriveriaApi.Api.MemberCenter;
using Newtonsoft.Json.Linq;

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
        private readonly StackPanel m_ConfirmPanel = new StackPanel() { Margin = new Thickness(0, 0, 0, 8), Visibility = Visibility.Collapsed };
        private readonly TextBlock m_ConfirmText = new TextBlock() { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 4) };
        private SsoAccountItem m_OtherAccount;

        public SsoManagerDropDown()
        {
            MinWidth = 280;
            Button addButton = new Button() { Content = "Add account", Margin = new Thickness(0, 8, 0, 0), Padding = new Thickness(8, 2, 8, 2), HorizontalAlignment = HorizontalAlignment.Left };
            addButton.Click += (sender, e) => AddNewSsoButtonClickHandler?.Invoke(this, e);

            Button yesButton = new Button() { Content = "Yes", Padding = new Thickness(8, 2, 8, 2) };
            yesButton.Click += ConfirmYes_Click;
            Button noButton = new Button() { Content = "No", Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(8, 0, 0, 0) };
            noButton.Click += ConfirmNo_Click;
            StackPanel confirmButtons = new StackPanel() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            confirmButtons.Children.Add(yesButton);
            confirmButtons.Children.Add(noButton);
            m_ConfirmPanel.Children.Add(m_ConfirmText);
            m_ConfirmPanel.Children.Add(confirmButtons);

            StackPanel panel = new StackPanel() { Margin = new Thickness(12) };
            panel.Children.Add(m_ConfirmPanel);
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
            Background = theme == 0 ? Brushes.White : new SolidColorBrush(Color.FromRgb(0x20, 0x20, 0x20));
            Foreground = theme == 0 ? Brushes.Black : Brushes.White;
        }

        public void ResetAccountList()
        {
            m_Accounts.Clear();
            m_AccountPanel.Children.Clear();
            m_ConfirmPanel.Visibility = Visibility.Collapsed;
            List<JObject> accounts = BriveriaSsoLoginManager.GetInstance().GetAccounts();
            foreach (JObject account in accounts)
            {
                SsoAccountItem item = new SsoAccountItem() { AccountName = account.Value<string>("Account"), CusId = account.Value<string>("CUSID") };
                m_Accounts.Add(item);
                m_AccountPanel.Children.Add(CreateAccountRow(item, account.Value<bool>("Current")));
            }
            int current = accounts.Count(account => account.Value<bool>("Current"));
            if (accounts.Count == current)
            {
                m_AccountPanel.Children.Add(new TextBlock() { Text = "No other account is signed in.", Margin = new Thickness(0, 0, 0, 4) });
            }
            SsoAccountRefreshedHandler?.Invoke(current, accounts.Count - current);
        }

        private UIElement CreateAccountRow(SsoAccountItem account, bool current)
        {
            // The signed-in account is shown, not offered for switching.
            Button accountButton = new Button() { Content = current ? account.AccountName + " (signed in)" : account.AccountName, Padding = new Thickness(8, 2, 8, 2), HorizontalContentAlignment = HorizontalAlignment.Left, IsEnabled = !current };
            accountButton.Click += (sender, e) => AskLoginOtherAccount(account);
            Button manageButton = new Button() { Content = "Manage", Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(8, 0, 0, 0) };
            manageButton.Click += (sender, e) => ManageSsoAccountClickHandler?.Invoke(account);

            DockPanel row = new DockPanel() { Margin = new Thickness(0, 0, 0, 4) };
            DockPanel.SetDock(manageButton, Dock.Right);
            row.Children.Add(manageButton);
            row.Children.Add(accountButton);
            return row;
        }

        private void AskLoginOtherAccount(SsoAccountItem account)
        {
            m_OtherAccount = account;
            m_ConfirmText.Text = "Sign in with " + account.AccountName + "? The current account will be signed out.";
            m_ConfirmPanel.Visibility = Visibility.Visible;
        }

        private void ConfirmYes_Click(object sender, RoutedEventArgs e)
        {
            m_ConfirmPanel.Visibility = Visibility.Collapsed;
            BriveriaSsoLoginManager.GetInstance().SwitchAccount(m_OtherAccount.CusId);
            LoginOtherAccountYesHandler?.Invoke(this, e);
            LoginOtherAccountHandler?.Invoke(this, e);
        }

        private void ConfirmNo_Click(object sender, RoutedEventArgs e)
        {
            m_ConfirmPanel.Visibility = Visibility.Collapsed;
            LoginOtherAccountNoHandler?.Invoke(this, e);
        }
    }
}
