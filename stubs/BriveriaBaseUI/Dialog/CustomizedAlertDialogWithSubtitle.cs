// Stand-in for the maker's base UI library (assembly BriveriaBaseUI): the message box with a subtitle under the
// title (the coupon activation prompt). Same buttons and Result as CustomizedAlertDialog, whose DialogIconType it
// shares.
using System.Windows.Media;

namespace BaseUI.Dialog
{
    public class CustomizedAlertDialogWithSubtitle : CustomizedAlertDialog
    {
        public CustomizedAlertDialogWithSubtitle(ThemeDelegator themeDelegator, string buttonType, string title, string subtitle, string message,
            string yesButtonText, string noButtonText)
            : base(themeDelegator, buttonType, title, subtitle, message, yesButtonText, noButtonText, null)
        {
        }

        public CustomizedAlertDialogWithSubtitle(ThemeDelegator themeDelegator, string buttonType, string title, string subtitle, string message,
            string yesButtonText, string noButtonText, DialogIconType iconType, ImageSource customImage)
            : base(themeDelegator, buttonType, title, subtitle, message, yesButtonText, noButtonText, customImage)
        {
        }
    }
}
