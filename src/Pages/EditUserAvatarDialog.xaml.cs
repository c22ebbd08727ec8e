/*
 * Runs a modal dialog for changing the user's avatar, with three grids: image selection, editing
 * and a failure panel. The user either picks the default avatar or opens a picture, which is shown
 * for dragging and zooming. Mouse drags, the wheel and the zoom slider all write scale and offsets
 * into the shared EditAvatarModel. On save, either the default JPEG resource or a 1024×1024
 * circular crop of the edited view is uploaded through the login manager, retrying only on one
 * server code. The upload result then closes the dialog or switches to the failure grid.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using UserCenter.Utils;
using UserCenter.ViewModel;

using System.Windows.Documents;

namespace UserCenter.Pages
{
    /// <summary>
    /// Interaction logic for EditUserAvatarDialog.xaml
    /// </summary>
    public partial class EditUserAvatarDialog : BaseUI.Dialog.CustomDialogBase
    {
        /// <summary>
        /// Prefix for every log entry written by the logging helpers at the end of the class,
        /// combined with the calling member's name.
        /// </summary>
        private const string ClassName = "EditUserAvatar";
        UserCenterPluginModel PluginModel;
        UserCenterRootV3 Root;
        BriveriaApi.Api.MemberCenter.BriveriaSsoLoginManager LoginManager;

        /// <summary>
        /// Language dictionary currently merged into Resources, kept so SetLanguage can remove it
        /// before adding the next one; first taken from the StringResourceDictionary resource in
        /// EditAvatarDialog_Initialized.
        /// </summary>
        ResourceDictionary PrevLanguageDict = null;

        // member variables
        bool MouseDowned = false;
        /// <summary>
        /// Pointer position at the previous drag step, relative to the image control; drag offsets
        /// are computed against it and it is then moved forward.
        /// </summary>
        Point MousePosition;
        /// <summary>
        /// View model shared with the XAML through DataContext; holds Scale, SliderValue, MoveX,
        /// MoveY, the current image and the failure text.
        /// </summary>
        EditAvatarModel Model;
        TransformGroup TransformGroups;
        /// <summary>
        /// Encoded avatar handed to the caller; assigned only when the upload succeeds, just before
        /// the dialog closes with DialogResult true.
        /// </summary>
        public MemoryStream AvatarStream;
        /// <summary>
        /// Divisor for one wheel notch, so each notch changes the scale by 1/50 = 0.02 whatever the
        /// size of e.Delta.
        /// </summary>
        const int ScaleLevel = 50;
        /// <summary>
        /// Smallest allowed zoom, also used as the slider minimum; the maximum is fixed at 1.5 in
        /// EditAvatarDialog_Initialized.
        /// </summary>
        const double ScaleLimit = 0.5;
        /// <summary>
        /// Tolerance for snapping a wheel result that lands just past a slider bound back onto that
        /// bound.
        /// </summary>
        const double ScaleError = 0.001;
        /// <summary>
        /// True only while AvatarImage_MouseWheel assigns Model.SliderValue;
        /// ZoomSlider_ValueChanged skips its own scaling while it is set, so one wheel notch is not
        /// applied twice.
        /// </summary>
        bool IsWheeling = false;

        // Retrun reason for SelectImage
        const string SELECT_IMAGE_SUCCESS = "Success";
        const string SELECT_IMAGE_FORMAT_ERROR = "ImageFormatError";
        const string SELECT_IMAGE_LOAD_ERROR = "LoadImageError";
        const string SELECT_IMAGE_NO_SELECTED = "NoSelected";

        // Retrun reason for UpdateAvatar
        const string SAVE_AVATAR_RESULT_SUCCESS = "Success";
        const string SAVE_AVATAR_RESULT_SERVER = "Server";
        const string SAVE_AVATAR_RESULT_FORMAT = "Format";


        /// <summary>
        /// The flow direction comes from the plugin model and is set before InitializeComponent
        /// builds the XAML content.
        /// </summary>
        public EditUserAvatarDialog(UserCenterRootV3 root)
            : base(root.m_ThemeDelegator)
        {
            Root = root;
            PluginModel = Root.PluginModel;
            FlowDirection = (PluginModel.FlowDirectionR2L ? FlowDirection.RightToLeft : FlowDirection.LeftToRight);
            InitializeComponent();
        }

        private void EditAvatarDialog_Initialized(object sender, EventArgs e)
        {
            // Makes the application's main window the owner of the dialog.
            Owner = Application.Current.MainWindow;

            ZoomSlider.Minimum = ScaleLimit;
            ZoomSlider.Maximum = 1.5;

            LoginManager = BriveriaApi.Api.MemberCenter.BriveriaSsoLoginManager.GetInstance();

            PrevLanguageDict = (ResourceDictionary)this.Resources["StringResourceDictionary"];


            Model = new EditAvatarModel(Root.PluginModel, Root);
            DataContext = Model;
            TransformGroups = FindResource("ImageView") as TransformGroup;

            // Language loading and the slider subscription wait for Loaded, because the dialog's
            // named controls and resources are needed by then.
            Loaded += new RoutedEventHandler(EditUserAvatarDialog_Loaded);
            Unloaded += EditUserAvatarDialog_Unloaded;
        }

        private void EditUserAvatarDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // load new language dict
            SetLanguage();

            SelectImageHyperlink.Focus();

            // Removing the handler before adding it keeps exactly one subscription if Loaded is
            // raised more than once.
            ZoomSlider.ValueChanged -= ZoomSlider_ValueChanged;
            ZoomSlider.ValueChanged += ZoomSlider_ValueChanged;
        }

        private void EditUserAvatarDialog_Unloaded(object sender, RoutedEventArgs e)
        {
            ZoomSlider.ValueChanged -= ZoomSlider_ValueChanged;
        }

        public void SetLanguage()
        {
            // Null only if the StringResourceDictionary lookup gave nothing; otherwise the old
            // dictionary is removed so the old and new strings are not both merged.
            if (PrevLanguageDict != null)
            {
                this.Resources.MergedDictionaries.Remove(PrevLanguageDict);
            }

            ResourceDictionary LanguageDict = LanguageManager.GetCurrentLanguageDictionary();
            this.Resources.MergedDictionaries.Add(LanguageDict);
            PrevLanguageDict = LanguageDict;
        }

        private void AvatarImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ContentControl imageControl = sender as ContentControl;
            if (imageControl != null && imageControl != null)
            {
                // Capturing the mouse keeps MouseMove and MouseLeftButtonUp coming to this control
                // while the pointer is dragged outside it.
                imageControl.CaptureMouse();
                MouseDowned = true;
                MousePosition = e.GetPosition(imageControl);
            }
        }

        private void AvatarImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ContentControl imageControl = sender as ContentControl;
            if (imageControl != null && imageControl != null)
            {
                imageControl.ReleaseMouseCapture();
                // Clearing the flag stops DoMouseMove until the next button press.
                MouseDowned = false;
            }
        }

        private void AvatarImage_MouseMove(object sender, MouseEventArgs e)
        {
            ContentControl imageControl = sender as ContentControl;
            if (imageControl != null && imageControl != null)
            {
                if (MouseDowned)
                {
                    DoMouseMove(imageControl, e);
                }
            }
        }

        private void AvatarImage_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            double currScale = Model.Scale;
            // Only the sign of e.Delta counts: a notch of +120 gives +0.02 and -120 gives -0.02.
            double wheelDelta = ((e.Delta) > 0 ? 1 : -1) / (double)ScaleLevel;
            double newScale = (currScale + wheelDelta);
            WriteDebugLog($"e.Delta: {e.Delta}, Model.SliderValue: {Model.SliderValue}, Model.Scale: {Model.Scale} => {newScale}");

            // Snaps values pushed just past a bound by adding 0.02 repeatedly, e.g. 1.5000001
            // becomes 1.5, so the last step to a bound is not dropped by the range check below.
            if (newScale >= ZoomSlider.Maximum && newScale <= ZoomSlider.Maximum + ScaleError)
            {
                newScale = ZoomSlider.Maximum;
            }
            else if (newScale <= ZoomSlider.Minimum && newScale >= ZoomSlider.Minimum - ScaleError)
            {
                newScale = ZoomSlider.Minimum;
            }

            // Out-of-range results are ignored instead of clamped: from 0.51 a step down gives
            // 0.49, which is below 0.5 by more than the tolerance, so nothing changes.
            if (newScale >= ZoomSlider.Minimum && newScale <= ZoomSlider.Maximum)
            {
                IsWheeling = true;
                Model.SliderValue = newScale;
                IsWheeling = false;
                ContentControl imageControl = sender as ContentControl;
                if (imageControl != null && imageControl != null)
                {
                    // Zooms about the centre of the control rather than the pointer position.
                    Point point = new Point(imageControl.Width / 2.0, imageControl.Height / 2.0);
                    DoScale(point, newScale);
                }
            }

            return;
        }

        private void ZoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // While a wheel step is running, the wheel handler has already scaled, so this
                // handler only reacts to direct slider changes.
                if (!IsWheeling)
                {
                    WriteDebugLog($"ZoomSlider.Value: {ZoomSlider.Value}");
                    Point point = new Point(EditAvatarContentControl.Width / 2.0, EditAvatarContentControl.Height / 2.0);
                    DoScale(point, ZoomSlider.Value);
                }
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex);
            }
        }

        private void DoWheelZoom(TransformGroup group, Point point, double delta)
        {
            // Maps the point back through the current transform, then sets the translation so that
            // same content point lands on the screen point again after the new scale.
            Point controlPoint = group.Inverse.Transform(point);
            ScaleTransform scale = group.Children[0] as ScaleTransform;
            // Stops shrinking below a scale of 0.1; the translation is left as it was in that
            // case.
            if ((scale.ScaleX + delta) >= 0.1)
            {
                scale.ScaleX += delta;
                scale.ScaleY += delta;

                TranslateTransform translate = group.Children[1] as TranslateTransform;
                translate.X = -1 * ((controlPoint.X * scale.ScaleX) - (point.X));
                translate.Y = -1 * ((controlPoint.Y * scale.ScaleY) - (point.Y));
            }
        }

        /// <summary>
        /// Keeps the content under the given point fixed while zooming. The point is first mapped
        /// back through the current transform group, then MoveX = point.X − controlPoint.X × scale.
        /// Example: centre (172,172) with scale 1 and no offset gives controlPoint (172,172); a new
        /// scale of 1.2 gives MoveX = 172 − 206.4 = −34.4.
        /// </summary>
        private void DoScale(Point point, double scale)
        {
            try
            {
                Point controlPoint = EditAvatarTransformGroup.Inverse.Transform(point);

                Model.Scale = scale;
                Model.MoveX = -1 * ((controlPoint.X * scale) - (point.X));
                Model.MoveY = -1 * ((controlPoint.Y * scale) - (point.Y));
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex);
            }
        }

        private void DoMouseMove(ContentControl img, MouseEventArgs e)
        {
            // Checks the live button state as well as MouseDowned, so a release that was missed
            // does not keep dragging.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point currentPosition = e.GetPosition(img);
                // Moves the image by the pointer delta since the last step: going from (100,100)
                // to (110,95) adds 10 to MoveX and subtracts 5 from MoveY.
                Model.MoveX -= (this.MousePosition.X - currentPosition.X);
                Model.MoveY -= (this.MousePosition.Y - currentPosition.Y);
                // Storing the new position makes the next move step incremental instead of
                // measured from the press point.
                this.MousePosition = currentPosition;
            }
        }

        private void SetCurrentBitmapImage(BitmapImage image)
        {
            Model.CurrentAvatarImage = image;
            return;
        }

        private void SetEditBitmapImage(BitmapImage image)
        {
            // Sets the edit control's image directly; the other image goes through the model's
            // CurrentAvatarImage.
            EditAvatarImage.Source = image;
            return;
        }

        private void SelectImageHyperlink_Click(object sender, RoutedEventArgs e)
        {
            Root.BISendEventForChild(BI.Event.Defines.BI_SUBJECTS.MYASUS_ACCOUNT_CENTER, "EditPhoto_Change", BI.Event.Defines.BI_BEHAVIOR.Click, BI.Event.Defines.BI_PAGES.MYASUS_MEMBER_CENTER_ACCOUNT);
            KeyValuePair<string, BitmapImage> ret = SelectImage();
            // On success the editing grid replaces the selection grid; a load error shows the
            // failure grid with retry and cancel buttons; when nothing was picked the dialog stays
            // as it is.
            switch (ret.Key)
            {
                case SELECT_IMAGE_SUCCESS:
                    SetEditBitmapImage(ret.Value);
                    SelectImageGrid.Visibility = Visibility.Hidden;
                    EditImageGrid.Visibility = Visibility.Visible;

                    ZoomSlider.Focus();
                    break;
                case SELECT_IMAGE_FORMAT_ERROR:
                case SELECT_IMAGE_LOAD_ERROR:
                    SelectImageGrid.Visibility = Visibility.Hidden;

                    Model.FailReason = LanguageManager.GetDynamicMember("EditAvatarFailFormat");
                    FailSaveButton.Visibility = Visibility.Visible;
                    FailCancelButton.Visibility = Visibility.Visible;
                    FailNextButton.Visibility = Visibility.Hidden;
                    UploadImageFaildGrid.Visibility = Visibility.Visible;
                    break;
                case SELECT_IMAGE_NO_SELECTED:
                    break;
                default:
                    break;
            }
            return;
        }

        private void SelectImageHyperlink_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Space)
            {
                // Return and Space raise the hyperlink's Click, so the keyboard follows the same
                // path as the mouse; marking the event handled stops further processing of the
                // key.
                SelectImageHyperlink.RaiseEvent(new RoutedEventArgs(Hyperlink.ClickEvent));
                e.Handled = true;
            }
        }

        /// <summary>
        /// Returns the status string paired with the decoded image, which is null unless the status
        /// is success.
        /// </summary>
        private KeyValuePair<string, BitmapImage> SelectImage()
        {
            string status = SELECT_IMAGE_SUCCESS;
            BitmapImage newBitmapImage = null;

            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = "(*.jpg;*.jpeg;*.png;*.bmp)|*.jpg;*.jpeg;*.png;*.bmp";
            openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            openFileDialog.Multiselect = false;

            bool? result = openFileDialog.ShowDialog();
            // ShowDialog returns null or false when the picker is dismissed, and both count as
            // nothing selected.
            if (result == true)
            {
                try
                {
                    newBitmapImage = new BitmapImage();
                    newBitmapImage.BeginInit();
                    newBitmapImage.CacheOption = BitmapCacheOption.None;
                    newBitmapImage.UriSource = new Uri(openFileDialog.FileName);
                    newBitmapImage.EndInit();

                    // A new image starts centred at scale 1, so the offsets and zoom of the
                    // previous image are cleared.
                    Model.MoveX = 0;
                    Model.MoveY = 0;
                    Model.Scale = 1.0;
                    Model.SliderValue = 1.0;
                }
                catch (Exception ex)
                {
                    // Any exception while setting up the image, for example from an unreadable or
                    // unsupported file, is reported as a load error.
                    status = SELECT_IMAGE_LOAD_ERROR;
                    newBitmapImage = null;
                    MiscUtils.WriteAccountExceptionLog(ex, "Open image file");
                }
            }
            else
            {
                status = SELECT_IMAGE_NO_SELECTED;
            }
            return new KeyValuePair<string, BitmapImage>(status, newBitmapImage);
        }

        private void UseDefaultHyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Root.BISendEventForChild(BI.Event.Defines.BI_SUBJECTS.MYASUS_ACCOUNT_CENTER, "EditPhoto_SetToDefault", BI.Event.Defines.BI_BEHAVIOR.Click, BI.Event.Defines.BI_PAGES.MYASUS_MEMBER_CENTER_ACCOUNT);
                // Only previews the default image and enables the save button; the upload happens
                // in SelectSaveButton_Click.
                SetCurrentBitmapImage(PluginModel.DefaultUserImage);
                SelectSaveButton.IsEnabled = true;
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex);
            }
        }

        private void UseDefaultHyperlink_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Space)
            {
                UseDefaultHyperlink.RaiseEvent(new RoutedEventArgs(Hyperlink.ClickEvent));
                e.Handled = true;
            }
        }

        private async void SelectSaveButton_Click(object sender, RoutedEventArgs e)
        {
            Root.BISendEventForChild(BI.Event.Defines.BI_SUBJECTS.MYASUS_ACCOUNT_CENTER, "EditPhoto_SetToDefault_Upload", BI.Event.Defines.BI_BEHAVIOR.Click, BI.Event.Defines.BI_PAGES.MYASUS_MEMBER_CENTER_ACCOUNT);
            // Uploads the DefaultAvatarJpegImage resource, re-encoded as JPEG.
            BitmapImage bitmapImage = (BitmapImage)Resources["DefaultAvatarJpegImage"];
            MemoryStream stream = GetJpegStreamFromBitmapImage(bitmapImage);
            await UpdateUserAvatar(stream);
        }

        // Not support jpeg color profile so need to unify images as jpeg format
        private MemoryStream GetJpegStreamFromBitmapImage(BitmapImage bitmapImage)
        {
            // The caller receives the stream; nothing here disposes it.
            MemoryStream memoryStream = new MemoryStream();
            JpegBitmapEncoder encoder = new JpegBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmapImage));
            encoder.Save(memoryStream);

            return memoryStream;
        }

        private void SelectCancelButton_Click(object sender, RoutedEventArgs e)
        {
            // SelectSaveButton is enabled only after UseDefaultHyperlink_Click, so this tells
            // apart cancelling a chosen default from a plain cancel when logging the event.
            if (SelectSaveButton.IsEnabled)
            {
                Root.BISendEventForChild(BI.Event.Defines.BI_SUBJECTS.MYASUS_ACCOUNT_CENTER, "EditPhoto_SetToDefault_Cancel", BI.Event.Defines.BI_BEHAVIOR.Click, BI.Event.Defines.BI_PAGES.MYASUS_MEMBER_CENTER_ACCOUNT);
            }
            else
            {
                Root.BISendEventForChild(BI.Event.Defines.BI_SUBJECTS.MYASUS_ACCOUNT_CENTER, "EditPhoto_Cancel", BI.Event.Defines.BI_BEHAVIOR.Click, BI.Event.Defines.BI_PAGES.MYASUS_MEMBER_CENTER_ACCOUNT);
            }
            // Setting DialogResult to false tells a ShowDialog caller that no avatar was saved.
            DialogResult = false;
            Close();
        }

        private async void EditSaveButton_Click(object sender, RoutedEventArgs e)
        {
            Root.BISendEventForChild(BI.Event.Defines.BI_SUBJECTS.MYASUS_ACCOUNT_CENTER, "EditPhoto_Change_Upload", BI.Event.Defines.BI_BEHAVIOR.Click, BI.Event.Defines.BI_PAGES.MYASUS_MEMBER_CENTER_ACCOUNT);
            MemoryStream stream = GetClippedImageStream();
            await UpdateUserAvatar(stream);
        }

        private async Task UpdateUserAvatar(MemoryStream stream)
        {
            string UpdateResult = SAVE_AVATAR_RESULT_SERVER;
            // Makes at most three attempts. Only a response message starting with "99" leads to
            // another try; success, a "151" message or any other exception ends the loop at once.
            // The same stream is sent on each attempt.
            for (int retries = 0; retries < 3; retries++)
            {
                // Reset at the start of each attempt, so an attempt that ends in a retry leaves
                // the result at Server; three such attempts end as Server.
                UpdateResult = SAVE_AVATAR_RESULT_SERVER;
                bool IsSetHeadImgWsf99Code = false;
                try
                {
                    await LoginManager.UploadSSOAccountHeadShotImg(stream, PluginModel.UserProfileData.Country);
                    UpdateResult = SAVE_AVATAR_RESULT_SUCCESS;
                }
                catch (BriveriaApi.IncorrectResponseStatusException ie)
                {
                    WriteExceptionLog(ie, "Incorrect Response Exception");
                    if (!string.IsNullOrWhiteSpace((ie).Message))
                    {
                        if (ie.Message.StartsWith("99"))
                        {
                            IsSetHeadImgWsf99Code = true;
                        }
                        else if (ie.Message.StartsWith("151"))
                        {
                            // A message starting with "151" is reported as a format failure, which
                            // lets the user pick another image.
                            UpdateResult = SAVE_AVATAR_RESULT_FORMAT;
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteExceptionLog(ex, "Normal Exception");
                }
                if (!IsSetHeadImgWsf99Code)
                {
                    break;
                }
            }
            // Runs once after the loop, with the result of the last attempt.
            UpdateImage(UpdateResult, stream);
        }

        private System.IO.MemoryStream GetClippedImageStream()
        {
            var stream = new System.IO.MemoryStream();
            int clipSize = 1024;
            
            // Renders the edited image control into a 344×344 bitmap at 96 DPI, so the offsets and
            // zoom applied to it are part of the pixels.
            RenderTargetBitmap bmp = new RenderTargetBitmap(344, 344, 96, 96, PixelFormats.Default);
            bmp.Render(EditAvatarImage);

            // Null when the conversion fails; an empty stream is then returned.
            System.Drawing.Bitmap tmpCanvas = ConvertControlToImage(bmp);
            WriteDebugLog($"Original Bitmap: {tmpCanvas?.Width}x{tmpCanvas?.Height}");

            if (tmpCanvas != null)
            {
                stream = new System.IO.MemoryStream();
                // The output is always 1024×1024: the 344-pixel render is stretched to that size.
                using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(clipSize, clipSize))
                using (System.Drawing.Graphics gph = System.Drawing.Graphics.FromImage(bitmap))
                {
                    gph.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                    // Set the GraphicsPath
                    var fillPath = new System.Drawing.Drawing2D.GraphicsPath();
                    // The clip ellipse fills the square, so only the inscribed circle of the
                    // render is drawn and the corners are left as the blank bitmap's pixels.
                    fillPath.AddEllipse(0, 0, clipSize, clipSize);
                    gph.SetClip(fillPath);
                    gph.DrawImage(tmpCanvas, 0, 0, clipSize, clipSize);

                    bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
                    fillPath.Dispose();
                }
                tmpCanvas.Dispose();
            }
            return stream;
        }

        /// <summary>
        /// Copies a WPF bitmap into a GDI+ bitmap of the same size; this returns null only if
        /// creating the GDI+ bitmap throws.
        /// </summary>
        private static System.Drawing.Bitmap ConvertControlToImage(BitmapSource bitmapSource)
        {
            System.Drawing.Bitmap bitmap = null;
            try
            {
                // Premultiplied 32-bit ARGB is used for both the bitmap and the lock, so the pixel
                // layout matches the buffer CopyPixels writes into.
                bitmap = new System.Drawing.Bitmap(bitmapSource.PixelWidth, bitmapSource.PixelHeight, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
                System.Drawing.Imaging.BitmapData data = bitmap.LockBits(new System.Drawing.Rectangle(System.Drawing.Point.Empty, bitmap.Size), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
                // Int32Rect.Empty copies the whole source; the buffer size is rows × stride of the
                // locked data.
                bitmapSource.CopyPixels(Int32Rect.Empty, data.Scan0, data.Height * data.Stride, data.Stride);
                bitmap.UnlockBits(data);
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex);
            }
            return bitmap;
        }

        private void EditCancelButton_Click(object sender, RoutedEventArgs e)
        {
            Root.BISendEventForChild(BI.Event.Defines.BI_SUBJECTS.MYASUS_ACCOUNT_CENTER, "EditPhoto_Change_Cancel", BI.Event.Defines.BI_BEHAVIOR.Click, BI.Event.Defines.BI_PAGES.MYASUS_MEMBER_CENTER_ACCOUNT);
            // Returns to the selection grid; the image last loaded into EditAvatarImage stays set.
            EditImageGrid.Visibility = Visibility.Hidden;
            SelectImageGrid.Visibility = Visibility.Visible;
            SelectImageHyperlink.Focus();
        }

        private void FailSaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Retry from the failure grid: on success it goes straight to editing, and on any
            // other status the failure grid stays visible.
            KeyValuePair<string, BitmapImage> ret = SelectImage();
            switch (ret.Key)
            {
                case SELECT_IMAGE_SUCCESS:
                    SetEditBitmapImage(ret.Value);
                    UploadImageFaildGrid.Visibility = Visibility.Hidden;
                    EditImageGrid.Visibility = Visibility.Visible;

                    ZoomSlider.Focus();
                    break;
                case SELECT_IMAGE_FORMAT_ERROR:
                case SELECT_IMAGE_LOAD_ERROR:
                    break;
                case SELECT_IMAGE_NO_SELECTED:
                    break;
                default:
                    break;
            }
            return;
        }

        private void FailCancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Goes back to the selection grid without closing the dialog.
            UploadImageFaildGrid.Visibility = Visibility.Hidden;
            SelectImageGrid.Visibility = Visibility.Visible;
            SelectImageHyperlink.Focus();
        }

        /// <summary>
        /// Closes with success and exposes the stream, or shows the failure grid. A format failure
        /// offers retry and cancel; a server failure, and any unknown result, offers only the next
        /// button, which closes the dialog.
        /// </summary>
        private void UpdateImage(string result, MemoryStream stream)
        {
            try
            {
                switch (result)
                {
                    case SAVE_AVATAR_RESULT_SUCCESS:
                        DialogResult = true;
                        AvatarStream = stream;
                        Close();
                        break;
                    case SAVE_AVATAR_RESULT_FORMAT:
                        SelectImageGrid.Visibility = Visibility.Hidden;
                        EditImageGrid.Visibility = Visibility.Hidden;
                        Model.FailReason = LanguageManager.GetDynamicMember("EditAvatarFailFormat");
                        FailSaveButton.Visibility = Visibility.Visible;
                        FailCancelButton.Visibility = Visibility.Visible;
                        FailNextButton.Visibility = Visibility.Hidden;
                        UploadImageFaildGrid.Visibility = Visibility.Visible;

                        FailSaveButton.Focus();
                        break;
                    case SAVE_AVATAR_RESULT_SERVER:
                    default:
                        SelectImageGrid.Visibility = Visibility.Hidden;
                        EditImageGrid.Visibility = Visibility.Hidden;
                        Model.FailReason = LanguageManager.GetDynamicMember("ServerNoResponse");
                        FailSaveButton.Visibility = Visibility.Hidden;
                        FailCancelButton.Visibility = Visibility.Hidden;
                        FailNextButton.Visibility = Visibility.Visible;
                        UploadImageFaildGrid.Visibility = Visibility.Visible;

                        FailNextButton.Focus();
                        break;
                }
            }
            catch (Exception ex)
            {
                WriteExceptionLog(ex);
            }
        }

        /// <summary>
        /// The caller's member name and line number are filled in by the compiler, so log entries
        /// point back to the calling site.
        /// </summary>
        private static void WriteDebugLog(string message, [CallerMemberName]string caller = "", [CallerLineNumber]int line = -1)
            => MiscUtils.WriteAccountDebugLog(message, $"{ClassName}.{caller}", line);

        private static void WriteLog(string message, [CallerMemberName]string caller = "", [CallerLineNumber]int line = -1)
            => MiscUtils.WriteAccountLog(message, $"{ClassName}.{caller}", line);

        private static void WriteExceptionLog(Exception ex, string prefix = "", [CallerMemberName]string caller = "", [CallerLineNumber]int line = -1)
            => MiscUtils.WriteAccountExceptionLog(ex, prefix, $"{ClassName}.{caller}", line);

        private void FailNextButton_Click(object sender, RoutedEventArgs e)
        {
            // Reached after a server failure; closes the dialog without setting AvatarStream.
            DialogResult = false;
            Close();
        }
    }
}
