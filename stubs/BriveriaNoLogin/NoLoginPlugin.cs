// Stand-in for the maker's sign-in child plug-in (assembly BriveriaNoLogin, loaded by UserCenterRootV3 from
// ..\NoLogin\BriveriaNoLogin.dll): a plain page named "NoLogin" with an account field, a password field and a
// sign-in button. Signing in is BriveriaSsoLoginManager.Login(account, password) (the account is created in the local
// store with that password when it has none; a stored account's password is checked), which raises the manager's
// LoginSuccessEvent; then the root is told "LoginSuccess" through the host. It answers the
// commands its parent sends through SetPluginData: SetMode (page or dialog), SetCrmMode, ShowLoginDialog (in dialog
// mode the form opens in its own window), CloseLoginDialog and GetElementRect (the size of a named element, written
// into the JObject passed along). It also holds the SSO images the account page loads from this assembly
// (Images/Sso). Built in code; texts in English for every language.
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BriveriaApi;
using BriveriaApi.Api.MemberCenter;
using BriveriaApi.Utils;
using Newtonsoft.Json.Linq;

namespace BriveriaNoLogin
{
    [Export(typeof(BRIVERIAPluginInterface.IASUSPlugin))]
    public class NoLoginPlugin : Page, BRIVERIAPluginInterface.IASUSPlugin
    {
        /// <summary>The parent that a finished sign-in is reported to.</summary>
        private const string ParentPath = "MainWindow:UserCenterRoot";

        /// <summary>The name LoginPage looks the sign-in button up by.</summary>
        private const string LoginButtonName = "LoginLoginButton";

        public event BRIVERIAPluginInterface.EventHandlerReceivePluginData EventReceivePluginData;
        public event EventHandlerThemeChanged EventThemeChanged;
        public event EventHandlerLanguageChanged EventLanguageChanged;
        public event BRIVERIAPluginInterface.EventHandlerRequestPluginData EventRequestPluginData;
        public event BRIVERIAPluginInterface.EventHandlerLoadingPageShow EventAppLoadingPageShow;

        private int m_PluginId = -1;
        private bool m_PageMode = true;
        private Window m_Dialog;
        private readonly TextBox m_AccountBox;
        private readonly TextBlock m_MessageText;

        public NoLoginPlugin()
        {
            NameScope.SetNameScope(this, new NameScope());
            StackPanel form = CreateForm(out m_AccountBox, out m_MessageText);
            form.HorizontalAlignment = HorizontalAlignment.Center;
            form.VerticalAlignment = VerticalAlignment.Center;
            Content = form;
            UIThemeChangeCallback(0, 0);
        }

        public void Initial()
        {
        }

        public int GetPluginID()
        {
            return m_PluginId;
        }

        public void SetPluginID(int pluginID)
        {
            m_PluginId = pluginID;
        }

        public string GetPluginName()
        {
            return "NoLogin";
        }

        public string GetPluginDisplayName()
        {
            return "Sign in";
        }

        public string GetPluginIcon(int style, int theme)
        {
            return new JObject { { "Command", "GetIcon" }, { "Version", "1.0.0.0" }, { "Parameters", new JArray() } }.ToString();
        }

        public string GetChildPluginPath()
        {
            return new JObject { { "Command", "GetChildPluginPath" }, { "Version", "1.0.0.0" }, { "Parameters", new JArray() } }.ToString();
        }

        public void SetChildPlugin(IEnumerable<BRIVERIAPluginInterface.IASUSPlugin> childPlugins)
        {
        }

        public string GetPluginData(int senderID, string jsonArg)
        {
            return jsonArg;
        }

        public void SetPluginData(int senderID, string jsonArg, object obj = null)
        {
            JObject data = JObject.Parse(jsonArg);
            string command = data.Value<string>("Command");
            JArray parameters = data["Parameters"] as JArray;
            JObject param0 = parameters != null && parameters.Count > 0 ? parameters[0] as JObject : null;
            FileLogger3.WriteLog(FileLogger3.Module_Account, "NoLogin " + command + " " + param0);
            switch (command)
            {
                case "SetMode":
                    m_PageMode = param0 == null || param0.Value<bool>("PageMode");
                    break;
                case "SetCrmMode":
                    // The sign-in form is the same in both modes.
                    break;
                case "ShowLoginDialog":
                    ShowLoginForm();
                    break;
                case "CloseLoginDialog":
                    m_Dialog?.Close();
                    break;
                case "GetElementRect":
                    FrameworkElement element = FindName(param0?.Value<string>("ElementName") ?? string.Empty) as FrameworkElement;
                    if (element != null && obj is JObject rect)
                    {
                        rect["ActualWidth"] = element.ActualWidth;
                        rect["ActualHeight"] = element.ActualHeight;
                    }
                    break;
            }
        }

        public void SetPluginUpdateMsg(int msg)
        {
        }

        public void SetPluginCOMMPath(string pluginCOMMPath)
        {
        }

        public void ReceivePluginDataCallback(int senderID, string receiveData)
        {
        }

        public void LanguageChangeCallback(object sender, string languageCode)
        {
        }

        public void UIThemeChangeCallback(int style, int theme)
        {
            Background = theme == 0 ? Brushes.White : new SolidColorBrush(Color.FromRgb(0x20, 0x20, 0x20));
            Foreground = theme == 0 ? Brushes.Black : Brushes.White;
        }

        /// <summary>In page mode the form on this page is made ready; in dialog mode it opens in a window of its own
        /// (not modal: the root goes on to hide its frame while it is open).</summary>
        private void ShowLoginForm()
        {
            if (m_PageMode)
            {
                m_AccountBox.Text = string.Empty;
                m_MessageText.Text = string.Empty;
                m_AccountBox.Focus();
                return;
            }
            if (m_Dialog != null)
            {
                m_Dialog.Activate();
                return;
            }
            StackPanel form = CreateForm(out _, out _);
            form.Margin = new Thickness(24);
            m_Dialog = new Window
            {
                Title = "Sign in",
                Content = form,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Application.Current.MainWindow,
                Background = Background,
                Foreground = Foreground
            };
            m_Dialog.Closed += (sender, e) => m_Dialog = null;
            m_Dialog.Show();
        }

        /// <summary>The account field, the sign-in button and the message line.</summary>
        private StackPanel CreateForm(out TextBox accountBox, out TextBlock messageText)
        {
            TextBox box = new TextBox { MinWidth = 260, Margin = new Thickness(0, 4, 0, 0), Padding = new Thickness(4, 2, 4, 2) };
            PasswordBox passwordBox = new PasswordBox { MinWidth = 260, Margin = new Thickness(0, 4, 0, 0), Padding = new Thickness(4, 2, 4, 2) };
            TextBlock message = new TextBlock { Foreground = Brushes.Red, TextWrapping = TextWrapping.Wrap, MaxWidth = 260, Margin = new Thickness(0, 4, 0, 0) };
            Button loginButton = new Button { Content = "Sign in", IsDefault = true, Margin = new Thickness(0, 12, 0, 0), Padding = new Thickness(16, 4, 16, 4), HorizontalAlignment = HorizontalAlignment.Left };
            loginButton.Click += (sender, e) => SignIn(box, passwordBox, message);

            StackPanel form = new StackPanel();
            form.Children.Add(new TextBlock { Text = "Sign in to your account", FontSize = 18, Margin = new Thickness(0, 0, 0, 12) });
            form.Children.Add(new TextBlock { Text = "Account (e-mail or name)" });
            form.Children.Add(box);
            form.Children.Add(new TextBlock { Text = "Password (a new account keeps the one given here)", Margin = new Thickness(0, 8, 0, 0) });
            form.Children.Add(passwordBox);
            form.Children.Add(message);
            form.Children.Add(loginButton);
            if (m_AccountBox == null)
            {
                // The page's own form: its button is the one LoginPage and GetElementRect look up by name.
                loginButton.Name = LoginButtonName;
                RegisterName(LoginButtonName, loginButton);
            }
            accountBox = box;
            messageText = message;
            return form;
        }

        private void SignIn(TextBox accountBox, PasswordBox passwordBox, TextBlock messageText)
        {
            string account = accountBox.Text.Trim();
            if (account.Length == 0)
            {
                messageText.Text = "Please enter your account.";
                return;
            }
            messageText.Text = string.Empty;
            if (!BriveriaSsoLoginManager.GetInstance().Login(account, passwordBox.Password))
            {
                messageText.Text = "Wrong password.";
                return;
            }
            m_Dialog?.Close();
            accountBox.Text = string.Empty;
            passwordBox.Password = string.Empty;
            JObject loginSuccess = new JObject { { "Command", "LoginSuccess" }, { "Version", "1.0.0.0" }, { "Parameters", new JArray() } };
            EventRequestPluginData?.Invoke(m_PluginId, ParentPath, loginSuccess.ToString(), null);
        }
    }
}
