// Stand-in for the host program's plug-in contract (assembly BRIVERIAPluginInterface): the image button. It shows
// the image of its state (normal, mouse over, pressed, disabled; the normal image where a state has none) beside its
// content; NormalForeground is the colour of its text. Template in Themes/Generic.xaml.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BRIVERIAPluginInterface.CustomControls.CSButton
{
    public class CSButton : Button
    {
        public static readonly DependencyProperty NormalImageProperty =
            DependencyProperty.Register(nameof(NormalImage), typeof(ImageSource), typeof(CSButton));
        public static readonly DependencyProperty HoverImageProperty =
            DependencyProperty.Register(nameof(HoverImage), typeof(ImageSource), typeof(CSButton));
        public static readonly DependencyProperty PressedImageProperty =
            DependencyProperty.Register(nameof(PressedImage), typeof(ImageSource), typeof(CSButton));
        public static readonly DependencyProperty DisabledImageProperty =
            DependencyProperty.Register(nameof(DisabledImage), typeof(ImageSource), typeof(CSButton));
        public static readonly DependencyProperty ImgWidthProperty =
            DependencyProperty.Register(nameof(ImgWidth), typeof(double), typeof(CSButton), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty ImgHeightProperty =
            DependencyProperty.Register(nameof(ImgHeight), typeof(double), typeof(CSButton), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty NormalForegroundProperty =
            DependencyProperty.Register(nameof(NormalForeground), typeof(Brush), typeof(CSButton),
                new PropertyMetadata(null, (d, e) => { if (e.NewValue != null) ((CSButton)d).Foreground = (Brush)e.NewValue; }));

        private Image m_Image;

        static CSButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CSButton), new FrameworkPropertyMetadata(typeof(CSButton)));
        }

        public ImageSource NormalImage
        {
            get { return (ImageSource)GetValue(NormalImageProperty); }
            set { SetValue(NormalImageProperty, value); }
        }

        public ImageSource HoverImage
        {
            get { return (ImageSource)GetValue(HoverImageProperty); }
            set { SetValue(HoverImageProperty, value); }
        }

        public ImageSource PressedImage
        {
            get { return (ImageSource)GetValue(PressedImageProperty); }
            set { SetValue(PressedImageProperty, value); }
        }

        public ImageSource DisabledImage
        {
            get { return (ImageSource)GetValue(DisabledImageProperty); }
            set { SetValue(DisabledImageProperty, value); }
        }

        public double ImgWidth
        {
            get { return (double)GetValue(ImgWidthProperty); }
            set { SetValue(ImgWidthProperty, value); }
        }

        public double ImgHeight
        {
            get { return (double)GetValue(ImgHeightProperty); }
            set { SetValue(ImgHeightProperty, value); }
        }

        public Brush NormalForeground
        {
            get { return (Brush)GetValue(NormalForegroundProperty); }
            set { SetValue(NormalForegroundProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            m_Image = GetTemplateChild("PART_Image") as Image;
            UpdateImage();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == IsMouseOverProperty || e.Property == IsPressedProperty || e.Property == IsEnabledProperty
                || e.Property == NormalImageProperty || e.Property == HoverImageProperty
                || e.Property == PressedImageProperty || e.Property == DisabledImageProperty)
            {
                UpdateImage();
            }
        }

        private void UpdateImage()
        {
            if (m_Image == null)
            {
                return;
            }
            ImageSource source = !IsEnabled ? DisabledImage : IsPressed ? PressedImage : IsMouseOver ? HoverImage : null;
            m_Image.Source = source ?? NormalImage;
            m_Image.Visibility = m_Image.Source == null ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
