// Stand-in for the host program's plug-in contract (assembly BRIVERIAPluginInterface): the background decoration
// of a page's title bar, a plain band fading in towards the right end; RightPatternImageVisibility shows or hides
// it. Built in code.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BRIVERIAPluginInterface.CustomControls.BackgroundPattern
{
    public class BackgroundPattern : UserControl
    {
        public static readonly DependencyProperty RightPatternImageVisibilityProperty =
            DependencyProperty.Register(nameof(RightPatternImageVisibility), typeof(Visibility), typeof(BackgroundPattern), new PropertyMetadata(Visibility.Visible));

        public BackgroundPattern()
        {
            Rectangle pattern = new Rectangle()
            {
                Width = 240,
                HorizontalAlignment = HorizontalAlignment.Right,
                Fill = new LinearGradientBrush(Colors.Transparent, Color.FromArgb(0x40, 0x00, 0x78, 0xD7), 0),
                IsHitTestVisible = false,
            };
            pattern.SetBinding(VisibilityProperty, new Binding(nameof(RightPatternImageVisibility)) { Source = this });
            Content = pattern;
            IsHitTestVisible = false;
        }

        public Visibility RightPatternImageVisibility
        {
            get { return (Visibility)GetValue(RightPatternImageVisibilityProperty); }
            set { SetValue(RightPatternImageVisibilityProperty, value); }
        }
    }
}
