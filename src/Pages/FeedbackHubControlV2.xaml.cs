/*
 * Runs a feedback form with two faces: the user picks a happy or sad rating, fills in the panel
 * for that rating, and the control builds a FeedbackInformationObject that it hands to the shared
 * FeedbackHubManager for sending. The current rating is held both in the Star field and in the
 * bound FeedbackHubModel. Reset rebuilds every localized list, link and field from that model, and
 * it runs at initialization, on each language change, and after a submission completes or is
 * redirected. All three send paths (sad form, happy form, report code form) raise SendClick,
 * subscribe to the manager's progress events, and then create and start the feedback.
 * FeedbackCompleteHandler then chooses the result panel from the saved CaseType.
 */
using BRIVERIAPluginInterface.CustomControls.CSButton;
using BRIVERIAPluginInterface.CustomControls.CustomScrollViewer;
using BRIVERIAPluginInterface.CustomControls.DropDownMenu;
using BRIVERIAPluginInterface.CustomControls.TextField;
using BaseUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using UserCenter.Utils;
using UserCenter.ViewModel;
using Briveria.Custom;

namespace UserCenter.Pages
{
    /// <summary>
    /// FeedbackHubControlV2.xaml 的互動邏輯
    /// </summary>
    public partial class FeedbackHubControlV2 : UserControl
    {
        /**
         * constants
         */
        private const string ClassName = "FBControl";
        /// <summary>
        /// Sentinel case type. It is the type of the prompt item placed at index 0 of the question
        /// list, and it is the value CaseType returns to after a completed submission.
        /// </summary>
        private const string QUESTION_TYPE_NOT_SELECTED = "NOT_SELECTED";

        /// <summary>
        /// Case type strings are sent as the case type of a submission. CASE_TYPE_LINK also makes
        /// the sad send path generate a report code, and CASE_TYPE_LINK_REPORT_CODE is used only by
        /// the report code form.
        /// </summary>
        private const string CASE_TYPE_CUSTOMIZATION = "Customization";
        private const string CASE_TYPE_DIAGNOSIS = "Diagnosis";
        private const string CASE_TYPE_LINK = "LinktoMyASUS";
        private const string CASE_TYPE_LINK_REPORT_CODE = "ReportCode";
        private const string CASE_TYPE_LOGIN_SIGNUP = "SignUpLogin";
        private const string CASE_TYPE_MYASUS_FEATURE = "MyASUSFeature";
        private const string CASE_TYPE_SWITCH = "Switch";
        private const string CASE_TYPE_OTHERS = "Others";
        private const string CASE_TYPE_PRODUCT_REGISTER = "ProductRegister";
        private const string CASE_TYPE_ASUS_ONE = "ASUSOne";
        private const string CASE_TYPE_LIVE_UPDATE = "LiveUpdate";
        private const string CASE_TYPE_APP_DEALS = "AppDeals";

        /// <summary>
        /// Email check used by CheckInput. The local part is either one or two characters
        /// (alphanumeric, then an optional alphanumeric or underscore), or it starts and ends with
        /// an alphanumeric and has letters, digits, hyphens, underscores or dots between them. So a
        /// local part that ends in a dot fails. The domain starts with an alphanumeric and may have
        /// any number of dot-separated labels, so a domain with no dot at all still matches.
        /// </summary>
        private static string EMAIL_REG_EX = @"^([a-zA-Z0-9][a-zA-Z0-9_]?|[a-zA-Z0-9][a-zA-Z0-9\-_\.]*[a-zA-Z0-9])@[a-zA-Z0-9][a-zA-Z0-9\-_]*(\.[a-zA-Z0-9\-_]+)*$";

        /**
         * private data mamber
         */
        private UserCenter.Utils.FeedbackHubManager m_FeedbackManager = UserCenter.Utils.FeedbackHubManager.GetInstance();

        /// <summary>
        /// Host root, copied from the model. It is used for page navigation, for
        /// BISendEventForChild click events, for the loading overlay and for the language-changed
        /// event.
        /// </summary>
        private UserCenterRootV3 m_Root;
        private ThemeDelegator m_ThemeDelegator;
        /// <summary>
        /// The string dictionary currently merged into Resources. SetLanguage removes it before
        /// adding the new one, so only one language dictionary is ever merged at a time.
        /// </summary>
        private ResourceDictionary PrevLanguageDict;
        private UserCenterPluginModel PluginModel;
        private FeedbackHubModel m_Model;

        /// <summary>
        /// Case type of the submission in flight. It is captured when sending so that
        /// FeedbackCompleteHandler can choose its result panel even if the model's case type
        /// changes in the meantime.
        /// </summary>
        private string CaseType = QUESTION_TYPE_NOT_SELECTED;
        private int Star = FeedbackHubModel.STAR_NOT_SELECTED;// 0,1,2 指的是沒評價、評價為不好、評價為好
        /// <summary>
        /// Report code generated for a link-type sad submission. It is kept until the completion
        /// handler shows it with its QR code, and then it is cleared.
        /// </summary>
        private string ReportCode = "";
        /// <summary>
        /// Caption colours for the face buttons: the normal brush for an unselected face, and white
        /// for the face that is currently selected.
        /// </summary>
        private SolidColorBrush FaceStringNormalForeground = new SolidColorBrush(Color.FromRgb(0, 213, 255));
        private SolidColorBrush FaceStringWhiteForeground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
        /// <summary>
        /// Static, so every instance of this control shares and rebuilds the same two lists. The
        /// combo box and list box bind to them in UserControl_Initialized.
        /// </summary>
        private static ObservableCollection<FeedbackProblemItem> FeedbackProblemItemList = new ObservableCollection<FeedbackProblemItem>();
        private static ObservableCollection<FeedbackProblemItem> FeedbackHappyItemList = new ObservableCollection<FeedbackProblemItem>();

        /**
         * public data member 
         */
        public EventHandler CancelClick = null;
        /// <summary>
        /// 送出時觸發
        /// </summary>
        public FeedbackSendEventHandler SendClick = null;
        /// <summary>
        /// Raised twice around the privacy dialog, once before and once after it opens.
        /// FeedbackPPEventArgs.BeforeShowDialog tells the two calls apart.
        /// </summary>
        public EventHandler PPClick = null;

        /// <summary>
        /// Raised whenever the hosting view should close this control: after a navigation link,
        /// after the store review link, and when a result panel is confirmed.
        /// </summary>
        public EventHandler CloseHandler = null;

        /// <summary>
        /// Carries the FeedbackInformationObject to SendClick subscribers before it is handed to
        /// the manager.
        /// </summary>
        public class FeedbackEventArgs : EventArgs
        {
            public UserCenter.Utils.FeedbackHubManager.FeedbackInformationObject FeedbackContent;
            public FeedbackEventArgs(UserCenter.Utils.FeedbackHubManager.FeedbackInformationObject fio)
            {
                FeedbackContent = fio;
            }
        }

        public delegate void FeedbackSendEventHandler(object sender, FeedbackEventArgs e);

        /// <summary>
        /// One selectable entry in the sad question combo box or the happy item list. TypeString
        /// becomes the submitted case type, and DisplayText is the localized label.
        /// </summary>
        public class FeedbackProblemItem
        {
            public string TypeString { get; set; }
            public string DisplayText { get; set; }

            public FeedbackProblemItem(string type, string display)
            {
                TypeString = type;
                DisplayText = display;
            }

            public override string ToString()
            {
                // 給icombobox內用的
                return DisplayText;
            }
        }

        public class FeedbackPPEventArgs : EventArgs
        {
            public bool BeforeShowDialog = true;//PPClick事件前後觸發
            public FeedbackPPEventArgs(bool beforeShowDialog = true)
            {
                BeforeShowDialog = beforeShowDialog;
            }
        }

        /// <summary>
        /// The model and root are stored before InitializeComponent because UserControl_Initialized
        /// reads both of them.
        /// </summary>
        public FeedbackHubControlV2(FeedbackHubModel model)
        {
            m_Model = model;
            m_Root = model.Root;
            InitializeComponent();
        }

        /// <summary>
        /// PrevLanguageDict starts as the dictionary declared in XAML, so the first SetLanguage
        /// swaps it out instead of stacking a second dictionary. The language handler is also
        /// re-attached in Loaded with a remove-then-add, so this first subscription does not end up
        /// doubled.
        /// </summary>
        private void UserControl_Initialized(object sender, EventArgs e)
        {
            PrevLanguageDict = (ResourceDictionary)Resources["StringResourceDictionary"];
            PluginModel = m_Model.PluginModel;
            this.DataContext = m_Model;

            m_ThemeDelegator = m_Root.m_ThemeDelegator;
            FeedbackQuestionTypeComboBox.ItemsSource = FeedbackProblemItemList;
            FeedbackHappyItemListBox.ItemsSource = FeedbackHappyItemList;

            SetLanguage();

            Reset();

            m_Root.EventLanguageChanged += M_Root_EventLanguageChanged;
            Loaded += FeedbackHubControl_Loaded;
            Unloaded += FeedbackHubControl_Unloaded;
        }

        /// <summary>
        /// Swaps the localized string dictionary. Controls that look up strings by dynamic resource
        /// update themselves, while code-built text is refreshed by Reset.
        /// </summary>
        public void SetLanguage()
        {
            if (PrevLanguageDict != null) Resources.MergedDictionaries.Remove(PrevLanguageDict);
            ResourceDictionary dict = LanguageManager.GetCurrentLanguageDictionary();
            Resources.MergedDictionaries.Add(dict);
            PrevLanguageDict = dict;
        }

        /// <summary>
        /// Strings built in code, such as combo items, hyperlinks and placeholders, do not follow
        /// the dictionary swap, so Reset rebuilds them in the new language.
        /// </summary>
        private void M_Root_EventLanguageChanged(string fromLanguageCode, string toLanguageCode)
        {
            SetLanguage();
            Reset();
        }

        /// <summary>
        /// Rebuilds the sad question list for the current mode and device status, restores the
        /// previous selection index, and re-applies the layout for the selected item.
        /// </summary>
        private void ResetFeedbackQuestionTypeComboBox()
        {
            int prevIndex = m_Model.FeedbackQuestionTypeIndex; // reset 前如果使用者正在選問題，則應該選回原樣
            // Clearing the bound collection drops the combo selection. That is why the model index
            // was saved just above and is written back after the list is rebuilt.
            FeedbackProblemItemList.Clear();
            FeedbackProblemItemList.Add(new FeedbackProblemItem(QUESTION_TYPE_NOT_SELECTED, LanguageManager.GetDynamicMember("FeedbackHubQuestionType")));

            // In S mode, only the feature item and the Others item follow the prompt, whatever the
            // device status is.
            if (PluginModel.SMode == UserCenterPluginModel.IS_IN_S_MODE)
            {
                FeedbackProblemItemList.Add(new FeedbackProblemItem(CASE_TYPE_MYASUS_FEATURE, LanguageManager.GetDynamicMember("FeedbackHubBadItemMyASUS")));
                FeedbackProblemItemList.Add(new FeedbackProblemItem(CASE_TYPE_OTHERS, LanguageManager.GetDynamicMember("FeedbackHubBadItemOthers")));
            }
            else
            {
                // The first three statuses build the same three items: feature, link and Others.
                // DEVICE_STATUE_0100 omits the link item, and any other status offers only Others.
                // Because the prompt sits at index 0, a restored index of 2 means the link item
                // for the first three statuses but the Others item for DEVICE_STATUE_0100.
                switch (PluginModel.DeviceStatus)
                {
                    case UserCenterPluginModel.DEVICE_STATUS_ASUS_NEW:
                        FeedbackProblemItemList.Add(new FeedbackProblemItem(CASE_TYPE_MYASUS_FEATURE, LanguageManager.GetDynamicMember("FeedbackHubBadItemMyASUS")));
                        FeedbackProblemItemList.Add(new FeedbackProblemItem(CASE_TYPE_LINK, LanguageManager.GetDynamicMember("FeedbackSadItemLink")));
                        FeedbackProblemItemList.Add(new FeedbackProblemItem(CASE_TYPE_OTHERS, LanguageManager.GetDynamicMember("FeedbackHubBadItemOthers")));
                        break;
                    case UserCenterPluginModel.DEVICE_STATUS_ASUS_OLD:
                        FeedbackProblemItemList.Add(new FeedbackProblemItem(CASE_TYPE_MYASUS_FEATURE, LanguageManager.GetDynamicMember("FeedbackHubBadItemMyASUS")));
                        FeedbackProblemItemList.Add(new FeedbackProblemItem(CASE_TYPE_LINK, LanguageManager.GetDynamicMember("FeedbackSadItemLink")));
                        FeedbackProblemItemList.Add(new FeedbackProblemItem(CASE_TYPE_OTHERS, LanguageManager.GetDynamicMember("FeedbackHubBadItemOthers")));
                        break;
                    case UserCenterPluginModel.DEVICE_STATUS_MB:
                        FeedbackProblemItemList.Add(new FeedbackProblemItem(CASE_TYPE_MYASUS_FEATURE, LanguageManager.GetDynamicMember("FeedbackHubBadItemMyASUS")));
                        FeedbackProblemItemList.Add(new FeedbackProblemItem(CASE_TYPE_LINK, LanguageManager.GetDynamicMember("FeedbackSadItemLink")));
                        FeedbackProblemItemList.Add(new FeedbackProblemItem(CASE_TYPE_OTHERS, LanguageManager.GetDynamicMember("FeedbackHubBadItemOthers")));
                        break;
                    case UserCenterPluginModel.DEVICE_STATUE_0100:
                        FeedbackProblemItemList.Add(new FeedbackProblemItem(CASE_TYPE_MYASUS_FEATURE, LanguageManager.GetDynamicMember("FeedbackHubBadItemMyASUS")));
                        FeedbackProblemItemList.Add(new FeedbackProblemItem(CASE_TYPE_OTHERS, LanguageManager.GetDynamicMember("FeedbackHubBadItemOthers")));
                        break;
                    default: // UserCenterPluginModel.DEVICE_STATUS_NON_ASUS
                        FeedbackProblemItemList.Add(new FeedbackProblemItem(CASE_TYPE_OTHERS, LanguageManager.GetDynamicMember("FeedbackHubBadItemOthers")));
                        break;
                }
            }
            // Logs the index as it stands after the rebuild and before the saved value is
            // restored.
            WriteDebugLog("m_Model.FeedbackQuestionTypeIndex = " + m_Model.FeedbackQuestionTypeIndex.ToString());
            m_Model.FeedbackQuestionTypeIndex = prevIndex;

            // Reads back the item the combo box now shows as selected. When nothing is selected,
            // the layout and the model's case type are left unchanged.
            FeedbackProblemItem targetItem = (FeedbackProblemItem)FeedbackQuestionTypeComboBox.SelectedItem;

            if (targetItem != null)
            {
                // Others does not collect text here; its send button redirects to a support page
                // instead. So the text box, counter, email field, privacy and age boxes are hidden
                // and OtherQuestionGrid is shown. This mirrors
                // FeedbackQuestionTypeComboBox_SelectionChanged, so both places must change
                // together.
                if (targetItem.TypeString == CASE_TYPE_OTHERS)
                {
                    FeedbackQuestionContent.Visibility = Visibility.Collapsed;
                    FeedbackContentCount.Visibility = Visibility.Collapsed;

                    OtherQuestionGrid.Visibility = Visibility.Visible;
                    // Hidden rather than Collapsed keeps the email box's layout space, so the rows
                    // below it do not shift.
                    FeedbackInfoMailTextBox.Visibility = Visibility.Hidden;

                    FeedbackPP.Visibility = Visibility.Collapsed;
                    FeedbackOverAgeCheckBox.Visibility = Visibility.Collapsed;
                    FeedbackSendButton.Content = LanguageManager.GetDynamicMember("FeedbackHubContactASUS");
                }
                else
                {
                    FeedbackQuestionContent.Visibility = Visibility.Visible;
                    FeedbackContentCount.Visibility = Visibility.Visible;

                    OtherQuestionGrid.Visibility = Visibility.Collapsed;
                    FeedbackInfoMailTextBox.Visibility = Visibility.Visible;

                    FeedbackPP.Visibility = Visibility.Visible;
                    // The age checkbox appears only when CheckOverAgeString found a regional
                    // notice. With no notice, Reset's background task has already marked the age
                    // confirmation as given.
                    FeedbackOverAgeCheckBox.Visibility = !string.IsNullOrWhiteSpace(m_Model.FeedbackOverAgeString) ? Visibility.Visible : Visibility.Collapsed;
                    FeedbackSendButton.Content = LanguageManager.GetDynamicMember("ProfileSend");
                }

                m_Model.FeedbackCaseType = targetItem.TypeString;
                // Storing the case type before CheckInput matters, because CheckInput reads the
                // case type from the model.
                FeedbackSendButton.IsEnabled = CheckInput();
            }
        }

        /// <summary>
        /// Builds the two sad panel sentences, each containing one hyperlink: one leads to the FAQ
        /// page and one to a support page. Each hyperlink's Tag and the matching tagList entry hold
        /// the same localized link text as the hyperlink's inline content, so the helper gets
        /// matching values for the sentence and its link.
        /// </summary>
        private void ResetSadTitleAndInfo()
        {
            // Title
            string inLineText = "";
            string hiddenText = "";
            List<string> tagList;
            List<Hyperlink> hyperlinkList = new List<Hyperlink>();

            inLineText = LanguageManager.GetDynamicMember("FeedbackHubBadSubTitle1");
            hiddenText = LanguageManager.GetDynamicMember("FeedbackSadTitleFAQ");
            tagList = new List<string>() { hiddenText };

            // Styling comes from the Style_HyperLink resource, and the font is set in code.
            // PreviewKeyDown lets the Space key activate the link as well as a click.
            Hyperlink hyperlink = new Hyperlink();
            hyperlink.SetResourceReference(StyleProperty, "Style_HyperLink");
            hyperlink.FontSize = 14;
            hyperlink.FontFamily = new FontFamily("SegoeUI");
            hyperlink.PreviewKeyDown += Generic_PreviewKeyDown;
            hyperlink.Click += SadSubTitleFaqLink_Click;
            hyperlink.Tag = tagList[0];
            hyperlink.IsEnabled = true;
            hyperlink.Inlines.Add(hiddenText);
            hyperlinkList.Add(hyperlink);

            // FeedbackCheckFAQTextBlock is passed by ref so the helper can rebuild its inlines
            // from the sentence, the link list and the tags.
            HyperlinkTextBlockUtils2.RelaceMultipleHyperLink(ref FeedbackCheckFAQTextBlock, hyperlinkList, inLineText, tagList);


            // Second sentence. Fresh lists are needed because the first pair has already been
            // handed to the helper for the other text block.
            inLineText = LanguageManager.GetDynamicMember("FeedbackHubBadSubTitle2");
            hiddenText = LanguageManager.GetDynamicMember("FeedbackHubBadSubTitle2Tag1");
            tagList = new List<string>() { hiddenText };
            hyperlinkList = new List<Hyperlink>();

            Hyperlink hyperlink2 = new Hyperlink();
            hyperlink2.SetResourceReference(StyleProperty, "Style_HyperLink");
            hyperlink2.FontSize = 14;
            hyperlink2.FontFamily = new FontFamily("SegoeUI");
            hyperlink2.Click += SadSubTitle2Link_Click;
            hyperlink2.PreviewKeyDown += Generic_PreviewKeyDown;
            hyperlink2.Tag = tagList[0];
            hyperlink2.IsEnabled = true;
            hyperlink2.Inlines.Add(hiddenText);
            hyperlinkList.Add(hyperlink2);

            HyperlinkTextBlockUtils2.RelaceMultipleHyperLink(ref FeedbackQuestionDescTextBlock, hyperlinkList, inLineText, tagList);
        }

        /// <summary>
        /// By default, Space does not activate a Hyperlink. This raises its Click event instead and
        /// marks the key handled so that nothing else reacts to it.
        /// </summary>
        private void Generic_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                Hyperlink hyperLink = (Hyperlink)sender;
                e.Handled = true;
                hyperLink.RaiseEvent(new RoutedEventArgs(Hyperlink.ClickEvent));
            }
        }

        /// <summary>
        /// Navigates to the FAQ page, passing this feedback page as the return target, then asks
        /// the host to close the control.
        /// </summary>
        private void SadSubTitleFaqLink_Click(object sender, RoutedEventArgs e)
        {
            m_Root.NavigateToPageForChild("MainWindow:CustomerSupport/FAQ", "MainWindow:UserCenterRoot/ToFeedbackHub");
            CloseHandler?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Same pattern as the FAQ link, but it goes to the support page.
        /// </summary>
        private void SadSubTitle2Link_Click(object sender, RoutedEventArgs e)
        {
            m_Root.NavigateToPageForChild("MainWindow:CustomerSupport/NSF", "MainWindow:UserCenterRoot/ToFeedbackHub");
            CloseHandler?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Makes the whole localized subtitle a single hyperlink that opens the report code form.
        /// It then fills the second message from its template.
        /// </summary>
        private void ResetHasReportGrid()
        {
            string subTitle = LanguageManager.GetDynamicMember("FeedbackFaceHasReportCode");

            List<Hyperlink> hyperlinkList = new List<Hyperlink>();
            Hyperlink hyperlink = new Hyperlink();
            hyperlink.SetResourceReference(StyleProperty, "Style_HyperLink");
            hyperlink.FontSize = 16;
            hyperlink.FontFamily = new FontFamily("SegoeUI");
            hyperlink.Tag = subTitle;
            hyperlink.IsEnabled = true;
            hyperlink.Inlines.Add(subTitle);

            hyperlink.Click += HasReportCodeHyperlinkButton_Click;
            hyperlink.PreviewKeyDown += Generic_PreviewKeyDown;
            hyperlinkList.Add(hyperlink);
            List<string> tagList = new List<string>() { subTitle };

            HyperlinkTextBlockUtils2.RelaceMultipleHyperLink(ref HasReportCodeHyperlinkTextBlock, hyperlinkList, subTitle, tagList);

            string message2 = LanguageManager.GetDynamicMember("FeedbackHasReportCodeMessage2");
            // The localized template holds a literal backslash followed by n. That pair is turned
            // into a real line break, and the version placeholders are replaced with the fixed
            // version strings.
            message2 = message2
                .Replace("\\n", "\n")
                .Replace("<%PC_Version%>", "3.1.6.0")
                .Replace("<%Android_Version%>", "2.4.12.0")
                .Replace("<%iOS_Version%>", "2.3.8");
            FeedbackHasReportCodeMessage2TextBlock.Text = message2;
        }

        /// <summary>
        /// Builds the link-result message: the first sentence, a space, and then the learn-more
        /// text, with only the learn-more text rendered as a hyperlink. It is called from the
        /// completion handler, just before the report code panel is shown.
        /// </summary>
        private void ResetLinkBadResultHyperlink()
        {
            string tagText = LanguageManager.GetDynamicMember("FeedbackLinkBadResultLearnMore");
            string messageText = LanguageManager.GetDynamicMember("FeedbackLinkBadResultMessage1") + " " + tagText;

            List<Hyperlink> hyperlinkList = new List<Hyperlink>();
            Hyperlink hyperlink = new Hyperlink();
            hyperlink.SetResourceReference(StyleProperty, "Style_HyperLink");
            hyperlink.FontSize = 16;
            hyperlink.FontFamily = new FontFamily("SegoeUI");
            hyperlink.Tag = tagText;
            hyperlink.IsEnabled = true;
            hyperlink.Inlines.Add(tagText);

            hyperlink.Click += LinkBadLearnHyperlinkButton_Click;
            hyperlink.PreviewKeyDown += Generic_PreviewKeyDown;
            hyperlinkList.Add(hyperlink);
            List<string> tagList = new List<string>() { tagText };

            HyperlinkTextBlockUtils2.RelaceMultipleHyperLink(ref FeedbackLinkBadResultMessage1TextBlock, hyperlinkList, messageText, tagList);

        }

        /// <summary>
        /// Opens the localized help URL. Any failure to start the process is logged and swallowed,
        /// so the click never throws.
        /// </summary>
        private void LinkBadLearnHyperlinkButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MiscUtils.StartProcess(LanguageManager.GetDynamicMember("FeedbackWhereIsReportCodeUrl"));
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex);
            }
        }

        /// <summary>
        /// Rebuilds the happy item list for the current mode and device status, then resets the
        /// happy text counter.
        /// </summary>
        private void ResetHappyItems()
        {
            FeedbackHappyItemList.Clear();

            // S mode offers the switch, customization, member and Others items and leaves out
            // diagnosis, link, update and deals.
            if (PluginModel.SMode == UserCenterPluginModel.IS_IN_S_MODE)
            {
                FeedbackHappyItemList.Add(new FeedbackProblemItem(CASE_TYPE_SWITCH, LanguageManager.GetDynamicMember("FeedbackTypeSwitch")));
                FeedbackHappyItemList.Add(new FeedbackProblemItem(CASE_TYPE_CUSTOMIZATION, LanguageManager.GetDynamicMember("FeedbackTypeCustomization")));
                FeedbackHappyItemList.Add(new FeedbackProblemItem(CASE_TYPE_ASUS_ONE, LanguageManager.GetDynamicMember("FeedbackHappyItemASUSOne")));
                FeedbackHappyItemList.Add(new FeedbackProblemItem(CASE_TYPE_OTHERS, LanguageManager.GetDynamicMember("FeedbackHappyItemOthers")));
            }
            else
            {
                // The first two statuses list all eight items. DEVICE_STATUS_MB drops switch,
                // update and deals. DEVICE_STATUE_0100 keeps member, update and Others, and any
                // other status keeps member and Others.
                switch (PluginModel.DeviceStatus)
                {
                    case UserCenterPluginModel.DEVICE_STATUS_ASUS_NEW:
                        FeedbackHappyItemList.Add(new FeedbackProblemItem(CASE_TYPE_DIAGNOSIS, LanguageManager.GetDynamicMember("FeedbackTypeDiagnosis")));
                        FeedbackHappyItemList.Add(new FeedbackProblemItem(CASE_TYPE_SWITCH, LanguageManager.GetDynamicMember("FeedbackTypeSwitch")));
                        FeedbackHappyItemList.Add(new FeedbackProblemItem(CASE_TYPE_CUSTOMIZATION, LanguageManager.GetDynamicMember("FeedbackTypeCustomization")));
                        FeedbackHappyItemList.Add(new FeedbackProblemItem(CASE_TYPE_ASUS_ONE, LanguageManager.GetDynamicMember("FeedbackHappyItemASUSOne")));
                        FeedbackHappyItemList.Add(new FeedbackProblemItem(CASE_TYPE_LINK, LanguageManager.GetDynamicMember("FeedbackTypeLinktoMyASUS")));
                        FeedbackHappyItemList.Add(new FeedbackProblemItem(CASE_TYPE_LIVE_UPDATE, LanguageManager.GetDynamicMember("FeedbackHappyItemLiveUpdate")));
                        FeedbackHappyItemList.Add(new FeedbackProblemItem(CASE_TYPE_APP_DEALS, LanguageManager.GetDynamicMember("FeedbackHappyItemAppDeals")));
                        FeedbackHappyItemList.Add(new FeedbackProblemItem(CASE_TYPE_OTHERS, LanguageManager.GetDynamicMember("FeedbackHappyItemOthers")));
                        break;
                    case UserCenterPluginModel.DEVICE_STATUS_ASUS_OLD:
                        FeedbackHappyItemList.Add(new FeedbackProblemItem(CASE_TYPE_DIAGNOSIS, LanguageManager.GetDynamicMember("FeedbackTypeDiagnosis")));
                        FeedbackHappyItemList.Add(new FeedbackProblemItem(CASE_TYPE_SWITCH, LanguageManager.GetDynamicMember("FeedbackTypeSwitch")));
                        FeedbackHappyItemList.Add(new FeedbackProblemItem(CASE_TYPE_CUSTOMIZATION, LanguageManager.GetDynamicMember("FeedbackTypeCustomization")));
                        FeedbackHappyItemList.Add(new FeedbackProblemItem(CASE_TYPE_ASUS_ONE, LanguageManager.GetDynamicMember("FeedbackHappyItemASUSOne")));
                        FeedbackHappyItemList.Add(new FeedbackProblemItem(CASE_TYPE_LINK, LanguageManager.GetDynamicMember("FeedbackTypeLinktoMyASUS")));
                        FeedbackHappyItemList.Add(new FeedbackProblemItem(CASE_TYPE_LIVE_UPDATE, LanguageManager.GetDynamicMember("FeedbackHappyItemLiveUpdate")));
                        FeedbackHappyItemList.Add(new FeedbackProblemItem(CASE_TYPE_APP_DEALS, LanguageManager.GetDynamicMember("FeedbackHappyItemAppDeals")));
                        FeedbackHappyItemList.Add(new FeedbackProblemItem(CASE_TYPE_OTHERS, LanguageManager.GetDynamicMember("FeedbackHappyItemOthers")));
                        break;
                    case UserCenterPluginModel.DEVICE_STATUS_MB:
                        FeedbackHappyItemList.Add(new FeedbackProblemItem(CASE_TYPE_DIAGNOSIS, LanguageManager.GetDynamicMember("FeedbackTypeDiagnosis")));
                        FeedbackHappyItemList.Add(new FeedbackProblemItem(CASE_TYPE_CUSTOMIZATION, LanguageManager.GetDynamicMember("FeedbackTypeCustomization")));
                        FeedbackHappyItemList.Add(new FeedbackProblemItem(CASE_TYPE_ASUS_ONE, LanguageManager.GetDynamicMember("FeedbackHappyItemASUSOne")));
                        FeedbackHappyItemList.Add(new FeedbackProblemItem(CASE_TYPE_LINK, LanguageManager.GetDynamicMember("FeedbackTypeLinktoMyASUS")));
                        FeedbackHappyItemList.Add(new FeedbackProblemItem(CASE_TYPE_OTHERS, LanguageManager.GetDynamicMember("FeedbackHappyItemOthers")));
                        break;
                    case UserCenterPluginModel.DEVICE_STATUE_0100:
                        FeedbackHappyItemList.Add(new FeedbackProblemItem(CASE_TYPE_ASUS_ONE, LanguageManager.GetDynamicMember("FeedbackHappyItemASUSOne")));
                        FeedbackHappyItemList.Add(new FeedbackProblemItem(CASE_TYPE_LIVE_UPDATE, LanguageManager.GetDynamicMember("FeedbackHappyItemLiveUpdate")));
                        FeedbackHappyItemList.Add(new FeedbackProblemItem(CASE_TYPE_OTHERS, LanguageManager.GetDynamicMember("FeedbackHappyItemOthers")));
                        break;
                    default: // UserCenterPluginModel.DEVICE_STATUS_NON_ASUS
                        FeedbackHappyItemList.Add(new FeedbackProblemItem(CASE_TYPE_ASUS_ONE, LanguageManager.GetDynamicMember("FeedbackHappyItemASUSOne")));
                        FeedbackHappyItemList.Add(new FeedbackProblemItem(CASE_TYPE_OTHERS, LanguageManager.GetDynamicMember("FeedbackHappyItemOthers")));
                        break;
                }
            }

            // Only the counter is reset here. Text typed in FeedbackHappyContent is kept until the
            // happy cancel button clears it.
            FeedbackHappyContentCount.Text = "0/1000";
        }

        /// <summary>
        /// 重設所有內容
        /// 會觸發ResetFeedbackQuestionTypeComboBox(), ResetSadTitleAndInfo()
        /// </summary>
        /// <param name="defaultEMail">預設email</param>
        public void Reset(string defaultEMail = null)
        {
            // 依顯示順序reset
            ResetHasReportGrid();
            // The lists and links are rebuilt before any selection or text is restored. In
            // particular, the question list must exist before its index is restored from the
            // model.
            ResetHappyItems();
            ResetFeedbackQuestionTypeComboBox();
            ResetSadTitleAndInfo();

            // This is a default placeholder. _RefreshContentHint further down replaces it with the
            // link-specific hint when the model's case type is the link type.
            FeedbackQuestionContent.PlaceholderText = LanguageManager.GetDynamicMember("FeedbackHubBadItemMyASUSHint") + "\n\n" + LanguageManager.GetDynamicMember("FeedbackHubQuestionContentPlaceholderPP");
            // Star is loaded from the model before the content text is assigned. So a TextChanged
            // handler fired by that assignment sees the restored rating rather than a stale one.
            Star = m_Model.FeedbackStar;

            // A blank default clears the email box. A non-blank default fills the box only when it
            // is empty, so an address the user has already typed survives a language change or a
            // completed send.
            if (string.IsNullOrWhiteSpace(defaultEMail))
            {
                FeedbackInfoMailTextBox.Text = string.Empty;
            }
            else
            {
                if (string.IsNullOrWhiteSpace(FeedbackInfoMailTextBox.Text))
                {
                    FeedbackInfoMailTextBox.Text = defaultEMail;
                }
            }

            // Restores the sad text from the model, which keeps it across the rebuild.
            FeedbackQuestionContent.Text = m_Model.FeedbackCaseData;

            if (string.IsNullOrWhiteSpace(FeedbackQuestionContent.Text))
            {
                FeedbackContentCount.Text = "0/1000";
            }
            else
            {
                // Counter example: restored text of 42 characters shows 42/1000. Whitespace-only
                // text is treated as empty, shows 0/1000, and is not written back to the model.
                FeedbackContentCount.Text = FeedbackQuestionContent.Text.Length.ToString() + "/1000";
                m_Model.FeedbackCaseData = FeedbackQuestionContent.Text;
            }

            _RefreshContentHint(m_Model.FeedbackCaseType);

            // With no rating, both faces go back to their normal images and captions, both
            // checkboxes are cleared, and the sad send button stays disabled.
            if (Star == FeedbackHubModel.STAR_NOT_SELECTED)
            {
                ReportCode = "";
                FeedbackHappyButton.NormalImage = (BitmapImage)Resources["FeedbackHappyNormalImage"];
                FeedbackSadButton.NormalImage = (BitmapImage)Resources["FeedbackSadNormalImage"];
                FeedbackCaseDataGrid.Visibility = Visibility.Visible;
                FeedbackInfoMailTextBox.Visibility = Visibility.Visible;
                FeedbackQuestionTypeComboBox.Visibility = Visibility.Visible;
                FeedbackPP.IsChecked = false;
                FeedbackOverAgeCheckBox.IsChecked = false;
                FeedbackHappyButton.NormalForeground = FaceStringNormalForeground;
                FeedbackSadButton.NormalForeground = FaceStringNormalForeground;
                FeedbackSendButton.IsEnabled = false;
            }
            else
            {
                // A restored rating re-applies that face's panel. The email box is hidden for the
                // happy rating and shown for the sad one.
                if (Star == FeedbackHubModel.STAR_GOOD)
                {
                    ResetHappyUIContent();
                    FeedbackCaseDataGrid.Visibility = Visibility.Hidden;
                    FeedbackInfoMailTextBox.Visibility = Visibility.Hidden;
                }
                else if (Star == FeedbackHubModel.STAR_BAD)
                {
                    ResetSadUIContent();
                    FeedbackCaseDataGrid.Visibility = Visibility.Visible;
                    FeedbackInfoMailTextBox.Visibility = Visibility.Visible;
                }

                // The checkbox states come from the model, so they must be set after the panel is
                // re-applied. Setting them fires the Checked or Unchecked handlers, which update
                // the model and the send button.
                FeedbackPP.IsChecked = m_Model.FeedbackPPChecked;
                FeedbackOverAgeCheckBox.IsChecked = m_Model.FeedbackOverAgeChecked;
                FeedbackSendButton.IsEnabled = CheckInput();
            }

            // The regional age notice is fetched off the UI thread, and the result is written to
            // the model. When no notice applies, both age flags are set to true, so the age
            // requirement can no longer block CheckInput or CheckHasReportInput. Otherwise both
            // flags are set to false and the user must tick the box. Errors are logged, and the
            // flags keep their previous values.
            Task.Run(async () =>
            {
                try
                {
                    m_Model.FeedbackOverAgeString = await CheckOverAgeString();
                    if (string.IsNullOrWhiteSpace(m_Model.FeedbackOverAgeString))
                    {
                        m_Model.FeedbackOverAgeChecked = true;
                        m_Model.HasReportCodeOverAgeChecked = true;
                    }
                    else
                    {
                        m_Model.FeedbackOverAgeChecked = false;
                        m_Model.HasReportCodeOverAgeChecked = false;
                    }
                }
                catch (Exception ex)
                {
                    WriteExceptionLog(ex, "Get OverAgeString");
                }
            });
        }

        /// <summary>
        /// Returns the localized age notice for the user's region, or an empty string when no
        /// listed region matches. It prefers the location code from the IP lookup and falls back to
        /// the device region code when that code is unavailable.
        /// </summary>
        private async Task<string> CheckOverAgeString()
        {
            string overAgeString = string.Empty;
            string location = string.Empty;

            try
            {
                JObject ipLocation = await BriveriaApi.Utils.ApiCacheManager.QueryIP2Location(Win32Utils.MiscUtils.IsCN());
                // Value<string> yields null when the key is missing, and the check below treats
                // that the same as blank.
                location = ipLocation.Value<string>("location_code");

                // Blank and the special value TEST both count as no location, which sends the
                // method to the region-code fallback.
                if (string.IsNullOrWhiteSpace(location) || location == "TEST")
                {
                    location = string.Empty;
                }
            }
            catch (Exception ex)
            {
                // A failed lookup is only logged. location stays empty, so the region-code branch
                // decides instead.
                WriteExceptionLog(ex, "Get Ip Location error");
            }

            if (!string.IsNullOrWhiteSpace(location))
            {
                // The checks run in a fixed order and the first match wins. For example, a
                // location that both the EU check and another check accept gets the EU notice.
                if (Win32Utils.MiscUtils.LocationIsEUForPP(location))
                {
                    overAgeString = LanguageManager.GetDynamicMember("FeedbackOverAgeEU");
                }
                else if (Win32Utils.MiscUtils.LocationIsBrazilForPP(location))
                {
                    overAgeString = LanguageManager.GetDynamicMember("FeedbackOverAgeBrazil");
                }
                else if (Win32Utils.MiscUtils.LocationIsThailandForPP(location))
                {
                    overAgeString = LanguageManager.GetDynamicMember("FeedbackOverAgeThailand");
                }
                else if (Win32Utils.MiscUtils.LocationIsCNForPP(location))
                {
                    overAgeString = LanguageManager.GetDynamicMember("FeedbackOverAgeCN");
                }
                else if (Win32Utils.MiscUtils.LocationIsKoreaForPP(location))
                {
                    overAgeString = LanguageManager.GetDynamicMember("FeedbackOverAgeKorea");
                }
                else if (Win32Utils.MiscUtils.LocationIsSouthAfricaForPP(location))
                {
                    overAgeString = LanguageManager.GetDynamicMember("FeedbackOverAgeSouthAfrica");
                }
            }
            else
            {
                // The fallback tests the region code for EU, Brazil and Thailand. For China, Korea
                // and South Africa it calls the MiscUtils checks that take no argument.
                string regionCode = BriveriaApi.Params.CountryParams.RegionCode.Current;

                if (Win32Utils.MiscUtils.RegionCodeIsEUForPP(regionCode))
                {
                    overAgeString = LanguageManager.GetDynamicMember("FeedbackOverAgeEU");
                }
                else if (Win32Utils.MiscUtils.RegionCodeIsBrazilForPP(regionCode))
                {
                    overAgeString = LanguageManager.GetDynamicMember("FeedbackOverAgeBrazil");
                }
                else if (Win32Utils.MiscUtils.RegionCodeIsThailandForPP(regionCode))
                {
                    overAgeString = LanguageManager.GetDynamicMember("FeedbackOverAgeThailand");
                }
                else if (Win32Utils.MiscUtils.IsCN())
                {
                    overAgeString = LanguageManager.GetDynamicMember("FeedbackOverAgeCN");
                }
                else if (Win32Utils.MiscUtils.IsKorea())
                {
                    overAgeString = LanguageManager.GetDynamicMember("FeedbackOverAgeKorea");
                }
                else if (Win32Utils.MiscUtils.IsSouthAfrica())
                {
                    overAgeString = LanguageManager.GetDynamicMember("FeedbackOverAgeSouthAfrica");
                }
            }

            // An empty result means no regional notice. Reset's task then marks the age
            // confirmation as given, and the age checkbox stays collapsed.
            return overAgeString;
        }

        /// <summary>
        /// Returns to the face choice, but only when a result panel is showing. In any other state
        /// the grids are left as they are.
        /// </summary>
        public void ResetGrid()
        {
            if (ResultGrid.Visibility == Visibility.Visible)
            {
                FaceGrid.Visibility = Visibility.Visible;
                HappyDataGrid.Visibility = Visibility.Collapsed;
                SadDataGrid.Visibility = Visibility.Collapsed;
                ResultGrid.Visibility = Visibility.Collapsed;
            }
        }

        private void FeedbackHubControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the multi-line text box exactly as tall as its grid row whenever the control
            // is resized.
            FeedbackQuestionContent.Height = FeedbackQuestionContentRow.ActualHeight;
        }

        private void FeedbackHubControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The model's ResetFeedbackText is called with true each time the control is shown.
            m_Model.ResetFeedbackText(true);

            // Each remove-then-add keeps exactly one subscription even though Loaded can fire many
            // times. Unloaded removes the same handlers.
            FeedbackQuestionContent.TextChanged -= FeedbackQuestionContent_TextChanged;
            FeedbackQuestionContent.TextChanged += FeedbackQuestionContent_TextChanged;

            FeedbackQuestionTypeComboBox.SelectionChanged -= FeedbackQuestionTypeComboBox_SelectionChanged;
            FeedbackQuestionTypeComboBox.SelectionChanged += FeedbackQuestionTypeComboBox_SelectionChanged;

            // Applies the theme with the values 1 and 1 to this control on every load.
            ThemeDelegator.DoUIThemeChange(1, 1, this);

            // Language changes are re-attached here because Unloaded detaches them. The
            // subscription made in UserControl_Initialized is removed first, so it never doubles.
            m_Root.EventLanguageChanged -= M_Root_EventLanguageChanged;
            m_Root.EventLanguageChanged += M_Root_EventLanguageChanged;

            // Focus starts on the happy face, so keyboard users land on the first choice.
            FeedbackHappyButton.Focus();
        }

        /// <summary>
        /// Detaching these handlers while the control is out of the visual tree stops text,
        /// selection and language events from driving it. Loaded attaches them again.
        /// </summary>
        private void FeedbackHubControl_Unloaded(object sender, RoutedEventArgs e)
        {
            FeedbackQuestionTypeComboBox.SelectionChanged -= FeedbackQuestionTypeComboBox_SelectionChanged;
            FeedbackQuestionContent.TextChanged -= FeedbackQuestionContent_TextChanged;
            m_Root.EventLanguageChanged -= M_Root_EventLanguageChanged;
        }

        private void UIThemeChanged(int style, int theme)
        { }

        /// <summary>
        /// Returns from the sad form to the face choice and resets both faces to their unselected
        /// images. Star and the model's rating are not cleared here.
        /// </summary>
        private void FeedbackCancelButton_Click(object sender, RoutedEventArgs e) // 取消
        {
            m_Root.BISendEventForChild(BI.Event.Defines.BI_SUBJECTS.MYASUS_ACCOUNT_CENTER, "Feedbackhub_BTN_Cancel_Bad", BI.Event.Defines.BI_BEHAVIOR.Click, BI.Event.Defines.BI_PAGES.MYASUS_MEMBER_CENTER_ACCOUNT);
            FaceGrid.Visibility = Visibility.Visible;
            SadDataGrid.Visibility = Visibility.Collapsed;

            FeedbackHappyButton.NormalImage = (BitmapImage)Resources["FeedbackHappyNormalImage"];
            FeedbackHappyButton.HoverImage = (BitmapImage)Resources["FeedbackHappySelectImage120"];
            FeedbackHappyButton.PressedImage = (BitmapImage)Resources["FeedbackHappySelectImage90"];
            FeedbackHappyButton.DisabledImage = (BitmapImage)Resources["FeedbackHappyNormalImage"];

            FeedbackSadButton.NormalImage = (BitmapImage)Resources["FeedbackSadNormalImage"];
            FeedbackSadButton.HoverImage = (BitmapImage)Resources["FeedbackSadSelectImage120"];
            FeedbackSadButton.PressedImage = (BitmapImage)Resources["FeedbackSadSelectImage90"];
            FeedbackSadButton.DisabledImage = (BitmapImage)Resources["FeedbackSadNormalImage"];

            // CancelClick receives the original button sender and routed args.
            CancelClick?.Invoke(sender, e);
        }
        /// <summary>
        /// Sends the sad form. The Others type redirects to a support page and submits nothing.
        /// Every other type builds a FeedbackInformationObject, raises SendClick, and creates and
        /// starts the feedback through the shared manager.
        /// </summary>
        private async void FeedbackSendButton_Click(object sender, RoutedEventArgs e)
        {
            WriteLog("In");
            // The Others path prepares the sad result text and resets the form right away, because
            // no completion callback will arrive for it.
            if (m_Model.FeedbackCaseType == CASE_TYPE_OTHERS)
            {
                m_Root.BISendEventForChild(BI.Event.Defines.BI_SUBJECTS.MYASUS_ACCOUNT_CENTER, "Feedbackhub_BTN_Bad_Others", BI.Event.Defines.BI_BEHAVIOR.Click, BI.Event.Defines.BI_PAGES.MYASUS_MEMBER_CENTER_ACCOUNT);
                m_Root.NavigateToPageForChild("MainWindow:CustomerSupport/NSF", "MainWindow:UserCenterRoot/");
                CloseHandler?.Invoke(this, new EventArgs());
                FeedbackResultMessageTextBlock.Text = LanguageManager.GetDynamicMember("FeedbackHubSendSuccessMessage");
                FeedbackGoodRateButton.Visibility = Visibility.Collapsed;
                FeedbackGoodConfirmButton.Visibility = Visibility.Collapsed;
                FeedbackBadConfirmButton.Visibility = Visibility.Visible;

                FeedbackSadButton.NormalImage = (BitmapImage)Resources["FeedbackSadNormalImage"];
                FeedbackSadButton.HoverImage = (BitmapImage)Resources["FeedbackSadSelectImage120"];
                FeedbackSadButton.PressedImage = (BitmapImage)Resources["FeedbackSadSelectImage90"];
                FeedbackSadButton.DisabledImage = (BitmapImage)Resources["FeedbackSadNormalImage"];

                FeedbackResultTitleTextBlock.Text = LanguageManager.GetDynamicMember("FeedbackSadResultTitle");
                FeedbackSendButton.IsEnabled = true;
                FaceGrid.Visibility = Visibility.Visible;
                SadDataGrid.Visibility = Visibility.Collapsed;

                // The rating is cleared in the model before Reset so that Reset restores the
                // unrated state. The signed-in email becomes the default address. Star is already
                // set by Reset, and the line after it sets the same value.
                m_Model.FeedbackStar = FeedbackHubModel.STAR_NOT_SELECTED;
                m_Model.ResetFeedbackText(false);
                Reset(PluginModel.UserProfileData.EMail);
                Star = FeedbackHubModel.STAR_NOT_SELECTED;
            }
            else
            {
                // Only the click event name depends on the case type: the feature type gets one
                // name, and every other non-Others type gets the other.
                if(m_Model.FeedbackCaseType == CASE_TYPE_MYASUS_FEATURE)
                {
                    m_Root.BISendEventForChild(BI.Event.Defines.BI_SUBJECTS.MYASUS_ACCOUNT_CENTER, "Feedbackhub_BTN_Bad_MyASUSUsage", BI.Event.Defines.BI_BEHAVIOR.Click, BI.Event.Defines.BI_PAGES.MYASUS_MEMBER_CENTER_ACCOUNT);
                }
                else
                {
                    m_Root.BISendEventForChild(BI.Event.Defines.BI_SUBJECTS.MYASUS_ACCOUNT_CENTER, "Feedbackhub_BTN_Bad_LTMUsage", BI.Event.Defines.BI_BEHAVIOR.Click, BI.Event.Defines.BI_PAGES.MYASUS_MEMBER_CENTER_ACCOUNT);
                }
                
                // Disabled to stop a second submission. FeedbackFailHandler re-enables it, and the
                // completion path sets it again after Reset.
                FeedbackSendButton.IsEnabled = false;

                Dictionary<string, string> otherRemarks = new Dictionary<string, string>();
                
                // Only the link type gets a report code. It is kept in ReportCode for the result
                // panel and added under reportCode to the extra JSON.
                if (m_Model.FeedbackCaseType == CASE_TYPE_LINK)
                {
                    ReportCode = UserCenter.Utils.FeedbackHubManager.CreateReportCode();
                    otherRemarks["reportCode"] = ReportCode;
                }

                UserCenter.Utils.FeedbackHubManager.FeedbackInformationObject fio = CreateFeedbackInformationObject(Star, otherRemarks);
                // The case type is captured here because the completion handler runs later and
                // branches on it.
                CaseType = fio.CaseType;

                FeedbackEventArgs args = new FeedbackEventArgs(fio);
                // SendClick fires before the feedback is handed to the manager.
                SendClick?.Invoke(sender, args);

                // The manager comes from GetInstance, so these subscriptions live on shared state.
                // The remove-then-add keeps one copy of each handler however many times the user
                // sends, and FeedbackCompleteHandler removes all four.
                m_FeedbackManager.FeedbackStartHandler -= FeedbackStartHandler;
                m_FeedbackManager.FeedbackStartHandler += FeedbackStartHandler;
                m_FeedbackManager.FeedbackFailHandler -= FeedbackFailHandler;
                m_FeedbackManager.FeedbackFailHandler += FeedbackFailHandler;
                m_FeedbackManager.FeedbackCompleteHandler -= FeedbackCompleteHandler;
                m_FeedbackManager.FeedbackCompleteHandler += FeedbackCompleteHandler;
                m_FeedbackManager.FeedbackSuspendHandler -= FeedbackSuspendHandler;
                m_FeedbackManager.FeedbackSuspendHandler += FeedbackSuspendHandler;

                // CreateFeedback returns the id that StartFeedback then sends, and the progress
                // callbacks report that same id.
                int id = await m_FeedbackManager.CreateFeedback(fio);
                m_FeedbackManager.StartFeedback(id);
            }

            WriteLog("Out");
        }

        /// <summary>
        /// Called by the manager as sending progresses. Nothing happens until percent reaches 100.
        /// Then the handlers are detached and the UI is updated on the dispatcher.
        /// </summary>
        private void FeedbackCompleteHandler(int id, int percent)
        {
            WriteLog("Sent " + percent.ToString());

            if (percent == 100)
            {
                // Drops the finished id from the model's FeedbackIds.
                m_Model.FeedbackIds.Remove(id);
                m_FeedbackManager.FeedbackSuspendHandler -= FeedbackSuspendHandler;
                m_FeedbackManager.FeedbackStartHandler -= FeedbackStartHandler;
                m_FeedbackManager.FeedbackFailHandler -= FeedbackFailHandler;
                m_FeedbackManager.FeedbackCompleteHandler -= FeedbackCompleteHandler;

                // The UI work is queued on the application dispatcher at Background priority, so
                // this callback does not have to be running on the UI thread.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    // A happy rating opens the store review page, asks the host to close, and puts
                    // the happy panel back to the face choice. A failure to open the store is
                    // logged and the rest still runs.
                    if (Star == FeedbackHubModel.STAR_GOOD)
                    {
                        try
                        {
                            MiscUtils.StartProcess(@"ms-windows-store://review/?ProductId=STORE_PRODUCT_ID");
                        }
                        catch (Exception ex)
                        {
                            WriteExceptionLog(ex, "Start good store uri");
                        }
                        CloseHandler?.Invoke(this, new EventArgs());

                        // reset ui
                        FaceGrid.Visibility = Visibility.Visible;
                        HappyDataGrid.Visibility = Visibility.Collapsed;
                        ResultGrid.Visibility = Visibility.Collapsed;

                        FeedbackHappyButton.NormalImage = (BitmapImage)Resources["FeedbackHappyNormalImage"];
                        FeedbackHappyButton.HoverImage = (BitmapImage)Resources["FeedbackHappySelectImage120"];
                        FeedbackHappyButton.PressedImage = (BitmapImage)Resources["FeedbackHappySelectImage90"];
                        FeedbackHappyButton.DisabledImage = (BitmapImage)Resources["FeedbackHappyNormalImage"];
                        FeedbackHappySendButton.IsEnabled = false;
                    }
                    else
                    {
                        // A link submission shows the generated code as text and as a QR code,
                        // then clears ReportCode so the next submission starts without one.
                        if (CaseType == CASE_TYPE_LINK)
                        {
                            ResetLinkBadResultHyperlink();

                            WriteDebugLog("Saved report Code: " + ReportCode);

                            LinkBadResultReportCodeTextBlock.Text = ReportCode;
                            // The QR target is the report URL with the report code appended.
                            // Devices for which IsCN returns true use the other host.
                            string qrCodeUrl = @"https://report-us.example/cmd/linkdevice/accountinfo?type=feedbackhub&reportcode=" + ReportCode;
                            if (Win32Utils.MiscUtils.IsCN())
                            {
                                qrCodeUrl = @"https://report-cn.example/cmd/linkdevice/accountinfo?type=feedbackhub&reportcode=" + ReportCode;
                            }
                            LinkBadResultQRCodeImage.Source = QrCodeUtil.CreateQrCode(qrCodeUrl);

                            // 跳出成功可以申請線上bug諮詢
                            LinkBadResultGrid.Visibility = Visibility.Visible;
                            SadDataGrid.Visibility = Visibility.Collapsed;

                            ReportCode = "";
                        }
                        else if (CaseType == CASE_TYPE_LINK_REPORT_CODE)
                        {
                            // 跳出成功可以申請線上bug諮詢
                            ResultGrid.Visibility = Visibility.Visible;
                            // After a report code submission, the result panel replaces the report
                            // code form, and the form's text and both checkboxes are cleared for
                            // the next visit.
                            HasReportCodeGrid.Visibility = Visibility.Collapsed;

                            // reset page
                            HasReportCodeInputTextBox.Text = "";
                            HasReportCodeOverAgeCheckBox.IsChecked = false;
                            HasReportCodePP.IsChecked = false;
                        }
                        else
                        {
                            // 跳出送出成功page
                            ResultGrid.Visibility = Visibility.Visible;
                            SadDataGrid.Visibility = Visibility.Collapsed;
                        }

                        // Every sad path ends by resetting CaseType and preparing the shared
                        // result panel with its message, confirm button and face images.
                        CaseType = QUESTION_TYPE_NOT_SELECTED;
                        FeedbackResultMessageTextBlock.Text = LanguageManager.GetDynamicMember("FeedbackHubSendSuccessMessage");
                        FeedbackGoodRateButton.Visibility = Visibility.Collapsed;
                        FeedbackGoodConfirmButton.Visibility = Visibility.Collapsed;
                        FeedbackBadConfirmButton.Visibility = Visibility.Visible;

                        FeedbackSadButton.NormalImage = (BitmapImage)Resources["FeedbackSadNormalImage"];
                        FeedbackSadButton.HoverImage = (BitmapImage)Resources["FeedbackSadSelectImage120"];
                        FeedbackSadButton.PressedImage = (BitmapImage)Resources["FeedbackSadSelectImage90"];
                        FeedbackSadButton.DisabledImage = (BitmapImage)Resources["FeedbackSadNormalImage"];

                        FeedbackResultTitleTextBlock.Text = LanguageManager.GetDynamicMember("FeedbackSadResultTitle");
                        FeedbackSendButton.IsEnabled = true;
                    }

                    // Same closing sequence as the Others path: clear the model's rating, reset
                    // the text, and rebuild the form with the signed-in email as the default
                    // address.
                    m_Model.FeedbackStar = FeedbackHubModel.STAR_NOT_SELECTED;
                    m_Model.ResetFeedbackText(false);
                    Reset(PluginModel.UserProfileData.EMail);
                    Star = FeedbackHubModel.STAR_NOT_SELECTED;
                }));
            }
        }

        private void FeedbackFailHandler(int id, string message)
        {
            // Invoke blocks until both send buttons are re-enabled on the UI thread, so the user
            // can retry. The handlers stay subscribed for that retry.
            Application.Current.Dispatcher.Invoke(() =>
            {
                FeedbackHappySendButton.IsEnabled = true;
                FeedbackSendButton.IsEnabled = true;
            });
        }

        private void FeedbackSuspendHandler(int id)
        {

        }

        private void FeedbackStartHandler(int id)
        {

        }

        // 反饋內容
        private void FeedbackQuestionContent_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Typing real text before choosing a face selects the sad face automatically, because
            // this text belongs to the sad form.
            if (Star == FeedbackHubModel.STAR_NOT_SELECTED && !string.IsNullOrWhiteSpace(FeedbackQuestionContent.Text))
            {
                FeedbackSadButton_Click(FeedbackSadButton, new RoutedEventArgs());
            }

            // CheckInput reads the text box itself, so clearing the text disables sending even
            // though the model keeps the old content.
            FeedbackSendButton.IsEnabled = CheckInput();

            if (string.IsNullOrWhiteSpace(FeedbackQuestionContent.Text))
            {
                FeedbackContentCount.Text = "0/1000";
            }
            else
            {
                FeedbackContentCount.Text = FeedbackQuestionContent.Text.Length.ToString() + "/1000";
                // Only non-blank text is copied to the model. If the box is emptied, the model
                // keeps the last non-blank content.
                m_Model.FeedbackCaseData = FeedbackQuestionContent.Text;
            }
        }

        /// <summary>
        /// Decides whether the sad send button may be enabled. An unrated form always fails. For
        /// the sad rating, Others always passes; any other type needs a chosen type, a valid email
        /// in the model, non-blank text in the box, and both the privacy and age flags set in the
        /// model. For the happy rating, only the email box has to be non-blank.
        /// </summary>
        private bool CheckInput()
        {
            if (Star == FeedbackHubModel.STAR_NOT_SELECTED)
            {
                return false;
            }

            if (Star == FeedbackHubModel.STAR_BAD)
            {
                if (m_Model.FeedbackCaseType == CASE_TYPE_OTHERS)
                {
                    return true;
                }
                else
                {
                    // Example: the link type with a valid email and text, privacy ticked, and an
                    // age notice showing but not ticked. The result is false until the age box is
                    // ticked, because FeedbackOverAgeChecked is still false.
                    return m_Model.FeedbackCaseType != QUESTION_TYPE_NOT_SELECTED &&
                         !string.IsNullOrWhiteSpace(m_Model.FeedbackCaseType) &&
                         !string.IsNullOrWhiteSpace(m_Model.FeedbackDeviceInfoEmail) &&
                         Regex.IsMatch(m_Model.FeedbackDeviceInfoEmail, EMAIL_REG_EX) &&
                         !string.IsNullOrWhiteSpace(FeedbackQuestionContent.Text) &&
                         m_Model.FeedbackPPChecked &&
                         m_Model.FeedbackOverAgeChecked;
                }
            }
            else
            {
                // Any other star value fails here, because it must equal STAR_GOOD.
                return Star == FeedbackHubModel.STAR_GOOD && !string.IsNullOrWhiteSpace(FeedbackInfoMailTextBox.Text);
            }
        }

        /// <summary>
        /// The link type gets a three-part placeholder (general hint, link hint, privacy line).
        /// Every other type gets the two-part hint followed by the privacy line.
        /// </summary>
        private void _RefreshContentHint(string caseType)
        {
            if (caseType == CASE_TYPE_LINK)
            {
                FeedbackQuestionContent.PlaceholderText = LanguageManager.GetDynamicMember("FeedbackHubQuestionContentPlaceholderGeneral") + "\n" + LanguageManager.GetDynamicMember("FeedbackHubQuestionContentPlaceholderLink") + "\n\n" + LanguageManager.GetDynamicMember("FeedbackHubQuestionContentPlaceholderPP");
            }
            else
            {
                FeedbackQuestionContent.PlaceholderText = LanguageManager.GetDynamicMember("FeedbackHubBadItemMyASUSHint") + "\n\n" + LanguageManager.GetDynamicMember("FeedbackHubQuestionContentPlaceholderPP");
            }
        }

        private void FeedbackQuestionTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 is the prompt item, so only picking a real question type auto-selects the
            // sad face when no face is chosen yet.
            if (Star == FeedbackHubModel.STAR_NOT_SELECTED && FeedbackQuestionTypeComboBox.SelectedIndex > 0)
            {
                FeedbackSadButton_Click(FeedbackSadButton, new RoutedEventArgs());
            }

            // Same layout switch as in ResetFeedbackQuestionTypeComboBox. It runs only when an
            // item is selected, so a cleared selection leaves the layout and the model's case type
            // as they were.
            FeedbackProblemItem targetItem = (FeedbackProblemItem)FeedbackQuestionTypeComboBox.SelectedItem;

            if (targetItem != null)
            {
                if (targetItem.TypeString == CASE_TYPE_OTHERS)
                {
                    FeedbackQuestionContent.Visibility = Visibility.Collapsed;
                    FeedbackContentCount.Visibility = Visibility.Collapsed;

                    OtherQuestionGrid.Visibility = Visibility.Visible;
                    FeedbackInfoMailTextBox.Visibility = Visibility.Hidden;

                    FeedbackPP.Visibility = Visibility.Collapsed;
                    FeedbackOverAgeCheckBox.Visibility = Visibility.Collapsed;

                    FeedbackSendButton.Content = LanguageManager.GetDynamicMember("FeedbackHubContactASUS");
                }
                else
                {
                    FeedbackQuestionContent.Visibility = Visibility.Visible;
                    FeedbackContentCount.Visibility = Visibility.Visible;

                    OtherQuestionGrid.Visibility = Visibility.Collapsed;
                    FeedbackInfoMailTextBox.Visibility = Visibility.Visible;

                    FeedbackPP.Visibility = Visibility.Visible;
                    FeedbackOverAgeCheckBox.Visibility = !string.IsNullOrWhiteSpace(m_Model.FeedbackOverAgeString) ? Visibility.Visible : Visibility.Collapsed;

                    FeedbackSendButton.Content = LanguageManager.GetDynamicMember("ProfileSend");
                }

                m_Model.FeedbackCaseType = targetItem.TypeString;
                FeedbackSendButton.IsEnabled = CheckInput();
            }

            // The hint is refreshed even when nothing is selected, using whatever case type the
            // model already holds.
            _RefreshContentHint(m_Model.FeedbackCaseType);
        }

        // Bad臉
        private void FeedbackSadButton_Click(object sender, RoutedEventArgs e)
        {
            // This method is also called from the content, question type and privacy handlers when
            // no face is chosen, so this click event is sent for those automatic selections too.
            m_Root.BISendEventForChild(BI.Event.Defines.BI_SUBJECTS.MYASUS_ACCOUNT_CENTER, "Feedbackhub_BTN_Choice_Bad", BI.Event.Defines.BI_BEHAVIOR.Click, BI.Event.Defines.BI_PAGES.MYASUS_MEMBER_CENTER_ACCOUNT);

            // Star and the model are both updated before ResetSadUIContent, because its CheckInput
            // call reads Star.
            Star = FeedbackHubModel.STAR_BAD;
            m_Model.FeedbackStar = Star;
            ResetSadUIContent();
        }

        /// <summary>
        /// Shows the sad form and marks the sad face as selected with its select images and white
        /// caption. The happy face is reset to its normal look.
        /// </summary>
        private void ResetSadUIContent()
        {
            // This runs before the panels change. When called from Reset, it uses the rating Reset
            // restored from the model.
            FeedbackSendButton.IsEnabled = CheckInput();

            FeedbackHappyButton.NormalImage = (BitmapImage)Resources["FeedbackHappyNormalImage"];
            FeedbackHappyButton.HoverImage = (BitmapImage)Resources["FeedbackHappySelectImage120"];
            FeedbackHappyButton.PressedImage = (BitmapImage)Resources["FeedbackHappySelectImage90"];
            FeedbackHappyButton.DisabledImage = (BitmapImage)Resources["FeedbackHappyNormalImage"];

            FeedbackSadButton.NormalImage = (BitmapImage)Resources["FeedbackSadSelectImage"];
            FeedbackSadButton.HoverImage = (BitmapImage)Resources["FeedbackSadSelectImage120"];
            FeedbackSadButton.PressedImage = (BitmapImage)Resources["FeedbackSadSelectImage90"];
            FeedbackSadButton.DisabledImage = (BitmapImage)Resources["FeedbackSadSelectImage"];

            FeedbackSadButton.NormalForeground = FaceStringWhiteForeground;
            FeedbackHappyButton.NormalForeground = FaceStringNormalForeground;

            FaceGrid.Visibility = Visibility.Collapsed;
            SadDataGrid.Visibility = Visibility.Visible;
            FeedbackCaseDataGrid.Visibility = Visibility.Visible;
            FeedbackInfoMailTextBox.Visibility = Visibility.Visible;
            HappyDataGrid.Visibility = Visibility.Collapsed;
        }

        // Mail
        private void FeedbackInfoMailTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The email is copied into the model, where CheckInput validates it against
            // EMAIL_REG_EX.
            m_Model.FeedbackDeviceInfoEmail = FeedbackInfoMailTextBox.Text;
            FeedbackSendButton.IsEnabled = CheckInput();
        }

        /// <summary>
        /// Opens the privacy dialog modally over the main window, with the loading overlay shown
        /// behind it. PPClick fires once with true before the dialog opens and once with false
        /// after it closes.
        /// </summary>
        private void HyperlinkButton_Click(object sender, RoutedEventArgs e)
        {
            PPClick?.Invoke(this, new FeedbackPPEventArgs(true));
            Window dialog = new FeedbackHubPPDialog(m_Root);
            dialog.Owner = Application.Current.MainWindow;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // ShowDialog blocks until the dialog closes, so the overlay is hidden only after the
            // user dismisses it.
            m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.NEXT_MSG_BOX);
            dialog.ShowDialog();
            m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.HIDE);
            PPClick?.Invoke(this, new FeedbackPPEventArgs(false));
        }

        private void FeedbackPP_Checked(object sender, RoutedEventArgs e)
        {
            // Ticking the privacy box before choosing a face selects the sad face, as typing or
            // picking a question type does.
            if (Star == FeedbackHubModel.STAR_NOT_SELECTED)
            {
                FeedbackSadButton_Click(FeedbackSadButton, new RoutedEventArgs());
            }

            m_Model.FeedbackPPChecked = true;
            FeedbackSendButton.IsEnabled = CheckInput();
        }

        /// <summary>
        /// Unticking the privacy box always makes CheckInput fail for the non-Others sad types.
        /// </summary>
        private void FeedbackPP_Unchecked(object sender, RoutedEventArgs e)
        {
            m_Model.FeedbackPPChecked = false;
            FeedbackSendButton.IsEnabled = CheckInput();
        }

        /// <summary>
        /// Ticking the age box sets the model flag that CheckInput requires for the non-Others sad
        /// types.
        /// </summary>
        private void FeedbackOverAgeCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            m_Model.FeedbackOverAgeChecked = true;
            FeedbackSendButton.IsEnabled = CheckInput();
        }

        private void FeedbackOverAgeCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            m_Model.FeedbackOverAgeChecked = false;
            FeedbackSendButton.IsEnabled = CheckInput();
        }

        /// <summary>
        /// Keyboard path for the privacy box. It reads IsChecked directly, treating null as
        /// unticked.
        /// </summary>
        private void FeedbackPP_KeyUp(object sender, KeyEventArgs e)
        {
            m_Model.FeedbackPPChecked = FeedbackPP.IsChecked ?? false;
            if (Star == FeedbackHubModel.STAR_NOT_SELECTED)
            {
                FeedbackSadButton_Click(FeedbackSadButton, new RoutedEventArgs());
            }

            // When the box is unticked, the send button is disabled without calling CheckInput.
            if (m_Model.FeedbackPPChecked)
            {
                FeedbackSendButton.IsEnabled = CheckInput();
            }
            else
            {
                FeedbackSendButton.IsEnabled = false;
            }
        }

        // 開心
        private void FeedbackHappyButton_Click(object sender, RoutedEventArgs e) // 滿意臉按鈕
        {
            // Sets the happy rating in both Star and the model, then switches to the happy panel.
            m_Root.BISendEventForChild(BI.Event.Defines.BI_SUBJECTS.MYASUS_ACCOUNT_CENTER, "Feedbackhub_BTN_Choice_Good", BI.Event.Defines.BI_BEHAVIOR.Click, BI.Event.Defines.BI_PAGES.MYASUS_MEMBER_CENTER_ACCOUNT);

            Star = FeedbackHubModel.STAR_GOOD;
            m_Model.FeedbackStar = Star;
            ResetHappyUIContent();
        }

        /// <summary>
        /// Shows the happy panel and marks the happy face as selected with its select images and
        /// white caption. The sad face and the sad form are reset to their normal, hidden state.
        /// </summary>
        private void ResetHappyUIContent()
        {
            // This is the sad form's send button. It is enabled directly, without CheckInput. The
            // happy panel has its own send button, which is driven by item selection.
            FeedbackSendButton.IsEnabled = true;

            FeedbackHappyButton.NormalImage = (BitmapImage)Resources["FeedbackHappySelectImage"];
            FeedbackHappyButton.HoverImage = (BitmapImage)Resources["FeedbackHappySelectImage120"];
            FeedbackHappyButton.PressedImage = (BitmapImage)Resources["FeedbackHappySelectImage90"];
            FeedbackHappyButton.DisabledImage = (BitmapImage)Resources["FeedbackHappySelectImage"];

            FeedbackSadButton.NormalImage = (BitmapImage)Resources["FeedbackSadNormalImage"];
            FeedbackSadButton.HoverImage = (BitmapImage)Resources["FeedbackSadSelectImage120"];
            FeedbackSadButton.PressedImage = (BitmapImage)Resources["FeedbackSadSelectImage90"];
            FeedbackSadButton.DisabledImage = (BitmapImage)Resources["FeedbackSadNormalImage"];

            FeedbackHappyButton.NormalForeground = FaceStringWhiteForeground;
            FeedbackSadButton.NormalForeground = FaceStringNormalForeground;

            FaceGrid.Visibility = Visibility.Collapsed;
            HappyDataGrid.Visibility = Visibility.Visible;
            SadDataGrid.Visibility = Visibility.Collapsed;
            FeedbackCaseDataGrid.Visibility = Visibility.Collapsed;
            // Hidden rather than Collapsed, like the Others layout, so the email box keeps its
            // space.
            FeedbackInfoMailTextBox.Visibility = Visibility.Hidden;
        }

        // 送出成功
        private void FeedbackGoodRateButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the store review page. A failure is logged and the control still closes and
            // returns to the face choice.
            try
            {
                MiscUtils.StartProcess(@"ms-windows-store://review/?ProductId=STORE_PRODUCT_ID");
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex, "Start good store uri");
            }

            CloseHandler?.Invoke(this, new EventArgs());
            // Dispatcher.Invoke runs the grid changes on the UI thread and waits for them to
            // finish.
            Application.Current.Dispatcher.Invoke(() =>
            {
                FaceGrid.Visibility = Visibility.Visible;
                HappyDataGrid.Visibility = Visibility.Collapsed;
                ResultGrid.Visibility = Visibility.Collapsed;
            });
        }

        /// <summary>
        /// Confirms the happy result: asks the host to close, then returns to the face choice.
        /// </summary>
        private void FeedbackGoodConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            CloseHandler?.Invoke(this, new EventArgs());
            Application.Current.Dispatcher.Invoke(() =>
            {
                FaceGrid.Visibility = Visibility.Visible;
                HappyDataGrid.Visibility = Visibility.Collapsed;
                ResultGrid.Visibility = Visibility.Collapsed;
            });
        }

        /// <summary>
        /// Confirms the sad result the same way, hiding the sad form and the result panel.
        /// </summary>
        private void FeedbackBadConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            CloseHandler?.Invoke(this, new EventArgs());
            Application.Current.Dispatcher.Invoke(() =>
            {
                FaceGrid.Visibility = Visibility.Visible;
                SadDataGrid.Visibility = Visibility.Collapsed;
                ResultGrid.Visibility = Visibility.Collapsed;
            });
        }

        /// <summary>
        /// Discards the happy form. It clears the text, the item selection and the counter,
        /// disables the happy send button, and returns to the face choice. Star is left unchanged.
        /// </summary>
        private void FeedbackHappyCancelButton_Click(object sender, RoutedEventArgs e)
        {
            m_Root.BISendEventForChild(BI.Event.Defines.BI_SUBJECTS.MYASUS_ACCOUNT_CENTER, "Feedbackhub_BTN_Cancel_Good", BI.Event.Defines.BI_BEHAVIOR.Click, BI.Event.Defines.BI_PAGES.MYASUS_MEMBER_CENTER_ACCOUNT);

            FeedbackHappyContent.Text = string.Empty;
            FeedbackHappyItemListBox.SelectedItems.Clear();
            FeedbackHappySendButton.IsEnabled = false;
            // The counter is left empty here. ResetHappyItems later sets it back to 0/1000.
            FeedbackHappyContentCount.Text = string.Empty;

            FaceGrid.Visibility = Visibility.Visible;
            HappyDataGrid.Visibility = Visibility.Collapsed;

            CancelClick?.Invoke(sender, e);
        }

        /// <summary>
        /// Builds the payload for the happy or sad form. The case type, text and email come from
        /// the panel that matches star. Device, version, locale and account details come from
        /// PluginModel, and a JSON string of extra data is added.
        /// </summary>
        private UserCenter.Utils.FeedbackHubManager.FeedbackInformationObject CreateFeedbackInformationObject(int star, Dictionary<string, string> otherRemarks)
        {
            string caseType = string.Empty;
            string caseData = string.Empty;
            string eMail = string.Empty;
            string extra = string.Empty;

            // The happy rating sends a fixed email and never reads the email box.
            if (star == FeedbackHubModel.STAR_GOOD)
            {
                eMail = "Good@feedback.example";

                List<string> temp = new List<string>();

                // Selected items are read in ListBox selection order, and each contributes its
                // TypeString.
                foreach (object o in FeedbackHappyItemListBox.SelectedItems)
                {
                    temp.Add(((FeedbackProblemItem)o).TypeString);
                }

                // Example: with Diagnosis and then Switch selected, caseType becomes
                // Diagnosis,Switch.
                caseType = string.Join(",", temp.ToArray());

                // With no item selected, caseType falls back to Good. The text falls back to Good
                // as well when it is blank.
                if (string.IsNullOrWhiteSpace(caseType))
                {
                    caseType = "Good";
                }

                caseData = string.IsNullOrWhiteSpace(FeedbackHappyContent.Text) ? "Good" : FeedbackHappyContent.Text;
            }
            else
            {
                // The sad rating sends the email box text and the case type and text held by the
                // model.
                eMail = FeedbackInfoMailTextBox.Text;
                caseType = m_Model.FeedbackCaseType;
                caseData = m_Model.FeedbackCaseData;
            }

            // ExtraJSON content
            extra = string.Empty;
            try
            {
                // The three version entries always come first, followed by the extra remarks. The
                // link path adds reportCode, for example, giving four properties.
                JObject extraJson =
                   new JObject
                   {
                        {
                            "ProArt", MiscUtils.GetProArtUwpVersion()
                        },
                        {
                            "ProArtService", MiscUtils.GetProArtServiceVersion()
                        },
                        {
                            "ControlPanelTk", MiscUtils.GetControlPanelToolkitVersion()
                        }
                   };

                foreach (string key in otherRemarks.Keys)
                {
                    extraJson.Add(new JProperty(key, otherRemarks[key]));
                }

                // If any step throws, for example when a remark reuses one of the three keys and
                // JObject.Add rejects the duplicate name, the error is logged and extra stays
                // empty.
                extra = extraJson.ToString();
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex, "Get FeedBack Remark");
            }

            // The timestamp is UTC, formatted with the en-US culture so the digits and separators
            // do not depend on the user's locale. The need-related-data flag and the serial number
            // use the Star field rather than the star argument; every caller passes Star, so the
            // two agree. A happy rating sends an empty serial number.
            UserCenter.Utils.FeedbackHubManager.FeedbackInformationObject fio =
                new UserCenter.Utils.FeedbackHubManager.FeedbackInformationObject(
                    eMail,
                    caseType,
                    caseData,
                    star,
                    DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", new CultureInfo("en-US")),
                    Star == FeedbackHubModel.STAR_BAD, // need related data
                    0,
                    string.Empty,
                    "FEEDBACK_INFO_KEY_PLACEHOLDER",
                    PluginModel.CurrentDeviceModel,
                    "MyASUS_Win",
                    PluginModel.CurrentUwpVersion,
                    MiscUtils.GetASCIVersionByRegistry(PluginModel.DeviceStatus),
                    PluginModel.CurrentDeviceOsVersion,
                    PluginModel.CurrentDeviceBiosVersion,
                    PluginModel.CurrentBcp47Code,
                    PluginModel.SMode == UserCenterPluginModel.IS_IN_S_MODE,
                    (PluginModel.UserProfile != null) && !string.IsNullOrWhiteSpace(PluginModel.UserProfile.Value<string>("CusId")),
                    (Star == FeedbackHubModel.STAR_GOOD) ? "" : MiscUtils.GetLocalSn(PluginModel.DeviceStatus == UserCenterPluginModel.DEVICE_STATUS_MB),
                    extra);

            return fio;
        }

        /// <summary>
        /// Sends the happy form through the same sequence as the sad path: build the object, raise
        /// SendClick, subscribe the four manager handlers, then create and start the feedback.
        /// </summary>
        private async void FeedbackHappySendButton_Click(object sender, RoutedEventArgs e)
        {
            WriteLog("In");

            m_Root.BISendEventForChild(BI.Event.Defines.BI_SUBJECTS.MYASUS_ACCOUNT_CENTER, "Feedbackhub_BTN_Good", BI.Event.Defines.BI_BEHAVIOR.Click, BI.Event.Defines.BI_PAGES.MYASUS_MEMBER_CENTER_ACCOUNT);
         
            // Disabled against repeat clicks. FeedbackFailHandler re-enables it, and the happy
            // completion branch leaves it disabled.
            FeedbackHappySendButton.IsEnabled = false;

            // The happy form sends no extra remarks, so only the three version entries go into the
            // extra JSON.
            UserCenter.Utils.FeedbackHubManager.FeedbackInformationObject fio = CreateFeedbackInformationObject(Star, new Dictionary<string, string>());
            CaseType = fio.CaseType;

            FeedbackEventArgs args = new FeedbackEventArgs(fio);
            SendClick?.Invoke(sender, args);

            m_FeedbackManager.FeedbackStartHandler -= FeedbackStartHandler;
            m_FeedbackManager.FeedbackStartHandler += FeedbackStartHandler;
            m_FeedbackManager.FeedbackFailHandler -= FeedbackFailHandler;
            m_FeedbackManager.FeedbackFailHandler += FeedbackFailHandler;
            m_FeedbackManager.FeedbackCompleteHandler -= FeedbackCompleteHandler;
            m_FeedbackManager.FeedbackCompleteHandler += FeedbackCompleteHandler;
            m_FeedbackManager.FeedbackSuspendHandler -= FeedbackSuspendHandler;
            m_FeedbackManager.FeedbackSuspendHandler += FeedbackSuspendHandler;

            int id = await m_FeedbackManager.CreateFeedback(fio);
            m_FeedbackManager.StartFeedback(id);

            WriteLog("Out");
        }

        private void FeedbackHappyContent_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Counts the characters of the happy text. For example, 12 characters shows 12/1000,
            // and an empty box shows 0/1000.
            FeedbackHappyContentCount.Text = FeedbackHappyContent.Text.Length.ToString() + "/1000";
        }

        private void FeedbackHappyItemListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The happy send button needs at least one selected item.
            FeedbackHappySendButton.IsEnabled = FeedbackHappyItemListBox.SelectedItems.Count > 0;
        }

        private void HasReportCodeHyperlinkButton_Click(object sender, RoutedEventArgs e)
        {
            // Switches from the face choice to the report code form.
            m_Root.BISendEventForChild(BI.Event.Defines.BI_SUBJECTS.MYASUS_ACCOUNT_CENTER, "Feedbackhub_BTN_Choice_LTMReportCode", BI.Event.Defines.BI_BEHAVIOR.Click, BI.Event.Defines.BI_PAGES.MYASUS_MEMBER_CENTER_ACCOUNT);

            FaceGrid.Visibility = Visibility.Collapsed;
            HasReportCodeGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Sends a report code the user already has. A blank or invalid code shows the inline error
        /// and nothing is submitted. A valid code is sent as a sad-rated ReportCode case.
        /// </summary>
        private async void HasReportCodeSendButton_Click(object sender, RoutedEventArgs e)
        {
            WriteDebugLog("In");

            m_Root.BISendEventForChild(BI.Event.Defines.BI_SUBJECTS.MYASUS_ACCOUNT_CENTER, "Feedbackhub_BTN_Bad_LTMReportCode", BI.Event.Defines.BI_BEHAVIOR.Click, BI.Event.Defines.BI_PAGES.MYASUS_MEMBER_CENTER_ACCOUNT);

            // Star is set to the sad rating before validation, so it stays sad even when the code
            // is rejected. That value drives the need-related-data flag and the serial number in
            // the payload.
            Star = FeedbackHubModel.STAR_BAD;
            string reportCode = HasReportCodeInputTextBox.Text;
            // Validation uses the trimmed code, and the payload built next uses the trimmed text
            // too. The raw text is what gets logged.
            if (string.IsNullOrWhiteSpace(reportCode) || UserCenter.Utils.FeedbackHubManager.ValidateReportCode(reportCode.Trim()) == false)
            {
                HasReportCodeInputErrorTextBlock.Visibility = Visibility.Visible;
                WriteLog("Report code not valid: " + reportCode);
                return;
            }

            UserCenter.Utils.FeedbackHubManager.FeedbackInformationObject fio = CreateReportCodeFeedbackInformationObject();
            // The ReportCode case type makes FeedbackCompleteHandler show the result panel and
            // clear this form.
            CaseType = fio.CaseType;

            FeedbackEventArgs args = new FeedbackEventArgs(fio);
            SendClick?.Invoke(sender, args);

            m_FeedbackManager.FeedbackStartHandler -= FeedbackStartHandler;
            m_FeedbackManager.FeedbackStartHandler += FeedbackStartHandler;
            m_FeedbackManager.FeedbackFailHandler -= FeedbackFailHandler;
            m_FeedbackManager.FeedbackFailHandler += FeedbackFailHandler;
            m_FeedbackManager.FeedbackCompleteHandler -= FeedbackCompleteHandler;
            m_FeedbackManager.FeedbackCompleteHandler += FeedbackCompleteHandler;
            m_FeedbackManager.FeedbackSuspendHandler -= FeedbackSuspendHandler;
            m_FeedbackManager.FeedbackSuspendHandler += FeedbackSuspendHandler;

            int id = await m_FeedbackManager.CreateFeedback(fio);
            m_FeedbackManager.StartFeedback(id);
        }

        private UserCenter.Utils.FeedbackHubManager.FeedbackInformationObject CreateReportCodeFeedbackInformationObject()
        {
            string caseType = CASE_TYPE_LINK_REPORT_CODE;
            string caseData = CASE_TYPE_LINK_REPORT_CODE;

            // A signed-in user's profile email is sent, and otherwise a fixed address is used. No
            // email field is shown on this form.
            string eMail = PluginModel.HasLogin ? PluginModel.UserProfileData.EMail : "reportCode@feedback.example";

            JObject extraJson = new JObject();
            // Unlike the other forms, the extra JSON carries only the trimmed report code and no
            // version entries.
            extraJson.Add("reportCode", HasReportCodeInputTextBox.Text.Trim());
            string extra = extraJson.ToString();

            // The case type and case data are both the ReportCode constant, and the star argument
            // is the sad rating whatever Star holds.
            UserCenter.Utils.FeedbackHubManager.FeedbackInformationObject fio =
                new UserCenter.Utils.FeedbackHubManager.FeedbackInformationObject(
                    eMail,
                    caseType,
                    caseData,
                    FeedbackHubModel.STAR_BAD,
                    DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", new CultureInfo("en-US")),
                    Star == FeedbackHubModel.STAR_BAD, // need related data
                    0,
                    string.Empty,
                    "FEEDBACK_INFO_KEY_PLACEHOLDER",
                    PluginModel.CurrentDeviceModel,
                    "MyASUS_Win",
                    PluginModel.CurrentUwpVersion,
                    MiscUtils.GetASCIVersionByRegistry(PluginModel.DeviceStatus),
                    PluginModel.CurrentDeviceOsVersion,
                    PluginModel.CurrentDeviceBiosVersion,
                    PluginModel.CurrentBcp47Code,
                    PluginModel.SMode == UserCenterPluginModel.IS_IN_S_MODE,
                    (PluginModel.UserProfile != null) && !string.IsNullOrWhiteSpace(PluginModel.UserProfile.Value<string>("CusId")),
                    (Star == FeedbackHubModel.STAR_GOOD) ? "" : MiscUtils.GetLocalSn(PluginModel.DeviceStatus == UserCenterPluginModel.DEVICE_STATUS_MB),
                    extra);

            return fio;
        }

        /// <summary>
        /// Leaves the report code form for the face choice, resets both face images, and raises
        /// CancelClick. The typed code is kept.
        /// </summary>
        private void HasReportCodeCancelButton_Click(object sender, RoutedEventArgs e) // 取消
        {
            m_Root.BISendEventForChild(BI.Event.Defines.BI_SUBJECTS.MYASUS_ACCOUNT_CENTER, "Feedbackhub_BTN_Cancel_LTMReportCode", BI.Event.Defines.BI_BEHAVIOR.Click, BI.Event.Defines.BI_PAGES.MYASUS_MEMBER_CENTER_ACCOUNT);

            FaceGrid.Visibility = Visibility.Visible;
            HasReportCodeGrid.Visibility = Visibility.Collapsed;

            FeedbackHappyButton.NormalImage = (BitmapImage)Resources["FeedbackHappyNormalImage"];
            FeedbackHappyButton.HoverImage = (BitmapImage)Resources["FeedbackHappySelectImage120"];
            FeedbackHappyButton.PressedImage = (BitmapImage)Resources["FeedbackHappySelectImage90"];
            FeedbackHappyButton.DisabledImage = (BitmapImage)Resources["FeedbackHappyNormalImage"];

            FeedbackSadButton.NormalImage = (BitmapImage)Resources["FeedbackSadNormalImage"];
            FeedbackSadButton.HoverImage = (BitmapImage)Resources["FeedbackSadSelectImage120"];
            FeedbackSadButton.PressedImage = (BitmapImage)Resources["FeedbackSadSelectImage90"];
            FeedbackSadButton.DisabledImage = (BitmapImage)Resources["FeedbackSadNormalImage"];

            CancelClick?.Invoke(sender, e);
        }

        /// <summary>
        /// Confirms the report code result: asks the host to close and returns to the face choice.
        /// </summary>
        private void LinkBadResultConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            CloseHandler?.Invoke(this, new EventArgs());
            Application.Current.Dispatcher.Invoke(() =>
            {
                FaceGrid.Visibility = Visibility.Visible;
                SadDataGrid.Visibility = Visibility.Collapsed;
                LinkBadResultGrid.Visibility = Visibility.Collapsed;
            });
        }

        /// <summary>
        /// The report code send button needs non-blank text plus both model flags. The age flag is
        /// already true when Reset's task found no regional notice.
        /// </summary>
        private void CheckHasReportInput()
        {
            HasReportCodeSendButton.IsEnabled = !string.IsNullOrWhiteSpace(HasReportCodeInputTextBox.Text)
                && m_Model.HasReportCodePPChecked
                && m_Model.HasReportCodeOverAgeChecked;
        }

        /// <summary>
        /// Unticking the privacy box disables the report code send button until it is ticked again.
        /// </summary>
        private void HasReportCodePP_Unchecked(object sender, RoutedEventArgs e)
        {
            m_Model.HasReportCodePPChecked = false;
            CheckHasReportInput();
        }

        private void HasReportCodePP_Checked(object sender, RoutedEventArgs e)
        {
            m_Model.HasReportCodePPChecked = true;
            CheckHasReportInput();
        }

        /// <summary>
        /// The age flags set here share the model with Reset's background task, which sets both age
        /// flags again each time it runs.
        /// </summary>
        private void HasReportCodeOverAgeCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            m_Model.HasReportCodeOverAgeChecked = true;
            CheckHasReportInput();
        }

        private void HasReportCodeOverAgeCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            m_Model.HasReportCodeOverAgeChecked = false;
            CheckHasReportInput();
        }

        private void HasReportCodeInputTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any edit hides the earlier invalid-code message until the next send attempt
            // validates again.
            HasReportCodeInputErrorTextBlock.Visibility = Visibility.Collapsed;
            CheckHasReportInput();
        }

        #region "Logging Components"
        /// <summary>
        /// The caller name and line are filled in at each call site, so log entries read
        /// FBControl.MethodName with the calling line.
        /// </summary>
        private static void WriteDebugLog(string message, [CallerMemberName] string caller = "", [CallerLineNumber] int line = -1)
        {
            MiscUtils.WriteAccountDebugLog(message, $"{ClassName}.{caller}", line);
        }

        /// <summary>
        /// Writes a normal log entry tagged FBControl.MethodName with the calling line.
        /// </summary>
        private static void WriteLog(string message, [CallerMemberName] string caller = "", [CallerLineNumber] int line = -1)
        {
            MiscUtils.WriteAccountLog(message, $"{ClassName}.{caller}", line);
        }

        /// <summary>
        /// Logs the exception with an optional prefix, using the same FBControl.MethodName tagging.
        /// </summary>
        private static void WriteExceptionLog(Exception ex, string prefix = "", [CallerMemberName] string caller = "", [CallerLineNumber] int line = -1)
        {
            MiscUtils.WriteAccountExceptionLog(ex, prefix, $"{ClassName}.{caller}", line);
        }
        #endregion
    }
}
