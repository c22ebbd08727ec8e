// Stand-in for the host program's plug-in contract (assembly BRIVERIAPluginInterface): the decoration at the left
// end of a page's title bar, a plain tinted band; LeftPatternImgVisibility shows or hides it. Built in code.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BRIVERIAPluginInterface.CustomControls.IconField
{
    public class IconField : UserControl
    {
        public static readonly DependencyProperty LeftPatternImgVisibilityProperty =
            DependencyProperty.Register(nameof(LeftPatternImgVisibility), typeof(Visibility), typeof(IconField), new PropertyMetadata(Visibility.Visible));

        public IconField()
        {
            Rectangle pattern = new Rectangle()
            {
                Fill = new SolidColorBrush(Color.FromArgb(0x40, 0x00, 0x78, 0xD7)),
                IsHitTestVisible = false,
            };
            pattern.SetBinding(VisibilityProperty, new Binding(nameof(LeftPatternImgVisibility)) { Source = this });
            Content = pattern;
        }

        public Visibility LeftPatternImgVisibility
        {
            get { return (Visibility)GetValue(LeftPatternImgVisibilityProperty); }
            set { SetValue(LeftPatternImgVisibilityProperty, value); }
        }
    }
}
