using System.Windows;
using System.Windows.Controls;

namespace UserCenter
{
    /// <summary>
    /// NoDataView.xaml 的互動邏輯
    /// </summary>
    public sealed partial class NoDataView : UserControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("TextContent", typeof(string), typeof(NoDataView)); 
        public string TextContent
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set 
            {
                SetValue(TextProperty, value);
            }
        }

        public static readonly DependencyProperty TextVisibilityProperty = DependencyProperty.Register("TextVisibility", typeof(Visibility), typeof(NoDataView));
        public Visibility TextVisibility
        {
            get
            {
                return (Visibility)GetValue(TextVisibilityProperty);
            }
            set
            {
                SetValue(TextVisibilityProperty, value);
            }
        }

        public static readonly DependencyProperty DespProperty = DependencyProperty.Register("DespContent", typeof(string), typeof(NoDataView));
        public string DespContent
        {
            get
            {
                return (string)GetValue(DespProperty);
            }
            set
            {
                SetValue(DespProperty, value);
            }
        }

        public static readonly DependencyProperty DespVisibilityProperty = DependencyProperty.Register("DespVisibility", typeof(Visibility), typeof(NoDataView));
        public Visibility DespVisibility
        {
            get
            {
                return (Visibility)GetValue(DespVisibilityProperty);
            }
            set
            {
                SetValue(DespVisibilityProperty, value);
            }
        }


        public NoDataView()
        {
            this.InitializeComponent();
            DespVisibility = Visibility.Collapsed;
        }
    }
}
