// Stand-in for the host program's plug-in contract (assembly BRIVERIAPluginInterface): the busy indicator that the
// pages show while they wait, a plain running progress bar. Built in code.
using System.Windows;
using System.Windows.Controls;

namespace BRIVERIAPluginInterface.CustomControls.LoadingView
{
    public class LoadingView : UserControl
    {
        public LoadingView()
        {
            Content = new ProgressBar()
            {
                IsIndeterminate = true,
                Width = 96,
                Height = 6,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };
        }
    }
}
