/*
 * Runs the signed-in account page. The constructor fills the shared singleton model with profile
 * text and the service menu, then lays out controls for the main window's width; the layout is
 * redone whenever that width changes. Loaded subscribes to model, theme and feedback-manager
 * events. It then replays any navigation request left on the root (register a device, feedback,
 * coupon or redemption) and clears it so the request runs once. Unloaded removes those
 * subscriptions and stores that the quick tip should stay hidden. User actions open modal dialogs
 * wrapped in loading-overlay calls on the root, navigate through the root, or send analytics
 * events. The feedback panel and the account drop-down attach their control handlers when opened
 * and detach them when closed.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using BriveriaApi.Params;
using BriveriaApi.Utils;
using Ema.Model;
using UserCenter.Utils;
using BriveriaApi;
using BriveriaApi.Api;
using System.ComponentModel;
using BriveriaApi.Api.MemberCenter;
using System.Collections.Specialized;
using Microsoft.Win32;
using Win32Utils;
using MiscUtils = Win32Utils.MiscUtils;
using BaseUI.Dialog;
using BI.Event.Defines;
using Briveria.Custom;

namespace UserCenter.Pages
{
    /// <summary>
    /// Interaction logic for UserCenterPageV3.xaml
    /// </summary>
    public partial class UserCenterPageV3 : Page, IPageContext
    {
        /// <summary>
        /// Source tag passed to every log call in this class, so log lines can be filtered by page.
        /// </summary>
        private const string ClassName = "UserCenterPageV3";
        /// <summary>
        /// Local-setting key for the quick tips. A stored boolean false hides the tip canvas at
        /// construction. The page writes false on Unloaded, when a tip sequence is dismissed, and
        /// when a navigation request arrives. So the tips can appear at most on the first visit.
        /// </summary>
        private const string ShowQuickTipKey = "ShowUserCenterPageQuickTip";

        /// <summary>
        /// Hosting root, supplied by the constructor. It provides the theme delegator, page
        /// navigation, the loading overlay, analytics events, the login dialog and product refresh
        /// for this page.
        /// </summary>
        private UserCenterRootV3 m_Root;
        /// <summary>
        /// Shared singleton model that is also the DataContext. Because every page instance gets
        /// the same object, lists and flags on it outlive a single page and must be reset where the
        /// page rebuilds them.
        /// </summary>
        private UserCenterPluginModel m_Model;

        /// <summary>
        /// Login manager singleton. In this page it is only used to sign the user out after a
        /// confirming dialog.
        /// </summary>
        private BriveriaSsoLoginManager m_LoginManager = BriveriaSsoLoginManager.GetInstance();

        /// <summary>
        /// Product tile widths written to the model. The count-based rule in ResetLayout picks the
        /// maximum only when there are three or fewer products; later branches can override it.
        /// Example: window width 1100 with 2 products gives 280, but width 800 with 2 products ends
        /// at 180.
        /// </summary>
        private const double ProductItemWidthMax = 280;
        private const double ProductItemWidthMin = 180;

        //宽窄模式判断条件（针对 portrait 模式设备）
        //Responsive breakpoint #1
        private string LayoutType = "Normal";
        /// <summary>
        /// Feedback manager singleton. Its start, fail, complete and suspend events are attached on
        /// Loaded and detached on Unloaded.
        /// </summary>
        private FeedbackHubManager m_FeedbackManager = FeedbackHubManager.GetInstance();
        /// <summary>
        /// Star rating copied from the last feedback object handed to _CreateAndStartFeedback. It
        /// is written from a thread-pool thread.
        /// </summary>
        private int Star = 1;
        /// <summary>
        /// Return target for the register-device flow. It is filled from the navigation parameter
        /// BackPath. When it is non-empty, _RegisterNewProductButton_Click navigates back to it
        /// with a result query once the dialog closes, then empties it.
        /// </summary>
        private string BackPath = string.Empty;

        /// <summary>
        /// Win32 import that moves keyboard focus to a native window handle, such as the handle
        /// GetHwnd reads from a popup.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("User32.dll")]
        public static extern IntPtr SetFocus(IntPtr hWnd);

        /// <summary>
        /// Prepares static state only. Event subscriptions wait for Loaded so that they can be
        /// undone symmetrically on Unloaded.
        /// </summary>
        public UserCenterPageV3(UserCenterRootV3 root)
        {
            // Must run first: every named element used below (buttons, grids, quick tips) only
            // exists after the XAML has been loaded.
            InitializeComponent();
            // The FeedbackHubControl built above has already looked up its texts, so the table is loaded.
            this.Resources.MergedDictionaries.Add(LanguageManager.GetCurrentLanguageDictionary());
            // The root is stored before SetRoot and SetThemeDelegator read it below.
            m_Root = root;
            m_Model = UserCenterPluginModel.GetInstance();

            // 读取UserProfile信息， 为UI显示准备数据
            m_Model.CenterAccountNameText = m_Model.UserProfileData.NickName;
            // The region comes from the extra user data rather than from the profile object used
            // for the name and account text.
            m_Model.CenterRegionText = m_Model.UserExtraData.RegionFullName;
            // Prefers the e-mail address and falls back to the login name when the e-mail is null,
            // empty or whitespace. Example: EMail "" and Login "user01" gives "user01".
            m_Model.CenterAccountText = string.IsNullOrWhiteSpace(m_Model.UserProfileData.EMail) ? m_Model.UserProfileData.Login : m_Model.UserProfileData.EMail;

            // Binding the model here makes XAML bindings pick up the texts, service list and
            // product width set on it.
            this.DataContext = m_Model;

            // Loaded and Unloaded can fire more than once over a page's life, so both handlers are
            // written to be repeatable.
            this.Loaded += new RoutedEventHandler(UserCenterPageV3_Loaded);
            // Unloaded undoes the subscriptions Loaded made.
            this.Unloaded += new RoutedEventHandler(UserCenterPageV3_Unloaded);
            // Passing true for handledEventsToo means the wheel still reaches ListView_MouseWheel
            // after the list box's own scrolling has marked it handled. The outer BigScrollViewer
            // therefore scrolls even when the pointer is over the product list.
            ProductListBox.AddHandler(Control.MouseWheelEvent, new MouseWheelEventHandler(this.ListView_MouseWheel), true);

            // 显示兑换按钮
            RedeemButton.Visibility = Visibility.Visible;

            // The model is a singleton, so without clearing first, each newly built page would
            // append a second copy of every menu entry.
            m_Model.ServiceList.Clear();
            if (m_Model.HasPassword)
            {
                // The password entry is offered only to accounts with a password. Its second
                // argument, "Password", is the tag UserCenterServiceList_SelectionChanged matches
                // on; the same applies to "Profile" and "Logout" below.
                m_Model.ServiceList.Add(new ViewModel.ViewModelBase.ComboBoxItemInfo((string)m_Model.GetDynamicMember("CenterChangePassword"), "Password", "", ""));
            }
            // Display texts come from localized dynamic members. The (string) cast throws if a
            // member is not a string, unlike the "as string" reads used for the quick tips.
            m_Model.ServiceList.Add(new ViewModel.ViewModelBase.ComboBoxItemInfo((string)m_Model.GetDynamicMember("CenterEditProfile"), "Profile", "", ""));
            // Logout is always the last entry, whether or not the password entry was added.
            m_Model.ServiceList.Add(new ViewModel.ViewModelBase.ComboBoxItemInfo((string)m_Model.GetDynamicMember("CenterLogout"), "Logout", "", ""));

            // 检查当前保存的产品列表
            _CheckProducts();

            //反馈控件设定主题
            this.FeedbackHubControl.SetRoot(m_Root);
            // Gives the feedback control the same theme source the page uses, so its colours
            // follow theme switches.
            this.FeedbackHubControl.SetThemeDelegator (m_Root.m_ThemeDelegator);

            //响应布局调整
            this.ResetLayout(Application.Current.MainWindow.Width);

            //快速说明
            FeedbackQuickTip.Title = string.Empty;
            // Quick-tip texts are read with "as string", so a missing or non-string member leaves
            // the text null instead of throwing.
            FeedbackQuickTip.Description = m_Model.GetDynamicMember("QuickTipFeedback") as string;
            FeedbackQuickTip.AcceptBtnText = m_Model.GetDynamicMember("QuickTipNext") as string;
            FeedbackQuickTip.CancelBtnText = m_Model.GetDynamicMember("ProfileCancel") as string;

            // Second tip of the two-step sequence. It becomes visible only after the first tip is
            // accepted.
            NewProductQuickTip.Title = string.Empty;
            NewProductQuickTip.Description = m_Model.GetDynamicMember("QuickTipRegisterNewProduct") as string;
            NewProductQuickTip.AcceptBtnText = m_Model.GetDynamicMember("PostiveButtonContent") as string;
            NewProductQuickTip.CancelBtnText = m_Model.GetDynamicMember("ProfileCancel") as string;
            // 已显示过的快速说明不再显示 (ShowQuickTipKey 由关闭/离开页面时写入)
            if (false.Equals(MiscUtils.GetLocalSettingValue(ShowQuickTipKey)))
            {
                // Only a stored boxed false matches. A missing setting (null) or any other value
                // leaves the canvas as declared in XAML.
                QuickTipCanvas.Visibility = Visibility.Hidden;
            }

            //是否注册产品后返回上一个页面
            BackPath = string.Empty;
            // The account drop-down button is shown here; OpenDropDownButton_Click opens the popup
            // it controls.
            OpenDropDownButton.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 根据窗口宽度获得当前的Layout类型
        /// </summary>
        /// <param name="w">窗口宽度</param>
        /// <returns>Layout类型，包括：Normal、Narrow、Large</returns>
        private string CheckLayoutType(double w)
        {
            // Example: 639 gives "Narrow", 640 gives "Normal", 1279 gives "Normal" and 1280 gives
            // "Large". These bounds are exclusive, while ResetLayout treats 640 and 1280
            // inclusively, so a width of exactly 640 is narrow there but "Normal" here.
            if (w < 640)
            {
                return "Narrow";    // < 640
            }
            else if (w < 1280)
            {
                return "Normal";    // >= 640 and < 1280
            }
            else
            {
                return "Large";     // >= 1280
            }
        }

        /// <summary>
        /// 根据窗口宽度设置产品图片宽度和页面布局
        /// </summary>
        /// <param name="w">窗口宽度</param>
        private void ResetLayout(double w)
        {
            // Three bands: up to 960, up to 1280, and above 1280. The first band is split again at
            // 640. Each band writes the full set of layout properties, so moving from any band to
            // any other leaves no stale value behind.
            if (w <= 960)
            {
                // Hidden by default in this band; only the 640-or-less sub-branch shows it again.
                ProductExpandAllCheckBox.Visibility = Visibility.Hidden;

                //设置Model中产品图片的宽度
                if (m_Model._RawProducts.Count > 3)
                    m_Model.CenterProductItemWidth = ProductItemWidthMin;
                else
                    m_Model.CenterProductItemWidth = ProductItemWidthMax;

                // 如果服务列表是展开的，则切换到折叠型
                if (ExpandedServiceListGrid.Visibility == Visibility.Visible)
                {
                    // At these widths the expanded service menu is swapped for the collapsed combo
                    // box. The check means the swap is only made when the expanded one is showing.
                    ExpandedServiceListGrid.Visibility = Visibility.Hidden;
                    CollapsedServiceListGrid.Visibility = Visibility.Visible;
                }

                // Narrowest layout: decorative images, avatar and title padding are removed, and
                // the product list moves from beside the add button to below it.
                if (w <= 640)
                {
                    LeftTopImageGrid.Visibility = Visibility.Hidden;
                    LeftPattern.LeftPatternImgVisibility = System.Windows.Visibility.Hidden;
                    RightPattern.RightPatternImageVisibility = System.Windows.Visibility.Hidden;
                    // Zero-width columns and margins reclaim the space the hidden images used.
                    PageTitleGridColumn1.Width = new GridLength(0);
                    UserNameTextBlock.Margin = new Thickness(0);
                    ConteintTitleGridColumn.Width = new GridLength(0);
                    BigScrollViewer.Margin = new Thickness(24, 0, 24, 00);
                    LeftTopImage.Visibility = Visibility.Hidden;
                    m_Model.CenterProductItemWidth = ProductItemWidthMin;
                    UserAvatarImageGrid.Visibility = Visibility.Hidden;
                    UserAvatarImage.Visibility = Visibility.Hidden;
                    // The add button's column takes all the remaining width. The list's old column
                    // shrinks to zero and the list is placed in row 1, column 0 underneath.
                    RegisterNewProductButtonColumn.Width = new GridLength(1, GridUnitType.Star);
                    ProductListBoxColumn.Width = new GridLength(0);
                    ProductListBoxRow1.Height = GridLength.Auto;
                    ProductListBox.SetValue(Grid.RowProperty, 1);
                    ProductListBox.SetValue(Grid.ColumnProperty, 0);
                    // A fixed 120-unit height shows only part of the list. The expand check box,
                    // visible from here on, switches between this height and automatic height.
                    ProductListBox.Height = 120;
                    ProductExpandAllCheckBox.Visibility = Visibility.Visible;
                    // Resetting the box to unchecked keeps it consistent with the 120 height just
                    // set.
                    ProductExpandAllCheckBox.IsChecked = false;
                }
                else
                {
                    // Widths over 640 and up to 960 restore the side-by-side layout.
                    LeftTopImageGrid.Visibility = Visibility.Visible;
                    LeftPattern.LeftPatternImgVisibility = System.Windows.Visibility.Visible;
                    RightPattern.RightPatternImageVisibility = System.Windows.Visibility.Visible;
                    PageTitleGridColumn1.Width = new GridLength(48);
                    BigScrollViewer.Margin = new Thickness(48, 48, 48, 0);
                    LeftTopImage.Visibility = Visibility.Visible;
                    // Overrides the count-based width chosen above, so this band always ends with
                    // the minimum tile width.
                    m_Model.CenterProductItemWidth = ProductItemWidthMin;
                    UserAvatarImageGrid.Visibility = Visibility.Visible;
                    UserAvatarImage.Visibility = Visibility.Visible;
                    RegisterNewProductButtonColumn.Width = GridLength.Auto;
                    ProductListBoxColumn.Width = new GridLength(1, GridUnitType.Star);
                    ProductListBoxRow1.Height = GridLength.Auto;
                    // Row 0, column 1 puts the product list back beside the add button.
                    ProductListBox.SetValue(Grid.RowProperty, 0);
                    ProductListBox.SetValue(Grid.ColumnProperty, 1);
                    // NaN means automatic height, so the whole list is shown and no expand box is
                    // needed.
                    ProductListBox.Height = Double.NaN;
                    ProductExpandAllCheckBox.Visibility = Visibility.Hidden;
                    ProductExpandAllCheckBox.IsChecked = false;
                }
            }
            else if (w <= 1280)
            {
                // Widths over 960 and up to 1280: the same side-by-side layout, but the tile width
                // follows the product count and the service menu is expanded.
                LeftTopImageGrid.Visibility = Visibility.Visible;
                LeftPattern.LeftPatternImgVisibility = System.Windows.Visibility.Visible;
                RightPattern.RightPatternImageVisibility = System.Windows.Visibility.Visible;
                PageTitleGridColumn1.Width = new GridLength(48);
                LeftTopImage.Visibility = Visibility.Visible;
                UserAvatarImageGrid.Visibility = Visibility.Visible;
                UserAvatarImage.Visibility = Visibility.Visible;
                RegisterNewProductButtonColumn.Width = GridLength.Auto;
                ProductListBoxColumn.Width = new GridLength(1, GridUnitType.Star);
                ProductListBoxRow1.Height = GridLength.Auto;
                ProductListBox.SetValue(Grid.RowProperty, 0);
                ProductListBox.SetValue(Grid.ColumnProperty, 1);
                BigScrollViewer.Margin = new Thickness(48, 48, 48, 0);
                ProductListBox.Height = Double.NaN;
                ProductExpandAllCheckBox.Visibility = Visibility.Hidden;
                ProductExpandAllCheckBox.IsChecked = false;
                // More than three products use narrow tiles so more fit per row. Example: 4
                // products gives 180 and 3 gives 280.
                if (m_Model._RawProducts.Count > 3)
                    m_Model.CenterProductItemWidth = ProductItemWidthMin;
                else
                    m_Model.CenterProductItemWidth = ProductItemWidthMax;
                // Reverses the collapse done for narrower widths, so widening the window brings
                // the expanded menu back.
                if (ExpandedServiceListGrid.Visibility != System.Windows.Visibility.Visible)
                {
                    ExpandedServiceListGrid.Visibility = Visibility.Visible;
                    CollapsedServiceListGrid.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                // Above 1280: the same layout as the middle band, except the tile width is always
                // the minimum regardless of count.
                LeftTopImageGrid.Visibility = Visibility.Visible;
                LeftPattern.LeftPatternImgVisibility = System.Windows.Visibility.Visible;
                RightPattern.RightPatternImageVisibility = System.Windows.Visibility.Visible;
                PageTitleGridColumn1.Width = new GridLength(48);
                LeftTopImage.Visibility = Visibility.Visible;
                UserAvatarImageGrid.Visibility = Visibility.Visible;
                UserAvatarImage.Visibility = Visibility.Visible;
                RegisterNewProductButtonColumn.Width = GridLength.Auto;
                ProductListBoxColumn.Width = new GridLength(1, GridUnitType.Star);
                ProductListBoxRow1.Height = GridLength.Auto;
                ProductListBox.SetValue(Grid.RowProperty, 0);
                ProductListBox.SetValue(Grid.ColumnProperty, 1);
                BigScrollViewer.Margin = new Thickness(48, 48, 48, 0);
                ProductListBox.Height = Double.NaN;
                ProductExpandAllCheckBox.Visibility = Visibility.Hidden;
                ProductExpandAllCheckBox.IsChecked = false;
                m_Model.CenterProductItemWidth = ProductItemWidthMin;
                if (ExpandedServiceListGrid.Visibility != System.Windows.Visibility.Visible)
                {
                    ExpandedServiceListGrid.Visibility = Visibility.Visible;
                    CollapsedServiceListGrid.Visibility = Visibility.Hidden;
                }
            }
            // The tips are positioned relative to buttons that the layout just moved, so they are
            // placed again. This is skipped while the canvas is not visible;
            // QuickTipCanvas_IsVisibleChanged places them when it appears.
            if (QuickTipCanvas.Visibility == Visibility.Visible)
            {
                //调整QuickTip位置
                ResetQuickTipLocation ();
            }
        }
        /// <summary>
        /// Scrolls the outer page by the wheel delta. Delta is positive when the wheel turns away
        /// from the user, so subtracting it scrolls up. Example: offset 300 with Delta 120 (one
        /// notch) gives 180.
        /// </summary>
        private void ListView_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // Guards against the wheel event arriving before the scroll viewer element exists.
            if (BigScrollViewer != null )
            {
                BigScrollViewer.ScrollToVerticalOffset(BigScrollViewer.VerticalOffset - e.Delta);
            }
        }

        #region - UI看板变化响应 -
        //*****************************************************************************
        //
        // UI 看板变化响应
        //
        //*****************************************************************************

        public void UIThemeChangeDoOtherThingCallBack(int style, int theme)
        {
            // Theme 0 selects the light images and 1 the dark ones. Any other value leaves the
            // images unchanged but is still passed to the drop-down below.
            if (theme == 0)
            {
                // 如果是LIGHT主题
                ProductListBoxRefreshButton.NormalImage = (BitmapImage)this.Resources["GeneralRefreshImageLight"];
                // The same image is used for every button state, so the refresh icon does not
                // change on hover or press.
                ProductListBoxRefreshButton.HoverImage = (BitmapImage)this.Resources["GeneralRefreshImageLight"];
                ProductListBoxRefreshButton.PressedImage = (BitmapImage)this.Resources["GeneralRefreshImageLight"];
                ProductListBoxRefreshButton.DisabledImage = (BitmapImage)this.Resources["GeneralRefreshImageLight"];
                RedeemButtonImage.Source = (BitmapImage)this.Resources["RedeemImageLight"];
                // The expand icon comes from a packaged resource URI and is decoded again on every
                // theme change. The other images are shared resources looked up in this page's
                // dictionary.
                OpenDropDownButton.NormalImage = new BitmapImage(new Uri(@"pack://application:,,,/BriveriaNoLogin;component/Images/Sso/briveria_ico_expand_light.png"));
                OpenDropDownButton.HoverImage = new BitmapImage(new Uri(@"pack://application:,,,/BriveriaNoLogin;component/Images/Sso/briveria_ico_expand_light.png"));
                OpenDropDownButton.PressedImage = new BitmapImage(new Uri(@"pack://application:,,,/BriveriaNoLogin;component/Images/Sso/briveria_ico_expand_light.png"));
                OpenDropDownButton.DisabledImage = new BitmapImage(new Uri(@"pack://application:,,,/BriveriaNoLogin;component/Images/Sso/briveria_ico_expand_light.png"));
            }
            else if (theme == 1)
            {
                ProductListBoxRefreshButton.NormalImage = (BitmapImage)this.Resources["GeneralRefreshImageDark"];
                ProductListBoxRefreshButton.HoverImage = (BitmapImage)this.Resources["GeneralRefreshImageDark"];
                ProductListBoxRefreshButton.PressedImage = (BitmapImage)this.Resources["GeneralRefreshImageDark"];
                ProductListBoxRefreshButton.DisabledImage = (BitmapImage)this.Resources["GeneralRefreshImageDark"];
                RedeemButtonImage.Source = (BitmapImage)this.Resources["RedeemImageDark"];
                OpenDropDownButton.NormalImage = new BitmapImage(new Uri(@"pack://application:,,,/BriveriaNoLogin;component/Images/Sso/briveria_ico_expand_dk.png"));
                OpenDropDownButton.HoverImage = new BitmapImage(new Uri(@"pack://application:,,,/BriveriaNoLogin;component/Images/Sso/briveria_ico_expand_dk.png"));
                OpenDropDownButton.PressedImage = new BitmapImage(new Uri(@"pack://application:,,,/BriveriaNoLogin;component/Images/Sso/briveria_ico_expand_dk.png"));
                OpenDropDownButton.DisabledImage = new BitmapImage(new Uri(@"pack://application:,,,/BriveriaNoLogin;component/Images/Sso/briveria_ico_expand_dk.png"));
            }

            // Runs for every theme value, so the account drop-down always receives the current
            // theme.
            this.SsoManagerDropDown.SetTheme(theme);
        }

        private void UIThemeChanged(int style, int theme)
        {
            // Hands the page and the image-swapping callback above to the shared theme routine, so
            // the page-specific images follow the same style and theme pair.
            BaseUI.ThemeDelegator.DoUIThemeChange(style, theme, this, new BaseUI.ThemeDelegator.UIThemeChangeDoOtherThingCallBack(UIThemeChangeDoOtherThingCallBack));
        }

        #endregion - 看板变化响应 -

        //*****************************************************************************
        //
        // 页面事件处理
        //
        //*****************************************************************************

        #region - 页面事件处理 -

        private void UserCenterPageV3_Unloaded(object sender, RoutedEventArgs e)
        {
            // Each line mirrors a subscription made in UserCenterPageV3_Loaded. Leaving one
            // attached would keep the singletons calling into a page that is no longer shown.
            m_Model.Products.CollectionChanged -= Products_CollectionChanged;
            m_Model.PropertyChanged -= M_Model_PropertyChanged;

            // 取消主题响应
            m_Root.m_ThemeDelegator.UIThemeChanged -= UIThemeChanged;

            // 取消反馈Hub事件
            m_FeedbackManager.FeedbackStartHandler -= FeedbackStartHandler;
            // The feedback manager is a singleton, so its events would otherwise keep this page
            // alive and showing dialogs after it leaves.
            m_FeedbackManager.FeedbackFailHandler -= FeedbackFailHandler;
            m_FeedbackManager.FeedbackCompleteHandler -= FeedbackCompleteHandler;
            m_FeedbackManager.FeedbackSuspendHandler -= FeedbackSuspendHandler;
            // Any exception from reaching the main window during unload is swallowed, so the
            // quick-tip setting below is still written.
            try
            {
                Application.Current.MainWindow.SizeChanged -= UserCenterPageV3_SizeChanged;
            }catch(Exception e1)
            { }

            //不再显示Quick Tip
            MiscUtils.SetLocalSettingValue(ShowQuickTipKey, false);
        }

        /// <summary>
        /// 处理Adobe兑换跳转
        /// </summary>
        /// <returns></returns>
        private async Task _HandleAdobeRedemption()
        {
            // Local设备未鉴别，重新鉴别
            if (m_Model.LocalDeviceRegistered == UserCenterPluginModel.DeviceRegisterStatus.DeviceUnknown)
            {
                // The device status is refreshed only while it is still unknown, under a loading
                // overlay that is hidden right after the check. Later calls reuse the stored
                // status.
                m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.ONLY_LOADING);
                // The branches below read the status after this check, so an unknown device is
                // resolved before the flow chooses a branch.
                await m_Model.CheckLocalDeviceRegistered();
                m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.HIDE);
            }

            // 设备已经被注册, 且是本人注册
            if (m_Model.LocalDeviceRegistered == UserCenterPluginModel.DeviceRegisterStatus.DeviceRegistered)
            {
                // 如果还没有取得Adobe Url，则读取1次
                m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.ONLY_LOADING);

                // The URL is fetched only when the model has none, so the URL from an earlier
                // click is reused.
                if (string.IsNullOrWhiteSpace(m_Model.AdobeRedemptionUrl))
                {
                    for (int i = 0; i < 1; i += 1)
                    {
                        // Builds the request from the qualification flag, the device serial
                        // number, the country the device was shipped to, the CusId field of the
                        // profile JSON and the user's e-mail. The result, possibly empty, is
                        // stored on the model.
                        m_Model.AdobeRedemptionUrl = await AdobeUtils.GetRedemptionUrlEventSite(
                            m_Model.AdobeQualified,
                            m_Model.CurrentDeviceSN,
                            m_Model.LocalDeviceShipOutCountry,
                            m_Model.UserProfile.Value<string>("CusId"),
                            m_Model.UserProfileData.EMail);

                        if (!string.IsNullOrWhiteSpace(m_Model.AdobeRedemptionUrl))
                        {
                            break;
                        }
                    }
                }
                // The overlay shown before the fetch is hidden before either dialog below appears.
                m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.HIDE);

                // With a URL, the page shows a one-button information dialog while the link opens.
                // Without one, it shows a server-not-responding warning with the caution image
                // when that resource exists.
                if (!string.IsNullOrWhiteSpace(m_Model.AdobeRedemptionUrl))
                {
                    // 使用默认浏览器访问Redemption Url
                    // 提示用户在用哪个网址
                    CustomizedAlertDialog dialog = MessageDialogCreator.Create1BtnDialog(
                        m_Root.m_ThemeDelegator,
                        (string)m_Model.GetDynamicMember("AdobeRedemptDialogMessage"),
                        (string)m_Model.GetDynamicMember("PostiveButtonContent"),
                        (string)m_Model.GetDynamicMember("AdobeRedemptNow"),
                        null);
                    // NEXT_MSG_BOX is shown before each modal dialog and HIDE after it. Because
                    // ShowDialog blocks, HIDE runs only once the dialog is closed.
                    m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.NEXT_MSG_BOX);

                    // The URL is launched on a separate thread, so starting the external handler
                    // does not hold up the UI thread that is about to show the dialog.
                    new System.Threading.Thread(() =>
                    {
                        Process.Start(m_Model.AdobeRedemptionUrl);
                    }).Start();

                    dialog.ShowDialog();
                    m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.HIDE);
                }
                else
                {
                    // 通知客户无法取得Adobe Redept链接
                    CustomizedAlertDialog dialog = MessageDialogCreator.Create1BtnDialog(
                        m_Root.m_ThemeDelegator,
                        (string)m_Model.GetDynamicMember("ServerNoResponse"),
                        (string)m_Model.GetDynamicMember("PostiveButtonContent"),
                        string.Empty,
                        (this.Resources.Contains("GeneralCautionImage")) ? (BitmapImage)this.Resources["GeneralCautionImage"] : null);
                    m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.NEXT_MSG_BOX);
                    dialog.ShowDialog();
                    m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.HIDE);
                }
            }
            else if (m_Model.LocalDeviceRegistered == UserCenterPluginModel.DeviceRegisterStatus.DeviceRegisteredOther)
            {
                // The device is registered to another account. The second button's result, Cancel,
                // is the one that signs the user out.
                CustomizedAlertDialog dialog = MessageDialogCreator.Create2BtnDialog(
                    m_Root.m_ThemeDelegator,
                    (string)m_Model.GetDynamicMember("AdobeAlertDialogMessage"),
                    (string)m_Model.GetDynamicMember("AdobeAlertDialogOk"),
                    (string)m_Model.GetDynamicMember("AdobeAlertDialogCancel"),
                    string.Empty,
                    (this.Resources.Contains("GeneralCautionImage")) ? (BitmapImage)this.Resources["GeneralCautionImage"] : null);
                m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.NEXT_MSG_BOX);
                dialog.ShowDialog();
                m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.HIDE);
                // Only Cancel triggers the sign-out. Closing the dialog in any other way leaves
                // the session as it was.
                if (dialog.Result == MessageBoxResult.Cancel)
                {
                    MetroEventSource.Log.FunctionInner(ClassName, "Now to logout", "_HandleAdobeRedemption");
                    await m_LoginManager.Logout();
                }
            }
            else if (m_Model.LocalDeviceRegistered == UserCenterPluginModel.DeviceRegisterStatus.DeviceUnregistered)
            {
                // An unregistered device opens the register dialog prefilled with this device's
                // serial number, passed as the event Source. Whatever the branch, the pending
                // navigation item is cleared afterwards so a later page load does not repeat this
                // request.
                _RegisterNewProductButton_Click(
                    RegisterNewProductButton,
                    new RoutedEventArgs(Button.ClickEvent, m_Model.CurrentDeviceSN));
            }

            //设置为空，确保第二次页面跳转不会再次执行上一页面设置
            m_Root.NavigationItem = null;
        }

        /// <summary>
        /// Runs on every load. Each event subscription is removed before it is added, so reloading
        /// the page leaves exactly one handler per event.
        /// </summary>
        private void UserCenterPageV3_Loaded(object sender, RoutedEventArgs e)
        {
            // 监听产品列表变化
            m_Model.Products.CollectionChanged += Products_CollectionChanged;

            // Updates the refresh icon and loading indicator whenever the model raises a change
            // for their flags.
            m_Model.PropertyChanged += M_Model_PropertyChanged;

            // 响应UI变化
            m_Root.m_ThemeDelegator.UIThemeChanged -= UIThemeChanged;
            // Removing before adding prevents a second subscription when Loaded fires again
            // without an Unloaded in between.
            m_Root.m_ThemeDelegator.UIThemeChanged += UIThemeChanged;
            // Applies the current theme at once instead of waiting for the next theme change.
            this.UIThemeChanged(m_Root.m_ThemeDelegator.Style, m_Root.m_ThemeDelegator.Theme);

            // 反应反馈中心事件
            m_FeedbackManager.FeedbackStartHandler -= FeedbackStartHandler;
            // Each pair follows the same remove-then-add pattern, so the feedback handlers run
            // once per event.
            m_FeedbackManager.FeedbackStartHandler += FeedbackStartHandler;
            m_FeedbackManager.FeedbackFailHandler -= FeedbackFailHandler;
            m_FeedbackManager.FeedbackFailHandler += FeedbackFailHandler;
            m_FeedbackManager.FeedbackCompleteHandler -= FeedbackCompleteHandler;
            m_FeedbackManager.FeedbackCompleteHandler += FeedbackCompleteHandler;
            m_FeedbackManager.FeedbackSuspendHandler -= FeedbackSuspendHandler;
            m_FeedbackManager.FeedbackSuspendHandler += FeedbackSuspendHandler;

            //页面间跳转
            if (m_Root.NavigationItem != null)
            {
                // The navigation item is JSON: RelativePath names the action, and Params is an
                // array whose first element holds the page parameters. Example:
                // {"RelativePath":"ToRegisterDevice","Params":[{"SN":"…","BackPath":"…"}]}.
                String NavigationUrl = m_Root.NavigationItem.Value<string>("RelativePath");
                JArray NavigationParameter = m_Root.NavigationItem.ContainsKey("Params") ? m_Root.NavigationItem.Value<JArray>("Params") : null;
                // PageParameter is null when there is no Params key or the array is empty. The SN
                // and BackPath reads below then throw and are caught.
                JObject PageParameter = (NavigationParameter == null) ? null : ((NavigationParameter.Count > 0) ? (JObject)NavigationParameter[0] : null);
                // Any navigation request dismisses the quick tips and stores that choice, so they
                // do not cover the dialog that is about to open.
                QuickTipCanvas.Visibility = Visibility.Hidden;
                MiscUtils.SetLocalSettingValue(ShowQuickTipKey, false);
                if (NavigationUrl == "ToRegisterDevice")
                {
                    string OOBESN = string.Empty;
                    // The empty default means the register dialog still opens, though not
                    // prefilled, when the serial number cannot be read.
                    try
                    {
                        // When PageParameter is null this call throws. The exception is logged and
                        // OOBESN keeps its empty default.
                        OOBESN = PageParameter.Value<string>("SN"); //序列号
                    }
                    catch (Exception e1)
                    {
                        FileLogger3.WriteLog(FileLogger3.Module_Account, "ToRegisterDevice: " + e1.Message);
                        MetroEventSource.Log.FunctionInner(ClassName, "No SN parameter", "UserCenterPageV3_Loaded");
                    }

                    try
                    {
                        // BackPath is read only on this route. It makes
                        // _RegisterNewProductButton_Click navigate back with the dialog result
                        // afterwards.
                        BackPath = PageParameter.Value<string>("BackPath");//是否返回参数
                    }
                    catch (Exception e1)
                    {
                        FileLogger3.WriteLog(FileLogger3.Module_Account, "ToRegisterDevice: " + e1.Message);
                        MetroEventSource.Log.FunctionInner(ClassName, "No BackPath parameter", "UserCenterPageV3_Loaded");
                    }

                    // Passing the serial number as Source makes e.Source a string, which selects
                    // the prefilled dialog constructor.
                    _RegisterNewProductButton_Click(
                        RegisterNewProductButton,
                        new RoutedEventArgs(Button.ClickEvent, OOBESN));
                }
                else if (NavigationUrl == "ExtendedWarranty")
                {
                    // Uses the same register dialog as ToRegisterDevice but reads no BackPath, so
                    // no navigation back follows unless BackPath was already set.
                    string OOBESN = string.Empty;
                    try
                    {
                        OOBESN = PageParameter.Value<string>("SN"); //序列号
                    }
                    catch (Exception e1)
                    {
                        FileLogger3.WriteLog(FileLogger3.Module_Account, "ToRegisterDevice: " + e1.Message);
                        MetroEventSource.Log.FunctionInner(ClassName, "No SN parameter", "UserCenterPageV3_Loaded");
                    }

                    _RegisterNewProductButton_Click(
                    RegisterNewProductButton,
                    new RoutedEventArgs(Button.ClickEvent, OOBESN));
                }
                else if (NavigationUrl == "ToFeedbackHub")
                {
                    // Has the same effect as clicking the feedback button, including its analytics
                    // event.
                    FeedbackButton_Click(FeedbackButton, new EventArgs());
                }
                else if (NavigationUrl == "ToCoupon")
                {
                    // Opens the redeem dialog directly; ToCoupon and the redeem button lead to the
                    // same dialog.
                    _RedeemButton_Click(RedeemButton, new RoutedEventArgs(Button.ClickEvent));
                }
                else if (NavigationUrl == "ToAdobeRedemption")
                {
                    // The call is not awaited, so Loaded continues and the navigation item is
                    // cleared while the redemption flow waits on its network calls.
                    _HandleAdobeRedemption();
                }

                //设置为空，确保第二次页面跳转不会再次执行上一页面设置
                m_Root.NavigationItem = null;
            }

            // Unloaded removes this handler, inside a try.
            Application.Current.MainWindow.SizeChanged += UserCenterPageV3_SizeChanged;
            // PropertyChanged only covers later changes, so both indicators are synced here with
            // the model's current flags.
            ProductListBoxLoading.Visibility = (m_Model.ShowRefreshProductsLoading) ? Visibility.Visible : Visibility.Collapsed ;
            ProductListBoxRefreshButton.Visibility = (m_Model.ShowRefreshProductsIcon) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Reacts to only the two refresh flags. Other model property changes are ignored here.
        /// </summary>
        private void M_Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ((e.PropertyName == "ShowRefreshProductsIcon") || (e.PropertyName == "ShowRefreshProductsLoading"))
            {
                // Invoke marshals the update onto the UI thread and waits for it, because the
                // flags can change on a background thread. On the UI thread itself it runs
                // directly.
                Application.Current.Dispatcher.Invoke(new System.Action (()=>{
                    ProductListBoxLoading.Visibility = (m_Model.ShowRefreshProductsLoading) ? Visibility.Visible : Visibility.Collapsed;
                    ProductListBoxRefreshButton.Visibility = (m_Model.ShowRefreshProductsIcon) ? Visibility.Visible : Visibility.Collapsed;
                }));
            }
        }

        #region - FeedbackHub 事件处理 -
        /// <summary>
        /// Hides the overlay that FeedbackSendButton_Click showed, but only once the reported
        /// percent reaches 100. Lower values are only logged.
        /// </summary>
        void FeedbackCompleteHandler(int id, int percent)
        {
            MetroEventSource.Log.FunctionInner(ClassName, "Sent " + percent.ToString(), "FeedbackCompleteHandler");

            if (percent == 100)
            {
                // 隐藏加载动画
                m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.HIDE);
            }
        }

        /// <summary>
        /// The outer Invoke moves to the UI thread. The inner Invoke is then already on that thread
        /// and runs inline, so the dialog shows, blocks until closed, and the failure is logged
        /// only after that.
        /// </summary>
        void FeedbackFailHandler(int id, string message)
        {
            // 取消显示
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.HIDE);

                //通知客户反馈发送失败
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {

                    // The failure dialog reuses the server-not-responding text and is centered on
                    // the main window.
                    Window dialog = MessageDialogCreator.Create1BtnDialog(
                       m_Root.m_ThemeDelegator,
                       (string)m_Model.GetDynamicMember("ServerNoResponse"),
                       (string)m_Model.GetDynamicMember("PostiveButtonContent"),
                       string.Empty,
                       (this.Resources.Contains("GeneralCautionImage")) ? (BitmapImage)this.Resources["GeneralCautionImage"] : null); ;
                    dialog.Owner = Application.Current.MainWindow;
                    dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.NEXT_MSG_BOX);
                    dialog.ShowDialog();
                    m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.HIDE);

                }));
                FileLogger3.WriteLog(FileLogger3.Module_Account, "Processing feedback " + id.ToString() + " error: " + message);
            }));
        }

        void FeedbackSuspendHandler(int id)
        {
        }

        void FeedbackStartHandler(int id)
        {
        }
        #endregion

        // Products List事件响应
        /// <summary>
        /// 将添加产品按钮居左，并设置其文字
        /// </summary>
        private void _CheckProducts()
        {
            // 将添加产品的按钮打开
            RegisterNewProductButton.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;

            // Runs at construction and on every product collection change. It resets the add
            // button's alignment and caption; neither depends on how many products there are.
            m_Model.CenterAddProductContent = (string)m_Model.GetDynamicMember("CenterMyProductAdd");
        }

        /// <summary>
        /// The product collection can change from a background refresh, so the update is marshalled
        /// onto the UI thread.
        /// </summary>
        private void Products_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                _CheckProducts();
            }));
        }

        /// <summary>
        /// Only width changes trigger a new layout; a height-only resize is ignored because every
        /// band is chosen by width.
        /// </summary>
        private void UserCenterPageV3_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.WidthChanged)
            {
                ResetLayout(e.NewSize.Width);
            }
        }

        /// <summary>
        /// Returning true lets the host leave this page at any time without a confirmation.
        /// </summary>
        public bool ConfirmExit()
        {
            return true;
        }
        #endregion

        //*****************************************************************************
        //
        // 页面交互响应
        //
        //*****************************************************************************
        
        #region - 用户交互处理 -

        /// <summary>
        /// 修改密码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChangePasswordButton_Click(object sender, RoutedEventArgs e)
        {
            // Reached both from the button and from the "Password" service-menu entry.
            ChangePasswordButtonReal_Click(sender, e);
        }

        /// <summary>
        /// 非Microsoft账户，修改密码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChangePasswordButtonReal_Click(object sender, RoutedEventArgs e)
        {
            // TransparentGrid covers the page while the modal dialog is open and is collapsed
            // again once ShowDialog returns.
            TransparentGrid.Visibility = Visibility.Visible;
            Window dialog = new ChangePasswordDialogV3(m_Root);
            dialog.Owner = Application.Current.MainWindow;
            m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.NEXT_MSG_BOX);
            dialog.ShowDialog();
            m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.HIDE);
            TransparentGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 编辑个人信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EditProfileButton_Click(object sender, RoutedEventArgs e)
        {
            // Reached both from the button and from the "Profile" service-menu entry.
            MetroEventSource.Log.FunctionInAndOut(ClassName, InAndOut.In, "EditProfileButton_Click");

            // 刷新一下对话框上的个人信息
            m_Model.UserProfile = MiscUtils.GetUserData();

            // Example: a PluginCOMMPath of "P" gives "P/EditProfile?NeedConfirm=1". The base path
            // is passed separately as the second argument.
            string relativePath = m_Model.PluginCOMMPath + "/EditProfile?NeedConfirm=1";
            m_Root.NavigateToPageForChild(relativePath, m_Model.PluginCOMMPath);
            MetroEventSource.Log.FunctionInAndOut(ClassName, InAndOut.Out, "EditProfileButton_Click");
        }

        /// <summary>
        /// 退出登录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void LogoutButton_Click(object sender, RoutedEventArgs e)
        {
            // async void, because it is an event handler that awaits the sign-out. It is also
            // called directly from the service-menu selection handler.
            MetroEventSource.Log.FunctionInAndOut(ClassName, InAndOut.In, "LogoutButton_Click");
            TransparentGrid.Visibility = Visibility.Visible;
            LogoutDialogV3 dialog = new LogoutDialogV3(m_Root);
            dialog.Owner = Application.Current.MainWindow;
            m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.NEXT_MSG_BOX);
            dialog.ShowDialog();
            m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.HIDE);
            TransparentGrid.Visibility = Visibility.Collapsed;

            // Only an OK result signs the user out. Cancelling just removes the overlay.
            if (dialog.Result == MessageBoxResult.OK)
            {
                // 点击确认需要做的事情
                MetroEventSource.Log.FunctionInner(ClassName, "Now to logout", "LogoutButton_Click");
                await m_LoginManager.Logout();
            }
            MetroEventSource.Log.FunctionInAndOut(ClassName, InAndOut.Out, "LogoutButton_Click");
        }

        /// <summary>
        /// 注册产品
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _RegisterNewProductButton_Click(object sender, RoutedEventArgs e)
        {
            // Entered from the add button, from navigation requests (with a serial number as
            // Source) and from the redemption flow for unregistered devices.
            MetroEventSource.Log.FunctionInAndOut(ClassName, InAndOut.In, "_RegisterNewProductButton_Click");

            // Sends a product-register click event to the root's analytics before the dialog
            // opens.
            m_Root.BISendEventForChild(
                BI_SUBJECTS.MYASUS_ACCOUNT_CENTER,
                "Account_Member_ProductRegister",
                BI_BEHAVIOR.Click,
                BI_PAGES.MYASUS_MEMBER_CENTER_PRODUCT,
                "3",
                string.Empty,
                1);

            TransparentGrid.Visibility = Visibility.Visible;
            RegisterDeviceDialogV3 dialog;
            // A direct button click has the button as Source and RegisterNewProductButton_Click
            // passes empty arguments, so both open the plain dialog. Only a string Source gives
            // the prefilled one.
            if ((e.Source != null) && (e.Source is string))
            {
                dialog = new RegisterDeviceDialogV3(m_Root, e.Source as string);
            }
            else
            {
                dialog = new RegisterDeviceDialogV3(m_Root);
            }

            dialog.Owner = Application.Current.MainWindow;
            m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.NEXT_MSG_BOX);
            dialog.ShowDialog();
            m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.HIDE);

            // After a successful registration, the product list is refreshed on a thread-pool
            // thread after a 2-second sleep. The UI thread is not blocked, and the dialog's flow
            // continues straight away.
            if (dialog.Result == MessageBoxResult.OK)
            {
                // 请求一下当前产品清单， 为UI显示准备数据
                Task.Run(() =>
                {
                    // 先睡眠2秒再刷新产品清单
                    System.Threading.Thread.Sleep(2000);
                    // The refresh is keyed by the CusId field of the stored profile JSON.
                    m_Root.RefreshUserProduct(m_Model.UserProfile.Value<string>("CusId"));
                });
            }

            //执行页面返回
            if (!string.IsNullOrWhiteSpace(BackPath))
            {
                // Builds the return URL from the dialog result. Example: BackPath "P" gives
                // "P?Result=0" on OK, or "P?Result=1&ErrMessage=" followed by the dialog's error
                // message as is otherwise.
                string relativePath = BackPath;
                if (dialog.Result == MessageBoxResult.OK)
                {
                    relativePath += "?Result=0";
                }
                else
                {
                    relativePath += "?Result=1&ErrMessage=" + dialog.ErrorMessage;
                }

                m_Root.NavigateToPageForChild(relativePath, "");
                // Cleared so a later manual registration does not navigate back again.
                BackPath = string.Empty;
            }

            TransparentGrid.Visibility = Visibility.Collapsed;
            MetroEventSource.Log.FunctionInAndOut(ClassName, InAndOut.Out, "_RegisterNewProductButton_Click");
        }

        /// <summary>
        /// Opens the detail page for a product on mouse down. ContainerFromElement finds the list
        /// item holding the element under the pointer, or null for a click outside any item.
        /// </summary>
        private void ProductListBox_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MetroEventSource.Log.FunctionInAndOut(ClassName, InAndOut.In, "ProductListBox_PreviewMouseDown");
            ListBoxItem item = ItemsControl.ContainerFromElement(ProductListBox, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (item != null)
            {
                //将选择的产品信息存储到Model中
                m_Model.mProductInfoItem = item.DataContext as ProductInfoItemExtended;
                // The analytics label embeds the product's model name, for example
                // "Account_Member_Product(X1)".
                m_Root.BISendEventForChild(BI_SUBJECTS.MYASUS_ACCOUNT_CENTER, "Account_Member_Product(" + m_Model.mProductInfoItem.Model + ")",
                    BI_BEHAVIOR.Click, BI_PAGES.MYASUS_MEMBER_CENTER_PRODUCT, "3", string.Empty, 1);
                String commPath = m_Model.PluginCOMMPath;
                String subRelativePath = "/ExtendedWarranty";

                m_Root.NavigateToPageForChild(commPath + subRelativePath, commPath);
                // Marking the event handled stops the list box from processing the press, such as
                // changing its selection, since the page navigates away.
                e.Handled = true;
            }
            else
            {
                // A click outside any item falls through to normal list-box handling.
                e.Handled = false;
            }
            MetroEventSource.Log.FunctionInAndOut(ClassName, InAndOut.Out, "ProductListBox_PreviewMouseDown");
        }

        private void HistoryItemButton_Click(object sender, RoutedEventArgs e)
        {

        }
        #endregion
        //*****************************************************************************
        //
        // BRIVERIA Msgbox 页面事件响应
        //
        //*****************************************************************************

        #region - 动态弹出框触发事件 -


        /// <summary>
        /// 打开反馈对话框
        /// </summary>
        private void FeedbackGrid_Opened()
        {
            //响应对话框退出事件
            this.FeedbackHubControl.CancelClick -= this.FeedbackCancelButton_Click;
            // Each control event is removed before it is added, so reopening the panel leaves a
            // single subscription. FeedbackGrid_Closed removes all four again.
            this.FeedbackHubControl.CancelClick += this.FeedbackCancelButton_Click;

            //响应对话框发送按钮事件
            this.FeedbackHubControl.SendClick -= this.FeedbackSendButton_Click;
            this.FeedbackHubControl.SendClick += this.FeedbackSendButton_Click;

            //响应隐私权政策点击事件
            this.FeedbackHubControl.PPClick -= this.FeedbackPP_Click;
            this.FeedbackHubControl.PPClick += this.FeedbackPP_Click;

            //响应关闭事件
            this.FeedbackHubControl.CloseHandler -= this.FeedbackClose;
            // Once the handlers are attached, the control is reset with the user's e-mail so each
            // opening starts from a fresh form.
            this.FeedbackHubControl.CloseHandler += this.FeedbackClose;

            //重新设置Feedback Hub
            this.FeedbackHubControl.Reset(m_Model.UserProfileData.EMail);
        }

        private void FeedbackClose(object sender, EventArgs e)
        {
            // Collapsing BigGrid changes its visibility, which runs FeedbackGrid_Closed and
            // detaches the control's handlers.
            BigGrid.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void FeedbackPP_Click(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// 关闭反馈对话框
        /// </summary>
        private void FeedbackGrid_Closed()
        {
            //响应对话框退出事件
            this.FeedbackHubControl.PPClick -= this.FeedbackPP_Click;
            // Mirrors the subscriptions made in FeedbackGrid_Opened, then ResetGrid clears the
            // control's state.
            this.FeedbackHubControl.CancelClick -= this.FeedbackCancelButton_Click;
            this.FeedbackHubControl.SendClick -= this.FeedbackSendButton_Click;
            this.FeedbackHubControl.CloseHandler -= this.FeedbackClose;

            //清空Feedback Hub
            this.FeedbackHubControl.ResetGrid();
        }

        /// <summary>
        /// 关闭反馈对话框
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FeedbackCancelButton_Click(object sender, EventArgs e)
        {
            // Collapsing the panel goes through the dispatcher. The model's star and text reset
            // then clear what the user entered, and the control is reset with the user's e-mail.
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                // 取消显示
                BigGrid.Visibility = System.Windows.Visibility.Collapsed;
            }));

            // Zero stars and reset texts make the next opening start empty.
            m_Model.FeedbackStar = 0;
            m_Model.ResetFeedbackText(false);

            // 清除保存的反馈Hub的信息
            this.FeedbackHubControl.Reset(m_Model.UserProfileData.EMail);
        }

        /// <summary>
        /// 发送反馈
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FeedbackSendButton_Click(object sender, FeedbackHubControl.FeedbackEventArgs e)
        {
            MetroEventSource.Log.FunctionInAndOut(ClassName, InAndOut.In, "FeedbackSendButton_Click");

            // Shows the overlay with a localized loading text. FeedbackCompleteHandler at 100
            // percent or FeedbackFailHandler hides it again.
            m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.NEXT_MSG_BOX, (string)m_Model.GetDynamicMember("FeedbackHubLoading"));

            FeedbackHubManager.FeedbackInformationObject bo = e.FeedbackContent;
            // Only a non-null feedback object is passed on.
            if (bo != null)
            {
                _CreateAndStartFeedback(bo);
            }
        }

        /// <summary>
        /// Copies the star rating on a thread-pool thread. Any exception there is logged and does
        /// not reach the caller.
        /// </summary>
        private void _CreateAndStartFeedback(FeedbackHubManager.FeedbackInformationObject bo)
        {
            Task.Run(async () =>
            {
                try
                {
                    Star = bo.Star;
                }
                catch (Exception e)
                {
                    FileLogger3.WriteLog(FileLogger3.Module_Account, "Send Feedback Error: " + e.Message);
                }
            });
        }


        #endregion

        //*****************************************************************************
        //
        // 对话框 别人界面点击 事件
        //
        //*****************************************************************************

        #region - 弹出框 别人界面点击 事件 -

        private IntPtr GetHwnd(Popup popup)
        {
            // Popup content is hosted in its own HwndSource, so the child's presentation source
            // gives the native handle of the popup window.
            return ((HwndSource)PresentationSource.FromVisual(popup.Child)).Handle;
        }

        private void FeedbackButton_Click(object sender, EventArgs e)
        {
            // Sends the feedback-button analytics event, then only makes BigGrid visible.
            // FeedbackGrid_IsVisibleChanged attaches and resets the control.
            m_Root.BISendEventForChild(BI_SUBJECTS.MYASUS_ACCOUNT_CENTER,
                "Feedbackhub_BTN", BI_BEHAVIOR.Click,
                BI_PAGES.MYASUS_MEMBER_CENTER_ACCOUNT, "3", string.Empty, 1);
            BigGrid.Visibility = System.Windows.Visibility.Visible;
            return;
        }

        /// <summary>
        /// 反馈中心可见性属性发生变化的时候，打开/关闭反馈中心
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FeedbackGrid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Reads BigGrid's IsVisible, which is false whenever the grid or any ancestor is
            // hidden, so hiding a parent also takes the close path.
            if (BigGrid.IsVisible)
            {
                this.FeedbackGrid_Opened();
            }
            else
            {
                this.FeedbackGrid_Closed();
            }
        }

        /// <summary>
        /// 反馈中心大容器上响应按键，目前只响应ESC按键
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BigGrid_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape on the outer grid collapses the panel without marking the key handled.
            if (e.Key == Key.Escape)
            {
                BigGrid.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 反馈中心外层容器上响应按键，目前只响应ESC按键
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FeedbackGrid_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Marks Escape handled after collapsing, so it is not processed again further up the
            // tree.
            if (e.Key == Key.Escape)
            {
                BigGrid.Visibility = System.Windows.Visibility.Collapsed;
                e.Handled = true;
            }
        }

        /// <summary>
        /// 反馈中心点击灰色部分时关闭反馈中心
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BigGrid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Any mouse down that reaches BigGrid closes the panel. FeedbackGrid_MouseDown marks
            // presses inside the feedback area as handled so they are not treated as clicks on the
            // grey backdrop.
            if (BigGrid.Visibility == Visibility.Visible)
            {
                BigGrid.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 反馈中心所在容器接收到鼠标事件后，终止事件向上传播
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FeedbackGrid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Stops mouse-down events here so they do not bubble on to handlers further up, such
            // as one that closes the panel.
            e.Handled = true;
        }

        /// <summary>
        /// A null IsChecked, the indeterminate state, changes nothing. Checked shows the whole list
        /// at automatic height; unchecked returns to the fixed 120 height used by the narrow
        /// layout.
        /// </summary>
        private void ProductExpandAllCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (ProductExpandAllCheckBox.IsChecked != null)
            {
                if (ProductExpandAllCheckBox.IsChecked.Value)
                {
                    ProductListBox.Height = Double.NaN;
                }
                else
                {
                    ProductListBox.Height = 120;
                }
            }
        }

        /// <summary>
        /// Passes empty arguments, so Source is null and the register dialog opens without a serial
        /// number.
        /// </summary>
        private void RegisterNewProductButton_Click(object sender, EventArgs e)
        {
             _RegisterNewProductButton_Click(sender, new RoutedEventArgs());
        }

        #endregion

        //*****************************************************************************
        //
        // BRIVERIA ComboBox 项目点击
        //
        //*****************************************************************************
        #region - BRIVERIA ComboBox 项目点击 -

        private void UserCenterServiceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first newly selected item is used. Its User1 tag, set when the service list
            // was built in the constructor, selects the action; an unknown tag does nothing.
            if (e.AddedItems.Count > 0)
            {
                ViewModel.ViewModelBase.ComboBoxItemInfo item = (ViewModel.ViewModelBase.ComboBoxItemInfo)e.AddedItems[0];
                if (item.User1 == "Password")
                {
                    ChangePasswordButton_Click(ChangePasswordButton, new RoutedEventArgs());
                }
                else if (item.User1 == "Profile")
                {
                    EditProfileButton_Click(EditProfileButton, new RoutedEventArgs());
                }
                else if (item.User1 == "Logout")
                {
                    // LogoutButton_Click is async void, so this call returns at its first await
                    // and is not waited on here.
                    LogoutButton_Click(LogoutButton, new RoutedEventArgs());
                }
            }
        }
        #endregion 

        //*****************************************************************************
        //
        // 界面样式响应
        //
        //*****************************************************************************

        #region - 界面样式响应 -

        private void ProductExpandAllCheckBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (ProductExpandAllCheckBox.Visibility == Visibility.Visible)
            {
                ProductExpandAllCheckBox.Click += new RoutedEventHandler(ProductExpandAllCheckBox_Click);
            }
            else
            {
                ProductExpandAllCheckBox.Click += new RoutedEventHandler(ProductExpandAllCheckBox_Click);
            }
        }

        private void LeftTopImageGrid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When the top-left image area is shown, the user name and title column are offset by
            // 240 to sit beside it. Otherwise an 8-unit gap is used.
            if (LeftTopImageGrid.Visibility == Visibility.Visible)
            {
                UserNameTextBlock.Margin = new Thickness(240, 0, 0, 0);
                ConteintTitleGridColumn.Width = new GridLength(240);
            }
            else
            {
                UserNameTextBlock.Margin = new Thickness(8, 0, 0, 0);
                ConteintTitleGridColumn.Width = new GridLength(8);
            }
        }
        #endregion

        private void ListViewItem_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter or Space toggles the Expanded flag of the conversation item bound to the list
            // view item that received the key.
            if (e.Key == Key.Return || e.Key == Key.Space)
            {
                ContactConversationItem item = (sender as ListViewItem).DataContext as ContactConversationItem;
                item.Expanded = !item.Expanded;
            }
        }


        private void ProductListBoxRefreshButton_Click(object sender, RoutedEventArgs e)
        {
            // Hides the refresh icon and shows the loading indicator before the request.
            // M_Model_PropertyChanged turns these flags into control visibilities.
            m_Model.ShowRefreshProductsIcon = false;
            m_Model.ShowRefreshProductsLoading = true;
            // The same CusId-keyed refresh used after a successful registration, here without a
            // delay.
            m_Root.RefreshUserProduct(m_Model.UserProfile.Value<string>("CusId"));
        }

        /// <summary>
        /// Awaits the redemption flow inside a try, so any exception is logged instead of escaping
        /// an async void handler onto the dispatcher.
        /// </summary>
        private async void AdobeRedeemButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await _HandleAdobeRedemption();
            }
            catch (Exception e1)
            {
                FileLogger3.WriteLog(FileLogger3.Module_Account, "Launch Adobe URL: " + e1.Message);
            }
        }

        /// <summary>
        /// Tips run in sequence: accepting the feedback tip hides it and shows the new-product tip,
        /// leaving the canvas visible.
        /// </summary>
        private void FeedbackQuickTip_AcceptButton_Click(object sender, RoutedEventArgs e)
        {
            FeedbackQuickTip.Visibility = Visibility.Hidden;
            NewProductQuickTip.Visibility = Visibility.Visible;
        }

        private void FeedbackQuickTip_CancelButton_Click(object sender, RoutedEventArgs e)
        {
            FeedbackQuickTip.Visibility = Visibility.Hidden;
            QuickTipCanvas.Visibility = Visibility.Hidden;
            // Cancelling at the first step ends the whole sequence and stores that the tips should
            // not show again.
            MiscUtils.SetLocalSettingValue(ShowQuickTipKey, false);
        }

        private void NewProductQuickTip_AcceptButton_Click(object sender, RoutedEventArgs e)
        {
            NewProductQuickTip.Visibility = Visibility.Hidden;
            QuickTipCanvas.Visibility = Visibility.Hidden;
            // Accepting or cancelling the second tip both end the sequence the same way.
            MiscUtils.SetLocalSettingValue(ShowQuickTipKey, false);
        }

        private void NewProductQuickTip_CancelButton_Click(object sender, RoutedEventArgs e)
        {
            NewProductQuickTip.Visibility = Visibility.Hidden;
            QuickTipCanvas.Visibility = Visibility.Hidden;
            MiscUtils.SetLocalSettingValue(ShowQuickTipKey, false);
        }

        /// <summary>
        /// Places both tips under their buttons in this page's coordinates. TransformToAncestor
        /// throws when a button is not currently a descendant of the page; the catch logs that and
        /// leaves the tips where they were.
        /// </summary>
        private void ResetQuickTipLocation ()
        {
            try
            {
                // Starts from the bottom-left corner of the feedback button, so the tip sits just
                // below it.
                Point p = FeedbackButton.TransformToAncestor(this).Transform(new Point(0, FeedbackButton.ActualHeight));
                double px = p.X;
                if (FeedbackButton.ActualWidth < FeedbackQuickTip.Width)
                {
                    // A tip wider than the button is shifted left so their right edges line up.
                    // Example: a button at x 500 that is 40 wide with a 300-wide tip gives a left
                    // of 240.
                    px -= FeedbackQuickTip.Width - FeedbackButton.ActualWidth;
                }
                Canvas.SetLeft(FeedbackQuickTip, px);
                Canvas.SetTop(FeedbackQuickTip, p.Y);

                p = RegisterNewProductButton.TransformToAncestor(this).Transform(new Point(0, 0));
                // Example: button x 100 with ImgWidth 64 gives a left of 100 + 32 − 52 = 80. The
                // tip's top sits one image height below the button's top.
                Canvas.SetLeft (NewProductQuickTip, p.X + RegisterNewProductButton.ImgWidth / 2 - 52 );
                Canvas.SetTop(NewProductQuickTip, p.Y + RegisterNewProductButton.ImgHeight);

            }
            catch (Exception e1)
            {
                FileLogger3.WriteLog(FileLogger3.Module_Account, "Change QuickTip: " + e1.Message);
            }
        }

        private void QuickTipCanvas_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Positions are calculated when the canvas becomes visible, since layout changes while
            // it was hidden were skipped by ResetLayout.
            if (QuickTipCanvas.Visibility == Visibility.Visible)
            {
                //调整QuickTip位置
                ResetQuickTipLocation();
            }
        }

        /// <summary>
        /// Keyboard version of ProductListBox_PreviewMouseDown: Enter or Space on a product item
        /// stores it on the model and opens its detail page.
        /// </summary>
        private void ProductListBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            MetroEventSource.Log.FunctionInAndOut(ClassName, InAndOut.In, "ProductListBox_PreviewKeyDown");
            // Key.Enter and Key.Return share one enum value, so both names for the key match here.
            if (e.Key == Key.Enter || e.Key == Key.Space)
            {
                ListBoxItem item = ItemsControl.ContainerFromElement(ProductListBox, e.OriginalSource as DependencyObject) as ListBoxItem;
                if (item != null)
                {
                    //将选择的产品信息存储到Model中
                    m_Model.mProductInfoItem = item.DataContext as ProductInfoItemExtended;
                    m_Root.BISendEventForChild(BI_SUBJECTS.MYASUS_ACCOUNT_CENTER, "Account_Member_Product(" + m_Model.mProductInfoItem.Model + ")",
                        BI_BEHAVIOR.Click, BI_PAGES.MYASUS_MEMBER_CENTER_PRODUCT, "3", string.Empty, 1);
                    String commPath = m_Model.PluginCOMMPath;
                    String subRelativePath = "/ExtendedWarranty";

                    m_Root.NavigateToPageForChild(commPath + subRelativePath, commPath);
                    e.Handled = true;
                }
                else
                {
                    e.Handled = false;
                }
            }
            else
            {
                // Other keys are left unhandled so the list keeps its normal keyboard navigation.
                e.Handled = false;
            }
            MetroEventSource.Log.FunctionInAndOut(ClassName, InAndOut.Out, "ProductListBox_PreviewKeyDown");
        }

        private void RedeemButton_Click(object sender, RoutedEventArgs e)
        {
            // Reached from the button. The ToCoupon navigation route calls _RedeemButton_Click
            // directly.
            _RedeemButton_Click(sender, e);
        }

        private void _RedeemButton_Click(object sender, RoutedEventArgs e)
        {
            MetroEventSource.Log.FunctionInAndOut(ClassName, InAndOut.In, "_RedeemButton_Click");
            // The overlay and loading-state calls bracket the modal dialog, as in the other dialog
            // handlers.
            TransparentGrid.Visibility = Visibility.Visible;
            Window dialog = new RedeemDialog(m_Root);
            dialog.Owner = Application.Current.MainWindow;
            m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.NEXT_MSG_BOX);
            dialog.ShowDialog();
            m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.HIDE);
            TransparentGrid.Visibility = Visibility.Collapsed;
            MetroEventSource.Log.FunctionInAndOut(ClassName, InAndOut.Out, "_RedeemButton_Click");
        }

        private void OpenDropDownButton_Click(object sender, RoutedEventArgs e)
        {
            // This subscription is added on each opening and removed in SsoDropDownPopup_Closed,
            // so every open is matched by a close.
            SsoManagerDropDown.SsoAccountRefreshedHandler += new SsoManagerUserControl.SsoAccountRefreshed(SsoManagerDropDown_SsoAccountRefreshedHandler);
            // The language is set and the account list reset before the popup opens, so the list
            // is rebuilt each time it is shown.
            SsoManagerDropDown.SetLanguage(CountryParams.RegionCode.GetRegionFromCode(CountryParams.RegionCode.CurrentLanguage).PluginLanguageCode);
            SsoManagerDropDown.ResetAccountList();
            this.SsoDropDownPopup.IsOpen = true;
        }

        /// <summary>
        /// Reports the account counts as part of the event name. Example: 2 current and 3 available
        /// accounts give "MyBRIVERIA_SSO_2_3".
        /// </summary>
        private void SsoManagerDropDown_SsoAccountRefreshedHandler(int numCurrentAccount, int numAvailableAccount)
        {
             m_Root.BISendEventForChild(
                        BI_SUBJECTS.MYASUS_ACCOUNT_CENTER,
                        "MyBRIVERIA_SSO_" + numCurrentAccount.ToString() + "_" + numAvailableAccount.ToString(),
                        BI_BEHAVIOR.Click,
                        BI_PAGES.MYASUS_MEMBER_CENTER_SSO,
                        string.Empty,
                        string.Empty,
                        1);
        }

        /// <summary>
        /// Each handler is removed before being added, so reopening the popup leaves one
        /// subscription per event. SsoDropDownPopup_Closed removes them.
        /// </summary>
        private void SsoDropDownPopup_Opened(object sender, EventArgs e)
        {
            SsoManagerDropDown.AddNewSsoButtonClickHandler -= SsoAddNewSsoButton_Click;
            SsoManagerDropDown.AddNewSsoButtonClickHandler += SsoAddNewSsoButton_Click;

            SsoManagerDropDown.ManageSsoAccountClickHandler -= SsoManageSsoAccount_Click;
            SsoManagerDropDown.ManageSsoAccountClickHandler += SsoManageSsoAccount_Click;

            SsoManagerDropDown.LoginOtherAccountYesHandler -= SsoManagerDropDown_LoginOtherAccountYesHandler;
            SsoManagerDropDown.LoginOtherAccountYesHandler += SsoManagerDropDown_LoginOtherAccountYesHandler;

            SsoManagerDropDown.LoginOtherAccountNoHandler -= SsoManagerDropDown_LoginOtherAccountNoHandler;
            SsoManagerDropDown.LoginOtherAccountNoHandler += SsoManagerDropDown_LoginOtherAccountNoHandler;

            SsoManagerDropDown.LoginOtherAccountHandler -= SsoManagerDropDown_LoginOtherAccountHandler;
            SsoManagerDropDown.LoginOtherAccountHandler += SsoManagerDropDown_LoginOtherAccountHandler;
        }

        /// <summary>
        /// Closes the popup first, then rebuilds the root's pages.
        /// </summary>
        private void SsoManagerDropDown_LoginOtherAccountHandler(object sender, RoutedEventArgs e)
        {
            this.SsoDropDownPopup.IsOpen = false;
            // the other account is signed in now: show its page (name, account and region are read when it is built)
            m_Root.ResetPages();
        }

        /// <summary>
        /// Only records the user's yes answer; the switch itself is handled by
        /// SsoManagerDropDown_LoginOtherAccountHandler.
        /// </summary>
        private void SsoManagerDropDown_LoginOtherAccountYesHandler(object sender, RoutedEventArgs e)
        {
            m_Root.BISendEventForChild(
                        BI_SUBJECTS.MYASUS_ACCOUNT_CENTER,
                        "MyBRIVERIA_SSO_Collapse_DIAG_yes",
                        BI_BEHAVIOR.Click,
                        BI_PAGES.MYASUS_MEMBER_CENTER_SSO,
                        string.Empty,
                        string.Empty,
                        1);
        }

        /// <summary>
        /// Only records the user's no answer.
        /// </summary>
        private void SsoManagerDropDown_LoginOtherAccountNoHandler(object sender, RoutedEventArgs e)
        {
             m_Root.BISendEventForChild(
                        BI_SUBJECTS.MYASUS_ACCOUNT_CENTER,
                        "MyBRIVERIA_SSO_Collapse_DIAG_no",
                        BI_BEHAVIOR.Click,
                        BI_PAGES.MYASUS_MEMBER_CENTER_SSO,
                        string.Empty,
                        string.Empty,
                        1);
        }

        private void SsoAddNewSsoButton_Click(object sender, RoutedEventArgs e)
        {
             m_Root.BISendEventForChild(
                        BI_SUBJECTS.MYASUS_ACCOUNT_CENTER,
                        "MyBRIVERIA_SSO_AddAccount",
                        BI_BEHAVIOR.Click,
                        BI_PAGES.MYASUS_MEMBER_CENTER_SSO,
                        string.Empty,
                        string.Empty,
                        1);
            // The popup is closed and the login dialog is queued with BeginInvoke, so the dialog
            // opens after the current click has finished processing, not from inside the popup's
            // event.
            this.SsoDropDownPopup.IsOpen = false;
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(() =>
                {
                    m_Root.ShowLoginDialog(true);
                }));
        }

        private void SsoManageSsoAccount_Click(SsoManagerUserControl.SsoAccountItem item)
        {
            this.SsoDropDownPopup.IsOpen = false;
            // Deferred like the add-account path, so the popup has closed before the modal
            // management dialog opens.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(() =>
            {
                //响应App最外层画面
                m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.ONLY_LOADING);

                SsoManagerUserControl.SsoAccountManageDialog dialog = new SsoManagerUserControl.SsoAccountManageDialog(
                    item,
                    m_Root.m_ThemeDelegator);
                dialog.Owner = Application.Current.MainWindow;
                dialog.SetLanguage(CountryParams.RegionCode.GetRegionFromCode(CountryParams.RegionCode.CurrentLanguage).PluginLanguageCode);
                // The analytics handlers are attached only while the dialog is open and are
                // removed after ShowDialog returns. The loading overlay shown above is then
                // hidden.
                dialog.LogoutAllYesHandler += Dialog_LogoutAllYesHandler;
                dialog.LogoutAllNoHandler += Dialog_LogoutAllNoHandler;
                dialog.ShowDialog();
                dialog.LogoutAllNoHandler -= Dialog_LogoutAllNoHandler;
                dialog.LogoutAllYesHandler -= Dialog_LogoutAllYesHandler;
                m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.HIDE);
            }));
        }

        private void Dialog_LogoutAllYesHandler(object sender, RoutedEventArgs e)
        {
             // Records the user's yes answer in the management dialog; the dialog does the
             // sign-out itself.
             m_Root.BISendEventForChild(
                        BI_SUBJECTS.MYASUS_ACCOUNT_CENTER,
                        "MyBRIVERIA_SSO_LogoutAll_yes",
                        BI_BEHAVIOR.Click,
                        BI_PAGES.MYASUS_MEMBER_CENTER_SSO,
                        string.Empty,
                        string.Empty,
                        1);
        }

        private void Dialog_LogoutAllNoHandler(object sender, RoutedEventArgs e)
        {
              // Records the user's no answer in the management dialog.
              m_Root.BISendEventForChild(
                        BI_SUBJECTS.MYASUS_ACCOUNT_CENTER,
                        "MyBRIVERIA_SSO_LogoutAll_no",
                        BI_BEHAVIOR.Click,
                        BI_PAGES.MYASUS_MEMBER_CENTER_SSO,
                        string.Empty,
                        string.Empty,
                        1);
        }

        private void SsoDropDownPopup_Closed(object sender, EventArgs e)
        {
            // Detaches every drop-down handler attached in SsoDropDownPopup_Opened, plus the
            // refresh handler added in OpenDropDownButton_Click, so a closed popup no longer calls
            // into the page.
            SsoManagerDropDown.LoginOtherAccountHandler -= SsoManagerDropDown_LoginOtherAccountHandler;
            SsoManagerDropDown.LoginOtherAccountNoHandler -= SsoManagerDropDown_LoginOtherAccountNoHandler;
            SsoManagerDropDown.LoginOtherAccountYesHandler -= SsoManagerDropDown_LoginOtherAccountYesHandler;
            SsoManagerDropDown.AddNewSsoButtonClickHandler -= SsoAddNewSsoButton_Click;
            SsoManagerDropDown.ManageSsoAccountClickHandler -= SsoManageSsoAccount_Click;
            SsoManagerDropDown.SsoAccountRefreshedHandler -= SsoManagerDropDown_SsoAccountRefreshedHandler;
        }
    }
}
