// Stand-in for the maker's base UI library (assembly BriveriaBaseUI): the base window of the plug-in's own dialogs
// (their XAML roots are dialog:CustomDialogBase). A plain fixed-size dialog window in the current theme's colours;
// the dialogs set their owner, size and content themselves.
using System.Windows;

namespace BaseUI.Dialog
{
    public class CustomDialogBase : Window
    {
        public CustomDialogBase(ThemeDelegator themeDelegator)
        {
            WindowStyle = WindowStyle.SingleBorderWindow;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;
            ThemeDelegator.Paint(this, themeDelegator != null ? themeDelegator.Theme : 0);
        }
    }
}
