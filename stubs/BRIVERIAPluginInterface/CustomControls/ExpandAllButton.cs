// Stand-in for the host program's plug-in contract (assembly BRIVERIAPluginInterface): the "expand all" toggle of
// a list, a check box that shows a down arrow while collapsed and an up arrow while expanded.
using System.Windows;
using System.Windows.Controls;

namespace BRIVERIAPluginInterface.CustomControls.ExpandAllButton
{
    public class ExpandAllButton : CheckBox
    {
        public ExpandAllButton()
        {
            Content = "\u25BC";
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            Content = "\u25B2";
            base.OnChecked(e);
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            Content = "\u25BC";
            base.OnUnchecked(e);
        }
    }
}
