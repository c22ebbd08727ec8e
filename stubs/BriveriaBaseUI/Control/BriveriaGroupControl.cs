// Stand-in for the maker's base UI library (assembly BriveriaBaseUI): the group container that the date picker
// puts its three selector lists in and gives the keyboard focus to.
namespace BaseUI.Control
{
    public class BriveriaGroupControl : System.Windows.Controls.ContentControl
    {
        public BriveriaGroupControl()
        {
            Focusable = true;
            System.Windows.Input.KeyboardNavigation.SetTabNavigation(this, System.Windows.Input.KeyboardNavigationMode.Once);
        }
    }
}
