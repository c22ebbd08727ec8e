/*
 * Holds the values that a profile editing form binds to and builds the choice lists for its
 * gender, education and profession combo boxes. Each property setter raises change notification on
 * every assignment. Education and profession entries come from the shared BasicParameterManager,
 * queried with a language code that _GetLangCodeForProfile derives from the caller's BCP 47 code.
 * Each entry becomes a ComboBoxItemInfo whose value string is the item's sort number or id. The
 * gender list is two fixed localized entries.
 */
using BriveriaApi.Params;
using BriveriaApi.Utils.BasicParameter;
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using UserCenter.Utils;

namespace UserCenter.ViewModel {
    public class EditProfileModel : ViewModelBase {
        /// <summary>
        /// Obtained once from GetInstance in the constructor and used for both the education and
        /// profession lookups.
        /// </summary>
        private BasicParameterManager m_BasicParameterManager;

        private string _CenterAccountNameText = string.Empty;
        private string _CenterAccountText = string.Empty;
        private string _CenterRegionText = string.Empty;
        private BitmapImage _ProfileUserPicture;
        private List<ComboBoxItemInfo> _ProfileGenderList = new List<ComboBoxItemInfo>();
        /// <summary>
        /// Selected indexes are positions in the matching list, not item values; with the gender
        /// list, index 1 selects the second entry, whose value is "1".
        /// </summary>
        private int _ProfileSelectedGenderIndex;
        private string _ProfileBirthday;
        private List<ComboBoxItemInfo> _ProfileEducationList = new List<ComboBoxItemInfo>();
        private int _ProfileSelectedEducationIndex;
        private List<ComboBoxItemInfo> _ProfileProfessionList = new List<ComboBoxItemInfo>();
        private int _ProfileSelectedProfessionIndex;

        /// <summary>
        /// Exposed through a plain property with no change notification, so replacing it does not
        /// refresh bindings.
        /// </summary>
        EditUserProfileItem _EditProfileItem;

        public EditProfileModel(UserCenterPluginModel pluginModel, UserCenterRootV3 root)
            : base(pluginModel, root) {
            ClassName = "ProfileModel";
            m_BasicParameterManager = BriveriaApi.Utils.BasicParameter.BasicParameterManager.GetInstance();
        }

        public EditUserProfileItem EditProfileItem {
            get { return _EditProfileItem; }
            set { _EditProfileItem = value; }
        }

        public string CenterAccountNameText {
            get { return _CenterAccountNameText; }
            // Notification is raised on every set, even when the value is unchanged.
            set {
                _CenterAccountNameText = value;
                NotifyPropertyChanged("CenterAccountNameText");
            }
        }

        public string CenterAccountText {
            get { return _CenterAccountText; }
            set {
                _CenterAccountText = value;
                NotifyPropertyChanged("CenterAccountText");
            }
        }

        public string CenterRegionText {
            get { return _CenterRegionText; }
            set {
                _CenterRegionText = value;
                NotifyPropertyChanged("CenterRegionText");
            }
        }

        public BitmapImage ProfileUserPicture {
            get { return _ProfileUserPicture; }
            set {
                _ProfileUserPicture = value;
                NotifyPropertyChanged("ProfileUserPicture");
            }
        }

        #region Gender

        /// <summary>
        /// Assigning a new list raises notification, but adding to the existing List in place does
        /// not, since List is not observable.
        /// </summary>
        public List<ComboBoxItemInfo> ProfileGenderList {
            get { return _ProfileGenderList; }
            set {
                _ProfileGenderList = value;
                NotifyPropertyChanged("ProfileGenderList");
            }
        }

        public int ProfileSelectedGenderIndex {
            get { return _ProfileSelectedGenderIndex; }
            set {
                _ProfileSelectedGenderIndex = value;
                NotifyPropertyChanged("ProfileSelectedGenderIndex");
            }
        }

        /// <summary>
        /// Female comes first with value "0", then male with value "1", both using localized
        /// display text.
        /// </summary>
        public List<ComboBoxItemInfo> GetGenderList(string bcp47Code) {
            List<ComboBoxItemInfo> genderList = new List<ComboBoxItemInfo>();
            ComboBoxItemInfo genderItem;

            genderItem = new ComboBoxItemInfo(UserCenter.Utils.LanguageManager.GetDynamicMember("ProfileGenderFeMale"), "0", "", "");
            genderList.Add(genderItem);

            genderItem = new ComboBoxItemInfo(UserCenter.Utils.LanguageManager.GetDynamicMember("ProfileGenderMale"), "1", "", "");
            genderList.Add(genderItem);

            return genderList;
        }

        #endregion

        #region Birthday

        public string ProfileBirthday {
            get { return _ProfileBirthday; }
            set {
                _ProfileBirthday = value;
                NotifyPropertyChanged("ProfileBirthday");
            }
        }

        #endregion

        #region Education

        public List<ComboBoxItemInfo> ProfileEducationList {
            get { return _ProfileEducationList; }
            set {
                _ProfileEducationList = value;
                NotifyPropertyChanged("ProfileEducationList");
            }
        }

        public int ProfileSelectedEducationIndex {
            get { return _ProfileSelectedEducationIndex; }
            set {
                _ProfileSelectedEducationIndex = value;
                NotifyPropertyChanged("ProfileSelectedEducationIndex");
            }
        }

        /// <summary>
        /// Maps a BCP 47 code to the language key used for the list queries. For example, "en-MY"
        /// gives "en-us", "ar-EG" gives "sa-ar", any "es-" code such as "es-MX" gives "es-es", and
        /// "fr-naa" gives "fr-fr". Any other code is looked up as a region, and that region's
        /// LangFour is returned in lower case.
        /// </summary>
        string _GetLangCodeForProfile(string bcp47Code) {
            if (bcp47Code == "id" || bcp47Code == "en-MY" || bcp47Code == "en-SG" || bcp47Code == "uk" || 
                bcp47Code == "nb" || bcp47Code == "en-BD" || bcp47Code == "en-NG" || bcp47Code == "en-ZA" ||
                bcp47Code == "en-BG" || bcp47Code == "en-EA" || bcp47Code == "en-ML" || bcp47Code == "en-LK")
                return "en-us";
            else if(bcp47Code == "ar-AE" || bcp47Code == "ar-SA" || bcp47Code == "ar-EG" || bcp47Code == "ar-naa")
                return "sa-ar";
            else if(bcp47Code.StartsWith("es-"))
                return "es-es";
            else if(bcp47Code == "fr-naa")
                return "fr-fr";
            else {
                // Reached only after all the explicit codes and the "es-" prefix have been ruled
                // out.
                var region = BriveriaApi.Params.CountryParams.RegionCode.GetRegionFromCode(bcp47Code);
                return region.LangFour.ToLower();
            }

        }

        public List<ComboBoxItemInfo> GetEducationList(string bcp47Code) {
            List<ComboBoxItemInfo> result = new List<ComboBoxItemInfo>();

            string lang_code = _GetLangCodeForProfile(bcp47Code);

            // Entries keep the order the manager returns; the display text is the school name and
            // the value is the sort number as a string.
            List<EducationItem> edu_list = m_BasicParameterManager.GetEducationList(lang_code);
            edu_list.ForEach(edu => {
                ComboBoxItemInfo item = new ComboBoxItemInfo(edu.school, edu.sort.ToString(), "", "");
                result.Add(item);
            });

            return result;
        }

        #endregion

        #region Profession

        public List<ComboBoxItemInfo> ProfileProfessionList {
            get { return _ProfileProfessionList; }
            set {
                _ProfileProfessionList = value;
                NotifyPropertyChanged("ProfileProfessionList");
            }
        }

        public int ProfileSelectedProfessionIndex {
            get { return _ProfileSelectedProfessionIndex; }
            set {
                _ProfileSelectedProfessionIndex = value;
                NotifyPropertyChanged("ProfileSelectedProfessionIndex");
            }
        }

        public List<ComboBoxItemInfo> GetProfessionList(string bcp47Code) {
            List<ComboBoxItemInfo> result = new List<ComboBoxItemInfo>();

            string lang_code = _GetLangCodeForProfile(bcp47Code);

            // Same conversion as the education list, except that the value is the profession's
            // p_id.
            List<ProfessionItem> prof_list = m_BasicParameterManager.GetProfessionList(lang_code);
            prof_list.ForEach(prof => {
                ComboBoxItemInfo item = new ComboBoxItemInfo(prof.profession, prof.p_id.ToString(), "", "");
                result.Add(item);
            });

            return result;
        }
        #endregion
    }
}
