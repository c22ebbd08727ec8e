/*
 * Shows a localized privacy notice in a dialog owned by the main window. The constructor loads the
 * current language dictionary, then builds the notice text with one hyperlink placed at a
 * placeholder tag. The link opens a localized address on mouse click, or on Space through a
 * handler that raises Click again. The close button closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using UserCenter.Utils;

namespace UserCenter.Pages
{
    public partial class FeedbackHubPPDialog : BaseUI.Dialog.CustomDialogBase
    {
        private const string ClassName = "FeedbackHubPPDialog";
        private UserCenterRootV3 m_Root;
        /// <summary>
        /// Holds the dictionary merged most recently, so SetLanguage can take it out before adding
        /// the next one.
        /// </summary>
        private ResourceDictionary PrevLanguageDict = null;

        public FeedbackHubPPDialog(UserCenterRootV3 root) : base(root.m_ThemeDelegator)
        {
            InitializeComponent();

            // Owning the dialog ties it to the application's main window, so it stays above that
            // window.
            this.Owner = Application.Current.MainWindow;

            m_Root = root;

            this.FlowDirection = m_Root.PluginModel.FlowDirectionR2L ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            // Runs after InitializeComponent because the XAML resources exist only once it has
            // loaded.
            PrevLanguageDict = (ResourceDictionary)Resources["StringResourceDictionary"];
            SetLanguage();
            SetPPMessage2();
        }

        /// <summary>
        /// Swaps the old merged language dictionary for the current one, so later calls do not
        /// stack dictionaries or leave stale strings ahead of new ones.
        /// </summary>
        public void SetLanguage()
        {
            if (PrevLanguageDict != null)
            {
                Resources.MergedDictionaries.Remove(PrevLanguageDict);
            }

            var newDict = LanguageManager.GetCurrentLanguageDictionary();
            Resources.MergedDictionaries.Add(newDict);
            PrevLanguageDict = newDict;
        }

        private void SetPPMessage2()
        {
            string PPMessage2Text = LanguageManager.GetDynamicMember("FeedbackPPMessage2");
            string PPMessage2LinkText = LanguageManager.GetDynamicMember("FeedbackPPMessage2Tag");

            List<Hyperlink> hyperlinklist = new List<Hyperlink>();

            //Hyperlink 1
            Hyperlink hyperlink1 = new Hyperlink();

            hyperlink1.SetResourceReference(Hyperlink.StyleProperty, "Style_HyperLink");
            hyperlink1.FontSize = 14d;
            hyperlink1.FontFamily = new System.Windows.Media.FontFamily("SegoeUI");
            // The Tag "%" matches the single TagList entry below, which pairs this hyperlink with
            // its placeholder in the message text.
            hyperlink1.Tag = "%";
            hyperlink1.IsEnabled = true;
            hyperlink1.Inlines.Add(PPMessage2LinkText);
            hyperlink1.Click += new RoutedEventHandler(PPLink_Click);
            hyperlink1.PreviewKeyDown += this.HereHyperlink_PreviewKeyDown;
            hyperlinklist.Add(hyperlink1);

            List<string> TagList = new List<string>()
                {
                    "%",
                };

            // The field goes in by ref so the helper can fill FeedbackPPMessage2TextBlock with the
            // message text and the link.
            HyperlinkTextBlockUtils2.RelaceMultipleHyperLink(ref FeedbackPPMessage2TextBlock, hyperlinklist, PPMessage2Text, TagList);
        }

        private void HereHyperlink_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // WPF hyperlinks do not activate on Space by default. Raising ClickEvent sends the key
            // to PPLink_Click, and marking it handled keeps the key away from later handlers.
            if (e.Key == System.Windows.Input.Key.Space)
            {
                Hyperlink hyperlink = (Hyperlink)sender;
                e.Handled = true;
                hyperlink.RaiseEvent(new RoutedEventArgs(Hyperlink.ClickEvent));
            }
        }

        private void PPLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The address is read from the language resources each time the link is clicked. A
                // failure is logged here so it does not escape the click handler.
                MiscUtils.StartProcess(LanguageManager.GetDynamicMember("FeedbackPPMessage2Link"));
            }
            catch (Exception ex)
            {
                MiscUtils.WriteAccountExceptionLog(ex, "", "PPLink_Click");
            }
        }

        private void PPCloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void PPBackButton_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
