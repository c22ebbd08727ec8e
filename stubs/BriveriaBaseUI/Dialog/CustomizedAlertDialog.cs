// Stand-in for the maker's base UI library (assembly BriveriaBaseUI): the message box of the plug-in. It shows an
// optional image, a title, the message and one button ("OneButton") or two ("TwoButton"); the first button sets
// Result to OK, the second to Cancel, closing the window otherwise leaves None. Content is built in code.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BaseUI.Dialog
{
    public class CustomizedAlertDialog : Window
    {
        public enum DialogIconType
        {
            CustomizeImage,
        }

        public MessageBoxResult Result { get; set; } = MessageBoxResult.None;

        public CustomizedAlertDialog(ThemeDelegator themeDelegator, string buttonType, string title, string message, string yesButtonText)
            : this(themeDelegator, buttonType, title, null, message, yesButtonText, null, null)
        {
        }

        public CustomizedAlertDialog(ThemeDelegator themeDelegator, string buttonType, string title, string message, string yesButtonText, string noButtonText)
            : this(themeDelegator, buttonType, title, null, message, yesButtonText, noButtonText, null)
        {
        }

        public CustomizedAlertDialog(ThemeDelegator themeDelegator, string buttonType, string title, string message, string yesButtonText, string noButtonText,
            DialogIconType iconType, ImageSource customImage)
            : this(themeDelegator, buttonType, title, null, message, yesButtonText, noButtonText, customImage)
        {
        }

        // Builds the window; the subtitle is used by CustomizedAlertDialogWithSubtitle.
        private protected CustomizedAlertDialog(ThemeDelegator themeDelegator, string buttonType, string title, string subtitle, string message,
            string yesButtonText, string noButtonText, ImageSource image)
        {
            Title = title ?? string.Empty;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            MinWidth = 320;
            Window mainWindow = Application.Current?.MainWindow;
            if (mainWindow != null && mainWindow != this && mainWindow.IsVisible)
            {
                Owner = mainWindow;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            ThemeDelegator.Paint(this, themeDelegator != null ? themeDelegator.Theme : 0);

            StackPanel panel = new StackPanel() { Margin = new Thickness(24), MaxWidth = 480 };
            if (image != null)
            {
                panel.Children.Add(new Image() { Source = image, Stretch = Stretch.Uniform, MaxHeight = 96, Margin = new Thickness(0, 0, 0, 16) });
            }
            AddText(panel, title, 20, FontWeights.SemiBold);
            AddText(panel, subtitle, 16, FontWeights.SemiBold);
            AddText(panel, message, 14, FontWeights.Normal);

            StackPanel buttons = new StackPanel() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
            Button yesButton = new Button() { Content = yesButtonText, MinWidth = 96, Padding = new Thickness(12, 4, 12, 4), IsDefault = true };
            yesButton.Click += (sender, e) => { Result = MessageBoxResult.OK; Close(); };
            buttons.Children.Add(yesButton);
            if (buttonType == "TwoButton")
            {
                Button noButton = new Button() { Content = noButtonText, MinWidth = 96, Padding = new Thickness(12, 4, 12, 4), Margin = new Thickness(8, 0, 0, 0), IsCancel = true };
                noButton.Click += (sender, e) => { Result = MessageBoxResult.Cancel; Close(); };
                buttons.Children.Add(noButton);
            }
            panel.Children.Add(buttons);
            Content = panel;
            Loaded += (sender, e) => yesButton.Focus();
        }

        /// <summary>Shows the dialog without blocking; the task ends with Result when it closes.</summary>
        public Task<MessageBoxResult> ShowAsync()
        {
            TaskCompletionSource<MessageBoxResult> closed = new TaskCompletionSource<MessageBoxResult>();
            Closed += (sender, e) => closed.TrySetResult(Result);
            Show();
            return closed.Task;
        }

        private static void AddText(Panel panel, string text, double fontSize, FontWeight weight)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            panel.Children.Add(new TextBlock()
            {
                Text = text,
                FontSize = fontSize,
                FontWeight = weight,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 16),
            });
        }
    }
}
