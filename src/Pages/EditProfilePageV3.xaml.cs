using UserCenter.ViewModel;

namespace UserCenter.Pages
{
    /// <summary>
    /// EditProfilePageV3.xaml 的互動邏輯
    /// </summary>
    public partial class EditProfilePageV3 : PageBase
    {
        private UserCenterRootV3 m_Root;

        public EditProfilePageV3(UserCenterRootV3 root)
        {
            InitializeComponent();
            ClassName = nameof(EditProfilePageV3);
            m_Root = root;
        }
    }
}
