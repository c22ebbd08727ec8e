// Stand-in for the host program's plug-in contract (assembly BRIVERIAPluginInterface): the scroll viewer, a plain
// one.
using System.Windows.Controls;

namespace BRIVERIAPluginInterface.CustomControls.CustomScrollViewer
{
    public class CustomScrollViewer : ScrollViewer
    {
    }
}
