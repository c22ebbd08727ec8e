// Stand-in for the host program's plug-in contract (assembly BRIVERIAPluginInterface): the drop-down list, a plain
// combo box.
using System.Windows.Controls;

namespace BRIVERIAPluginInterface.CustomControls.DropDownMenu
{
    public class DropDownMenu : ComboBox
    {
    }
}
