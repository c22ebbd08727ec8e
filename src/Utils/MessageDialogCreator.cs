/*
 * Builds the application's alert dialogs from CustomizedAlertDialog and
 * CustomizedAlertDialogWithSubtitle, passing "OneButton" or "TwoButton" as the layout and always
 * turning resizing off. The Show methods display the dialog themselves, either returning the task
 * from ShowAsync or calling Show without waiting. The Create methods return the configured dialog
 * unshown, so the caller picks how to display it and reads the result. Every method except
 * Show1BtnSuccessDialogNotWait first logs an entry trace.
 */
using System;
using System.Threading.Tasks;
using BaseUI;
using BaseUI.Dialog;
using System.Windows;

namespace UserCenter.Utils
{
    public static class MessageDialogCreator
    {
        private const string className = "MessageDialogCreator";
        /// <summary>
        /// The only helper here that catches errors from building or showing the dialog; they are
        /// logged, and the caller gets neither a dialog nor an exception.
        /// </summary>
        public static void Show1BtnSuccessDialogNotWait(ThemeDelegator themeDelegator, string message, string title, string btnText)
        {
            try
            {
                var dialog = new CustomizedAlertDialog(themeDelegator, "OneButton", title, message, btnText);
                dialog.ResizeMode = System.Windows.ResizeMode.NoResize;
                dialog.Show();
            }
            catch (Exception ge)
            {
                Utils.MiscUtils.WriteExceptionLog(ge, "", "Show1BtnSuccessDialogNotWait");
                BriveriaApi.MetroEventSource.Log.FunctionException(className, ge.Message, ge.StackTrace, "Show1BtnSuccessDialogNotWait");
            }
        }

        /// <summary>
        /// The returned task comes from ShowAsync, so awaiting it yields the MessageBoxResult the
        /// dialog reports; exceptions from building the dialog propagate to the caller.
        /// </summary>
        public static Task<MessageBoxResult> ShowMessageDialog(ThemeDelegator themeDelegator, string message, string OkBtnText, string title)
        {
            BriveriaApi.MetroEventSource.Log.FunctionInAndOut(className, BriveriaApi.InAndOut.IN, "ShowMessageDialog");
            var dialog = new CustomizedAlertDialog(themeDelegator, "OneButton", title, message, OkBtnText);
            dialog.ResizeMode = System.Windows.ResizeMode.NoResize;
            return dialog.ShowAsync();
        }

        /// <summary>
        /// Builds the same dialog as ShowMessageDialog but calls Show with nothing to await, so the
        /// caller cannot read the result.
        /// </summary>
        public static void ShowMessageDialogNotWait(ThemeDelegator themeDelegator, string message, string OkBtnText, string title)
        {
            BriveriaApi.MetroEventSource.Log.FunctionInAndOut(className, BriveriaApi.InAndOut.IN, "ShowMessageDialogNotWait");
            var dialog = new CustomizedAlertDialog(themeDelegator, "OneButton", title, message, OkBtnText);
            dialog.ResizeMode = System.Windows.ResizeMode.NoResize;
            dialog.Show();
        }

        /// <summary>
        /// With customImage, the dialog gets DialogIconType.CustomizeImage and that image, with
        /// null passed for the absent second button text; without it, the constructor's own icon
        /// defaults apply.
        /// </summary>
        public static CustomizedAlertDialog Create1BtnDialog(ThemeDelegator themeDelegator, string message, string YesBtnTxt, string title, System.Windows.Media.Imaging.BitmapImage customImage = null)
        {
            BriveriaApi.MetroEventSource.Log.FunctionInAndOut(className, BriveriaApi.InAndOut.IN, "Create1BtnDialog");
            if (customImage != null)
            {
                var dialog = new CustomizedAlertDialog(themeDelegator, "OneButton", title, message, YesBtnTxt, null, CustomizedAlertDialog.DialogIconType.CustomizeImage, customImage);
                dialog.ResizeMode = System.Windows.ResizeMode.NoResize;
                return dialog;
            }
            else
            {
                var dialog = new CustomizedAlertDialog(themeDelegator, "OneButton", title, message, YesBtnTxt);
                dialog.ResizeMode = System.Windows.ResizeMode.NoResize;
                return dialog;
            }
        }

        /// <summary>
        /// Works like Create1BtnDialog but uses the "TwoButton" layout, with NoBtnTxt as the second
        /// button.
        /// </summary>
        public static CustomizedAlertDialog Create2BtnDialog(ThemeDelegator themeDelegator, string message, string YesBtnTxt, string NoBtnTxt, string title, System.Windows.Media.Imaging.BitmapImage customImage = null)
        {
            BriveriaApi.MetroEventSource.Log.FunctionInAndOut(className, BriveriaApi.InAndOut.IN, "Create2BtnDialog");
            if (customImage != null)
            {
                var dialog = new CustomizedAlertDialog(themeDelegator, "TwoButton", title, message, YesBtnTxt, NoBtnTxt, CustomizedAlertDialog.DialogIconType.CustomizeImage, customImage);
                dialog.ResizeMode = System.Windows.ResizeMode.NoResize;
                return dialog;
            }
            else
            {
                var dialog = new CustomizedAlertDialog(themeDelegator, "TwoButton", title, message, YesBtnTxt, NoBtnTxt);
                dialog.ResizeMode = System.Windows.ResizeMode.NoResize;
                return dialog;
            }
        }

        /// <summary>
        /// Always uses the "TwoButton" layout. subTitle goes between title and message in the
        /// constructor call, and the icon choice works as in Create1BtnDialog.
        /// </summary>
        public static CustomizedAlertDialogWithSubtitle CreateBtnDialog(ThemeDelegator themeDelegator, string message, string YesBtnTxt, string NoBtnTxt, string title, string subTitle, System.Windows.Media.Imaging.BitmapImage customImage = null)
        {
            BriveriaApi.MetroEventSource.Log.FunctionInAndOut(className, BriveriaApi.InAndOut.IN, "CreateBtnDialog");
            if (customImage != null)
            {
                var dialog = new CustomizedAlertDialogWithSubtitle(themeDelegator, "TwoButton", title, subTitle, message, YesBtnTxt, NoBtnTxt, CustomizedAlertDialogWithSubtitle.DialogIconType.CustomizeImage, customImage);
                dialog.ResizeMode = System.Windows.ResizeMode.NoResize;
                return dialog;
            }
            else
            {
                var dialog = new CustomizedAlertDialogWithSubtitle(themeDelegator, "TwoButton", title, subTitle, message, YesBtnTxt, NoBtnTxt);
                dialog.ResizeMode = System.Windows.ResizeMode.NoResize;
                return dialog;
            }
        }
    }
}
