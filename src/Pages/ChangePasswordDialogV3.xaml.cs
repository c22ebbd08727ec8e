using System.Windows;

using BaseUI.Dialog;

namespace UserCenter.Pages
{
    /// <summary>
    /// ChangePasswordDialogV3.xaml 的互動邏輯
    /// </summary>
    public partial class ChangePasswordDialogV3 : CustomDialogBase
    {
        private static string ClassName = nameof(ChangePasswordDialogV3);
        public MessageBoxResult Result = MessageBoxResult.Cancel;
        private UserCenterRootV3 m_Root;
        private UserCenterPluginModel m_Model;

        public ChangePasswordDialogV3(UserCenterRootV3 root)
            : base(root.m_ThemeDelegator)
        {
            InitializeComponent();

            m_Root = root;
            m_Model = UserCenterPluginModel.GetInstance();
            this.DataContext = m_Model;
            this.FlowDirection = m_Model.FlowDirectionR2L ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.Cancel;
            this.Close();
        }

        private void SendBtn_Click(object sender, RoutedEventArgs e)
        {
            throw new System.NotImplementedException();
        }
    }
}
