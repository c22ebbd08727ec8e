/*
 * Shows the coupon redeems offered for each coupon app against the user's registered products, and
 * lets the user activate, remove, launch or install from each entry. On load it gets a token,
 * fetches the last order for every coupon app, and queries coupons for the product serial numbers
 * in batches of 20. It then classifies each coupon against that app's last valid order, marks the
 * ones the user removed earlier (kept in a local encoded file), and fills a bound observable list
 * on the UI thread. ProjectLastOrderDictionary is the shared state: loading fills it and the
 * button handler refreshes it before each activation. Activation is blocked while an add-on or
 * bundle order is still active; otherwise the user confirms and the coupon is applied on the
 * server.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using BriveriaApi;
using BriveriaApi.Utils;
using BaseUI;
using BaseUI.Dialog;
using BI.Event.Defines;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UserCenter.Utils;
using BRIVERIAPluginInterface.CustomControls.CSButton;
using BRIVERIAPluginInterface.CustomControls.CustomScrollViewer;
using BRIVERIAPluginInterface.CustomControls.HyperlinkButton;


namespace UserCenter.Pages
{
    /// <summary>
    /// RedeemDialog.xaml 的互動邏輯
    /// </summary>
    public partial class RedeemDialog : CustomDialogBase
    {
        /// <summary>
        /// Read once in the constructor from the user profile, or empty when the key is missing;
        /// every server call uses them, and receipt IDs are matched as CusId + "_" + SN.
        /// </summary>
        private String CusId = string.Empty;
        private String Ticket = string.Empty;
        private List<string> PCDeviceTypes = new List<string>();

        /// <summary>
        /// Bound to RedeemItemsControl in the constructor, holding one AppRedeemItem per coupon
        /// app; it is only rebuilt inside the Dispatcher call in InitRedeemList.
        /// </summary>
        private ObservableCollection<AppRedeemItem> AppRedeemList = new ObservableCollection<AppRedeemItem>();

        /// <summary>
        /// Keyed by the app name from CouponAppDictionary, not by project number. InitLastOrders
        /// fills it with Add, and RedeemButton_Click overwrites entries through the indexer. A
        /// stored value can be null when the server answered with no order body.
        /// </summary>
        private Dictionary<string, JObject> ProjectLastOrderDictionary = new Dictionary<string, JObject>();
        /// <summary>
        /// Owner of the theme delegator, BI event sending and the app loading overlay used by this
        /// dialog.
        /// </summary>
        private UserCenterRootV3 m_Root;
        private UserCenterPluginModel m_Model;
        private static string ClassName = "RedeemDialog";

        /// <summary>
        /// Wires SizeChanged so the dialog stays centred over the main window, and Loaded so
        /// loading starts only after the visual tree exists.
        /// </summary>
        public RedeemDialog(UserCenterRootV3 root) :
             base(root.m_ThemeDelegator)
        {
            this.InitializeComponent();
            // Merges the current language dictionary so that localized resource lookups resolve
            // inside this dialog.
            this.Resources.MergedDictionaries.Add(LanguageManager.GetCurrentLanguageDictionary());
            this.Owner = Application.Current.MainWindow; // Required to block the parent window
            m_Root = root;
            m_Model = UserCenterPluginModel.GetInstance();
            // The model is a shared singleton, so bindings on this dialog read the same products
            // and profile as the rest of the plugin.
            this.DataContext = m_Model;

            CusId = m_Model.UserProfile.ContainsKey("CusId") ? m_Model.UserProfile.Value<string>("CusId") : string.Empty;
            Ticket = m_Model.UserProfile.ContainsKey("Ticket") ? m_Model.UserProfile.Value<string>("Ticket") : string.Empty;

            // Assigned before any data arrives so that the later Clear/Add calls on AppRedeemList
            // refresh the view directly.
            RedeemItemsControl.ItemsSource = AppRedeemList;

            SizeChanged += RedeemDialog_SizeChanged;
            this.Loaded += RedeemDialog_Loaded;


        }

        /// <summary>
        /// InitRedeemList only schedules background work and returns, so the dialog appears at once
        /// with its loading indicator visible.
        /// </summary>
        private void RedeemDialog_Loaded(object sender, RoutedEventArgs e)
        {
            RedeemUtils.CheckDebugMode();

            InitRedeemList();
        }

        /// <summary>
        /// For each coupon app, fetches the last order (with retries) and records every successful
        /// result in ProjectLastOrderDictionary, together with its receipt ID stored locally per
        /// project. firstCall is read once and applies to every app in the loop: true uses the
        /// RefreshAutoRenew endpoint, false the plain Last endpoint.
        /// </summary>
        private async Task InitLastOrders()
        {
            // check first has redeem
            bool firstCall = await RedeemUtils.GetAutoRenewFirstCallAsync();
            foreach (int project in RedeemUtils.CouponAppDictionary.Keys)
            {
                String appName = RedeemUtils.CouponAppDictionary[project];

                MiscUtils.WriteAccountDebugLog("Use " + (firstCall ? "RefreshAutoRenew" : "Last"), "InitLastOrders");

                // get last valid order
                KeyValuePair<bool, JObject> lastOrderResult = await RedeemLastRefreshAutoRenew(appName, CusId, Ticket, m_Model.UserProfileData.EMail, firstCall);

                await RedeemUtils.GetToken(CusId, Ticket);

                // Only successful fetches are recorded. An app whose fetch failed has no entry, so
                // CheckLastValidOrder later reports LastOrderNo for it.
                if (lastOrderResult.Key)
                {
                    JObject lastOrder = lastOrderResult.Value;
                    // Add throws on a duplicate key. This method runs once per dialog, from
                    // InitRedeemList, so the dictionary starts out empty.
                    ProjectLastOrderDictionary.Add(appName, lastOrder);
                    // A null order or a missing receipt ID is saved as an empty string.
                    // RedeemButton_Click compares against this saved value to detect a changed
                    // last order.
                    String lastOrderReceiptId = lastOrder != null && lastOrder.ContainsKey("OrderReceiptID") ? lastOrder.Value<string>("OrderReceiptID") : string.Empty;
                    await RedeemUtils.SetLastOrderReceiptIdAsync(project, lastOrderReceiptId);
                }
            }
        }

        /// <summary>
        /// Builds the serial-number batches, then queries the coupons for each coupon app and turns
        /// them into classified RedeemItems. The result holds only projects that returned at least
        /// one item. An exception from RedeemQuery itself is not caught here, so it aborts all
        /// projects and reaches the caller's catch.
        /// </summary>
        private async Task<Dictionary<int, List<RedeemItem>>> InitProductRedeems(String cusid, String token,
            Dictionary<string, JObject> lastOrderDict, List<RedeemItem> removedRedeemItems)
        {
            Dictionary<int, List<RedeemItem>> redeemDict = new Dictionary<int, List<RedeemItem>>();

            // separate serial numbers into Sku arrays
            // max serial numbers of one query = 20
            int max = 20;
            int arraySizes = m_Model.Products.Count / max;
            List<JArray> Skus = new List<JArray>();
            
            // fill the first arrays
            for (int i=0; i< arraySizes; i++)
            {
                JArray sn_array = new JArray();
                for(int j=0;j<max;j++)
                {
                    JObject sn = new JObject();
                    // Flattened index into Products, for example batch i = 1 and slot j = 3 reads
                    // product 23.
                    ProductInfoItem pdt = m_Model.Products[i * max + j];
                    sn.Add("SN", pdt.SerialNo);
                    sn.Add("Model", pdt.Model);
                    sn.Add("WarrantyDate", pdt.WarrantyEndDate);
                    sn_array.Add(sn);
                }
                Skus.Add(sn_array);
            }

            // fill the last arrays
            if (arraySizes*max < m_Model.Products.Count)
            {
                JArray sn_array = new JArray();
                for (int j = arraySizes * max; j < m_Model.Products.Count; j++)
                {
                    JObject sn = new JObject();
                    ProductInfoItem pdt = m_Model.Products[j];
                    sn.Add("SN", pdt.SerialNo);
                    sn.Add("Model", pdt.Model);
                    sn.Add("WarrantyDate", pdt.WarrantyEndDate);
                    sn_array.Add(sn);
                }
                Skus.Add(sn_array);
            }

            // The same Skus batches are sent once for every coupon app.
            foreach (int project in RedeemUtils.CouponAppDictionary.Keys)
            {

                List<RedeemItem> redeems = new List<RedeemItem>();

                // if any previous coupon activated, user can not activate new coupon
                // 1. there is any non expire last order (active or not coupon)
                // 2. there is any redeem can be activated
                KeyValuePair<LastOrderType, JObject> lastOrderPair = CheckLastValidOrder(RedeemUtils.CouponAppDictionary[project], lastOrderDict);
                LastOrderType lastOrderType = lastOrderPair.Key;
                JObject lastOrder = lastOrderPair.Value;
                String lastOrderStartDateString = String.Empty;
                // A type other than LastOrderNo implies that CheckLastValidOrder returned a
                // non-null order. The server's EffectiveDate in milliseconds is turned into a
                // display date here.
                if (lastOrderType != LastOrderType.LastOrderNo)
                {
                    lastOrderStartDateString = RedeemUtils.ConvertMillisecondToDateString(lastOrder.Value<string>("EffectiveDate"));
                }

                // get SN coupon list
                JArray redeemArray = await RedeemUtils.RedeemQuery(cusid, token, project, Skus);

                // A malformed element stops processing for this app only. Items already built are
                // kept and are still stored below when at least one was added.
                try
                {
                    foreach (JToken redeemToken in redeemArray)
                    {
                        var redeemObject = (JObject)redeemToken;
                        RedeemItem item = new RedeemItem(
                            redeemObject.Value<string>("SN"),
                            redeemObject.Value<string>("Model"),
                            redeemObject.Value<string>("SkuName"),
                            redeemObject.Value<string>("EffectiveDate"),
                            redeemObject.Value<string>("UsagePeriod"),
                            "More Info",
                            "http://www.vendor.example/"
                            );
                            // UsedRedeem tells whether this coupon was already activated on the
                            // server.
                            item.Redeemed = redeemObject.Value<bool>("UsedRedeem");

                            item.LastValidOrderType = lastOrderType;
                            // Classification rules. After a non-coupon last order, every redeemed
                            // coupon is offered for removal. After a coupon last order, only the
                            // redeemed coupons other than the one whose CusId_SN equals
                            // OrderReceiptID are offered; for example CusId "C1" and SN "S9" match
                            // receipt "C1_S9". With no valid last order, nothing is offered for
                            // removal.
                            if(lastOrderType == LastOrderType.LastOrderNonCoupon)
                            {
                                item.IsLastValidOrder = false;
                                item.RedeemToBeRemoved = item.Redeemed;
                                item.LastValidOrderStartDate = lastOrderStartDateString;
                            }
                            else if(lastOrderType == LastOrderType.LastOrderCoupon)
                            {
                                item.IsLastValidOrder = (cusid + "_" + item.SN).Equals(lastOrder.Value<string>("OrderReceiptID"));
                                item.RedeemToBeRemoved = item.Redeemed && (item.IsLastValidOrder == false);
                                item.LastValidOrderStartDate = lastOrderStartDateString;
                            }
                            else
                            {
                                item.IsLastValidOrder = false;
                                item.RedeemToBeRemoved = false;
                                item.LastValidOrderStartDate = String.Empty;
                            }

                        // Compare removed redeem items
                        item.RedeemRemoved = removedRedeemItems.Exists(removedItem =>
                        {
                            return removedItem.IsSameRedeem(item);
                        });

                        redeems.Add(item);
                    }
                    }
                catch (Exception e)
                {
                    MiscUtils.WriteExceptionLog(e, "Process redeem list", "InitProductRedeems");
                }

                // Apps without items are left out here. InitRedeemList still gives them a row that
                // holds only the empty entry.
                if (redeems.Count > 0)
                {

                    redeemDict[project] = redeems;

                }
            }// end of loop dictionary

            return redeemDict;
        }

        /// <summary>
        /// Applies the same classification rules as InitProductRedeems to items already on screen,
        /// using the current ProjectLastOrderDictionary. It is called after the last order changes.
        /// It leaves Redeemed and RedeemRemoved untouched, so only the last-order flags and dates
        /// change.
        /// </summary>
        private void RefreshRedeemListByLastOrder(ObservableCollection<RedeemItem> Redeems, int project)
        {
            KeyValuePair<LastOrderType, JObject> lastOrderPair = CheckLastValidOrder(RedeemUtils.CouponAppDictionary[project], ProjectLastOrderDictionary);
            LastOrderType lastOrderType = lastOrderPair.Key;
            JObject lastOrder = lastOrderPair.Value;
            String lastOrderStartDateString = String.Empty;
            if (lastOrderType != LastOrderType.LastOrderNo)
            {
                lastOrderStartDateString = RedeemUtils.ConvertMillisecondToDateString(lastOrder.Value<string>("EffectiveDate"));
            }

            foreach (RedeemItem item in Redeems)
            {
                item.LastValidOrderType = lastOrderType;
                if (lastOrderType == LastOrderType.LastOrderNonCoupon)
                {
                    item.IsLastValidOrder = false;
                    item.RedeemToBeRemoved = item.Redeemed;
                    item.LastValidOrderStartDate = lastOrderStartDateString;
                }
                else if(lastOrderType == LastOrderType.LastOrderCoupon)
                {
                    // Uses the CusId field, which holds the same value that InitRedeemList passed
                    // to InitProductRedeems as cusid.
                    item.IsLastValidOrder = (CusId + "_" + item.SN).Equals(lastOrder.Value<string>("OrderReceiptID"));
                    item.RedeemToBeRemoved = item.Redeemed && (item.IsLastValidOrder == false);
                    item.LastValidOrderStartDate = lastOrderStartDateString;
                }
                else
                {
                    item.IsLastValidOrder = false;
                    item.RedeemToBeRemoved = false;
                    item.LastValidOrderStartDate = String.Empty;
                }
            }
        }

        // 1. there is any non expire last order (active or not coupon)
        // 2. there is any redeem can be activated
        // return LastOrderType and lastOrder
        private KeyValuePair<LastOrderType, JObject> CheckLastValidOrder(string projectName, Dictionary<string, JObject> lastOrderDict)
        {
            LastOrderType lastOrderType = LastOrderType.LastOrderNo;
            JObject lastOrderObj = null;
            try
            {


                if (lastOrderDict.ContainsKey(projectName))
                {
                    var lastOrder = lastOrderDict[projectName];

                    int state = lastOrder.Value<int>("CurrentState");
                    int pay = lastOrder.Value<int>("PaymentPlatform");

                    // Expired orders and orders in their pre-notify state count as no valid order,
                    // so they never block activation or trigger removal offers.
                    switch ((RedeemUtils.OrderState)state)
                    {
                        case RedeemUtils.OrderState.Expiration:
                        case RedeemUtils.OrderState.PreNotify:
                            return new KeyValuePair<LastOrderType, JObject>(lastOrderType, lastOrderObj);
                        default:
                            break;
                    }

                    // get the last order
                    lastOrderObj = lastOrder;

                    if (((RedeemUtils.OrderPaymentPlatform)pay)
                            == RedeemUtils.OrderPaymentPlatform.PcfAddon ||
                        ((RedeemUtils.OrderPaymentPlatform)pay)
                            == RedeemUtils.OrderPaymentPlatform.ExclusiveBundle)
                    {
                        lastOrderType = LastOrderType.LastOrderNonCoupon;
                    }
                    else
                    {
                        lastOrderType = LastOrderType.LastOrderCoupon;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception reaches this catch before lastOrderObj or the type is set, so the
                // result is still (LastOrderNo, null).
                FileLogger3.WriteLog(FileLogger3.Module_Account, "Check LastOrderType: " + e.Message);
            }
            return new KeyValuePair<LastOrderType, JObject>(lastOrderType, lastOrderObj);
        }

        /// <summary>
        /// Loads the locally removed items on the UI thread, then continues on a pool thread after
        /// the token arrives. That continuation fetches the last orders, queries the coupons, sends
        /// BI, and finally rebuilds the bound list through the Dispatcher. A blank token skips both
        /// server steps, so every app shows only its empty entry.
        /// </summary>
        private void InitRedeemList()
        {
            String cusid = CusId;
            String ticket = Ticket;

            List<RedeemItem> removedItems = LoadRemovedRedeemItems(cusid);

            RedeemUtils.GetToken(cusid, ticket).ContinueWith(async (result) =>
            {
                Dictionary<int, List<RedeemItem>> redeemDict = new Dictionary<int, List<RedeemItem>>();

                String token = result.Result;
                if(!String.IsNullOrWhiteSpace(token))
                {
                    // check last order first
                    try
                    {
                        // A failure here is logged and loading goes on. The coupon query then
                        // classifies against whatever entries were added before the failure.
                        await InitLastOrders();
                    }
                    catch (Exception e)
                    {
                        FileLogger3.WriteLog(FileLogger3.Module_Account, "GetRedeemLast: " + e.Message);
                        if (e.InnerException != null)
                        {
                            FileLogger3.WriteLog(FileLogger3.Module_Account, "GetRedeemLast inner: " + e.InnerException.Message);
                        }
                    }

                    //get products sn
                    try
                    {
                        redeemDict = await InitProductRedeems(cusid, token, ProjectLastOrderDictionary, removedItems);

                        //bi
                        SendRedeemBI(redeemDict, ProjectLastOrderDictionary);
                    }
                    catch (Exception e)
                    {
                        FileLogger3.WriteLog(FileLogger3.Module_Account, "GetProducts: " + e.Message);
                        if (e.InnerException != null)
                        {
                            FileLogger3.WriteLog(FileLogger3.Module_Account, "GetProducts inner: " + e.InnerException.Message);
                        }
                    }

                }

                // Invoke is needed because AppRedeemList is bound to an ItemsControl and
                // RedeemListViewLoading is a UI element. The continuation itself runs off the UI
                // thread.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    AppRedeemList.Clear();

                    // copy redeem Dictionary to Observable list
                    foreach (int project in RedeemUtils.CouponAppDictionary.Keys)
                    {
                        AppRedeemItem appRedeem = AppRedeemItem.CreateItem(RedeemUtils.CouponAppDictionary[project]);

                        if (redeemDict.ContainsKey(project))
                        {
                            foreach (RedeemItem redeem in redeemDict[project])
                            {
                                appRedeem.AddRedeem(redeem);
                            }
                        }

                        // Every app list ends with this empty entry, and RedeemButton_Click relies
                        // on it being Last(). It is made visible (RedeemRemoved = false) only when
                        // no real item is left visible. For example, with two items that were both
                        // removed earlier, the count is 0 and the empty entry shows. The count
                        // runs before the entry is added.
                        RedeemItem emptyRedeem = new RedeemItem("Empty", "http://www.vendor.example/");
                        // no any removed redeem item
                        if(appRedeem.RedeemList.Count(redeemItem => !redeemItem.RedeemRemoved) == 0)
                        {
                            emptyRedeem.RedeemRemoved = false;
                        }
                        appRedeem.AddRedeem(emptyRedeem);

                        AppRedeemList.Add(appRedeem);
                    }

                    // The loading indicator is hidden even when the token or the queries failed.
                    RedeemListViewLoading.Visibility = Visibility.Collapsed;

                });
                
            });


        }

        /// <summary>
        /// Sends one BI event per app found in redeemDict, in the form
        /// COUPON_app_productCount_itemCount, followed by one segment for each of the Plus, Pro and
        /// Ultra coupon types. Example for a type X with 2 coupons, 1 of them redeemed: after a
        /// non-coupon last order the segment is "_X_0_1_1", and otherwise it is "_X_1_1_0".
        /// </summary>
        private void SendRedeemBI(Dictionary<int, List<RedeemItem>> redeemDict, Dictionary<string, JObject> lastOrderDictionary)
        {
            //send BI
            //X for 1 Plus, 2 Pro, 3 Ultra; A for redeem count; B for available count
            int ProductCount = m_Model.Products.Count;
            foreach (int project in redeemDict.Keys)
            {
                String appName = RedeemUtils.CouponAppDictionary[project];
                KeyValuePair<LastOrderType, JObject> lastOrderPair = CheckLastValidOrder(appName, lastOrderDictionary);
                LastOrderType lastOrderType = lastOrderPair.Key;
                List<RedeemItem> redeemList = redeemDict[project];
                CouponType[] couponTypes = { CouponType.CouponTypePlus, CouponType.CouponTypePro, CouponType.CouponTypeUltra };

                String biRedeem = String.Format("COUPON_{0}_{1}_{2}",
                    appName,
                    ProductCount,
                    redeemList.Count);

                StringBuilder redeemStringBuilder = new StringBuilder(biRedeem);

                foreach(CouponType couponType in couponTypes)
                {
                    String couponTypeString = "coupon_" + (int)couponType + "_";
                    // A coupon counts toward a type when its SkuName contains "coupon_<n>_".
                    // Coupons that match none of the three types appear only in the total
                    // itemCount.
                    List<RedeemItem> redeemByCoupon = redeemList.FindAll(item => item.RedeemSkuName.Contains(couponTypeString));
                    int count = redeemByCoupon.Count(item => item.Redeemed);
                    //_X_0_A_B
                    if(lastOrderType == LastOrderType.LastOrderNonCoupon)
                    {
                        redeemStringBuilder.Append("_" + (int)couponType + "_0_" + count.ToString() + "_" + ((redeemByCoupon.Count - count)).ToString());
                    }
                    else
                    {
                        redeemStringBuilder.Append("_" + (int)couponType + "_" + ((redeemByCoupon.Count - count)).ToString() + "_" + count.ToString() + "_0");
                    }
                }

                m_Root.BISendEventForChild(
                    BI_SUBJECTS.MYASUS_ACCOUNT_CENTER,
                    redeemStringBuilder.ToString(),
                    BI_BEHAVIOR.Click,
                    BI_PAGES.MYASUS_MEMBER_CENTER_COUPON,
                    "3",
                    string.Empty,
                    1u
                    );
            }
        }

        /// <summary>
        /// Returns the removed redeems saved for this customer. Both the file name and the file
        /// content are encoded with cusid through DataCoder. A missing file, or any read, decode or
        /// parse failure (which is logged), yields an empty list.
        /// </summary>
        private List<RedeemItem> LoadRemovedRedeemItems(string cusid)
        {
            List<RedeemItem> removedItems = new List<RedeemItem>();
            String sUserPath = Path.Combine(m_Model.UserPath, DataCoder.Coder("UserRedeemProfile", cusid, false) + ".bin");
            try
            {
                if (File.Exists(sUserPath))
                {
                    String readData = File.ReadAllText(sUserPath);
                    removedItems = JsonConvert.DeserializeObject<List<RedeemItem>>(DataCoder.Decoder(readData, cusid));
                }
            }
            catch (Exception ex)
            {
                FileLogger3.WriteLog(FileLogger3.Module_Account, "Loaded UserRedeemProfile:" + ex.Message);
            }
            return removedItems;
        }

        /// <summary>
        /// Read-modify-write of the whole removed list: it loads the current file, appends the item
        /// and writes everything back encoded. Duplicates are not checked. On failure the item is
        /// not saved, although the caller has already updated the on-screen flags.
        /// </summary>
        private void AddRemovedRedeemItem(string cusid, RedeemItem item)
        {
            String sUserPath = Path.Combine(m_Model.UserPath, DataCoder.Coder("UserRedeemProfile", cusid, false) + ".bin");
            try
            {
                List<RedeemItem> removedItems = new List<RedeemItem>();
                if (File.Exists(sUserPath))
                {
                    String readData = File.ReadAllText(sUserPath);
                    removedItems = JsonConvert.DeserializeObject<List<RedeemItem>>(DataCoder.Decoder(readData, cusid));
                }
                removedItems.Add(item);
                File.WriteAllText(sUserPath, DataCoder.Coder(JsonConvert.SerializeObject(removedItems), cusid, true));
            }
            catch (Exception ex)
            {
                FileLogger3.WriteLog(FileLogger3.Module_Account, "Save UserRedeemProfile:" + ex.Message);
            }
        }

        private void RedeemDialog_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Window parentWindow = Application.Current.MainWindow;
            // A maximized parent is treated as starting at 0,0 instead of reading its Left/Top.
            var windowRect = new System.Drawing.Rectangle(parentWindow.WindowState == WindowState.Maximized ? 0 : (Int32)parentWindow.Left, parentWindow.WindowState == WindowState.Maximized ? 0 : (Int32)parentWindow.Top, (Int32)parentWindow.ActualWidth, (Int32)parentWindow.ActualHeight);
            // Centres over the parent. For example, a 1200x800 parent at (100,50) and a 600x400
            // dialog give Left = (1200-600)/2+100 = 400 and Top = (800-400)/2+50 = 250.
            double ptX = (windowRect.Width - ActualWidth) / 2 + windowRect.Left;
            double ptY = (windowRect.Height - ActualHeight) / 2 + windowRect.Top;

            this.Left = ptX;
            this.Top = ptY;
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        // apply or launch
        private async void RedeemButton_Click(object sender, RoutedEventArgs e)
        {
            RedeemItem redeemItem = (RedeemItem)((Button)sender).DataContext;

            if (redeemItem.Redeemed)
            {
                MiscUtils.WriteAccountLog("coupon: has redeemed", "RedeemButton_Click");
                // remove app button
                if (redeemItem.RedeemToBeRemoved)
                {
                    redeemItem.RedeemToBeRemoved = false;
                    redeemItem.RedeemRemoved = true;

                    //save user action
                    AddRemovedRedeemItem(CusId, redeemItem);

                    m_Root.BISendEventForChild(
                        BI_SUBJECTS.MYASUS_ACCOUNT_CENTER,
                        "COUPON_" + redeemItem.AppName + "_Redeem_Action_Remove",
                        BI_BEHAVIOR.Click,
                        BI_PAGES.MYASUS_MEMBER_CENTER_COUPON,
                        "3",
                        string.Empty,
                        1u
                        );


                    // update RedeemList UI
                    try
                    {
                        // First throws when no row matches the app name; that exception is caught
                        // and logged below.
                        AppRedeemItem appRedeem = AppRedeemList.First(appItem => appItem.AppName == RedeemUtils.CouponAppDictionary[redeemItem.Project]);
                        if(appRedeem.RedeemList.Count(listItem => !listItem.RedeemRemoved) == 0)
                        {
                            // the last AppRedeem in the last of the RedeemList is the empty button, set RedeemRemoved false
                            appRedeem.RedeemList.Last().RedeemRemoved = false;
                        }
                    }
                    catch(Exception exception)
                    {
                        MiscUtils.WriteExceptionLog(exception, "Change last order", "RedeemButton_Click");
                    }

                }
                else
                {
                    //定义程序的packageid
                    string PFN = redeemItem.PFN;

                    // The app's PFN and protocol decide whether it is installed. An installed app
                    // is started through its protocol URI; otherwise the Store page for that PFN
                    // is opened.
                    String protocol = redeemItem.Protocol;

                    bool detected = await Win32Utils.MiscUtils.CheckAppInstalled(PFN, protocol);
                    if (detected)
                    {
                        try
                        {
                            Process.Start(protocol);
                            m_Root.BISendEventForChild(
                                BI_SUBJECTS.MYASUS_ACCOUNT_CENTER,
                                "COUPON_" + redeemItem.AppName + "_Redeem_Action_Launch",
                                BI_BEHAVIOR.Click,
                                BI_PAGES.MYASUS_MEMBER_CENTER_COUPON,
                                "3",
                                string.Empty,
                                1u
                                );
                        }
                        catch (Exception exception)
                        {
                            FileLogger3.WriteLog(FileLogger3.Module_Account, "Launch " + redeemItem.AppName + " :" + exception.Message);
                        }
                    }
                    else
                    {
                        //打开Windows Store
                        Process.Start("ms-windows-store://pdp/?PFN=" + PFN);
                        m_Root.BISendEventForChild(
                            BI_SUBJECTS.MYASUS_ACCOUNT_CENTER,
                            "COUPON_" + redeemItem.AppName + "_Redeem_Action_Install",
                            BI_BEHAVIOR.Click,
                            BI_PAGES.MYASUS_MEMBER_CENTER_COUPON,
                            "3",
                            string.Empty,
                            1u
                            );
                    }
                }
            }
            else
            {
                // get last valid order
                MiscUtils.WriteAccountLog("coupon: not redeemed", "RedeemButton_Click");
                // Passing firstcall = true means every activation click asks the RefreshAutoRenew
                // endpoint for the current last order.
                KeyValuePair<bool, JObject> lastOrderResult = 
                    await RedeemLastRefreshAutoRenew(redeemItem.AppName, CusId, Ticket, m_Model.UserProfileData.EMail, true);

                // Get token and last valid order
                if (lastOrderResult.Key)
                {
                    JObject lastOrder = lastOrderResult.Value;

                    // update last receiptid to local file
                    String lastOrderReceiptId = lastOrder != null && lastOrder.ContainsKey("OrderReceiptID") ? lastOrder.Value<string>("OrderReceiptID") : string.Empty;
                    // These fall back to NoPlatform and None when the order is null or lacks the
                    // field, so the blocking check below cannot match.
                    int lastOrderPlatform = lastOrder != null && lastOrder.ContainsKey("PaymentPlatform") ? lastOrder.Value<int>("PaymentPlatform") : (int)RedeemUtils.OrderPaymentPlatform.NoPlatform;
                    int lastOrderState = lastOrder != null && lastOrder.ContainsKey("CurrentState") ? lastOrder.Value<int>("CurrentState") : (int)RedeemUtils.OrderState.None;
                    MiscUtils.WriteAccountLog("coupon: last " + lastOrderPlatform + ", " + lastOrderState, "RedeemButton_Click");

                    {
                        // When the server's receipt ID differs from the locally saved one, the
                        // dictionary, the saved receipt ID and the on-screen classification are
                        // all refreshed before going on. A null order is stored too, and
                        // CheckLastValidOrder then reads it as LastOrderNo.
                        if (lastOrderReceiptId !=
                            RedeemUtils.GetLastOrderReceiptId(redeemItem.Project))
                        {
                            MiscUtils.WriteAccountLog("coupon: last changed", "RedeemButton_Click");
                            ProjectLastOrderDictionary[redeemItem.AppName] = lastOrder;
                            //write to local;
                            await RedeemUtils.SetLastOrderReceiptIdAsync(redeemItem.Project, lastOrderReceiptId);
                            try
                            {
                                AppRedeemItem appRedeem =
                                    AppRedeemList.First(appItem => appItem.AppName == RedeemUtils.CouponAppDictionary[redeemItem.Project]);
                                RefreshRedeemListByLastOrder(appRedeem.RedeemList, redeemItem.Project);
                            }
                            catch (Exception exception)
                            {
                                MiscUtils.WriteExceptionLog(exception, "Change last order", "RedeemButton_Click");
                            }
                        }

                        if (lastOrder != null)
                        {
                            // Activation is blocked only by an add-on or bundle order in a live
                            // state, meaning a state other than None, Expiration or PreNotify. A
                            // coupon-based last order does not block here.
                            if (lastOrderPlatform == (int)RedeemUtils.OrderPaymentPlatform.PcfAddon
                                || lastOrderPlatform == (int)RedeemUtils.OrderPaymentPlatform.ExclusiveBundle)
                            {
                                if (lastOrderState != (int)RedeemUtils.OrderState.None
                                    && lastOrderState != (int)RedeemUtils.OrderState.Expiration
                                    && lastOrderState != (int)RedeemUtils.OrderState.PreNotify)
                                {
                                    MiscUtils.WriteAccountLog("coupon: could not activate", "RedeemButton_Click");
                                    // The message is queued at Background priority so it shows
                                    // after this handler returns; the return below skips the
                                    // confirmation dialog.
                                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
                                       () => {
                                           Window wnd = MessageDialogCreator.Create1BtnDialog(m_Root.m_ThemeDelegator,
                                            (string)m_Model.GetDynamicMember("RedeemHasSubscribeActivateCoupon"),
                                            (String)m_Model.GetDynamicMember("PostiveButtonContent"), String.Empty,
                                            this.Resources.Contains("GeneralCautionImage") ? (BitmapImage)this.Resources["GeneralCautionImage"] : null);
                                           wnd.Owner = Application.Current.MainWindow;// Required to block the parent window
                                           wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                           wnd.ShowDialog();
                                       }));
                                    return;
                                }
                            }
                        }
                    }

                    //dialog to warn
                    MiscUtils.WriteAccountLog("coupon: could activate", "RedeemButton_Click");
                    // The validity period shown runs from today to today plus UsagePeriod days.
                    // For example, UsagePeriod "365" shows today through today + 365 days.
                    String startDate = RedeemUtils.GetDateString(DateTime.Today);
                    String endDate = RedeemUtils.GetDateString(DateTime.Today.AddDays(Double.Parse(redeemItem.RedeemUsagePeriod)));
                    // The plan name defaults to Pro and is replaced for Plus or Ultra, then
                    // substituted for the <%plan%> placeholder in the subtitle.
                    String plan = StaticStringUtils.RedeemPro;
                    if(redeemItem.RedeemCouponType == CouponType.CouponTypePlus)
                    {
                        plan = StaticStringUtils.RedeemPlus;
                    }
                    else if(redeemItem.RedeemCouponType == CouponType.CouponTypeUltra)
                    {
                        plan = StaticStringUtils.RedeemUltra;
                    }
                    String subTitle = StaticStringUtils.RedeemGlidexOneYearTrial.Replace("<%plan%>", plan);
                    CustomizedAlertDialogWithSubtitle dialog = MessageDialogCreator.CreateBtnDialog(m_Root.m_ThemeDelegator,
                            StaticStringUtils.RedeemHaveBriveriaPcFriendCoupon + "\n" + StaticStringUtils.RedeemValidityPeriod + startDate + " - " + endDate,
                            StaticStringUtils.RedeemActivate,
                            StaticStringUtils.RedeemNotNow,
                            StaticStringUtils.RedeemActivateBriveriaPcFriendCoupon,
                            subTitle,
                            (BitmapImage)this.Resources[(m_Root.m_ThemeDelegator.Theme == 0 ? "RedeemTitleImageLight" : "RedeemTitleImageDark")]);
                    dialog.ShowDialog();
                    // On OK, the loading overlay stays up around the apply call and is dismissed
                    // on both success and failure. On cancel, BI records the app and the project
                    // number.
                    if (dialog.Result == MessageBoxResult.OK)
                    {
                        //start loading
                        m_Root.EventAppLoadingPageShowForChild(APP_DialogDefine.AppLoadingShowType.BIG_LOADING_WITH_MESSAGE, string.Empty);

                        // apply
                        KeyValuePair<bool, JObject> applyResult = await RedeemApply(redeemItem);
                        // process the result
                        if (applyResult.Key)
                        {
                            // The effective date now comes from the apply response, and the item
                            // is marked redeemed before the list is reclassified.
                            redeemItem.RedeemEffectiveDate = applyResult.Value.Value<string>("EffectiveDate");
                            redeemItem.Redeemed = true;

                            try
                            {
                                AppRedeemItem appRedeem =
                                    AppRedeemList.First(appItem => appItem.AppName == RedeemUtils.CouponAppDictionary[redeemItem.Project]);

                                // Makes the newly applied coupon the last valid order of its app,
                                // so the other redeemed coupons become removable.
                                ChangeLastOrder(appRedeem.RedeemList, applyResult.Value);
                            }
                            catch (Exception exception)
                            {
                                MiscUtils.WriteExceptionLog(exception, "Change last order", "RedeemButton_Click");
                            }
                        }
                        else
                        {
                            Window wnd = MessageDialogCreator.Create1BtnDialog(m_Root.m_ThemeDelegator,
                               (string)m_Model.GetDynamicMember("ServerNoResponse"),
                               (String)m_Model.GetDynamicMember("PostiveButtonContent"), String.Empty,
                               this.Resources.Contains("GeneralCautionImage") ? (BitmapImage)this.Resources["GeneralCautionImage"] : null);
                            wnd.Owner = Application.Current.MainWindow;// Required to block the parent window
                            wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            wnd.ShowDialog();
                        }

                        //end loading
                        m_Root.EventAppLoadingPageShowForChild(APP_DialogDefine.AppLoadingShowType.DISMISS_LOADING, string.Empty);

                    }
                    else
                    {
                        m_Root.BISendEventForChild(
                            BI_SUBJECTS.MYASUS_ACCOUNT_CENTER,
                            "COUPON_" + redeemItem.AppName + "_Redeem_" + redeemItem.Project + "_Cancel",
                            BI_BEHAVIOR.Click,
                            BI_PAGES.MYASUS_MEMBER_CENTER_COUPON,
                            "3",
                            string.Empty,
                            1u
                            );
                    }
                }
                else
                {
                    MiscUtils.WriteAccountLog("coupon: error", "RedeemButton_Click");
                    Window wnd = MessageDialogCreator.Create1BtnDialog(m_Root.m_ThemeDelegator,
                               (string)m_Model.GetDynamicMember("ServerNoResponse"),
                               (String)m_Model.GetDynamicMember("PostiveButtonContent"), String.Empty,
                               this.Resources.Contains("GeneralCautionImage") ? (BitmapImage)this.Resources["GeneralCautionImage"] : null);
                    wnd.Owner = Application.Current.MainWindow;// Required to block the parent window
                    wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    wnd.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Fetches the last order for one app, refreshing the token on each attempt. Only general
        /// exceptions are retried, up to 3 attempts. An IncorrectResponseStatusException is logged
        /// and ends the loop at once with a false result. For example, two network failures
        /// followed by a success return true on the third attempt. Success can carry a null order.
        /// </summary>
        private async Task<KeyValuePair<bool, JObject>> RedeemLastRefreshAutoRenew(string appName, String cusid, String ticket, String mail, bool firstcall)
        {
            KeyValuePair < bool, JObject > result = new KeyValuePair<bool, JObject>(false, null);

            int counter = 0; // try three times
            while (counter < 3)
            {
                try
                {
                    String token = await RedeemUtils.GetToken(cusid, ticket);

                    JObject lastResult = null;
                    if(firstcall)
                    {
                        lastResult = await Win32Utils.ApiUtils.RedeemRefreshAutoRenew(appName.ToLower(), cusid, mail, token, 4, "");
                    }
                    else
                    {
                        lastResult = await Win32Utils.ApiUtils.RedeemLast(appName.ToLower(), cusid, mail, token);
                    }


                    result = new KeyValuePair<bool, JObject>(true, lastResult);
                    // The last-order timer is started only after a successful fetch.
                    RedeemUtils.StartLastTimer();
                }
                catch (BriveriaApi.IncorrectResponseStatusException e)
                {
                    FileLogger3.WriteLog(FileLogger3.Module_Account, "Coupon " + (firstcall ? "refreshautorenew: " : "last: ") + e.Message);

                }
                catch (Exception e)
                {
                    FileLogger3.WriteLog(FileLogger3.Module_Account, "Coupon " + (firstcall ? "refreshautorenew: " : "last: ") + e.Message);
                    counter++;
                    continue;
                }
                break;
            }

            return result;
        }


        /// <summary>
        /// Applies one coupon using SN, SkuName, Model, Project and the user's email and region.
        /// The token is fetched once and reused for every attempt. The retry rules match
        /// RedeemLastRefreshAutoRenew: general exceptions retry up to 3 times, and a
        /// response-status exception stops at once with false.
        /// </summary>
        private async Task<KeyValuePair<bool, JObject>> RedeemApply(RedeemItem item)
        {
            KeyValuePair<bool, JObject> result = new KeyValuePair<bool, JObject>(false, null);

            String cusid = CusId;
            String ticket = Ticket;
            JObject queryItem = new JObject();
            queryItem.Add("SN", item.SN);
            queryItem.Add("SkuName", item.RedeemSkuName);
            queryItem.Add("Model", item.Model);
            queryItem.Add("Project", item.Project);
            queryItem.Add("Email", m_Model.UserProfileData.EMail);
            queryItem.Add("Region", m_Model.UserProfileData.Country);

            string token = await RedeemUtils.GetToken(cusid, ticket);

            // try three times
            for (int counter = 0; counter < 3; counter++)
            {
                try
                {
                    JObject jsonResult = await Win32Utils.ApiUtils.RedeemApply(cusid, token, queryItem);
                    result = new KeyValuePair<bool, JObject>(true, jsonResult);
                }
                catch (BriveriaApi.IncorrectResponseStatusException e)
                {
                    FileLogger3.WriteLog(FileLogger3.Module_Account, "Coupon Apply: " + e.Message);
                }
                catch (Exception e)
                {
                    FileLogger3.WriteLog(FileLogger3.Module_Account, "Coupon Apply: " + e.Message);
                    continue;
                }
                break;
            }

            return result;
        }

        /// <summary>
        /// Marks the coupon whose CusId_SN equals the new receipt ID as the last valid coupon order
        /// and flags every other redeemed coupon for removal. All items get the coupon order type
        /// and the order's start date. Unlike RefreshRedeemListByLastOrder, it never clears
        /// RedeemToBeRemoved. An exception, such as one from a null order, is logged and can leave
        /// the list partly updated.
        /// </summary>
        private void ChangeLastOrder(ObservableCollection<RedeemItem> redeemList, JObject lastOrder)
        {
            try
            {
                String lastOrderReceiptId = lastOrder.Value<string>("OrderReceiptID");
                String lastOrderStart = RedeemUtils.ConvertMillisecondToDateString(lastOrder.Value<string>("EffectiveDate"));
                foreach (RedeemItem redeem in redeemList)
                {
                    if ((CusId + "_" + redeem.SN).Equals(lastOrderReceiptId))
                    {
                        redeem.IsLastValidOrder = true;
                        redeem.LastValidOrderType = LastOrderType.LastOrderCoupon;
                        redeem.LastValidOrderStartDate = lastOrderStart;
                    }
                    else
                    {
                        if (redeem.Redeemed)
                        {
                            redeem.RedeemToBeRemoved = true;
                        }
                        redeem.IsLastValidOrder = false;
                        redeem.LastValidOrderType = LastOrderType.LastOrderCoupon;
                        redeem.LastValidOrderStartDate = lastOrderStart;
                    }
                }
            }
            catch(Exception e)
            {
                MiscUtils.WriteExceptionLog(e, "", "ChangeLastOrder");
            }

        }

        private void OnCustomScrollViewerChanged(object sender, ScrollChangedEventArgs e)
        {

        }



        #region TC
        /// <summary>
        /// The terms view and the list view share the dialog, and only one of them is visible at a
        /// time.
        /// </summary>
        private void RedeemMorInfoHyperlink_Click(object sender, RoutedEventArgs e)
        {
            RedeemTCGrid.Visibility = Visibility.Visible;
            RedeemGrid.Visibility = Visibility.Collapsed;
        }

        private void RedeemCloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void RedeemTCCloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Returns from the terms view to the coupon list without reloading any data.
        /// </summary>
        private void RedeemTCBackButton_Click(object sender, RoutedEventArgs e)
        {
            RedeemTCGrid.Visibility = Visibility.Collapsed;
            RedeemGrid.Visibility = Visibility.Visible;
        }

        private void TCProductHyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Opens the FAQ link on a pool thread so that starting the shell handler does not
            // block the UI.
            Task.Run(() => {
                Process.Start(StaticStringUtils.RedeemTCMessage1FaqUrl);
            });
        }
        #endregion
    }

}
