/*
 * Fills a confirmation prompt from the constructor's title, message and captions, and stores the
 * user's choice in Result. The constructor copies the root's flow direction, hooks Loaded to focus
 * the confirm button, and hooks SizeChanged to recentre over the main window. Result starts as
 * Cancel, so closing the window any other way reads as cancelled.
 */
using BaseUI.Dialog;
using Newtonsoft.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace UserCenter.Pages
{
    public partial class ConfirmDialogV3 : CustomDialogBase
    {
        public MessageBoxResult Result = MessageBoxResult.Cancel;

        private static string ClassName = "ConfirmDialogV3";

        private UserCenterRootV3 m_Root;

        public ConfirmDialogV3(UserCenterRootV3 root, string title, string message, string ok, string cancel) : base(root.m_ThemeDelegator)
        {
            InitializeComponent();
            this.Owner = Application.Current.MainWindow;
            m_Root = root;
            this.FlowDirection = m_Root.FlowDirection;
            this.SizeChanged += ConfirmDialogV3_SizeChanged;
            ConfirmTitleText.Text = title;
            ConfirmMessageText.Text = message;
            SubmitBtn.Content = ok;
            CancelBtn.Content = cancel;
            this.Loaded += ConfirmDialogV3_Loaded;
        }

        private void ConfirmDialogV3_Loaded(object sender, RoutedEventArgs e)
        {
            SubmitBtn.Focus();
        }

        private void ConfirmDialogV3_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Window mainWindow = Application.Current.MainWindow;
            // A maximized window's Left and Top hold its restored position, so the origin is
            // forced to 0,0. For example, a 1920x1080 maximized main window and a 400x200 dialog
            // give Left 760 and Top 440.
            System.Drawing.Rectangle rectangle = new System.Drawing.Rectangle(mainWindow.WindowState == System.Windows.WindowState.Maximized ? 0 : (int)mainWindow.Left,
                    mainWindow.WindowState == System.Windows.WindowState.Maximized ? 0 : (int)mainWindow.Top,
                    (int)mainWindow.ActualWidth, (int)mainWindow.ActualHeight);
            // Rectangle truncates the main window's bounds to whole pixels, but the centring
            // itself is done in double.
            double newLeft = (rectangle.Width - this.ActualWidth) / 2 + rectangle.Left;
            double newTop = (rectangle.Height - this.ActualHeight) / 2 + rectangle.Top;
            Left = newLeft;
            Top = newTop;
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.Cancel;
            this.Close();
        }

        private void SubmitBtn_Click(object sender, RoutedEventArgs e)
        {
            // Result is set before Close so that it is ready when the caller reads it.
            Result = MessageBoxResult.OK;
            this.Close();
        }
    }
}
