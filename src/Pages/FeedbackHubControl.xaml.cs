/*
 * Runs a WPF feedback panel. The user picks a happy or sad face. The sad path also asks for a
 * question type, an e-mail address, a text and the FeedbackPP check box before sending. The chosen
 * face is kept in Star and copied into the shared UserCenterPluginModel, which also holds the case
 * type, text, e-mail and check state, so Reset can rebuild the panel from the model. Each input
 * handler works out the send button again through CheckInput, and several of them pick the sad
 * face when no face is chosen yet. Sending builds a FeedbackInformationObject, raises SendClick
 * and hands the object to FeedbackHubManager; at 100 percent the completion callback shows the
 * result view and resets the form.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using BriveriaApi;
using BaseUI;
using BRIVERIAPluginInterface.CustomControls.CSButton;
using BRIVERIAPluginInterface.CustomControls.DropDownMenu;
using BRIVERIAPluginInterface.CustomControls.TextField;
using Newtonsoft.Json.Linq;
using UserCenter.Utils;
using UserCenter.ViewModel;
using Briveria.Custom;

namespace UserCenter.Pages
{
	/// <summary>
	/// FeedbackHubControl.xaml 的互動邏輯
	/// </summary>
	public partial class FeedbackHubControl : UserControl
	{
		/// <summary>
		/// Class tag passed to the MetroEventSource logging calls in the send and completion paths.
		/// </summary>
		private const string ClassName = "FeedbackHubControl";
		/// <summary>
		/// CheckInput matches this pattern against the model's e-mail on the sad path; an address
		/// that does not match keeps the send button disabled.
		/// </summary>
		private static string EMAIL_REG_EX = @"^([a-zA-Z0-9][a-zA-Z0-9_]?|[a-zA-Z0-9][a-zA-Z0-9\-_\.]*[a-zA-Z0-9])@[a-zA-Z0-9][a-zA-Z0-9\-_]*(\.[a-zA-Z0-9\-_]+)*$";

		/// <summary>
		/// Type string of the placeholder entry at index 0; CheckInput treats it the same as no
		/// type chosen.
		/// </summary>
		private const string QUESTION_TYPE_NOT_SELECTED = "NOT_SELECTED";
		/// <summary>
		/// These case type strings are stored in the model's FeedbackCaseType when an entry is
		/// picked, and are sent with sad feedback; CASE_TYPE_LINK also changes the content
		/// placeholder.
		/// </summary>
		private const string CASE_TYPE_CUSTOMIZATION = "Customization";
		private const string CASE_TYPE_DIAGNOSIS = "Diagnosis";
		private const string CASE_TYPE_PROMOTION = "BRIVERIAPromotion";
		private const string CASE_TYPE_LINK = "LinktoMyBRIVERIA";
		private const string CASE_TYPE_MALFUNCTION = "Malfunction";
		private const string CASE_TYPE_SWITCH = "Switch";
		private const string CASE_TYPE_OTHERS = "Others";
		private const string CASE_TYPE_PRODUCT = "ProductFeedback";

		/// <summary>
		/// Shared model singleton. It keeps the form state (star, case type, text, e-mail, check
		/// flag) between Reset calls, serves as the XAML DataContext and supplies localized texts
		/// through GetDynamicMember.
		/// </summary>
		private UserCenterPluginModel m_Model = UserCenterPluginModel.GetInstance();
		/// <summary>
		/// Stays null until SetRoot is called; HyperlinkButton_Click uses it to show and hide the
		/// loading overlay.
		/// </summary>
		private UserCenterRootV3 m_Root = null;
		private FeedbackHubManager m_FeedbackManager = FeedbackHubManager.GetInstance();
		/// <summary>
		/// Set through SetThemeDelegator and passed to the dialog built in HyperlinkButton_Click.
		/// </summary>
		private ThemeDelegator m_ThemeDelegator;

		/// <summary>
		/// Static, so every instance shares this one list; ResetFeedbackQuestionTypeComboBox clears
		/// it, refills it and binds it as ItemsSource.
		/// </summary>
		private static List<FeedbackProblemItem> FeedbackProblemItemList = new List<FeedbackProblemItem>();
		/// <summary>
		/// Local copy of the chosen face. Reset loads it from m_Model.FeedbackStar, the face click
		/// handlers write it back, and CheckInput branches on it.
		/// </summary>
		private int Star = FeedbackHubModel.STAR_NOT_SELECTED;
		/// <summary>
		/// Label brush for a face that is not selected; the selected face's label gets the white
		/// brush below.
		/// </summary>
		private SolidColorBrush FaceStringNormalForeground = new SolidColorBrush(Color.FromRgb(0, 213, 255));
		private SolidColorBrush FaceStringWhiteForeground = new SolidColorBrush(Color.FromRgb(255, 255, 255));
		/// <summary>
		/// Sets the model as the binding source, hooks Loaded and Unloaded, and fills the form from
		/// the model. Reset runs before Loaded attaches the TextChanged and SelectionChanged
		/// handlers, so setting the text and the selected index here does not pick a face by
		/// itself.
		/// </summary>
		public FeedbackHubControl()
		{
			this.InitializeComponent();
			this.DataContext = m_Model;
			this.Loaded += FeedbackHubControl_Loaded;
			this.Unloaded += FeedbackHubControl_Unloaded;
			this.Reset();
			// After Reset, whose text lookups have loaded the language table if none was set yet.
			this.Resources.MergedDictionaries.Add(LanguageManager.GetCurrentLanguageDictionary());
		}

		public void SetThemeDelegator(ThemeDelegator themeDelegator)
		{
			this.m_ThemeDelegator = themeDelegator;
		}

		/// <summary>
		/// Carries the FeedbackInformationObject built in FeedbackSendButton_Click to SendClick
		/// subscribers before the manager sends it.
		/// </summary>
		public class FeedbackEventArgs : EventArgs
		{
			public FeedbackHubManager.FeedbackInformationObject FeedbackContent;

			public FeedbackEventArgs(FeedbackHubManager.FeedbackInformationObject fio)
			{
				FeedbackContent = fio;
			}
		}

		/// <summary>
		/// One combo entry. TypeString goes into the model's FeedbackCaseType, and DisplayText is
		/// the localized label; ToString returns the label so the ComboBox can show it.
		/// </summary>
		public class FeedbackProblemItem
		{
			public string TypeString { get; set; }
			public string DisplayText { get; set; }

			public FeedbackProblemItem(string type, string display)
			{
				this.TypeString = type;
				this.DisplayText = display;
			}

			public override string ToString()
			{
				return DisplayText;
			}
		}

		/// <summary>
		/// Passed to PPClick; BeforeShowDialog is true just before the dialog opens and false after
		/// it closes.
		/// </summary>
		public class FeedbackPPEventArgs : EventArgs
		{
			public bool BeforeShowDialog;

			public FeedbackPPEventArgs(bool beforeShowDialog = true)
			{
				BeforeShowDialog = beforeShowDialog;
			}
		}

		/// <summary>
		/// Rebuilds the question type list for the current device. Index 0 is always the
		/// placeholder, and the last three entries are always Malfunction, Others and
		/// ProductFeedback. Between them, S mode adds three entries, BRIVERIA2018 five, MB three,
		/// BRIVERIA1000 four and any other status two. For example, MB gives 7 entries:
		/// placeholder, Diagnosis, Customization, LinktoMyBRIVERIA, Malfunction, Others,
		/// ProductFeedback.
		/// </summary>
		private void ResetFeedbackQuestionTypeComboBox()
		{
			FeedbackProblemItemList.Clear();

			FeedbackProblemItemList.Add(new FeedbackProblemItem(QUESTION_TYPE_NOT_SELECTED, (string)m_Model.GetDynamicMember("FeedbackHubQuestionType")));

			// S mode is checked first, so the device status is ignored while it is on.
			if (m_Model.SMode == UserCenterPluginModel.IS_IN_S_MODE)
			{
				FeedbackProblemItemList.Add(new FeedbackProblemItem(CASE_TYPE_CUSTOMIZATION, (string)m_Model.GetDynamicMember("FeedbackTypeCustomization")));
				FeedbackProblemItemList.Add(new FeedbackProblemItem(CASE_TYPE_PROMOTION, (string)m_Model.GetDynamicMember("FeedbackTypeBRIVERIAPromotion")));
				FeedbackProblemItemList.Add(new FeedbackProblemItem(CASE_TYPE_SWITCH, (string)m_Model.GetDynamicMember("FeedbackTypeSwitch")));
			}
			else
			{
				switch (m_Model.DeviceStatus)
				{
					case "BRIVERIA2018":
						FeedbackProblemItemList.Add(new FeedbackProblemItem(CASE_TYPE_DIAGNOSIS, (string)m_Model.GetDynamicMember("FeedbackTypeDiagnosis")));
						FeedbackProblemItemList.Add(new FeedbackProblemItem(CASE_TYPE_CUSTOMIZATION, (string)m_Model.GetDynamicMember("FeedbackTypeCustomization")));
						FeedbackProblemItemList.Add(new FeedbackProblemItem(CASE_TYPE_PROMOTION, (string)m_Model.GetDynamicMember("FeedbackTypeBRIVERIAPromotion")));
						FeedbackProblemItemList.Add(new FeedbackProblemItem(CASE_TYPE_LINK, (string)m_Model.GetDynamicMember("FeedbackTypeLinktoMyBRIVERIA")));
						FeedbackProblemItemList.Add(new FeedbackProblemItem(CASE_TYPE_SWITCH, (string)m_Model.GetDynamicMember("FeedbackTypeSwitch")));
						break;
					case "MB":
						FeedbackProblemItemList.Add(new FeedbackProblemItem(CASE_TYPE_DIAGNOSIS, (string)m_Model.GetDynamicMember("FeedbackTypeDiagnosis")));
						FeedbackProblemItemList.Add(new FeedbackProblemItem(CASE_TYPE_CUSTOMIZATION, (string)m_Model.GetDynamicMember("FeedbackTypeCustomization")));
						FeedbackProblemItemList.Add(new FeedbackProblemItem(CASE_TYPE_LINK, (string)m_Model.GetDynamicMember("FeedbackTypeLinktoMyBRIVERIA")));
						break;
					case "BRIVERIA1000":
						FeedbackProblemItemList.Add(new FeedbackProblemItem(CASE_TYPE_DIAGNOSIS, (string)m_Model.GetDynamicMember("FeedbackTypeDiagnosis")));
						FeedbackProblemItemList.Add(new FeedbackProblemItem(CASE_TYPE_CUSTOMIZATION, (string)m_Model.GetDynamicMember("FeedbackTypeCustomization")));
						FeedbackProblemItemList.Add(new FeedbackProblemItem(CASE_TYPE_PROMOTION, (string)m_Model.GetDynamicMember("FeedbackTypeBRIVERIAPromotion")));
						FeedbackProblemItemList.Add(new FeedbackProblemItem(CASE_TYPE_SWITCH, (string)m_Model.GetDynamicMember("FeedbackTypeSwitch")));
						break;
					default:
						FeedbackProblemItemList.Add(new FeedbackProblemItem(CASE_TYPE_PROMOTION, (string)m_Model.GetDynamicMember("FeedbackTypeBRIVERIAPromotion")));
						FeedbackProblemItemList.Add(new FeedbackProblemItem(CASE_TYPE_SWITCH, (string)m_Model.GetDynamicMember("FeedbackTypeSwitch")));
						break;
				}
			}

			// These three entries are added after every branch.
			FeedbackProblemItemList.Add(new FeedbackProblemItem(CASE_TYPE_MALFUNCTION, (string)m_Model.GetDynamicMember("FeedbackTypeMalfunction")));
			FeedbackProblemItemList.Add(new FeedbackProblemItem(CASE_TYPE_OTHERS, (string)m_Model.GetDynamicMember("FeedbackTypeOthers")));
			FeedbackProblemItemList.Add(new FeedbackProblemItem(CASE_TYPE_PRODUCT, (string)m_Model.GetDynamicMember("FeedbackHubTypeProductFeedback")));

			FeedbackQuestionTypeComboBox.ItemsSource = FeedbackProblemItemList;

			// The model's stored index is applied to the list just built, so the same index can
			// name a different type under another device branch.
			FeedbackQuestionTypeComboBox.SelectedIndex = m_Model.FeedbackQuestionTypeIndex;
		}

		/// <summary>
		/// Rebuilds the form from the model: type list, placeholder, star, e-mail, content, counter
		/// and face state. A blank defaultEMail clears the mail box. A non-blank one fills the box
		/// only when it is empty, so an address the user typed is kept.
		/// </summary>
		public void Reset(string defaultEMail = null)
		{
			ResetFeedbackQuestionTypeComboBox();

			FeedbackQuestionContent.PlaceholderText = (string)m_Model.GetDynamicMember("FeedbackHubQuestionContentPlaceholderGeneral");

			// Star must be loaded before the branches below, which pick the face state from it.
			this.Star = m_Model.FeedbackStar;

			if (string.IsNullOrWhiteSpace(defaultEMail))
			{
				this.FeedbackInfoMailTextBox.Text = string.Empty;
			}
			else
			{
				if (string.IsNullOrWhiteSpace(this.FeedbackInfoMailTextBox.Text))
				{
					this.FeedbackInfoMailTextBox.Text = defaultEMail;
				}
			}

			// The counter shows the character count over 1000; for example 42 characters gives
			// "42/1000", and blank or whitespace-only text gives "0/1000".
			this.FeedbackQuestionContent.Text = m_Model.FeedbackCaseData;
			if (string.IsNullOrWhiteSpace(this.FeedbackQuestionContent.Text))
			{
				this.FeedbackContentCount.Text = "0/1000";
			}
			else
			{
				this.FeedbackContentCount.Text = this.FeedbackQuestionContent.Text.Length.ToString() + "/1000";
				m_Model.FeedbackCaseData = this.FeedbackQuestionContent.Text;

			}

			_RefreshContentHint(m_Model.FeedbackCaseType);

			// With no face chosen, both faces are drawn unselected, all inputs are visible, the
			// check box is cleared and send is disabled; the return skips the check-box restore
			// and CheckInput below.
			if (this.Star == FeedbackHubModel.STAR_NOT_SELECTED)
			{
				this.FeedbackHappyButton.NormalImage = (BitmapImage)this.Resources["FeedbackHappyNormalImage"];
				this.FeedbackSadButton.NormalImage = (BitmapImage)this.Resources["FeedbackSadNormalImage"];
				this.FeedbackCaseDataGrid.Visibility = Visibility.Visible; 
				this.FeedbackInfoMailTextBox.Visibility = Visibility.Visible;
				this.FeedbackQuestionTypeComboBox.Visibility = Visibility.Visible;
				this.FeedbackPP.IsChecked = false;
				this.FeedbackHappyButton.NormalForeground = FaceStringNormalForeground;
				this.FeedbackSadButton.NormalForeground = FaceStringNormalForeground;
				FeedbackSendButton.IsEnabled = false;
				return;
			}
			else if (this.Star == FeedbackHubModel.STAR_GOOD)
			{
				// An EventArgs argument selects the EventArgs overload of
				// FeedbackHappyButton_Click, which swaps only the normal images and does not
				// switch from FaceGrid to DataGrid.
				FeedbackHappyButton_Click(this.FeedbackHappyButton, new EventArgs());
				this.FeedbackCaseDataGrid.Visibility = Visibility.Hidden; 
				this.FeedbackInfoMailTextBox.Visibility = Visibility.Hidden;
			}
			else if (this.Star == FeedbackHubModel.STAR_BAD)
			{
				// The sad handler restores the full sad state, including the switch to DataGrid.
				this.FeedbackSadButton_Click(this.FeedbackSadButton, new RoutedEventArgs());
				this.FeedbackCaseDataGrid.Visibility = Visibility.Visible; 
				this.FeedbackInfoMailTextBox.Visibility = Visibility.Visible;
			}
			// Restores the model's check state, then works out send from all the restored inputs.
			this.FeedbackPP.IsChecked = m_Model.FeedbackPPChecked;
			this.FeedbackSendButton.IsEnabled = this.CheckInput();
		}

		/// <summary>
		/// Returns to the face view only while the result view is showing; any other view is left
		/// as it is.
		/// </summary>
		public void ResetGrid()
		{
			if (this.ResultGrid.Visibility == Visibility.Visible)
			{
				this.FaceGrid.Visibility = Visibility.Visible;
				this.DataGrid.Visibility = Visibility.Collapsed;
				this.ResultGrid.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Public delegate fields, not events, so an owner can replace handlers as well as add
		/// them. CancelClick follows the cancel button, SendClick carries the built feedback,
		/// PPClick brackets the dialog and CloseHandler follows the result buttons.
		/// </summary>
		public EventHandler CancelClick;
		public delegate void FeedbackSendEventHandler(object sender, FeedbackEventArgs e);
		public FeedbackSendEventHandler SendClick;

		public EventHandler PPClick;

		public EventHandler CloseHandler;
		/// <summary>
		/// Keeps the content box as tall as its grid row each time the control resizes.
		/// </summary>
		private void FeedbackHubControl_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			this.FeedbackQuestionContent.Height = this.FeedbackQuestionContentRow.ActualHeight;
		}

		/// <summary>
		/// Clears the model texts through ResetFeedbackText(true) and attaches the content and type
		/// handlers. Removing each handler before adding it keeps a single subscription if Loaded
		/// is raised more than once; Unloaded detaches them again.
		/// </summary>
		private void FeedbackHubControl_Loaded(object sender, RoutedEventArgs e)
		{
			m_Model.ResetFeedbackText(true);

			FeedbackQuestionContent.TextChanged -= FeedbackQuestionContent_TextChanged;
			FeedbackQuestionContent.TextChanged += FeedbackQuestionContent_TextChanged;

			FeedbackQuestionTypeComboBox.SelectionChanged -= FeedbackQuestionTypeComboBox_SelectionChanged;
			FeedbackQuestionTypeComboBox.SelectionChanged += FeedbackQuestionTypeComboBox_SelectionChanged;

			ThemeDelegator.DoUIThemeChange(1, 1, this, null);
			// Keyboard focus starts on the happy face.
			this.FeedbackHappyButton.Focus();

		}

		private void FeedbackHubControl_Unloaded(object sender, RoutedEventArgs e)
		{
			FeedbackQuestionTypeComboBox.SelectionChanged -= FeedbackQuestionTypeComboBox_SelectionChanged;

			FeedbackQuestionContent.TextChanged -= FeedbackQuestionContent_TextChanged;
		}

		public void SetRoot(UserCenterRootV3 root)
		{
			this.m_Root = root;
		}

		private void UIThemeChanged(int style, int theme)
		{
		}

		/// <summary>
		/// Returns to the face view with both faces drawn unselected, then lets the owner react
		/// through CancelClick; Star and the model state are left unchanged.
		/// </summary>
		private void FeedbackCancelButton_Click(object sender, RoutedEventArgs e)
		{
			this.FaceGrid.Visibility = Visibility.Visible;
			this.DataGrid.Visibility = Visibility.Collapsed;

			this.FeedbackHappyButton.NormalImage = (BitmapImage)this.Resources["FeedbackHappyNormalImage"];
			this.FeedbackHappyButton.HoverImage = (BitmapImage)this.Resources["FeedbackHappyNormalImage120"];
			this.FeedbackHappyButton.PressedImage = (BitmapImage)this.Resources["FeedbackHappySelectImage90"];

			this.FeedbackHappyButton.DisabledImage = (BitmapImage)this.Resources["FeedbackHappyNormalImage"];

			this.FeedbackSadButton.NormalImage = (BitmapImage)this.Resources["FeedbackSadNormalImage"];
			this.FeedbackSadButton.HoverImage = (BitmapImage)this.Resources["FeedbackSadNormalImage120"];
			this.FeedbackSadButton.PressedImage = (BitmapImage)this.Resources["FeedbackSadSelectImage90"];

			this.FeedbackSadButton.DisabledImage = (BitmapImage)this.Resources["FeedbackSadNormalImage"];

			this.CancelClick?.Invoke(sender, e);
		}

		/// <summary>
		/// Builds the feedback object, tells the owner through SendClick, then asks
		/// FeedbackHubManager to create and start the send. The button is disabled first so a
		/// second click cannot start a second send. FeedbackFailHandler enables it again, and
		/// completion at 100 percent goes through Reset.
		/// </summary>
		private async void FeedbackSendButton_Click(object sender, RoutedEventArgs e)
		{
			MetroEventSource.Log.FunctionInAndOut(ClassName, InAndOut.In, "FeedbackSendButton_Click");

			this.FeedbackSendButton.IsEnabled = false;

			// For a happy face, the e-mail, type and text are fixed values rather than user input.
			// The timestamp is UTC, formatted with the en-US culture so its digits and separators
			// do not depend on the user's locale. The rest comes from the model and describes the
			// device and user, including whether S mode is on and whether the profile has a
			// non-blank CusId.
			var fio = new FeedbackHubManager.FeedbackInformationObject(
						(this.Star == FeedbackHubModel.STAR_GOOD ? "Good@feedback.example" : this.FeedbackInfoMailTextBox.Text),
						(this.Star == FeedbackHubModel.STAR_GOOD ? "Good" : m_Model.FeedbackCaseType),
						(this.Star == FeedbackHubModel.STAR_GOOD ? "Good" : m_Model.FeedbackCaseData),
						Star,
						DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", new CultureInfo("en-US")),
						(this.Star == FeedbackHubModel.STAR_BAD), 0, string.Empty,
						"YOUR_FEEDBACK_KEY", m_Model.CurrentDeviceModel, "MyBRIVERIA",
						 m_Model.CurrentUwpVersion,  MiscUtils.GetASCIVersionByRegistry(m_Model.DeviceStatus), m_Model.CurrentDeviceOsVersion,
						  m_Model.CurrentDeviceBiosVersion,
						  m_Model.CurrentBcp47Code,m_Model.SMode == UserCenterPluginModel.IS_IN_S_MODE, (m_Model.UserProfile != null && !string.IsNullOrWhiteSpace(m_Model.UserProfile.Value<string>("CusId"))), m_Model.CurrentDeviceSN);

			var ea = new FeedbackEventArgs(fio);

			// Raised before the manager is called, so subscribers see the object before any
			// sending starts.
			SendClick?.Invoke(sender, ea);

			// Detaching before attaching leaves one subscription of each handler after repeated
			// sends.
			m_FeedbackManager.FeedbackStartHandler -= FeedbackStartHandler;
			m_FeedbackManager.FeedbackStartHandler += FeedbackStartHandler;
			m_FeedbackManager.FeedbackFailHandler -= FeedbackFailHandler;
			m_FeedbackManager.FeedbackFailHandler += FeedbackFailHandler;
			m_FeedbackManager.FeedbackCompleteHandler -= FeedbackCompleteHandler;
			m_FeedbackManager.FeedbackCompleteHandler += FeedbackCompleteHandler;
			m_FeedbackManager.FeedbackSuspendHandler -= FeedbackSuspendHandler;
			m_FeedbackManager.FeedbackSuspendHandler += FeedbackSuspendHandler;

			// StartFeedback gets the id that CreateFeedback returned; the callbacks subscribed
			// above report on that send.
			var id = await m_FeedbackManager.CreateFeedback(fio);
			m_FeedbackManager.StartFeedback(id);

			MetroEventSource.Log.FunctionInAndOut(ClassName, InAndOut.Out, "FeedbackSendButton_Click");
		}

		/// <summary>
		/// Progress callback from the manager; only percent 100 does more than logging. It removes
		/// the id from the model, detaches all four handlers so a later send subscribes again
		/// cleanly, and queues the result view on the application dispatcher at Background
		/// priority, so the UI work runs on the UI thread whichever thread raised the callback.
		/// </summary>
		private void FeedbackCompleteHandler(int id, int percent)
		{

			MetroEventSource.Log.FunctionInner(ClassName, "Sent " + percent.ToString(), "FeedbackCompleteHandler");

			if (percent == 100)
			{
				m_Model.FeedbackIds.Remove(id);
				m_FeedbackManager.FeedbackSuspendHandler -= FeedbackSuspendHandler;
				m_FeedbackManager.FeedbackStartHandler -= FeedbackStartHandler;
				m_FeedbackManager.FeedbackFailHandler -= FeedbackFailHandler;
				m_FeedbackManager.FeedbackCompleteHandler -= FeedbackCompleteHandler;
				Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
				{
					// Star is read when the queued action runs, before it is cleared at the end of
					// this block.
					if (Star == FeedbackHubModel.STAR_GOOD)
					{
						FeedbackResultMessageTextBlock.Text = (string)m_Model.GetDynamicMember("FeedbackHubSendSuccessMessage");
						this.FeedbackGoodRateButton.Visibility = Visibility.Visible;
						this.FeedbackGoodConfirmButton.Visibility = Visibility.Visible;
						this.FeedbackBadConfirmButton.Visibility = Visibility.Collapsed;
						this.FeedbackHappyButton.NormalImage = (BitmapImage)this.Resources["FeedbackHappyNormalImage"];
						this.FeedbackHappyButton.HoverImage = (BitmapImage)this.Resources["FeedbackHappyNormalImage120"];
						this.FeedbackHappyButton.PressedImage = (BitmapImage)this.Resources["FeedbackHappySelectImage90"];

						this.FeedbackHappyButton.DisabledImage = (BitmapImage)this.Resources["FeedbackHappyNormalImage"];

						FeedbackResultTitleTextBlock.Text = (string)m_Model.GetDynamicMember("FeedbackHappyResultTitle");
					}
					else
					{

						FeedbackResultMessageTextBlock.Text = (string)m_Model.GetDynamicMember("FeedbackHubSendSuccessMessage");
						this.FeedbackGoodRateButton.Visibility = Visibility.Collapsed;
						this.FeedbackGoodConfirmButton.Visibility = Visibility.Collapsed;
						this.FeedbackBadConfirmButton.Visibility = Visibility.Visible;
						this.FeedbackSadButton.NormalImage = (BitmapImage)this.Resources["FeedbackSadNormalImage"];
						this.FeedbackSadButton.HoverImage = (BitmapImage)this.Resources["FeedbackSadNormalImage120"];
						this.FeedbackSadButton.PressedImage = (BitmapImage)this.Resources["FeedbackSadSelectImage90"];

						this.FeedbackSadButton.DisabledImage = (BitmapImage)this.Resources["FeedbackSadNormalImage"];

						FeedbackResultTitleTextBlock.Text = (string)m_Model.GetDynamicMember("FeedbackSadResultTitle");
					}

					// The result view replaces the data view. The model star is cleared before
					// Reset, so Reset takes its not-selected branch and leaves send disabled; the
					// mail box is filled from the profile e-mail only if it is empty.
					this.DataGrid.Visibility = Visibility.Collapsed;
					this.ResultGrid.Visibility = Visibility.Visible;
					m_Model.FeedbackStar = FeedbackHubModel.STAR_NOT_SELECTED;
					m_Model.ResetFeedbackText(false);

					this.Reset(m_Model.UserProfileData.EMail);
					this.Star = FeedbackHubModel.STAR_NOT_SELECTED;
				}));
			}
		}

		/// <summary>
		/// Enables send again, synchronously on the UI thread, so the user can retry; id and
		/// message are not read.
		/// </summary>
		private void FeedbackFailHandler(int id, string message)
		{
			Application.Current.Dispatcher.Invoke(() =>
			{
				FeedbackSendButton.IsEnabled = true;
			});
		}

		private void FeedbackSuspendHandler(int id)
		{
		}

		private void FeedbackStartHandler(int id)
		{
		}

		/// <summary>
		/// Typing non-blank text with no face chosen picks the sad face. Send is then worked out
		/// again, and the counter and the model text are updated.
		/// </summary>
		private void FeedbackQuestionContent_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (this.Star == FeedbackHubModel.STAR_NOT_SELECTED)
			{
				if (!string.IsNullOrWhiteSpace(this.FeedbackQuestionContent.Text))
				{
					this.FeedbackSadButton_Click(this.FeedbackSadButton, new RoutedEventArgs());
				}
			}

			FeedbackSendButton.IsEnabled = CheckInput();

			if (string.IsNullOrWhiteSpace(this.FeedbackQuestionContent.Text))
			{
				this.FeedbackContentCount.Text = "0/1000";
			}
			else
			{
				this.FeedbackContentCount.Text = this.FeedbackQuestionContent.Text.Length.ToString() + "/1000";
				m_Model.FeedbackCaseData = this.FeedbackQuestionContent.Text;

			}
		}

		/// <summary>
		/// Decides from Star and model values whether send is allowed. Happy always passes. Sad
		/// needs a real type (not the placeholder and not blank), a non-blank e-mail that matches
		/// EMAIL_REG_EX, non-blank content and the model's check flag; for example, everything
		/// filled in but the box unchecked returns false. No face, or any other star value, returns
		/// false.
		/// </summary>
		private bool CheckInput()
		{
			if (this.Star == FeedbackHubModel.STAR_NOT_SELECTED)
			{
				return false;
			}
			else if (this.Star == FeedbackHubModel.STAR_BAD)
			{
				// The e-mail and check flag are read from the model, not the controls, so their
				// handlers must store them before calling this.
				return (
					m_Model.FeedbackCaseType != QUESTION_TYPE_NOT_SELECTED &&
					!string.IsNullOrWhiteSpace(m_Model.FeedbackCaseType) &&
					!string.IsNullOrWhiteSpace(m_Model.FeedbackDeviceInfoEmail) &&
					System.Text.RegularExpressions.Regex.IsMatch(m_Model.FeedbackDeviceInfoEmail, EMAIL_REG_EX) &&
					!string.IsNullOrWhiteSpace(this.FeedbackQuestionContent.Text) && m_Model.FeedbackPPChecked
					);
			}
			else if (this.Star == FeedbackHubModel.STAR_GOOD)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// The link type adds its own hint on a second line under the general one; any other type,
		/// including null, shows only the general hint.
		/// </summary>
		private void _RefreshContentHint(string caseType)
		{
			if (caseType == CASE_TYPE_LINK)
			{
				FeedbackQuestionContent.PlaceholderText = (string)m_Model.GetDynamicMember("FeedbackHubQuestionContentPlaceholderGeneral") + "\n" + (string)m_Model.GetDynamicMember("FeedbackHubQuestionContentPlaceholderLink");
			}
			else
			{
				FeedbackQuestionContent.PlaceholderText = (string)m_Model.GetDynamicMember("FeedbackHubQuestionContentPlaceholderGeneral");
			}

		}

		/// <summary>
		/// Choosing any entry after the placeholder while no face is chosen picks sad. A null
		/// SelectedItem leaves the model type unchanged, but the hint is still refreshed from it.
		/// </summary>
		private void FeedbackQuestionTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (this.Star == FeedbackHubModel.STAR_NOT_SELECTED)
			{
				if (FeedbackQuestionTypeComboBox.SelectedIndex > 0)
				{
					this.FeedbackSadButton_Click(this.FeedbackSadButton, new RoutedEventArgs());
				}
			}

			var selectItem = (FeedbackProblemItem)FeedbackQuestionTypeComboBox.SelectedItem;
			if (selectItem != null)
			{
				m_Model.FeedbackCaseType = selectItem.TypeString;
				FeedbackSendButton.IsEnabled = CheckInput();
			}

			_RefreshContentHint(m_Model.FeedbackCaseType);
		}

		/// <summary>
		/// Overload taking EventArgs, called from Reset. Unlike the routed overload, it sets only
		/// the normal images, and it hides the mail box and case grid with Hidden, so they keep
		/// their layout space. FaceGrid and DataGrid stay as they are.
		/// </summary>
		private void FeedbackHappyButton_Click(object sender, EventArgs e)
		{

			this.Star = FeedbackHubModel.STAR_GOOD;
			m_Model.FeedbackStar = this.Star;
			// Happy needs no further input, so send is enabled without calling CheckInput.
			FeedbackSendButton.IsEnabled = true;
			this.FeedbackHappyButton.NormalImage = (BitmapImage)this.Resources["FeedbackHappySelectImage"];

			this.FeedbackSadButton.NormalImage = (BitmapImage)this.Resources["FeedbackSadNormalImage"];
			this.FeedbackCaseDataGrid.Visibility = Visibility.Hidden;
			this.FeedbackInfoMailTextBox.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// Selects the sad face: stores it in Star and the model, works out send, draws sad as
		/// selected and happy as unselected, shows the inputs and moves from FaceGrid to DataGrid.
		/// Other handlers call it to pick sad implicitly.
		/// </summary>
		private void FeedbackSadButton_Click(object sender, RoutedEventArgs e)
		{
			this.Star = FeedbackHubModel.STAR_BAD;
			m_Model.FeedbackStar = this.Star;
			// Runs after Star is set, so CheckInput applies the sad rules.
			FeedbackSendButton.IsEnabled = CheckInput();
			this.FeedbackHappyButton.NormalImage = (BitmapImage)this.Resources["FeedbackHappyNormalImage"];
			this.FeedbackHappyButton.HoverImage = (BitmapImage)this.Resources["FeedbackHappyNormalImage120"];
			this.FeedbackHappyButton.PressedImage = (BitmapImage)this.Resources["FeedbackHappySelectImage90"];

			this.FeedbackHappyButton.DisabledImage = (BitmapImage)this.Resources["FeedbackHappyNormalImage"];

			this.FeedbackSadButton.NormalImage = (BitmapImage)this.Resources["FeedbackSadSelectImage"];
			this.FeedbackSadButton.HoverImage = (BitmapImage)this.Resources["FeedbackSadSelectImage120"];
			this.FeedbackSadButton.PressedImage = (BitmapImage)this.Resources["FeedbackSadSelectImage90"];

			this.FeedbackSadButton.DisabledImage = (BitmapImage)this.Resources["FeedbackSadSelectImage"];

			this.FeedbackCaseDataGrid.Visibility = Visibility.Visible;
			this.FeedbackInfoMailTextBox.Visibility = Visibility.Visible;

			this.FeedbackSadButton.NormalForeground = this.FaceStringWhiteForeground;
			this.FeedbackHappyButton.NormalForeground = this.FaceStringNormalForeground;

			this.FaceGrid.Visibility = Visibility.Collapsed;
			this.DataGrid.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// CheckInput reads the e-mail from the model, so the text is copied there before send is
		/// worked out again.
		/// </summary>
		private void FeedbackInfoMailTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{

			m_Model.FeedbackDeviceInfoEmail = this.FeedbackInfoMailTextBox.Text;
			FeedbackSendButton.IsEnabled = CheckInput();
		}

		/// <summary>
		/// Shows a one-button message dialog, owned by and centred on the main window. PPClick is
		/// raised with true before and false after. The root's loading overlay is switched to its
		/// message-box style while the dialog is open; ShowDialog blocks until the dialog closes,
		/// so the hide call runs afterwards.
		/// </summary>
		private void HyperlinkButton_Click(object sender, RoutedEventArgs e)
		{
			PPClick?.Invoke(this, new FeedbackPPEventArgs(true));
			var dialog = MessageDialogCreator.Create1BtnDialog(m_ThemeDelegator, (string)m_Model.GetDynamicMember("FeedbackPPMessage"),
			(string)m_Model.GetDynamicMember("PostiveButtonContent"), string.Empty, null);
			dialog.Owner = Application.Current.MainWindow;
			dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			// m_Root must already have been set through SetRoot.
			m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.NEXT_MSG_BOX, string.Empty);
			dialog.ShowDialog();
			m_Root.EventAppLoadingPageShowForChild((int)EA.LOADING_PAGE_STYLE.HIDE, string.Empty);

			PPClick?.Invoke(this, new FeedbackPPEventArgs(false));

		}

		/// <summary>
		/// Checking the FeedbackPP box with no face chosen picks sad; the flag then goes into the
		/// model for CheckInput.
		/// </summary>
		private void FeedbackPP_Checked(object sender, RoutedEventArgs e)
		{
			if (this.Star == FeedbackHubModel.STAR_NOT_SELECTED)
			{
				this.FeedbackSadButton_Click(this.FeedbackSadButton, new RoutedEventArgs());
			}
			m_Model.FeedbackPPChecked = true;
			FeedbackSendButton.IsEnabled = CheckInput();
		}

		/// <summary>
		/// With the flag cleared, CheckInput fails on the sad path, so send stays disabled there.
		/// </summary>
		private void FeedbackPP_Unchecked(object sender, RoutedEventArgs e)
		{
			m_Model.FeedbackPPChecked = false;
			FeedbackSendButton.IsEnabled = CheckInput();
		}


		/// <summary>
		/// Reads the box state after a key is released, treating a null IsChecked as false. When
		/// the box is unchecked, send is disabled directly without calling CheckInput.
		/// </summary>
		private void FeedbackPP_KeyUp(object sender, KeyEventArgs e)
		{
			m_Model.FeedbackPPChecked = this.FeedbackPP.IsChecked.HasValue ? this.FeedbackPP.IsChecked.Value : false;
			if (this.Star == FeedbackHubModel.STAR_NOT_SELECTED)
			{
				this.FeedbackSadButton_Click(this.FeedbackSadButton, new RoutedEventArgs());
			}
			if (m_Model.FeedbackPPChecked)
			{
				FeedbackSendButton.IsEnabled = CheckInput();
			}
			else
			{
				FeedbackSendButton.IsEnabled = false;
			}
		}

		/// <summary>
		/// Routed overload, raised by the happy button itself. It selects happy with the full set
		/// of selected images, collapses the mail box and case grid, highlights the happy label and
		/// moves from FaceGrid to DataGrid.
		/// </summary>
		private void FeedbackHappyButton_Click(object sender, RoutedEventArgs e)
		{
			this.Star = FeedbackHubModel.STAR_GOOD;
			m_Model.FeedbackStar = this.Star;
			FeedbackSendButton.IsEnabled = true;
			this.FeedbackHappyButton.NormalImage = (BitmapImage)this.Resources["FeedbackHappySelectImage"];
			this.FeedbackHappyButton.HoverImage = (BitmapImage)this.Resources["FeedbackHappySelectImage120"];
			this.FeedbackHappyButton.PressedImage = (BitmapImage)this.Resources["FeedbackHappySelectImage90"];

			this.FeedbackHappyButton.DisabledImage = (BitmapImage)this.Resources["FeedbackHappySelectImage"];

			this.FeedbackSadButton.NormalImage = (BitmapImage)this.Resources["FeedbackSadNormalImage"];
			this.FeedbackSadButton.HoverImage = (BitmapImage)this.Resources["FeedbackSadNormalImage120"];
			this.FeedbackSadButton.PressedImage = (BitmapImage)this.Resources["FeedbackSadSelectImage90"];

			this.FeedbackSadButton.DisabledImage = (BitmapImage)this.Resources["FeedbackSadNormalImage"];

			this.FeedbackCaseDataGrid.Visibility = Visibility.Collapsed;
			this.FeedbackInfoMailTextBox.Visibility = Visibility.Collapsed;

			this.FeedbackHappyButton.NormalForeground = this.FaceStringWhiteForeground;
			this.FeedbackSadButton.NormalForeground = this.FaceStringNormalForeground;

			this.FaceGrid.Visibility = Visibility.Collapsed;
			this.DataGrid.Visibility = Visibility.Visible;

		}

		/// <summary>
		/// Opens the store review page through the shell, lets the owner close the panel through
		/// CloseHandler, then returns the panel to the face view.
		/// </summary>
		private void FeedbackGoodRateButton_Click(object sender, RoutedEventArgs e)
		{
			System.Diagnostics.Process.Start("ms-windows-store://review/?ProductId=YOUR_STORE_PRODUCT_ID");
			CloseHandler?.Invoke(this, new EventArgs());
			Application.Current.Dispatcher.Invoke(() =>
			{
				this.FaceGrid.Visibility = Visibility.Visible;
				this.DataGrid.Visibility = Visibility.Collapsed;
				this.ResultGrid.Visibility = Visibility.Collapsed;
			}
			);
		}

		/// <summary>
		/// Closes through CloseHandler and returns to the face view, like the rate button but
		/// without opening the store.
		/// </summary>
		private void FeedbackGoodConfirmButton_Click(object sender, RoutedEventArgs e)
		{
			CloseHandler?.Invoke(this, new EventArgs());
			Application.Current.Dispatcher.Invoke(() =>
			{
				this.FaceGrid.Visibility = Visibility.Visible;
				this.DataGrid.Visibility = Visibility.Collapsed;
				this.ResultGrid.Visibility = Visibility.Collapsed;
			}
			);
		}

		/// <summary>
		/// Result button for sad feedback; closes through CloseHandler and returns to the face view
		/// in the same way.
		/// </summary>
		private void FeedbackBadConfirmButton_Click(object sender, RoutedEventArgs e)
		{
			CloseHandler?.Invoke(this, new EventArgs());
			Application.Current.Dispatcher.Invoke(() =>
			{
				this.FaceGrid.Visibility = Visibility.Visible;
				this.DataGrid.Visibility = Visibility.Collapsed;
				this.ResultGrid.Visibility = Visibility.Collapsed;
			}
			);
		}
	}
}
