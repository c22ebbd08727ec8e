// Stand-in for the host program's plug-in contract (assembly BRIVERIAPluginInterface): the text box that shows
// PlaceholderText while it is empty. Template in Themes/Generic.xaml.
using System.Windows;
using System.Windows.Controls;

namespace BRIVERIAPluginInterface.CustomControls.TextField
{
    public class TextField : TextBox
    {
        public static readonly DependencyProperty PlaceholderTextProperty =
            DependencyProperty.Register(nameof(PlaceholderText), typeof(string), typeof(TextField), new PropertyMetadata(string.Empty));

        static TextField()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TextField), new FrameworkPropertyMetadata(typeof(TextField)));
        }

        public string PlaceholderText
        {
            get { return (string)GetValue(PlaceholderTextProperty); }
            set { SetValue(PlaceholderTextProperty, value); }
        }
    }
}
