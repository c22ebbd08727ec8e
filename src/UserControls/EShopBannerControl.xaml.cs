/*
 * Shows one store offer at a time on a tile button and rotates through the offers every five
 * seconds. On load it either reuses the received offer list or starts a fetch. Once loading is
 * reported finished, it rebuilds the IndicatorBar with one dot per offer. Every selection change
 * ends in EShopTileButtonSetIndex, which swaps the tile's DataContext to that offer; changes can
 * come from the timer, the arrow buttons, the arrow keys or a dot. View events are sent to
 * analytics for changes not made by the timer, and activating the tile sends a click event and
 * opens the offer's website.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using UserCenter.ViewModel;
using UserCenter.Utils;
using System.Runtime.CompilerServices;
using BI.Event.Defines;

namespace UserCenter.UserControls
{
    public partial class EShopBannerControl : UserControl
    {
        #region NLOG
        /// <summary>
        /// Prefixes every log caller name, giving entries such as EShopControl.ResetEShopGrid.
        /// </summary>
        private const string ClassName = "EShopControl";

        private static void WriteDebugLog(string message,
            [CallerMemberName] string caller = "",
            [CallerLineNumber] int line = -1)
        {
            MiscUtils.WriteAccountDebugLog(message, ClassName + "." + caller, line);
        }

        private static void WriteLog(string message,
            [CallerMemberName] string caller = "",
            [CallerLineNumber] int line = -1)
        {
            MiscUtils.WriteAccountLog(message, ClassName + "." + caller, line);
        }

        private static void WriteExceptionLog(Exception ex, string prefix = "", [CallerMemberName] string caller = "", [CallerLineNumber] int line = -1)
        {
            MiscUtils.WriteAccountExceptionLog(ex, prefix, ClassName + "." + caller, line);
        }
        #endregion

        public Button BannerButton
        {
            get
            {
                return EShopTileButton;
            }
        }

        public IndicatorBar BannerIndicatorBar
        {
            get
            {
                return EShopTileIndicatorBar;
            }
        }

        /// <summary>
        /// All three are set in UserControl_Initialized, which also attaches the Loaded handler, so
        /// they are ready before any Loaded code runs.
        /// </summary>
        private EShopModel Model = null;
        private UserCenterRootV3 Root = null;
        private UserCenterPluginModel PluginModel = null;

        /// <summary>
        /// Created on the first Loaded and kept across unload and reload. It is stopped while the
        /// tile has focus and restarted after every manual or timed move.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer EShopLoopTimer = null;

        public EShopBannerControl()
        {
            InitializeComponent();
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {
            Root = UserCenterRootV3.Instance;
            PluginModel = Root.PluginModel;
            Model = new EShopModel(PluginModel, Root);
            // The loading overlay binds to this model; the tile button later gets its own
            // DataContext per offer.
            DataContext = Model;

            Loaded += EShopBannerControl_Loaded;
            Unloaded += EShopBannerControl_Unloaded;
        }

        private void EShopBannerControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once for the same control. The timer is therefore built
            // only the first time, and each handler below is detached before being attached so it
            // never runs twice.
            if (EShopLoopTimer == null)
            {
                EShopLoopTimer = new System.Windows.Threading.DispatcherTimer();
                EShopLoopTimer.Interval = new TimeSpan(0, 0, 5);
                EShopLoopTimer.Tick += EShopLoopTimer_Tick;
            }
            EShopTileIndicatorBar.IndicatorIndexChangedEvent -= EShopTileIndicatorBar_IndicatorIndexChangedEvent;
            EShopTileIndicatorBar.IndicatorIndexChangedEvent += EShopTileIndicatorBar_IndicatorIndexChangedEvent;

            // Three start paths. Offers already received are shown at once. Otherwise, if no load
            // is running, the device status and mode values tested here call EshopInit. Any other
            // device rebuilds the items without calling EshopInit.
            if (PluginModel.EShopReceivedData != null)
            {
                Model.ResetEShopItems();
                ResetEShopGrid();
            }
            else if (!Model.EShopLoading)
            {
                if ((PluginModel.DeviceStatus == "BRIVERIA2018" && PluginModel.SMode == "0")
                    || PluginModel.DeviceStatus == "BRIVERIA1000")
                {
                    PluginModel.EshopInit();
                    if (!Model.EShopLoading)
                    {
                        ResetEShopGrid();
                    }
                }
                else
                {
                    Model.ResetEShopItems();
                    ResetEShopGrid();
                }
            }
            Model.PropertyChanged -= Model_PropertyChanged;
            Model.PropertyChanged += Model_PropertyChanged;
            // The handler is attached before the flag is copied, so if this copy reports loading
            // finished, Model_PropertyChanged schedules the rebuild.
            Model.EShopLoading = PluginModel.EShopLoading;
            PluginModel.PropertyChanged -= PluginModel_PropertyChanged;
            PluginModel.PropertyChanged += PluginModel_PropertyChanged;
        }

        void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "EShopLoading" && !Model.EShopLoading)
            {
                // Deferred at Background priority, so the rebuild runs after pending
                // higher-priority dispatcher work instead of inside the setter that raised the
                // change.
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    Model.ResetEShopItems();
                    ResetEShopGrid();
                }));
            }
        }
        private void PluginModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "EShopLoading")
            {
                // Mirrors the plugin's loading flag into the control's model; when it turns false,
                // Model_PropertyChanged rebuilds the offers.
                Model.EShopLoading = PluginModel.EShopLoading;
            }
        }

        private void EShopTileButton_GotFocus(object sender, RoutedEventArgs e)
        {
            // Rotation pauses while the tile has focus, so the shown offer does not change under
            // the keyboard user; LostFocus restarts a full five-second interval.
            EShopLoopTimer.Stop();
        }

        private void EShopTileButton_LostFocus(object sender, RoutedEventArgs e)
        {
            EShopLoopTimer.Start();
        }

        private void EShopBannerControl_Unloaded(object sender, RoutedEventArgs e)
        {
            PluginModel.PropertyChanged -= PluginModel_PropertyChanged;
            EShopTileIndicatorBar.IndicatorIndexChangedEvent -= EShopTileIndicatorBar_IndicatorIndexChangedEvent;
            //clear indicator
            EShopTileIndicatorBar.CheckIndicator(-1);
            // Clearing the selection first leaves IndicatorSelectedIndex at -1. The first dot
            // checked after the next load then reports no previous index, instead of looking up a
            // dot by an old position. A count of 0 removes all dots and collapses the bar.
            EShopTileIndicatorBar.IndicatorCount = 0;
            if (EShopLoopTimer != null)
            {
                EShopLoopTimer.Stop();
            }
        }

        /// <summary>
        /// True only during a tick and while ResetEShopGrid shows the first offer, so those send
        /// no view event and every change the user makes sends one.
        /// </summary>
        private bool EShopChangedByTimer = false;
        private void EShopLoopTimer_Tick(object sender, EventArgs e)
        {
            EShopLoopTimer.Stop();
            EShopChangedByTimer = true;
            // CheckIndicator, Checked, IndicatorIndexChangedEvent and EShopTileButtonSetIndex all
            // run synchronously inside this call, since Dispatcher.Invoke on the UI thread runs
            // its action at once. The flag is therefore still true when the analytics check reads
            // it.
            EShopChangeToNext(true);
            EShopChangedByTimer = false;
            EShopLoopTimer.Start();
        }
        /// <summary>
        /// At the first offer, circle wraps to the last one; without circle the selection stays
        /// put. Example with 3 offers: index 0 becomes 2 with circle and stays 0 without it, while
        /// index 2 becomes 1. Exceptions are logged, not thrown.
        /// </summary>
        private void EShopChangeToPrevious(bool circle)
        {
            try
            {
                if (EShopTileIndicatorBar.IndicatorSelectedIndex == 0)
                {
                    if (circle)
                        EShopTileIndicatorBar.CheckIndicator(Model.EShopItems.Count - 1);
                }
                else
                {
                    EShopTileIndicatorBar.CheckIndicator(EShopTileIndicatorBar.IndicatorSelectedIndex - 1);
                }
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex);
            }
        }

        private void EShopChangeToNext(bool circle)
        {
            try
            {
                // Mirrors EShopChangeToPrevious: with 4 offers, index 3 wraps to 0 only when
                // circle is set. A bar with no selection (-1) and some offers moves to index 0
                // through the else branch.
                if (EShopTileIndicatorBar.IndicatorSelectedIndex == Model.EShopItems.Count - 1)
                {
                    if (circle)
                        EShopTileIndicatorBar.CheckIndicator(0);
                }
                else
                {
                    EShopTileIndicatorBar.CheckIndicator(EShopTileIndicatorBar.IndicatorSelectedIndex + 1);
                }
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex);
            }
        }

        /// <summary>
        /// While loading, it only stops the timer, and when not loading with an empty list it does
        /// nothing. Otherwise it rebuilds one dot per offer and names each dot after its offer for
        /// screen readers. It then checks the first dot, which puts offer 0 on the tile, and starts
        /// rotation only for two or more offers.
        /// </summary>
        private void ResetEShopGrid()
        {
            if (!Model.EShopLoading)
            {
                if (Model.EShopItems.Count > 0)
                {
                    EShopTileIndicatorBar.IndicatorCount = Model.EShopItems.Count;
                    //Set Automation
                    for (var i = 0; i < Model.EShopItems.Count; i++)
                    {
                        EShopTileIndicatorBar.SetAutomationName(i, Model.EShopItems[i].EShopTileName);
                    }
                    // The dots were just recreated unchecked, so this check always fires Checked
                    // and updates the tile.
                    EShopChangedByTimer = true;
                    EShopTileIndicatorBar.CheckIndicator(0);
                    EShopChangedByTimer = false;
                    EShopTileIndicatorBar.Visibility = Model.EShopItems.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
                    if (Model.EShopItems.Count > 1)
                        EShopLoopTimer.Start();
                }
            }
            else if (EShopLoopTimer != null)
            {
                EShopLoopTimer.Stop();
            }
        }

        private void EShopTileIndicatorBar_IndicatorIndexChangedEvent(Object sender, IndicatorIndexEventArgs e)
        {
            EShopTileButtonSetIndex(e.IndicatorIndex);
        }

        /// <summary>
        /// An index outside EShopItems throws inside the try and is only logged, leaving the tile
        /// on its previous offer.
        /// </summary>
        private void EShopTileButtonSetIndex(int index)
        {
            WriteDebugLog(string.Format("index = {0}", index));
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    EShopItemModel item = Model.EShopItems[index];

                    if(!EShopChangedByTimer)
                        Root.BISendEventForChild(BI_SUBJECTS.MYASUS_APPSTORE, item.DisplayName, BI_BEHAVIOR.View, BI_PAGES.MYASUS_APPSTORE_HOME, "3", string.Empty, 1u);

                    // The tile's text and accessible name bind to EShopTileName, so replacing the
                    // DataContext is what changes the displayed offer.
                    EShopTileButton.DataContext = item;
                }
                catch (Exception ex)
                {
                    WriteExceptionLog(ex);
                }
            }));
        }

        private void EShopTileButton_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void EShopTileButton_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Before any offer is selected, the button inherits the control's model as DataContext and
        /// the cast yields null. The resulting exception is caught and logged, so nothing opens.
        /// The click event is sent only for offers with a non-blank name.
        /// </summary>
        private void EShopTileButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            EShopItemModel item = button.DataContext as EShopItemModel;
            try
            {
                if (!string.IsNullOrWhiteSpace(item.DisplayName))
                    Root.BISendEventForChild(BI_SUBJECTS.MYASUS_APPSTORE, item.DisplayName, BI_BEHAVIOR.Click, BI_PAGES.MYASUS_APPSTORE_HOME, "3", string.Empty, 1u);

                MiscUtils.StartProcess(item.Website);
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex);
            }
        }

        private void EShopTileButton_KeyDown(object sender, KeyEventArgs e)
        {
            // Arrow keys move without wrapping, stopping at the first and last offer, and are
            // marked handled so they are not processed further. The timer is not restarted here
            // because it is paused while the tile has focus.
            if (e.Key == Key.Left)
            {
                EShopChangeToPrevious(false);
                e.Handled = true;
            }
            else if (e.Key == Key.Right)
            {
                EShopChangeToNext(false);
                e.Handled = true;
            }
        }

        private void EShopTilePreviousButton_Click(object sender, RoutedEventArgs e)
        {
            // Stopping and starting resets the five-second countdown, so a chosen offer stays for
            // a full interval before rotation resumes.
            EShopLoopTimer.Stop();
            EShopChangeToPrevious(true);
            EShopLoopTimer.Start();
            e.Handled = true;
        }

        private void EShopTileNextButton_Click(object sender, RoutedEventArgs e)
        {
            EShopLoopTimer.Stop();
            EShopChangeToNext(true);
            EShopLoopTimer.Start();
            e.Handled = true;
        }

        /// <summary>
        /// Keeps the inner scroll viewer from consuming the wheel. The original event is marked
        /// handled, and a new MouseWheel event is raised on the viewer's parent, from where it
        /// bubbles up to outer containers. Events already handled are left alone.
        /// </summary>
        private void EShopTileScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                if (e.Handled)
                    return;

                e.Handled = true;
                var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                eventArg.RoutedEvent = MouseWheelEvent;
                eventArg.Source = sender;
                var parent = ((Control)sender).Parent as UIElement;
                parent?.RaiseEvent(eventArg);
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex);
            }
        }
    }
}
