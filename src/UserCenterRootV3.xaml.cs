/*
 * Runs the user-center page as a plugin. It trades JSON command messages with the main window and
 * with a login child plugin, and keeps the signed-in user's profile, avatar and product list in
 * the shared UserCenterPluginModel, caching them per user on disk through DataCoder. Initial loads
 * the bundled avatars and starts SsoInitialUser, which reads the current login and then either
 * logs out or calls RefreshUserData. RefreshUserData loads the cached data and queues a profile
 * refresh and a product refresh on AsyncTaskManager; their done callbacks save the results and
 * push them to registered plugins. Login-manager events rewrite the same model fields and notify
 * the same subscribers, and navigation requests by path or URI become a NavigationItem plus a page
 * swap in UserCenterRootFrame. URI requests wait, behind semaphore-guarded flags, until user info
 * and, for the warranty route, the products have finished loading, and every outgoing message
 * leaves through RequestPluginDataInternal.
 */
using Briveria.Custom;
using BriveriaApi;
using BriveriaApi.Api;
using BriveriaApi.Api.MemberCenter;
using BriveriaApi.Utils;
using BaseUI;
using BaseUI.Dialog;
using BI.Event.Defines;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using UserCenter.Pages;
using UserCenter.Utils;
using Win32Utils;
using MiscUtils = UserCenter.Utils.MiscUtils;

namespace UserCenter
{
    [Export(typeof(BRIVERIAPluginInterface.IASUSPlugin))]
    public partial class UserCenterRootV3 : Page, BRIVERIAPluginInterface.IASUSPlugin
    {
        private const string ClassName = nameof(UserCenterRootV3);

        /// <summary>
        /// Returned by GetPluginName. _HandleNavigationEvent compares it with the text after the
        /// last colon of a path's base part, so changing it changes which navigation messages this
        /// page accepts as its own.
        /// </summary>
        private string m_PluginName = "UserCenterRoot";

        /// <summary>
        /// Path of the Icon.png that holds the user's avatar on disk. While it is empty,
        /// GetPluginIcon falls back to the bundled icon files. Logout clears it, and the avatar
        /// download or LoadUserImage sets it.
        /// </summary>
        private string m_IconImagePath = string.Empty;

        private BriveriaSsoLoginManager m_LoginManager = BriveriaSsoLoginManager.GetInstance();

        /// <summary>
        /// Stays -1 until the host calls SetPluginID. Every message this page sends carries this id
        /// as its sender, so messages sent before that call carry -1.
        /// </summary>
        private int m_PluginId = -1;

        public event BRIVERIAPluginInterface.EventHandlerReceivePluginData EventReceivePluginData;

        private UserCenterPluginModel m_Model;

        /// <summary>
        /// Set in the constructor, so it points at the most recently constructed page.
        /// </summary>
        public static UserCenterRootV3 Instance { get; private set; }

        public UserCenterPluginModel PluginModel { get { return m_Model; } }

        /// <summary>
        /// Holds the parsed target of the latest navigation as a JObject with BasePath,
        /// RelativePath and Params. It is public and is written just before each page swap, and it
        /// is set to null after the dialog for a device registered to another account closes.
        /// </summary>
        public JObject NavigationItem;

        public ThemeDelegator m_ThemeDelegator;

        public NetworkDetector m_NetworkDetector = NetworkDetector.GetInstance();

        /// <summary>
        /// Child plugin slots keyed by child name. _InitChildPlugins creates the only slot,
        /// "NoLogin", and SetChildPlugin attaches live instances to it. Several methods index
        /// "NoLogin" directly and rely on that entry being created in the constructor.
        /// </summary>
        private Dictionary<string, PluginData> m_ChildPlugins = new Dictionary<string, PluginData>();

        public event EventHandlerThemeChanged EventThemeChanged;

        public event EventHandlerLanguageChanged EventLanguageChanged;

        public event BRIVERIAPluginInterface.EventHandlerRequestPluginData EventRequestPluginData;

        public event BRIVERIAPluginInterface.EventHandlerLoadingPageShow EventAppLoadingPageShow;
        public event BRIVERIAPluginInterface.EventHandlerReceivePluginData UriNavigateEventReceiveSystemInfoData;

        private bool jumpDialogWhenClickIn;

        /// <summary>
        /// True between the host's hamburger click and unclick commands. While it is true,
        /// _SwitchMeToMainUI sends nothing, because the main window already shows this page.
        /// </summary>
        private bool CurrentMeInMain;

        /// <summary>
        /// Command name another plugin sends through GetPluginData to subscribe to profile or
        /// product changes; HandleRegisterDataChangeEvent handles it.
        /// </summary>
        private const string REGISTER_DATA_COMMAND = "RegisterDataChangeEvent";

        /// <summary>
        /// Value of RegisteredData that subscribes to profile changes. It is also a key of
        /// m_PluginCallbacks.
        /// </summary>
        private const string REGISTER_DATA_USERPROFILE = "RegisterUserProfileChange";

        /// <summary>
        /// Value of RegisteredData that subscribes to product-list changes. It is also a key of
        /// m_PluginCallbacks.
        /// </summary>
        private const string REGISTER_DATA_PRODUCTS = "RegisterUserProductsChange";

        /// <summary>
        /// Subscribers per data kind, keyed by the two REGISTER_DATA values. It is read and written
        /// only under m_PluginCallbacksLocker, and the constructor creates both keys because the
        /// notify methods index them without checking.
        /// </summary>
        private Dictionary<string, List<PluginCallback>> m_PluginCallbacks;

        /// <summary>
        /// Private events used as one-shot signals. A handler subscribes, and when the signal fires
        /// it sets its flag and unsubscribes itself, so a later signal does not run the handler
        /// again.
        /// </summary>
        private EventHandler UserInfoInitializedEventHandler;
        private EventHandler UserProductInitializedEventHandler;
        private EventHandler LocalDeviceInitializedEventHandler;

        /// <summary>
        /// The last URI navigation request (a JObject with URIString), parked here until user info
        /// and, for the warranty route, products are ready. The routes that finish handling it set
        /// it back to null.
        /// </summary>
        private JObject NavigationUriObjectParam0;

        /// <summary>
        /// Read and written only while the matching semaphore is held. This makes "check the flag,
        /// otherwise subscribe for the signal" one step against the handler that sets the flag.
        /// </summary>
        private bool UserInfoInitialized;
        private bool UserProductInitialized;
        private bool LocalDeviceInitialized;

        private FeedbackHubManager m_FeedbackManager = FeedbackHubManager.GetInstance();

        private object m_RefreshProductTaskLocker = new object();

        private AsyncTaskManager m_AsyncTaskManager = AsyncTaskManager.GetInstance();

        /// <summary>
        /// Each semaphore starts with one free slot and is used as a mutex around its flag and its
        /// event subscription. It is not a counter of pending work.
        /// </summary>
        private SemaphoreSlim UserInfoInitialSemaphore = new SemaphoreSlim(1);
        private SemaphoreSlim UserProductInitializedSemaphore = new SemaphoreSlim(1);
        private SemaphoreSlim LocalDeviceInitializedSemaphore = new SemaphoreSlim(1);

        /// <summary>
        /// Bytes of the bundled default avatar. Initial uses them for the model's default image,
        /// and RefreshUserImageAsync uses them in place of a download that equals one of the
        /// server's default avatars.
        /// </summary>
        private byte[] DefaultUeAvatar;

        /// <summary>
        /// The two bundled default avatar images, kept so that RefreshUserImageAsync can tell when
        /// the server returned a default picture rather than a user's own.
        /// </summary>
        private List<byte[]> DefaultAoccAvatarArrray = new List<byte[]>();

        /// <summary>
        /// Cleared only by RefreshUserProfileTask when the ticket has expired for more than 30
        /// days. RefreshUserProfileDone reads it to decide whether to show the re-login dialog and
        /// log out.
        /// </summary>
        private bool RefreshUserProfileTicketValid = true;

        /// <summary>
        /// True while the login child is in page mode. ShowLoginDialog switches the child to dialog
        /// mode and back, and ResetPages restores page mode if it finds the flag false.
        /// </summary>
        private bool m_PageMode = true;

        public UserCenterRootV3()
        {
            InitializeComponent();
            // Must run before anything reads m_ChildPlugins, because SetChildPlugin and the login
            // helpers expect the "NoLogin" slot to exist.
            _InitChildPlugins();
            m_ThemeDelegator = new ThemeDelegator(this);
            // The model is a shared instance handed this page. All state below lives on it, so
            // other pages built with this page see the same profile and products.
            m_Model = UserCenterPluginModel.GetInstance(this);
            Instance = this;
            m_Model.EventProductsRefresh += ProductsRefreshed;
            m_Model.EventUserProfileRefresh += UserProfileRefreshed;
            // Replies to the requests that pass EventReceivePluginData as their reply handler are
            // raised on this event, so they reach UserCenterRootV3_EventReceivePluginData.
            EventReceivePluginData += UserCenterRootV3_EventReceivePluginData;

            this.Loaded += UserCenterRootV3_Loaded;
            this.Unloaded += UserCenterRootV3_Unloaded;

            // The login manager is a shared instance. These five handlers are how logins, logouts,
            // profile updates and ticket refreshes made anywhere reach this page's model.
            m_LoginManager.LoginSuccessEvent += LoginManager_LoginSuccessEvent;
            m_LoginManager.LogoutEvent += LoginManager_LogoutEvent;
            m_LoginManager.LoginFailEvent += LoginManager_LoginFailEvent;
            m_LoginManager.UserProfileUpdateEvent += LoginManager_UserProfileUpdateEvent;
            m_LoginManager.TicketRefreshedEvent += M_LoginManager_TicketRefreshedEvent;

            m_FeedbackManager.FeedbackStartHandler += FeedbackStartHandler;
            m_FeedbackManager.FeedbackFailHandler += FeedbackFailHandler;
            m_FeedbackManager.FeedbackCompleteHandler += FeedbackCompleteHandler;
            m_FeedbackManager.FeedbackSuspendHandler += FeedbackSuspendHandler;

            // Lets feedback uploads that were kept after a failure restart once the network comes
            // back.
            m_NetworkDetector.ChangedEvent += NetworkDetector_NetworkChanged;

            // Both data kinds get an empty list up front. _NotifyUserProfileChanged and
            // _NotifyProductsChanged index these keys without checking, and
            // HandleRegisterDataChangeEvent appends to them.
            m_PluginCallbacks = new Dictionary<string, List<PluginCallback>>();
            m_PluginCallbacks.Add(REGISTER_DATA_USERPROFILE, new List<UserCenterRootV3.PluginCallback>());
            m_PluginCallbacks.Add(REGISTER_DATA_PRODUCTS, new List<UserCenterRootV3.PluginCallback>());

            // Needs Application.Current.MainWindow to exist when the page is built. The handler
            // can cancel app shutdown while feedback uploads are pending.
            Application.Current.MainWindow.Closing += MainWindow_Closing;

            BriveriaApi.Params.CountryParams.RegionCode.RegionChangedEvent += RegionCode_RegionChangedEvent;
        }

        /// <summary>
        /// Keeps SsoTicketRegion in step with the region setting. The ISO3 code stored here, for
        /// example "CHN", is what the SwitchWebApiRegion case compares with.
        /// </summary>
        private void RegionCode_RegionChangedEvent(BriveriaApi.Params.CountryParams.Region OldRegion, BriveriaApi.Params.CountryParams.Region NewRegion)
        {
            MiscUtils.WriteAccountDebugLog("m_Model.SsoTicketRegion changed to " + NewRegion, nameof(RegionCode_RegionChangedEvent));
            m_Model.SsoTicketRegion = NewRegion.ISO3CountryCode;
        }

        /// <summary>
        /// Only the Ticket entry of UserProfile changes. UserProfileData stays as it is, and no
        /// subscriber is notified here, so registrants see the new ticket only with their next
        /// profile message or a GetUserProfile call.
        /// </summary>
        private void M_LoginManager_TicketRefreshedEvent(object sender, string ticket)
        {
            m_Model.UserProfile["Ticket"] = ticket;
        }

        private void NetworkDetector_NetworkChanged(bool connected)
        {
            if (connected && m_Model.FeedbackIds.Count > 0)
            {
                // a copy: the complete handler takes the ids out while the loop starts them
                foreach (int id in m_Model.FeedbackIds.ToArray())
                {
                    m_FeedbackManager.StartFeedback(id);
                }
            }
        }

        /// <summary>
        /// Reloads both profile forms from the stored user data, resolves the region's display name
        /// and saves the profile under the current CusId before telling subscribers. If no name is
        /// found for the country code, for example an unknown code "XYZ", RegionFullName falls back
        /// to "XYZ" itself.
        /// </summary>
        private void LoginManager_UserProfileUpdateEvent(object sender, object e)
        {
            m_Model.UserProfile = Win32Utils.MiscUtils.GetUserData();
            UserProfileData userprofile = new UserProfileData();
            userprofile.InitSso4(Win32Utils.MiscUtils.GetUserData2());
            m_Model.UserProfileData = userprofile;
            m_Model.UserExtraData.RegionFullName = BriveriaApi.Utils.BasicParameter.BasicParameterManager.GetInstance().GetRegionNameFromLang3(m_Model.UserProfileData.Country);
            if (string.IsNullOrWhiteSpace(m_Model.UserExtraData.RegionFullName))
            {
                m_Model.UserExtraData.RegionFullName = m_Model.UserProfileData.Country;
            }
            SaveUserProfile(m_Model.UserProfile.Value<string>("CusId"));
            _NotifyUserProfileChanged();
        }

        /// <summary>
        /// Dispatcher.Invoke runs the dialog synchronously, so e.Cancel is set before this handler
        /// returns and the window's close can still be stopped. When no uploads are pending, the
        /// file logger is shut down at once.
        /// </summary>
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (m_Model.FeedbackIds.Count > 0)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    CustomizedAlertDialog dlg = MessageDialogCreator.Create2BtnDialog(
                        m_ThemeDelegator,
                        (string)m_Model.GetDynamicMember("FeedbackModificationNotSaved"),
                        (string)m_Model.GetDynamicMember("PostiveButtonContent"),
                        (string)m_Model.GetDynamicMember("CenterPopupCancel"), (string)m_Model.GetDynamicMember("FeedbackHubTypeFeedback"));
                    // The loading overlay switches to its message-box style while the dialog is up
                    // and is hidden again once it closes.
                    EventAppLoadingPageShow?.Invoke((int)EA.LOADING_PAGE_STYLE.NEXT_MSG_BOX, string.Empty);
                    dlg.ShowDialog();
                    EventAppLoadingPageShow?.Invoke((int)EA.LOADING_PAGE_STYLE.HIDE, string.Empty);
                    // OK lets the app close with uploads still pending and shuts the logger down.
                    // Any other result cancels the close so the uploads can finish.
                    if (dlg.Result == MessageBoxResult.OK)
                    {
                        e.Cancel = false;
                        FileLogger3.Uninit();
                    }
                    else
                    {
                        e.Cancel = true;
                    }
                }));
            }
            else
            {
                FileLogger3.Uninit();
            }
        }

        private void FeedbackSuspendHandler(int id)
        {
            if (m_Model.FeedbackIds.Contains(id))
            {
            }
        }

        /// <summary>
        /// Adds an id only once, so FeedbackIds holds distinct ids even if an upload is started
        /// again after a network change.
        /// </summary>
        private void FeedbackStartHandler(int id)
        {
            if (!m_Model.FeedbackIds.Contains(id))
            {
                m_Model.FeedbackIds.Add(id);
            }
        }

        /// <summary>
        /// Called with progress. Values below 100 are only logged; at 100 the id leaves
        /// FeedbackIds, which lets MainWindow_Closing close without asking once nothing is pending.
        /// Ids not in the list are ignored.
        /// </summary>
        private void FeedbackCompleteHandler(int id, int percent)
        {
            MetroEventSource.Log.FunctionInAndOut(ClassName, InAndOut.In, nameof(FeedbackCompleteHandler));
            if (m_Model.FeedbackIds.Contains(id))
            {
                MetroEventSource.Log.FunctionInner(ClassName,
                    "==================================Feedback ID " + id.ToString() + " status: " + percent.ToString() + "%",
                    nameof(FeedbackCompleteHandler));
                if (percent == 100)
                {
                    jumpDialogWhenClickIn = true;
                    m_Model.FeedbackIds.Remove(id);
                }
            }
        }

        private void FeedbackFailHandler(int id, string message)
        {
            // kept while the network is down: NetworkDetector_NetworkChanged starts it again when it is back
            if (m_Model.FeedbackIds.Contains(id) && m_NetworkDetector.IsConnected())
            {
                m_Model.FeedbackIds.Remove(id);
            }
        }

        #region AccountAPI Call Back Function
        private void UserProfileRefreshed(bool start, bool success)
        {
        }

        private void ProductsRefreshed(bool start, bool success)
        {
        }

        private void LoginManager_LoginFailEvent(object sender, Exception e)
        {
        }

        /// <summary>
        /// Clears the local session. It marks the setting as logged out, restores the default
        /// avatar and empty product lists on the UI thread, blanks CusId and Ticket, resets both
        /// profile objects and the icon path, then rebuilds the page and sends the now-empty
        /// profile and product data to subscribers.
        /// </summary>
        public void Logout()
        {
            Win32Utils.MiscUtils.SetLocalSettingValue("IsLogin", false);
            // Products is bound to the UI, so both lists are cleared on the dispatcher thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                m_Model.UserImage = m_Model.DefaultUserImage;
                m_Model._RawProducts.Clear();
                m_Model.Products.Clear();
            });
            // Unknown makes GetDeviceRegistryStatus and the warranty route query the server again
            // for the next user instead of reusing this user's result.
            m_Model.LocalDeviceRegistered = UserCenterPluginModel.DeviceRegisterStatus.DeviceUnknown;
            m_Model.UserProfile["CusId"] = string.Empty;
            m_Model.UserProfile["Ticket"] = string.Empty;
            m_Model.HasLogin = false;
            m_Model.UserProfileData = new UserProfileData();
            m_Model.UserExtraData = new UserProfileExtraData();
            m_IconImagePath = string.Empty;
            // Sent after m_IconImagePath is cleared, so icon paths built from this point are the
            // bundled ones.
            _NotifyPluginIconChanged();

            // Runs before the notifications below, so the login view is already shown when
            // subscribers learn that the profile and products are empty.
            ResetPages();
            _NotifyUserProfileChanged();
            _NotifyProductsChanged();
            // Puts RedeemUtils into the same state it gets after a product reload.
            RedeemUtils.SetAutoRenewFirstCall(true);
            RedeemUtils.SetTaskSetRedeemQueryArrayInvalid(-1);
        }

        private void LoginManager_LogoutEvent(object sender, object e)
        {
            Logout();
        }

        /// <summary>
        /// Does the work only when both CusId and ticket are non-blank. It fills the model, creates
        /// the per-user folder, saves the profile, then shows the cached avatar and products at
        /// once while fresh copies download in the background.
        /// </summary>
        private void LoginManager_LoginSuccessEvent(object sender, LoginSuccessEventArg e)
        {
            string cusid = e.CusId;
            string ticket = e.Ticket;
            Win32Utils.MiscUtils.GetUserData();
            if (!string.IsNullOrWhiteSpace(cusid) && !string.IsNullOrWhiteSpace(ticket))
            {
                m_Model.HasLogin = true;
                m_Model.UserProfile["CusId"] = cusid;
                m_Model.UserProfile["Ticket"] = ticket;
                m_Model.HasPassword = e.HasPassword;
                m_Model.UserExtraData.HasPassword = m_Model.HasPassword;
                m_Model.UserProfileData = new UserProfileData();
                m_Model.UserProfileData.InitSso4(Win32Utils.MiscUtils.GetUserData2());
                // The per-user folder name comes from DataCoder.Coder applied to a fixed label and
                // the CusId, so each account gets its own folder under the local data path.
                string userPath = Path.Combine(Win32Utils.MiscUtils.GetLocalDataPath(), DataCoder.Coder("UserSpace", cusid, false));
                m_Model.UserPath = userPath;
                if (!Directory.Exists(userPath))
                {
                    Directory.CreateDirectory(userPath);
                }
                // If no region name is found for the country code, the raw code is shown instead.
                m_Model.UserExtraData.RegionFullName = BriveriaApi.Utils.BasicParameter.BasicParameterManager.GetInstance().GetRegionNameFromLang3(m_Model.UserProfileData.Country);
                if (string.IsNullOrWhiteSpace(m_Model.UserExtraData.RegionFullName))
                {
                    m_Model.UserExtraData.RegionFullName = m_Model.UserProfileData.Country;
                }

                // The order matters. The profile is saved first, then the cached avatar is shown
                // and the host is told the icon changed, and only then does the download start,
                // which replaces the cached avatar when it finishes.
                SaveUserProfile(cusid);
                LoadUserImage(cusid);
                _NotifyPluginIconChanged();
                RefreshUserImageAsync(cusid, m_Model.UserProfileData.Picture);

                // Cached products are shown and sent before the network refresh, so subscribers
                // get a list even while offline.
                LoadUserProducts(cusid);
                _NotifyUserProfileChanged();
                RefreshUserProduct(cusid);
                Win32Utils.MiscUtils.SetLocalSettingValue("IsLogin", true);
            }
        }

        private void UserCenterRootV3_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// Chooses which frame is visible from the login state at the moment the page loads. Later
        /// changes go through _SetCurrentPageUI instead.
        /// </summary>
        private void UserCenterRootV3_Loaded(object sender, RoutedEventArgs e)
        {
            if (m_Model.HasLogin)
            {
                // Show Right Page
                NoLoginFrame.Visibility = Visibility.Collapsed;
                UserCenterRootFrame.Visibility = Visibility.Visible;
            }
            else
            {
                // Show No Login Page
                NoLoginFrame.Visibility = Visibility.Visible;
                UserCenterRootFrame.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Must run once before any network work. It starts file logging and the model, applies the
        /// saved language, loads the bundled avatars, then starts SsoInitialUser in the background.
        /// </summary>
        public void Initial()
        {
            MetroEventSource.Log.FunctionInAndOut(ClassName, InAndOut.In, nameof(Initial));
            FileLogger3.Init();
            // Initial User Interface Model
            m_Model.Initial();

            // The saved setting may hold several language codes. Only the first one, as picked by
            // GetFirstLanguageCode, is applied.
            object language = Win32Utils.MiscUtils.GetLocalSettingValue("PluginLanguageCode");
            if (language != null)
            {
                FileLogger3.WriteLog(FileLogger3.Module_Account, "[Initial] Will change to " + language);
                string languageCode = MiscUtils.GetFirstLanguageCode((string)language);
                m_Model.ChangeLanguage(languageCode);
            }

            // The embedded avatar is read whole into memory. A missing resource name would leave
            // the stream null and throw here.
            byte[] imgData = new byte[0];
            Assembly assm = Assembly.GetExecutingAssembly();
            using (Stream stream = assm.GetManifestResourceStream("UserCenter.Images.UserCenter.briveria_myasus_avatar.png"))
            {
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    imgData = reader.ReadBytes((int)stream.Length);
                }
            }
            // The default image is built on the UI thread, and OnLoad caching reads the whole
            // stream during EndInit, so the image does not depend on the MemoryStream afterwards.
            if (imgData.Length > 0)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    BitmapImage image = new BitmapImage();
                    image.BeginInit();
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = new MemoryStream(imgData);
                    image.EndInit();
                    m_Model.DefaultUserImage = image;
                    m_Model.UserImage = m_Model.DefaultUserImage;
                }));

                DefaultUeAvatar = imgData;
            }
            // imgData is reused for each of the two comparison avatars, and each one is added to
            // DefaultAoccAvatarArrray before the next read replaces it.
            using (Stream stream = assm.GetManifestResourceStream("UserCenter.Images.UserCenter.avatar_default.jpg"))
            {
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    imgData = reader.ReadBytes((int)stream.Length);
                    DefaultAoccAvatarArrray.Add(imgData);
                }
            }
            using (Stream stream = assm.GetManifestResourceStream("UserCenter.Images.UserCenter.avatar_default_middle.jpg"))
            {
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    imgData = reader.ReadBytes((int)stream.Length);
                    DefaultAoccAvatarArrray.Add(imgData);
                }
            }

            // Async call API to get user data, result from 'UserInfoInitializedHandler'
            UserInfoInitializedEventHandler += UserInfoInitializedHandler;

            // Runs in the background without being awaited, so Initial returns before the login
            // state is known.
            var unused = Task.Run(async () => { await SsoInitialUser(); });


            MetroEventSource.Log.FunctionInAndOut(ClassName, InAndOut.Out, nameof(Initial));
        }

        /// <summary>
        /// Finds out who is logged in. The outcome is one of: log out because there is no login or
        /// the region does not match, or call RefreshUserData. In every case it then raises the
        /// user-info signal that releases a parked URI navigation.
        /// </summary>
        private async Task SsoInitialUser()
        {
            string token = string.Empty, cusid = string.Empty, ticket_region = string.Empty;
            // Makes at most three attempts. Only the connection, response and generic exception
            // status codes lead to another attempt; any other outcome ends the loop through one of
            // the breaks.
            for (int i = 0; i < 3; i++)
            {
                MiscUtils.WriteAccountLog("Check Account count: " + i, nameof(SsoInitialUser));
                try
                {
                    var login_info = await m_LoginManager.GetCurrentLoginAccountJson();
                    MiscUtils.WriteAccountLog("Check Account OK", nameof(SsoInitialUser));
                    cusid = login_info.Value<string>("CUSID");
                    token = login_info.Value<string>("Ticket");
                    ticket_region = login_info.Value<string>("Ticket_Region");
                }
                catch (IncorrectResponseStatusException ex)
                {
                    MiscUtils.WriteAccountLog("Check Account :" + ex.StatusCode, nameof(SsoInitialUser));
                    // These three status codes are retried after Thread.Sleep(1000), which blocks
                    // the current thread for one second. On the third attempt the continue ends
                    // the loop with cusid and token still empty.
                    if (ex.StatusCode == "Error_APPService_Connection" ||
                        ex.StatusCode == "Error_APPService_Response" ||
                        ex.StatusCode == "Error_Exception")
                    {
                        if (i < 3)
                        {
                            MiscUtils.WriteAccountLog("retry InitSsoUser after 1s", nameof(SsoInitialUser));
                            Thread.Sleep(1000);
                            continue;
                        }
                    }
                    else
                    {
                        // Any other status code ends the checks, leaving cusid and token empty,
                        // which leads to the logout branch below.
                        break;
                    }
                }
                catch (Exception ex)
                {
                    // Other exceptions are only logged, and the break after the try ends the loop
                    // with empty values.
                    MiscUtils.WriteExceptionLog(ex, "Check Account", nameof(SsoInitialUser));
                }
                break;
            }

            if (!string.IsNullOrWhiteSpace(cusid) && !string.IsNullOrWhiteSpace(token))
            {
                // Logs out when the ticket's region and the web API region do not match. For
                // example, WebApiRegion "CN" with ticket region "USA", or "WW" with "CHN", logs
                // out, while "CN" with "CHN" keeps the session. An empty WebApiRegion matches
                // neither test and keeps it.
                if ((m_Model.WebApiRegion == "CN" && ticket_region != "CHN")
                    || (m_Model.WebApiRegion == "WW" && ticket_region == "CHN"))
                {
                    try
                    {
                        MiscUtils.WriteAccountLog("CurrentUser & api region mismatch, should logout", nameof(SsoInitialUser));
                        await m_LoginManager.Logout();
                    }
                    catch (Exception ex)
                    {
                        FileLogger3.WriteLog(FileLogger3.Module_Account, "ShouldLogout: " + ex.Message);
                    }
                }
                else
                {
                    try
                    {
                        FileLogger3.WriteLog(FileLogger3.Module_Account, "SsoInitialUser: Already login");
                        // Loads cached data and queues the online refreshes. Its own failures are
                        // logged and still lead to the signal below.
                        await RefreshUserData(cusid, token);
                    }
                    catch (Exception ex)
                    {
                        MiscUtils.WriteExceptionLog(ex, "", nameof(SsoInitialUser));
                    }
                }
            }
            else
            {
                try
                {
                    FileLogger3.WriteLog(FileLogger3.Module_Account, "SsoInitialUser: ct error, should logout");
                    // A missing CusId or ticket means there is no usable session, so the login
                    // manager's session is closed to keep the two sides in step.
                    await m_LoginManager.Logout();
                }
                catch (Exception ex)
                {
                    MiscUtils.WriteExceptionLog(ex, "", nameof(SsoInitialUser));
                }
            }
            // Raised on every path out of this method, so a parked URI navigation is handled even
            // when login or logout failed.
            UserInfoInitializedEventHandler?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Reply handler for profile messages. It only logs what the receiver sent back.
        /// </summary>
        private void SentUserProfileChangedCallback(int id, string data)
        {
            MetroEventSource.Log.FunctionInner(ClassName, "_SendUserProfileChanged: " + data, nameof(SentUserProfileChangedCallback));
        }

        /// <summary>
        /// Builds {Command, Version, Parameters:[profile]} using the subscriber's own command name
        /// and version, and sends it to the subscriber's CommPath. ExtraData is searched as plain
        /// text: "CusId,UserDataPath" adds the CusId and the user folder path, but not the Ticket.
        /// Errors are logged, so one bad subscriber does not stop the others.
        /// </summary>
        private void _SendUserProfileChanged(PluginCallback pluginCallback)
        {
            try
            {
                JObject jsonObject = new JObject()
                {
                    { "Command", pluginCallback.Command },
                    { "Version", pluginCallback.Version }
                };
                JObject jObjectData = m_Model.UserProfileData.ToJObject();
                if (pluginCallback.ExtraData.IndexOf("CusId") != -1)
                {
                    jObjectData.Add(new JProperty("CusId", m_Model.UserProfile.Value<string>("CusId")));
                }
                if (pluginCallback.ExtraData.IndexOf("Ticket") != -1)
                {
                    jObjectData.Add(new JProperty("Ticket", m_Model.UserProfile.Value<string>("Ticket")));
                }

                if (pluginCallback.ExtraData.IndexOf("UserDataPath") != -1)
                {
                    jObjectData.Add(new JProperty("UserDataPath", m_Model.UserPath));
                }
                JArray jArrayParameters = new JArray()
                {
                    jObjectData
                };
                jsonObject.Add("Parameters", jArrayParameters);
                RequestPluginDataInternal(m_PluginId, pluginCallback.CommPath,
                    jsonObject.ToString(), SentUserProfileChangedCallback);
            }
            catch (Exception ex)
            {
                FileLogger3.WriteLog(FileLogger3.Module_Account,
                    "_NotifyUserProfileChanged Error1:" + ex.Message + "," + ex.StackTrace);
            }
        }

        /// <summary>
        /// Guards m_PluginCallbacks, so a registration arriving while a notification loop runs
        /// cannot change the list being enumerated.
        /// </summary>
        private object m_PluginCallbacksLocker = new object();

        /// <summary>
        /// With no commPath, every profile subscriber is sent the current profile. With a commPath,
        /// only the first subscriber whose CommPath matches exactly is sent it, and nothing is sent
        /// if none matches.
        /// </summary>
        private void _NotifyUserProfileChanged(string commPath = null)
        {
            lock (m_PluginCallbacksLocker)
            {
                if (string.IsNullOrWhiteSpace(commPath))
                {
                    foreach (PluginCallback pluginCallback in m_PluginCallbacks[REGISTER_DATA_USERPROFILE])
                    {
                        _SendUserProfileChanged(pluginCallback);
                    }
                }
                else
                {
                    int index = m_PluginCallbacks[REGISTER_DATA_USERPROFILE].FindIndex(pc => { return pc.CommPath == commPath; });
                    if (index != -1)
                    {
                        _SendUserProfileChanged(m_PluginCallbacks[REGISTER_DATA_USERPROFILE][index]);
                    }
                }
            }
        }

        /// <summary>
        /// Tells the main window that the icon changed. The message carries no paths; GetPluginIcon
        /// is where the icon paths are built.
        /// </summary>
        private void _NotifyPluginIconChanged()
        {
            JObject jsonObject = new JObject()
            {
                { "Command", "ChangeIconImage" },
                { "Version", "1.0.0.0" },
                { "Parameters", new JArray() }
            };
            RequestPluginDataInternal(m_PluginId, "MainWindow", jsonObject.ToString(), null);
        }

        /// <summary>
        /// Reply handler for product messages. It only logs the reply.
        /// </summary>
        private void SentProductChangedCallback(int id, string data)
        {
            MetroEventSource.Log.FunctionInner(ClassName, "_SendProductsChanged: " + data, nameof(SentProductChangedCallback));
        }

        /// <summary>
        /// Sends each product subscriber its own command with Parameters set to every product in
        /// _RawProducts as a JObject. After logout that is an empty array. Replies come back
        /// through EventReceivePluginData, and a failure for one subscriber is logged before the
        /// loop moves on.
        /// </summary>
        private void _NotifyProductsChanged()
        {
            lock (m_PluginCallbacksLocker)
            {
                foreach (PluginCallback pluginCallback in m_PluginCallbacks[REGISTER_DATA_PRODUCTS])
                {
                    try
                    {
                        JObject jsonObject = new JObject()
                        {
                            { "Command", pluginCallback.Command },
                            { "Version", pluginCallback.Version }
                        };
                        JArray jArrayParameters = new JArray();
                        foreach (ProductInfoItem info in m_Model._RawProducts)
                        {
                            jArrayParameters.Add(info.ToJObject());
                        }
                        jsonObject.Add("Parameters", jArrayParameters);
                        RequestPluginDataInternal(m_PluginId, pluginCallback.CommPath, jsonObject.ToString(), EventReceivePluginData);
                    }
                    catch (Exception ex)
                    {
                        FileLogger3.WriteLog(FileLogger3.Module_Account, "_NotifyProductsChanged Error:" + ex.Message + "," + ex.StackTrace);
                    }
                }
            }
        }

        /// <summary>
        /// Downloads the avatar on a background task. It swaps in the bundled default when the
        /// server returns one of its own defaults, shows the result, writes it as a plain Icon.png
        /// and as a DataCoder-encoded .bin for the next start, then tells the host the icon
        /// changed. Any failure is logged and leaves the current image in place.
        /// </summary>
        private void RefreshUserImageAsync(string cusid, string pic)
        {

            // AccountURL from the current region is formatted with MSG_isDev as its first
            // argument, and the picture name is appended as the f query value of the pic.ashx
            // path.
            string userImageUrl = string.Format(Win32Utils.MiscUtils.GetCurrentRegion().AccountURL, MSGSetting.MSG_isDev) + "/utilities/pic.ashx?s=medium&f=" + pic;
            Task.Run(() =>
            {
                try
                {
                    string iconPath = Path.Combine(m_Model.UserPath, "Icon.png");
                    byte[] data;
                    using (WebClient client = new WebClient())
                    {
                        data = client.DownloadData(userImageUrl);
                    }
                    string dataString = Convert.ToBase64String(data);
                    // The downloaded bytes are compared with each bundled default through their
                    // Base64 text, which is equal only when the bytes are identical.
                    if (DefaultAoccAvatarArrray.FindIndex(item => { return Convert.ToBase64String(item) == dataString; }) != -1)
                    {
                        data = DefaultUeAvatar;
                    }
                    // The BitmapImage is built on the UI thread because the model's UserImage is
                    // shown in the UI. Invoke waits, so the files below are written after the
                    // image is set.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        BitmapImage image = new BitmapImage();
                        image.BeginInit();
                        image.CacheOption = BitmapCacheOption.OnLoad;
                        image.StreamSource = new MemoryStream(data);
                        image.EndInit();
                        m_Model.UserImage = image;
                    }));
                    // The plain Icon.png is the file GetPluginIcon hands to the host. The coded
                    // .bin copy is the one LoadUserImage reads back next time.
                    File.WriteAllBytes(iconPath, data);
                    string od = DataCoder.Coder(data, cusid, true);
                    string path = Path.Combine(m_Model.UserPath, DataCoder.Coder("UserImage", cusid, false) + ".bin");
                    File.WriteAllText(path, od);
                    m_IconImagePath = iconPath;
                    _NotifyPluginIconChanged();
                }
                catch (Exception ex)
                {
                    MetroEventSource.Log.FunctionException(ClassName, ex.Message, ex.StackTrace, nameof(RefreshUserImageAsync));
                    FileLogger3.WriteLog(FileLogger3.Module_Account, "Error download user image: " + ex.Message);
                }
            });
        }

        private bool SaveUserData(string cusid, string userdata)
        {
            try
            {
                string od = DataCoder.Coder(userdata, cusid, true);
                string path = Path.Combine(m_Model.UserPath, DataCoder.Coder("UserProfile", cusid, false) + ".bin");
                File.WriteAllText(path, od);
                return true;
            }
            catch (Exception ex)
            {
                FileLogger3.WriteLog(FileLogger3.Module_Account, "Write refreshed user data failled: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads a file written by DataCoder.Coder with this CusId, decodes it and deserialises the
        /// JSON into T. Any failure, such as a missing file, a different CusId or bad JSON, is
        /// logged and gives default(T), which is null for the class types used here.
        /// </summary>
        private T _LoadEncryptedTextFile<T>(string cusid, string filePath)
        {
            try
            {
                string data = File.ReadAllText(filePath);
                string json = DataCoder.Decoder(data, cusid);
                return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception ex)
            {
                FileLogger3.WriteLog(FileLogger3.Module_Account, "Load Encrypted :" + ex.Message);
                return default;
            }
        }

        /// <summary>
        /// Binary counterpart of _LoadEncryptedTextFile. It returns the decoded bytes, or null
        /// after logging any failure, so callers only need a null check.
        /// </summary>
        private byte[] _LoadEncryptedBinaryFile(string cusid, string filePath)
        {
            try
            {
                string data = File.ReadAllText(filePath);
                return DataCoder.DecoderArray(data, cusid);
            }
            catch (Exception ex)
            {
                FileLogger3.WriteLog(FileLogger3.Module_Account, "Load Encrypted" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Shows the avatar cached by RefreshUserImageAsync, if the coded file exists and decodes.
        /// Icon.png is written from it only when that file is missing, so an existing Icon.png is
        /// left as it is.
        /// </summary>
        private void LoadUserImage(string cusid)
        {
            string path = Path.Combine(m_Model.UserPath, DataCoder.Coder("UserImage", cusid, false) + ".bin");
            if (File.Exists(path))
            {
                var imageData = _LoadEncryptedBinaryFile(cusid, path);
                if (imageData != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        BitmapImage image = new BitmapImage();
                        image.BeginInit();
                        image.CacheOption = BitmapCacheOption.OnLoad;
                        image.StreamSource = new MemoryStream(imageData);
                        image.EndInit();
                        m_Model.UserImage = image;
                    }));
                    m_IconImagePath = Path.Combine(m_Model.UserPath, "Icon.png");
                    if (!File.Exists(m_IconImagePath))
                    {
                        File.WriteAllBytes(m_IconImagePath, imageData);
                    }
                }
            }
        }

        private bool CheckUserImageChanged(string cusid, string pic)
        {
            string path = Path.Combine(m_Model.UserPath, DataCoder.Coder("UserProfile", cusid, false) + ".bin");
            var userProfileData = _LoadEncryptedTextFile<UserProfileData>(cusid, path);
            return userProfileData.Picture != pic;
        }

        /// <summary>
        /// Loads the extra data and the main profile from their coded files. Each one replaces the
        /// model's copy only if it decoded, so a missing or unreadable file leaves the current
        /// value in place.
        /// </summary>
        private void LoadUserProfile(string cusid)
        {
            string path = Path.Combine(m_Model.UserPath, DataCoder.Coder("UserProfileExtra", cusid, false) + ".bin");
            UserProfileExtraData extra = _LoadEncryptedTextFile<UserProfileExtraData>(cusid, path);
            if (extra != null)
            {
                m_Model.UserExtraData = extra;
                m_Model.HasPassword = extra.HasPassword;
            }

            string profilePath = Path.Combine(m_Model.UserPath, DataCoder.Coder("UserProfile", cusid, false) + ".bin");
            UserProfileData profile = _LoadEncryptedTextFile<UserProfileData>(cusid, profilePath);
            if (profile != null)
            {
                m_Model.UserProfileData = profile;
            }
        }

        /// <summary>
        /// Writes the extra data and then the main profile, each serialised as JSON and encoded
        /// with the CusId. The two writes have separate try blocks, so a failure in the first does
        /// not skip the second.
        /// </summary>
        private void SaveUserProfile(string cusid)
        {
            try
            {
                string path = Path.Combine(m_Model.UserPath, DataCoder.Coder("UserProfileExtra", cusid, false) + ".bin");
                string json = JObject.FromObject(m_Model.UserExtraData).ToString();
                File.WriteAllText(path, DataCoder.Coder(json, cusid, true));
            }
            catch (Exception ex)
            {
                FileLogger3.WriteLog(FileLogger3.Module_Account, "S ExtraPD error:" + ex.Message);
            }
            try
            {
                string path = Path.Combine(m_Model.UserPath, DataCoder.Coder("UserProfile", cusid, false) + ".bin");
                string json = JObject.FromObject(m_Model.UserProfileData).ToString();
                File.WriteAllText(path, DataCoder.Coder(json, cusid, true));
            }
            catch (Exception ex)
            {
                FileLogger3.WriteLog(FileLogger3.Module_Account, "S PD error:" + ex.Message);
            }
        }

        /// <summary>
        /// Writes UserProfileData to the same file as the second half of SaveUserProfile. There is
        /// no try block here, so IO errors reach the caller.
        /// </summary>
        public void SaveUserProfileExtra(string cusid)
        {
            string path = Path.Combine(m_Model.UserPath, DataCoder.Coder("UserProfile", cusid, false) + ".bin");
            string json = JObject.FromObject(m_Model.UserProfileData).ToString();
            File.WriteAllText(path, DataCoder.Coder(json, cusid, true));
        }

        /// <summary>
        /// Does nothing unless the cached product file exists and decodes. Otherwise it replaces
        /// _RawProducts, notifies subscribers, rebuilds Products on the UI thread with each
        /// product's cached picture, and raises the product-initialized signal.
        /// </summary>
        private void LoadUserProducts(string cusid)
        {
            string path = Path.Combine(m_Model.UserPath, DataCoder.Coder("Products", cusid, false) + ".bin");
            if (File.Exists(path))
            {
                var products = _LoadEncryptedTextFile<List<ProductInfoItem>>(cusid, path);
                if (products != null)
                {
                    FileLogger3.WriteLog(FileLogger3.Module_Account, "Load " + products.Count + " Products");
                    m_Model._RawProducts = products;
                    _NotifyProductsChanged();
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // Products is replaced by a new collection built in the same order as
                        // _RawProducts. RefreshProductImageAsync relies on that order when it uses
                        // an index from one list on the other.
                        m_Model.Products = new ObservableCollection<ProductInfoItemExtended>();
                        foreach (var product in products)
                        {
                            ProductInfoItemExtended extended = ProductInfoItemExtended.FromBase(product);
                            // Each product picture is cached in a file named from its serial
                            // number and the CusId. A missing file gives null, and that product
                            // then keeps its default image.
                            string imageFilePath = Path.Combine(m_Model.UserPath, DataCoder.Coder(extended.SerialNo, cusid, false) + ".bin");
                            var imageData = _LoadEncryptedBinaryFile(cusid, imageFilePath);
                            if (imageData != null)
                            {
                                extended.SetImageSource(imageData);
                            }
                            m_Model.Products.Add(extended);
                        }
                    }));
                    UserProductInitializedEventHandler?.Invoke(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Serialises _RawProducts as the cache that LoadUserProducts reads back. Exceptions are
        /// not caught here.
        /// </summary>
        private void SaveUserProducts(string cusid)
        {
            string path = Path.Combine(m_Model.UserPath, DataCoder.Coder("Products", cusid, false) + ".bin");
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(m_Model._RawProducts);
            File.WriteAllText(path, DataCoder.Coder(json, cusid, true));
        }

        /// <summary>
        /// Downloads one product picture on a background task. On success it updates the listed
        /// product and the product open in the detail view, if it is the same serial, and caches
        /// the bytes. On any failure, including an empty download, it shows a default picture
        /// chosen from the product type.
        /// </summary>
        private void RefreshProductImageAsync(string cusid, string serial, string imageUrl)
        {
            string imagePath = Path.Combine(m_Model.UserPath, DataCoder.Coder(serial, cusid, false) + ".bin");
            Task.Run(() =>
            {
                try
                {
                    byte[] data;
                    using (WebClient client = new WebClient())
                    {
                        data = client.DownloadData(imageUrl);
                    }
                    if (data.Length == 0)
                    {
                        throw new Exception("Image for a product not found");
                    }
                    // The index is found in _RawProducts and then used on Products. This works
                    // because both lists are built in the same order, and -1 means the product
                    // left the list before the download finished.
                    int index = m_Model._RawProducts.FindIndex(item => { return item.SerialNo == serial; });
                    if (index != -1)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            m_Model.Products[index].SetImageSource(data);
                            // modify for device detail(ExtendedWarrantyPage) can't update productImag issue
                            if (m_Model.mProductInfoItem != null && m_Model.mProductInfoItem.SerialNo == serial)
                            {
                                m_Model.mProductInfoItem.SetImageSource(data);
                            }
                        }));
                    }
                    // The cache file is written even when the product has left the list, so the
                    // picture is ready if the product is listed again.
                    string od = DataCoder.Coder(data, cusid, true);
                    File.WriteAllText(imagePath, od);
                }
                catch (Exception ex)
                {
                    FileLogger3.WriteLog(FileLogger3.Module_Account, "Download product image error: " + ex.Message);
                    // do not show product image, use defalt image
                    int index = m_Model._RawProducts.FindIndex(item => { return item.SerialNo == serial; });
                    FileLogger3.WriteLog(FileLogger3.Module_Account, "Found product index: " + index);
                    if (index != -1)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            try
                            {
                                ProductInfoItemExtended productInfo = m_Model.Products[index];
                                FileLogger3.WriteLog(FileLogger3.Module_Account, "product type: " + productInfo.Type);
                                BitmapImage productImage = null;
                                // The first type test that matches wins, so the order is
                                // significant: a type containing both "Phone" and "Pad" gets the
                                // phone picture, and one matching none of the tests gets the
                                // generic picture.
                                if (productInfo.Type.Contains("NoteBook"))
                                {
                                    productImage = (BitmapImage)Resources["ProductNbDefaultImage"];
                                }
                                else if (productInfo.Type.Contains("Phone") || productInfo.Type.Contains("Fone"))
                                {
                                    productImage = (BitmapImage)Resources["ProductPhoneDefaultImage"];
                                }
                                else if (productInfo.Type.Contains("Monitor"))
                                {
                                    productImage = (BitmapImage)Resources["ProductMonitorDefaultImage"];
                                }
                                else if (productInfo.Type.Contains("Pad"))
                                {
                                    productImage = (BitmapImage)Resources["ProductPadDefaultImage"];
                                }
                                else
                                {
                                    productImage = (BitmapImage)Resources["ProductDefaultImage"];
                                }

                                FileLogger3.WriteLog(FileLogger3.Module_Account, "product image: " + productImage);
                                productInfo.SetBitmapImage(productImage);
                                // modify for device detail(ExtendedWarrantyPage) can't update productImag issue
                                if (m_Model.mProductInfoItem != null && m_Model.mProductInfoItem.SerialNo == serial)
                                {
                                    m_Model.mProductInfoItem.SetBitmapImage(productImage);
                                }
                            }
                            catch (Exception ex1)
                            {
                                FileLogger3.WriteLog(FileLogger3.Module_Account, "Set Default image error: " + ex1.Message);
                            }
                        }));
                    }
                }
            });
        }

        /// <summary>
        /// Runs on AsyncTaskManager with a {CusId, Ticket} object. It fetches the member info,
        /// replaces and saves the profile when data came back, notifies subscribers and restarts
        /// the avatar download. It returns true on success and also when the ticket has expired for
        /// more than 30 days; every other error returns false.
        /// </summary>
        private bool RefreshUserProfileTask(object obj)
        {
            try
            {
                JObject loginInfo = (JObject)obj;
                string cusid = loginInfo.Value<string>("CusId");
                string ticket = loginInfo.Value<string>("Ticket");

                var task = m_LoginManager.RefreshMemberInfo(cusid, ticket);

                // Blocks until the call ends, so failures arrive wrapped in an AggregateException.
                // That is why the matching catch below looks at InnerException.
                task.Wait();

                KeyValuePair<string, Dictionary<string, string>> refreshResult = task.Result;

                // Reset before the result is used, so an earlier expired-ticket result does not
                // carry over to this refresh.
                RefreshUserProfileTicketValid = true;
                Win32Utils.MiscUtils.GetUserData();

                if (refreshResult.Value != null)
                {
                    m_Model.UserProfileData = new UserProfileData();
                    m_Model.UserProfileData.InitSso4(refreshResult.Value);
                    m_Model.UserExtraData.RegionFullName = BriveriaApi.Utils.BasicParameter.BasicParameterManager.GetInstance().GetRegionNameFromLang3(m_Model.UserProfileData.Country);
                    if (string.IsNullOrWhiteSpace(m_Model.UserExtraData.RegionFullName))
                    {
                        m_Model.UserExtraData.RegionFullName = m_Model.UserProfileData.Country;
                    }
                    SaveUserProfile(cusid);
                    _NotifyUserProfileChanged();
                }

                // Runs even when no profile data came back, using whatever Picture the model
                // already holds.
                RefreshUserImageAsync(cusid, m_Model.UserProfileData.Picture);

                return true;
            }
            catch (IncorrectResponseStatusException ex)
            {
                // Only this exact case counts as a handled result: the status Error_Ticket_Expired
                // with a message containing "expired more than 30 days", compared in lower case.
                // It clears the flag so RefreshUserProfileDone asks the user to log in again.
                if (ex.StatusCode == "Error_Ticket_Expired" && !string.IsNullOrWhiteSpace(ex.Message) && ex.Message.ToLower().Contains("expired more than 30 days"))
                {
                    FileLogger3.WriteLog(FileLogger3.Module_Account, "Ex when refresh user profile: " + ex.Message);
                    RefreshUserProfileTicketValid = false;
                    return true;
                }
                return false;
            }
            catch (AggregateException ex)
            {
                if (ex.InnerException != null && ex.InnerException is IncorrectResponseStatusException)
                {
                    IncorrectResponseStatusException intex = ex.InnerException as IncorrectResponseStatusException;
                    if (intex.StatusCode == "Error_Ticket_Expired" && !string.IsNullOrWhiteSpace(intex.Message) && intex.Message.ToLower().Contains("expired more than 30 days"))
                    {
                        FileLogger3.WriteLog(FileLogger3.Module_Account, "Ex when refresh user profile: " + ex.Message);
                        RefreshUserProfileTicketValid = false;
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                MiscUtils.WriteExceptionLog(ex, "", nameof(RefreshUserProfileTask));
                MetroEventSource.Log.FunctionException(ClassName, ex.Message, ex.StackTrace, nameof(RefreshUserProfileTask));
                return false;
            }
        }

        /// <summary>
        /// Called after RefreshUserProfileTask. When the ticket was found expired, it shows a
        /// one-button re-login message on the UI thread, waits for it to close, then starts a
        /// logout in the background. The argument is passed back unchanged.
        /// </summary>
        private object RefreshUserProfileDone(object obj)
        {
            FileLogger3.WriteLog(FileLogger3.Module_Account, "End RefreshUserProfileDone: " + RefreshUserProfileTicketValid);
            if (!RefreshUserProfileTicketValid)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    CustomizedAlertDialog dlg = MessageDialogCreator.Create1BtnDialog(m_ThemeDelegator,
                        (string)m_Model.GetDynamicMember("ReLoginMessage"), (string)m_Model.GetDynamicMember("PostiveButtonContent"), null,
                        (BitmapImage)Resources["GeneralDialogCautionImage"]);
                    dlg.ShowDialog();
                }));

                var _ = Task.Run(async () =>
                {
                    await m_LoginManager.Logout();
                });
            }
            return obj;
        }

        /// <summary>
        /// Refreshes the product list for the given CusId. A request for a user who is no longer
        /// the current one is skipped. Otherwise it fetches the list, replaces and saves
        /// _RawProducts, then rebuilds Products on the UI thread with cached or default pictures
        /// and starts a picture download for each product.
        /// </summary>
        private bool RefreshProductTask(object obj)
        {
            try
            {
                string cusid = (string)obj;
                // Checks that the request still belongs to the logged-in user. A refresh queued
                // before a logout or an account switch does nothing.
                if (m_Model.UserProfile.ContainsKey("CusId") && cusid == m_Model.UserProfile.Value<string>("CusId"))
                {
                    // The loading indicator is shown only when there is nothing to show yet, so a
                    // user who already has products keeps seeing them during the refresh.
                    if (m_Model._RawProducts.Count == 0)
                    {
                        m_Model.ShowRefreshProductsLoading = true;
                    }
                    var task = BriveriaApi.Api.ApiUtility.GetResults<JArray>(new BriveriaApi.Api.MyProduct.GetOwnershipOnly(cusid));
                    task.Wait();
                    JArray productJsonArray = task.Result;
                    m_Model._RawProducts.Clear();
                    foreach (var productItem in productJsonArray)
                    {
                        ProductInfoItem productInfo = new ProductInfoItem((JObject)productItem);
                        // Each product gets the localised label text from the current language at
                        // the time of the refresh.
                        productInfo.BriveriaAdpText = (string)m_Model.GetDynamicMember("BriveriaAdp");
                        m_Model._RawProducts.Add(productInfo);
                    }
                    SaveUserProducts(cusid);

                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // Holding ProductLocker while Products is cleared and refilled keeps the
                        // warranty route, which searches Products under the same lock, from seeing
                        // a half-built list.
                        lock (UserCenterPluginModel.ProductLocker)
                        {
                            m_Model.Products.Clear();

                            foreach (var productInfo in m_Model._RawProducts)
                            {
                                var product = ProductInfoItemExtended.FromBase(productInfo);
                                string imageFilePath = Path.Combine(m_Model.UserPath, DataCoder.Coder(product.SerialNo, cusid, false) + ".bin");
                                if (File.Exists(imageFilePath))
                                {
                                    var imageData = _LoadEncryptedBinaryFile(cusid, imageFilePath);
                                    if (imageData != null)
                                    {
                                        product.SetImageSource(imageData);
                                    }
                                }
                                else
                                {
                                    BitmapImage productImage;
                                    if (productInfo.Type.Contains("NoteBook"))
                                    {
                                        productImage = (BitmapImage)Resources["ProductNbDefaultImage"];
                                    }
                                    else if (productInfo.Type.Contains("Phone") || productInfo.Type.Contains("Fone"))
                                    {
                                        productImage = (BitmapImage)Resources["ProductPhoneDefaultImage"];
                                    }
                                    else if (productInfo.Type.Contains("Monitor"))
                                    {
                                        productImage = (BitmapImage)Resources["ProductMonitorDefaultImage"];
                                    }
                                    else if (productInfo.Type.Contains("Pad"))
                                    {
                                        productImage = (BitmapImage)Resources["ProductPadDefaultImage"];
                                    }
                                    else
                                    {
                                        productImage = (BitmapImage)Resources["ProductDefaultImage"];
                                    }
                                    product.SetBitmapImage(productImage);
                                }

                                m_Model.Products.Add(product);
                                m_Model.ShowRefreshProductsLoading = false;

                                // Each product's picture download starts on its own background
                                // task and finishes later. Products without a cached picture keep
                                // their type-based default until then.
                                Task.Run(() =>
                                {
                                    RefreshProductImageAsync(cusid, product.SerialNo, product.ProductImgFilePath);
                                });
                            }

                            RedeemUtils.SetTaskSetRedeemQueryArrayInvalid(-1);
                        }
                    }));
                }

                m_Model.ShowRefreshProductsIcon = false;

                return true;
            }
            catch (NoDataException ex)
            {
                MiscUtils.WriteExceptionLog(ex, "", nameof(RefreshProductTask));
                MetroEventSource.Log.FunctionException(ClassName, ex.Message, ex.StackTrace, nameof(RefreshProductTask));
                m_Model.ShowRefreshProductsIcon = false;
                m_Model.ShowRefreshProductsLoading = false;
                return true;
            }
            catch (Exception ex)
            {
                MiscUtils.WriteExceptionLog(ex, "", nameof(RefreshProductTask));
                MetroEventSource.Log.FunctionException(ClassName, ex.Message, ex.StackTrace, nameof(RefreshProductTask));
                // On other failures the manual refresh icon is shown only if there are no products
                // to display, and the method reports failure to AsyncTaskManager.
                if (m_Model._RawProducts.Count == 0)
                {
                    m_Model.ShowRefreshProductsIcon = true;
                }
                m_Model.ShowRefreshProductsLoading = false;
                return false;
            }
        }

        /// <summary>
        /// Runs after a product refresh. For the current user it saves the list again, notifies
        /// subscribers, sets UserProductInitialized under its semaphore and raises the signal,
        /// which releases a warranty navigation waiting for products.
        /// </summary>
        private object RefreshProductDone(object obj)
        {
            FileLogger3.WriteLog(FileLogger3.Module_Account, "Begin RefreshProductDone");
            string cusid = (string)obj;
            m_Model.ShowRefreshProductsLoading = false;
            if (m_Model.UserProfile.ContainsKey("CusId") && cusid == m_Model.UserProfile.Value<string>("CusId"))
            {
                SaveUserProducts(cusid);
                _NotifyProductsChanged();
                UserProductInitializedSemaphore.Wait();
                UserProductInitialized = true;
                UserProductInitializedSemaphore.Release();
                UserProductInitializedEventHandler?.Invoke(this, new EventArgs());
            }
            FileLogger3.WriteLog(FileLogger3.Module_Account, "End RefreshProductDone");
            return obj;
        }

        /// <summary>
        /// Queues a product refresh with the Always trigger in the background. The caller does not
        /// wait for the queueing or for the refresh.
        /// </summary>
        public void RefreshUserProduct(string cusid)
        {
            Task.Run(async () =>
            {
                await m_AsyncTaskManager.AddTask(RefreshProductTask, cusid,
                    RefreshProductDone, cusid, null, AsyncTaskManager.AsyncTaskTrigger.Always, null, "Refresh Product");
            });
        }

        private void TriggerSaveMe(string cusid, string token)
        {
            JObject saveMeJObject = new JObject
            {
                {"Command", "TriggerRememberMeService"},
                {"Version", "1.0.0.0"}
            };
            JArray param = new JArray();
            param.Add(new JObject
            {
                {"Action", "SaveInfo"},
                {"CUSID", cusid},
                {"Token", token}
            });
            saveMeJObject.Add("Parameters", param);
            RequestPluginDataInternal(m_PluginId, "MainWindow", saveMeJObject.ToString(), EventReceivePluginData);
        }

        private async Task<bool> LoadUserDataFromLocalSettings()
        {
            return false;
        }

        /// <summary>
        /// Restores a session from a known CusId and ticket. If the user folder already exists, it
        /// shows the cached profile and avatar at once and hands the cached profile back to the
        /// login manager. Cached products are loaded either way, then the profile and product
        /// refreshes are queued with the NetworkConnected trigger.
        /// </summary>
        private async Task RefreshUserData(string cusid, string ticket)
        {
            try
            {
                m_Model.HasLogin = true;
                m_Model.UserProfile["CusId"] = cusid;
                m_Model.UserProfile["Ticket"] = ticket;
                string userPath = Path.Combine(Win32Utils.MiscUtils.GetLocalDataPath(), DataCoder.Coder("UserSpace", cusid, false));
                m_Model.UserPath = userPath;
                // A new folder means this account has no cache yet, so only the product-cache
                // check and the queued refreshes apply.
                if (!Directory.Exists(userPath))
                {
                    Directory.CreateDirectory(userPath);
                }
                else
                {
                    LoadUserProfile(cusid);
                    if (m_Model.UserProfileData != null)
                    {
                        m_LoginManager.SetUserData(cusid, ticket, m_Model.UserProfileData.ToSso4());
                    }
                    _NotifyUserProfileChanged();
                    LoadUserImage(cusid);
                    _NotifyPluginIconChanged();
                }
                LoadUserProducts(cusid);
                await m_AsyncTaskManager.AddTask(RefreshUserProfileTask,
                    new JObject(new JProperty("CusId", cusid), new JProperty("Ticket", ticket)),
                    RefreshUserProfileDone, null, null, AsyncTaskManager.AsyncTaskTrigger.NetworkConnected, null, "GetInfo: Refresh Profile");

                await m_AsyncTaskManager.AddTask(RefreshProductTask, cusid,
                    RefreshProductDone, cusid, null, AsyncTaskManager.AsyncTaskTrigger.NetworkConnected, null, "GetInfo: Refresh Product");
            }
            catch (IncorrectResponseStatusException ex)
            {
                FileLogger3.WriteLog(FileLogger3.Module_Account, "RefreshUserData Error: " + ex.Message + ", " + ex.StackTrace);
                try
                {
                    await m_LoginManager.Logout();
                }
                catch (Exception ex1)
                {
                    FileLogger3.WriteLog(FileLogger3.Module_Account, "RefreshUserData Error: " + ex1.Message + ", " + ex1.StackTrace);
                }
            }
            catch (Exception ex)
            {
                FileLogger3.WriteLog(FileLogger3.Module_Account, "RefreshUserData Error: " + ex.Message + ", " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles replies from the main window's remember-me service. GetInfo with status OK and
        /// both values present starts RefreshUserData in the background. SaveInfo and ClearInfo
        /// replies are only logged, and unknown actions are logged by name.
        /// </summary>
        private void HandleTriggerRememberMeService(JObject param0)
        {
            string _action = param0.Value<string>("Action");
            switch (_action)
            {
                case "GetInfo":
                    {
                        string _status = param0.Value<string>("Status");
                        if (_status == "OK")
                        {
                            string cusid = param0.Value<string>("CUSID");
                            string token = param0.Value<string>("Token");
                            if (!string.IsNullOrWhiteSpace(cusid) && !string.IsNullOrWhiteSpace(token))
                            {
                                Task.Run(async () =>
                                {
                                    await RefreshUserData(cusid, token);
                                });
                            }
                            FileLogger3.WriteLog(FileLogger3.Module_Account, "GetInfo OK");
                        }
                        else
                        {
                            FileLogger3.WriteLog(FileLogger3.Module_Account, "GetInfo status: " + _status);
                        }
                    }
                    // Send GetFinishedInfo Event
                    UserInfoInitializedEventHandler?.Invoke(this, new EventArgs());
                    break;
                case "SaveInfo":
                    {
                        string _status = param0.Value<string>("Status");
                        if (_status != "OK")
                        {
                            MetroEventSource.Log.FunctionInner(ClassName, "SaveInfo error", nameof(HandleTriggerRememberMeService));
                            FileLogger3.WriteLog(FileLogger3.Module_Account, "SaveInfo status: " + _status);
                        }
                        else
                        {
                            FileLogger3.WriteLog(FileLogger3.Module_Account, "SaveInfo OK");
                        }
                    }
                    break;
                case "ClearInfo":
                    {
                        string _status = param0.Value<string>("Status");
                        FileLogger3.WriteLog(FileLogger3.Module_Account, "ClearInfo: " + _status);
                    }
                    break;
                default:
                    FileLogger3.WriteLog(FileLogger3.Module_Account, "REME: " + _action);
                    break;
            }
        }

        /// <summary>
        /// Receives the replies to requests sent with EventReceivePluginData as their handler. Only
        /// the remember-me command is acted on. A missing or empty Parameters array gives a null
        /// first parameter, and any resulting error, like a parse failure, is logged.
        /// </summary>
        private void UserCenterRootV3_EventReceivePluginData(int dataFromID, string jsonReceiveData)
        {
            try
            {
                JObject receiveDataJsonObject = JObject.Parse(jsonReceiveData);
                string command = receiveDataJsonObject.Value<string>("Command");
                MiscUtils.WriteAccountDebugLog("received from " + dataFromID + ": " + command, nameof(UserCenterRootV3_EventReceivePluginData));
                JArray parameters = receiveDataJsonObject.ContainsKey("Parameters") ? receiveDataJsonObject.Value<JArray>("Parameters") : null;
                JObject param0 = parameters == null ? null : parameters.Count > 0 ? (JObject)parameters[0] : null;
                if (command == "TriggerRememberMeService")
                {
                    HandleTriggerRememberMeService(param0);
                }
            }
            catch (Exception ex)
            {
                FileLogger3.WriteLog(FileLogger3.Module_Account, "UserCenterRootV3_EventReceivePluginData exception: " + ex.Message);
            }
        }

        public int GetPluginID()
        {
            return m_PluginId;
        }

        public string GetPluginName()
        {
            return m_PluginName;
        }

        public string GetPluginDisplayName()
        {
            return (string)m_Model.GetDynamicMember("PluginName");
        }

        /// <summary>
        /// Returns a GetIcon message with one parameter object of five image paths. For style 0 and
        /// theme 0, a logged-in user with an avatar file gets that file for every state, and
        /// everyone else gets the bundled normal icon with a separate selected icon. Theme 1 uses
        /// the avatar whenever its path is set and the selected icon otherwise. Any other style or
        /// theme gives an empty parameter object.
        /// </summary>
        public string GetPluginIcon(int style, int theme)
        {
            JObject jsonObject = new JObject()
            {
                { "Command", "GetIcon" },
                { "Version", "1.0.0.0" }
            };
            JObject jsonParameter = new JObject();
            if (style == 0)
            {
                if (theme == 0)
                {
                    if (m_Model.HasLogin && !string.IsNullOrWhiteSpace(m_IconImagePath))
                    {
                        jsonParameter.Add("ImageNormalPath", m_IconImagePath);
                        jsonParameter.Add("ImageDisablePath", m_IconImagePath);
                        jsonParameter.Add("ImagePressPath", m_IconImagePath);
                        jsonParameter.Add("ImageHoverPath", m_IconImagePath);
                        jsonParameter.Add("ImageSelectPath", m_IconImagePath);
                    }
                    else
                    {
                        // The bundled icons are looked up in a UserCenterImages folder next to
                        // this assembly.
                        string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\UserCenterImages";
                        jsonParameter.Add("ImageNormalPath", Path.Combine(directory, "briveria_ico_user_n.png"));
                        jsonParameter.Add("ImageDisablePath", Path.Combine(directory, "briveria_ico_user_n.png"));
                        jsonParameter.Add("ImagePressPath", Path.Combine(directory, "briveria_ico_user_n.png"));
                        jsonParameter.Add("ImageHoverPath", Path.Combine(directory, "briveria_ico_user_n.png"));
                        jsonParameter.Add("ImageSelectPath", Path.Combine(directory, "briveria_ico_user_s.png"));
                    }
                }
                else if (theme == 1)
                {
                    if (string.IsNullOrWhiteSpace(m_IconImagePath))
                    {
                        string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\UserCenterImages";
                        jsonParameter.Add("ImageNormalPath", Path.Combine(directory, "briveria_ico_user_s.png"));
                        jsonParameter.Add("ImageDisablePath", Path.Combine(directory, "briveria_ico_user_s.png"));
                        jsonParameter.Add("ImagePressPath", Path.Combine(directory, "briveria_ico_user_s.png"));
                        jsonParameter.Add("ImageHoverPath", Path.Combine(directory, "briveria_ico_user_s.png"));
                        jsonParameter.Add("ImageSelectPath", Path.Combine(directory, "briveria_ico_user_s.png"));
                    }
                    else
                    {
                        jsonParameter.Add("ImageNormalPath", m_IconImagePath);
                        jsonParameter.Add("ImageDisablePath", m_IconImagePath);
                        jsonParameter.Add("ImagePressPath", m_IconImagePath);
                        jsonParameter.Add("ImageHoverPath", m_IconImagePath);
                        jsonParameter.Add("ImageSelectPath", m_IconImagePath);
                    }
                }
            }
            JArray jArrayParameters = new JArray()
            {
                jsonParameter
            };
            jsonObject.Add("Parameters", jArrayParameters);
            return jsonObject.ToString();
        }

        /// <summary>
        /// Each parameter object with a known RegisteredData becomes a PluginCallback appended to
        /// that kind's list under the lock. Profile subscribers are sent the current profile at
        /// once, so they start with data. Nothing is removed or de-duplicated, so a CommPath that
        /// registers twice gets every change twice. An error stops the loop and is logged.
        /// </summary>
        private void HandleRegisterDataChangeEvent(JArray parameters)
        {
            try
            {
                foreach (JObject param0 in parameters)
                {
                    string registeredData = param0.Value<string>("RegisteredData");
                    if (registeredData == REGISTER_DATA_USERPROFILE || registeredData == REGISTER_DATA_PRODUCTS)
                    {
                        string commPath = param0.Value<string>("CommPath");
                        PluginCallback pluginCallback = new PluginCallback(
                            param0.Value<string>("Command"),
                            param0.Value<string>("Version"),
                            commPath,
                            param0.ContainsKey("IncludeExtraData") ? param0.Value<string>("IncludeExtraData") : string.Empty
                        );
                        if (registeredData == REGISTER_DATA_USERPROFILE)
                        {
                            MetroEventSource.Log.FunctionInner(ClassName, "Got register data event, now to send userprofilechanged to " + commPath, nameof(HandleRegisterDataChangeEvent));
                            _SendUserProfileChanged(pluginCallback);
                            MetroEventSource.Log.FunctionInner(ClassName, "successfully sent userprofilechanged to " + commPath, nameof(HandleRegisterDataChangeEvent));
                        }
                        lock (m_PluginCallbacksLocker)
                        {
                            m_PluginCallbacks[registeredData].Add(pluginCallback);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MetroEventSource.Log.FunctionException(ClassName, ex.Message, ex.StackTrace, nameof(HandleRegisterDataChangeEvent));
                FileLogger3.WriteLog(FileLogger3.Module_Account, "HandlerRegisterDataChanged Error: " + ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// Registers a serial number to the given CusId and turns the returned code into a message
        /// and a status. When the serial is this machine's own, it also updates
        /// LocalDeviceRegistered. Any exception returns the starting values: code -1, the
        /// no-response message and an unknown status.
        /// </summary>
        private async Task<RegisterTaskResult> _RegisterDevice(string cusid, string sn)
        {
            UserCenterPluginModel.DeviceRegisterStatus deviceStatus = UserCenterPluginModel.DeviceRegisterStatus.DeviceUnknown;
            string resultMessage = (string)m_Model.GetDynamicMember("ServerNoResponse");
            int errorCode = -1;
            RegisterTaskResult taskResult = new RegisterTaskResult(sn, errorCode, resultMessage, deviceStatus);
            try
            {
                errorCode = await BriveriaApi.Api.ApiUtility.GetResults<int>(new BriveriaApi.Api.ProductRegistration.RegisterProductApi(sn, cusid, Win32Utils.MiscUtils.GetUwpVersion()));

                switch (errorCode)
                {
                    case 2: // Device Registered by Other
                        deviceStatus = UserCenterPluginModel.DeviceRegisterStatus.DeviceRegisteredOther;
                        if (sn == m_Model.CurrentDeviceSN)
                        {
                            m_Model.LocalDeviceRegistered = deviceStatus;
                        }
                        resultMessage = (string)m_Model.GetDynamicMember("RegisterErrorRegisted");
                        FileLogger3.WriteLog(FileLogger3.Module_Account, "this device already registered by other account");
                        break;

                    case 3: // Device Registered by your account
                        deviceStatus = UserCenterPluginModel.DeviceRegisterStatus.DeviceRegistered;
                        if (sn == m_Model.CurrentDeviceSN)
                        {
                            m_Model.LocalDeviceRegistered = deviceStatus;
                        }
                        resultMessage = (string)m_Model.GetDynamicMember("RegisterErrorRegisted");
                        FileLogger3.WriteLog(FileLogger3.Module_Account, "this device already registered");
                        break;

                    case 1: // OK
                        deviceStatus = UserCenterPluginModel.DeviceRegisterStatus.DeviceRegistered;
                        if (sn == m_Model.CurrentDeviceSN)
                        {
                            m_Model.LocalDeviceRegistered = deviceStatus;
                        }
                        resultMessage = (string)m_Model.GetDynamicMember("RegisterErrorSuccess");
                        FileLogger3.WriteLog(FileLogger3.Module_Account, "Device registered OK");
                        break;

                    // Code 6 keeps the unknown status and only changes the message.
                    case 6: // Device SN Invalid
                        resultMessage = (string)m_Model.GetDynamicMember("RegisterErrorInvalidSn");
                        FileLogger3.WriteLog(FileLogger3.Module_Account, "Device SN Invalid");
                        break;

                    default:
                        resultMessage = (string)m_Model.GetDynamicMember("RegisterErrorGeneral");
                        FileLogger3.WriteLog(FileLogger3.Module_Account, "Device Register Generail fail");
                        break;
                }
                taskResult = new RegisterTaskResult(sn, errorCode, resultMessage, deviceStatus);
            }
            catch (HttpResponseException ex)
            {
                FileLogger3.WriteLog(FileLogger3.Module_Account, "RP HttpResponse: " + ex.Message + ", " + ex.StackTrace);
                MetroEventSource.Log.FunctionException(ClassName, ex.Message, ex.StackTrace, nameof(_RegisterDevice));
            }
            catch (IncorrectResponseStatusException ex)
            {
                FileLogger3.WriteLog(FileLogger3.Module_Account, "RP IncorrectResponseStatus: " + ex.Message);
                MetroEventSource.Log.FunctionException(ClassName, ex.StatusCode + ", " + ex.Message, ex.StackTrace, nameof(_RegisterDevice));
            }
            catch (Exception ex)
            {
                FileLogger3.WriteLog(FileLogger3.Module_Account, "RP: " + ex.Message + ", " + ex.StackTrace);
                MetroEventSource.Log.FunctionException(ClassName, ex.Message, ex.StackTrace, nameof(_RegisterDevice));
            }
            return taskResult;
        }

        /// <summary>
        /// Handles synchronous requests from other plugins and returns the reply JSON. Commands it
        /// does not handle, or handles without a reply, return jsonArg unchanged. A handled command
        /// usually keeps Command and replaces Parameters with the result.
        /// </summary>
        public string GetPluginData(int senderID, string jsonArg)
        {
            string returnString = jsonArg;
            JObject receiveDataJsonObject = JObject.Parse(jsonArg);
            string command = receiveDataJsonObject.Value<string>("Command");
            JArray parameters = receiveDataJsonObject.ContainsKey("Parameters") ? receiveDataJsonObject.Value<JArray>("Parameters") : null;
            JObject param0 = parameters == null ? null : parameters.Count > 0 ? (JObject)parameters[0] : null;

            if (command == "GetUserProfile")
            {
                JObject jsonParameter = m_Model.UserProfileData.ToJObject();

                // A logged-out model may lack these keys. Missing entries are sent as empty
                // strings so that the receiver always finds both properties.
                string cusid = m_Model.UserProfile.ContainsKey("CusId") ? m_Model.UserProfile.Value<string>("CusId") : string.Empty;
                string ticket = m_Model.UserProfile.ContainsKey("Ticket") ? m_Model.UserProfile.Value<string>("Ticket") : string.Empty;
                jsonParameter.Add(new JProperty("CusId", cusid));
                jsonParameter.Add(new JProperty("Ticket", ticket));
                JArray jArrayParameters = new JArray()
                {
                    jsonParameter
                };
                receiveDataJsonObject["Parameters"] = jArrayParameters;

                returnString = receiveDataJsonObject.ToString();
            }
            else if (command == "GetDeviceSnById")
            {
                string DeviceCategory = param0.Value<string>("DeviceCategory");
                string DeviceId = param0.Value<string>("DeviceId");
                JObject jsonParameter = new JObject()
                {
                    { "DeviceCategory", DeviceCategory },
                    { "DeviceId", DeviceId },
                    { "DeviceSn", string.Empty },
                    { "Message", string.Empty }
                };
                try
                {
                    var GetDeviceSnByIdTask = ExtendedWarrantyUtilsV4.GetDeviceSnById(DeviceCategory, DeviceId);
                    // Blocks the caller until the lookup ends. Failures and unfinished tasks are
                    // reported in Message, with DeviceSn left empty.
                    GetDeviceSnByIdTask.Wait();
                    if (GetDeviceSnByIdTask.Status == TaskStatus.RanToCompletion)
                    {
                        jsonParameter["DeviceSn"] = GetDeviceSnByIdTask.Result;
                    }
                    else
                    {
                        MetroEventSource.Log.FunctionInner(ClassName, "GetDeviceSnById task not RanToCompletion", nameof(GetPluginData));
                        jsonParameter["Message"] = "GetDeviceSnById task not RanToCompletion";
                    }
                }
                catch (Exception ex)
                {
                    MiscUtils.WriteExceptionLog(ex, "", nameof(GetPluginData));
                    MetroEventSource.Log.FunctionException(ClassName, ex.Message, ex.StackTrace, nameof(GetPluginData));
                    jsonParameter["Message"] = ex.Message;
                }
                receiveDataJsonObject["Command"] = "GetDeviceSnByIdResult";
                JArray jArrayParameters = new JArray()
                {
                    jsonParameter
                };
                receiveDataJsonObject["Parameters"] = jArrayParameters;

                returnString = receiveDataJsonObject.ToString();
            }
            else if (command == "GetDeviceWarrantyEnd")
            {

                string sn = param0.Value<string>("SerialNo");

                // A blank SerialNo means this machine's own serial number, which is read from the
                // device first if the model does not have it yet.
                if (string.IsNullOrWhiteSpace(sn))
                {
                    // Parameter empty
                    // Use current device s/n
                    if (string.IsNullOrWhiteSpace(m_Model.CurrentDeviceSN))
                    {
                        // Reload local device info
                        m_Model.CheckLocalDevice().Wait();
                    }
                    sn = m_Model.CurrentDeviceSN;
                }

                JObject jsonParameter = new JObject()
                {
                    { "SerialNo", sn },
                    { "WarrantyEnd", string.Empty }
                };

                try
                {
                    var task = ExtendedWarrantyUtilsV4.GetProductServiceByS4(sn);
                    task.Wait();

                    if (task.Status == TaskStatus.RanToCompletion)
                    {
                        KeyValuePair<string, JObject> data = task.Result;
                        JObject productService = data.Value.Value<JObject>("productService");
                        // Removes everything from the first "(" to the last ")" and trims. For
                        // example, "A (b) C (d)" becomes "A", because the pattern is greedy.
                        jsonParameter["WarrantyEnd"] = System.Text.RegularExpressions.Regex.Replace(productService.Value<string>("warrantyEnd"), @"\(.*\)", "").Trim();
                    }
                    else
                    {
                        MetroEventSource.Log.FunctionInner(ClassName, "GetProductServiceByS4 task not RanToCompletion", nameof(GetPluginData));
                    }
                }
                catch (Exception ex)
                {
                    MiscUtils.WriteExceptionLog(ex, "", nameof(GetPluginData));
                    MetroEventSource.Log.FunctionException(ClassName, ex.Message, ex.StackTrace, nameof(GetPluginData));
                }
                JArray jArrayParameters = new JArray()
                {
                    jsonParameter
                };
                receiveDataJsonObject["Parameters"] = jArrayParameters;

                returnString = receiveDataJsonObject.ToString();
            }
            else if (command == "GetRegisteredDevice")
            {
                // Unlike the other replies, Parameters here is the product array itself, with one
                // object per listed product, rather than a one-element array.
                JArray products = new JArray();
                foreach (ProductInfoItemExtended productInfo in m_Model.Products)
                {
                    JObject device = new JObject();
                    device.Add("SerialNo", productInfo.SerialNo);
                    device.Add("ProductHashID", productInfo.ProductHashID);
                    device.Add("Model", productInfo.Model);
                    device.Add("Type", productInfo.Type);
                    device.Add("ProductMarketName", productInfo.ProductMarketName);
                    device.Add("parentLevel2Name", productInfo.parentLevel2Name);
                    device.Add("PurchaseDate", productInfo.PurchaseDate);
                    device.Add("RegisterDate", productInfo.RegisterDate);
                    device.Add("ProductImgFilePath", productInfo.ProductImgFilePath);
                    device.Add("ProductImgsmallFilePath", productInfo.ProductImgsmallFilePath);
                    products.Add(device);
                }
                receiveDataJsonObject["Parameters"] = products;
                returnString = receiveDataJsonObject.ToString();
            }
            else if (command == "GetDeviceRegistryStatus")
            {
                JObject item = param0 == null ? new JObject() : param0;
                // A missing or blank Sn is filled with this machine's serial number, and the
                // filled value is echoed back in the reply.
                if (!item.ContainsKey("Sn") || string.IsNullOrWhiteSpace(item.Value<string>("Sn")))
                {
                    // Parameter empty
                    // Use current device s/n
                    if (string.IsNullOrWhiteSpace(m_Model.CurrentDeviceSN))
                    {
                        // Reload local device info
                        m_Model.CheckLocalDevice().Wait();
                    }
                    item["Sn"] = m_Model.CurrentDeviceSN;
                }

                string sn = item.Value<string>("Sn");
                UserCenterPluginModel.DeviceRegisterStatus deviceStatus = UserCenterPluginModel.DeviceRegisterStatus.DeviceUnknown;
                FileLogger3.WriteLog(FileLogger3.Module_Account, "HasLogin = " + m_Model.HasLogin);
                // ResiterStatus is 3 for registered to another account, 2 for registered to this
                // one, 1 for unregistered and 0 for unknown. A logged-out user always gets 0
                // without a server query.
                if (m_Model.HasLogin)
                {
                    FileLogger3.WriteLog(FileLogger3.Module_Account, "P.sn = [" + sn + "], LocalSn = [" + m_Model.CurrentDeviceSN + "]");
                    if (sn == m_Model.CurrentDeviceSN)
                    {
                        FileLogger3.WriteLog(FileLogger3.Module_Account, "Get Local Device's registry status");
                        // This machine's status is queried only while it is still unknown, and the
                        // result is kept on the model for later calls.
                        if (m_Model.LocalDeviceRegistered == UserCenterPluginModel.DeviceRegisterStatus.DeviceUnknown)
                        {
                            try
                            {
                                m_Model.CheckLocalDeviceRegistered().Wait();
                            }
                            catch (Exception ex)
                            {
                                FileLogger3.WriteLog(FileLogger3.Module_Account, "GetPluginData RegistryStatus: " + ex.Message);
                            }
                        }
                        deviceStatus = m_Model.LocalDeviceRegistered;
                    }
                    else
                    {
                        FileLogger3.WriteLog(FileLogger3.Module_Account, "Get Other Device's registry status");
                        try
                        {
                            var task = m_Model.CheckDeviceRegister(sn);
                            task.Wait();
                            deviceStatus = task.Result;
                        }
                        catch (Exception ex)
                        {
                            FileLogger3.WriteLog(FileLogger3.Module_Account, "GetPlguinData.RegistryStatus " + ex.Message);
                        }
                    }

                    if (deviceStatus == UserCenterPluginModel.DeviceRegisterStatus.DeviceRegisteredOther)
                    {
                        item.Add("ResiterStatus", 3);
                    }
                    else if (deviceStatus == UserCenterPluginModel.DeviceRegisterStatus.DeviceRegistered)
                    {
                        item.Add("ResiterStatus", 2);
                    }
                    else if (deviceStatus == UserCenterPluginModel.DeviceRegisterStatus.DeviceUnregistered)
                    {
                        item.Add("ResiterStatus", 1);
                    }
                    else
                    {
                        item.Add("ResiterStatus", 0);
                    }
                }
                else
                {
                    item.Add("ResiterStatus", 0);
                }

                JArray param = new JArray()
                {
                    item
                };
                receiveDataJsonObject["Parameters"] = param;

                returnString = receiveDataJsonObject.ToString();
                FileLogger3.WriteLog(FileLogger3.Module_Account, "returnString = " + returnString);
            }
            else if (command == "SetCustomData")
            {

            }
            else if (command == "GetCustomData")
            {

            }
            else if (command == "LoginSuccess")
            {
                try
                {
                    string param = param0.Value<string>("Param");
                    // Only this parameter value sets a navigation target before the pages are
                    // rebuilt. A missing parameter throws, is logged, and ResetPages still runs.
                    if (param == "ToAdobeRedemption")
                    {
                        NavigationItem = _ParseCommPath("MainWindow:UserCenterRoot/" + param);
                    }

                }
                catch (Exception)
                {
                    FileLogger3.WriteLog(FileLogger3.Module_Account, "LoginSuccess from nologin w/o parameter");
                }
                ResetPages();
            }
            else if (command == "LoginSuccessFromChild")
            {

            }
            else if (command == "NavigationByPath")
            {
                // Passes the request on to the main window unchanged, keeping the original
                // sender's id.
                RequestPluginDataInternal(senderID, "MainWindow", jsonArg, null);
            }
            else if (command == "RegisterDeviceInBackground")
            {
                // The reply starts as status 0 with code -1 and the no-response message. Those
                // values are sent back when the user is not logged in or the serial number is
                // missing.
                JObject jsonParameter = new JObject();
                jsonParameter.Add("ResiterStatus", 0);
                try
                {
                    string sn = param0.Value<string>("SN");
                    jsonParameter.Add("Sn", sn);
                    RegisterTaskResult registerResult = new RegisterTaskResult(sn, -1, (string)m_Model.GetDynamicMember("ServerNoResponse"),
                            UserCenterPluginModel.DeviceRegisterStatus.DeviceUnknown);
                    jsonParameter.Add("ErrorCode", registerResult.ErrorCode);
                    jsonParameter.Add("Message", registerResult.Message);

                    FileLogger3.WriteLog(FileLogger3.Module_Account, "RPinBack HasLogin = " + m_Model.HasLogin);
                    if (m_Model.HasLogin)
                    {
                        FileLogger3.WriteLog(FileLogger3.Module_Account, "RPinBack P.sn = [" + sn + "], LocalSn = [" + m_Model.CurrentDeviceSN + "]");
                        var task = _RegisterDevice(m_Model.UserProfile.Value<string>("CusId"), sn);
                        task.Wait();
                        if (task.Status == TaskStatus.RanToCompletion)
                        {
                            registerResult = task.Result;
                        }
                        else
                        {
                            FileLogger3.WriteLog(FileLogger3.Module_Account, "_RegisterDevice task not RanToCompletion");
                        }
                        // Code 1 means the server accepted the registration, so the product list
                        // is refreshed to include the new device.
                        if (registerResult.ErrorCode == 1)
                        {
                            RefreshUserProduct(m_Model.UserProfile.Value<string>("CusId"));
                        }
                        jsonParameter["ErrorCode"] = registerResult.ErrorCode;
                        jsonParameter["Message"] = registerResult.Message;
                        if (registerResult.StatusCode == UserCenterPluginModel.DeviceRegisterStatus.DeviceRegisteredOther)
                        {
                            jsonParameter["ResiterStatus"] = 3;
                        }
                        else if (registerResult.StatusCode == UserCenterPluginModel.DeviceRegisterStatus.DeviceRegistered)
                        {
                            jsonParameter["ResiterStatus"] = 2;
                        }
                        else if (registerResult.StatusCode == UserCenterPluginModel.DeviceRegisterStatus.DeviceUnregistered)
                        {
                            jsonParameter["ResiterStatus"] = 1;
                        }
                    }
                }
                catch (Exception ex)
                {
                    FileLogger3.WriteLog(FileLogger3.Module_Account, "handle RegisterDeviceInBackground: " + ex.Message);
                }
                receiveDataJsonObject["Parameters"] = new JArray()
                {
                    jsonParameter
                };
                returnString = receiveDataJsonObject.ToString();
                FileLogger3.WriteLog(FileLogger3.Module_Account, "RegisterDevice returnString = " + returnString);
            }
            else if (command == REGISTER_DATA_COMMAND)
            {
                HandleRegisterDataChangeEvent(parameters);
            }
            else if (command == "GetSSOLoginURL")
            {
                // The URL is sent back unchanged in both fields.
                string url = param0.Value<string>("OriginalUrl");
                JObject param = new JObject()
                {
                    {"OriginalUrl", url},
                    {"NewUrl", url}
                };
                JArray jArrayParameters = new JArray()
                {
                    param
                };
                receiveDataJsonObject["Parameters"] = jArrayParameters;
                returnString = receiveDataJsonObject.ToString();
            }
            return returnString;
        }

        /// <summary>
        /// Lists the DLL path of each child plugin slot so that the host can load them, even for
        /// slots that do not have an instance yet.
        /// </summary>
        public string GetChildPluginPath()
        {
            JObject jsonObject = new JObject()
            {
                { "Command", "GetChildPluginPath" },
                { "Version", "1.0.0.0" }
            };
            JArray jArrayParameters = new JArray();
            foreach (var item in m_ChildPlugins)
            {
                jArrayParameters.Add(new JObject(new JProperty("PluginPath", item.Value.Path)));
            }
            jsonObject.Add("Parameters", jArrayParameters);
            return jsonObject.ToString();
        }

        /// <summary>
        /// Must be called before messages are sent, since every outgoing request uses this id as
        /// its sender.
        /// </summary>
        public void SetPluginID(int pluginID)
        {
            m_PluginId = pluginID;
        }

        public void SetCurrentPageUI(string CurrentPage)
        {
            _SetCurrentPageUI(CurrentPage);
        }

        /// <summary>
        /// Maps a page name to a new page instance on the UI thread. Several names map to the same
        /// user-center page, and a blank or unknown name shows the login child in NoLoginFrame
        /// instead. Every call builds a fresh page.
        /// </summary>
        private void _SetCurrentPageUI(string CurrentPage)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                Page page = null;
                switch (CurrentPage)
                {
                    case "UserCenter":
                        page = new UserCenterPageV3(this);
                        break;
                    case "ChangePassword":
                        page = new UserCenter.Pages.UserCenterPageV3(this);
                        break;
                    case "ExtendedWarranty":
                        page = new ExtendedWarrantyPageV3(this);
                        break;
                    case "EditProfile":
                        page = new EditProfilePageV3(this);
                        break;
                    case "RegisterDevice":
                        page = new UserCenterPageV3(this);
                        break;
                    case "ContactHistory":
                        page = new UserCenterPageV3(this);
                        break;
                    default:
                        break;
                }
                if (page != null)
                {
                    UserCenterRootFrame.Navigate(page);
                    UserCenterRootFrame.Visibility = Visibility.Visible;
                    NoLoginFrame.Content = null;
                    NoLoginFrame.Visibility = Visibility.Collapsed;
                }
                else
                {
                    UserCenterRootFrame.Content = null;
                    UserCenterRootFrame.Visibility = Visibility.Collapsed;
                    // Assumes the "NoLogin" slot exists. Without an attached instance, the frame
                    // is shown empty.
                    var childPlugin = m_ChildPlugins["NoLogin"].Plugin;
                    if (childPlugin != null)
                    {
                        NotifyNoLoginShowDialog(true);
                        NoLoginFrame.Content = new LoginPage(this, childPlugin);
                    }
                    NoLoginFrame.Visibility = Visibility.Visible;
                }
            }));
        }

        private void _SwitchToPage(string page)
        {
            if (m_Model.CurrentPage != page)
            {

            }
        }

        /// <summary>
        /// Tells the login child to show or close its login dialog, passing SkipSsoList. Nothing is
        /// sent when the slot or its instance is missing.
        /// </summary>
        private void NotifyNoLoginShowDialog(bool show, bool skipSsoList = false)
        {
            var nologinPlugin = m_ChildPlugins.ContainsKey("NoLogin") ? m_ChildPlugins["NoLogin"] : null;
            if (nologinPlugin != null)
            {
                var childPlugin = nologinPlugin.Plugin;
                if (childPlugin != null)
                {
                    JObject jsonObject = new JObject()
                    {
                        {"Command", show ? "ShowLoginDialog": "CloseLoginDialog"},
                        {"Version", "1.0.0.0"}
                    };
                    JArray jArrayParameters = new JArray
                    {
                        new JObject(new JProperty("SkipSsoList", skipSsoList))
                    };
                    jsonObject.Add("Parameters", jArrayParameters);
                    childPlugin.SetPluginData(m_PluginId, jsonObject.ToString(), null);
                }
            }
        }

        /// <summary>
        /// Rebuilds the page from the login state on the UI thread. A logged-in user gets the
        /// user-center page. Otherwise the login child is shown, put back into page mode if a
        /// dialog had switched it out, and told to show its login dialog.
        /// </summary>
        public void ResetPages()
        {
            MetroEventSource.Log.FunctionInner(ClassName, "Hamburger UserCenter Button Clicked", nameof(ResetPages));
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (m_Model.HasLogin)
                {
                    m_Model.CurrentPage = "UserCenter";
                    _SetCurrentPageUI(m_Model.CurrentPage);
                }
                else
                {
                    m_Model.CurrentPage = string.Empty;
                    _SetCurrentPageUI(m_Model.CurrentPage);
                    if (!m_PageMode)
                    {
                        NotifyNoLoginShowDialog(false);
                        m_PageMode = true;
                        SetNoLoginMode(m_PageMode);
                    }
                    NoLoginFrame.Visibility = Visibility.Visible;
                    NotifyNoLoginShowDialog(true);
                }
            }));
        }

        /// <summary>
        /// Handles commands from the host that need no reply. Hamburger click and unclick set
        /// CurrentMeInMain, the click rebuilds the page and the unclick takes the login child out
        /// of CRM mode. Device and qualification status updates are stored on the model.
        /// </summary>
        public void SetPluginData(int senderID, string jsonArg, object obj = null)
        {
            JObject receiveDataJsonObject = JObject.Parse(jsonArg);
            string command = receiveDataJsonObject.Value<string>("Command");
            JArray parameters = receiveDataJsonObject.ContainsKey("Parameters") ? receiveDataJsonObject.Value<JArray>("Parameters") : null;
            JObject param0 = parameters == null ? null : parameters.Count > 0 ? (JObject)parameters[0] : null;

            if (command == "OnHamburgerButtonClick")
            {
                FileLogger3.WriteLog(FileLogger3.Module_Account, "OnHamburgerButton Click");
                CurrentMeInMain = true;
                ResetPages();
            }
            else if (command == "OnHamburgerButtonUnClick")
            {
                FileLogger3.WriteLog(FileLogger3.Module_Account, "OnHamburgerButton UnClick");
                CurrentMeInMain = false;
                SetNoLoginCrmMode(false);
            }
            else if (command == "BriveriaDeviceStatus")
            {
                _HandleBriveriaDeviceStatus(param0);
            }
            else if (command == "BriveriaAdobeStatus")
            {
                int status = param0.Value<int>("status");
                string data = param0.Value<string>("data");

                switch (status)
                {
                    // 0:qualified, 1:ship out country blocked, 17:shipout country is taiwan blocked, 39:request timeout blocked
                    case 0:
                        // Only status 0 keeps the data and runs the ship-out country check. Any
                        // status not listed leaves the stored value unchanged.
                        m_Model.AdobeQualified = data;
                        m_Model.CheckLocalDeviceShipOutCountry();
                        break;
                    case 1:
                    case 17:
                    case 39:
                        m_Model.AdobeQualified = string.Empty;
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Stores the mode and device values, then re-reads the local device in the background
        /// without waiting for it.
        /// </summary>
        private void _HandleBriveriaDeviceStatus(JObject param0)
        {
            try
            {
                m_Model.SMode = param0.Value<string>("SMode");
                m_Model.DeviceStatus = param0.Value<string>("Device");
                Task.Run(async () => await m_Model.CheckLocalDevice());
            }
            catch (Exception ex)
            {
                FileLogger3.WriteLog(FileLogger3.Module_Account, "HandleBriveriaDeviceStatus Error: " + ex.Message);
            }
        }

        public void SetPluginUpdateMsg(int msg)
        {

        }

        /// <summary>
        /// Attaches each loaded child to the slot with the same name. Children with unknown names
        /// are ignored, and one child's error is logged without stopping the rest. If the login
        /// child arrived, it is put into page mode and shown in NoLoginFrame.
        /// </summary>
        public void SetChildPlugin(IEnumerable<BRIVERIAPluginInterface.IASUSPlugin> childPlugins)
        {
            MetroEventSource.Log.FunctionInAndOut(ClassName, InAndOut.In, nameof(SetChildPlugin));
            foreach (BRIVERIAPluginInterface.IASUSPlugin plugin in childPlugins)
            {
                try
                {
                    string childPluginName = plugin.GetPluginName();
                    if (m_ChildPlugins.ContainsKey(childPluginName))
                    {
                        m_ChildPlugins[childPluginName].SetPluginInstance(plugin);
                    }
                }
                catch (Exception ex)
                {
                    MiscUtils.WriteExceptionLog(ex, "", nameof(SetChildPlugin));
                    MetroEventSource.Log.FunctionException(ClassName, ex.Message, ex.StackTrace, nameof(SetChildPlugin));
                }
            }
            BRIVERIAPluginInterface.IASUSPlugin NoLoginPlugin = m_ChildPlugins["NoLogin"].Plugin;
            if (NoLoginPlugin != null)
            {
                SetNoLoginPageMode(true);
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    NotifyNoLoginShowDialog(true);
                    NoLoginFrame.Content = new LoginPage(this, NoLoginPlugin);
                }));
            }
            MetroEventSource.Log.FunctionInAndOut(ClassName, InAndOut.Out, nameof(SetChildPlugin));
        }

        /// <summary>
        /// Sends SetMode to the login child without touching m_PageMode. A missing instance throws
        /// here, and the error is logged.
        /// </summary>
        private void SetNoLoginPageMode(bool pagemode)
        {
            try
            {
                var nologinPlugin = m_ChildPlugins["NoLogin"].Plugin;
                JArray jArrayParameters = new JArray
                    {
                        new JObject(new JProperty("PageMode", pagemode))
                    };
                JObject jsonObject = new JObject
                    {
                        { "Command", "SetMode" },
                        { "Version", "1.0.0.0" },
                        { "Parameters", jArrayParameters}
                    };
                nologinPlugin.SetPluginData(m_PluginId, jsonObject.ToString(), null);
            }
            catch (Exception ex)
            {
                FileLogger3.WriteLog(FileLogger3.Module_Account, "SetNoLoginPageMode: " + ex.Message);
            }
        }

        /// <summary>
        /// Sends SetCrmMode to the login child. It is switched on only for the CRM login URI and
        /// off when the hamburger is unclicked.
        /// </summary>
        private void SetNoLoginCrmMode(bool crmMode)
        {
            try
            {
                var nologinPlugin = m_ChildPlugins["NoLogin"].Plugin;
                JArray jArrayParameters = new JArray
                    {
                        new JObject(new JProperty("CrmMode", crmMode))
                    };
                JObject jsonObject = new JObject
                    {
                        { "Command", "SetCrmMode" },
                        { "Version", "1.0.0.0" },
                        { "Parameters", jArrayParameters}
                    };
                nologinPlugin.SetPluginData(m_PluginId, jsonObject.ToString(), null);
            }
            catch (Exception ex)
            {
                FileLogger3.WriteLog(FileLogger3.Module_Account, "SetNoLoginCrmMode: " + ex.Message);
            }
        }

        /// <summary>
        /// Applies only the first code of the new language list, and only when it differs from the
        /// current one. EventLanguageChanged then carries the old and new codes, so listeners can
        /// tell which language was replaced.
        /// </summary>
        public void LanguageChangeCallback(object sender, string languageCode)
        {
            MetroEventSource.Log.FunctionInAndOut(ClassName, InAndOut.In, nameof(LanguageChangeCallback));
            string oldBcp47Code = m_Model.CurrentBcp47Code;
            string NewBcp47Code = MiscUtils.GetFirstLanguageCode(languageCode);
            if (NewBcp47Code != m_Model.CurrentBcp47Code)
            {
                m_Model.ChangeLanguage(NewBcp47Code);
                EventLanguageChanged?.Invoke(oldBcp47Code, NewBcp47Code);
            }
            MetroEventSource.Log.FunctionInAndOut(ClassName, InAndOut.Out, nameof(LanguageChangeCallback));
        }

        /// <summary>
        /// Handles messages pushed by the host. Path and URI navigation go to their handlers, stop
        /// queries are answered OK through the main window, and a web API region switch may end the
        /// session.
        /// </summary>
        public void ReceivePluginDataCallback(int senderID, string receiveData)
        {
            JObject receiveDataJsonObject = JObject.Parse(receiveData);
            string command = receiveDataJsonObject.Value<string>("Command");
            JArray parameters = receiveDataJsonObject.ContainsKey("Parameters") ? receiveDataJsonObject.Value<JArray>("Parameters") : null;
            JObject param0 = parameters == null ? null : parameters.Count > 0 ? (JObject)parameters[0] : null;

            switch (command)
            {
                case "SwitchUIContentByPath":
                    _HandleNavigationEvent(param0);
                    break;
                case "SwitchUIContentByURI":
                    _HandleUriNavigationEvent(param0);
                    break;
                case "QueryStopPlugin":
                    JObject jsonObject = MiscUtils.CreateCommandObject("QueryStopPlugin", "1.0.0.0", "Status", "OK");
                    RequestPluginDataInternal(m_PluginId, "MainWindow", jsonObject.ToString(), EventReceivePluginData);
                    break;
                case "StopPlugin":
                    JObject jsonObject1 = MiscUtils.CreateCommandObject("StopPlugin", "1.0.0.0", "Status", "OK");
                    RequestPluginDataInternal(m_PluginId, "MainWindow", jsonObject1.ToString(), EventReceivePluginData);
                    break;
                case "SwitchWebApiRegion":
                    {
                        string webApiRegion = param0.Value<string>("WebApiRegion");
                        MiscUtils.WriteAccountDebugLog("webApiRegion = " + webApiRegion, nameof(ReceivePluginDataCallback));
                        MiscUtils.WriteAccountDebugLog("m_Model.WebApiRegion = " + m_Model.WebApiRegion, nameof(ReceivePluginDataCallback));
                        MiscUtils.WriteAccountDebugLog("m_Model.SsoTicketRegion = " + m_Model.SsoTicketRegion, nameof(ReceivePluginDataCallback));
                        // The session ends if the region changes, or if the ticket region does not
                        // fit the new region. For example, moving from "WW" to "CN" logs out, and
                        // so does staying on "CN" with a ticket region other than "CHN". No logout
                        // happens when the old region was empty or nobody is logged in.
                        if (m_Model.WebApiRegion != webApiRegion ||
                            (webApiRegion == "CN" && m_Model.SsoTicketRegion != "CHN") ||
                            (webApiRegion == "WW" && m_Model.SsoTicketRegion == "CHN"))
                        {
                            if (!string.IsNullOrWhiteSpace(m_Model.WebApiRegion) && m_Model.HasLogin)
                            {
                                Task.Run(async () =>
                                {
                                    await m_LoginManager.Logout();
                                });
                            }
                            m_Model.WebApiRegion = webApiRegion;
                        }
                    }
                    break;
            }
            MetroEventSource.Log.FunctionInAndOut(ClassName, InAndOut.Out, nameof(ReceivePluginDataCallback));
        }

        /// <summary>
        /// Stores the theme on the model before passing it on, so the pages built later read the
        /// same style and theme.
        /// </summary>
        public void UIThemeChangeCallback(int style, int theme)
        {
            MetroEventSource.Log.FunctionInner(ClassName, $"style: {style}, theme: {theme}", nameof(UIThemeChangeCallback));
            m_Model.ThemeStyle = style;
            m_Model.ThemeTheme = theme;
            m_ThemeDelegator.UIThemeChangeCallback(style, theme);
        }

        /// <summary>
        /// Gives each child a path under this plugin's path. With "MainWindow:UserCenterRoot", the
        /// login child becomes "MainWindow:UserCenterRoot:NoLogin".
        /// </summary>
        public void SetPluginCOMMPath(string pluginCOMMPath)
        {
            m_Model.PluginCOMMPath = pluginCOMMPath;
            foreach (string k in m_ChildPlugins.Keys)
            {
                m_ChildPlugins[k].CommPath = pluginCOMMPath + ":" + k;
            }
        }

        /// <summary>
        /// Only the login child is registered, and its DLL is looked for in a NoLogin folder beside
        /// this assembly's folder.
        /// </summary>
        private void _InitChildPlugins()
        {
            string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            m_ChildPlugins["NoLogin"] = new PluginData("NoLogin", Path.Combine(directory, "..\\NoLogin\\BriveriaNoLogin.dll"));
        }

        /// <summary>
        /// Asks the main window to go back count entries in its navigation history.
        /// </summary>
        public void ClearBackStackForChild(int count)
        {
            JObject jObject = new JObject()
            {
                { "Command", "NavigationBack" },
                { "Version", "1.0.0.0" }
            };
            JArray jArrayParameters = new JArray()
            {
                new JObject()
                {
                    { "BackCounts", count }
                }
            };
            jObject.Add("Parameters", jArrayParameters);
            RequestPluginDataInternal(m_PluginId, "MainWindow", jObject.ToString(), null);
        }

        public void EventRequestPluginDataForChild(string receiverPath, string jsonArg, BRIVERIAPluginInterface.EventHandlerReceivePluginData receiveEvent)
        {
            RequestPluginDataInternal(m_PluginId, receiverPath, jsonArg, receiveEvent);
        }

        /// <summary>
        /// Forwards data to a named child with this page as the sender. Unknown names are ignored;
        /// a known slot without an instance would throw here.
        /// </summary>
        public void SetChildPluginDataForChild(string childPluginName, string jsonArg, object obj)
        {
            if (m_ChildPlugins.ContainsKey(childPluginName))
            {
                m_ChildPlugins[childPluginName].Plugin.SetPluginData(m_PluginId, jsonArg, obj);
            }
        }

        public void EventAppLoadingPageShowForChild(int style, string loadingText = "")
        {
            EventAppLoadingPageShow?.Invoke(style, loadingText);
        }

        /// <summary>
        /// Asks the main window to navigate to toPath and remember backPath for going back.
        /// receiveEvent gets the reply.
        /// </summary>
        public void NavigateToPageForChild(string toPath, string backPath, BRIVERIAPluginInterface.EventHandlerReceivePluginData receiveEvent = null)
        {
            JObject param = new JObject()
            {
                { "ForwardCOMMPath", toPath },
                { "BackwardCOMMPath", backPath }
            };
            JObject jsonObject = MiscUtils.CreateCommandObject("NavigationByPath", "1.0.0.0", param);
            RequestPluginDataInternal(m_PluginId, "MainWindow", jsonObject.ToString(), receiveEvent);
        }

        private JObject _ParseUriPath(string uriPath)
        {
            JObject jsonObject = new JObject();
            try
            {
                Uri uri = new Uri(uriPath);
                jsonObject.Add("BasePath", uri.Scheme + ":" + uri.Host);
                if (string.IsNullOrWhiteSpace(uri.PathAndQuery) || uri.PathAndQuery == "/")
                {
                    jsonObject.Add("RelativePath", string.Empty);
                    jsonObject.Add("Params", new JArray());
                }
                else
                {
                    string relativePath = uri.PathAndQuery.Substring(1);
                    int paramsIndex = relativePath.IndexOf("?");
                    if (paramsIndex == -1)
                    {
                        jsonObject.Add("RelativePath", relativePath);
                        jsonObject.Add("Params", new JArray());
                    }
                    else
                    {
                        jsonObject.Add("RelativePath", relativePath.Substring(0, paramsIndex));
                        // Parse Parameters
                        JObject param = new JObject();
                        // The query text still starts with its "?", which
                        // HttpUtility.ParseQueryString skips. A repeated key comes back as one
                        // comma-joined value.
                        NameValueCollection parameters = HttpUtility.ParseQueryString(relativePath.Substring(paramsIndex));
                        foreach (string k in parameters.AllKeys)
                        {
                            param.Add(new JProperty(k, parameters[k]));
                        }
                        jsonObject.Add("Params", new JArray() { param });
                    }
                }
            }
            catch (Exception ex)
            {
                MiscUtils.WriteExceptionLog(ex, "", nameof(_ParseUriPath));
                MetroEventSource.Log.FunctionException(ClassName, "ParseUriPath " + uriPath + " Error:" + ex.Message, ex.StackTrace, nameof(_ParseUriPath));
            }
            return jsonObject;
        }

        /// <summary>
        /// Splits a comm path at the first slash. For example,
        /// "MainWindow:UserCenterRoot/ToRegisterDevice?SN=X1" gives BasePath
        /// "MainWindow:UserCenterRoot", RelativePath "ToRegisterDevice" and Params [{SN:"X1"}].
        /// Without a slash the whole string is the base, with an empty relative path.
        /// </summary>
        private JObject _ParseCommPath(string commPath)
        {
            JObject jsonObject = new JObject();

            int splitIndex = commPath.IndexOf("/");
            if (splitIndex == -1)
            {
                jsonObject.Add("BasePath", commPath);
                jsonObject.Add("RelativePath", string.Empty);
                jsonObject.Add("Params", new JArray());
            }
            else
            {
                jsonObject.Add("BasePath", commPath.Substring(0, splitIndex));
                string relativePath = commPath.Substring(splitIndex + 1);
                int paramsIndex = relativePath.IndexOf("?");
                if (paramsIndex == -1)
                {
                    jsonObject.Add("RelativePath", relativePath);
                    jsonObject.Add("Params", new JArray());
                }
                else
                {
                    jsonObject.Add("RelativePath", relativePath.Substring(0, paramsIndex));
                    NameValueCollection parameters = HttpUtility.ParseQueryString(relativePath.Substring(paramsIndex));
                    JObject param = new JObject();
                    foreach (string k in parameters.AllKeys)
                    {
                        param.Add(new JProperty(k, parameters[k]));
                    }
                    jsonObject.Add("Params", new JArray() { param });
                }
            }
            return jsonObject;
        }

        /// <summary>
        /// The one-shot handler for the user-info signal. It sets the flag and unsubscribes under
        /// the semaphore, then replays a URI navigation parked while the user info was loading.
        /// </summary>
        private void UserInfoInitializedHandler(object sender, EventArgs arg)
        {
            FileLogger3.WriteLog(FileLogger3.Module_Account, "Begin UserInfoInitializedHandler");
            UserInfoInitialSemaphore.Wait();
            UserInfoInitialized = true;
            UserInfoInitializedEventHandler -= UserInfoInitializedHandler;
            UserInfoInitialSemaphore.Release();
            if (NavigationUriObjectParam0 != null)
            {
                _HandleUriNavigationEventReal(NavigationUriObjectParam0);
            }
            FileLogger3.WriteLog(FileLogger3.Module_Account, "End UserInfoInitializedHandler");
        }

        /// <summary>
        /// Parks the request, then handles it now if user info is ready. If not, it leaves the
        /// request for UserInfoInitializedHandler. The semaphore is released before the real
        /// handling, which takes other locks.
        /// </summary>
        private void _HandleUriNavigationEvent(JObject param0)
        {
            FileLogger3.WriteLog(FileLogger3.Module_Account, "_HandleUriNavigationEvent...");
            UserInfoInitialSemaphore.Wait();

            NavigationUriObjectParam0 = param0;
            if (UserInfoInitialized)
            {
                FileLogger3.WriteLog(FileLogger3.Module_Account, "_HandleUriNavigationEvent UII Yes");
                UserInfoInitialSemaphore.Release();
                _HandleUriNavigationEventReal(NavigationUriObjectParam0);
            }
            else
            {
                FileLogger3.WriteLog(FileLogger3.Module_Account, "_HandleUriNavigationEvent UII No");
                UserInfoInitialSemaphore.Release();
            }

            FileLogger3.WriteLog(FileLogger3.Module_Account, "End _HandleUriNavigationEvent...");
        }

        /// <summary>
        /// The one-shot handler for the product signal. It marks the products ready, unsubscribes,
        /// and runs the warranty route that was waiting for them.
        /// </summary>
        private void _HandleUserProductInitialized(object sender, EventArgs e)
        {
            FileLogger3.WriteLog(FileLogger3.Module_Account, "Begin _HandleUserProductInitialized...");
            UserProductInitializedSemaphore.Wait();
            UserProductInitialized = true;
            UserProductInitializedEventHandler -= _HandleUserProductInitialized;
            UserProductInitializedSemaphore.Release();
            _HandleUriNavigationToExtendedWarranty();
            FileLogger3.WriteLog(FileLogger3.Module_Account, "End _HandleUserProductInitialized...");
        }

        private void _HandleUriNavigationToExtendedWarranty()
        {
            Task.Run(async () =>
            {
                await _HandleUriNavigationToExtendedWarrantyReal();
            });
        }

        /// <summary>
        /// Routes a warranty URI by the registration status of this machine. An unknown status is
        /// queried first behind a loading overlay. Then an unregistered machine goes to
        /// registration, a registered one opens its warranty page if it is in the product list, and
        /// one registered to another account gets a confirm-or-logout dialog.
        /// </summary>
        private async Task _HandleUriNavigationToExtendedWarrantyReal()
        {
            try
            {
                string uriPath = NavigationUriObjectParam0.Value<string>("URIString");
                NavigationItem = _ParseUriPath(uriPath);
            }
            catch (Exception ex)
            {
                FileLogger3.WriteLog(FileLogger3.Module_Account, "_HandleUriNavigationToExtendedWarranty " + ex.Message);
            }

            // Read once here. If it is still unknown after the query, the request falls through to
            // the no-response dialog below.
            UserCenterPluginModel.DeviceRegisterStatus localDeviceStatus = m_Model.LocalDeviceRegistered;
            FileLogger3.WriteLog(FileLogger3.Module_Account, "_HandleUriNavigationToExtendedWarranty1 LocalDeviceStatus: " + localDeviceStatus);
            if (localDeviceStatus == UserCenterPluginModel.DeviceRegisterStatus.DeviceUnknown)
            {
                // show loading
                EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.ONLY_LOADING, string.Empty);
                try
                {
                    await m_Model.CheckLocalDeviceRegistered();
                }
                catch (Exception ex)
                {
                    FileLogger3.WriteLog(FileLogger3.Module_Account, "_HandleUriNavigationToExtendedWarranty RegistryStatus: " + ex.Message);
                }
                EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.HIDE, string.Empty);

                localDeviceStatus = m_Model.LocalDeviceRegistered;
            }
            FileLogger3.WriteLog(FileLogger3.Module_Account, "_HandleUriNavigationToExtendedWarranty2 LocalDeviceStatus: " + localDeviceStatus);
            var localDeviceSn = m_Model.CurrentDeviceSN;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (localDeviceStatus == UserCenterPluginModel.DeviceRegisterStatus.DeviceUnregistered)
                {
                    NavigationItem = _ParseCommPath($"MainWindow:UserCenterRoot/ToRegisterDevice?SN={m_Model.CurrentDeviceSN}");
                    m_Model.CurrentPage = "UserCenter";
                    _SetCurrentPageUI(m_Model.CurrentPage);
                    EventThemeChanged?.Invoke(m_Model.ThemeStyle, m_Model.ThemeTheme);
                }
                else if (localDeviceStatus == UserCenterPluginModel.DeviceRegisterStatus.DeviceRegistered)
                {
                    NavigationUriObjectParam0 = null;
                    m_Model.selectedWarrantyProductId = string.Empty;
                    m_Model.WarrantyHasWarrantyViewVisible = Visibility.Collapsed;
                    m_Model.WarrantyNoWarrantyViewVisible = Visibility.Collapsed;
                    m_Model.WarrantyBuyWarrantyViewVisible = Visibility.Collapsed;
                    ProductInfoItemExtended device = null;
                    lock (UserCenterPluginModel.ProductLocker)
                    {
                        FileLogger3.WriteLog(FileLogger3.Module_Account, m_Model.Products.Count + " products:");
                        foreach (ProductInfoItemExtended product in m_Model.Products)
                        {
                            FileLogger3.WriteLog(FileLogger3.Module_Account, "product " + product.SerialNo);
                        }
                        // The search runs on a copy under ProductLocker, so it cannot see the list
                        // in the middle of a RefreshProductTask rebuild. A listed product is
                        // chosen only by an exact serial number match.
                        int dvcIndex = m_Model.Products.ToList().FindIndex(item =>
                        {
                            return item.SerialNo.Equals(localDeviceSn);
                        });
                        FileLogger3.WriteLog(FileLogger3.Module_Account, "Finding device index = " + dvcIndex);
                        if (dvcIndex != -1)
                        {
                            device = m_Model.Products[dvcIndex];
                        }
                    }
                    if (device != null)
                    {
                        m_Model.mProductInfoItem = device;
                        m_Model.CurrentPage = "ExtendedWarranty";
                        _SetCurrentPageUI(m_Model.CurrentPage);
                        EventThemeChanged?.Invoke(m_Model.ThemeStyle, m_Model.ThemeTheme);
                    }
                    else
                    {
                        CustomizedAlertDialog dlg = MessageDialogCreator.Create1BtnDialog(m_ThemeDelegator,
                            (string)m_Model.GetDynamicMember("ServerNoResponse"), (string)m_Model.GetDynamicMember("PostiveButtonContent"), string.Empty,
                             Resources.Contains("GeneralCautionImage") ? (BitmapImage)Resources["GeneralCautionImage"] : null);
                        EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.NEXT_MSG_BOX, string.Empty);
                        dlg.ShowDialog();
                        m_Model.CurrentPage = "UserCenter";
                        _SetCurrentPageUI(m_Model.CurrentPage);
                        EventThemeChanged?.Invoke(m_Model.ThemeStyle, m_Model.ThemeTheme);
                        EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.HIDE, string.Empty);
                    }
                }
                else if (localDeviceStatus == UserCenterPluginModel.DeviceRegisterStatus.DeviceRegisteredOther)
                {
                    NavigationUriObjectParam0 = null;
                    Application.Current.Dispatcher.Invoke(new Func<Task>(async () =>
                    {
                        CustomizedAlertDialog dlg = MessageDialogCreator.Create2BtnDialog(m_ThemeDelegator,
                            (string)m_Model.GetDynamicMember("AdobeAlertDialogMessage"), (string)m_Model.GetDynamicMember("AdobeAlertDialogOk"),
                             (string)m_Model.GetDynamicMember("AdobeAlertDialogCancel"), string.Empty,
                             Resources.Contains("GeneralCautionImage") ? (BitmapImage)Resources["GeneralCautionImage"] : null);
                        EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.NEXT_MSG_BOX, string.Empty);
                        dlg.ShowDialog();
                        EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.HIDE, string.Empty);
                        NavigationItem = null;
                        // Cancel logs out and shows the blank login page. Any other result keeps
                        // the session and opens the user center.
                        if (dlg.Result == MessageBoxResult.Cancel)
                        {
                            MetroEventSource.Log.FunctionInner(ClassName, "Now to logout", nameof(_HandleUriNavigationToExtendedWarrantyReal));
                            await m_LoginManager.Logout();
                            m_Model.CurrentPage = "";
                            _SetCurrentPageUI(m_Model.CurrentPage);
                            EventThemeChanged?.Invoke(m_Model.ThemeStyle, m_Model.ThemeTheme);
                        }
                        else
                        {
                            m_Model.CurrentPage = "UserCenter";
                            _SetCurrentPageUI(m_Model.CurrentPage);
                            EventThemeChanged?.Invoke(m_Model.ThemeStyle, m_Model.ThemeTheme);
                        }
                    }));
                }
                else
                {
                    NavigationUriObjectParam0 = null;
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        CustomizedAlertDialog dlg = MessageDialogCreator.Create1BtnDialog(m_ThemeDelegator,
                            (string)m_Model.GetDynamicMember("ServerNoResponse"), (string)m_Model.GetDynamicMember("PostiveButtonContent"), string.Empty,
                             Resources.Contains("GeneralCautionImage") ? (BitmapImage)Resources["GeneralCautionImage"] : null);
                        EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.NEXT_MSG_BOX, string.Empty);
                        dlg.ShowDialog();
                        m_Model.CurrentPage = "UserCenter";
                        _SetCurrentPageUI(m_Model.CurrentPage);
                        EventThemeChanged?.Invoke(m_Model.ThemeStyle, m_Model.ThemeTheme);
                        EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.HIDE, string.Empty);
                    }));
                }
            }));
        }

        /// <summary>
        /// Handles only URIs whose base ends, after its last colon and in lower case, with
        /// "usercenter". For a logged-in user, the warranty route runs now or waits for products
        /// and other routes open the user center; then the main window is asked to show this page.
        /// A logged-out user gets the login page, and the warranty and CRM routes also bring this
        /// page forward.
        /// </summary>
        private void _HandleUriNavigationEventReal(JObject param0)
        {
            MetroEventSource.Log.FunctionInAndOut(ClassName, InAndOut.In, nameof(_HandleUriNavigationEventReal));
            string uriPath = param0.Value<string>("URIString");
            dynamic uriParseObject = _ParseUriPath(uriPath);
            if (((string)uriParseObject.BasePath).Substring(((string)uriParseObject.BasePath).LastIndexOf(":") + 1).ToLower() == "usercenter")
            {
                NavigationItem = uriParseObject;
                FileLogger3.WriteLog(FileLogger3.Module_Account, "Uri RelativePath: " + ((string)uriParseObject.RelativePath));
                if (m_Model.HasLogin)
                {
                    switch ((string)uriParseObject.RelativePath)
                    {
                        case "ExtendedWarranty":
                            BISendEventForChild(BI.Event.Defines.BI_SUBJECTS.MYASUS_ACCOUNT_CENTER,
                                "Toast_ExtendWarranty_Yes",
                                BI_BEHAVIOR.Click,
                                BI.Event.Defines.BI_PAGES.MYASUS_MEMBER_CENTER_TOAST,
                                "3",
                                string.Empty, 1);
                            UserProductInitializedSemaphore.Wait();
                            if (UserProductInitialized)
                            {
                                FileLogger3.WriteLog(FileLogger3.Module_Account, "_HandleUriNavigationEventReal UDI Yes");
                                UserProductInitializedSemaphore.Release();
                                _HandleUriNavigationToExtendedWarranty();
                                NavigationUriObjectParam0 = null;
                            }
                            else
                            {
                                FileLogger3.WriteLog(FileLogger3.Module_Account, "_HandleUriNavigationEventReal UDI No");
                                // Removing the handler before adding it keeps a single
                                // subscription even when several warranty URIs arrive before the
                                // products are ready.
                                UserProductInitializedEventHandler -= _HandleUserProductInitialized;
                                UserProductInitializedEventHandler += _HandleUserProductInitialized;
                                UserProductInitializedSemaphore.Release();
                            }
                            break;
                        case "CrmLogin":
                            BISendEventForChild(BI.Event.Defines.BI_SUBJECTS.MYASUS_ACCOUNT_CENTER,
                                "CRM_Login_Toast_Yes",
                                BI_BEHAVIOR.Click,
                                BI.Event.Defines.BI_PAGES.MYASUS_MEMBER_CENTER_TOAST,
                                "3",
                                string.Empty, 1);
                            NavigationUriObjectParam0 = null;
                            m_Model.CurrentPage = "UserCenter";
                            _SetCurrentPageUI(m_Model.CurrentPage);
                            EventThemeChanged?.Invoke(m_Model.ThemeStyle, m_Model.ThemeTheme);
                            break;
                        default:
                            NavigationUriObjectParam0 = null;
                            m_Model.CurrentPage = "UserCenter";
                            _SetCurrentPageUI(m_Model.CurrentPage);
                            EventThemeChanged?.Invoke(m_Model.ThemeStyle, m_Model.ThemeTheme);
                            break;
                    }
                    _SwitchMeToMainUI();
                }
                else
                {
                    m_Model.CurrentPage = string.Empty;
                    _SetCurrentPageUI(m_Model.CurrentPage);
                    EventThemeChanged?.Invoke(m_Model.ThemeStyle, m_Model.ThemeTheme);

                    if (("ExtendedWarranty").Equals(((string)uriParseObject.RelativePath)))
                    {
                        BISendEventForChild(BI.Event.Defines.BI_SUBJECTS.MYASUS_ACCOUNT_CENTER,
                                "Toast_ExtendWarranty_Yes",
                                BI_BEHAVIOR.Click,
                                BI.Event.Defines.BI_PAGES.MYASUS_MEMBER_CENTER_TOAST,
                                "3",
                                string.Empty, 1);
                        _SwitchMeToMainUI();
                    }
                    else if (("CrmLogin").Equals(((string)uriParseObject.RelativePath)))
                    {
                        BISendEventForChild(BI.Event.Defines.BI_SUBJECTS.MYASUS_ACCOUNT_CENTER,
                            "CRM_Login_Toast_Yes",
                            BI_BEHAVIOR.Click,
                            BI.Event.Defines.BI_PAGES.MYASUS_MEMBER_CENTER_TOAST,
                            "3",
                            string.Empty, 1);
                        _SwitchMeToMainUI();
                        SetNoLoginCrmMode(true);
                    }
                }
            }
            MetroEventSource.Log.FunctionInAndOut(ClassName, InAndOut.Out, nameof(_HandleUriNavigationEventReal));
        }

        /// <summary>
        /// Returns the index of the first item the predicate accepts, or -1. The check stops at the
        /// first match.
        /// </summary>
        private int ObservableCollectionFindIndex<T>(ObservableCollection<T> collection, Predicate<T> predicate)
        {
            int index = -1;
            for (int i = 0; i < collection.Count; i++)
            {
                if (predicate(collection[i]))
                {
                    index = i;
                    break;
                }
            }
            return index;
        }

        /// <summary>
        /// Asks the main window to switch to this page, unless the hamburger state says it is
        /// already showing.
        /// </summary>
        private void _SwitchMeToMainUI()
        {
            if (!CurrentMeInMain)
            {
                JObject jsonObject = MiscUtils.CreateCommandObject("SwitchMainUI", "1.0.0.0");
                RequestPluginDataInternal(m_PluginId, "MainWindow", jsonObject.ToString(), EventReceivePluginData);
            }
        }

        /// <summary>
        /// Handles path navigation meant for this plugin. The text after the base's last colon must
        /// equal GetPluginName. "Keep" is ignored, and the current page may refuse to be left. The
        /// relative path then picks the page, and "To" routes also bring this page forward. Any
        /// error is logged and the handler returns.
        /// </summary>
        private void _HandleNavigationEvent(JObject param0)
        {
            MetroEventSource.Log.FunctionInAndOut(ClassName, InAndOut.In, nameof(_HandleNavigationEvent));
            try
            {
                string commPath = param0.Value<string>("PluginPath");
                JObject jObject = _ParseCommPath(commPath);
                string basePath = jObject.Value<string>("BasePath");
                if (basePath.Substring(basePath.LastIndexOf(":") + 1) != GetPluginName())
                {
                    // Not Me
                    return;
                }

                string pluginPath = jObject.Value<string>("RelativePath");
                FileLogger3.WriteLog(FileLogger3.Module_Account, "RelativePath: " + pluginPath);
                if (pluginPath == "Keep")
                {
                    return;
                }
                // The current page must implement IPageContext. When ConfirmExit refuses, a "Keep"
                // navigation is sent with the requested path as its back path, so the current page
                // stays in place.
                if (UserCenterRootFrame.Content != null && !((IPageContext)UserCenterRootFrame.Content).ConfirmExit())
                {
                    NavigateToPageForChild(m_Model.PluginCOMMPath + "/Keep", commPath, null);
                    return;
                }

                NavigationItem = jObject;
                if (m_Model.HasLogin)
                {
                    switch (pluginPath)
                    {
                        case "UserCenter":
                        case "ChangePassword":
                        case "RegisterDevice":
                        case "EditProfile":
                        case "ContactHistory":
                            m_Model.CurrentPage = pluginPath;
                            _SetCurrentPageUI(m_Model.CurrentPage);
                            EventThemeChanged?.Invoke(m_Model.ThemeStyle, m_Model.ThemeTheme);
                            break;
                        case "ExtendedWarranty":
                            m_Model.selectedWarrantyProductId = string.Empty;
                            m_Model.WarrantyHasWarrantyViewVisible = Visibility.Collapsed;
                            m_Model.WarrantyNoWarrantyViewVisible = Visibility.Collapsed;
                            m_Model.WarrantyBuyWarrantyViewVisible = Visibility.Collapsed;
                            m_Model.CurrentPage = pluginPath;
                            _SetCurrentPageUI(m_Model.CurrentPage);
                            EventThemeChanged?.Invoke(m_Model.ThemeStyle, m_Model.ThemeTheme);
                            break;
                        case "ToRegisterDevice":
                            m_Model.CurrentPage = "UserCenter";
                            _SetCurrentPageUI(m_Model.CurrentPage);
                            EventThemeChanged?.Invoke(m_Model.ThemeStyle, m_Model.ThemeTheme);
                            _SwitchMeToMainUI();
                            break;
                        case "ToContactHistory":
                            m_Model.CurrentPage = "ContactHistory";
                            _SetCurrentPageUI(m_Model.CurrentPage);
                            EventThemeChanged?.Invoke(m_Model.ThemeStyle, m_Model.ThemeTheme);

                            _SwitchMeToMainUI();
                            break;
                        case "ToAdobeRedemption":
                            m_Model.CurrentPage = "UserCenter";
                            _SetCurrentPageUI(m_Model.CurrentPage);
                            EventThemeChanged?.Invoke(m_Model.ThemeStyle, m_Model.ThemeTheme);
                            _SwitchMeToMainUI();
                            break;
                        case "ToBuyExtendedWarranty":
                            var localDeviceSn = m_Model.CurrentDeviceSN;
                            // The "buy" route opens the warranty page only for this machine's
                            // listed serial number. Otherwise it sends the user to register the
                            // device, passing the serial in the path.
                            int dvcIndex = ObservableCollectionFindIndex(m_Model.Products, item =>
                            {
                                return item.SerialNo.Equals(localDeviceSn);
                            });
                            if (dvcIndex == -1)
                            {
                                NavigationItem = _ParseCommPath($"MainWindow:UserCenterRoot/ToRegisterDevice?SN={m_Model.CurrentDeviceSN}");
                                m_Model.CurrentPage = "UserCenter";
                                _SetCurrentPageUI(m_Model.CurrentPage);
                                EventThemeChanged?.Invoke(m_Model.ThemeStyle, m_Model.ThemeTheme);
                            }
                            else
                            {
                                m_Model.selectedWarrantyProductId = string.Empty;
                                m_Model.WarrantyHasWarrantyViewVisible = Visibility.Collapsed;
                                m_Model.WarrantyNoWarrantyViewVisible = Visibility.Collapsed;
                                m_Model.WarrantyBuyWarrantyViewVisible = Visibility.Collapsed;
                                m_Model.mProductInfoItem = m_Model.Products[dvcIndex];
                                m_Model.CurrentPage = "ExtendedWarranty";
                                _SetCurrentPageUI(m_Model.CurrentPage);
                                EventThemeChanged?.Invoke(m_Model.ThemeStyle, m_Model.ThemeTheme);
                            }
                            _SwitchMeToMainUI();
                            break;
                        case "ToFeedbackHub":
                            m_Model.CurrentPage = "UserCenter";
                            _SetCurrentPageUI(m_Model.CurrentPage);
                            EventThemeChanged?.Invoke(m_Model.ThemeStyle, m_Model.ThemeTheme);

                            _SwitchMeToMainUI();
                            break;
                        case "ToCoupon":
                            m_Model.CurrentPage = "UserCenter";
                            _SetCurrentPageUI(m_Model.CurrentPage);
                            EventThemeChanged?.Invoke(m_Model.ThemeStyle, m_Model.ThemeTheme);

                            _SwitchMeToMainUI();
                            break;
                        case "ToUserCenter":
                            m_Model.CurrentPage = "UserCenter";
                            _SetCurrentPageUI(m_Model.CurrentPage);
                            EventThemeChanged?.Invoke(m_Model.ThemeStyle, m_Model.ThemeTheme);

                            _SwitchMeToMainUI();
                            break;
                        default:
                            m_Model.CurrentPage = "UserCenter";
                            _SetCurrentPageUI(m_Model.CurrentPage);
                            EventThemeChanged?.Invoke(m_Model.ThemeStyle, m_Model.ThemeTheme);
                            break;
                    }
                }
                else
                {
                    m_Model.CurrentPage = string.Empty;
                    EventThemeChanged?.Invoke(m_Model.ThemeStyle, m_Model.ThemeTheme);
                    ResetPages();
                    // Logged-out users get the login page in every case, and these routes also ask
                    // the main window to show it.
                    if ("ToBuyExtendedWarranty".Equals(pluginPath)
                        || "ToRegisterDevice".Equals(pluginPath)
                        || "ToContactHistory".Equals(pluginPath)
                        || "ToAdobeRedemption".Equals(pluginPath)
                        || "ToFeedbackHub".Equals(pluginPath)
                        || "ToCoupon".Equals(pluginPath)
                        )
                    {
                        JObject jsonObject = MiscUtils.CreateCommandObject("SwitchMainUI", "1.0.0.0");
                        RequestPluginDataInternal(m_PluginId, "MainWindow", jsonObject.ToString(), EventReceivePluginData);
                    }
                }
            }
            catch (Exception ex)
            {
                FileLogger3.WriteLog(FileLogger3.Module_Account, "Handle NV" + ex.Message);
                return;
            }
            MetroEventSource.Log.FunctionInAndOut(ClassName, InAndOut.Out, nameof(_HandleNavigationEvent));
        }

        /// <summary>
        /// Sends a SendBIEvent message with the subject, page and action as their integer enum
        /// values and the count as an int. A failure while building or sending it is logged.
        /// </summary>
        public void BISendEventForChild(BI_SUBJECTS subject, string category, BI_BEHAVIOR action, BI_PAGES page, string appid = "", string label = "", uint count = 1)
        {
            try
            {
                JObject jsonParam = new JObject()
                {
                    { "Subject", (int) subject },
                    { "Category", category },
                    { "Page", (int) page },
                    { "Action", (int) action },
                    { "Count", (int) count }
                };
                JArray jarrayparam = new JArray()
                {
                    jsonParam
                };

                JObject jsonObject = new JObject()
                {
                    { "Command", "SendBIEvent" },
                    { "Version", "1.0.0.0" },
                    { "Parameters", jarrayparam }
                };
                RequestPluginDataInternal(m_PluginId, "MainWindow", jsonObject.ToString(), null);
            }

            catch (Exception ex)
            {
                FileLogger3.WriteLog(FileLogger3.Module_Account, "BI error:" + ex.Message);
            }
        }

        private void UserCenterRootFrame_NavigationStopped(object sender, NavigationEventArgs e)
        {
            FileLogger3.WriteLog(FileLogger3.Module_Account, "UserCenterRootFrame_NavigationStopped: " + e.Content);
        }

        /// <summary>
        /// Stores the mode in m_PageMode and sends SetMode to the login child. Nothing is sent when
        /// the child is missing, but the stored mode still changes.
        /// </summary>
        private void SetNoLoginMode(bool pageMode)
        {
            m_PageMode = pageMode;
            var nologinPlugin = m_ChildPlugins.ContainsKey("NoLogin") ? m_ChildPlugins["NoLogin"] : null;
            if (nologinPlugin != null)
            {
                var childPlugin = nologinPlugin.Plugin;
                if (childPlugin != null)
                {
                    JArray jArrayParameters = new JArray
                    {
                        new JObject(new JProperty("PageMode", pageMode))
                    };
                    JObject jsonObject = new JObject
                    {
                        { "Command", "SetMode" },
                        { "Version", "1.0.0.0" },
                        { "Parameters", jArrayParameters}
                    };
                    childPlugin.SetPluginData(m_PluginId, jsonObject.ToString(), null);
                }
            }
        }

        /// <summary>
        /// Switches the login child into dialog mode and shows its frame. At Background priority it
        /// then shows the dialog, hides the frame again for a logged-in user, and returns the child
        /// to page mode.
        /// </summary>
        public void ShowLoginDialog(bool skipSsoList = false)
        {
            SetNoLoginMode(false);
            NoLoginFrame.Content = m_ChildPlugins["NoLogin"].Plugin;
            NoLoginFrame.Visibility = Visibility.Visible;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                NotifyNoLoginShowDialog(true, skipSsoList);
                if (m_Model.HasLogin)
                {
                    NoLoginFrame.Visibility = Visibility.Hidden;
                }
                SetNoLoginMode(true);
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Every outgoing message passes through here. If the host has not subscribed to
        /// EventRequestPluginData, the null-conditional call drops the message without any error.
        /// </summary>
        private void RequestPluginDataInternal(int senderID, string receiverPath, string jsonArg, BRIVERIAPluginInterface.EventHandlerReceivePluginData receiveEvent)
        {
            EventRequestPluginData?.Invoke(senderID, receiverPath, jsonArg, receiveEvent);
        }

        /// <summary>
        /// One subscriber: the command and version to send, the CommPath to send them to, and the
        /// extra fields asked for. ExtraData is matched as plain text in _SendUserProfileChanged.
        /// </summary>
        public class PluginCallback
        {
            public string Command;
            public string Version;
            public string CommPath;
            public string ExtraData;

            public PluginCallback(string command, string version, string commpath, string extraData = null)
            {
                Command = command;
                Version = version;
                CommPath = commpath;
                // A null or blank value becomes empty, so the IndexOf checks in
                // _SendUserProfileChanged never run on null.
                ExtraData = string.IsNullOrWhiteSpace(extraData) ? string.Empty : extraData;
            }
        }
    }
}
