/*
 * Shows a sign-out confirmation owned by the main window and bound to the shared user-center
 * model, then records the user's choice in Result before closing. Every resize recentres it over
 * the main window, and loading moves focus to the confirm button. Callers read Result after the
 * dialog closes.
 */
using System.Windows;
using System.Windows.Controls;

using BaseUI.Dialog;

using Drawing = System.Drawing;

namespace UserCenter.Pages
{
    /// <summary>
    /// LogoutDialogV3.xaml 的互動邏輯
    /// </summary>
    public partial class LogoutDialogV3 : CustomDialogBase
    {
        private static string ClassName = nameof(LogoutDialogV3);
        /// <summary>
        /// Starts as Cancel, so closing the dialog without the confirm button still reports Cancel.
        /// </summary>
        public MessageBoxResult Result = MessageBoxResult.Cancel;
        private UserCenterRootV3 m_Root;
        private UserCenterPluginModel m_Model;
        public LogoutDialogV3(UserCenterRootV3 root)
            : base(root.m_ThemeDelegator)
        {
            InitializeComponent();
            Resources.MergedDictionaries.Add(UserCenter.Utils.LanguageManager.GetCurrentLanguageDictionary());

            this.Owner = Application.Current.MainWindow;

            m_Root = root;
            m_Model = UserCenterPluginModel.GetInstance();
            this.DataContext = m_Model;
            this.SizeChanged += LogoutDialogV3_SizeChanged;
            this.Loaded += LogoutDialogV3_Loaded;
        }
        private void LogoutDialogV3_Loaded(object sender, RoutedEventArgs e)
        {
            SubmitBtn.Focus();
        }
        private void LogoutDialogV3_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var window = Application.Current.MainWindow;
            // A maximized window keeps its restored Left and Top, so this uses 0,0 as the origin
            // in that case.
            Drawing.Rectangle rectangle = new Drawing.Rectangle(
                    (window.WindowState == WindowState.Maximized) ? 0 : (int)window.Left,
                    (window.WindowState == WindowState.Maximized) ? 0 : (int)window.Top,
                    (int)window.ActualWidth, (int)window.ActualHeight);
            // Example: a 1000-wide main window at Left 100 and a 400-wide dialog give
            // (1000-400)/2+100 = 400.
            double left = (rectangle.Width - this.ActualWidth) / 2 + rectangle.Left;
            double top = (rectangle.Height - this.ActualHeight) / 2 + rectangle.Top;

            this.Left = left;
            this.Top = top;
        }
        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.Cancel;
            this.Close();
        }
        private void SubmitBtn_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.OK;
            this.Close();
        }
    }
}
