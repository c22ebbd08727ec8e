// Stand-in for the host program's plug-in contract (assembly BRIVERIAPluginInterface): the tip bubble that the
// pages place on a canvas under a button. It shows Title (when not empty), Description and two buttons, Cancel
// (when CancelBtnText is not empty) and Accept, which raise CancelButton_Click and AcceptButton_Click. Built in code.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace BRIVERIAPluginInterface.CustomControls.QuickTips
{
    public class QuickTips : UserControl
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(string), typeof(QuickTips), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register(nameof(Description), typeof(string), typeof(QuickTips), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty AcceptBtnTextProperty =
            DependencyProperty.Register(nameof(AcceptBtnText), typeof(string), typeof(QuickTips), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty CancelBtnTextProperty =
            DependencyProperty.Register(nameof(CancelBtnText), typeof(string), typeof(QuickTips), new PropertyMetadata(string.Empty));

        public event RoutedEventHandler AcceptButton_Click;
        public event RoutedEventHandler CancelButton_Click;

        private readonly TextBlock m_TitleText;
        private readonly Button m_CancelButton;

        public QuickTips()
        {
            // The pages read Width to line the tip up with its button.
            Width = 300;

            m_TitleText = new TextBlock() { FontSize = 16, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) };
            m_TitleText.SetBinding(TextBlock.TextProperty, new Binding(nameof(Title)) { Source = this });
            TextBlock descriptionText = new TextBlock() { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 12) };
            descriptionText.SetBinding(TextBlock.TextProperty, new Binding(nameof(Description)) { Source = this });

            m_CancelButton = new Button() { MinWidth = 72, Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(0, 0, 8, 0) };
            m_CancelButton.SetBinding(ContentProperty, new Binding(nameof(CancelBtnText)) { Source = this });
            m_CancelButton.Click += (sender, e) => CancelButton_Click?.Invoke(this, e);
            Button acceptButton = new Button() { MinWidth = 72, Padding = new Thickness(8, 2, 8, 2) };
            acceptButton.SetBinding(ContentProperty, new Binding(nameof(AcceptBtnText)) { Source = this });
            acceptButton.Click += (sender, e) => AcceptButton_Click?.Invoke(this, e);

            StackPanel buttons = new StackPanel() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(m_CancelButton);
            buttons.Children.Add(acceptButton);

            StackPanel panel = new StackPanel();
            panel.Children.Add(m_TitleText);
            panel.Children.Add(descriptionText);
            panel.Children.Add(buttons);

            Content = new Border()
            {
                Background = new SolidColorBrush(Color.FromRgb(0x00, 0x5A, 0x9E)),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(16),
                Child = panel,
            };
            Foreground = Brushes.White;
            UpdateParts();
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public string AcceptBtnText
        {
            get { return (string)GetValue(AcceptBtnTextProperty); }
            set { SetValue(AcceptBtnTextProperty, value); }
        }

        public string CancelBtnText
        {
            get { return (string)GetValue(CancelBtnTextProperty); }
            set { SetValue(CancelBtnTextProperty, value); }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == TitleProperty || e.Property == CancelBtnTextProperty)
            {
                UpdateParts();
            }
        }

        private void UpdateParts()
        {
            if (m_TitleText == null)
            {
                return;
            }
            m_TitleText.Visibility = string.IsNullOrEmpty(Title) ? Visibility.Collapsed : Visibility.Visible;
            m_CancelButton.Visibility = string.IsNullOrEmpty(CancelBtnText) ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
