using UserCenter.ViewModel;

namespace UserCenter.Pages
{
    /// <summary>
    /// ExtendedWarrantyPageV3.xaml 的互動邏輯
    /// </summary>
    public partial class ExtendedWarrantyPageV3 : PageBase
    {
        private UserCenterRootV3 m_Root;

        public ExtendedWarrantyPageV3(UserCenterRootV3 root)
        {
            InitializeComponent();
            ClassName = nameof(ExtendedWarrantyPageV3);
            m_Root = root;
        }
    }
}
