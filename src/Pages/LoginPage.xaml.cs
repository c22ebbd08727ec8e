/*
 * Hosts another plugin's page inside NoLoginFrame, and layers a feedback overlay (BigGrid) and a
 * positioned tip (QuickTipCanvas) on top of it. Setting BigGrid's Visibility is the one switch for
 * the overlay: FeedbackGrid's IsVisibleChanged then hooks or unhooks the feedback control's events
 * and resets it. Callbacks from the shared feedback manager are subscribed on Loaded and removed
 * on Unloaded. The tip is placed below the login button, which is found in the hosted visual tree
 * and measured through a JSON command sent to the child plugin.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Newtonsoft.Json.Linq;
using BRIVERIAPluginInterface;
using Win32Utils;
using MiscUtils = Win32Utils.MiscUtils;
using UserCenter.Utils;
using BRIVERIAPluginInterface.CustomControls.HyperlinkButton;
using System.Windows.Media.Effects;
using Briveria.Custom;

namespace UserCenter.Pages
{
    /// <summary>
    /// LoginPage.xaml 的互動邏輯
    /// </summary>
    public partial class LoginPage : Page
    {
        private const string ClassName = "IntroductionPage";
        /// <summary>
        /// Local-setting key that both tip buttons set to false.
        /// </summary>
        private const string ShowNoLoginQuickTipKey = "ShowNoLoginQuickTip";
        /// <summary>
        /// Starts at 1 and is overwritten with the rating of the last feedback sent.
        /// </summary>
        private int Star = 1;

        private UserCenterRootV3 m_Root;
        private UserCenterPluginModel m_Model;
        /// <summary>
        /// Shared singleton, so its events can outlive this page unless the handlers are removed on
        /// Unloaded.
        /// </summary>
        private FeedbackHubManager m_FeedbackManager = FeedbackHubManager.GetInstance();

        [System.Runtime.InteropServices.DllImport("User32.dll")]
        public static extern IntPtr SetFocus(IntPtr hWnd);

        public LoginPage(UserCenterRootV3 root, IASUSPlugin plugin)
        {
            // Must run first, because the lines after it use the named elements that it creates.
            this.InitializeComponent();
            // The FeedbackHubControl built above has already looked up its texts, so the table is loaded.
            this.Resources.MergedDictionaries.Add(LanguageManager.GetCurrentLanguageDictionary());
            m_Root = root;
            m_Model = UserCenterPluginModel.GetInstance();
            FeedbackHubControl.SetRoot(m_Root);

            FeedbackHubControl.SetThemeDelegator(m_Root.m_ThemeDelegator);
            this.DataContext = m_Model;
            // The plugin object itself becomes the frame's content, so its visual tree is a
            // descendant of this page and GetChildObject can search it.
            NoLoginFrame.Content = plugin;

            LoginQuickTip.Description = m_Model.GetDynamicMember("QuickTipLogin") as string;
            LoginQuickTip.AcceptBtnText = m_Model.GetDynamicMember("PostiveButtonContent") as string;
            // A tip that was accepted or cancelled once (the key set to false) is not shown again.
            if (false.Equals(MiscUtils.GetLocalSettingValue(ShowNoLoginQuickTipKey)))
            {
                QuickTipCanvas.Visibility = Visibility.Hidden;
            }
            Loaded += LoginPage_Loaded;
            Unloaded += LoginPage_Unloaded;
        }

        private void LoginPage_Loaded(object sender, RoutedEventArgs e)
        {

            if (m_Root.NavigationItem != null)
            {
                m_Root.NavigationItem = null;
            }

            // Each handler is removed before it is added because Loaded can fire more than once
            // per instance, and adding twice would run each callback twice.
            m_FeedbackManager.FeedbackStartHandler -= FeedbackStartHandler;
            m_FeedbackManager.FeedbackStartHandler += FeedbackStartHandler;

            m_FeedbackManager.FeedbackFailHandler -= FeedbackFailHandler;
            m_FeedbackManager.FeedbackFailHandler += FeedbackFailHandler;

            m_FeedbackManager.FeedbackCompleteHandler -= FeedbackCompleteHandler;
            m_FeedbackManager.FeedbackCompleteHandler += FeedbackCompleteHandler;

            m_FeedbackManager.FeedbackSuspendHandler -= FeedbackSuspendHandler;
            m_FeedbackManager.FeedbackSuspendHandler += FeedbackSuspendHandler;
        }

        private void LoginPage_Unloaded(object sender, RoutedEventArgs e)
        {
            m_FeedbackManager.FeedbackStartHandler -= FeedbackStartHandler;

            m_FeedbackManager.FeedbackFailHandler -= FeedbackFailHandler;

            m_FeedbackManager.FeedbackCompleteHandler -= FeedbackCompleteHandler;

            m_FeedbackManager.FeedbackSuspendHandler -= FeedbackSuspendHandler;
        }

        private void FeedbackFailHandler(int id, string message)
        {
            // Manager callbacks may arrive off the UI thread, so the dialog and element work are
            // marshalled onto the dispatcher.
            Application.Current.Dispatcher.Invoke(() =>
            {
                m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.HIDE, string.Empty);
                // Uses the GeneralCautionImage resource when the page has one and passes null
                // otherwise.
                Window Dialog = MessageDialogCreator.Create1BtnDialog(m_Root.m_ThemeDelegator, m_Model.GetDynamicMember("ServerNoResponse") as string, m_Model.GetDynamicMember("PostiveButtonContent") as string, string.Empty, this.Resources.Contains("GeneralCautionImage") ? ((BitmapImage)this.Resources["GeneralCautionImage"]) : null);
                Dialog.Owner = Application.Current.MainWindow;
                Dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.NEXT_MSG_BOX, string.Empty);
                // Blocks until the user closes the dialog, so the call after it and the log entry
                // run only afterwards.
                Dialog.ShowDialog();
                m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.HIDE, "");

                BriveriaApi.Utils.FileLogger3.WriteLog(BriveriaApi.Utils.FileLogger3.Module_Account, "Processing feedback " + id.ToString() + " error: " + message);
            });

        }

        private void FeedbackSuspendHandler(int id)
        {
        }


        private void FeedbackStartHandler(int id)
        {
        }

        /// <summary>
        /// Each progress report is logged, but only percent 100 calls
        /// EventAppLoadingPageShowForChild with 0; for example, 40 is only logged.
        /// </summary>
        private void FeedbackCompleteHandler(int id, int percent)
        {
            BriveriaApi.MetroEventSource.Log.FunctionInner(ClassName, "Sent " + percent.ToString(), "FeedbackCompleteHandler");
            if (percent == 100)
            {
                m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.HIDE, string.Empty);
            }
        }
        /// <summary>
        /// Runs each time the overlay becomes visible, so each subscription is removed before it is
        /// added to keep one handler per event.
        /// </summary>
        private void FeedbackGrid_Opened()
        {
            FeedbackHubControl.CancelClick -= FeedbackCancelButton_Click;
            FeedbackHubControl.CancelClick += FeedbackCancelButton_Click;

            FeedbackHubControl.SendClick -= FeedbackSendButton_Click;
            FeedbackHubControl.SendClick += FeedbackSendButton_Click;

            FeedbackHubControl.PPClick -= FeedbackPP_Click;
            FeedbackHubControl.PPClick += FeedbackPP_Click;

            FeedbackHubControl.CloseHandler -= FeedbackClose;
            FeedbackHubControl.CloseHandler += FeedbackClose;

            // Refills the form with the signed-in user's e-mail.
            FeedbackHubControl.Reset(m_Model.UserProfileData.EMail);

        }

        private void FeedbackClose(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                BigGrid.Visibility = System.Windows.Visibility.Hidden;
            });
        }
        private void FeedbackPP_Click(object sender, EventArgs e)
        {
        }

        private void FeedbackSentHandler(object sender, FeedbackHubControl.FeedbackEventArgs e)
        {
            BigGrid.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Unhooks the same four events that FeedbackGrid_Opened hooks, so a hidden form raises
        /// nothing here, then clears the form.
        /// </summary>
        private void FeedbackGrid_Closed()
        {
            FeedbackHubControl.PPClick -= FeedbackPP_Click;
            FeedbackHubControl.CancelClick -= FeedbackCancelButton_Click;
            FeedbackHubControl.SendClick -= FeedbackSendButton_Click;
            FeedbackHubControl.CloseHandler -= FeedbackClose;

            FeedbackHubControl.ResetGrid();

        }

        private void FeedbackCancelButton_Click(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                BigGrid.Visibility = System.Windows.Visibility.Hidden;
            });

            // Clears the rating and text held in the model, not only in the control, so the next
            // opening starts empty.
            m_Model.FeedbackStar = 0;
            m_Model.ResetFeedbackText(false);

            FeedbackHubControl.Reset(m_Model.UserProfileData.EMail);
        }

        private void FeedbackSendButton_Click(object sender, FeedbackHubControl.FeedbackEventArgs e)
        {
            BriveriaApi.MetroEventSource.Log.FunctionInAndOut(ClassName, BriveriaApi.InAndOut.InOnly, "FeedbackSendButton_Click");
            // Called before the content is checked. The text comes from the model's
            // FeedbackHubLoading member.
            m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.NEXT_MSG_BOX, m_Model.GetDynamicMember("FeedbackHubLoading") as string);
            var feedbackInfo = e.FeedbackContent;
            // Only non-null content is passed on.
            if (feedbackInfo != null)
            {
                _CreateAndStartFeedback(feedbackInfo);
            }
        }

        private void _CreateAndStartFeedback(FeedbackHubManager.FeedbackInformationObject bo)
        {
            // Runs on the thread pool, and any exception there is written to the account log
            // instead of reaching the UI thread.
            Task.Run(async () =>
            {
                try
                {
                    this.Star = bo.Star;
                }
                catch (Exception ex)
                {
                    BriveriaApi.Utils.FileLogger3.WriteLog(BriveriaApi.Utils.FileLogger3.Module_Account, "Send Feedback Error: " + ex.Message);
                }
            });

        }
        private IntPtr GetHwnd(Popup popup)
        {    
            return ((HwndSource)PresentationSource
                        .FromVisual(popup.Child)).Handle;        
        }



        private void LoginQuickTip_AcceptButton_Click(object sender, RoutedEventArgs e)
        {
            QuickTipCanvas.Visibility = Visibility.Hidden;
            // Accept and cancel both hide the tip and store false under the same key.
            MiscUtils.SetLocalSettingValue(ShowNoLoginQuickTipKey, false);
        }

        private void LoginQuickTip_CancelButton_Click(object sender, RoutedEventArgs e)
        {
            QuickTipCanvas.Visibility = Visibility.Hidden;
            MiscUtils.SetLocalSettingValue(ShowNoLoginQuickTipKey, false);
        }

        private void ResetQuickTipLocation()
        {
            try
            {
                string LoginButtonName = "LoginLoginButton";
                // Depth-first search of this page's visual tree, including the hosted plugin, for
                // a Button with this name.
                var LoginButton = GetChildObject<Button>(this, LoginButtonName);
                if (LoginButton != null)
                {
                    #region ChildrenPlugin GetElementRect
                    // Builds
                    // {"Command":"GetElementRect","Parameters":[{"ElementName":"LoginLoginButton"}]};
                    // the empty Parameters array is replaced two lines later.
                    JObject getElementRect = new JObject();
                    getElementRect.Add("Command", "GetElementRect");
                    getElementRect.Add("Parameters", new JArray());
                    JArray joParameter = new JArray();
                    joParameter.Add(new JObject(new JProperty("ElementName", LoginButtonName)));
                    getElementRect["Parameters"] = joParameter;
                    JObject rects = new JObject();
                    // rects is passed in empty, and ActualWidth and ActualHeight are read from it
                    // afterwards.
                    m_Root.SetChildPluginDataForChild("NoLogin", getElementRect.ToString(), rects);
                    #endregion

                    var buttonWidth = rects.Value<double>("ActualWidth");
                    var buttonHeight = rects.Value<double>("ActualHeight");

                    // Button's top-left corner in this page's coordinates.
                    var targetPosition = LoginButton.TransformToAncestor(this).Transform(new Point(0, 0));

                    var left = targetPosition.X;

                    // A tip wider than the button is shifted left by the difference so both right
                    // edges line up. For example, a tip 300 wide and a button 120 wide give extra
                    // 180, so left = X − 180. A narrower tip keeps its left edge at X.
                    if (LoginQuickTip.Width > buttonWidth)
                    {
                        double extra = LoginQuickTip.Width - buttonWidth;
                        left = left - extra;
                    }
                    Canvas.SetLeft(LoginQuickTip, left);
                    // Places the tip directly below the button.
                    Canvas.SetTop(LoginQuickTip, targetPosition.Y + buttonHeight);
                }
            }
            catch (Exception ex)
            {
                // Any failure leaves the tip where it was and is only logged.
                BriveriaApi.Utils.FileLogger3.WriteLog(BriveriaApi.Utils.FileLogger3.Module_Account, "Change QuickTip: " + ex.Message);
            }
        }

        /// <summary>
        /// Pre-order depth-first search: each child is tested before its own descendants, and the
        /// first T whose Name equals name wins. An empty or null name matches the first T of any
        /// name. obj itself is never tested, and null is returned when nothing matches.
        /// </summary>
        public T GetChildObject<T>(DependencyObject obj, string name) where T : FrameworkElement
        {
            DependencyObject child = null;
            T grandChild = null;

            for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(obj) - 1; i++)
            {
                child = VisualTreeHelper.GetChild(obj, i);

                if (child is T && (((T)child).Name == name | string.IsNullOrEmpty(name)))
                {
                    return (T)child;
                }
                else
                {
                    // Search only goes below children that did not match.
                    grandChild = GetChildObject<T>(child, name);
                    if (grandChild != null)
                    {
                        return grandChild;
                    }
                }
            }
            return null;
        }

        private void QuickTipGrid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Moves the tip only when the canvas is shown, when layout gives the button a real
            // position.
            if (QuickTipCanvas.Visibility == Visibility.Visible)
            {
                ResetQuickTipLocation();
            }
        }
        private void FeedbackButton_Click(object sender, RoutedEventArgs e)
        {
            m_Root.BISendEventForChild(BI.Event.Defines.BI_SUBJECTS.MYASUS_ACCOUNT_CENTER, "Feedbackhub_BTN", BI.Event.Defines.BI_BEHAVIOR.Click, BI.Event.Defines.BI_PAGES.MYASUS_MEMBER_CENTER_ACCOUNT, "3");
            // Showing BigGrid raises FeedbackGrid's IsVisibleChanged, which wires up and resets
            // the form.
            BigGrid.Visibility = System.Windows.Visibility.Visible;
        }

        private void CloseFeedbackButton_Click(object sender, RoutedEventArgs e)
        {
            BigGrid.Visibility = System.Windows.Visibility.Hidden;
        }

        private void FeedbackGrid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // FeedbackGrid is inside BigGrid, so its visibility follows BigGrid and BigGrid
            // decides opened or closed.
            if(BigGrid.IsVisible)
            {
                FeedbackGrid_Opened();
            }
            else
            {
                FeedbackGrid_Closed();
            }
        }

        private void BigGrid_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                BigGrid.Visibility = System.Windows.Visibility.Hidden;
                return;
            }
        }

        private void FeedbackGrid_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                BigGrid.Visibility = System.Windows.Visibility.Hidden;
                // Marked handled so the key does not bubble on to BigGrid_KeyDown.
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// A click on the backdrop outside the panel hides the overlay.
        /// </summary>
        private void BigGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (BigGrid.Visibility == System.Windows.Visibility.Visible)
            {
                BigGrid.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        private void FeedbackGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Stops clicks inside the panel from bubbling up to BigGrid_MouseDown, which would
            // close the overlay.
            e.Handled = true;
        }
    }
}
