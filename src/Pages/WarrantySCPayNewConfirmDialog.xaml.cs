/*
 * Shows a two-choice dialog whose result tells the caller which order to pay: the "previous"
 * button sets the result to false and the "new" button sets it to true, each then closing the
 * dialog. The constructor builds the subtitle from localized strings. It also records the
 * dictionary declared in XAML so that SetLanguage can later swap it for the current language's
 * dictionary.
 */
using BaseUI.Dialog;

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using UserCenter.Utils;

using BriveriaApi;
using BriveriaApi.Params;
using BriveriaApi.Api;

namespace UserCenter.Pages
{
    /// <summary>
    /// WarrantySCPayNewConfirmDialog.xaml 的互動邏輯
    /// </summary>
    public partial class WarrantySCPayNewConfirmDialog : CustomDialogBase
    {
        private new const string ClassName = "WarrantySCPayNewConfirmDialog";

        private UserCenterRootV3 m_Root;
        private ResourceDictionary PrevLanguageDict;

        public WarrantySCPayNewConfirmDialog(UserCenterRootV3 root, string newOrderDesc) : base(root.m_ThemeDelegator)
        {
            InitializeComponent();

            m_Root = root;

            //Direction
            FlowDirection = m_Root.PluginModel.FlowDirectionR2L ? System.Windows.FlowDirection.RightToLeft : System.Windows.FlowDirection.LeftToRight;

            //字串
            String staticString = LanguageManager.GetDynamicMember("WarrantySCDialogWait2");

            String oldString = LanguageManager.GetDynamicMember("WarrantySCNewPlan");

            // Every occurrence of the localized new-plan wording inside the wait message is
            // replaced by newOrderDesc; if that wording does not occur, the message is shown
            // unchanged.
            SubtitleTextBlock2.Text = staticString.Replace(oldString, newOrderDesc);

            PrevLanguageDict = (ResourceDictionary)Resources["StringResourceDictionary"];
        }

        /// <summary>
        /// Removes the dictionary merged last time, merges the current language's dictionary and
        /// remembers it, so repeated calls leave only one dictionary from this method in
        /// MergedDictionaries.
        /// </summary>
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

        private void PayPreviousButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;

            Close();
        }

        private void PayNewButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;

            Close();
        }
    }
}
