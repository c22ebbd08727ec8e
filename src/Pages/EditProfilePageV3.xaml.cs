/*
 * The profile page that the root opens for "EditProfile" (UserCenterPageV3 asks for it with NeedConfirm=1). It shows
 * the signed-in member's profile through EditProfileModel: the text fields in EditProfileItem, gender, education and
 * profession from the model's lists, the birthday through BriveriaDatePicker (with Clear). Send stores the profile
 * through the sign-in manager's SetUserData, whose UserProfileUpdateEvent makes the root reload it, then goes back to
 * the account page; Cancel goes back without storing. With NeedConfirm=1, ConfirmExit asks before the root leaves the
 * page with unsaved changes: OK stores them (and stays when that fails), Cancel keeps the page.
 */
using System;
using System.Globalization;
using System.Windows;

using BaseUI.Dialog;
using BriveriaApi;
using BriveriaApi.Api.MemberCenter;
using Newtonsoft.Json.Linq;

using UserCenter.Utils;
using UserCenter.ViewModel;
using Briveria.Custom;

namespace UserCenter.Pages
{
    /// <summary>
    /// EditProfilePageV3.xaml 的互動邏輯
    /// </summary>
    public partial class EditProfilePageV3 : PageBase
    {
        /// <summary>
        /// The birthday as the profile keeps it (UserProfileData.Birthdate).
        /// </summary>
        private const string BirthdayFormat = "yyyy/MM/dd";

        private UserCenterRootV3 m_Root;
        private UserCenterPluginModel m_PluginModel;
        private EditProfileModel m_Model;
        private BriveriaSsoLoginManager m_LoginManager = BriveriaSsoLoginManager.GetInstance();
        private ResourceDictionary PrevLanguageDict;

        // 開啟時的資料，用來判斷是否有未儲存的修改
        private EditUserProfileItem m_OriginalItem;
        private bool m_NeedConfirm = false;

        public EditProfilePageV3(UserCenterRootV3 root)
        {
            InitializeComponent();
            ClassName = nameof(EditProfilePageV3);
            m_Root = root;
            m_PluginModel = m_Root.PluginModel;

            // 導向參數：EditProfile?NeedConfirm=1
            JObject navigationItem = m_Root.NavigationItem;
            JArray navigationParameter = (navigationItem != null && navigationItem.ContainsKey("Params")) ? navigationItem.Value<JArray>("Params") : null;
            JObject pageParameter = (navigationParameter != null && navigationParameter.Count > 0) ? (JObject)navigationParameter[0] : null;
            m_NeedConfirm = pageParameter != null && pageParameter.Value<string>("NeedConfirm") == "1";

            string bcp47Code = m_PluginModel.CurrentBcp47Code;
            UserProfileData profile = m_PluginModel.UserProfileData;
            m_OriginalItem = new EditUserProfileItem(profile);

            m_Model = new EditProfileModel(m_PluginModel, m_Root);
            m_Model.CenterAccountNameText = profile.NickName;
            m_Model.CenterAccountText = string.IsNullOrWhiteSpace(profile.EMail) ? profile.Login : profile.EMail;
            m_Model.CenterRegionText = m_PluginModel.UserExtraData.RegionFullName;
            m_Model.ProfileUserPicture = m_PluginModel.UserImage;
            m_Model.EditProfileItem = new EditUserProfileItem(profile);
            m_Model.ProfileGenderList = m_Model.GetGenderList(bcp47Code);
            m_Model.ProfileSelectedGenderIndex = m_Model.ProfileGenderList.FindIndex(item => item.User1 == profile.Title);
            m_Model.ProfileEducationList = m_Model.GetEducationList(bcp47Code);
            m_Model.ProfileSelectedEducationIndex = m_Model.ProfileEducationList.FindIndex(item => item.User1 == profile.Education);
            m_Model.ProfileProfessionList = m_Model.GetProfessionList(bcp47Code);
            m_Model.ProfileSelectedProfessionIndex = m_Model.ProfileProfessionList.FindIndex(item => item.User1 == profile.Professional);
            DataContext = m_Model;

            PrevLanguageDict = (ResourceDictionary)Resources["StringResourceDictionary"];
            SetLanguage();

            // 生日
            BirthdayDatePicker.BigButtonName = LanguageManager.GetDynamicMember(LanguageManager.TEXT_PROFILE_BIRTHDAY);
            BirthdayDatePicker.YesButtonName = LanguageManager.GetDynamicMember(LanguageManager.TEXT_CENTER_POPUP_CONFIRM);
            BirthdayDatePicker.NoButtonName = LanguageManager.GetDynamicMember(LanguageManager.TEXT_PROFILE_CANCEL);
            DateTime birthday;
            if (DateTime.TryParse(profile.Birthdate, CultureInfo.InvariantCulture, DateTimeStyles.None, out birthday))
            {
                m_Model.ProfileBirthday = birthday.ToString(BirthdayFormat, CultureInfo.InvariantCulture);
                BirthdayDatePicker.SelectedDateValue = birthday;
                BirthdayDatePicker.RefreshPopupButtonString(string.IsNullOrWhiteSpace(bcp47Code) ? CultureInfo.CurrentCulture.Name : bcp47Code);
            }
            else
            {
                m_Model.ProfileBirthday = string.Empty;
                BirthdayDatePicker.RefreshPopupButtonString(string.IsNullOrWhiteSpace(bcp47Code) ? CultureInfo.CurrentCulture.Name : bcp47Code);
                _ShowNoBirthday();
            }
            // The picker's own handler commits the chosen date first; the profile takes it then.
            BirthdayDatePicker.YesButton.Click += BirthdayDatePicker_YesButton_Click;

            Loaded += EditProfilePageV3_Loaded;
            Unloaded += EditProfilePageV3_Unloaded;
        }

        public void SetLanguage()
        {
            if (PrevLanguageDict != null)
            {
                Resources.MergedDictionaries.Remove(PrevLanguageDict);
            }
            ResourceDictionary NewLanguageDict = LanguageManager.GetCurrentLanguageDictionary();
            Resources.MergedDictionaries.Add(NewLanguageDict);
            PrevLanguageDict = NewLanguageDict;
        }

        private void EditProfilePageV3_Loaded(object sender, RoutedEventArgs e)
        {
            m_Root.EventLanguageChanged -= M_Root_EventLanguageChanged;
            m_Root.EventLanguageChanged += M_Root_EventLanguageChanged;

            //设置为空，确保第二次页面跳转不会再次执行上一页面设置
            m_Root.NavigationItem = null;
        }

        private void EditProfilePageV3_Unloaded(object sender, RoutedEventArgs e)
        {
            m_Root.EventLanguageChanged -= M_Root_EventLanguageChanged;
        }

        private void M_Root_EventLanguageChanged(string fromLanguageCode, string toLanguageCode)
        {
            Dispatcher.Invoke(new Action(() => SetLanguage()));
        }

        #region 生日

        private void BirthdayDatePicker_YesButton_Click(object sender, RoutedEventArgs e)
        {
            m_Model.ProfileBirthday = BirthdayDatePicker.SelectedDateValue.ToString(BirthdayFormat, CultureInfo.InvariantCulture);
        }

        private void BirthdayClearButton_Click(object sender, RoutedEventArgs e)
        {
            m_Model.ProfileBirthday = string.Empty;
            _ShowNoBirthday();
        }

        /// <summary>
        /// Without a birthday the picker's button asks to select a date.
        /// </summary>
        private void _ShowNoBirthday()
        {
            BirthdayDatePicker.SelectedYearString = LanguageManager.GetDynamicMember(LanguageManager.TEXT_PROFILE_SELECT_DATE);
            BirthdayDatePicker.SelectedMonthString = string.Empty;
            BirthdayDatePicker.SelectedDateString = string.Empty;
        }

        #endregion

        #region 儲存

        /// <summary>
        /// The profile as the page shows it now.
        /// </summary>
        private EditUserProfileItem _GetEditedItem()
        {
            EditUserProfileItem item = m_Model.EditProfileItem;
            item.Gender = m_Model.ProfileSelectedGenderIndex >= 0 ? m_Model.ProfileGenderList[m_Model.ProfileSelectedGenderIndex].User1 : m_OriginalItem.Gender;
            item.Education = m_Model.ProfileSelectedEducationIndex >= 0 ? m_Model.ProfileEducationList[m_Model.ProfileSelectedEducationIndex].User1 : m_OriginalItem.Education;
            item.Profession = m_Model.ProfileSelectedProfessionIndex >= 0 ? m_Model.ProfileProfessionList[m_Model.ProfileSelectedProfessionIndex].User1 : m_OriginalItem.Profession;
            // an unchanged birthday keeps the way it was written
            item.Birthday = (m_Model.ProfileBirthday == _FormatBirthday(m_OriginalItem.Birthday)) ? m_OriginalItem.Birthday : m_Model.ProfileBirthday;
            return item;
        }

        private static string _FormatBirthday(string birthday)
        {
            DateTime date;
            return DateTime.TryParse(birthday, CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date.ToString(BirthdayFormat, CultureInfo.InvariantCulture) : string.Empty;
        }

        private bool _HasChanges()
        {
            return !JToken.DeepEquals(JObject.FromObject(_GetEditedItem()), JObject.FromObject(m_OriginalItem));
        }

        /// <summary>
        /// Stores the edited profile. The manager raises UserProfileUpdateEvent when it changed, and the root then
        /// reloads the profile. A failure is shown, and false returned.
        /// </summary>
        private bool _SaveProfile()
        {
            EditUserProfileItem item = _GetEditedItem();
            UserProfileData profile = new UserProfileData();
            profile.InitSso4(m_PluginModel.UserProfileData.ToSso4());
            item.CopyTo(profile);
            int errorCode = ErrorCode.ERROR_USERCENTER_EDIT_PROFILE_01;
            try
            {
                m_LoginManager.SetUserData(m_PluginModel.CusId, m_PluginModel.Ticket, profile.ToSso4());
                m_OriginalItem = new EditUserProfileItem(profile);
                WriteLog("Profile saved");
                return true;
            }
            catch (IncorrectResponseStatusException ex)
            {
                WriteExceptionLog(ex, "0x" + errorCode.ToString("X"));
            }
            catch (Exception ex)
            {
                errorCode = ErrorCode.ERROR_USERCENTER_EDIT_PROFILE_03;
                WriteExceptionLog(ex, "0x" + errorCode.ToString("X"));
            }

            _ShowMessage(LanguageManager.TEXT_SERVER_NO_RESPONSE);
            return false;
        }

        private void _ShowMessage(string messageKey)
        {
            CustomizedAlertDialog dialog = MessageDialogCreator.Create1BtnDialog(
                m_Root.m_ThemeDelegator,
                LanguageManager.GetDynamicMember(messageKey),
                LanguageManager.GetDynamicMember(LanguageManager.TEXT_CENTER_POPUP_CONFIRM),
                LanguageManager.GetDynamicMember(LanguageManager.TEXT_PROFILE_TITLE));
            m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.NEXT_MSG_BOX);
            dialog.ShowDialog();
            m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.HIDE);
        }

        private void _BackToUserCenter()
        {
            string relativePath = m_PluginModel.PluginCOMMPath + "/UserCenter";
            m_Root.NavigateToPageForChild(relativePath, m_PluginModel.PluginCOMMPath);
        }

        private void SendButton_Click(object sender, RoutedEventArgs e)
        {
            WriteLog("In");
            if (!_SaveProfile())
            {
                return;
            }

            _ShowMessage(LanguageManager.TEXT_PRIFILE_ERROR_SUCCESS);

            _BackToUserCenter();
            WriteLog("Out");
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // 放棄修改，不再詢問
            m_NeedConfirm = false;
            _BackToUserCenter();
        }

        #endregion

        #region IPageContext Members

        public override bool ConfirmExit()
        {
            if (!m_NeedConfirm)
            {
                return true;
            }

            return Application.Current.Dispatcher.Invoke(new Func<bool>(() =>
            {
                if (!_HasChanges())
                {
                    return true;
                }

                CustomizedAlertDialog dialog = MessageDialogCreator.Create2BtnDialog(
                    m_Root.m_ThemeDelegator,
                    LanguageManager.GetDynamicMember(LanguageManager.TEXT_PROFILE_CONFIRM_MESSAGE),
                    LanguageManager.GetDynamicMember(LanguageManager.TEXT_CENTER_POPUP_CONFIRM),
                    LanguageManager.GetDynamicMember(LanguageManager.TEXT_CENTER_POPUP_CANCEL),
                    LanguageManager.GetDynamicMember(LanguageManager.TEXT_PROFILE_TITLE));
                m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.NEXT_MSG_BOX);
                dialog.ShowDialog();
                m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.HIDE);

                // OK: 儲存後離開 (儲存失敗則留下)；Cancel: 留在此頁
                return dialog.Result == MessageBoxResult.OK && _SaveProfile();
            }));
        }

        #endregion
    }
}
