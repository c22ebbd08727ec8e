/*
 * Holds the state of the feedback form: the star rating, the device info lines, the chosen
 * question and case type, the typed text and the consent checkboxes. Every setter stores its value
 * and raises PropertyChanged through ViewModelBase, even when the value is unchanged, so bound
 * controls always refresh. ResetFeedbackText fills the device lines from PluginModel and localized
 * labels. Unless told to change only those lines, it also clears the user's input back to its
 * starting values.
 */
using System;
using System.Collections.Generic;

using System.Runtime.CompilerServices;

using UserCenter.Utils;

namespace UserCenter.ViewModel
{
    public class FeedbackHubModel : ViewModelBase
    {
        /// <summary>
        /// These are the rating codes stored in FeedbackStar. Good is 2 and bad is 1, so code
        /// should compare against these names rather than assume a higher value means better.
        /// </summary>
        public const int STAR_NOT_SELECTED = 0;
        public const int STAR_GOOD = 2;
        public const int STAR_BAD = 1;


        private int _FeedbackStar = 0;
        /// <summary>
        /// A plain auto-property: assigning a new list raises no change notification, unlike the
        /// properties below.
        /// </summary>
        public List<string> FeedbackQuestionTypes { get; set; }

        private string _FeedbackDeviceInfoModel = String.Empty;
        private string _FeedbackDeviceInfoSn = String.Empty;
        private string _FeedbackDeviceInfoOsVersion = String.Empty;
        private string _FeedbackDeviceInfoEmail = String.Empty;
        /// <summary>
        /// Index into FeedbackQuestionTypes; ResetFeedbackText sets it back to 0, the first entry.
        /// </summary>
        private int _FeedbackQuestionTypeIndex = 0;
        /// <summary>
        /// A public field rather than a property, so changes to it are never announced to bindings.
        /// </summary>
        public List<int> FeedbackIds = new List<int>();

        private string _FeedbackCaseType = String.Empty;
        private string _FeedbackCaseData = String.Empty;
        public string m_DeviceType = String.Empty;

        /// <summary>
        /// Replacing ClassName renames the log source, so log lines from this model read
        /// "FBHModel.&lt;caller&gt;".
        /// </summary>
        public FeedbackHubModel(UserCenterPluginModel pluginModel, UserCenterRootV3 root) : base(pluginModel, root) { ClassName = "FBHModel"; }

        private string _FeedbackHubQuestionContentPlaceholder = String.Empty;

        private string _FeedbackOverAgeString = "";
        private string _FeedbackHubHappyContentPlaceholder = String.Empty;


        /// <summary>
        /// Consent flags. A full ResetFeedbackText clears only the first two; the HasReportCode
        /// pair keeps its values.
        /// </summary>
        private bool _FeedbackPPChecked = false;
        private bool _FeedbackOverAgeChecked = false;
        private bool _HasReportCodePPChecked = false;
        private bool _HasReportCodeOverAgeChecked = false;

        public int FeedbackStar
        {
            get
            {
                return _FeedbackStar;
            }
            set
            {
                _FeedbackStar = value;

                NotifyPropertyChanged();
            }
        }

        public string FeedbackDeviceInfoModel
        {
            get { return _FeedbackDeviceInfoModel; }
            set
            {
                _FeedbackDeviceInfoModel = value;

                NotifyPropertyChanged();
            }
        }
        public string FeedbackDeviceInfoSn
        {
            get { return _FeedbackDeviceInfoSn; }
            set
            {
                _FeedbackDeviceInfoSn = value;

                NotifyPropertyChanged();
            }
        }
        public string FeedbackDeviceInfoOsVersion
        {
            get { return _FeedbackDeviceInfoOsVersion; }
            set
            {
                _FeedbackDeviceInfoOsVersion = value;

                NotifyPropertyChanged();
            }
        }
        public string FeedbackDeviceInfoEmail
        {
            get { return _FeedbackDeviceInfoEmail; }
            set
            {
                _FeedbackDeviceInfoEmail = value;

                NotifyPropertyChanged();
            }
        }
        public int FeedbackQuestionTypeIndex
        {
            get { return _FeedbackQuestionTypeIndex; }
            set
            {
                _FeedbackQuestionTypeIndex = value;

                NotifyPropertyChanged();
            }
        }

        public string FeedbackCaseType
        {
            get { return _FeedbackCaseType; }
            set
            {
                _FeedbackCaseType = value;

                NotifyPropertyChanged();
            }
        }
        public string FeedbackCaseData
        {
            get { return _FeedbackCaseData; }
            set
            {
                _FeedbackCaseData = value;

                NotifyPropertyChanged();
            }
        }
        public string FeedbackHubQuestionContentPlaceholder
        {
            get { return _FeedbackHubQuestionContentPlaceholder; }
            set
            {
                _FeedbackHubQuestionContentPlaceholder = value;

                NotifyPropertyChanged();
            }
        }

        public string FeedbackOverAgeString
        {
            get
            {
                return _FeedbackOverAgeString;
            }
            set
            {
                _FeedbackOverAgeString = value;

                NotifyPropertyChanged();
            }
        }

        public bool FeedbackPPChecked
        {
            get { return _FeedbackPPChecked; }
            set
            {
                _FeedbackPPChecked = value;
                NotifyPropertyChanged();
            }
        }
        public bool FeedbackOverAgeChecked
        {
            get { return _FeedbackOverAgeChecked; }
            set
            {
                _FeedbackOverAgeChecked = value;
                NotifyPropertyChanged();
            }
        }

        public bool HasReportCodePPChecked
        {
            get { return _HasReportCodePPChecked; }
            set
            {
                _HasReportCodePPChecked = value;
                NotifyPropertyChanged();
            }
        }
        public bool HasReportCodeOverAgeChecked
        {
            get
            {
                return _HasReportCodeOverAgeChecked;
            }
            set
            {
                _HasReportCodeOverAgeChecked = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Passing true refreshes only the model, serial and OS lines; for example, model "X"
        /// becomes "&lt;localized CenterMyProduct text&gt; : X". The default also resets the
        /// rating, email, case, text and two checkboxes. The placeholders, the over-age text and
        /// the HasReportCode flags are never changed here.
        /// </summary>
        public void ResetFeedbackText(bool ChangeStaticOnly = false)
        {
            FeedbackDeviceInfoModel = LanguageManager.GetDynamicMember("CenterMyProduct") + " : " + PluginModel.CurrentDeviceModel;
            FeedbackDeviceInfoSn = LanguageManager.GetDynamicMember("RegisterProductSn") + " : " + PluginModel.CurrentDeviceSN;
            FeedbackDeviceInfoOsVersion = "OS : " + PluginModel.CurrentDeviceOsVersion;

            if (!ChangeStaticOnly)
            {
                FeedbackStar = STAR_NOT_SELECTED;
                // Reads PluginModel.UserProfileData, which must be set whenever a full reset runs.
                FeedbackDeviceInfoEmail = PluginModel.UserProfileData.EMail;
                // "NOT_SELECTED" is the case-type value for no choice, paired with the
                // STAR_NOT_SELECTED reset of the rating.
                FeedbackCaseType = "NOT_SELECTED";
                FeedbackQuestionTypeIndex = 0;
                FeedbackCaseData = String.Empty;
                FeedbackPPChecked = false;
                FeedbackOverAgeChecked = false;
            }
        }

        public string FeedbackHubHappyContentPlaceholder
        {
            get { return _FeedbackHubHappyContentPlaceholder; }
            set
            {
                _FeedbackHubHappyContentPlaceholder = value;

                NotifyPropertyChanged();
            }
        }

    }
}
