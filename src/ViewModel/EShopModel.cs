/*
 * Builds the store banner list that the view binds to, using the last data the plugin model
 * received, and fills in each banner's picture once the image cacher reports back. ResetEShopItems
 * runs on the UI dispatcher and clears EShopItems. When the received command matches, it parses
 * the nested JSON result and keeps entries of the one category it compares against that carry a
 * content URL for the current region's culture. It registers each URL with ImageCacher, using
 * ImageGot as the callback. ImageGot finds the item by that URL and swaps in the image or reports
 * a failure. If no item is kept, a single default banner chosen by region is added.
 */
using BriveriaApi.Params;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using UserCenter.Utils;

namespace UserCenter.ViewModel {
    public class EShopModel : ViewModelBase {
        public EShopModel(UserCenterPluginModel pluginModel, UserCenterRootV3 root)
            : base(pluginModel, root) {
            ClassName = "EShopModel";
        }

        /// <summary>
        /// Backing field for EShopLoading; while it is true, ResetEShopItems returns without
        /// touching the list.
        /// </summary>
        private bool _EShopLoading = false;
        public bool EShopLoading {
            get { return _EShopLoading; }
            set {
                if (_EShopLoading != value) {
                    _EShopLoading = value;
                    // Notification is raised only when the value actually changes, so setting the
                    // same value twice causes no extra UI update.
                    NotifyPropertyChanged("EShopLoading");
                }
            }
        }

        /// <summary>
        /// Public field bound by the view; every change made here happens inside a dispatcher call,
        /// because WPF requires bound collections to be changed on the UI thread.
        /// </summary>
        public ObservableCollection<EShopItemModel> EShopItems = new ObservableCollection<EShopItemModel>();

        public void ResetEShopItems() {

            // Invoke is synchronous, so the caller waits for the whole rebuild; Background
            // priority lets pending input and rendering work run before it.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                // The flag is read inside the dispatched action, so the decision uses its value at
                // the moment the work actually runs rather than when it was queued.
                if (EShopLoading)
                    return;
                
                // Clearing first makes each call a full replacement, so items from an earlier call
                // are never appended to or duplicated.
                EShopItems.Clear();

                try {
                    if (PluginModel.EShopReceivedData != null) {
                        string command = PluginModel.EShopReceivedData.Value<string>("Command");
                        WriteLog("Finally dispatch " + command, "ResetEShopItems.Dispatch");
                        if (command == "GetStoreRecommendedApp4EShop") {
                            // Result holds JSON as a string inside the JSON; a missing Result
                            // parses as "{}" and a non-object result becomes an empty object, so
                            // the AppItemList lookup yields null instead of throwing.
                            JObject result = JToken.Parse(PluginModel.EShopReceivedData.Value<string>("Result") ?? "{}") as JObject ?? new JObject();
                            WriteDebugLog(string.Format("Got from appdeals: \n{0}", result), "ResetEShopItems");

                            JArray appItemListKeyPair = result.Value<JArray>("AppItemList");
                            if (appItemListKeyPair != null) {
                                WriteDebugLog(string.Format("All together {0} app items in AppItemList", appItemListKeyPair.Count),
                                    "ResetEShopItems.Dispatch");
                                foreach (JToken jt in appItemListKeyPair) {
                                    // Each element is expected as an object with Key and Value;
                                    // tokens of any other type are skipped silently.
                                    if (jt.Type == JTokenType.Object) {
                                        string appKey = ((JObject)jt).Value<string>("Key");
                                        JObject appValue = ((JObject)jt).Value<JObject>("Value");
                                        // Per-item try so one malformed entry is logged with its
                                        // Key and the loop moves on to the next entry.
                                        try {
                                            if (appValue.Value<string>("Category") == "BRIVERIA Store") {
                                                string displayName = appValue.Value<string>("DisplayName");
                                                
                                                string narrator = "";
                                                JArray muiDataTable = appValue.Value<JArray>("MuiDataTable");
                                                // url and website start empty; if no MuiDataTable
                                                // entry matches the current culture they stay empty
                                                // and the item is dropped at the URL check below.
                                                string url = string.Empty;
                                                string website = string.Empty;
                                                // JArray: MuiDataTable
                                                foreach (JToken muiDataTableKeyPair in muiDataTable) {
                                                    if (muiDataTableKeyPair.Type == JTokenType.Object) {
                                                        string muiKey = ((JObject)muiDataTableKeyPair).Value<string>("Key");
                                                        // The first MUI entry whose Key equals the current
                                                        // region's culture name ignoring case wins, taking
                                                        // the first Content element as the URL, and the
                                                        // break stops the search there.
                                                        if (IsSameLanguage(muiKey, BriveriaApi.Params.CountryParams.RegionCode.CurrentRegion.CultureInfoName)) {
                                                            JObject muiValue = ((JObject)muiDataTableKeyPair).Value<JObject>("Value");
                                                            // JArray: Content
                                                            url = (string)muiValue.Value<JArray>("Content").First;
                                                            // Website
                                                            website = muiValue.Value<string>("Website");
                                                            // narrator
                                                            narrator = muiValue.Value<string>("narrator");
                                                            break;
                                                        }
                                                    }
                                                }

                                                WriteDebugLog("Got EShop item:\n " +
                                                    "url(" + url + ")\n" +
                                                    "website(" + website + ")\n" +
                                                    "narrator(" + narrator + ")",
                                                    "ResetEShopItems");
                                                // Entries without a URL are skipped, because the URL
                                                // is both the banner's Content and the key that
                                                // ImageGot uses to find the item.
                                                if(!string.IsNullOrWhiteSpace(url)) {
                                                    Application.Current.Dispatcher.Invoke(()=>
                                                    {
                                                        // A new item starts with the generic default image
                                                        // and UseDefaultImage true until ImageGot replaces
                                                        // it.
                                                        var newItem = new EShopItemModel(
                                                            displayName,
                                                            narrator,
                                                            url,
                                                            website, (BitmapImage)PluginModel.GenericImages["EShopDefaultImage"]
                                                            );
                                                        EShopItems.Add(newItem);
                                                        // The item is added before its image is requested,
                                                        // so ImageGot can find it by URL when the cacher
                                                        // calls back.
                                                        UserCenter.Utils.ImageCacher.AddImage(
                                                                url, 
                                                                new UserCenter.Utils.ImageCacher.ImageChanged(ImageGot)
                                                            );
                                                    });
                                                }
                                            }
                                        } catch(Exception ex) {
                                            WriteExceptionLog(ex, "Precess jo " + appKey, "ResetEShopItems.Dispatch");
                                        }
                                    }
                                }
                            } // End of appItemListKeyPair != null
                            // The logged count is taken after filtering, so it can be lower than
                            // the AppItemList count logged above.
                            WriteLog(string.Format("Found {0} app items for EShop ({1})", 
                                EShopItems.Count, BriveriaApi.Params.CountryParams.RegionCode.Current), "ResetEShopItems.Dispatch");
                        } // end of command == "GetStoreRecommendedApp4EShop"
                    } // end if PluginModel.EShopReceivedData != null
                    // Also reached when no data was received or the command did not match, so
                    // those cases still end with one default banner.
                    if (EShopItems.Count == 0) {
                        // Checked in order: the CN check first, then region code "uk", then the
                        // worldwide fallback. Each default has an empty narrator, so its tile name
                        // falls back to the localized prompt.
                        if (Win32Utils.MiscUtils.IsCN()) {
                            WriteLog("Add a default CN eshop banner", "ResetEShopItems.Dispatch");
                            var defaultItem = new EShopItemModel(
                                "Default", "", "",
                                "https://www.shop-cn.example/store?utm_source=MYASUS&utm_medium=social&utm_campaign=banner_2", 
                                (BitmapImage)PluginModel.GenericImages["EShopCnDefaultImage"]
                            );
                            EShopItems.Add(defaultItem);
                        } else if(BriveriaApi.Params.CountryParams.RegionCode.Current == "uk") {
                            WriteLog("Add a default UK eshop banner", "ResetEShopItems.Dispatch");
                            var defaultItem = new EShopItemModel(
                                "Default", "", "",
                                "https://www.shop.example/",
                                (BitmapImage)PluginModel.GenericImages["EShopUkDefaultImage"]
                            );
                            EShopItems.Add(defaultItem);
                        } else {
                            WriteLog("Add a default WW eshop banner", "ResetEShopItems.Dispatch");
                            var defaultItem = new EShopItemModel(
                                "Default", "", "",
                                "https://www.shop.example/",
                                (BitmapImage)PluginModel.GenericImages["EShopDefaultImage"]
                            );
                            EShopItems.Add(defaultItem);
                        }
                    }
                }
                catch(Exception ex) {
                    // Any exception in the rebuild is logged and swallowed; the list keeps
                    // whatever items were added before the failure.
                    WriteExceptionLog(ex);
                }
                }));
        }

        /// <summary>
        /// Callback for ImageCacher; a linear scan matches the URI against each item's Content and
        /// updates only the first match before returning, so a second item with the same URL keeps
        /// its default image.
        /// </summary>
        public void ImageGot(string uriString, string cacheResult, BitmapImage image) {
            WriteDebugLog(uriString + " " + cacheResult, "ImageGot");
            foreach (EShopItemModel item in EShopItems) {
                if (uriString == item.Content) {
                    WriteDebugLog("Found " + uriString + " in list", "ImageGot");
                    // Cached and downloaded results both install the image. A failure sends a BI
                    // error event whose name appends the display name, so "Foo" gives
                    // "PicDownloadFail_Foo". Any other result leaves the default image in place.
                    switch(cacheResult) {
                        case "ImageAlreadyCached":
                        case "ImageDownloaded":
                            item.UseDefaultImage = false;
                            item.ImageSource = image;
                            break;
                        case "ImageDownloadFailed":
                            Root.BISendEventForChild(
                                BI.Event.Defines.BI_SUBJECTS.MYASUS_APPSTORE,
                                "PicDownloadFail_" + item.DisplayName,
                                BI.Event.Defines.BI_BEHAVIOR.ErrorLog,
                                BI.Event.Defines.BI_PAGES.MYASUS_APPSTORE_HOME,
                                "3"                                
                                );
                            break;
                        default:
                        break;
                    }
                    return;
                }
            }
        }

        private bool IsSameLanguage(string keyl, string currentl) {
            // currentl: en-us, fr-be, en-uk,
            // keyl: en-US, fr-BE, en-UK
            WriteDebugLog("keyl = " + keyl + ", currentl = " + currentl, "IsSameLanguage");
            // The comparison ignores case, so Key "en-US" against culture name "en-us" returns 0
            // and counts as a match.
            return string.Compare(keyl, currentl, true) == 0;
        }
    }

    /// <summary>
    /// Only ImageSource raises change notification; the other members are set once in the
    /// constructor and later writes to them do not update bindings.
    /// </summary>
    public class EShopItemModel : INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "") {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public String DisplayName { get; set; }
        public String EShopNextPage { get; set; }
        public String EShopTileName { get; set; }
        public String Content;
        public String Website;

        /// <summary>
        /// Public backing field; assigning it directly bypasses the notification that the
        /// ImageSource setter raises.
        /// </summary>
        public BitmapImage _ImageSource;
        public BitmapImage ImageSource {
            get { return _ImageSource; }
            set {
                _ImageSource = value;
                // Raised on every set, even for the same image, so the view always refreshes when
                // ImageGot assigns.
                NotifyPropertyChanged("ImageSource");
            }
        }
        /// <summary>
        /// Plain field with no notification; ImageGot sets it to false when a real image arrives.
        /// </summary>
        public bool UseDefaultImage = true;

        public EShopItemModel(string displayName, string narrator, string content, string website,
            BitmapImage defaultImage) {
            DisplayName = displayName;
            UseDefaultImage = true;
            ImageSource = defaultImage;
            Content = content;
            Website = website;
            // An empty or whitespace narrator falls back to the localized click-to-enter text;
            // otherwise the narrator text becomes the tile name as given.
            if (String.IsNullOrWhiteSpace(narrator)) {
                EShopTileName = LanguageManager.GetDynamicMember("EShopClickToEnterEShop");
            } else {
                EShopTileName = narrator;
            }
            EShopNextPage = LanguageManager.GetDynamicMember("EShopNextPage");
        }
    }
}
