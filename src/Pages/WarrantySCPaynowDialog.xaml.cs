/*
 * Shows the details of an earlier order and lets the user confirm paying it. The constructor
 * stores the order, clears both agreement boxes and fills the title and detail text. Each box
 * click re-runs SetSubmitButton, which enables submitting only when both boxes are ticked. Submit
 * sets the dialog result to true, while Cancel sets it to false and closes. The link button opens
 * the region's policy page and logs any exception instead of letting it propagate.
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
    /// WarrantySCPaynowDialog.xaml 的互動邏輯
    /// </summary>
    public partial class WarrantySCPaynowDialog : CustomDialogBase
    {
        private static new string ClassName = "ChangePasswordDialogV3";

        private BriveriaApi.Api.WarrantyExtend.GetBriveriaOrderHistoryResponseObject LastOrder;
        private UserCenterRootV3 m_Root;
        private ResourceDictionary PrevLanguageDict;

        public WarrantySCPaynowDialog(UserCenterRootV3 root, BriveriaApi.Api.WarrantyExtend.GetBriveriaOrderHistoryResponseObject lastOrder) : base(root.m_ThemeDelegator)
        {
            InitializeComponent();

            m_Root = root;

            //Direction
            FlowDirection = m_Root.PluginModel.FlowDirectionR2L ? System.Windows.FlowDirection.RightToLeft : System.Windows.FlowDirection.LeftToRight;

            //check box
            WarrantyDescAgreeCheckBox.IsChecked = false;
            WarrantyMMAgreeCheckBox.IsChecked = false;

            LastOrder = lastOrder;

            // Keeps the dictionary declared in XAML so the first SetLanguage call can remove it
            // before merging the current language.
            PrevLanguageDict = (ResourceDictionary)Resources["StringResourceDictionary"];

            //訂單
            SetOrderMessage();
        }

        /// <summary>
        /// Replaces the previously merged string dictionary with the current language's and
        /// remembers it for the next call.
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

        /// <summary>
        /// Builds one newline-separated "label: value" line per field. Total price, name, email and
        /// payer always appear, the other fields only when they have non-whitespace content. The
        /// whole text is assigned to the block at the end.
        /// </summary>
        private void SetOrderMessage()
        {
            SCTitleTextBlock.Text = LastOrder.ProductDesc;

            String DetailString = "";
            DetailString += String.Format("{0}: {1} {2}\n", LanguageManager.GetDynamicMember("WarrantyTotalPrice"), LastOrder.CurrencyCode, LastOrder.TotalPrice);
            // Tax amounts below one cent are left out: a tax of 0.004 fails this test and no tax
            // line is written, while 0.01 is shown.
            if (LastOrder.TaxAMT >= 0.01)
            {
                DetailString += String.Format("{0}: {1} {2}\n", LanguageManager.GetDynamicMember("WarrantyTax"), LastOrder.CurrencyCode, LastOrder.TaxAMT);
            }
            DetailString += LanguageManager.GetDynamicMember("WarrantySCName") + ": " + LastOrder.ShipToName + "\n";
            DetailString += LanguageManager.GetDynamicMember("WarrantyEMail") + ": " + LastOrder.EmailId + "\n";

            if(!String.IsNullOrWhiteSpace(LastOrder.Phone))
            {
                DetailString += LanguageManager.GetDynamicMember("WarrantyPhone") + ": " + LastOrder.Phone + "\n";
            }

            DetailString += LanguageManager.GetDynamicMember("WarrantyPayer") + ": " + LastOrder.BillToName + "\n";

            if (!String.IsNullOrWhiteSpace(LastOrder.Country))
            {
                DetailString += LanguageManager.GetDynamicMember("WarrantyRegion") + ": " + LastOrder.Country + "\n";
            }

            if (!String.IsNullOrWhiteSpace(LastOrder.State))
            {
                DetailString += LanguageManager.GetDynamicMember("WarrantyState") + ": " + LastOrder.State + "\n";
            }

            if (!String.IsNullOrWhiteSpace(LastOrder.City))
            {
                DetailString += LanguageManager.GetDynamicMember("WarrantyCity") + ": " + LastOrder.City + "\n";
            }

            if (!String.IsNullOrWhiteSpace(LastOrder.ZipCode))
            {
                DetailString += LanguageManager.GetDynamicMember("ProfilePostalCode") + ": " + LastOrder.ZipCode + "\n";
            }

            // Address2 is appended after a space only together with Address1; when Address1 is
            // blank, the address line is skipped even if Address2 has text.
            if (!String.IsNullOrWhiteSpace(LastOrder.Address1))
            {
                DetailString += LanguageManager.GetDynamicMember("WarrantyAddress") + ": " + LastOrder.Address1 + " " + LastOrder.Address2 + "\n";
            }

            if (!String.IsNullOrWhiteSpace(LastOrder.VATCompany))
            {
                DetailString += LanguageManager.GetDynamicMember("WarrantyVATCompanyHeader") + ": " + LastOrder.VATCompany + "\n";
            }

            if (!String.IsNullOrWhiteSpace(LastOrder.VATNumber))
            {
                DetailString += LanguageManager.GetDynamicMember("WarrantyVATNumberHeader") + ": " + LastOrder.VATNumber + "\n";
            }

            DetailTextBlock.Text = DetailString;
        }

        /// <summary>
        /// IsChecked is a nullable bool, so an indeterminate (null) box counts as unticked. The
        /// button is enabled only when both boxes are true; every other case falls through to
        /// disabling it.
        /// </summary>
        private void SetSubmitButton()
        {
            if (WarrantyDescAgreeCheckBox.IsChecked != null && (bool)WarrantyDescAgreeCheckBox.IsChecked)
            {
                if (WarrantyMMAgreeCheckBox.IsChecked != null && (bool)WarrantyMMAgreeCheckBox.IsChecked)
                {
                    SubmitBtn.IsEnabled = true;
                    return;
                }

            }
            SubmitBtn.IsEnabled = false;
        }

        private void WarrantyDescAgreeCheckBox_Click(object sender, RoutedEventArgs e)
        {
            SetSubmitButton();
        }

        private void WarrantyMMAgreeCheckBox_Click(object sender, RoutedEventArgs e)
        {
            SetSubmitButton();
        }

        //WarrantyDescAgreeTextBlock
        private void PremiumCareLinkBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The URL is read from the current region's settings, so the page opened depends
                // on which region is selected.
                MiscUtils.StartProcess(BriveriaApi.Params.CountryParams.RegionCode.CurrentRegion.PremiumCarePolicyURL);
            }
            catch(Exception ex)
            {
                MiscUtils.WriteAccountExceptionLog(ex, "", "PremiumCareLinkBtn_Click");
            }

            return;
        }

        /// <summary>
        /// Only sets the result to true; unlike Cancel, this handler makes no Close call.
        /// </summary>
        private void SubmitBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;

            Close();
        }
    }
}
