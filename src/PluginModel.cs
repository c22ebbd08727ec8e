/*
 * Holds the shared state of the user-center plugin in one lazily created UserCenterPluginModel
 * that WPF views bind to through INotifyPropertyChanged. The state covers the login profile,
 * avatar images, the product list, device facts, feedback and account-page texts, and a bit-flag
 * plugin status. Initial creates Products on the dispatcher thread, loads image resources and
 * restores the saved language, and BackgroundInitial adds fallback avatar bytes. Async device
 * checks read hardware facts, then query web APIs and cache some answers in local settings.
 * EshopInit asks the host through the static Plugin, and EshopCommandResultHandler receives the
 * reply.
 */
using BriveriaApi.Api.MemberCenter;
using BI.Event.Defines;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Web.Security;
using System.Windows;
using System.Windows.Media.Imaging;
using UserCenter.Pages;
using UserCenter.Utils;
using static UserCenter.Defines.UserCenterDefines;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Text.RegularExpressions;
using System.Linq;

namespace UserCenter
{
    /// <summary>
    /// 插件数据
    /// </summary>
    /// 
    public class PluginCallback
    {
        public string Command;
        public string Version;
        public string CommPath;
        public string ExtraData;

        /// <summary>
        /// Command, Version and CommPath are kept as given. ExtraData is normalized so a null,
        /// empty or whitespace-only value becomes string.Empty, and readers never see null there;
        /// for example, an extraData of "  " is stored as "".
        /// </summary>
        public PluginCallback(string command, string version, string commpath, string extraData = null)
        {           
            Command = command;
            Version = version;
            CommPath = commpath;
            ExtraData = string.IsNullOrWhiteSpace(extraData) ? string.Empty : extraData;
        }
    }


    /// <summary>
    /// Most bindable properties raise PropertyChanged on every assignment, even when the value is
    /// unchanged. CurrentPage and EShopLoading notify only on a real change, and SetUserProfileData
    /// replaces the profile only when it differs.
    /// </summary>
    public class UserCenterPluginModel : INotifyPropertyChanged
    {
        private const string ClassName = "PluginModel";

        /// <summary>
        /// Both are static, so every caller of GetInstance shares one model and the plugin object
        /// supplied most recently.
        /// </summary>
        private static UserCenterPluginModel Instance = null;
        private static UserCenterRootV3 Plugin;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The delegate is copied to a local before the null check, so a handler removed on another
        /// thread between the check and the call cannot cause a null invocation.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Creates the model on the first call and returns that same object afterwards. This
        /// overload never sets Plugin, so Plugin stays null until the other overload has run.
        /// </summary>
        public static UserCenterPluginModel GetInstance()
        {
            if (Instance == null)
            {
                Instance = new UserCenterPluginModel();
            }
            return Instance;
        }

        /// <summary>
        /// Replaces the static Plugin on every call, even when the instance already exists, and
        /// then returns the shared model. EshopInit calls methods on Plugin, so this overload must
        /// have run before it.
        /// </summary>
        public static UserCenterPluginModel GetInstance(UserCenterRootV3 plugin)
        {
            Plugin = plugin;
            return GetInstance();
        }

        /// <summary>
        ///  Current Page Instance, for Confirm Exit
        /// </summary>
        public IPageContext CurrentPageInstance;

        /// <summary>
        /// True only when a current page exists and its ConfirmExit returns false, in which case
        /// the back action is ignored. With no current page the back button is never ignored.
        /// </summary>
        public bool IgnoreBackButton
        {
            get
            {
                return CurrentPageInstance != null && !CurrentPageInstance.ConfirmExit();
            }
        }

        // ******** Begin Navifation
        public string _CurrentPage = "";
        #region CurrentPage
        /// <summary>
        /// Each transition is logged as "old =&gt; new". Assigning the page that is already current
        /// raises no event and writes no log line.
        /// </summary>
        public string CurrentPage
        {
            get
            {
                return _CurrentPage;
            }

            set
            {
                if (_CurrentPage != value)
                {
                    WriteLog(_CurrentPage + " => " + value);
                    _CurrentPage = value;
                    NotifyPropertyChanged("CurrentPage");
                }
            }
        }
        #endregion
        // ******** END Navifation

        //************ Begin Plugin Setting Param ******

        public const string PluginName = "UserCenterRoot";
        /// <summary>
        /// Filled from outside and by ChangeLanguage, which rewrites PluginDisplayName,
        /// CurrentBcp47Code and SsoTicketRegion and recomputes FlowDirectionR2L on each call.
        /// </summary>
        public string PluginDisplayName = "";
        public string PluginCOMMPath = "";
        public string IconImagePath = "";
        public string WebApiRegion = "";
        public string CurrentBcp47Code = "";
        public string SsoTicketRegion = "";
        public bool FlowDirectionR2L = false;

        public int ThemeTheme = 0;
        public int ThemeStyle = 0;
        /// <summary>
        /// These strings are compared with IS_IN_S_MODE and the DEVICE_STATUS_ constants below.
        /// EshopInit requests store data only for the newer device status while SMode is "0", or
        /// for the older device status.
        /// </summary>
        public string SMode = "0";
        public string DeviceStatus = "NoDevice";

        public string AdobeRedemptionUrl = string.Empty;
        public string AdobeFailErrorMessage = string.Empty;
        public bool LoginSuccessDialogClosed = false;
        public bool CurrentMeInMain = false;

        //************ End Plugin Setting Param ******

        //************ Begin User Setting Param :  To Remember login info between login dialog and plugin

        public JObject UserProfile = new JObject();
        /// <summary>
        /// Typed profile, replaced wholesale through SetUserProfileData. The raw UserProfile JSON
        /// above is where CusId and Ticket are kept.
        /// </summary>
        public UserProfileData UserProfileData = new UserProfileData();
        /// <summary>
        /// Current user need record in db
        /// </summary>
        public UserProfileExtraData UserExtraData = new UserProfileExtraData();
        public string UserPath = string.Empty;
        private ProductInfoItemExtended _mProductInfoItem = null;

        /// <summary>
        /// The setter notifies on every assignment, including when the same item is assigned again.
        /// </summary>
        public ProductInfoItemExtended mProductInfoItem
        {
            get
            {
                return _mProductInfoItem;

            }
            set
            {
                _mProductInfoItem = value;
                NotifyPropertyChanged("mProductInfoItem");
            }
        }

        public bool RefreshUserProfileTicketValid = true;

        /// <summary>
        /// A lock object for product refreshes. It is a different object from the static
        /// ProductLocker below, so holding one does not exclude code that locks the other.
        /// </summary>
        public object RefreshProductTaskLocker = new object();
        public AsyncTaskManager AsyncTaskManager = AsyncTaskManager.GetInstance();

        /// <summary>
        /// Returns an empty string rather than null when UserProfile has no CusId key. The setter
        /// writes the key directly and raises no notification, so use ModifyUserProfileCusIdTicket
        /// when listeners must hear of the change.
        /// </summary>
        public string CusId
        {
            get
            {
                if (!UserProfile.ContainsKey("CusId"))
                {
                    return "";
                }
                else
                {
                    return UserProfile.Value<string>("CusId");
                }
            }
            set
            {
                UserProfile["CusId"] = value;
            }
        }

        /// <summary>
        /// Follows the same rules as CusId: a missing key reads as "", and setting a value stores
        /// it in UserProfile without any notification.
        /// </summary>
        public string Ticket
        {
            get
            {

                if (!UserProfile.ContainsKey("Ticket"))
                {
                    return "";
                }
                else
                {
                    return UserProfile.Value<string>("Ticket");
                }
            }
            set
            {
                UserProfile["Ticket"] = value;
            }
        }

        /// <summary>
        /// Logs the current and the proposed profile as JSON. The profile is replaced and
        /// UserProfileData notified only when IsEqual reports a difference, so an identical refresh
        /// causes no rebinding.
        /// </summary>
        public void SetUserProfileData(UserProfileData newUserProfileData)
        {
            WriteDebugLog(string.Format("Current UserProfileData: {0}", JObject.FromObject(UserProfileData)));
            WriteDebugLog(string.Format("Will set to : {0}", JObject.FromObject(newUserProfileData)));
            if (!newUserProfileData.IsEqual(UserProfileData))
            {
                UserProfileData = newUserProfileData;
                NotifyPropertyChanged("UserProfileData");
            }
        }

        /// <summary>
        /// A null argument leaves that key untouched, while an empty string is written. If either
        /// key was written, one combined notification named "UserProfileCusIdTicket" is raised; no
        /// property has that name, so listeners must match the string itself. For example, (null,
        /// "t") updates only Ticket and still notifies.
        /// </summary>
        public void ModifyUserProfileCusIdTicket(string cusid, string ticket)
        {
            bool userProfileCusIdTicketChanged = false;

            if (cusid != null)
            {
                UserProfile["CusId"] = cusid;
                userProfileCusIdTicketChanged = true;
            }

            if (ticket != null)
            {
                UserProfile["Ticket"] = ticket;
                userProfileCusIdTicketChanged = true;
            }

            if (userProfileCusIdTicketChanged)
            {
                NotifyPropertyChanged("UserProfileCusIdTicket");
            }
        }

        private bool _HasPassword = false;
        public bool HasPassword
        {
            get
            {
                return _HasPassword;
            }

            set
            {
                _HasPassword = value;
                NotifyPropertyChanged("HasPassword");
            }
        }

        private bool _HasLogin = false;
        public bool HasLogin
        {
            get
            {
                return _HasLogin;
            }

            set
            {
                _HasLogin = value;
                NotifyPropertyChanged("HasLogin");
            }
        }

        public BriveriaSsoLoginManager LoginManager;
        public ResourceDictionary GenericImages;

        /// <summary>
        /// User default avatar bitmapImage
        /// </summary>
        public BitmapImage DefaultUserImage;
        /// <summary>
        /// Remaining re-download attempts for the user image. It starts at GET_USER_IMAGE_RETRY (3)
        /// and is set back to 3 after a success or once the attempts run out.
        /// </summary>
        public int UserImageDownRetry = GET_USER_IMAGE_RETRY;

        private bool _UseDefaultUserImage = true;

        public bool UseDefaultUserImage
        {
            get { return _UseDefaultUserImage; }
            set
            {
                _UseDefaultUserImage = value;
                NotifyPropertyChanged("UseDefaultUserImage");
            }
        }

        private BitmapImage _UserImage;
        public BitmapImage UserImage
        {
            get
            {
                return _UserImage;
            }

            set
            {
                _UserImage = value;
                NotifyPropertyChanged("UserImage");
                // Uses reference equality: this becomes true only when the exact DefaultUserImage
                // object is assigned, not another bitmap decoded from the same bytes, and it
                // becomes false for any other value, including null.
                UseDefaultUserImage = (value == DefaultUserImage);
            }
        }

        private string UserImageUrl = string.Empty;
        private const int GET_USER_IMAGE_RETRY = 3;

        public byte[] DefaultUserAvatarData = null;

        /// <summary>
        /// BackgroundInitial fills this in a fixed order, with the default avatar at index 0 and
        /// the middle-sized one at index 1. Each further call appends two more entries.
        /// </summary>
        public List<byte[]> DefaultAoccAvatarArrray = new List<byte[]>();

        #region Product List

        public static object ProductLocker = new object();

        /// <summary>
        /// The plain product list that IsMyDevice(sn) searches by serial number. The UI shows the
        /// extended items held in Products.
        /// </summary>
        public List<ProductInfoItem> _RawProducts = new List<ProductInfoItem>();

        /// <summary>
        /// Created in Initial through Dispatcher.Invoke, so the collection is owned by the UI
        /// thread that binds to it.
        /// </summary>
        public ObservableCollection<ProductInfoItemExtended> _Products;
        public ObservableCollection<ProductInfoItemExtended> Products
        {
            get
            {
                return _Products;
            }

            set
            {
                _Products = value;
                NotifyPropertyChanged("Products");
            }
        }

        private bool _ShowRefreshProductsLoading = false;
        public bool ShowRefreshProductsLoading
        {
            get
            {
                return _ShowRefreshProductsLoading;
            }
            set
            {
                _ShowRefreshProductsLoading = value;
                NotifyPropertyChanged("ShowRefreshProductsLoading");
            }
        }
        #endregion

        #region Plugin Status
        /// <summary>
        /// A bit field. ASR, Device, LocalReg and DetectOwn each have a base bit and a "changed"
        /// marker one position higher (status &lt;&lt; 1). Any other status replaces the whole
        /// value.
        /// </summary>
        private int _PluginStatus = PluginStatusDefines.Unknown;
        public int PluginStatus
        {
            get { return _PluginStatus; }
            // After storing the value and notifying, the setter handles one pending changed
            // marker. Markers are picked in the order Device, LocalReg, ASR, DetectOwn, and any
            // others stay set until a later assignment.
            set
            {

                _PluginStatus = value;

                NotifyPropertyChanged("PluginStatus");
                var statusChange = ChangedPluginStatus(value);
                if (statusChange != PluginStatusDefines.Unknown)
                {
                    ResetSpecificPluginStatusChanged(statusChange);
                }
            }
        }
        /// <summary>
        /// Serializes SetPluginStatus callers. The semaphore stays held while the setter and its
        /// PropertyChanged handlers run, and SemaphoreSlim is not reentrant, so a handler that
        /// calls SetPluginStatus on the same path would wait on itself.
        /// </summary>
        public readonly SemaphoreSlim PluginStatusSemaphoreSlim = new SemaphoreSlim(1);
        /// <summary>
        /// For the four flag statuses, the base bit and its marker are ORed in and bits already set
        /// are kept; any other status overwrites the whole field. For example, for a flag value f
        /// starting from 0, the field becomes f | (f &lt;&lt; 1), and the setter then clears f
        /// &lt;&lt; 1, leaving f.
        /// </summary>
        public void SetPluginStatus(int status)
        {
            PluginStatusSemaphoreSlim.Wait();
            if (status == PluginStatusDefines.ASR || status == PluginStatusDefines.Device || status == PluginStatusDefines.LocalReg || status == PluginStatusDefines.DetectOwn)
            {
                PluginStatus |= (status | (status << 1));
            }
            else
            {
                PluginStatus = status;
            }
            PluginStatusSemaphoreSlim.Release();

        }

        /// <summary>
        /// Looks only at _PluginStatus. It returns the first flag whose changed marker is set,
        /// checking Device, LocalReg, ASR and DetectOwn in that order, or Unknown when no marker is
        /// set.
        /// </summary>
        public int ChangedPluginStatus(int status)
        {
            int changedStatus = PluginStatusDefines.Unknown;
            if (CheckSpecificPluginStatusChange(PluginStatusDefines.Device))
            {
                changedStatus = PluginStatusDefines.Device;
            }
            else if (CheckSpecificPluginStatusChange(PluginStatusDefines.LocalReg))
            {
                changedStatus = PluginStatusDefines.LocalReg;
            }
            else if (CheckSpecificPluginStatusChange(PluginStatusDefines.ASR))
            {
                changedStatus = PluginStatusDefines.ASR;
            }
            else if (CheckSpecificPluginStatusChange(PluginStatusDefines.DetectOwn))
            {
                changedStatus = PluginStatusDefines.DetectOwn;
            }
            return changedStatus;
        }

        /// <summary>
        /// For ASR and Device, only the changed marker is cleared. The field is written directly,
        /// so no second notification is raised.
        /// </summary>
        public void ResetSpecificPluginStatusChanged(int status)
        {
            if (status == PluginStatusDefines.ASR || status == PluginStatusDefines.Device)
            {
                _PluginStatus &= ~(status << 1);
                return;
            }

            // Once both the LocalReg and DetectOwn base bits are set, the whole status becomes
            // OwnCheckDone through the property, which notifies again and drops every other bit.
            // Until then, only the marker of the given flag is cleared.
            if (status == PluginStatusDefines.DetectOwn || status == PluginStatusDefines.LocalReg)
            {
                if ((_PluginStatus & PluginStatusDefines.LocalReg) != PluginStatusDefines.Unknown &&
                   (_PluginStatus & PluginStatusDefines.DetectOwn) != PluginStatusDefines.Unknown)
                {
                    PluginStatus = PluginStatusDefines.OwnCheckDone;
                    return;
                }
                _PluginStatus &= ~(status << 1);
            }
        }

        /// <summary>
        /// True when the changed marker of one of the four flag statuses is set. Any other status
        /// returns false.
        /// </summary>
        public bool CheckSpecificPluginStatusChange(int status)
        {
            bool ret = false;

            if (status == PluginStatusDefines.ASR || status == PluginStatusDefines.Device || status == PluginStatusDefines.LocalReg || status == PluginStatusDefines.DetectOwn)
            {
                ret = (_PluginStatus & (status << 1)) != PluginStatusDefines.Unknown;
            }

            return ret;
        }

        /// <summary>
        /// Tests the base bit, which shows whether the flag was ever reached, whether or not its
        /// change has already been handled. Any other status returns false.
        /// </summary>
        public bool CheckSpecificPluginStatus(int status)
        {
            bool ret = false;

            if (status == PluginStatusDefines.ASR || status == PluginStatusDefines.Device || status == PluginStatusDefines.LocalReg || status == PluginStatusDefines.DetectOwn)
            {
                ret = (_PluginStatus & (status)) != PluginStatusDefines.Unknown;
            }

            return ret;
        }
        #endregion

        public void Initial()
        {
            WriteDebugLog("In");

            // Invoke is synchronous, so Products exists, owned by the UI thread, before Initial
            // goes on.
            Application.Current.Dispatcher.Invoke(() => { Products = new ObservableCollection<ProductInfoItemExtended>(); });

            // load generic image
            GenericImages = new ResourceDictionary();
            GenericImages.Source = new Uri("/GarteDor;component/Pages/GenericImage.xaml", UriKind.Relative);
            WriteDebugLog("2");


            // load last language for UserCenter customization, 
            object localLanguageCode = Win32Utils.MiscUtils.GetLocalSettingValue("PluginLanguageCode");
            // Restores the language that ChangeLanguage saved under "PluginLanguageCode", passing
            // it through MiscUtils.GetFirstLanguageCode first. When no value is stored, the
            // current dictionary is left as it is.
            if (localLanguageCode != null)
            {
                WriteLog("[Initial] Will change to " + localLanguageCode);
                LanguageManager.SetLanguageDictionary(MiscUtils.GetFirstLanguageCode((string)localLanguageCode));
            }

            WriteDebugLog("3");
            // Load Binary Default User Avatar File for syncURL download both.
            byte[] defaultAvatarArray = new byte[0];

            // Reads the whole embedded PNG into memory. The same bytes feed both the bitmap built
            // below and DefaultUserAvatarData.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("UserCenter.Images.UserCenter.asus_myasus_avatar.png"))
            {
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    // Create a byte array of file stream length
                    defaultAvatarArray = reader.ReadBytes((Int32)stream.Length);
                }
            }

            WriteDebugLog("3.5");
            if (defaultAvatarArray.Length != 0)
            {
                // The bitmap is built later on the UI thread at Background priority. Until that
                // runs, DefaultUserImage and UserImage stay unset, while DefaultUserAvatarData is
                // assigned right away.
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    // Convert Byte[] to BitmapImage
                    BitmapImage avatar = new BitmapImage();
                    avatar.BeginInit();
                    // OnLoad decodes everything during EndInit, so the finished bitmap no longer
                    // reads from the MemoryStream.
                    avatar.CacheOption = BitmapCacheOption.OnLoad;
                    avatar.StreamSource = new MemoryStream(defaultAvatarArray);
                    avatar.EndInit();

                    DefaultUserImage = avatar;
                    // Assigning the same object makes the UserImage setter turn
                    // UseDefaultUserImage on.
                    UserImage = DefaultUserImage;
                }));

                DefaultUserAvatarData = defaultAvatarArray;

            }

            WriteDebugLog("Out");

        }

        /// <summary>
        /// Loads the two embedded JPEG fallback avatars, default first and middle second, and
        /// appends their bytes to DefaultAoccAvatarArrray. It leaves all bindable properties
        /// untouched, so it can run away from the UI thread.
        /// </summary>
        public void BackgroundInitial()
        {
            WriteLog("In");

            Assembly _assembly = Assembly.GetExecutingAssembly();

            byte[] defaultAvatarArray;
            using (Stream stream = _assembly.GetManifestResourceStream("UserCenter.Images.UserCenter.avatar_default.jpg"))
            {
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    // Create a byte array of file stream length
                    defaultAvatarArray = reader.ReadBytes((Int32)stream.Length);
                    DefaultAoccAvatarArrray.Add(defaultAvatarArray);
                }
            }

            WriteDebugLog("1");
            using (Stream stream = _assembly.GetManifestResourceStream("UserCenter.Images.UserCenter.avatar_default_middle.jpg"))
            {
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    // Create a byte array of file stream length
                    defaultAvatarArray = reader.ReadBytes((Int32)stream.Length);
                    DefaultAoccAvatarArrray.Add(defaultAvatarArray);
                }
            }

            WriteLog("Out");

        }


        #region Device Info
        public string CurrentDeviceSN = string.Empty;
        public string CurrentDeviceCusId = string.Empty;
        public string CurrentDeviceModel = string.Empty;
        public string CurrentDeviceOsVersion = string.Empty;
        public string CurrentDeviceBiosVersion = string.Empty;
        public string CurrentUwpVersion = string.Empty;
        public bool CurrentDeviceIsASUS = false;

        public string LocalDeviceShipOutCountry = string.Empty;

        public string _AdobeQualified = string.Empty;

        public string AdobeQualified
        {
            get
            {
                return _AdobeQualified;
            }
            set
            {
                _AdobeQualified = value;
                NotifyPropertyChanged("AdobeQualified");
            }
        }
        /// <summary>
        /// Result of CheckDeviceRegister. Registered means registered to the signed-in user's
        /// CusId, RegisteredOther means another CusId, RegisteredGeneral means registered with no
        /// signed-in user to compare against, and Unknown means the lookup failed or has not run.
        /// </summary>
        public enum DeviceRegisterStatus
        {
            DeviceRegistered = 0,
            DeviceUnregistered = 1,
            DeviceUnknown = 2,
            DeviceRegisteredOther = 3,
            DeviceRegisteredGeneral = 4
        };

        public DeviceRegisterStatus _LocalDeviceRegistered = DeviceRegisterStatus.DeviceUnknown;
        public DeviceRegisterStatus LocalDeviceRegistered
        {
            get
            {
                return _LocalDeviceRegistered;
            }
            set
            {
                _LocalDeviceRegistered = value;
                NotifyPropertyChanged("LocalDeviceRegistered");
            }
        }

        public async Task<DeviceRegisterStatus> CheckDeviceRegister(string sn)
        {
            var registerStatus = DeviceRegisterStatus.DeviceUnknown;

            try
            {
                if (string.IsNullOrWhiteSpace(sn))
                {
                    throw new Exception("Sn empty");
                }

                // The local setting stored under this serial number is removed before the API is
                // asked.
                Win32Utils.MiscUtils.RemoveLocalSetting(sn);
                JObject deviceData = await Win32Utils.ApiUtils.GetProductInfoBySNApi(sn);
                WriteDebugLog("GetProductInfoBySNApi: " + deviceData.ToString());
                WriteLog("Got GetProductInfoBySNApi for " + sn);
                // A reply counts as registered only when it has both register_date and cus_id; any
                // other reply counts as unregistered. The returned cus_id is also kept in
                // CurrentDeviceCusId.
                if (deviceData.ContainsKey("register_date") && deviceData.ContainsKey("cus_id"))
                {
                    registerStatus = DeviceRegisterStatus.DeviceRegisteredGeneral;
                    CurrentDeviceCusId = deviceData.Value<string>("cus_id");
                    if (HasLogin)
                    {
                        if (IsMyDevice(sn, CurrentDeviceCusId))
                        {
                            registerStatus = DeviceRegisterStatus.DeviceRegistered;
                            WriteLog("CheckDeviceRegister " + sn + ": own registered");
                        }
                        else
                        {
                            registerStatus = DeviceRegisterStatus.DeviceRegisteredOther;
                            WriteLog("CheckDeviceRegister " + sn + ": other registered");
                        }
                    }
                    else
                    {
                        WriteLog("CheckDeviceRegister " + sn + ": general registered");
                    }
                }
                else
                {
                    registerStatus = DeviceRegisterStatus.DeviceUnregistered;
                    WriteLog("CheckDeviceRegister " + sn + ": unregistered");
                }
            }
            catch (Exception ex)
            {
                // Any failure, an empty sn included, is logged and DeviceUnknown is returned,
                // which lets CheckLocalDeviceRegistered ask again on a later call.
                WriteExceptionLog(ex, "Check Local device error");
            }

            return registerStatus;
        }

        /// <summary>
        /// Ownership is decided only by comparing cusid with the CusId in UserProfile; the serial
        /// number is not used.
        /// </summary>
        public bool IsMyDevice(string sn, string cusid)
        {
            // only trust the cusId
            return cusid == UserProfile.Value<string>("CusId");
        }



        /// <summary>
        /// Searches _RawProducts for a matching SerialNo, so the answer depends on the product list
        /// already loaded; an empty list gives false.
        /// </summary>
        public bool IsMyDevice(string sn)
        {
            return _RawProducts.FindIndex((ProductInfoItem product) =>
            {
                return product.SerialNo == sn;
            }) != -1;
        }

        /// <summary>
        /// The API is queried only while the status is DeviceUnknown, so a known result is kept and
        /// a failed lookup is retried on the next call. When no serial number is known yet,
        /// CheckLocalDevice runs first to read one.
        /// </summary>
        public async Task CheckLocalDeviceRegistered()
        {
            WriteLog("CheckLocalDeviceRegistered be, Local Device " + CurrentDeviceSN + ": " + LocalDeviceRegistered.ToString());
            if (LocalDeviceRegistered == DeviceRegisterStatus.DeviceUnknown)
            {
                if (string.IsNullOrWhiteSpace(CurrentDeviceSN))
                {
                    await CheckLocalDevice();
                }
                LocalDeviceRegistered = await CheckDeviceRegister(CurrentDeviceSN);
                WriteLog("CheckLocalDeviceRegistered in, Local Device " + CurrentDeviceSN + ": " + LocalDeviceRegistered.ToString());
            }
        }

        /// <summary>
        /// The country cached in local settings is used when present; otherwise SO_SHIP_TO_COUNTRY
        /// is read from the first DATA_1 record and cached. A failed request or a missing or empty
        /// array is logged and leaves the value empty, so the next call queries again.
        /// </summary>
        public async Task CheckLocalDeviceShipOutCountry()
        {
            try
            {
                LocalDeviceShipOutCountry = Win32Utils.MiscUtils.GetLocalSettingStringValue("LocalDeviceShipOutCountry");
                if (string.IsNullOrWhiteSpace(LocalDeviceShipOutCountry))
                {
                    LocalDeviceShipOutCountry = string.Empty;
                    JObject ssnInfo = await Win32Utils.ApiUtils.AscGetSsnInfo(CurrentDeviceSN);
                    LocalDeviceShipOutCountry = ssnInfo.Value<JArray>("DATA_1").ElementAt(0).Value<string>("SO_SHIP_TO_COUNTRY");
                    Win32Utils.MiscUtils.SetLocalSettingValue("LocalDeviceShipOutCountry", LocalDeviceShipOutCountry);
                    WriteDebugLog("Get Local device shipout: " + LocalDeviceShipOutCountry);
                }
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex, "Get Local device shipout");
            }
        }
        public async Task CheckLocalDevice()
        {
            try
            {
                WriteDebugLog("Begin to checkLocal device");
                CurrentDeviceModel = MiscUtils.GetModel();
                CurrentDeviceOsVersion = MiscUtils.GetWinVersion();
                CurrentDeviceBiosVersion = MiscUtils.GetBiosVersion();
                CurrentUwpVersion = Win32Utils.MiscUtils.GetUwpVersion();

                // The version string read here only goes into the log line below.
                var aoccVersion = MiscUtils.GetASCIVersionByRegistry(DeviceStatus);

                WriteLog(CurrentDeviceModel + ", " + CurrentDeviceOsVersion + ", " + CurrentDeviceBiosVersion + ", " + CurrentUwpVersion + ", " + aoccVersion);

                CurrentDeviceIsASUS = MiscUtils.IsASUSDevice();
                Win32Utils.MiscUtils.SetLocalSettingValue("IsASUSDevice", CurrentDeviceIsASUS);
                bool isInvalidSn;
                var sn = MiscUtils.GetLocalSn(DeviceStatus, out isInvalidSn);
                // A serial number flagged invalid is still kept when it contains a run of 15
                // digits anywhere, since the pattern is not anchored. For example,
                // "X123456789012345Y" is kept, while "12345" becomes empty.
                if (isInvalidSn)
                {
                    if (!string.IsNullOrWhiteSpace(sn) && Regex.IsMatch(sn, "[0-9]{15}"))
                    {
                        this.CurrentDeviceSN = sn;
                    }
                    else
                    {
                        this.CurrentDeviceSN = string.Empty;
                    }
                }
                else
                {
                    this.CurrentDeviceSN = sn;
                }

                // The network checks run only when MiscUtils.IsASUSDevice returned true and a
                // serial number was kept. They run one after another, registration first.
                if (CurrentDeviceIsASUS && !string.IsNullOrWhiteSpace(CurrentDeviceSN))
                {
                    await CheckLocalDeviceRegistered();
                    await CheckLocalDeviceShipOutCountry();
                }

            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex, "CheckLocalDevice Error");
            }
        }
        #endregion

        #region Helper methods

        /// <summary>
        /// Starts an asynchronous download of the image at url. The handlers are attached before
        /// EndInit so that neither completion nor failure is missed. A null or malformed url throws
        /// here and is only logged, with no retry.
        /// </summary>
        private void _GetUserImage(string url)
        {
            try
            {
                // Get user image from abstract
                Uri getUri = new Uri(url.Trim());
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.DownloadFailed += Image_DownloadFailed;
                bitmap.DownloadCompleted += Image_DownloadCompleted;
                bitmap.UriSource = getUri;
                bitmap.EndInit();
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex);
            }
        }

        /// <summary>
        /// Unhooks both handlers so this bitmap reports to the model only once, then publishes it
        /// as UserImage and restores the retry budget.
        /// </summary>
        private void Image_DownloadCompleted(object sender, EventArgs e)
        {
            BitmapImage image = (BitmapImage)sender;
            image.DownloadCompleted -= Image_DownloadCompleted;
            image.DownloadFailed -= Image_DownloadFailed;
            this.UserImage = image;
            UserImageDownRetry = GET_USER_IMAGE_RETRY;
        }

        /// <summary>
        /// Each failure starts a fresh download of UserImageUrl while attempts remain. Starting
        /// from 3, the failures seen at 3, 2 and 1 each retry; the fourth finds 0, resets the count
        /// to 3 and stops, so at most three re-downloads follow the first attempt.
        /// </summary>
        private void Image_DownloadFailed(object sender, System.Windows.Media.ExceptionEventArgs e)
        {
            if (UserImageDownRetry > 0)
            {
                _GetUserImage(this.UserImageUrl);
                UserImageDownRetry--;
            }
            else
            {
                UserImageDownRetry = GET_USER_IMAGE_RETRY;
            }
        }

        /// <summary>
        /// The log helpers prefix the caller with ClassName, so a call from Initial is tagged
        /// "PluginModel.Initial" together with its line number.
        /// </summary>
        private static void WriteDebugLog(string message, [CallerMemberName] string caller = "", [CallerLineNumber] int line = -1)
        {
            MiscUtils.WriteAccountDebugLog(message, ClassName + "." + caller, line);
        }

        private static void WriteExceptionLog(Exception ex, string prefix = "", [CallerMemberName] string caller = "", [CallerLineNumber] int line = -1)
        {
            MiscUtils.WriteAccountExceptionLog(ex, prefix, ClassName + "." + caller, line);
        }

        private static void WriteLog(string message, [CallerMemberName] string caller = "", [CallerLineNumber] int line = -1)
        {
            MiscUtils.WriteAccountLog(message, ClassName + "." + caller, line);
        }

        private static void WriteStackTraceLog(string message, StackTrace stackTrace, [CallerMemberName] string caller = "")
        {
            string frames = string.Empty;
            foreach (StackFrame frame in stackTrace.GetFrames())
            {
                frames = frames + frame.GetMethod().Name + "," + frame.GetFileName() + ":" + frame.GetFileLineNumber().ToString() + "\n";
            }
            MiscUtils.WriteAccountDebugLog(message + " at \n" + frames, ClassName + "." + caller);
        }
        #endregion

        #region Account Center Page Param
        public const string IS_IN_S_MODE = "1";
        public const string DEVICE_STATUS_ASUS_NEW = "BRIVERIA2018";
        public const string DEVICE_STATUS_ASUS_OLD = "BRIVERIA1000";
        public const string DEVICE_STATUS_MB = "MB";
        public const string DEVICE_STATUE_0100 = "BRIVERIA0100";

        public event Action<bool, bool> EventProductsRefresh;
        public event Action<bool, bool> EventUserProfileRefresh;

        /// <summary>
        /// Feedback form state. ResetFeedbackText(false) sets the form fields back to their
        /// starting values and fills the email from the profile.
        /// </summary>
        public List<int> FeedbackIds = new List<int>();
        public int FeedbackStar = 0;
        public int FeedbackQuestionTypeIndex = 0;
        public string FeedbackCaseType = string.Empty;
        public string FeedbackCaseData = string.Empty;
        public string FeedbackDeviceInfoEmail = string.Empty;
        public bool FeedbackPPChecked = false;

        // device lines of FeedbackHubControl (its DataContext is this model), set by ResetFeedbackText
        private string _FeedbackDeviceInfoModel = string.Empty;
        public string FeedbackDeviceInfoModel
        {
            get { return _FeedbackDeviceInfoModel; }
            set
            {
                _FeedbackDeviceInfoModel = value;
                NotifyPropertyChanged("FeedbackDeviceInfoModel");
            }
        }

        private string _FeedbackDeviceInfoOsVersion = string.Empty;
        public string FeedbackDeviceInfoOsVersion
        {
            get { return _FeedbackDeviceInfoOsVersion; }
            set
            {
                _FeedbackDeviceInfoOsVersion = value;
                NotifyPropertyChanged("FeedbackDeviceInfoOsVersion");
            }
        }

        // a property: UserCenterPageV3's services menu binds to it
        private ObservableCollection<ViewModel.ViewModelBase.ComboBoxItemInfo> _ServiceList;
        public ObservableCollection<ViewModel.ViewModelBase.ComboBoxItemInfo> ServiceList
        {
            // Created on the first read and never replaced, so bindings always get a non-null
            // collection; there is no setter.
            get { return _ServiceList ?? (_ServiceList = new ObservableCollection<ViewModel.ViewModelBase.ComboBoxItemInfo>()); }
        }

        private string _CenterAccountNameText = string.Empty;
        public string CenterAccountNameText
        {
            get { return _CenterAccountNameText; }
            set
            {
                _CenterAccountNameText = value;
                NotifyPropertyChanged("CenterAccountNameText");
            }
        }

        private string _CenterAccountText = string.Empty;
        public string CenterAccountText
        {
            get { return _CenterAccountText; }
            set
            {
                _CenterAccountText = value;
                NotifyPropertyChanged("CenterAccountText");
            }
        }

        private string _CenterRegionText = string.Empty;
        public string CenterRegionText
        {
            get { return _CenterRegionText; }
            set
            {
                _CenterRegionText = value;
                NotifyPropertyChanged("CenterRegionText");
            }
        }

        private string _CenterAddProductContent = string.Empty;
        public string CenterAddProductContent
        {
            get { return _CenterAddProductContent; }
            set
            {
                _CenterAddProductContent = value;
                NotifyPropertyChanged("CenterAddProductContent");
            }
        }

        private double _CenterProductItemWidth = 220;
        public double CenterProductItemWidth
        {
            get { return _CenterProductItemWidth; }
            set
            {
                _CenterProductItemWidth = value;
                NotifyPropertyChanged("CenterProductItemWidth");
            }
        }

        private bool _ShowRefreshProductsIcon = false;
        public bool ShowRefreshProductsIcon
        {
            get { return _ShowRefreshProductsIcon; }
            set
            {
                _ShowRefreshProductsIcon = value;
                NotifyPropertyChanged("ShowRefreshProductsIcon");
            }
        }

        public string selectedWarrantyProductId = string.Empty;
        // The warranty page's starting views, set before it opens. Kept boxed, so the model's fields name no WPF value type.
        private object _WarrantyHasWarrantyViewVisible, _WarrantyNoWarrantyViewVisible, _WarrantyBuyWarrantyViewVisible;
        /// <summary>
        /// A value that has not been set reads as Collapsed. These setters raise no
        /// PropertyChanged, so the values must be in place before the warranty page reads them.
        /// </summary>
        public Visibility WarrantyHasWarrantyViewVisible
        {
            get { return _WarrantyHasWarrantyViewVisible == null ? Visibility.Collapsed : (Visibility)_WarrantyHasWarrantyViewVisible; }
            set { _WarrantyHasWarrantyViewVisible = value; }
        }
        public Visibility WarrantyNoWarrantyViewVisible
        {
            get { return _WarrantyNoWarrantyViewVisible == null ? Visibility.Collapsed : (Visibility)_WarrantyNoWarrantyViewVisible; }
            set { _WarrantyNoWarrantyViewVisible = value; }
        }
        public Visibility WarrantyBuyWarrantyViewVisible
        {
            get { return _WarrantyBuyWarrantyViewVisible == null ? Visibility.Collapsed : (Visibility)_WarrantyBuyWarrantyViewVisible; }
            set { _WarrantyBuyWarrantyViewVisible = value; }
        }

        public object GetDynamicMember(string key)
        {
            return LanguageManager.GetDynamicMember(key);
        }

        public void ChangeLanguage(string languageCode)
        {
            try
            {
                WriteLog(CurrentBcp47Code + " => " + languageCode);
                // Saving the code first lets Initial restore it on the next start.
                Win32Utils.MiscUtils.SetLocalSettingValue("PluginLanguageCode", languageCode);
                // Right-to-left applies when the culture name of the region that RegionCode
                // reports for CurrentLanguage is one of these four.
                FlowDirectionR2L = new List<string>{
                    "ar-EG",
                    "ar-AE",
                    "ar-SA",
                    "he-IL"
                }.Contains(BriveriaApi.Params.CountryParams.RegionCode.GetRegionFromCode(BriveriaApi.Params.CountryParams.RegionCode.CurrentLanguage).CultureInfoName);

                CurrentBcp47Code = languageCode;
                // The callback passes ModifyAppName the new dictionary value, whether the current
                // region is "zh-Hans-CN", and the flow direction computed above.
                LanguageManager.SetLanguageDictionary(languageCode, (v) => LanguageManager.ModifyAppName(v, BriveriaApi.Params.CountryParams.RegionCode.Current == "zh-Hans-CN", FlowDirectionR2L));
                PluginDisplayName = LanguageManager.GetDynamicMember("PluginName");
                // Empty when no current region is set; otherwise the region's three-letter country
                // code.
                SsoTicketRegion = BriveriaApi.Params.CountryParams.RegionCode.CurrentRegion == null ? "" : BriveriaApi.Params.CountryParams.RegionCode.CurrentRegion.ISO3CountryCode;
            }
            catch (Exception ex)
            {
                // A failure part-way through keeps whichever of these fields were already updated.
                WriteExceptionLog(ex);
            }
        }

        /// <summary>
        /// With changeStaticOnly true, only the two device lines are rebuilt, in the current
        /// language. With false, the form fields are also set back to their starting values, the
        /// case type to "NOT_SELECTED" and the email to the profile's address.
        /// </summary>
        public void ResetFeedbackText(bool changeStaticOnly)
        {
            FeedbackDeviceInfoModel = LanguageManager.GetDynamicMember("CenterMyProduct") + " : " + CurrentDeviceModel;
            FeedbackDeviceInfoOsVersion = "OS : " + CurrentDeviceOsVersion;

            if (!changeStaticOnly)
            {
                FeedbackStar = 0;
                FeedbackDeviceInfoEmail = UserProfileData.EMail;
                FeedbackCaseType = "NOT_SELECTED";
                FeedbackQuestionTypeIndex = 0;
                FeedbackCaseData = string.Empty;
                FeedbackPPChecked = false;
            }
        }
        #endregion

        #region MyASUS AppStore Param
        private bool _EShopLoading = false;
        public bool EShopLoading
        {
            get
            {
                return _EShopLoading;
            }
            set
            {
                // Notifies only on a real change.
                if (_EShopLoading != value)
                {
                    _EShopLoading = value;
                    NotifyPropertyChanged("EShopLoading");
                }
            }
        }

        public JObject EShopReceivedData = null;
        private bool EshopNoShopBISent = false;

        /// <summary>
        /// When the device qualifies, it asks the host for store data and shows loading until
        /// EshopCommandResultHandler replies. Otherwise it clears loading and sends a no-support BI
        /// event.
        /// </summary>
        public void EshopInit()
        {
            WriteDebugLog("Now to Init Eshop");
            try
            {
                if ((DeviceStatus == DEVICE_STATUS_ASUS_NEW && SMode == "0") || DeviceStatus == DEVICE_STATUS_ASUS_OLD)
                {
                    JObject commandAppDealsJson = new JObject
                    {
                        { "Command", "GetStoreRecommendedApp4EShop"},
                        { "Region", WebApiRegion == "CN" ? "CHN" : "TWN" },
                    };
                    Plugin.EventRequestPluginDataForChild("MainWindow:Promotion:AppDeals", commandAppDealsJson.ToString(), EshopCommandResultHandler);
                    EShopLoading = true;
                }
                else
                {
                    // The no-support BI event is sent at most once per model instance, however
                    // often EshopInit runs.
                    if (!EshopNoShopBISent)
                    {
                        WriteLog("No AppDeals, use default eshop");
                        Plugin.BISendEventForChild(BI_SUBJECTS.MYASUS_APPSTORE, "NoSupport",
                                                    BI_BEHAVIOR.ErrorLog, BI_PAGES.MYASUS_APPSTORE_HOME, "3");
                        EshopNoShopBISent = true;
                    }
                    EShopLoading = false;
                }
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex, "Send EShop command");
            }
        }

        /// <summary>
        /// A reply whose Status is "OK" replaces EShopReceivedData with the whole parsed object.
        /// Any other Status sends a failure BI event and keeps the previous data, and an empty
        /// reply or one with no Status changes nothing. In each of these cases loading is then
        /// turned off.
        /// </summary>
        private void EshopCommandResultHandler(int dataFromID, string receiveData)
        {
            try
            {
                JObject jsonReceiveData = string.IsNullOrWhiteSpace(receiveData) ? null : JObject.Parse(receiveData);
                if (jsonReceiveData != null && jsonReceiveData.ContainsKey("Status"))
                {
                    if (jsonReceiveData.Value<string>("Status") != "OK")
                    {
                        Plugin.BISendEventForChild(BI_SUBJECTS.MYASUS_APPSTORE, "DatGetFail",
                                                    BI_BEHAVIOR.ErrorLog, BI_PAGES.MYASUS_APPSTORE_HOME, "3");
                    }
                    else
                    {
                        EShopReceivedData = jsonReceiveData;
                    }
                }
                EShopLoading = false;
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex);
            }
        }
        #endregion
    }

    /// <summary>
    /// Describes one navigation request: its source as one of the NAVIGATION_SOURCE_ values, the
    /// relative path with its key-value parameters, the path as first given, and a list of page
    /// names in HandledPages.
    /// </summary>
    public class NavigationParameter
    {
        public const string URI_SOURCE_BASE_PATH = "UserCenter";
        public const string PATH_SOURCE_BASE_PATH = "UserCenterRoot";

        public const string NAVIGATION_SOURCE_NONE = "NONE";
        public const string NAVIGATION_SOURCE_CLICK = "Click";
        public const string NAVIGATION_SOURCE_PATH_MYSELF = "Myself";
        public const string NAVIGATION_SOURCE_PATH_OTHER = "OtherPlugin";
        public const string NAVIGATION_SOURCE_URI = "URI";
        // Last Status of Plugin Good for Current Page
        public int ReadyPluginStatus = PluginStatusDefines.OwnCheckDone;
        public string NavigationSource = NAVIGATION_SOURCE_NONE;
        public string RelativePath = string.Empty;
        public Dictionary<string, string> Parameters = new Dictionary<string, string>();
        public string OriginalNavigationPath = string.Empty;
        public List<string> HandledPages = new List<string>();

    }
}
