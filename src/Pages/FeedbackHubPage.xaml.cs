/*
 * Hosts the feedback form in a window and reacts to the send lifecycle that the shared
 * FeedbackHubManager instance reports. The embedded feedbackHubControl raises Cancel and Send;
 * Send here only records the chosen star rating, while the manager's start, suspend, fail and
 * complete events toggle the loading overlay and track suspended feedback ids in the model. On a
 * 100 percent completion the page shows a success dialog whose buttons depend on the recorded
 * rating, and may then close itself. CaseType2CheckedConverter turns a case-type string into a
 * radio button's checked state for bindings.
 */
using UserCenter.Utils;
using UserCenter.ViewModel;
using BaseUI.Dialog;
using Briveria.Custom;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using static UserCenter.Utils.FeedbackHubManager;

namespace UserCenter.Pages
{
    /// <summary>
    /// Uses the binding parameter to pick a radio button: for "Others" the feedback button is
    /// checked and the question button is not, and for any other case type it is the reverse.
    /// </summary>
    public class CaseType2CheckedConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value stays null, is not "Others", and so checks the question button; a value
            // that is not a string throws on this cast.
            string caseType = (string)value;
            switch ((string)parameter)
            {
                case "QuestionRadioButton":
                    return caseType == "Others" ? false : true;
                case "FeedbackRadioButton":
                    return caseType == "Others" ? true : false;
                default:
                    // An unknown or null parameter never checks anything.
                    return false;
            }
        }

        public object ConvertBack(object value, Type targetType,object parameter, System.Globalization.CultureInfo culture)
        {
            // Checking a button is not turned back into a case type; null is returned.
            return null;
        }
    }
    /// <summary>
    /// FeedbackHubPage.xaml 的互動邏輯
    /// </summary>
    public partial class FeedbackHubPage : System.Windows.Window
    {
        private const string ClassName = "FeedbackHubPage";
        private UserCenterRootV3 m_Root;
        private UserCenterPluginModel m_Model;
        /// <summary>
        /// The manager is a shared instance that outlives this window, which is why its events are
        /// unhooked on Unloaded.
        /// </summary>
        private FeedbackHubManager m_FeedbackManager = FeedbackHubManager.GetInstance();
        /// <summary>
        /// Starts as the bad rating, so a completion that arrives before any send shows the
        /// single-button dialog.
        /// </summary>
        private int Star = FeedbackHubModel.STAR_BAD;
        public FeedbackHubPage(UserCenterRootV3 root, UserCenterPluginModel model)
        {
            this.InitializeComponent();
            this.m_Root = root;
            this.m_Model = model;
            this.DataContext = m_Model;
            this.ShowInTaskbar = false;
            this.Loaded += FeedbackHubPage_Loaded;
            this.Unloaded += FeedbackHubPage_Unloaded;
            feedbackHubControl.SetRoot(this.m_Root);
            feedbackHubControl.SetThemeDelegator(this.m_Root.m_ThemeDelegator);
            this.SizeChanged += FeedbackHubPage_SizeChanged;
            // Also listens to the main window so the handler runs when the owner is resized.
            Application.Current.MainWindow.SizeChanged += FeedbackHubPage_SizeChanged;
        }

        private void FeedbackHubPage_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var pWindow = Application.Current.MainWindow;
            System.Drawing.Rectangle pWindowRect = new System.Drawing.Rectangle(pWindow.WindowState == WindowState.Maximized ? 0 : (int)pWindow.Left,
                pWindow.WindowState == WindowState.Maximized ? 0 : (int)pWindow.Top,
                (int)pWindow.ActualWidth, (int)pWindow.ActualHeight);
            int pWindowWidth = pWindowRect.Width;
            int width = (int)ActualWidth;
            int pWindowLeft = pWindowRect.Left;
            int pWindowHeight = pWindowRect.Height;
            int height = (int)ActualHeight;
            int pWindowTop = pWindowRect.Top;
        }

        private void FeedbackHubPage_Loaded(object sender, RoutedEventArgs e)
        {
            feedbackHubControl.CancelClick += FeedbackCancelClick;
            feedbackHubControl.SendClick += FeedbackSendClick;
            m_FeedbackManager.FeedbackStartHandler += FeedbackStartHandler;
            m_FeedbackManager.FeedbackFailHandler += FeedbackFailHandler;
            m_FeedbackManager.FeedbackCompleteHandler += FeedbackCompleteHandler;
            m_FeedbackManager.FeedbackSuspendHandler += FeedbackSuspendHandler;
            // Removing before adding keeps exactly one subscription, since the constructor already
            // added these and Loaded can fire more than once.
            this.SizeChanged -= FeedbackHubPage_SizeChanged;
            this.SizeChanged += FeedbackHubPage_SizeChanged;
            Application.Current.MainWindow.SizeChanged -= FeedbackHubPage_SizeChanged;
            Application.Current.MainWindow.SizeChanged += FeedbackHubPage_SizeChanged;
        }

        private void FeedbackHubPage_Unloaded(object sender, RoutedEventArgs e)
        {
            feedbackHubControl.CancelClick -= FeedbackCancelClick;
            feedbackHubControl.SendClick -= FeedbackSendClick;
            m_FeedbackManager.FeedbackStartHandler -= FeedbackStartHandler;
            m_FeedbackManager.FeedbackFailHandler -= FeedbackFailHandler;
            m_FeedbackManager.FeedbackCompleteHandler -= FeedbackCompleteHandler;
            m_FeedbackManager.FeedbackSuspendHandler -= FeedbackSuspendHandler;
            this.SizeChanged -= FeedbackHubPage_SizeChanged;
            // Without this, the main window would keep a reference to this page after it unloads.
            Application.Current.MainWindow.SizeChanged -= FeedbackHubPage_SizeChanged;
        }
        #region Control Events

        private void FeedbackCancelClick(object sender, EventArgs e)
        {
            this.Close();
        }

        private void _CreateAndStartFeedback(FeedbackInformationObject bo)
        {
            // The work runs on a thread-pool thread and only stores the rating that
            // FeedbackCompleteHandler later reads to choose the dialog.
            Task.Run(async () =>
            {
                try
                {
                    // FeedbackHubControl creates and starts the feedback itself after SendClick
                    Star = bo.Star;
                }
                catch (Exception ex)
                {
                    BriveriaApi.Utils.FileLogger3.WriteLog(BriveriaApi.Utils.FileLogger3.Module_Account, "Send Feedback Error: " + ex.Message);
                }
            });
        }

        private void FeedbackSendClick(object sender, FeedbackHubControl.FeedbackEventArgs e)
        {
            FeedbackInformationObject bo = e.FeedbackContent;
            if (null != bo)
            {
                _CreateAndStartFeedback(bo);
            }
        }
        #endregion

        #region FeedbackHubManager Events
        private void FeedbackCompleteHandler(int id, int percent)
        {
            BriveriaApi.MetroEventSource.Log.FunctionInner(ClassName, "Sent " + percent, nameof(FeedbackCompleteHandler));
            // Partial progress reports, such as 40, do nothing; only a full send clears the id and
            // shows the dialog.
            if (percent == 100)
            {
                // Undoes the Add made by FeedbackSuspendHandler for the same id.
                m_Model.FeedbackIds.Remove(id);
                // Manager events are marshalled to the UI thread because they touch LoadingGrid
                // and open a window.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    LoadingGrid.Visibility = Visibility.Collapsed;
                    Window window = null;

                    // Only a good rating gets a second button carrying the rate-us text; other
                    // ratings get a single confirm button.
                    if(Star == FeedbackHubModel.STAR_GOOD)
                    {
                        window = MessageDialogCreator.Create2BtnDialog(this.m_Root.m_ThemeDelegator, (string)m_Model.GetDynamicMember("FeedbackHubSendSuccessMessage"),
                        (string)m_Model.GetDynamicMember("PostiveButtonContent"), (string)m_Model.GetDynamicMember("FeedbackRateUs"), String.Empty, Resources.Contains("GeneralSuccessImage") ? (BitmapImage)Resources["GeneralSuccessImage"] : null);

                    }
                    else
                    {
                        window = MessageDialogCreator.Create1BtnDialog(this.m_Root.m_ThemeDelegator, (string)m_Model.GetDynamicMember("FeedbackHubSendSuccessMessage"),
                        (string)m_Model.GetDynamicMember("PostiveButtonContent"), String.Empty, Resources.Contains("GeneralSuccessImage") ? (BitmapImage)Resources["GeneralSuccessImage"] : null);

                    }

                    window.Owner = Application.Current.MainWindow;               
                  
                    window.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                    // The root's loading page switches to its message-box style while the modal
                    // dialog is open and is hidden again right after ShowDialog returns.
                    m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.NEXT_MSG_BOX, String.Empty);
               
                    window.ShowDialog();
                    m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.HIDE, String.Empty);
                    // The dialog creator is expected to return a CustomizedAlertDialog; any other
                    // window type would throw here.
                    var dialog = (BaseUI.Dialog.CustomizedAlertDialog)window;
                    if (dialog.Result == MessageBoxResult.OK)
                    {
                        this.Close();
                    }
                    else if (dialog.Result == MessageBoxResult.Cancel && Star == FeedbackHubModel.STAR_GOOD)
                    {
                        // Cancel is the rate-us button, so for a good rating it opens the store
                        // review page through the ms-windows-store protocol before closing.
                        Process.Start("ms-windows-store://review/?ProductId=9N7R5S6B0ZZH");
                        this.Close();
                    }
                });
            }
        }

        private void FeedbackFailHandler(int id, string message)
        {
            // A failure only hides the overlay; the message is not shown and the id is not
            // tracked.
            Application.Current.Dispatcher.Invoke(() =>
            {
                LoadingGrid.Visibility = Visibility.Collapsed;
            });
        }

        private void FeedbackSuspendHandler(int id)
        {
            // Records the suspended id in the model so it stays listed until a later full
            // completion removes it.
            m_Model.FeedbackIds.Add(id);
            Application.Current.Dispatcher.Invoke(() =>
            {
                LoadingGrid.Visibility = Visibility.Collapsed;
            });
        }

        private void FeedbackStartHandler(int id)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Shows the overlay when sending starts; the complete, fail and suspend handlers
                // collapse it again.
                LoadingGrid.Visibility = Visibility.Visible;
            });
        }
        #endregion
    }
}
