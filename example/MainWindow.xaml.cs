/*
 * The example host: the host program's stand-in, doing the host's part and no more. It composes MEF over
 * Plugins\UserCenter\ (the folder that holds GarteDor.dll), takes the IASUSPlugin named "UserCenterRoot", loads the
 * child plug-ins from the paths the root gives (the NoLogin stand-in), starts them the way the host does and routes
 * what they send: commands to "MainWindow" are the host's own, anything else goes to the plug-in whose COMM path
 * it names (its GetPluginData, the answer back to the sender's receive event).
 * Start options: a deep link (an argument holding "://", sent as SwitchUIContentByURI once started),
 * --language=<code or list> (default: Windows' UI language), --region=WW|CN (the web-API region, default WW; the
 * store's region follows it, CN for CN and US for WW unless it is already another region but CN),
 * --device=<device status> and --smode=0|1 (what BriveriaDeviceStatus reports, default NoDevice and 0).
 * The host logs to the plug-in's log folder (module "Host").
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition.Hosting;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using Briveria.Custom;
using BriveriaApi.Params;
using BriveriaApi.Utils;
using BRIVERIAPluginInterface;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ExampleHost
{
    public partial class MainWindow : Window
    {
        private const int HostId = 0;
        private const string HostPath = "MainWindow";
        private const string RootName = "UserCenterRoot";

        private readonly Dictionary<string, string> m_Options = new Dictionary<string, string>();
        private readonly string m_DeepLink;
        private readonly int m_Theme;

        private IASUSPlugin m_Root;
        // The loaded plug-ins by COMM path: "MainWindow:UserCenterRoot" and "MainWindow:UserCenterRoot:NoLogin".
        private readonly Dictionary<string, IASUSPlugin> m_Plugins = new Dictionary<string, IASUSPlugin>();
        // The back button's way: the BackwardCOMMPath of each NavigationByPath, last one first.
        private readonly Stack<string> m_BackPaths = new Stack<string>();
        // The Status of the root's last answer to QueryStopPlugin and to StopPlugin.
        private readonly Dictionary<string, string> m_StopStatus = new Dictionary<string, string>();
        private bool m_PluginShown;

        public MainWindow()
        {
            InitializeComponent();
            foreach (string arg in Environment.GetCommandLineArgs().Skip(1))
            {
                int equals = arg.IndexOf('=');
                if (arg.StartsWith("--") && equals > 2)
                {
                    m_Options[arg.Substring(2, equals - 2)] = arg.Substring(equals + 1);
                }
                else if (arg.Contains("://"))
                {
                    m_DeepLink = arg;
                }
            }
            // Windows' app mode: light is theme 0, dark theme 1.
            m_Theme = Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Themes\Personalize", "AppsUseLightTheme", 1) is int light && light == 0 ? 1 : 0;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The root hooks Application.Current.MainWindow.Closing when MEF creates it: this window is that by now.
            string pluginFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins", "UserCenter");
            CompositionContainer container = new CompositionContainer(new DirectoryCatalog(pluginFolder));
            m_Root = container.GetExportedValues<IASUSPlugin>().FirstOrDefault(plugin => plugin.GetPluginName() == RootName);
            if (m_Root == null)
            {
                HomeText.Text = "No plug-in named " + RootName + " in " + pluginFolder;
                return;
            }
            Attach(m_Root, 1, HostPath + ":" + RootName);

            List<IASUSPlugin> children = new List<IASUSPlugin>();
            foreach (JObject child in JObject.Parse(m_Root.GetChildPluginPath()).Value<JArray>("Parameters"))
            {
                // A Windows path such as <the root's folder>\..\NoLogin\BriveriaNoLogin.dll.
                string path = Path.GetFullPath(Path.Combine(pluginFolder, child.Value<string>("PluginPath")));
                if (!File.Exists(path))
                {
                    Log("No child plug-in at " + path);
                    continue;
                }
                foreach (IASUSPlugin plugin in new CompositionContainer(new AssemblyCatalog(path)).GetExportedValues<IASUSPlugin>())
                {
                    Attach(plugin, 2 + children.Count, HostPath + ":" + RootName + ":" + plugin.GetPluginName());
                    plugin.Initial();
                    children.Add(plugin);
                }
            }
            m_Root.SetChildPlugin(children);
            // Before Initial: restoring the signed-in account checks its ticket against this region, and the sign-in
            // stand-in stamps each ticket with the store's region.
            string region = Option("region", "WW");
            if ((region == "CN") != (CountryParams.RegionCode.Current == "CN"))
            {
                CountryParams.RegionCode.Current = region == "CN" ? "CN" : "US";
            }
            m_Root.ReceivePluginDataCallback(HostId, Command("SwitchWebApiRegion", new JObject { { "WebApiRegion", region } }));

            m_Root.Initial();
            string language = Option("language", CultureInfo.CurrentUICulture.Name);
            foreach (IASUSPlugin plugin in m_Plugins.Values)
            {
                plugin.LanguageChangeCallback(this, language);
                plugin.UIThemeChangeCallback(0, m_Theme);
            }
            m_Root.SetPluginData(HostId, Command("BriveriaDeviceStatus", new JObject { { "SMode", Option("smode", "0") }, { "Device", Option("device", "NoDevice") } }));

            PluginFrame.Content = m_Root;
            PluginMenuButton.IsEnabled = true;
            RefreshMenuButton();
            if (m_DeepLink != null)
            {
                m_Root.ReceivePluginDataCallback(HostId, Command("SwitchUIContentByURI", new JObject { { "URIString", m_DeepLink } }));
            }
        }

        private void Attach(IASUSPlugin plugin, int id, string commPath)
        {
            plugin.EventRequestPluginData += Plugin_EventRequestPluginData;
            plugin.EventAppLoadingPageShow += Plugin_EventAppLoadingPageShow;
            plugin.EventThemeChanged += (style, theme) => Log(commPath + " shows style " + style + ", theme " + theme);
            plugin.EventLanguageChanged += Plugin_EventLanguageChanged;
            plugin.SetPluginID(id);
            plugin.SetPluginCOMMPath(commPath);
            m_Plugins[commPath] = plugin;
        }

        private string Option(string name, string defaultValue)
        {
            string value;
            return m_Options.TryGetValue(name, out value) ? value : defaultValue;
        }

        private static string Command(string command, JObject parameter = null)
        {
            JArray parameters = new JArray();
            if (parameter != null)
            {
                parameters.Add(parameter);
            }
            return new JObject { { "Command", command }, { "Version", "1.0.0.0" }, { "Parameters", parameters } }.ToString();
        }

        private void Plugin_EventRequestPluginData(int senderID, string receiverPath, string jsonArg, EventHandlerReceivePluginData receiveEvent)
        {
            // Plug-ins send from worker threads too; the host answers on its own thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(() => Plugin_EventRequestPluginData(senderID, receiverPath, jsonArg, receiveEvent)));
                return;
            }
            if (receiverPath == HostPath)
            {
                HandleHostCommand(senderID, JObject.Parse(jsonArg), receiveEvent);
                return;
            }
            IASUSPlugin receiver = FindPlugin(receiverPath);
            if (receiver == null)
            {
                Log("No plug-in at " + receiverPath + " for " + jsonArg);
                return;
            }
            string answer = receiver.GetPluginData(senderID, jsonArg);
            receiveEvent?.Invoke(receiver.GetPluginID(), answer);
        }

        // A COMM path names its plug-in before the first "/": "MainWindow:UserCenterRoot/EditProfile?NeedConfirm=1".
        private IASUSPlugin FindPlugin(string path)
        {
            IASUSPlugin plugin;
            return m_Plugins.TryGetValue((path ?? string.Empty).Split('/')[0], out plugin) ? plugin : null;
        }

        private void HandleHostCommand(int senderID, JObject command, EventHandlerReceivePluginData receiveEvent)
        {
            string name = command.Value<string>("Command");
            JObject param0 = (command["Parameters"] as JArray)?.FirstOrDefault() as JObject ?? new JObject();
            switch (name)
            {
                case "NavigationByPath":
                    string backPath = param0.Value<string>("BackwardCOMMPath");
                    if (!string.IsNullOrEmpty(backPath))
                    {
                        m_BackPaths.Push(backPath);
                    }
                    SwitchUIContentByPath(param0.Value<string>("ForwardCOMMPath"));
                    break;
                case "NavigationBack":
                    for (int count = param0.Value<int?>("BackCounts") ?? 0; count > 0 && m_BackPaths.Count > 0; count--)
                    {
                        m_BackPaths.Pop();
                    }
                    break;
                case "SwitchMainUI":
                    ShowPlugin(true);
                    break;
                case "ChangeIconImage":
                    RefreshMenuButton();
                    break;
                case "SendBIEvent":
                    Log("BI event from " + senderID + ": " + param0.ToString(Formatting.None));
                    break;
                case "QueryStopPlugin":
                case "StopPlugin":
                    m_StopStatus[name] = param0.Value<string>("Status");
                    break;
                default:
                    Log("Not handled, from " + senderID + ": " + command.ToString(Formatting.None));
                    break;
            }
            BackButton.IsEnabled = m_BackPaths.Count > 0;
        }

        private void SwitchUIContentByPath(string path)
        {
            IASUSPlugin plugin = FindPlugin(path);
            if (plugin == null)
            {
                Log("No plug-in for the path " + path);
                return;
            }
            // Every plug-in here shows in the root's page.
            ShowPlugin(true);
            plugin.ReceivePluginDataCallback(HostId, Command("SwitchUIContentByPath", new JObject { { "PluginPath", path } }));
        }

        private void Plugin_EventAppLoadingPageShow(int style, string loadingText)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(() => Plugin_EventAppLoadingPageShow(style, loadingText)));
                return;
            }
            // NEXT_MSG_BOX: the overlay without progress, under the message box that follows.
            LoadingOverlay.Visibility = style == (int)EA.LOADING_PAGE_STYLE.HIDE ? Visibility.Collapsed : Visibility.Visible;
            LoadingProgress.Visibility = style == (int)EA.LOADING_PAGE_STYLE.ONLY_LOADING ? Visibility.Visible : Visibility.Collapsed;
            LoadingText.Text = loadingText;
        }

        private void Plugin_EventLanguageChanged(string oldLanguageCode, string newLanguageCode)
        {
            Log("Language " + oldLanguageCode + " => " + newLanguageCode);
            Dispatcher.Invoke(new Action(RefreshMenuButton));
        }

        private void ShowPlugin(bool show)
        {
            m_PluginShown = show;
            PluginFrame.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            HomeText.Visibility = show ? Visibility.Collapsed : Visibility.Visible;
            RefreshMenuButton();
        }

        // The menu button shows the plug-in's icon for style 0 and the host's theme (the selected one while its page
        // is shown) and its display name.
        private void RefreshMenuButton()
        {
            if (m_Root == null)
            {
                return;
            }
            JObject icon = JObject.Parse(m_Root.GetPluginIcon(0, m_Theme)).Value<JArray>("Parameters").First as JObject;
            PluginMenuIcon.Source = LoadImage(icon?.Value<string>(m_PluginShown ? "ImageSelectPath" : "ImageNormalPath"));
            PluginMenuText.Text = m_Root.GetPluginDisplayName();
        }

        private static BitmapImage LoadImage(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }
            try
            {
                // Read at once and never from WPF's cache: the plug-in rewrites the user's Icon.png in place.
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                image.UriSource = new Uri(path);
                image.EndInit();
                return image;
            }
            catch (Exception ex)
            {
                Log("Icon " + path + ": " + ex.Message);
                return null;
            }
        }

        private void PluginMenuButton_Click(object sender, RoutedEventArgs e)
        {
            m_BackPaths.Clear();
            BackButton.IsEnabled = false;
            ShowPlugin(true);
            m_Root.SetPluginData(HostId, Command("OnHamburgerButtonClick"));
        }

        private void HomeButton_Click(object sender, RoutedEventArgs e)
        {
            m_BackPaths.Clear();
            BackButton.IsEnabled = false;
            if (m_PluginShown)
            {
                ShowPlugin(false);
                m_Root.SetPluginData(HostId, Command("OnHamburgerButtonUnClick"));
            }
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if (m_BackPaths.Count > 0)
            {
                SwitchUIContentByPath(m_BackPaths.Pop());
            }
            BackButton.IsEnabled = m_BackPaths.Count > 0;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Raises Closing first: the root's own handler asks the user while feedback uploads are pending.
            base.OnClosing(e);
            if (e.Cancel || m_Root == null)
            {
                return;
            }
            if (AskRoot("QueryStopPlugin") != "OK")
            {
                e.Cancel = true;
                return;
            }
            AskRoot("StopPlugin");
        }

        // The root answers by sending the same command with its Status to MainWindow.
        private string AskRoot(string command)
        {
            m_StopStatus.Remove(command);
            m_Root.ReceivePluginDataCallback(HostId, Command(command));
            string status;
            return m_StopStatus.TryGetValue(command, out status) ? status : null;
        }

        private static void Log(string message)
        {
            FileLogger3.WriteLog("Host", message);
        }
    }
}
