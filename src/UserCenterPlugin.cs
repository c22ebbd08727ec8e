/*
 * Implements the exported plugin object that exchanges JSON command objects with the surrounding
 * application and with other plugins, all sharing one UserCenterPluginModel. Incoming commands
 * arrive through GetPluginData, SetPluginData and ReceivePluginDataCallback: account,
 * device-registration and region commands are answered here, and anything else is forwarded to the
 * UserCenterRootV3 singleton on the UI dispatcher. Login-manager events fill the model, cache the
 * profile, avatar and products under a per-user folder, and queue server refreshes through the
 * model's AsyncTaskManager. Changes to the model's status and profile properties come back through
 * PropertyChanged and are pushed to subscriber plugins. Outgoing data and UI requests leave
 * through the EventRequestPluginData and EventRequestPluginUI events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;
using System.ComponentModel.Composition;
using BRIVERIAPluginInterface;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Net;

using UserCenter.Utils;
using System.IO.Compression;
using System.Windows;
using BriveriaApi;
using BriveriaApi.Utils.BasicParameter;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using UserDataCacheHelper = BriveriaApi.Utils.UserDataCacheHelper;

using System.Windows.Media;
using Briveria.Custom;

namespace UserCenter
{
    /// <summary>
    /// MEF finds this class through the Export attribute and exposes it only as the plugin
    /// interface type. It builds the object with the parameterless constructor, which is the only
    /// one declared.
    /// </summary>
    [Export(typeof(IASUSPlugin))]
    public class UserCenterPlugin : IASUSPlugin
    {
        private const string ClassName = "Plugin";

        /// <summary>
        /// Stays -1 until SetPluginID stores the identifier assigned by the caller. Every outgoing
        /// request uses this value as its sender ID, so messages sent before that call carry -1.
        /// </summary>
        public int PluginId = -1;

        /// <summary>
        /// SsoInitialUser sets this to true at the end of each of its three outcomes: region
        /// mismatch, existing login, or no valid account. Nothing in this class sets it back to
        /// false.
        /// </summary>
        public bool SsoAccountInitialized;

        /*************************************************
        *            Constructor and properties          *
        **************************************************/

        public UserCenterPlugin()
        {
            // The model is fetched before the callback table exists. That is harmless because
            // PluginModel_PropertyChanged is only subscribed later, in Initial, so no model event
            // can reach it while PluginCallbacks is still null.
            PluginModel = UserCenterPluginModel.GetInstance(this);
            InitChildPlugins();
            // Only two keys are created, one per kind of data a subscriber can register for.
            // HandleRegisterDataChangeEvent accepts no other RegisteredData values, so indexing
            // PluginCallbacks with either constant never misses.
            PluginCallbacks = new Dictionary<string, List<PluginCallback>>();
            PluginCallbacks.Add(REGISTER_DATA_USERPROFILE, new List<PluginCallback>());
            PluginCallbacks.Add(REGISTER_DATA_PRODUCTS, new List<PluginCallback>());
        }
        UserCenterPluginModel PluginModel;
        /// <summary>
        /// Taken both when a registration is added and while a list is enumerated to notify
        /// subscribers. This keeps an incoming registration from modifying a list that a
        /// notification loop is walking.
        /// </summary>
        object m_PluginCallbacksLocker = new object();
        /// <summary>
        /// REGISTER_DATA_COMMAND is the incoming command name that creates a subscription. The next
        /// two strings are both the accepted RegisteredData values and the keys of PluginCallbacks.
        /// </summary>
        const string REGISTER_DATA_COMMAND = "RegisterDataChangeEvent";
        const string REGISTER_DATA_USERPROFILE = "RegisterUserProfileChange";
        const string REGISTER_DATA_PRODUCTS = "RegisterUserProductsChange";
        Dictionary<string, List<PluginCallback>> PluginCallbacks;

        /// <summary>
        /// Turns model property changes into outgoing notifications. A PluginStatus change is
        /// matched against single status values. A UserProfileData change goes to every profile
        /// subscriber. A change of UserProfileCusIdTicket goes only to subscribers that asked for
        /// those fields. Any other property name is only logged.
        /// </summary>
        private void PluginModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            WriteDebugLog($"{e.PropertyName} changed");

            if (e.PropertyName == nameof(PluginModel.PluginStatus))
            {
                // The status is logged in hexadecimal before the switch. Values that match none of
                // the single cases fall through to the default branch.
                WriteLog($"PS = 0x{PluginModel.PluginStatus:X}");
                switch (PluginModel.PluginStatus)
                {
                    // A login or logout runs the profile path first, then the products path.
                    // NotifyProductsChanged sends every product subscriber the current raw product
                    // list, which is empty right after Logout.
                    case UserCenterPluginStatus.LoginStatusChanged:
                        {
                            NotifyUserProfileChanged(null);
                            NotifyProductsChanged();
                        }
                        break;
                    case UserCenterPluginStatus.Closed:
                        {
                            // Unsubscribing on Closed stops any later model change from reaching
                            // this plugin. Current_Exit sets Closing and then Closed, so both
                            // statuses are observed before the handler detaches.
                            PluginModel.PropertyChanged -= PluginModel_PropertyChanged;
                        }
                        break;
                    case UserCenterPluginStatus.Loaded:
                        {

                        }
                        break;
                    case UserCenterPluginStatus.Running:
                        {

                        }
                        break;
                    case UserCenterPluginStatus.Closing:
                        {

                        }
                        break;
                    // The else-if chain stops at the first flag found. When one change carries
                    // both a profile flag and a products flag, only the profile branch runs. The
                    // two profile flags are checked before the two products flags.
                    default:
                        {
                            // 多个动作同时发生，只能判断特定情况
                            if (PluginModel.CheckSpecificPluginStatusChange(UserCenterPluginStatus.LocalProfileSynced))
                            {
                                NotifyUserProfileChanged(null);
                            }
                            else if (PluginModel.CheckSpecificPluginStatusChange(UserCenterPluginStatus.ProfileSynced))
                            {
                                NotifyUserProfileChanged(null);
                            }
                            else if (PluginModel.CheckSpecificPluginStatusChange(UserCenterPluginStatus.LocalProductsSynced))
                            {
                                NotifyProductsChanged();
                            }
                            else if (PluginModel.CheckSpecificPluginStatusChange(UserCenterPluginStatus.ProductsSynced))
                            {
                                NotifyProductsChanged();
                            }
                        }
                        break;
                }
                WriteLog("Out");
            }
            else if (e.PropertyName == nameof(PluginModel.UserProfileData))
            {
                // Every profile subscriber gets a freshly built message, including the optional
                // fields it asked for. The lock is held for the whole loop, so registrations
                // arriving meanwhile wait until all sends have been requested.
                lock (m_PluginCallbacksLocker)
                {
                    foreach (var callback in PluginCallbacks[REGISTER_DATA_USERPROFILE])
                    {
                        SendUserProfileChanged(callback);
                    }
                }
            }
            else if (e.PropertyName == nameof(PluginModel.UserProfileCusIdTicket))
            {
                // Monitor locks in C# are re-entrant, so taking the same locker a second time on
                // this thread does not block. Only the outer acquisition decides when other
                // threads wait.
                lock (m_PluginCallbacksLocker)
                {
                    lock (m_PluginCallbacksLocker)
                    {
                        foreach (var callback in PluginCallbacks[REGISTER_DATA_USERPROFILE])
                        {
                            // Subscribers registered without IncludeExtraData hold string.Empty,
                            // which contains neither name, so they are not sent this change. A
                            // null ExtraData is skipped before Contains is reached.
                            if (callback.ExtraData != null)
                            {
                                if (callback.ExtraData.Contains("CusId") || callback.ExtraData.Contains("Ticket"))
                                {
                                    SendUserProfileChanged(callback);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Raised by UIThemeChangeCallback and LanguageChangeCallback so that code inside this
        /// plugin can react after the model already holds the new theme or language.
        /// </summary>
        public event EventHandlerThemeChanged EventThemeChanged;
        public event EventHandlerLanguageChanged EventLanguageChanged;

        /*************************************************
        *               IASUSPlugin Members              *
        **************************************************/
        #region IASUSPlugin Members
        private void Current_Exit(object sender, ExitEventArgs e)
        {
            // Closing is set before Closed so that observers see shutdown begin before the Closed
            // case unsubscribes the property handler.
            PluginModel.SetPluginStatus(UserCenterPluginStatus.Closing);
            PluginModel.SetPluginStatus(UserCenterPluginStatus.Closed);
        }

        /// <summary>
        /// Outgoing data and UI requests are raised through RequestPluginDataInternal and
        /// RequestPluginUIInternal, which use null-conditional invocation. If nothing is
        /// subscribed, a request is silently dropped.
        /// </summary>
        public event EventHandlerReceivePluginData EventReceivePluginData;
        public event EventHandlerRequestPluginData EventRequestPluginData;
        public event EventHandlerReceivePluginUI EventReceivePluginUI;
        public event EventHandlerRequestPluginUI EventRequestPluginUI;
        public event EventHandlerLoadingPageShow EventAppLoadingPageShow;
        /// <summary>
        /// Returns a GetChildPluginPath command object whose Parameters array is empty, so this
        /// plugin reports no child plugin paths.
        /// </summary>
        public JObject GetChildPluginPath()
        {
            JObject getPluginCOMMPath = new JObject();
            getPluginCOMMPath.Add("Command", "GetChildPluginPath");
            getPluginCOMMPath.Add("Version", "1.0.0.0");
            JArray arrayArgument = new JArray();
            getPluginCOMMPath.Add("Parameters", arrayArgument);
            return getPluginCOMMPath;
        }

        /*************************************************
        *                   IASUSPlugin                  *
        *                garteDorOnly              *
        **************************************************/
        public JObject GetPluginData(int senderID, JObject jsonRequest)
        {
            // Starts as an empty object. The SetCustomData/GetCustomData branch and the
            // RegisterDataChangeEvent branch never replace it, so those callers receive an empty
            // JObject.
            JObject responseObject = new JObject();

            // log
            try
            {
                // Logging failures are swallowed so that an unusual request shape cannot stop the
                // dispatch below.
                WriteLog($"Receive <{jsonRequest.Value<string>("Command")}> From {senderID}");
            }
            catch (Exception) { }

            // The response is the request object itself, changed in place. Command is kept, except
            // in the GetDeviceSnById branch, and Parameters is replaced, so the caller's own
            // JObject is changed too.
            JObject data = jsonRequest;
            var command = data.Value<string>("Command");
            // arg0 is null when Parameters is missing or empty. A first element that is not a JSON
            // object makes the cast throw. Branches that read arg0 directly need at least one
            // object parameter.
            JArray args = data.ContainsKey("Parameters") ? data.Value<JArray>("Parameters") : null;
            JObject arg0 = args == null ? null : args.Count > 0 ? (JObject)args[0] : null;
            if (command == "GetUserProfile")
            {
                // CusId and Ticket are taken from the UserProfile JObject rather than from
                // UserProfileData. A missing key becomes an empty string, so a caller that is not
                // signed in still gets both properties.
                JObject userProfile = PluginModel.UserProfileData.ToJObject();

                var cusId = PluginModel.UserProfile.ContainsKey("CusId") ? PluginModel.UserProfile.Value<string>("CusId") : string.Empty;
                var ticket = PluginModel.UserProfile.ContainsKey("Ticket") ? PluginModel.UserProfile.Value<string>("Ticket") : string.Empty;
                userProfile.Add(new JProperty("CusId", cusId));
                userProfile.Add(new JProperty("Ticket", ticket));

                JArray gotParameter = new JArray { userProfile };
                data["Parameters"] = gotParameter;

                responseObject = data;
            }
            else if (command == "GetDeviceSnById")
            {
                // No lookup is made. The device category and id are echoed back with empty
                // DeviceSn and Message, and the command is renamed with a Result suffix.
                var deviceCategory = arg0.Value<string>("DeviceCategory");
                var deviceId = arg0.Value<string>("DeviceId");

                JObject message = new JObject()
                {
                    { "DeviceCategory", deviceCategory },
                    { "DeviceId", deviceId },
                    { "DeviceSn", string.Empty },
                    { "Message", string.Empty }
                };

                data["Command"] = "GetDeviceSnByIdResult";
                JArray gotParameter = new JArray { message };
                data["Parameters"] = gotParameter;

                responseObject = data;
            }
            else if (command == "GetDeviceWarrantyEnd")
            {
                // A blank SerialNo means the local device. If the model has no local serial yet,
                // CheckLocalDevice is awaited synchronously first, which blocks this call until it
                // finishes.
                var serialNo = arg0.Value<string>("SerialNo");
                if (string.IsNullOrWhiteSpace(serialNo))
                {
                    if (string.IsNullOrWhiteSpace(PluginModel.CurrentDeviceSN))
                    {
                        PluginModel.CheckLocalDevice().Wait();
                    }
                    serialNo = PluginModel.CurrentDeviceSN;
                }

                JObject message = new JObject()
                {
                    { "SerialNo", serialNo },
                    { "WarrantyEnd", string.Empty }
                };

                try
                {
                    // The warranty request is waited on synchronously. Only a RanToCompletion
                    // result is read; a faulted task throws from Wait into the catch below, and
                    // WarrantyEnd stays empty.
                    var getProductServiceTask = Utils.ExtendedWarrantyUtilsV4.GetProductServiceByS4(serialNo);
                    getProductServiceTask.Wait();
                    if (getProductServiceTask.Status == TaskStatus.RanToCompletion)
                    {
                        var keyValuePair = getProductServiceTask.Result;
                        JObject productService = (JObject)keyValuePair.Value["productService"];
                        // The greedy regex removes everything from the first '(' to the last ')',
                        // then Trim drops the spaces left over. For example, "end (a) x (b)"
                        // becomes "end".
                        var warrantyEnd = System.Text.RegularExpressions.Regex.Replace(productService.Value<string>("warrantyEnd"), @"\(.*\)", "").Trim();
                        message["WarrantyEnd"] = warrantyEnd;
                    }
                    else
                    {
                        WriteLog("GetProductServiceByS4 task not RanToCompletion");
                    }
                }
                catch (Exception ex)
                {
                    // Any failure leaves WarrantyEnd as an empty string, and the response is still
                    // returned. This includes a missing productService object or a missing
                    // warrantyEnd value.
                    WriteExceptionLog(ex);
                }

                JArray gotParameter = new JArray { message };
                data["Parameters"] = gotParameter;

                responseObject = data;
            }
            else if (command == "GetRegisteredDevice")
            {
                JArray productArray = new JArray();
                // Unlike the other branches, Parameters becomes the product array itself, not an
                // array wrapping one object. It holds one entry per item in PluginModel.Products,
                // and the array is empty when no products are loaded.
                foreach (ProductInfoItemExtended item in PluginModel.Products)
                {
                    JObject product = new JObject();
                    product.Add("SerialNo", item.SerialNo);
                    product.Add("ProductHashID", item.ProductHashID);
                    product.Add("Model", item.Model);
                    product.Add("Type", item.Type);
                    product.Add("ProductMarketName", item.ProductMarketName);
                    product.Add("parentLevel2Name", item.parentLevel2Name);
                    product.Add("PurchaseDate", item.PurchaseDate);
                    product.Add("RegisterDate", item.RegisterDate);
                    product.Add("ProductImgFilePath", item.ProductImgFilePath);
                    product.Add("ProductImgsmallFilePath", item.ProductImgsmallFilePath);
                    productArray.Add(product);
                }

                data["Parameters"] = productArray;
                responseObject = data;
            }
            else if (command == "GetDeviceRegistryStatus")
            {
                // Replies with ResiterStatus 0 for the two excluded device kinds, when no one is
                // signed in, and when the status is unknown. It replies 1 for unregistered, 2 for
                // registered to this account, 3 for registered to another account, and 4 for
                // registered but not yet matched to an account. The caller's first parameter
                // object is reused and extended.
                var param = arg0 ?? new JObject();
                // For the two device-status values tested here, Sn is blanked and status 0 is
                // returned without any server lookup.
                if (PluginModel.DeviceStatus == "NonBRIVERIA" || PluginModel.DeviceStatus == "MB")
                {
                    if (param.ContainsKey("Sn"))
                    {
                        param["Sn"] = "";
                    }
                    else
                    {
                        param.Add("Sn", "");
                    }

                    param.Add("ResiterStatus", 0);
                }
                else
                {
                    // A missing or blank Sn is replaced with the local device serial, so an empty
                    // request asks about this machine.
                    if (!param.ContainsKey("Sn") || string.IsNullOrWhiteSpace(param.Value<string>("Sn")))
                    {
                        if (string.IsNullOrWhiteSpace(PluginModel.CurrentDeviceSN))
                        {
                            PluginModel.CheckLocalDevice().Wait();
                        }

                        if (param.ContainsKey("Sn"))
                        {
                            param["Sn"] = PluginModel.CurrentDeviceSN;
                        }
                        else
                        {
                            param.Add("Sn", PluginModel.CurrentDeviceSN);
                        }
                    }

                    string sn = param.Value<string>("Sn");
                    UserCenterPluginModel.DeviceRegisterStatus registeredStatus = UserCenterPluginModel.DeviceRegisterStatus.DeviceUnknown;

                    WriteLog("HasLogin = " + PluginModel.HasLogin);
                    if (PluginModel.HasLogin)
                    {
                        WriteLog($"P.sn = [{sn}], LocalSn = [{PluginModel.CurrentDeviceSN}]");
                        // The local device uses the model's cached LocalDeviceRegistered. Only
                        // DeviceUnknown triggers a blocking server check, so later requests reuse
                        // the cached answer.
                        if (sn == PluginModel.CurrentDeviceSN)
                        {
                            WriteLog("Get Local Device's registry status");
                            if (PluginModel.LocalDeviceRegistered == UserCenterPluginModel.DeviceRegisterStatus.DeviceUnknown)
                            {
                                // If the check throws, the exception is logged and
                                // registeredStatus takes whatever LocalDeviceRegistered holds
                                // afterwards, usually still DeviceUnknown, which maps to 0.
                                try
                                {
                                    PluginModel.CheckLocalDeviceRegistered().Wait();
                                }
                                catch (Exception ex)
                                {
                                    WriteExceptionLog(ex, "GetPluginData RegistryStatus");
                                }
                            }
                            else if (PluginModel.LocalDeviceRegistered == UserCenterPluginModel.DeviceRegisterStatus.DeviceRegisteredGeneral && PluginModel.HasLogin)
                            {
                                // Resolves the generic registered state against the signed-in
                                // account. IsMyDevice true gives DeviceRegistered, otherwise
                                // DeviceRegisteredOther. The result is stored back, so the next
                                // request skips this step.
                                PluginModel.LocalDeviceRegistered = PluginModel.IsMyDevice(PluginModel.CurrentDeviceSN, PluginModel.CurrentDeviceCusId)
                                    ? UserCenterPluginModel.DeviceRegisterStatus.DeviceRegistered
                                    : UserCenterPluginModel.DeviceRegisterStatus.DeviceRegisteredOther;
                            }

                            registeredStatus = PluginModel.LocalDeviceRegistered;
                        }
                        else
                        {
                            WriteLog("Get Other Device's registry status");
                            try
                            {
                                // Other serial numbers are queried on every request and are not
                                // cached. A failure leaves DeviceUnknown, which maps to
                                // ResiterStatus 0.
                                var checkTask = PluginModel.CheckDeviceRegister(sn);
                                checkTask.Wait();

                                registeredStatus = checkTask.Result;
                            }
                            catch (Exception ex)
                            {
                                WriteExceptionLog(ex, "GetPlguinData.RegistryStatus");
                            }
                        }

                        if (registeredStatus == UserCenterPluginModel.DeviceRegisterStatus.DeviceRegisteredGeneral)
                        {
                            // 已注册，由于没有绑定aoca，需要判断
                            param.Add("ResiterStatus", 4);
                        }
                        else if (registeredStatus == UserCenterPluginModel.DeviceRegisterStatus.DeviceRegisteredOther)
                        {
                            // 非正常状态，构造一组正常提示数据出来
                            param.Add("ResiterStatus", 3);
                        }
                        else if (registeredStatus == UserCenterPluginModel.DeviceRegisterStatus.DeviceRegistered)
                        {
                            // 正常状态，直接标记为已注册
                            param.Add("ResiterStatus", 2);
                        }
                        else if (registeredStatus == UserCenterPluginModel.DeviceRegisterStatus.DeviceUnregistered)
                        {
                            // Unregistered maps to 1. The four explicit branches together with the
                            // DeviceUnknown fallback cover the mapping 4, 3, 2, 1, 0 used by this
                            // command.
                            param.Add("ResiterStatus", 1);
                        }
                        else
                        {
                            // DeviceUnknown
                            param.Add("ResiterStatus", 0);
                        }
                    }
                    else
                    {
                        param.Add("ResiterStatus", 0);
                    }
                }

                JArray arrayArgument = new JArray { param };
                data["Parameters"] = arrayArgument;
                responseObject = data;
            }
            else if (command == "SetCustomData" || command == "GetCustomData")
            {
            }
            else if (command == "RegisterDeviceInBackground")
            {
                // The reply starts with ResiterStatus 0 and, once the serial is read, with the
                // placeholder result's error code and message. Callers therefore get a well-formed
                // answer when nobody is signed in or registration fails. If arg0 is null, the
                // exception is caught first and the reply has no Sn.
                JObject message = new JObject();
                message.Add("ResiterStatus", 0);
                try
                {
                    string sn = arg0.Value<string>("SN");
                    message.Add("Sn", sn);

                    // Error code -1 with the server-no-response text is the default result. It is
                    // replaced only when the registration task completes normally.
                    RegisterTaskResult taskResult = new RegisterTaskResult(sn, -1, LanguageManager.GetDynamicMember("ServerNoResponse"), UserCenterPluginModel.DeviceRegisterStatus.DeviceUnknown);
                    message.Add("ErrorCode", taskResult.ErrorCode);
                    message.Add("Message", taskResult.Message);

                    WriteLog("RPinBack HasLogin = " + PluginModel.HasLogin);
                    if (PluginModel.HasLogin)
                    {
                        WriteLog($"RPinBack P.sn = [{sn}], LocalSn = [{PluginModel.CurrentDeviceSN}]");
                        // Blocks until _RegisterDevice finishes. That method catches its own
                        // exceptions and then returns its placeholder result instead of faulting.
                        var task = _RegisterDevice(PluginModel.UserProfile.Value<string>("CusId"), sn);
                        task.Wait();
                        if (task.Status == TaskStatus.RanToCompletion)
                        {
                            taskResult = task.Result;
                        }
                        else
                        {
                            WriteLog("_RegisterDevice task not RanToCompletion");
                        }

                        // Error code 1 is the case _RegisterDevice treats as a new registration.
                        // Only then is a product refresh queued for the signed-in customer so the
                        // new device appears in the list.
                        if (taskResult.ErrorCode == 1)
                        { // 成功注册
                            RefreshUserProduct(PluginModel.UserProfile.Value<string>("CusId"));
                        }

                        message["ErrorCode"] = taskResult.ErrorCode;
                        message["Message"] = taskResult.Message;
                        // Only three statuses change the default 0. An invalid serial (code 6) or
                        // any other failure leaves DeviceUnknown, so ResiterStatus stays 0 while
                        // ErrorCode and Message carry the detail.
                        if (taskResult.StatusCode == UserCenterPluginModel.DeviceRegisterStatus.DeviceRegisteredOther)
                        {
                            message["ResiterStatus"] = 3;
                        }
                        else if (taskResult.StatusCode == UserCenterPluginModel.DeviceRegisterStatus.DeviceRegistered)
                        {
                            message["ResiterStatus"] = 2;
                        }
                        else if (taskResult.StatusCode == UserCenterPluginModel.DeviceRegisterStatus.DeviceUnregistered)
                        {
                            message["ResiterStatus"] = 1;
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteExceptionLog(ex, "handle RegisterDeviceInBackground");
                }

                data["Parameters"] = new JArray { message };
                responseObject = data;
            }
            else if (command == REGISTER_DATA_COMMAND)
            {
                // The registration is handled, and the reply stays the empty JObject created at
                // the top. When Parameters is absent, args is null and the handler's loop throws
                // inside its own catch.
                HandleRegisterDataChangeEvent(args);
            }
            else if (command == "GetSSOLoginURL")
            {
                // The URL is returned unchanged as NewUrl, so callers receive the same address
                // they sent.
                var oriUrl = arg0.Value<string>("OriginalUrl");
                JObject message = new JObject()
                {
                    { "OriginalUrl", oriUrl },
                    { "NewUrl", oriUrl }
                };
                JArray gotParameter = new JArray { message };
                data["Parameters"] = gotParameter;
                responseObject = data;
            }
            else if (command == "IgnoringBackButton")
            {
                JObject itemObject = new JObject();
                itemObject.Add("IsIgnoreBackButton", PluginModel.IgnoreBackButton);
                JArray arrayArgument = new JArray { itemObject };
                data["Parameters"] = arrayArgument;
                responseObject = data;
            }
            else
            {
                // Dispatcher.Invoke runs synchronously on the UI thread, so responseObject is
                // assigned before the method returns. The root view handles every command not
                // matched above.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    responseObject = UserCenterRootV3.GetInstance(this).GetPluginData(senderID, jsonRequest);
                });
            }

            return responseObject;
        }

        public string GetPluginDisplayName()
        {
            return PluginModel.PluginDisplayName;
        }

        public JObject GetPluginIcon(int style, int theme)
        {
            // Only style 0 with theme 0 or 1 fills in image paths. Any other style or theme
            // returns Parameters with a single empty object.
            JObject getPluginIcon = new JObject();
            getPluginIcon.Add("Command", "GetIcon");
            getPluginIcon.Add("Version", "1.0.0.0");

            JObject itemObj = new JObject();

            if (style == 0)
            {
                if (theme == 0)
                {
                    // Theme 0 falls back to the bundled images when nobody is signed in or no
                    // avatar icon path is known. Theme 1 below tests only the path, and Logout
                    // clears IconImagePath, so both fall back after sign-out.
                    if (!PluginModel.HasLogin || string.IsNullOrWhiteSpace(PluginModel.IconImagePath))
                    {
                        // The bundled images are expected in a UserCenterImages folder next to
                        // this plugin's assembly file.
                        var imgPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\UserCenterImages";
                        itemObj.Add("ImageNormalPath", Path.Combine(imgPath, "briveria_ico_user_n.png"));
                        itemObj.Add("ImageDisablePath", Path.Combine(imgPath, "briveria_ico_user_n.png"));
                        itemObj.Add("ImagePressPath", Path.Combine(imgPath, "briveria_ico_user_n.png"));
                        itemObj.Add("ImageHoverPath", Path.Combine(imgPath, "briveria_ico_user_n.png"));
                        // The normal, disabled, pressed and hover states share the _n image, and
                        // only the selected state uses the _s image.
                        itemObj.Add("ImageSelectPath", Path.Combine(imgPath, "briveria_ico_user_s.png"));
                    }
                    else
                    {
                        itemObj.Add("ImageNormalPath", PluginModel.IconImagePath);
                        itemObj.Add("ImageDisablePath", PluginModel.IconImagePath);
                        itemObj.Add("ImagePressPath", PluginModel.IconImagePath);
                        itemObj.Add("ImageHoverPath", PluginModel.IconImagePath);
                        itemObj.Add("ImageSelectPath", PluginModel.IconImagePath);
                    }
                }
                else if (theme == 1)
                {
                    if (string.IsNullOrWhiteSpace(PluginModel.IconImagePath)) {
                        var imgPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\UserCenterImages";
                        // Theme 1 uses the _s image for all five states.
                        itemObj.Add("ImageNormalPath", Path.Combine(imgPath, "briveria_ico_user_s.png"));
                        itemObj.Add("ImageDisablePath", Path.Combine(imgPath, "briveria_ico_user_s.png"));
                        itemObj.Add("ImagePressPath", Path.Combine(imgPath, "briveria_ico_user_s.png"));
                        itemObj.Add("ImageHoverPath", Path.Combine(imgPath, "briveria_ico_user_s.png"));
                        itemObj.Add("ImageSelectPath", Path.Combine(imgPath, "briveria_ico_user_s.png"));
                    } else
                    {
                        itemObj.Add("ImageNormalPath", PluginModel.IconImagePath);
                        itemObj.Add("ImageDisablePath", PluginModel.IconImagePath);
                        itemObj.Add("ImagePressPath", PluginModel.IconImagePath);
                        itemObj.Add("ImageHoverPath", PluginModel.IconImagePath);
                        itemObj.Add("ImageSelectPath", PluginModel.IconImagePath);
                    }
                }
            }

            JArray arrayArgument = new JArray { itemObj };
            getPluginIcon.Add("Parameters", arrayArgument);

            return getPluginIcon;
        }

        public int GetPluginID()
        {
            return PluginId;
        }

        public string GetPluginName()
        {
            return "UserCenterRoot";
        }

        /*************************************************
        *                   IASUSPlugin                  *
        *                garteDorOnly              *
        **************************************************/
        public object GetPluginUI(int senderID, JObject jsonRequest, EventHandlerReceivePluginUIResult resultHandler)
        {
            // Always returns the same root view singleton. The request object and the result
            // handler are not used.
            return UserCenterRootV3.GetInstance(this);
        }

        public void Initial()
        {
            // Starting is set before the handler is attached, so that first status change is not
            // forwarded. The handler is attached before PluginModel.Initial so that statuses set
            // during initialization are forwarded.
            PluginModel.SetPluginStatus(UserCenterPluginStatus.Starting);

            PluginModel.PropertyChanged += PluginModel_PropertyChanged;
            PluginModel.Initial();
        }

        public void LanguageChangeCallback(object sender, string languageCode)
        {
            try
            {
                // The old code is captured before the model is overwritten so that both values can
                // be passed to EventLanguageChanged.
                string oldBcp47Code = PluginModel.CurrentBcp47Code;
                string newBcp47Code = MiscUtils.GetFirstLanguageCode(languageCode);
                WriteLog(oldBcp47Code + " => " + newBcp47Code);

                // 直接计算正确的值，UI上绑定该变量
                PluginModel.FlowDirectionR2L = new List<string>{
                    "ar-EG",
                    "ar-AE",
                    "ar-SA",
                    "he-IL"
                }.Contains(BriveriaApi.Params.CountryParams.RegionCode.GetRegionFromCode(BriveriaApi.Params.CountryParams.RegionCode.CurrentLanguage).CultureInfoName);

                // FlowDirectionR2L, computed just above from the current region's culture name
                // rather than from languageCode, must be set before SetLanguageDictionary because
                // the app-name modifier passed there reads it.
                PluginModel.CurrentBcp47Code = newBcp47Code;
                LanguageManager.SetLanguageDictionary(languageCode, (v) => LanguageManager.ModifyAppName(v, BriveriaApi.Params.CountryParams.RegionCode.Current == "zh-Hans-CN", PluginModel.FlowDirectionR2L));
                // The display name is read after the dictionary switch so that it comes from the
                // new language.
                PluginModel.PluginDisplayName = UserCenter.Utils.LanguageManager.GetDynamicMember("PluginName");

                // Holds the current region's three-letter ISO code, or an empty string when no
                // region is known. The region-switch and login checks compare it against "CHN".
                PluginModel.SsoTicketRegion = BriveriaApi.Params.CountryParams.RegionCode.CurrentRegion == null ? "" : BriveriaApi.Params.CountryParams.RegionCode.CurrentRegion.ISO3CountryCode;

                // Raised only if every step above succeeded. An exception is logged and the event
                // is skipped.
                EventLanguageChanged?.Invoke(oldBcp47Code, newBcp47Code);
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex);
            }
        }

        public void ReceivePluginDataCallback(int dataFromID, JObject jsonReceiveData)
        {
            var command = jsonReceiveData.Value<string>("Command");
            var parameters = jsonReceiveData.ContainsKey("Parameters") ? jsonReceiveData.Value<JArray>("Parameters") : null;
            var values = parameters == null ? null : parameters.Count > 0 ? (JObject)parameters[0] : null;

            WriteLog(String.Format("Plugin.ReceivePluginDataCallback from <{0}>: {1}", dataFromID, command));

            switch (command)
            {
                case "SwitchWebApiRegion":
                    {
                        try
                        {
                            // values is null when the message has no parameters. Reading
                            // WebApiRegion then throws and is logged by the outer catch, and the
                            // region is left unchanged.
                            string webApiRegion = values.Value<string>("WebApiRegion");

                            WriteLog("SwitchWebApiRegion: " + PluginModel.WebApiRegion + " => " + webApiRegion + ", Sso: " + PluginModel.SsoTicketRegion);

                            // An empty WebApiRegion means the first switch. A worker task sets the
                            // region, initializes the shop API, takes the login-manager singleton,
                            // attaches the six login event handlers, and then runs SsoInitialUser.
                            // The handlers are attached only on this branch.
                            if (string.IsNullOrWhiteSpace(PluginModel.WebApiRegion))
                            {
                                Task ssoInitTask = Task.Run(async () =>
                                {
                                    try
                                    {
                                        // The region is stored before SsoInitialUser runs, because
                                        // that method compares WebApiRegion with the ticket region
                                        // to decide whether to sign out.
                                        PluginModel.WebApiRegion = webApiRegion;
                                        PluginModel.EshopInit();

                                        PluginModel.LoginManager = BriveriaApi.Api.MemberCenter.BriveriaSsoLoginManager.GetInstance();
                                        PluginModel.LoginManager.LoginSuccessEvent += LoginManager_LoginSuccessEvent;
                                        PluginModel.LoginManager.LoginReplaceEvent += LoginManager_LoginReplaceEvent;
                                        PluginModel.LoginManager.LogoutEvent += LoginManager_LogoutEvent;
                                        PluginModel.LoginManager.LoginFailEvent += LoginManager_LoginFailEvent;
                                        PluginModel.LoginManager.UserProfileUpdateEvent += LoginManager_UserProfileUpdateEvent;
                                        PluginModel.LoginManager.TicketRefreshedEvent += M_LoginManager_TicketRefreshedEvent;
                                        await SsoInitialUser();
                                    }
                                    catch (Exception ex)
                                    {
                                        WriteExceptionLog(ex, "In task run: Init sso user");
                                    }
                                });

                                WriteDebugLog(String.Format("Run SsoInitialUser using thread {0}", ssoInitTask.Id));
                            }
                            else if (PluginModel.WebApiRegion != webApiRegion
                                || (webApiRegion == "CN" && PluginModel.SsoTicketRegion != "CHN")
                                || (webApiRegion == "WW" && PluginModel.SsoTicketRegion == "CHN"))
                            {
                                // 如果是已经登陆，先登出
                                if (!string.IsNullOrWhiteSpace(PluginModel.WebApiRegion) && PluginModel.HasLogin)
                                {
                                    // The sign-out is started on a worker task and not awaited.
                                    // The region below is switched at once, while the login
                                    // manager's logout event later runs Logout.
                                    Task t = Task.Run(async () => {
                                        try
                                        {
                                            await PluginModel.LoginManager.Logout(PluginModel.UserProfileData.Country);
                                        }
                                        catch (Exception ex)
                                        {
                                            WriteExceptionLog(ex, "Logout by SwitchWebApiRegion");
                                        }
                                    });
                                }
                                // This branch is taken when the region changes, or when the ticket
                                // region disagrees with the requested one: CN with a ticket region
                                // other than CHN, or WW with CHN. For example, WW to WW with
                                // SsoTicketRegion CHN signs out and re-initializes the shop.
                                PluginModel.WebApiRegion = webApiRegion;
                                PluginModel.EshopInit();
                            }
                        }
                        catch (Exception ex)
                        {
                            WriteExceptionLog(ex, "Handle SwitchWebApiRegion");
                        }
                    }
                    break;
                case "QueryStopPlugin":
                    {
                        // The reply is sent straight back to MainWindow with Status OK. This
                        // plugin has no pending work that delays stopping.
                        JObject message = UserCenter.Utils.MiscUtils.CreateCommandObject("QueryStopPlugin", "1.0.0.0",
                            argName: "Status", argValue: "OK");

                        EventRequestPluginDataForChild("MainWindow", message, this.EventReceivePluginData);
                    }
                    break;
                case "StopPlugin":
                    {
                        JObject message = UserCenter.Utils.MiscUtils.CreateCommandObject("StopPlugin", "1.0.0.0",
                            argName: "Status", argValue: "OK");
                        EventRequestPluginDataForChild("MainWindow", message, this.EventReceivePluginData);
                    }
                    break;
                case "BackgroundInitial":
                    {
                        // Delegates to the model. No reply is sent for this command.
                        PluginModel.BackgroundInitial();
                    }
                    break;
                default:
                    // Unhandled commands are passed to the root view on the UI thread. Invoke
                    // blocks this caller until the root view returns.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        UserCenterRootV3.GetInstance(this).ReceivePluginDataCallback(dataFromID, jsonReceiveData);
                    });
                    break;
            }
        }

        /// <summary>
        /// Another account has replaced the current one. The raw and displayed product lists are
        /// emptied, and SsoInitialUser then reloads the new account on a worker task.
        /// </summary>
        private void LoginManager_LoginReplaceEvent(object sender, object e)
        {
            WriteLog("In");

            // 马上刷一遍

            Task t = Task.Run(async () =>
            {
                PluginModel._RawProducts.Clear();
                PluginModel.Products.Clear();
                await SsoInitialUser();
                // 这样还不够，mainwindow还得收到事件刷新，承接在LoginManager_LoginSuccessEvent中
            });
        }

        /// <summary>
        /// UI replies are handled by the root view rather than by this class.
        /// </summary>
        public void ReceivePluginUICallback(int uiFromID, object uiObject)
        {
            UserCenterRootV3.GetInstance(this).ReceivePluginUICallback(uiFromID, uiObject);
        }

        public void SetChildPlugin(System.Collections.Generic.IEnumerable<IASUSPlugin> childPlugins)
        {
            // Child plugins passed in are not stored; the call is only logged.
            WriteLog("In");

            WriteLog("Out");
        }

        public void SetPluginCOMMPath(string pluginCOMMPath)
        {
            PluginModel.PluginCOMMPath = pluginCOMMPath;
        }

        /// <summary>
        /// Uses the same command parsing as GetPluginData but returns nothing. Commands not handled
        /// here go synchronously to the root view on the UI thread.
        /// </summary>
        public void SetPluginData(int senderID, JObject jsonRequest, object obj = null)
        {
            JObject data = jsonRequest;
            var command = data.Value<string>("Command");
            JArray parameters = data.ContainsKey("Parameters") ? data.Value<JArray>("Parameters") : null;
            JObject values = parameters == null ? null : parameters.Count > 0 ? (JObject)parameters[0] : null;

            WriteLog(String.Format("Plugin.SetPluginData from <{0}>: {1}", senderID, command));

            switch (command)
            {
                case "BriveriaDeviceStatus":
                    // values may be null when Parameters is empty. HandleBriveriaDeviceStatus
                    // catches the resulting exception.
                    HandleBriveriaDeviceStatus(values);
                    break;
                case "BriveriaAdobeStatus":
                    {
                        // Status 0 stores the data string and starts a background ship-out-country
                        // check. Statuses 1, 17 and 39 clear the stored value. Any other status
                        // leaves it untouched.
                        var status = values.Value<int>("status");
                        var adobeState = values.Value<string>("data");

                        switch (status)
                        {
                            case 0: // ok
                                {
                                    PluginModel.AdobeQualified = adobeState;
                                    Task.Run(async () =>
                                    {
                                        await PluginModel.CheckLocalDeviceShipOutCountry();
                                    });
                                    
                                    break;
                                }
                            case 1:
                            case 17: // Adobe
                            case 39: // XspressPadV2
                                {
                                    PluginModel.AdobeQualified = string.Empty;
                                    break;
                                }
                            default:
                                // 其他状态下，都显示期待后台服务上线
                                break;
                        }
                    }
                    break;
                default:
                    // As in GetPluginData, unhandled commands run on the UI thread, and this call
                    // waits for them to finish.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        UserCenterRootV3.GetInstance(this).SetPluginData(senderID, jsonRequest, obj);
                    });
                    break;
            }
        }

        public void SetPluginID(int pluginID)
        {
            PluginId = pluginID;
        }

        public void SetPluginUpdateMsg(int msg)
        {
            WriteDebugLog("NA");
        }

        public void UIThemeChangeCallback(int style, int theme)
        {
            // The model is updated before the event fires, so listeners reading the model see the
            // new values. The event arguments are passed in the order style, theme.
            PluginModel.ThemeTheme = theme;
            PluginModel.ThemeStyle = style;

            EventThemeChanged?.Invoke(style, theme);
        }
        #endregion

        #region Private methods
        private void InitChildPlugins()
        {
        }

        /// <summary>
        /// SMode and the device kind are first taken from the message. They are overridden only
        /// when the provider returns non-blank values for both keys. The local device check then
        /// runs on a worker task, and this method does not wait for it.
        /// </summary>
        private void HandleBriveriaDeviceStatus(JObject param0)
        {
            try
            {
                PluginModel.SMode = param0.Value<string>("SMode");
                PluginModel.DeviceStatus = param0.Value<string>("Device");

                var smode = BriveriaApi.Utils.BBProvider.GetValue(BriveriaApi.Utils.BBProvider.KEY_DEVICE_STATUS_SMODE);
                var device = BriveriaApi.Utils.BBProvider.GetValue(BriveriaApi.Utils.BBProvider.KEY_DEVICE_STATUS);
                if (!string.IsNullOrWhiteSpace(smode) && !string.IsNullOrWhiteSpace(device))
                {
                    PluginModel.SMode = smode;
                    PluginModel.DeviceStatus = device;
                }

                WriteLog($"{PluginModel.DeviceStatus}, {PluginModel.SMode}" + ",Begin to checkLocal device using task");
                Task t = Task.Run( async () =>
                {
                    await PluginModel.CheckLocalDevice();
                });
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex, "HandleBriveriaDeviceStatus Error");
            }
        }

        /// <summary>
        /// Maps the registration API's integer reply to a status and message. 1 means newly
        /// registered, 3 means already registered to this account, 2 means registered to another
        /// account, and 6 means an invalid serial. Any other value is a general failure.
        /// LocalDeviceRegistered changes only when sn is this machine's serial.
        /// </summary>
        private async Task<RegisterTaskResult> _RegisterDevice(string cusid, string sn)
        {
            UserCenterPluginModel.DeviceRegisterStatus status = UserCenterPluginModel.DeviceRegisterStatus.DeviceUnknown;
            string cmsg = LanguageManager.GetDynamicMember("ServerNoResponse");
            int code = -1;
            RegisterTaskResult taskResult = new RegisterTaskResult(sn, code, cmsg, status);
            try
            {
                // If this call throws, taskResult stays the placeholder built above, with code -1,
                // the server-no-response text and DeviceUnknown. Callers therefore always get a
                // result object.
                code = await BriveriaApi.Api.ApiUtility.GetResults<int>(new BriveriaApi.Api.ProductRegistration.RegisterProductApi(sn, cusid, Win32Utils.MiscUtils.GetUwpVersion()));
                switch (code)
                {
                    case 2:
                        {
                            status = UserCenterPluginModel.DeviceRegisterStatus.DeviceRegisteredOther;
                            if (sn == PluginModel.CurrentDeviceSN)
                            {
                                PluginModel.LocalDeviceRegistered = status;
                            }
                            cmsg = LanguageManager.GetDynamicMember("RegisterErrorRegisted");
                            WriteLog("this device already registered by other account");
                        }
                        break;
                    case 3:
                        {
                            status = UserCenterPluginModel.DeviceRegisterStatus.DeviceRegistered;
                            if (sn == PluginModel.CurrentDeviceSN)
                            {
                                PluginModel.LocalDeviceRegistered = status;
                            }
                            cmsg = LanguageManager.GetDynamicMember("RegisterErrorRegisted");
                            WriteLog("this device already registered");
                        }
                        break;
                    case 1:
                        {
                            status = UserCenterPluginModel.DeviceRegisterStatus.DeviceRegistered;
                            if (sn == PluginModel.CurrentDeviceSN)
                            {
                                PluginModel.LocalDeviceRegistered = status;
                            }
                            cmsg = LanguageManager.GetDynamicMember("RegisterErrorSuccess");
                            WriteLog("Device registered OK");
                        }
                        break;
                    // Codes 6 and the default change only the message. The status stays
                    // DeviceUnknown, which the RegisterDeviceInBackground branch reports as
                    // ResiterStatus 0.
                    case 6:
                        {
                            cmsg = LanguageManager.GetDynamicMember("RegisterErrorInvalidSn");
                            WriteLog("Device SN Invalid");
                        }
                        break;
                    default:
                        {
                            cmsg = LanguageManager.GetDynamicMember("RegisterErrorGeneral");
                            WriteLog("Device Register Generail fail");
                        }
                        break;
                }

                // The result is rebuilt only after the switch, so the code, message and status
                // always come from the same reply.
                taskResult = new RegisterTaskResult(sn, code, cmsg, status);
            }
            catch (HttpResponseException exp)
            {
                WriteExceptionLog(exp, "RP HttpResponse");
            }
            catch (IncorrectResponseStatusException exp)
            {
                WriteExceptionLog(exp, "RP IncorrectResponseStatus");
            }
            catch (Exception exp)
            {
                WriteExceptionLog(exp, "RP exception");
            }
            
            return taskResult;
        }

        /// <summary>
        /// Each parameter object may subscribe one CommPath to profile or product changes, and
        /// unknown RegisteredData values are ignored. Nothing is deduplicated, so registering twice
        /// produces two entries and two notifications per change. An exception stops the remaining
        /// parameters.
        /// </summary>
        private void HandleRegisterDataChangeEvent(JArray parameters)
        {
            try
            {
                foreach (JObject parameter in parameters)
                {
                    var RegisteredData = parameter.Value<string>("RegisteredData");
                    if (RegisteredData == REGISTER_DATA_USERPROFILE
                        || RegisteredData == REGISTER_DATA_PRODUCTS)
                    {
                        var CommPath = parameter.Value<string>("CommPath");
                        // IncludeExtraData is one string that SendUserProfileChanged searches for
                        // CusId, Ticket and UserDataPath as substrings. For example,
                        // "CusId,Ticket" adds both fields, and the separator does not matter.
                        var callback = new PluginCallback(
                            parameter.Value<string>("Command"),
                            parameter.Value<string>("Version"),
                            CommPath,
                            parameter.ContainsKey("IncludeExtraData") ? parameter.Value<string>("IncludeExtraData") : string.Empty);

                        // A profile subscriber receives the current profile at once, before it is
                        // added to the list. Product subscribers wait for the next product change.
                        if (RegisteredData == REGISTER_DATA_USERPROFILE)
                        {
                            SendUserProfileChanged(callback);
                        }
                        lock (m_PluginCallbacksLocker)
                        {
                            PluginCallbacks[RegisteredData].Add(callback);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex, "HandlerRegisterDataChanged Error");
            }
        }

        /// <summary>
        /// Reloads the profile JObject from local user data and resolves the country code to a
        /// region name, keeping the raw code when no name is found. It saves both cache files, then
        /// sets ProfileSynced followed by Running.
        /// </summary>
        private void LoginManager_UserProfileUpdateEvent(object sender, object e)
        {
            WriteDebugLog("In");

            PluginModel.UserProfile = Win32Utils.MiscUtils.GetUserData();
            PluginModel.UserExtraData.RegionFullName = BasicParameterManager.GetInstance().GetRegionNameFromLang3(PluginModel.UserProfileData.Country);
            if (string.IsNullOrWhiteSpace(PluginModel.UserExtraData.RegionFullName))
            {
                PluginModel.UserExtraData.RegionFullName = PluginModel.UserProfileData.Country;
            }
            SaveUserProfile(PluginModel.UserProfile.Value<string>("CusId"));

            PluginModel.SetPluginStatus(UserCenterPluginStatus.ProfileSynced);
            PluginModel.SetPluginStatus(UserCenterPluginStatus.Running);
        }

        private void M_LoginManager_TicketRefreshedEvent(object sender, string ticket)
        {
            PluginModel.ModifyUserProfileCusIdTicket(null, ticket);
        }

        private void LoginManager_LoginFailEvent(object sender, Exception e)
        {
        }

        /*************************************************
       *            LoginManager event handler          *
       **************************************************/
        public void Logout()
        {
            // Clears the persisted login flag first, then resets UI-bound image and product state
            // on the dispatcher, because those collections are bound to the view. It then blanks
            // the identity and profile, refreshes the icon, and announces the change.
            Win32Utils.MiscUtils.SetLocalSettingValue("IsLogin", false);
            PluginModel.LoginSuccessDialogClosed = false;

            Application.Current.Dispatcher.Invoke(() =>
            {
                PluginModel.UserImage = PluginModel.DefaultUserImage;
                PluginModel._RawProducts.Clear();
                PluginModel.Products?.Clear();
            });

            // A device known to belong to this account or to another one is returned to the
            // generic registered state. The next login then re-resolves ownership through
            // IsMyDevice against the new account.
            if (PluginModel.LocalDeviceRegistered == UserCenterPluginModel.DeviceRegisterStatus.DeviceRegistered
                || PluginModel.LocalDeviceRegistered == UserCenterPluginModel.DeviceRegisterStatus.DeviceRegisteredOther)
            {
                PluginModel.LocalDeviceRegistered = UserCenterPluginModel.DeviceRegisterStatus.DeviceRegisteredGeneral;
            }

            // The keys are kept with empty values, so GetPluginData's GetUserProfile branch still
            // finds them and returns empty strings.
            PluginModel.UserProfile["CusId"] = string.Empty;
            PluginModel.UserProfile["Ticket"] = string.Empty;
            PluginModel.HasLogin = false;
            
            PluginModel.SetUserProfileData(new UserProfileData()); // 不清空也没事，所有用到的信息都是空的情况
            PluginModel.UserExtraData = new UserProfileExtraData();
            PluginModel.IconImagePath = string.Empty;
            
            NotifyPluginIconChanged(); // in SSO, call this only when actually refresh image, plugin need to call this API each time in case during refreshing.

            // LoginStatusChanged makes PluginModel_PropertyChanged notify subscribers. Running is
            // set straight after so that the status returns to its idle value.
            PluginModel.SetPluginStatus(UserCenterPluginStatus.LoginStatusChanged);
            PluginModel.SetPluginStatus(UserCenterPluginStatus.Running);

            // Cancel some ongoing task
            RedeemUtils.SetAutoRenewFirstCall(true);
            RedeemUtils.SetTaskSetRedeemQueryArrayInvalid();
        }

        private void LoginManager_LogoutEvent(object sender, object e)
        {
            Logout();
        }

        /// <summary>
        /// Handles a login only when both the customer id and the ticket are non-blank; otherwise
        /// nothing happens. The order is: store identity, prepare the user folder, save the
        /// profile, load the cached avatar and products, resolve device ownership, then queue the
        /// server refresh of products.
        /// </summary>
        private void LoginManager_LoginSuccessEvent(object sender, BriveriaApi.Api.MemberCenter.LoginSuccessEventArg e)
        {
            string cusid = e.CusId;
            string ticket = e.Ticket;
            // The return value is not used.
            Win32Utils.MiscUtils.GetUserData();

            WriteLog(string.Format("LoginManager_LoginSuccessEvent:{0}, hp({1})", e.NickName, e.HasPassword));
            if (!string.IsNullOrWhiteSpace(cusid) && !string.IsNullOrWhiteSpace(ticket))
            {
                Win32Utils.MiscUtils.SetLocalSettingValue("LoginedEver", true);

                PluginModel.UserProfile["CusId"] = cusid;
                PluginModel.UserProfile["Ticket"] = ticket;
                PluginModel.HasPassword = e.HasPassword;
                PluginModel.UserExtraData.HasPassword = PluginModel.HasPassword;
                PluginModel.SetUserProfileData(UserProfileData.CreateFromSso4(Win32Utils.MiscUtils.GetUserData2()));
                PluginModel.HasLogin = true;

                var userdataFolder = Win32Utils.MiscUtils.GetLocalDataPath();
                try
                {
                    // UserPath is set before the folder is checked. If creating the folder fails,
                    // the error is logged and later cache writes into it fail and log one by one.
                    string path = Path.Combine(userdataFolder, UserDataCacheHelper.GetUserDataDirectoryName(cusid));
                    PluginModel.UserPath = path;
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                }
                catch(Exception ex)
                {
                    WriteExceptionLog(ex, "Create user path");
                }
                

                // Load the full name
                PluginModel.UserExtraData.RegionFullName = BasicParameterManager.GetInstance().GetRegionNameFromLang3(PluginModel.UserProfileData.Country);
                if (string.IsNullOrWhiteSpace(PluginModel.UserExtraData.RegionFullName))
                {
                    PluginModel.UserExtraData.RegionFullName = PluginModel.UserProfileData.Country;
                }

                // Announced before the profile is saved, so subscribers are notified as soon as
                // the identity and profile data are in the model.
                PluginModel.SetPluginStatus(UserCenterPluginStatus.LoginStatusChanged);

                SaveUserProfile(cusid);

                PluginModel.SetPluginStatus(UserCenterPluginStatus.LocalProfileSynced);
                NotifyPluginIconChanged();

                // 启动时，从缓存中读取头像图片
                PluginModel.SetPluginStatus(UserCenterPluginStatus.ProfileSynced);
                LoadUserImage(cusid);
                // The avatar download runs on a worker task. The cached image loaded just above
                // stays on screen until the download replaces it.
                RefreshUserImageAsync(cusid, PluginModel.UserProfileData.Picture);

                // The cached product list is shown first. RefreshUserProduct at the end queues the
                // server fetch that later replaces it.
                LoadUserProducts(cusid);

                // Ownership can be resolved only now, after the identity is set. The same mapping
                // is used in GetPluginData and RefreshProductDone.
                if (PluginModel.LocalDeviceRegistered == UserCenterPluginModel.DeviceRegisterStatus.DeviceRegisteredGeneral)
                {
                    PluginModel.LocalDeviceRegistered = PluginModel.IsMyDevice(PluginModel.CurrentDeviceSN, PluginModel.CurrentDeviceCusId)
                        ? UserCenterPluginModel.DeviceRegisterStatus.DeviceRegistered
                        : UserCenterPluginModel.DeviceRegisterStatus.DeviceRegisteredOther;
                }

                PluginModel.SetPluginStatus(UserCenterPluginStatus.LocalProductsSynced);

                PluginModel.LoginSuccessDialogClosed = true;

                RefreshUserProduct(cusid);
                // The persisted login flag is set only after all the steps above have run.
                Win32Utils.MiscUtils.SetLocalSettingValue("IsLogin", true);
            }
        }

        /// <summary>
        /// Converts the supplied image to PNG and, only if conversion succeeded and someone is
        /// signed in, stores it as the encrypted cached avatar. It reloads the on-screen image,
        /// crops Icon.png to an ellipse, and asks MainWindow to refresh the icon.
        /// </summary>
        public void ChangeUserImage(MemoryStream jpegStream)
        {
            MemoryStream pngStream = null;

            try
            {
                MemoryStream encoderStream = new MemoryStream();
                // The decoded image is disposed by the using block. The PNG bytes stay in
                // encoderStream, which is read with ToArray below.
                using (System.Drawing.Image jpegImage = System.Drawing.Image.FromStream(jpegStream))
                {
                    jpegImage.Save(encoderStream, System.Drawing.Imaging.ImageFormat.Png);
                }
                pngStream = encoderStream;
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex, "Convert to png stream");
            }

            string cusid = PluginModel.CusId;
            if (!string.IsNullOrWhiteSpace(cusid) && pngStream != null)
            {
                byte[] imageBytes = pngStream.ToArray();
                try
                {
                    string fileName = Path.Combine(PluginModel.UserPath, UserDataCacheHelper.GetUserImageFileName(cusid));
                    UserDataCacheHelper.WriteBinaryUserData(cusid, imageBytes, fileName);
                }
                catch (Exception ex)
                {
                    WriteExceptionLog(ex, "Write user image file");
                }


                // 重新替换图片
                LoadUserImage(PluginModel.UserProfile.Value<string>("CusId"));

                string iconImagePath = Path.Combine(PluginModel.UserPath, "Icon.png");
                CutEllipse(iconImagePath);

                NotifyPluginIconChanged();
            }
        }

        /// <summary>
        /// Asks the login manager up to three times for the current account. Only the three
        /// connection and response status codes are retried, after a one-second pause. Other status
        /// codes, other exceptions and a successful read all leave the loop. For example, a
        /// connection error and then a success means two attempts.
        /// </summary>
        private async Task SsoInitialUser()
        {
            string token = string.Empty;
            string cusid = string.Empty;
            string ticket_region = string.Empty;
            for (int i = 0; i < 3; i++)
            {
                WriteLog("Check Account count: " + i);
                try
                {
                    var accountJson = await PluginModel.LoginManager.GetCurrentLoginAccountJson(PluginModel.SsoTicketRegion);
                    WriteLog("Check Account OK");
                    cusid = accountJson.Value<string>("CUSID");
                    token = accountJson.Value<string>("Ticket");
                    ticket_region = accountJson.Value<string>("Ticket_Region");
                }
                catch (IncorrectResponseStatusException exp)
                {
                    WriteLog("Check Account :" + exp.StatusCode);
                    // Any other IncorrectResponseStatusException ends the loop at once, leaving
                    // cusid and token empty, which leads to the logout branch below.
                    if (exp.StatusCode == "Error_APPService_Connection" || exp.StatusCode == "Error_APPService_Response" || exp.StatusCode == "Error_Exception")
                    {
                        if (i < 3)
                        {
                            WriteLog("retry InitSsoUser after 1s");
                            System.Threading.Thread.Sleep(1000 * 1);
                            continue;
                        }
                    }
                    else
                    {
                        WriteLog("Should not retry InitSsoUser");
                        break;
                    }
                }
                catch (Exception ex)
                {
                    WriteExceptionLog(ex, "Check Account");
                }

                break;
            }

            WriteDebugLog("cusid = " + cusid);

            // Both values must be non-blank to count as signed in. For example, an empty ticket
            // with a valid customer id still takes the logout branch.
            if (!string.IsNullOrWhiteSpace(cusid) && !string.IsNullOrWhiteSpace(token))
            {
                Win32Utils.MiscUtils.SetLocalSettingValue("LoginedEver", true);

                // CheckRegion && Ticket
                if (PluginModel.WebApiRegion == "CN" && ticket_region != "CHN"
                    || PluginModel.WebApiRegion == "WW" && ticket_region == "CHN")
                {
                    try
                    {
                        WriteLog("CurrentUser & api region mismatch, should logout");
                        await PluginModel.LoginManager.Logout(PluginModel.UserProfileData.Country);
                    }
                    catch (Exception ex)
                    {
                        WriteExceptionLog(ex, "ShouldLogout");
                    }
                    WriteDebugLog("Set SsoAccountInitialized");
                    SsoAccountInitialized = true;
                    PluginModel.SetPluginStatus(UserCenterPluginStatus.LoginStatusChanged);
                    PluginModel.SetPluginStatus(UserCenterPluginStatus.Running);
                }
                else
                {
                    // The login change is announced before RefreshUserData, so subscribers hear
                    // about it before the cached and refreshed data arrive.
                    PluginModel.SetPluginStatus(UserCenterPluginStatus.LoginStatusChanged);
                    try
                    {

                        WriteLog("SsoInitialUser: Already login");
                        // Exceptions from RefreshUserData are logged here. SsoAccountInitialized
                        // is still set, so startup continues even when the refresh fails.
                        await RefreshUserData(cusid, token);
                        // 无需刷新权限，只要刷新产品时能拿到错误的返回值，
                        // 自动触发SSO会话超时事件
                    }
                    catch (Exception ex)
                    {
                        WriteExceptionLog(ex);
                    }
                    
                    WriteDebugLog("Set SsoAccountInitialized");
                    SsoAccountInitialized = true;
                    PluginModel.LoginSuccessDialogClosed = true;
                }
            }
            else
            {
                // With no valid account, logout is still requested. The status is then set to
                // LoginStatusChanged followed by Running, as in the mismatch branch.
                try
                {
                    WriteLog("SsoInitialUser: ct error, should logout");
                    await PluginModel.LoginManager.Logout(PluginModel.UserProfileData.Country);
                    // 确保PluginModel有正常的数据
                }
                catch (Exception ex)
                {
                    WriteExceptionLog(ex);
                }

                WriteDebugLog("Set SsoAccountInitialized");
                SsoAccountInitialized = true;
                PluginModel.SetPluginStatus(UserCenterPluginStatus.LoginStatusChanged);
                PluginModel.SetPluginStatus(UserCenterPluginStatus.Running);
            }
        }

        /// <summary>
        /// Stores the identity and marks the user as signed in. A new user folder is only created;
        /// an existing one has its cached profile, avatar and products loaded first. A server
        /// profile refresh and a product refresh are then queued. An
        /// IncorrectResponseStatusException from these steps signs the user out.
        /// </summary>
        private async Task RefreshUserData(string cusid, string ticket)
        {
            // procedure after login OK
            try
            {
                PluginModel.UserProfile["CusId"] = cusid;
                PluginModel.UserProfile["Ticket"] = ticket;
                PluginModel.HasLogin = true;
                string path = Path.Combine(Win32Utils.MiscUtils.GetLocalDataPath(), UserDataCacheHelper.GetUserDataDirectoryName(cusid));
                PluginModel.UserPath = path;
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                else
                {
                    LoadUserProfile(cusid);
                    if (PluginModel.UserProfileData != null && !string.IsNullOrWhiteSpace(PluginModel.UserProfileData.Login))
                    {
                        // The cached profile is pushed back into the login manager only when it
                        // has a non-blank Login. This keeps an empty cache from replacing the
                        // manager's data.
                        PluginModel.LoginManager.SetUserData(cusid, ticket, PluginModel.UserProfileData.ToSso4());
                    }

                    // The Local statuses mark data that came from the cache.
                    // RefreshUserProfileDone and RefreshProductDone later set the matching server
                    // statuses.
                    PluginModel.SetPluginStatus(UserCenterPluginStatus.LocalProfileSynced);
                    NotifyUserProfileChanged();
                    LoadUserImage(cusid);
                    NotifyPluginIconChanged(); // Must? Yes, plugin needs to call this API
                    LoadUserProducts(cusid);

                    PluginModel.SetPluginStatus(UserCenterPluginStatus.LocalProductsSynced);
                }

                // refresh all
                await PluginModel.AsyncTaskManager.AddTask(RefreshUserProfileTask
                    , new JObject(
                        new JProperty("CusId", cusid),
                        new JProperty("Ticket", ticket)),
                    RefreshUserProfileDone,
                    args: null,
                    trigger: UserCenter.Utils.AsyncTaskManager.AsyncTaskTrigger.NetworkConnected,
                    description: "GetInfo: Refresh Profile");

                // The profile refresh, queued with the NetworkConnected trigger, is awaited before
                // the product refresh is queued. RefreshUserProfileTask gets the CusId/Ticket
                // object, and RefreshUserProfileDone receives null as args.
                RefreshUserProduct(cusid);
            }
            catch (IncorrectResponseStatusException exp)
            {
                WriteExceptionLog(exp, "RefreshUserData incorrect");

                try
                {
                    await PluginModel.LoginManager.Logout(PluginModel.UserProfileData.Country);
                }
                catch (Exception ex)
                {
                    WriteExceptionLog(ex, "RefreshUserData incorrect autologout Error");
                }
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex, "RefreshUserData Exception");
            }
        }

        /// <summary>
        /// 读取并显示用户图像，图像路径的数据源是用户串号下的文件
        /// </summary>
        private void LoadUserImage(string cusid)
        {
            // Does nothing unless the encrypted avatar file exists and can be decrypted. The
            // decrypted bytes are shown as UserImage, written unencrypted to Icon.png in the user
            // folder, and cropped to an ellipse there.
            byte[] imageData;
            string imagePath = Path.Combine(PluginModel.UserPath, UserDataCacheHelper.GetUserImageFileName(cusid));
            if (File.Exists(imagePath))
            {
                imageData = _LoadEncryptedBinaryFile(cusid, imagePath);
                if (imageData != null)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        var img = new System.Windows.Media.Imaging.BitmapImage();
                        img.BeginInit();
                        // With OnLoad caching, WPF reads the whole stream during EndInit, so the
                        // image does not depend on the MemoryStream afterwards.
                        img.CacheOption= System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                        img.StreamSource = new MemoryStream(imageData);
                        img.EndInit();
                        PluginModel.UserImage = img;
                    });

                    // IconImagePath is set before the file is written, so GetPluginIcon can return
                    // the path while Icon.png is still being replaced.
                    PluginModel.IconImagePath = Path.Combine(PluginModel.UserPath, "Icon.png");
                    File.WriteAllBytes(PluginModel.IconImagePath, imageData);
                    CutEllipse(PluginModel.IconImagePath);
                }
            }
        }

        /// <summary>
        /// Builds a message with the subscriber's own command and version. It holds the profile
        /// plus each optional field whose name appears anywhere in ExtraData, and is sent to the
        /// subscriber's CommPath. A null ExtraData throws on IndexOf and is logged.
        /// </summary>
        public void SendUserProfileChanged(PluginCallback pluginCallback)
        {
            try
            {
                JObject getUserProfile = new JObject();
                getUserProfile.Add("Command", pluginCallback.Command);
                getUserProfile.Add("Version", pluginCallback.Version);
                JObject oneJObject = PluginModel.UserProfileData.ToJObject();

                if (pluginCallback.ExtraData.IndexOf("CusId") != -1)
                {
                    oneJObject.Add(new JProperty("CusId", PluginModel.UserProfile.Value<string>("CusId")));
                }
                if (pluginCallback.ExtraData.IndexOf("Ticket") != -1)
                {
                    oneJObject.Add(new JProperty("Ticket", PluginModel.UserProfile.Value<string>("Ticket")));
                }
                if (pluginCallback.ExtraData.IndexOf("UserDataPath") != -1)
                {
                    oneJObject.Add(new JProperty("UserDataPath", PluginModel.UserPath));
                }

                JArray arrayArgument = new JArray { oneJObject };
                getUserProfile.Add("Parameters", arrayArgument);

                RequestPluginDataInternal(PluginId, pluginCallback.CommPath, getUserProfile, SentUserProfileChangedCallback);
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex, "_NotifyUserProfileChanged Error1");
            }
        }

        /// <summary>
        /// The extra data and the profile are loaded independently. A missing or unreadable file
        /// gives null, and the model keeps its current value for that part.
        /// </summary>
        private void LoadUserProfile(string cusid)
        {
            string extraPath = Path.Combine(PluginModel.UserPath, UserDataCacheHelper.GetUserProfileExtraFileName(cusid));
            var extraData = _LoadEncryptedTextFile<UserProfileExtraData>(cusid, extraPath);
            if (extraData != null)
            {
                WriteDebugLog(string.Format("Saved extradata = {0}", JObject.FromObject(extraData)));
                PluginModel.UserExtraData = extraData;
                PluginModel.HasPassword = extraData.HasPassword;
            }

            string profilePath = Path.Combine(PluginModel.UserPath, UserDataCacheHelper.GetUserProfileFileName(cusid));
            var profileData = _LoadEncryptedTextFile<UserProfileData>(cusid, profilePath);
            if (profileData != null)
            {
                WriteDebugLog(string.Format("Saved Data = {0}", JObject.FromObject(profileData)));
                PluginModel.SetUserProfileData(profileData);
            }
        }

        /// <summary>
        /// Two separate try blocks mean a failure writing the extra data does not prevent the
        /// profile file from being written.
        /// </summary>
        private void SaveUserProfile(string cusid)
        {
            try
            {
                var extraPath = Path.Combine(PluginModel.UserPath, UserDataCacheHelper.GetUserProfileExtraFileName(cusid));
                string exStr = JObject.FromObject(PluginModel.UserExtraData).ToString();
                UserDataCacheHelper.WriteStringUserData(cusid, exStr, extraPath);
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex, "S ExtraPD error");
            }

            try
            {
                var profilePath = Path.Combine(PluginModel.UserPath, UserDataCacheHelper.GetUserProfileFileName(cusid));
                string pdStr = JObject.FromObject(PluginModel.UserProfileData).ToString();
                UserDataCacheHelper.WriteStringUserData(cusid, pdStr, profilePath);
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex, "S PD error");
            }
        }

        /// <summary>
        /// Writes only the profile file, encoded the same way as the second half of
        /// SaveUserProfile.
        /// </summary>
        private void SaveUserProfileData(string cusid)
        {
            try
            {
                var profilePath = Path.Combine(PluginModel.UserPath, UserDataCacheHelper.GetUserProfileFileName(cusid));
                string pdStr = JObject.FromObject(PluginModel.UserProfileData).ToString();
                UserDataCacheHelper.WriteStringUserData(cusid, pdStr, profilePath);
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex, "S PD error");
            }
        }

        /// <summary>
        /// Has no try block, so write or serialization errors reach the caller.
        /// </summary>
        public void SaveUserProfileExtra(string cusid)
        {
            var extraPath = Path.Combine(PluginModel.UserPath, UserDataCacheHelper.GetUserProfileExtraFileName(cusid));
            string extraStr = JObject.FromObject(PluginModel.UserExtraData).ToString();
            UserDataCacheHelper.WriteStringUserData(cusid, extraStr, extraPath);
        }

        /// <summary>
        /// A missing cache file leaves both product lists as they are. Otherwise the raw list is
        /// replaced and the displayed list is rebuilt on the UI thread. Each product gets its
        /// cached image, or a default picked from its Type.
        /// </summary>
        private void LoadUserProducts(string cusid)
        {
            try
            {
                var userProductProductsPath = Path.Combine(PluginModel.UserPath, UserDataCacheHelper.GetUserProductsFileName(cusid));
                if (File.Exists(userProductProductsPath))
                {
                    var products = _LoadEncryptedTextFile<List<ProductInfoItem>>(cusid, userProductProductsPath);
                    if (products != null)
                    {
                        WriteLog("Load " + products.Count.ToString() + " Products");
                        // The deserialized list itself becomes _RawProducts, so later changes to
                        // _RawProducts change this same list.
                        PluginModel._RawProducts = products;

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            PluginModel.Products.Clear();
                            foreach (var item in products)
                            {
                                ProductInfoItemExtended product = ProductInfoItemExtended.FromBase(item);
                                bool imageFileUsed = false;
                                try
                                {
                                    var productImageFile = Path.Combine(PluginModel.UserPath, UserDataCacheHelper.GetUserProductImageFileName(product.SerialNo, cusid));
                                    if (File.Exists(productImageFile))
                                    {
                                        var imageData = _LoadEncryptedBinaryFile(cusid, productImageFile);
                                        if (imageData != null)
                                        {
                                            product.SetImageSource(imageData);
                                            imageFileUsed = true;
                                        }
                                    }
                                }
                                catch(Exception ex)
                                {
                                    WriteExceptionLog(ex);
                                }

                                if (!imageFileUsed)
                                {
                                    System.Windows.Media.Imaging.BitmapImage image = null;

                                    // Type substrings are tested in order with case-sensitive
                                    // Contains, so the first match wins. A type containing both
                                    // "NoteBook" and "Pad" gets the notebook image.
                                    if (item.Type.Contains("NoteBook"))
                                    {
                                        image = (System.Windows.Media.Imaging.BitmapImage)PluginModel.GenericImages["ProductNbDefaultImage"];
                                    }
                                    else if (item.Type.Contains("Phone") || item.Type.Contains("Fone"))
                                    {
                                        image = (System.Windows.Media.Imaging.BitmapImage)PluginModel.GenericImages["ProductPhoneDefaultImage"];
                                    }
                                    else if (item.Type.Contains("Monitor"))
                                    {
                                        image = (System.Windows.Media.Imaging.BitmapImage)PluginModel.GenericImages["ProductMonitorDefaultImage"];
                                    }
                                    else if (item.Type.Contains("Pad"))
                                    {
                                        image = (System.Windows.Media.Imaging.BitmapImage)PluginModel.GenericImages["ProductPadDefaultImage"];
                                    }
                                    else
                                    {
                                        image = (System.Windows.Media.Imaging.BitmapImage)PluginModel.GenericImages["ProductDefaultImage"];
                                    }
                                    WriteLog("product image: " + (image?.ToString()));
                                    product.SetBitmapImage(image);
                                }
                                PluginModel.Products.Add(product);
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex);
            }
        }

        /// <summary>
        /// Json.NET serializes _RawProducts into the same List&lt;ProductInfoItem&gt; shape that
        /// LoadUserProducts deserializes.
        /// </summary>
        private void SaveUserProducts(string cusid)
        {
            try
            {
                var userProductProductsPath = Path.Combine(PluginModel.UserPath, UserDataCacheHelper.GetUserProductsFileName(cusid));
                var rawData = Newtonsoft.Json.JsonConvert.SerializeObject(PluginModel._RawProducts);
                UserDataCacheHelper.WriteStringUserData(cusid, rawData, userProductProductsPath);
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex);
            }
        }

        /// <summary>
        /// Builds the large-avatar URL from the current region's account URL template and appends
        /// pic. On a worker task it downloads the image, or uses the default avatar when the
        /// download fails or returns a known default picture. It updates the screen, Icon.png and
        /// the encrypted cache, then notifies MainWindow.
        /// </summary>
        private void RefreshUserImageAsync(string cusid, string pic)
        {
            string userImageUrl = string.Format(
                Win32Utils.MiscUtils.GetCurrentRegion().AccountURL,
                BriveriaApi.Api.MSGSetting.MSG_isDev) + "/utilities/pic.ashx?s=large&f=" + pic;

            WriteDebugLog("userImageUrl: " + userImageUrl);

            Task.Run( () =>
               {
                   try
                   {
                       string imgSavePath = Path.Combine(PluginModel.UserPath, "Icon.png");
                       int imageIndex = -1;
                       byte[] imageBytes = null;

                       try
                       {
                            using (WebClient wc = new WebClient())
                            {
                                imageBytes = wc.DownloadData(userImageUrl);
                            }
                            string dataString = Convert.ToBase64String(imageBytes);
                            // The Base64 comparison is a byte-for-byte equality test against each
                            // known default avatar. imageIndex is -1 when nothing matches.
                            imageIndex = PluginModel.DefaultAoccAvatarArrray.FindIndex(item => Convert.ToBase64String(item) == dataString);
                       }
                       catch (Exception ex)
                       {
                            WriteExceptionLog(ex, "Error download user image");
                            MiscUtils.WriteErrorCode(4195075, "Download user image: " + ex.Message);
                       }

                       bool useDefaultAvatar = false;
                       if (imageBytes != null) // Download image success
                       {
                            // A downloaded picture that equals a default avatar is swapped for
                            // DefaultUserAvatarData. useDefaultAvatar then skips the elliptical
                            // crop, exactly as for a failed download.
                            if (imageIndex != -1)
                            {
                                imageBytes = PluginModel.DefaultUserAvatarData;
                                useDefaultAvatar = true;
                            }
                            else
                            {
                                useDefaultAvatar = false;
                            }
                        }
                        else
                        {
                            imageBytes = PluginModel.DefaultUserAvatarData;
                            useDefaultAvatar = true;
                        }

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            var img = new System.Windows.Media.Imaging.BitmapImage();
                            img.BeginInit();
                            img.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                            img.StreamSource =new MemoryStream(imageBytes);
                            img.EndInit();
                            PluginModel.UserImage =img;
                        });

                        // Icon.png is written before cropping. Only a real downloaded picture is
                        // cropped, so the default avatar is saved uncropped.
                        File.WriteAllBytes(imgSavePath, imageBytes);

                       if (!useDefaultAvatar)
                       { // Download image success
                           // 裁切为圆形
                           if (!string.IsNullOrWhiteSpace(imgSavePath)
                               && File.Exists(imgSavePath))
                           {
                               CutEllipse(imgSavePath);
                           }
                       }

                       // 在StartUp中读取头像目录中的图像
                       try
                       {
                           string fileName = Path.Combine(PluginModel.UserPath, UserDataCacheHelper.GetUserImageFileName(cusid));
                           UserDataCacheHelper.WriteBinaryUserData(cusid, imageBytes, fileName);
                       }
                       catch (Exception ex)
                       {
                           WriteExceptionLog(ex, "Write icon image path");
                       }

                       // 最后加载，因为方法NotifyUserProfileChanged还需用到头像数据结果
                       PluginModel.IconImagePath = imgSavePath;
                       // The icon refresh is requested only after IconImagePath points at the
                       // finished file.
                       NotifyPluginIconChanged();
                   }
                   catch (Exception ex)
                   {
                       WriteExceptionLog(ex, "Error Refresh user image");
                   }
               });
        }

        /// <summary>
        /// Redraws the image into a transparent bitmap of the same size, clipped to the ellipse
        /// that fills its bounds, and saves it back over the same file as PNG. For example, a
        /// 200x100 image yields a 200-wide, 100-tall ellipse, not a circle.
        /// </summary>
        private void CutEllipse(string imgSavePath)
        {
            System.Drawing.Image oriImage = null;

            try
            {
                // Image.FromFile keeps the file locked until the image is disposed. That is why
                // oriImage is disposed before bitmap.Save writes to the same path.
                oriImage = System.Drawing.Image.FromFile(imgSavePath);

                //画板
                System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(oriImage.Width, oriImage.Height);
                System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap);
                //抗锯齿                
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                //圆形
                System.Drawing.Drawing2D.GraphicsPath gp = new System.Drawing.Drawing2D.GraphicsPath();
                gp.AddEllipse(0, 0, oriImage.Width, oriImage.Height);
                g.SetClip(gp);
                g.DrawImage(oriImage, 0, 0, oriImage.Width, oriImage.Height);

                //释放图  
                oriImage.Dispose();

                //保存图片  
                bitmap.Save(imgSavePath, System.Drawing.Imaging.ImageFormat.Png);
                gp.Dispose();
                g.Dispose();
                bitmap.Dispose();
            }
            catch(Exception ex)
            {
                WriteExceptionLog(ex, "Error CutEllipse user image");
            }
            finally
            {
                // Disposing again after the earlier call is harmless. This also covers the case
                // where an exception is thrown before the first dispose.
                if(oriImage != null) { oriImage.Dispose(); }
            }
        }


        /// <summary>
        /// Decrypts the file through UserDataCacheHelper and deserializes it with Json.NET. Any
        /// failure is logged and returns default(T), which is null for the class and list types
        /// used here.
        /// </summary>
        private T _LoadEncryptedTextFile<T>(string cusid, string filePath)
        {
            try
            {
                WriteDebugLog("Loading encrypted file: " + filePath);
                string data = UserDataCacheHelper.ReadStringUserData(cusid, filePath);
                WriteDebugLog("Read " + data);

                return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(data);
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex, "Load Encrypted");
                return default(T);
            }
        }

        /// <summary>
        /// Returns null on any read or decryption failure. Callers treat null as "use the
        /// fallback".
        /// </summary>
        private byte[] _LoadEncryptedBinaryFile(string cusid, string filePath)
        {
            try
            {
                return UserDataCacheHelper.ReadBinaryUserData(cusid, filePath);
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex, "Load Encrypted");
                return null;
            }
        }

        /// <summary>
        /// Runs inside the AsyncTaskManager and always returns true. Refreshes member info
        /// synchronously and, when the server returned a value, replaces the profile, password flag
        /// and region name and saves them. An invalid ticket only clears
        /// RefreshUserProfileTicketValid, which RefreshUserProfileDone acts on.
        /// </summary>
        private bool RefreshUserProfileTask(object obj)
        {
            try
            {
                JObject data = (JObject)obj;
                var cusid = data.Value<string>("CusId");
                var ticket= data.Value<string>("Ticket");

                WriteDebugLog("Begin to RefreshMemberInfo");
                var task = PluginModel.LoginManager.RefreshMemberInfo(cusid, ticket, PluginModel.UserProfileData.Country);
                // Task.Wait wraps failures in AggregateException, so the ticket-invalid case is
                // checked both directly and inside the AggregateException handler below.
                task.Wait();
                WriteDebugLog("RefreshMemberInfo returned");

                var refreshResult = task.Result;
                // The flag is set to true only after the call succeeded. An earlier invalid-ticket
                // result is cleared once a refresh works.
                PluginModel.RefreshUserProfileTicketValid = true;
                // data is reused to hold the local user data, from which HasPassword is read
                // below.
                data = Win32Utils.MiscUtils.GetUserData();

                WriteDebugLog("RefreshMemberInfo result received");
                if (refreshResult.Value != null)
                {
                    UserProfileData profileData = UserProfileData.CreateFromSso4(Win32Utils.MiscUtils.GetUserData2());
                    WriteDebugLog(string.Format("refreshed userprofile data = {0}", JObject.FromObject(profileData)));
                    PluginModel.SetUserProfileData(profileData);

                    PluginModel.HasPassword = data.Value<bool>("HasPassword");
                    PluginModel.UserExtraData.HasPassword = PluginModel.HasPassword;
                    PluginModel.UserExtraData.RegionFullName = BasicParameterManager.GetInstance().GetRegionNameFromLang3(PluginModel.UserProfileData.Country);
                    if (string.IsNullOrWhiteSpace(PluginModel.UserExtraData.RegionFullName))
                    {
                        PluginModel.UserExtraData.RegionFullName = PluginModel.UserProfileData.Country;
                    }

                    SaveUserProfile(cusid);
                    NotifyUserProfileChanged();
                    // UserProfileData.Picture an region may changed
                }

                // The avatar refresh runs whether or not the profile value changed. The Picture it
                // uses comes from the new profile when one arrived, otherwise from the existing
                // one.
                RefreshUserImageAsync(cusid, PluginModel.UserProfileData.Picture);
                return true;
            }
            catch (IncorrectResponseStatusException exp)
            {
                WriteExceptionLog(exp, "refresh user profile incorrect");
                if (exp.StatusCode == "Error_Ticket_Invalid")
                {
                    WriteExceptionLog(exp, "refresh user profile incorrect expired");
                    PluginModel.RefreshUserProfileTicketValid = false;
                    return true; // Not control UI
                }
                else
                {
                    return true; // Still not control UI
                }
            }
            catch (AggregateException exp)
            {
                WriteExceptionLog(exp, "refresh user profile aggregate");
                if (exp.InnerException != null && exp.InnerException is IncorrectResponseStatusException)
                {
                    IncorrectResponseStatusException innerException = exp.InnerException as IncorrectResponseStatusException;
                    if (innerException.StatusCode == "Error_Ticket_Invalid")
                    {
                        WriteExceptionLog(innerException, "refresh user profile aggregate expired");
                        PluginModel.RefreshUserProfileTicketValid = false;
                        return true;
                    }
                }

                return true;
            }
            catch (Exception exp)
            {
                WriteExceptionLog(exp, "Exception");
                MiscUtils.WriteErrorCode(4195330, "Profile : " + exp.Message);
                return true;
            }
        }

        /// <summary>
        /// Runs after RefreshUserProfileTask and marks the profile as synced. If the ticket was
        /// invalid, it starts a background logout and queues, at ApplicationIdle priority, a modal
        /// re-login notice framed by the loading page. The argument is returned unchanged.
        /// </summary>
        private object RefreshUserProfileDone(object obj)
        {
            WriteLog("End RefreshUserProfileDone: " + PluginModel.RefreshUserProfileTicketValid);
            PluginModel.SetPluginStatus(UserCenterPluginStatus.ProfileSynced);

            if(!PluginModel.RefreshUserProfileTicketValid)
            {
                Task t = Task.Run(async () =>
                {
                    try
                    {
                        WriteLog("Now to Logout");
                        await PluginModel.LoginManager.Logout(PluginModel.UserProfileData.Country);
                    }
                    catch (Exception ex)
                    {
                        WriteExceptionLog(ex, "Logout cause refresh member info fail");
                    }
                });

                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(() =>
                {
                    WriteDebugLog("===================To HIGHLIGHT Auto Logout ==============");
                    UserCenterRootV3 root = UserCenterRootV3.GetInstance(this);

                    var dlg = MessageDialogCreator.Create1BtnDialog(root.m_ThemeDelegator, LanguageManager.GetDynamicMember("ReLoginMessage"), LanguageManager.GetDynamicMember("PostiveButtonContent"),
                        null, (System.Windows.Media.Imaging.BitmapImage)PluginModel.GenericImages["GeneralDialogCautionImage"]);
                    // 显示loading
                    root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.NEXT_MSG_BOX, string.Empty);
                    // ShowDialog blocks until the user dismisses the notice. The loading page
                    // stays in its message-box style until then and is hidden straight after.
                    dlg.ShowDialog();
                    root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.HIDE, string.Empty);
                }));

            }
            

            return obj;
        }

        /// <summary>
        /// Runs inside the AsyncTaskManager and always returns true. Acts only if cusid is still
        /// the signed-in customer, so a refresh queued before an account switch does nothing. It
        /// fetches products synchronously, rebuilds and saves the raw list, rebuilds the displayed
        /// list on the UI thread, and starts one image download per product.
        /// </summary>
        private bool RefreshProductTask(object obj)
        {
            try
            {
                var cusid = (string)obj;

                WriteDebugLog($"Begin, cusid = {cusid}");
                if (PluginModel.UserProfile.ContainsKey("CusId")
                    && cusid == PluginModel.UserProfile.Value<string>("CusId"))
                {
                    // Turned back off inside the rebuild loop, in both catch blocks, and in
                    // RefreshProductDone, which covers an empty product list.
                    PluginModel.ShowRefreshProductsLoading = true; // controlled in UserControl

                    Task<JArray> task = BriveriaApi.Api.ApiUtility.GetResults<JArray>(new BriveriaApi.Api.MyProduct.GetOwnershipOnly(cusid));
                    task.Wait();

                    JArray products = task.Result;
                    // The raw list is cleared only after the fetch succeeded, so a failed request
                    // keeps the previous products.
                    PluginModel._RawProducts.Clear();
                    foreach (JObject productData in products)
                    {
                        WriteDebugLog(string.Format("refreshed product: {0}", productData));
                        ProductInfoItem product = new ProductInfoItem(productData);
                        product.BriveriaAdpText = LanguageManager.GetDynamicMember("BriveriaAdp");
                        PluginModel._RawProducts.Add(product);
                    }
                    SaveUserProducts(cusid);

                    // Activity需在UI线程上构建
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // ProductLocker is held while the displayed collection is cleared and
                        // refilled, so other code that takes the same lock never sees a half-built
                        // list.
                        lock (UserCenterPluginModel.ProductLocker)
                        {
                            PluginModel.Products.Clear();
                            foreach (var item in PluginModel._RawProducts)
                            {
                                ProductInfoItemExtended product = ProductInfoItemExtended.FromBase(item);
                                bool imageFileUsed = false;
                                try
                                {
                                    var productImageFile = Path.Combine(PluginModel.UserPath, UserDataCacheHelper.GetUserProductImageFileName(product.SerialNo, cusid));
                                    if (File.Exists(productImageFile))
                                    {
                                        var imageData = _LoadEncryptedBinaryFile(cusid, productImageFile);
                                        if (imageData != null)
                                        {
                                            product.SetImageSource(imageData);
                                            imageFileUsed = true;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    WriteExceptionLog(ex, "Set product image");
                                }

                                if (!imageFileUsed)
                                {
                                    System.Windows.Media.Imaging.BitmapImage image = null;

                                    if (item.Type.Contains("NoteBook"))
                                    {
                                        image = (System.Windows.Media.Imaging.BitmapImage)PluginModel.GenericImages["ProductNbDefaultImage"];
                                    }
                                    else if (item.Type.Contains("Phone") || item.Type.Contains("Fone"))
                                    {
                                        image = (System.Windows.Media.Imaging.BitmapImage)PluginModel.GenericImages["ProductPhoneDefaultImage"];
                                    }
                                    else if (item.Type.Contains("Monitor"))
                                    {
                                        image = (System.Windows.Media.Imaging.BitmapImage)PluginModel.GenericImages["ProductMonitorDefaultImage"];
                                    }
                                    else if (item.Type.Contains("Pad"))
                                    {
                                        image = (System.Windows.Media.Imaging.BitmapImage)PluginModel.GenericImages["ProductPadDefaultImage"];
                                    }
                                    else
                                    {
                                        image = (System.Windows.Media.Imaging.BitmapImage)PluginModel.GenericImages["ProductDefaultImage"];
                                    }

                                    product.SetBitmapImage(image);
                                }

                                PluginModel.Products.Add(product);
                                PluginModel.ShowRefreshProductsLoading = false;

                                // 修改，在主业务逻辑后更新图像
                                Task.Run(() =>
                                {
                                    try
                                    {
                                        // product is declared inside the loop body, so each
                                        // background download captures its own item's serial
                                        // number and image URL.
                                        RefreshProductImageAsync(cusid, product.SerialNo, product.ProductImgFilePath);
                                    }
                                    catch (Exception ex)
                                    {
                                        WriteExceptionLog(ex, "To RefreshProductImageAsync");
                                    }
                                });
                            }
                        }
                    });

                    // 刷新产品等相关数据
                    RedeemUtils.SetTaskSetRedeemQueryArrayInvalid();
                }

                return true;
            }
            catch(BriveriaApi.NoDataException exp)
            {
                // NoDataException is logged without an error code. The spinner is switched off and
                // the previous product lists are kept.
                WriteExceptionLog(exp);

                PluginModel.ShowRefreshProductsLoading = false;
                return true;
            }
            catch (Exception exp)
            {
                WriteExceptionLog(exp);
                MiscUtils.WriteErrorCode(4195329, "Products: " + exp.Message);
                PluginModel.ShowRefreshProductsLoading = false;
                return true;
            }
        }

        /// <summary>
        /// Runs after RefreshProductTask with the customer id as its argument. It stops the
        /// spinner, saves products again only for the still-current user, resolves ownership of the
        /// local device, and marks products as synced.
        /// </summary>
        private object RefreshProductDone(object obj)
        {
            WriteLog("Begin RefreshProductDone");
            string cusid = (string)obj;

            // StopProductLoadingAnimation
            PluginModel.ShowRefreshProductsLoading = false;

            if (PluginModel.UserProfile.ContainsKey("CusId")
                && cusid == PluginModel.UserProfile.Value<string>("CusId"))
            { // 确保是当前用户
                SaveUserProducts(cusid);
            }

            if (PluginModel.LocalDeviceRegistered == UserCenterPluginModel.DeviceRegisterStatus.DeviceRegisteredGeneral)
            {
                PluginModel.LocalDeviceRegistered = PluginModel.IsMyDevice(PluginModel.CurrentDeviceSN, PluginModel.CurrentDeviceCusId)
                    ? UserCenterPluginModel.DeviceRegisterStatus.DeviceRegistered
                    : UserCenterPluginModel.DeviceRegisterStatus.DeviceRegisteredOther;
            }

            // ProductsSynced is not one of the single-value cases in PluginModel_PropertyChanged.
            // It reaches the default branch, which tests for this flag before notifying product
            // subscribers.
            PluginModel.SetPluginStatus(UserCenterPluginStatus.ProductsSynced);
            WriteLog("End RefreshProductDone");

            return obj;
        }

        /// <summary>
        /// Queues the product refresh from a worker task and returns at once. The Always trigger is
        /// used, and cusid is passed both as the task input and as the completion argument.
        /// </summary>
        public void RefreshUserProduct(string cusid)
        {
            Task task0 = Task.Run(async () =>
            {
                try
                {
                    await PluginModel.AsyncTaskManager.AddTask(RefreshProductTask, cusid, RefreshProductDone, args: cusid,
                        trigger: UserCenter.Utils.AsyncTaskManager.AsyncTaskTrigger.Always,
                        description: "Refresh Product");
                }
                catch (Exception ex)
                {
                    WriteExceptionLog(ex, "In task run: add refresh user product task");
                }
            });
        }

        /// <summary>
        /// 读取产品图片，存储到本地
        /// </summary>
        private void RefreshProductImageAsync(string cusid, string serial, string imageUrl)
        {
            // Downloads one product image on a worker task. An empty response is treated as a
            // failure. The matching displayed item is updated, and the bytes are stored in the
            // encrypted per-product cache.
            try
            {
                var productImageFile = Path.Combine(PluginModel.UserPath, UserDataCacheHelper.GetUserProductImageFileName(serial, cusid));
                WriteDebugLog($"{serial} => {Path.GetFileName(productImageFile)}");

                // 异步数据读取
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
                        { // 没有返回任何该产品的图片
                            throw new Exception("Image for a product not found");
                        }

                        // The index is found in _RawProducts and applied to Products. This relies
                        // on RefreshProductTask having built Products in the same order as
                        // _RawProducts.
                        var index = PluginModel._RawProducts.FindIndex(item => item.SerialNo == serial);
                        if(index != -1)
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                PluginModel.Products[index].SetImageSource(data);
                            });
                        }

                        UserDataCacheHelper.WriteBinaryUserData(cusid, data, productImageFile);
                    }
                    catch (Exception ex)
                    {
                        WriteExceptionLog(ex, "Download product image error");
                        MiscUtils.WriteErrorCode(4195078, "Download " + serial + " image: " + ex.Message);
                    }
                });
            }
            catch (Exception exp)
            {
                WriteExceptionLog(exp);
            }
        }

        /// <summary>
        /// Compares the Picture value in the cached profile with pic. true means the avatar
        /// reference differs from the cached one.
        /// </summary>
        private bool CheckUserImageChanged(string cusid, string pic)
        {
            string profilePath = Path.Combine(PluginModel.UserPath, UserDataCacheHelper.GetUserProfileFileName(cusid));
            var data = _LoadEncryptedTextFile<UserProfileData>(cusid, profilePath);
            return data.Picture != pic;
        }

        private void SentUserProfileChangedCallback(int id, JObject jsonReceiveData)
        {
        }

        public void NotifyUserProfileChanged(string commPath = null)
        {
        }

        /// <summary>
        /// Sends MainWindow a ChangeIconImage command with no parameters and no reply handler. Icon
        /// paths themselves come from GetPluginIcon.
        /// </summary>
        public void NotifyPluginIconChanged()
        {
            JObject message = new JObject();
            message.Add("Command", "ChangeIconImage");
            message.Add("Version", "1.0.0.0");
            JArray arrayArgument = new JArray();
            message.Add("Parameters", arrayArgument);
            RequestPluginDataInternal(PluginId, "MainWindow", message, null);
        }

        /// <summary>
        /// Every product subscriber gets the full raw product list, serialized again for each
        /// callback. A send that throws is logged without stopping the rest. The product count goes
        /// only into the log line.
        /// </summary>
        public void NotifyProductsChanged()
        {
            lock (m_PluginCallbacksLocker)
            {
                foreach (var callback in PluginCallbacks[REGISTER_DATA_PRODUCTS])
                {
                    try
                    {
                        JObject message = new JObject();
                        message.Add("Command", callback.Command);
                        message.Add("Version", callback.Version);
                        JArray productArray = new JArray();
                        foreach (ProductInfoItem item in PluginModel._RawProducts)
                        {
                            productArray.Add(item.ToJObject());
                        }
                        message.Add("Parameters", productArray);
                        RequestPluginDataInternal(PluginId, callback.CommPath, message, EventReceivePluginData, PluginModel._RawProducts.Count.ToString());
                    }
                    catch (Exception ex)
                    {
                        WriteExceptionLog(ex, "_NotifyProductsChanged Error");
                    }
                }
            }
        }

        /***************** Functions for child plugins *****************/
        public void EventRequestPluginDataForChild(string receiverPath, Newtonsoft.Json.Linq.JObject requestObject, EventHandlerReceivePluginData receiveEvent)
        {
            // Sends with this plugin's own ID, so requests made by child views appear to come from
            // this plugin.
            RequestPluginDataInternal(PluginId, receiverPath, requestObject, receiveEvent);
        }

        public void EventRequestPluginUIForChild(string receiverPath, Newtonsoft.Json.Linq.JObject requestObject, EventHandlerReceivePluginUI receiveUIEvent, EventHandlerReceivePluginUIResult receiveUIResultEvent)
        {
            RequestPluginUIInternal(PluginId, receiverPath, requestObject, receiveUIEvent, receiveUIResultEvent);
        }

        public void EventAppLoadingPageShowForChild(int style, string loadingText)
        {
            EventAppLoadingPageShow?.Invoke(style, loadingText);
        }

        public void NavigateToPageForChild(string toPath, string backPath, EventHandlerReceivePluginData receiveEvent)
        {
            // Builds a NavigationByPath command that carries the forward and backward paths, and
            // sends it to MainWindow.
            var argObj = new JObject()
            {
                { "ForwardCOMMPath", toPath },
                { "BackwardCOMMPath", backPath }
            };

            JObject message = UserCenter.Utils.MiscUtils.CreateCommandObject("NavigationByPath", "1.0.0.0", argObj);

            this.RequestPluginDataInternal(PluginId, "MainWindow", message, receiveEvent);
        }

        private void RequestPluginUIInternal(
            int senderID,
            string receiverPath,
            JObject requestObject,
            EventHandlerReceivePluginUI receiveUIEvent,
            EventHandlerReceivePluginUIResult receiveUIResultEvent)
        {
            EventRequestPluginUI?.Invoke(senderID, receiverPath, requestObject, receiveUIEvent, receiveUIResultEvent);
        }

        private void RequestPluginDataInternal(int senderID, string receiverPath, Newtonsoft.Json.Linq.JObject requestObject, EventHandlerReceivePluginData receiveEvent, string extramsg = "")
        {
            // log
            try
            {
                // MainWindow is logged as is. Other paths are shortened to the part from the last
                // colon onward, so "A:B:C" logs ":C". A path with no colon makes Substring throw;
                // that is swallowed and the request is still sent.
                WriteLog($"To <{(receiverPath == "MainWindow" ? receiverPath: receiverPath.Substring(receiverPath.LastIndexOf(":")))}>: " + requestObject.Value<string>("Command")
                    + (string.IsNullOrWhiteSpace(extramsg)? "": ", " + extramsg)
                );
            }
            catch (Exception) { }

            // Null-conditional invocation means a request raised before anything subscribes is
            // dropped without error.
            EventRequestPluginData?.Invoke(senderID, receiverPath, requestObject, receiveEvent);
        }

        /// <summary>
        /// Only subject, category, page, action and count are sent; appid and label appear only in
        /// the debug log. In the default unchecked context, a count above int.MaxValue wraps when
        /// cast, for example 4294967295 becomes -1.
        /// </summary>
        public void BISendEventForChild(BI.Event.Defines.BI_SUBJECTS subject, string category, BI.Event.Defines.BI_BEHAVIOR action, BI.Event.Defines.BI_PAGES page, string appid, string label, uint count)
        {
            try
            {
                WriteDebugLog("BI Suject: " + subject.ToString()
                   + " category: " + category
                   + " action: " + action.ToString()
                   + " page: " + page.ToString()
                   + " appid: " + appid
                   + " label: " + label
                   + " count: " + count);

                JObject biInfo = new JObject();
                biInfo.Add("Subject", (int)subject);
                biInfo.Add("Category", category);
                biInfo.Add("Page", (int)page);
                biInfo.Add("Action", (int)action);
                biInfo.Add("Count", (int)count);

                JArray parameter = new JArray { biInfo };

                JObject message = new JObject();
                message.Add("Command", "SendBIEvent");
                message.Add("Version", "1.0.0.0");
                message.Add("Parameters", parameter);
                RequestPluginDataInternal(PluginId, "MainWindow", message, null, category);
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex, "BI error");
            }
        }

        /// <summary>
        /// Caller member name and line are filled in by the compiler and passed on with a "Plugin."
        /// prefix. This lets log lines be traced back to the method that wrote them.
        /// </summary>
        private static void WriteDebugLog(string message, [CallerMemberName]string caller = "", [CallerLineNumber]int line = -1)
        {
            MiscUtils.WriteAccountDebugLog(message, $"Plugin.{caller}", line);
        }

        private static void WriteExceptionLog(Exception ex, string prefix = "", [CallerMemberName]string caller = "", [CallerLineNumber]int line = -1)
        {
            MiscUtils.WriteAccountExceptionLog(ex, prefix, $"Plugin.{caller}", line);
        }

        private static void WriteLog(string message, [CallerMemberName]string caller = "", [CallerLineNumber]int line = -1)
        {
            MiscUtils.WriteAccountLog(message, $"Plugin.{caller}", line);
        }

        /// <summary>
        /// Writes one "method,file:line" line per stack frame. Without debug symbols the file name
        /// is null and the line number is 0, so those parts are left empty.
        /// </summary>
        private static void WriteStackTraceLog(string message, StackTrace stackTrace, [CallerMemberName]string caller = "")
        {
            string stackTraceString = String.Empty;
            foreach (var frame in stackTrace.GetFrames())
            {
                stackTraceString += frame.GetMethod().Name + "," + frame.GetFileName() + ":" + frame.GetFileLineNumber() + "\n";
            }

            MiscUtils.WriteAccountDebugLog(message + $" at \n{stackTraceString}", $"Plugin.{caller}");
        }

        #endregion
    }
}
