/*
 * Implements a birthday picker whose big button shows a committed year, month and day, and whose
 * popup holds three scrolling wheels built from padded item lists. Opening the popup copies the
 * committed Original* fields into the Selected* dependency properties and builds the lists in
 * InitList. While the popup is open, each wheel's ScrollChanged handler writes the num of the item
 * in its centre row into the matching Selected* value; the arrow, click and keyboard-focus
 * handlers only move a wheel toward an item. Scrolling the month wheel rebuilds the day list.
 * Confirming formats the Selected* values into the button text and commits them to the Original*
 * fields, while cancelling or closing discards them, and every close empties the lists until the
 * next open.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace UserCenter
{
    public partial class BriveriaDatePicker : UserControl
    {
        /// <summary>
        /// Source name passed to every log call made by this control.
        /// </summary>
        const string ClassName = "BriveriaDatePicker";
        /// <summary>
        /// Matches the 44-unit row and arrow height set in the XAML; 308 / 44 = 7 rows fill each
        /// list box.
        /// </summary>
        const int ITEM_HEIGHT = 44;   // SINGLE_ITEM_HEIGHT
        /// <summary>
        /// With seven visible rows the centre row is the fourth, so three blank rows before and
        /// after the data let the first and last real items reach the centre. The list boxes scroll
        /// by item, so a vertical offset is the index of the top row and the centred item is
        /// list[offset + EMPTY_ITEM_NUMBER].
        /// </summary>
        const int EMPTY_ITEM_NUMBER = 3;   // The number of empty items above and below the data items.
        /// <summary>
        /// The year list runs from the current year minus this many up to the current year, 101
        /// entries. The value is also the base of the negative nums given to blank rows in all
        /// three lists: leading rows get -100, -99 and -98, trailing rows -101, -102 and -103, so
        /// every row has a distinct num for the FindIndex lookups.
        /// </summary>
        const int YEAR_NUMBER_DISPLAY = 100;   // The number of item displaying older & younger years recently for each side. 

        #region Dependency Properties
        /// <summary>
        /// Accessible name of the big button, bound to AutomationProperties.Name of
        /// PART_PopupButton; the next two supply the captions of the confirm and cancel buttons.
        /// </summary>
        public static readonly DependencyProperty BigButtonNameProperty = DependencyProperty.Register("BigButtonName", typeof(string), typeof(BriveriaDatePicker), new PropertyMetadata(""));
        public static readonly DependencyProperty YesButtonNameProperty = DependencyProperty.Register("YesButtonName", typeof(string), typeof(BriveriaDatePicker), new PropertyMetadata(""));
        public static readonly DependencyProperty NoButtonNameProperty = DependencyProperty.Register("NoButtonName", typeof(string), typeof(BriveriaDatePicker), new PropertyMetadata(""));
        #endregion

        #region Value Properties
        /// <summary>
        /// Text for the three parts of the big button, written only by _RefreshPopupButtonString in
        /// the culture named by cultureInfoName.
        /// </summary>
        public static DependencyProperty SelectedYearStringProperty = DependencyProperty.Register("SelectedYearString", typeof(string), typeof(BriveriaDatePicker), new PropertyMetadata(""));
        /// <summary>
        /// SelectedYear, SelectedMonth and SelectedDate hold the pending values edited inside the
        /// popup; their defaults are replaced as soon as the popup opens.
        /// </summary>
        public static DependencyProperty SelectedYearProperty = DependencyProperty.Register("SelectedYear", typeof(Int32), typeof(BriveriaDatePicker), new PropertyMetadata(1970));
        public static DependencyProperty SelectedMonthStringProperty = DependencyProperty.Register("SelectedMonthString", typeof(string), typeof(BriveriaDatePicker), new PropertyMetadata(""));
        public static DependencyProperty SelectedMonthProperty = DependencyProperty.Register("SelectedMonth", typeof(Int32), typeof(BriveriaDatePicker), new PropertyMetadata(1));
        public static DependencyProperty SelectedDateStringProperty = DependencyProperty.Register("SelectedDateString", typeof(string), typeof(BriveriaDatePicker), new PropertyMetadata(""));
        public static DependencyProperty SelectedDateProperty = DependencyProperty.Register("SelectedDate", typeof(Int32), typeof(BriveriaDatePicker), new PropertyMetadata(1));

        /// <summary>
        /// Written by the SelectedDateValue setter; the CLR getter never reads it.
        /// </summary>
        public static DependencyProperty SelectedDateValueProperty = DependencyProperty.Register("SelectedDateValue", typeof(DateTime), typeof(BriveriaDatePicker), new PropertyMetadata(DateTime.Today));
        #endregion


        #region Color Properties
        /// <summary>
        /// Brush for the band behind the centre row, the row whose num each wheel reports; the
        /// brushes below colour the buttons and the item hover state through bindings in the XAML.
        /// </summary>
        public static DependencyProperty BlueBeltColorProperty = DependencyProperty.Register("BlueBeltColor", typeof(SolidColorBrush), typeof(BriveriaDatePicker), new PropertyMetadata(
            new SolidColorBrush(Color.FromRgb(0x88, 0x88, 0xFF))));

        public static DependencyProperty YesNoButtonBackgroundNormalColorProperty = DependencyProperty.Register("YesNoButtonBackgroundNormalColor", typeof(SolidColorBrush), typeof(BriveriaDatePicker), new PropertyMetadata(
            new SolidColorBrush(Color.FromRgb(0xCC, 0xCC, 0xCC))));

        public static DependencyProperty YesNoButtonBackgroundHoverColorProperty = DependencyProperty.Register("YesNoButtonBackgroundHoverColor", typeof(SolidColorBrush), typeof(BriveriaDatePicker), new PropertyMetadata(
            new SolidColorBrush(Color.FromRgb(0x88, 0x88, 0x88))));

        public static DependencyProperty ItemHoverBackgroundColorProperty = DependencyProperty.Register("ItemHoverBackgroundColor", typeof(SolidColorBrush), typeof(BriveriaDatePicker), new PropertyMetadata(
            new SolidColorBrush(Color.FromArgb(0x88, 0x88, 0x88, 0x88))));

        public static DependencyProperty UpDownButtonBackgroundNormalColorProperty = DependencyProperty.Register("UpDownButtonBackgroundNormalColor", typeof(SolidColorBrush), typeof(BriveriaDatePicker), new PropertyMetadata(
            new SolidColorBrush(Color.FromRgb(0xCC, 0xCC, 0xCC))));

        public static DependencyProperty UpDownButtonBackgroundHoverColorProperty = DependencyProperty.Register("UpDownButtonBackgroundHoverColor", typeof(SolidColorBrush), typeof(BriveriaDatePicker), new PropertyMetadata(
            new SolidColorBrush(Color.FromRgb(0x88, 0x88, 0x88))));
        #endregion

        public BriveriaDatePicker()
        {
            // Field initializers, including cultureInfoName, have already run, so the button text
            // below is formatted in the current culture.
            InitializeComponent();

            // Starts with today's date as the committed value.
            DateTime now = DateTime.Now;
            this.OriginalSelectedYear = now.Year;
            this.OriginalSelectedMonth = now.Month;
            this.OriginalSelectedDate = now.Day;

            _RefreshPopupButtonString(this.OriginalSelectedYear, this.OriginalSelectedMonth, this.OriginalSelectedDate);
        }

        public BriveriaDatePicker(DateTime dt)
        {
            InitializeComponent();

            // Only the date parts are kept; the time of day is dropped.
            this.OriginalSelectedYear = dt.Year;
            this.OriginalSelectedMonth = dt.Month;
            this.OriginalSelectedDate = dt.Day;

            _RefreshPopupButtonString(this.OriginalSelectedYear, this.OriginalSelectedMonth, this.OriginalSelectedDate);
        }

        public BriveriaDatePicker(int year, int month, int date)
        {
            InitializeComponent();

            // Fallback when the parts do not form a valid date: for month 4 and day 31 the
            // DateTime constructor throws, the exception is logged and the current date is used
            // instead.
            DateTime now = DateTime.Now;

            try
            {
                now = new DateTime(year, month, date);
            }
            catch (Exception ex)
            {
                BriveriaApi.MetroEventSource.Log.FunctionException(ClassName, ex.Message, ex.StackTrace, ".ctor");
            }

            this.OriginalSelectedYear = now.Year;
            this.OriginalSelectedMonth = now.Month;
            this.OriginalSelectedDate = now.Day;

            _RefreshPopupButtonString(this.OriginalSelectedYear, this.OriginalSelectedMonth, this.OriginalSelectedDate);
        }

        public string DateString
        {
            get
            {
                // Formats the committed date with the thread's current culture rather than
                // cultureInfoName, so its language can differ from the button text.
                DateTime date = new DateTime(this.OriginalSelectedYear, this.OriginalSelectedMonth, this.OriginalSelectedDate);
                return date.ToString("yyyy MMMM dd");
            }
        }

        #region Functions For Initializing Lists
        /// <summary>
        /// The committed date. The popup works on the Selected* properties, and only
        /// YesButton_Click copies them back here; every open of the popup starts again from these
        /// values.
        /// </summary>
        public int OriginalSelectedYear;
        public int OriginalSelectedMonth;
        public int OriginalSelectedDate;

        /// <summary>
        /// Last vertical offset each wheel reported through ScrollChanged, i.e. the index of its
        /// top row. The arrow, click and focus handlers use it as the wheel's current position.
        /// </summary>
        int yearVerticalOffset;
        int monthVerticalOffset;
        int dateVerticalOffset;

        /// <summary>
        /// Culture name used for every label and button string; replaced by
        /// RefreshPopupButtonString.
        /// </summary>
        string cultureInfoName = CultureInfo.CurrentCulture.Name;

        /// <summary>
        /// Item sources of the three wheels, rebuilt by InitList on each open and emptied when the
        /// popup closes. These plain lists raise no change notices, so a rebuilt list has to be
        /// assigned to ItemsSource again.
        /// </summary>
        public List<DateSelectorItem> m_YearList = new List<DateSelectorItem>();
        public List<DateSelectorItem> m_MonthList = new List<DateSelectorItem>();
        public List<DateSelectorItem> m_DateList = new List<DateSelectorItem>();

        public string BigButtonName
        {
            get { return (string)GetValue(BigButtonNameProperty); }
            set { SetValue(BigButtonNameProperty, value); }
        }

        public string YesButtonName
        {
            get { return (string)GetValue(YesButtonNameProperty); }
            set { SetValue(YesButtonNameProperty, value); }
        }

        public string NoButtonName
        {
            get { return (string)GetValue(NoButtonNameProperty); }
            set { SetValue(NoButtonNameProperty, value); }
        }

        /// <summary>
        /// Init three lists
        /// </summary>
        private void InitList()
        {
            // Reset the pending values from the committed ones; the day list below needs
            // SelectedYear and SelectedMonth to work out its length.
            this.SelectedYear = this.OriginalSelectedYear;
            this.SelectedMonth = this.OriginalSelectedMonth;
            this.SelectedDate = this.OriginalSelectedDate;

            // The first day of the current year anchors all three lists: years count back from it,
            // months are it plus i months, and day labels are it plus i days, which stay inside a
            // 31-day January, so i = 30 is labelled 31.
            DateTime firstDayOfYear = new DateTime(DateTime.Now.Year, 1, 1);

            m_YearList.Clear();

            // Blank leading rows, num -100, -99 and -98.
            for (int i = 0; i < EMPTY_ITEM_NUMBER; ++i)
            {
                m_YearList.Add(new DateSelectorItem(-1 * (YEAR_NUMBER_DISPLAY - i), ""));
            }

            // i = 0 gives the year a hundred back and i = 100 the current year; after three blank
            // rows, the oldest year sits at index 3 and the current year at index 103 of a
            // 107-item list.
            for (int i = 0; i <= YEAR_NUMBER_DISPLAY; ++i)
            {
                DateTime tmp = firstDayOfYear.AddYears(i - YEAR_NUMBER_DISPLAY);

                m_YearList.Add(new DateSelectorItem(tmp.Year, tmp.ToString("yyyy", new CultureInfo(cultureInfoName))));
            }

            for (int i = 0; i < EMPTY_ITEM_NUMBER; ++i)
            {
                m_YearList.Add(new DateSelectorItem(-1 * (YEAR_NUMBER_DISPLAY + i + 1), ""));
            }

            this.BirthDayYearListBox.ItemsSource = m_YearList;

            // When the committed year lies outside the hundred-year span, the wheel is scrolled to
            // the first real row instead, while SelectedYear keeps the committed value until a
            // scroll event replaces it.
            int yearSelectedIndex = m_YearList.FindIndex(item => item.num == this.SelectedYear);
            if (yearSelectedIndex == -1)
            {
                yearSelectedIndex = EMPTY_ITEM_NUMBER;
            }
            // Uses the offset saved from the last ScrollChanged event, 0 after a close, as the
            // wheel's starting position.
            this.ListBox_ScrollToItemIndex(this.BirthDayYearListBox, m_YearList, this.yearVerticalOffset, yearSelectedIndex);

            m_MonthList.Clear();

            for (int i = 0; i < EMPTY_ITEM_NUMBER; ++i)
            {
                m_MonthList.Add(new DateSelectorItem(-1 * (YEAR_NUMBER_DISPLAY - i), ""));
            }

            // Nums 1 to 12 match DateTime months; the labels are month names in cultureInfoName.
            for (int i = 0; i < 12; ++i)
            {
                m_MonthList.Add(new DateSelectorItem(i + 1, firstDayOfYear.AddMonths(i).ToString("MMMM", new CultureInfo(cultureInfoName))));
            }

            for (int i = 0; i < EMPTY_ITEM_NUMBER; ++i)
            {
                m_MonthList.Add(new DateSelectorItem(-1 * (YEAR_NUMBER_DISPLAY + i + 1), ""));
            }

            this.BirthDayMonthListBox.ItemsSource = m_MonthList;

            int monthSelectedIndex = m_MonthList.FindIndex(item => item.num == this.SelectedMonth);
            if (monthSelectedIndex == -1)
            {
                monthSelectedIndex = EMPTY_ITEM_NUMBER;
            }
            this.ListBox_ScrollToItemIndex(this.BirthDayMonthListBox, m_MonthList, this.monthVerticalOffset, monthSelectedIndex);

            // The day list length depends on the pending year and month, for example 28 or 29 for
            // month 2.
            int days = System.DateTime.DaysInMonth(this.SelectedYear, this.SelectedMonth);

            m_DateList.Clear();

            for (int i = 0; i < EMPTY_ITEM_NUMBER; ++i)
            {
                m_DateList.Add(new DateSelectorItem(-1 * (YEAR_NUMBER_DISPLAY - i), ""));
            }

            for (int i = 0; i < days; ++i)
            {
                m_DateList.Add(new DateSelectorItem(i + 1, firstDayOfYear.AddDays(i).ToString("dd", new CultureInfo(cultureInfoName))));
            }

            for (int i = 0; i < EMPTY_ITEM_NUMBER; ++i)
            {
                m_DateList.Add(new DateSelectorItem(-1 * (YEAR_NUMBER_DISPLAY + i + 1), ""));
            }

            // Keeps the day inside the month: day 31 with a 30-day month becomes 30, and 0 becomes
            // 1. A negative value passes both checks and then matches no row, so the lookup below
            // falls back to index EMPTY_ITEM_NUMBER.
            if (this.SelectedDate > days)
            {
                this.SelectedDate = days;
            }
            else if (this.SelectedDate == 0)
            {
                this.SelectedDate = 1;
            }

            this.BirthDayDateListBox.ItemsSource = m_DateList;

            int dateSelectedIndex = m_DateList.FindIndex(item => item.num == this.SelectedDate);
            if (dateSelectedIndex == -1)
            {
                dateSelectedIndex = EMPTY_ITEM_NUMBER;
            }
            this.ListBox_ScrollToItemIndex(this.BirthDayDateListBox, m_DateList, this.dateVerticalOffset, dateSelectedIndex);
        }
        #endregion

        #region Selected Values
        public string SelectedYearString
        {
            get { return (string)GetValue(SelectedYearStringProperty); }
            set { SetValue(SelectedYearStringProperty, value); }
        }

        public Int32 SelectedYear
        {
            get { return (Int32)GetValue(SelectedYearProperty); }
            set { SetValue(SelectedYearProperty, value); }
        }

        public string SelectedMonthString
        {
            get { return (string)GetValue(SelectedMonthStringProperty); }
            set { SetValue(SelectedMonthStringProperty, value); }
        }

        public Int32 SelectedMonth
        {
            get { return (Int32)GetValue(SelectedMonthProperty); }
            set { SetValue(SelectedMonthProperty, value); }
        }
        public string SelectedDateString
        {
            get { return (string)GetValue(SelectedDateStringProperty); }
            set { SetValue(SelectedDateStringProperty, value); }
        }

        public Int32 SelectedDate
        {
            get { return (Int32)GetValue(SelectedDateProperty); }
            set { SetValue(SelectedDateProperty, value); }
        }

        public System.DateTime SelectedDateValue
        {
            get {
                // Reads the committed fields, not SelectedDateValueProperty, so the value reflects
                // only confirmed choices.
                return new DateTime(this.OriginalSelectedYear, this.OriginalSelectedMonth, this.OriginalSelectedDate);
            }
            set
            {
                // WPF bindings and SetValue calls on SelectedDateValueProperty bypass this setter
                // and never reach the Original* fields. The button keeps its old text until
                // _RefreshPopupButtonString runs, for example through RefreshPopupButtonString or
                // a confirm.
                SetValue(SelectedDateValueProperty, value);

                this.OriginalSelectedYear = value.Year;
                this.OriginalSelectedMonth = value.Month;
                this.OriginalSelectedDate = value.Day;
            }
        }
        #endregion

        #region Color Brushes
        public SolidColorBrush BlueBeltColor
        {
            get { return (SolidColorBrush)GetValue(BlueBeltColorProperty); }
            set { SetValue(BlueBeltColorProperty, value); }
        }

        public SolidColorBrush YesNoButtonBackgroundNormalColor
        {
            get { return (SolidColorBrush)GetValue(YesNoButtonBackgroundNormalColorProperty); }
            set { SetValue(YesNoButtonBackgroundNormalColorProperty, value); }
        }

        public SolidColorBrush YesNoButtonBackgroundHoverColor
        {
            get { return (SolidColorBrush)GetValue(YesNoButtonBackgroundHoverColorProperty); }
            set { SetValue(YesNoButtonBackgroundHoverColorProperty, value); }
        }

        public SolidColorBrush ItemHoverBackgroundColor
        {
            get { return (SolidColorBrush)GetValue(ItemHoverBackgroundColorProperty); }
            set { SetValue(ItemHoverBackgroundColorProperty, value); }
        }

        public SolidColorBrush UpDownButtonBackgroundNormalColor
        {
            get { return (SolidColorBrush)GetValue(UpDownButtonBackgroundNormalColorProperty); }
            set { SetValue(UpDownButtonBackgroundNormalColorProperty, value); }
        }

        public SolidColorBrush UpDownButtonBackgroundHoverColor
        {
            get { return (SolidColorBrush)GetValue(UpDownButtonBackgroundHoverColorProperty); }
            set { SetValue(UpDownButtonBackgroundHoverColorProperty, value); }
        }
        #endregion

        #region Popup Related functions

        private void PART_PopupButton_Click(object sender, RoutedEventArgs e)
        {
            // Any pending values left by an earlier close without confirming are replaced here by
            // the committed ones.
            this.SelectedYear = this.OriginalSelectedYear;
            this.SelectedMonth = this.OriginalSelectedMonth;
            this.SelectedDate = this.OriginalSelectedDate;

            // The lists must exist before the popup opens, because the scroll handlers only act
            // while IsOpen is true and read these lists.
            this.InitList();

            this.PART_Popup.IsOpen = true;
            this.PopupGroupControl.Focus();
        }

        public void RefreshPopupButtonString(string bcp47code)
        {
            // Every later formatting uses this name, including the list labels built on the next
            // open; the pending Selected* values are left alone.
            this.cultureInfoName = bcp47code;

            _RefreshPopupButtonString(this.OriginalSelectedYear, this.OriginalSelectedMonth, this.OriginalSelectedDate);
        }

        /// <summary>
        /// Builds a DateTime from the parts and formats each part into its own button string; an
        /// impossible combination makes the constructor throw before any string changes.
        /// </summary>
        private void _RefreshPopupButtonString(int year, int month, int date)
        {
            // refresh button string of PopupButton
            DateTime dateValue = new DateTime(year, month, date);
            CultureInfo culture = new CultureInfo(this.cultureInfoName);
            this.SelectedYearString = dateValue.ToString("yyyy", culture);
            this.SelectedMonthString = dateValue.ToString("MMMM", culture);
            this.SelectedDateString = dateValue.ToString("dd", culture);
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            // The popup is closed before committing; the values read below come from the Selected*
            // properties, not from the lists that PART_Popup_Closed empties.
            this.PART_Popup.IsOpen = false;
            try
            {
                // Formatting runs before the Original* fields are copied, so when the pending
                // parts do not form a valid date, such as a blank row's negative num, the
                // constructor throws, the catch logs it and the committed date stays as it was.
                this._RefreshPopupButtonString(this.SelectedYear, this.SelectedMonth, this.SelectedDate);
                this.OriginalSelectedYear = this.SelectedYear;
                this.OriginalSelectedMonth = this.SelectedMonth;
                this.OriginalSelectedDate = this.SelectedDate;
            }
            catch (Exception ex)
            {
                BriveriaApi.MetroEventSource.Log.FunctionException(ClassName, ex.Message, ex.StackTrace, "YesButton_Click");
            }
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            // Discards the pending values by copying the committed ones back; the button text is
            // not touched because it still shows the committed date.
            this.PART_Popup.IsOpen = false;

            this.SelectedYear = this.OriginalSelectedYear;
            this.SelectedMonth = this.OriginalSelectedMonth;
            this.SelectedDate = this.OriginalSelectedDate;
        }

        /// <summary>
        /// Scroll up to comfirm the default value.
        /// If listBox exceeds its maximum offset, do nothing.
        /// Else automatically set the defaultSelectedValue.
        /// </summary>
        /// <param name="listBox">ListBox object of which needs mor info.</param>
        /// <param name="list">List object of the ListBox that supplies source data.</param>
        /// <param name="offset">Current offset of the listBox.</param>
        /// <param name="defaultSelectedValue">The value that shall be selected after the scrolling.</param>
        /// <returns>Value of the num of Selected item.</returns>
        private Int32 _UpArraw_Click(System.Windows.Controls.ListBox listBox, List<DateSelectorItem> list, Int32 offset, Int32 defaultSelectedValue)
        {
            // At offset 0 the blank rows already fill the top and the first real item is centred,
            // so the current value is returned unchanged.
            if (offset > 0)
            {
                // list[offset - 1] is the row just above the view; bringing it in moves the wheel
                // up one row. The returned num belongs to the row that is then centred, index
                // offset - 1 + EMPTY_ITEM_NUMBER, so offset 10 returns list[12].num. The
                // ScrollChanged event that follows sets the value again from the offset the list
                // box reports.
                listBox.ScrollIntoView(list[offset - 1]);
                return list[offset + EMPTY_ITEM_NUMBER - 1].num;
            }

            return defaultSelectedValue;
        }

        /// <summary>
        /// Scroll down to comfirm the default value.
        /// If listBox exceeds its maximum offset, do nothing.
        /// Else automatically set the defaultSelectedValue.
        /// </summary>
        /// <param name="listBox">ListBox object of which needs mor info.</param>
        /// <param name="list">List object of the ListBox that supplies source data.</param>
        /// <param name="offset">Current offset of the listBox.</param>
        /// <param name="defaultSelectedValue">The value that shall be selected after the scrolling.</param>
        /// <returns>Value of the num of Selected item.</returns>
        private Int32 _DownArraw_Click(System.Windows.Controls.ListBox listBox, List<DateSelectorItem> list, Int32 offset, Int32 defaultSelectedValue)
        {
            // The largest allowed top-row index is list.Count - 1 - 2 * EMPTY_ITEM_NUMBER, where
            // the last real item is centred; for the 107-item year list that is 100, which centres
            // index 103, the current year. Below that limit the method returns the row one below
            // the current centre, offset + EMPTY_ITEM_NUMBER + 1.
            if (offset < (list.Count - 1 - EMPTY_ITEM_NUMBER * 2))
            {
                // list[offset + 2 * EMPTY_ITEM_NUMBER + 1] is the row just below the view; bringing
                // it in moves the wheel down one row. The value that finally stays is set by the
                // ScrollChanged handler from the real offset.
                listBox.ScrollIntoView(list[offset + EMPTY_ITEM_NUMBER * 2 + 1]);
                return list[offset + EMPTY_ITEM_NUMBER + 1].num;
            }

            return defaultSelectedValue;
        }

        /// <summary>
        /// Suppose the setting of Verticoffset is correct.
        /// If we want to scroll to item number "index" which is not in the view now, we should
        /// Set the offset to "index" - EMPTY_ITEM_NUMBER.
        /// That means setting index to the first item of the list box.
        /// In this way, we can see its content in the middle of the list box.
        /// </summary>
        /// <param name="listBox"></param>
        /// <param name="list"></param>
        /// <param name="currentOffset">Current offset of the listBox</param>
        /// <param name="index">Index that the listBox shal scroll to.</param>
        private void ListBox_ScrollToItemIndex(System.Windows.Controls.ListBox listBox, List<DateSelectorItem> list, Int32 currentOffset, int index)
        {
            // Indexes outside the list are ignored, so callers can pass a computed index without
            // checking it.
            if (index >= 0 && index < list.Count)
            {
                ListBox_ScrollToItem(listBox, list, currentOffset, list[index]);
            }
        }

        /// <summary>
        /// Suppose the setting of Verticoffset is correct.
        /// If we want to scroll to item which is not in the view now, we should
        /// Set the offset to (item.index - EMPTY_ITEM_NUMBER)
        /// That means setting current item to the first item of the list box.
        /// In this way, we can see its content in the middle of the list box.
        /// </summary>
        /// <param name="listBox"></param>
        /// <param name="list"></param>
        /// <param name="offset">Current offset of the listBox</param>
        /// <param name="item">Item that the listBox shal scroll to.</param>
        private void ListBox_ScrollToItem(System.Windows.Controls.ListBox listBox, List<DateSelectorItem> list, Int32 offset, DateSelectorItem item)
        {
            // The lookup is by num, not by reference, so any DateSelectorItem with a matching num
            // works; the distinct negative nums keep blank rows apart.
            int itemIndex = list.FindIndex(enumItem => enumItem.num == item.num);
            // itemIndex - offset is the item's row in the seven-row view, 0 at the top and
            // EMPTY_ITEM_NUMBER at the centre. Items above the view, with a negative row, and
            // items already centred are left alone.
            if (itemIndex != -1 && (itemIndex - offset) >= 0)
            {
                if ((itemIndex - offset) > EMPTY_ITEM_NUMBER)
                {
                    // Row below the centre, including rows past the bottom of the view: the row
                    // EMPTY_ITEM_NUMBER below the item is brought in as the bottom row, which
                    // centres the item.
                    listBox.ScrollIntoView(list[itemIndex + EMPTY_ITEM_NUMBER]);
                }
                else if ((itemIndex - offset) < EMPTY_ITEM_NUMBER)
                {
                    // Row above the centre: list[itemIndex - EMPTY_ITEM_NUMBER] is brought in as
                    // the top row, which centres the item. Callers pass only real items, whose
                    // index is at least EMPTY_ITEM_NUMBER, so the index stays in range. For
                    // example the year clamp at offset 101 asks for index 103, row 2, so index 100
                    // becomes the top row and 103 the centre.
                    listBox.ScrollIntoView(list[itemIndex - EMPTY_ITEM_NUMBER]);
                }
            }
        }
        /// <summary>
        /// Scroll changed event of a listBox
        /// Set the correct offset, after that we can get the centered item num that shall be selected.
        /// In the end we judge whether the offset exceeds the distance that we prefer.
        /// If it does, we force the right offset.
        /// </summary>
        /// <param name="listBox"></param>
        /// <param name="list"></param>
        /// <param name="requiredOffset">the correct offset acquired from ScrollChanged EventArgs.</param>
        /// <param name="offset">The correct offset returned by this function.</param>
        /// <returns>The centered item num that shall be selected.</returns>
        private Int32 _ListBox_ScrollChanged(System.Windows.Controls.ListBox listBox, List<DateSelectorItem> list, Int32 requiredOffset, out Int32 offset)
        {
            BriveriaApi.MetroEventSource.Log.FunctionInner(ClassName, "=====================Vertical Offset: " + requiredOffset.ToString(), "_ListBox_ScrollChanged");

            // The reported offset goes back into the caller's field through out, so later arrow
            // clicks and item clicks start from the wheel's real position.
            offset = requiredOffset;

            // Returns the num of the centre row: offset 0 of the year list gives list[3], the year
            // a hundred back. When the centre would fall past the end, as with an empty list, 0 is
            // returned; RefreshDateListBox turns a day of 0 into 1 and skips the rebuild while the
            // year or month is not positive.
            if (offset + EMPTY_ITEM_NUMBER < list.Count)
            {
                return list[offset + EMPTY_ITEM_NUMBER].num;
            }

            return 0;
        }
        #endregion

        #region Event Handlers For Each Items

        private void BirthDayYearUpArraw_Click(object sender, RoutedEventArgs e)
        {
            // The arrow result is assigned at once; the ScrollChanged event caused by the scroll
            // then sets SelectedYear again from the real offset.
            this.SelectedYear = _UpArraw_Click(this.BirthDayYearListBox, m_YearList,
                yearVerticalOffset, this.SelectedYear);

        }

        private void BirthDayYearDownArraw_Click(object sender, RoutedEventArgs e)
        {
            this.SelectedYear = _DownArraw_Click(this.BirthDayYearListBox, m_YearList,
                yearVerticalOffset, this.SelectedYear);
        }


        private void BirthDayYearSelector_MouseEnter(object sender, MouseEventArgs e)
        {
            BriveriaApi.MetroEventSource.Log.FunctionInner(ClassName, "Enter", "BirthDayYearSelector_MouseEnter");

            // The arrow buttons start collapsed through UpDownButtonStyle and are shown only while
            // the pointer is over this wheel.
            BirthDayYearUpArraw.Visibility = System.Windows.Visibility.Visible;
            BirthDayYearDownArraw.Visibility = System.Windows.Visibility.Visible;
        }

        private void BirthDayYearSelector_MouseLeave(object sender, MouseEventArgs e)
        {
            BriveriaApi.MetroEventSource.Log.FunctionInner(ClassName, "Leave", "BirthDayYearSelector_MouseLeave");

            BirthDayYearUpArraw.Visibility = System.Windows.Visibility.Collapsed;
            BirthDayYearDownArraw.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void BirthDayYearListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection is only logged; the chosen year comes from the centre row, not from
            // ListBox selection.
            if (BirthDayYearListBox.SelectedIndex != -1)
            {
                BriveriaApi.MetroEventSource.Log.FunctionInner(ClassName, "Select " + m_YearList[BirthDayYearListBox.SelectedIndex].displayText, "BirthDayYearListBox_SelectionChanged");
            }
        }

        private void BirthDayYearListBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            BriveriaApi.MetroEventSource.Log.FunctionInner(ClassName, "=====================Vertical Offset: " + e.VerticalOffset.ToString(), "BirthDayYearListBox_ScrollChanged");

            // Offsets reported while the popup is closed, such as after PART_Popup_Closed empties
            // the list, are ignored.
            if (this.PART_Popup.IsOpen)
            {
                SelectedYear = _ListBox_ScrollChanged(BirthDayYearListBox, m_YearList, (Int32)e.VerticalOffset, out yearVerticalOffset);

                // An offset past Count - 1 - 2 * EMPTY_ITEM_NUMBER centres a blank row, so
                // SelectedYear briefly holds its negative num; the wheel is then pulled back until
                // the last real item is centred, as offset 101 of the 107-item list is pulled back
                // to centre index 103.
                if (yearVerticalOffset > (m_YearList.Count - 1 - EMPTY_ITEM_NUMBER * 2))
                {
                    this.ListBox_ScrollToItemIndex(this.BirthDayYearListBox, m_YearList, this.yearVerticalOffset, m_YearList.Count - 1 - EMPTY_ITEM_NUMBER);
                }
            }
        }

        private void BirthDayYearListBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Finds the ListBoxItem under the pointer and turns the click into a scroll that moves
            // that item toward the centre; blank rows, with num 0 or below, are ignored.
            var item = System.Windows.Controls.ItemsControl.ContainerFromElement(BirthDayYearListBox, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (item != null)
            {
                DateSelectorItem dateSelectorItem = (DateSelectorItem)(item.DataContext);
                if (dateSelectorItem.num > 0)
                {
                    ListBox_ScrollToItem(BirthDayYearListBox, m_YearList, yearVerticalOffset, dateSelectorItem);
                }
            }

            // Always handled, so the ListBox never selects on mouse down and the value comes only
            // from the scroll that follows.
            e.Handled = true;
        }

        private void YearListBoxItem_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Runs when an item gets keyboard focus. Its accessible name is its displayText,
                // which is parsed back to a year; blank rows hold no number, so int.Parse throws
                // and the catch logs it without changing SelectedYear.
                int year = int.Parse((string)((ListBoxItem)sender).GetValue(AutomationProperties.NameProperty));

                SelectedYear = year;

                // When no row has the parsed num, Find returns null and the num access below also
                // lands in the catch, after SelectedYear has already been set.
                DateSelectorItem dateSelectorItem = m_YearList.Find(item => item.num == year);
                if (dateSelectorItem.num > 0)
                {
                    ListBox_ScrollToItem(BirthDayYearListBox, m_YearList, yearVerticalOffset, dateSelectorItem);
                }
            }
            catch (Exception ex)
            {
                BriveriaApi.MetroEventSource.Log.FunctionException(ClassName, ex.Message, ex.StackTrace, "YearListBoxItem_GotFocus");
            }
        }

        private void BirthDayMonthSelector_MouseEnter(object sender, MouseEventArgs e)
        {
            BriveriaApi.MetroEventSource.Log.FunctionInner(ClassName, "Enter", "BirthDayMonthSelector_MouseEnter");

            BirthDayMonthUpArraw.Visibility = System.Windows.Visibility.Visible;
            BirthDayMonthDownArraw.Visibility = System.Windows.Visibility.Visible;
        }

        private void BirthDayMonthSelector_MouseLeave(object sender, MouseEventArgs e)
        {
            BriveriaApi.MetroEventSource.Log.FunctionInner(ClassName, "Leave", "BirthDayMonthSelector_MouseLeave");

            BirthDayMonthUpArraw.Visibility = System.Windows.Visibility.Collapsed;
            BirthDayMonthDownArraw.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Same arrow handling as the year wheel, applied to the month list and its saved offset.
        /// </summary>
        private void BirthDayMonthUpArraw_Click(object sender, RoutedEventArgs e)
        {
            this.SelectedMonth = _UpArraw_Click(this.BirthDayMonthListBox, m_MonthList,
                monthVerticalOffset, this.SelectedMonth);
        }

        private void BirthDayMonthDownArraw_Click(object sender, RoutedEventArgs e)
        {
            this.SelectedMonth = _DownArraw_Click(this.BirthDayMonthListBox, m_MonthList,
                monthVerticalOffset, this.SelectedMonth);
        }

        private void BirthDayMonthListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (BirthDayMonthListBox.SelectedIndex != -1)
            {
                BriveriaApi.MetroEventSource.Log.FunctionInner(ClassName, "Select " + m_MonthList[BirthDayMonthListBox.SelectedIndex].displayText, "BirthDayMonthListBox_SelectionChanged");
            }
        }

        /// <summary>
        /// Rebuilds the day list for the pending year and month. It is called only from the month
        /// wheel's scroll handler, on every scroll event while the popup is open.
        /// </summary>
        private void RefreshDateListBox()
        {
            BriveriaApi.MetroEventSource.Log.FunctionInner(ClassName, "Refresh to " + this.SelectedYear.ToString() + "," + this.SelectedMonth.ToString() + "," + this.SelectedDate.ToString(), "RefreshDateListBox");

            // A centred blank row or an empty month list leaves SelectedYear or SelectedMonth at 0
            // or below, which DaysInMonth would reject, so the rebuild is skipped then.
            if (this.SelectedYear > 0 && this.SelectedMonth > 0)
            {
                // ItemsSource is cleared before the shared list changes; assigning the same List
                // instance again would not count as a change, so clearing it first makes the
                // ListBox regenerate its rows. The saved offset is set to 0 and used as the
                // starting position for the scroll at the end.
                BirthDayDateListBox.ItemsSource = null;
                dateVerticalOffset = 0;

                int days = System.DateTime.DaysInMonth(this.SelectedYear, this.SelectedMonth);

                m_DateList.Clear();

                for (int i = 0; i < EMPTY_ITEM_NUMBER; ++i)
                {
                    m_DateList.Add(new DateSelectorItem(-1 * (YEAR_NUMBER_DISPLAY - i), ""));
                }

                // Labels are taken from the first of the pending month plus i days, so i = 0 shows
                // the first day in two-digit form.
                DateTime firstDayOfMonth = new DateTime(this.SelectedYear, this.SelectedMonth, 1);

                for (int i = 0; i < days; ++i)
                {
                    m_DateList.Add(new DateSelectorItem(i + 1, firstDayOfMonth.AddDays(i).ToString("dd", new CultureInfo(cultureInfoName))));
                }

                for (int i = 0; i < EMPTY_ITEM_NUMBER; ++i)
                {
                    m_DateList.Add(new DateSelectorItem(-1 * (YEAR_NUMBER_DISPLAY + i + 1), ""));
                }

                // Clamps the kept day into the new month, so day 31 becomes 30 after moving to a
                // 30-day month and switching months keeps the day where possible.
                if (this.SelectedDate > days)
                {
                    this.SelectedDate = days;
                }
                else if (this.SelectedDate == 0)
                {
                    this.SelectedDate = 1;
                }

                BirthDayDateListBox.ItemsSource = m_DateList;

                int dateSelectedIndex = m_DateList.FindIndex(item => item.num == this.SelectedDate);
                if (dateSelectedIndex == -1)
                {
                    dateSelectedIndex = EMPTY_ITEM_NUMBER;
                }
                this.ListBox_ScrollToItemIndex(this.BirthDayDateListBox, m_DateList, this.dateVerticalOffset, dateSelectedIndex);
            }
        }

        private void BirthDayMonthListBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            BriveriaApi.MetroEventSource.Log.FunctionInner(ClassName, "=====================Vertical Offset: " + e.VerticalOffset.ToString(), "BirthDayMonthListBox_ScrollChanged");

            if (this.PART_Popup.IsOpen)
            {
                // Takes the centred month before the clamp and the day rebuild, which both read
                // the month list and SelectedMonth.
                this.SelectedMonth = _ListBox_ScrollChanged(BirthDayMonthListBox, m_MonthList, (Int32)e.VerticalOffset, out monthVerticalOffset);

                if (monthVerticalOffset > (m_MonthList.Count - 1 - EMPTY_ITEM_NUMBER * 2))
                {
                    this.ListBox_ScrollToItemIndex(this.BirthDayMonthListBox, m_MonthList, this.monthVerticalOffset, m_MonthList.Count - 1 - EMPTY_ITEM_NUMBER);
                }

                // Every month scroll rebuilds the day list, even when the centred month has not
                // changed.
                RefreshDateListBox();
            }
        }

        private void BirthDayMonthListBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Same click-to-centre handling as the year wheel, applied to the month list.
            var item = System.Windows.Controls.ItemsControl.ContainerFromElement(BirthDayMonthListBox, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (item != null)
            {
                DateSelectorItem dateSelectorItem = (DateSelectorItem)(item.DataContext);
                if (dateSelectorItem.num > 0)
                {
                    ListBox_ScrollToItem(BirthDayMonthListBox, m_MonthList, monthVerticalOffset, dateSelectorItem);
                }
            }

            e.Handled = true;
        }

        private void MonthListBoxItem_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Month rows show names rather than numbers, so the focused row is matched by
                // displayText instead of parsed; blank rows and unmatched names return early.
                string monthstring = (string)((ListBoxItem)sender).GetValue(AutomationProperties.NameProperty);

                if (string.IsNullOrWhiteSpace(monthstring))
                {
                    return;
                }

                DateSelectorItem dateSelectorItem = m_MonthList.Find(item => item.displayText == monthstring);
                if (dateSelectorItem == null)
                {
                    return;
                }

                if (dateSelectorItem.num > 0)
                {
                    this.SelectedMonth = dateSelectorItem.num;

                    ListBox_ScrollToItem(BirthDayMonthListBox, m_MonthList, monthVerticalOffset, dateSelectorItem);
                }
            }
            catch (Exception ex)
            {
                BriveriaApi.MetroEventSource.Log.FunctionException(ClassName, ex.Message, ex.StackTrace, "MonthListBoxItem_GotFocus");
            }
        }

        private void BirthDayDateSelector_MouseEnter(object sender, MouseEventArgs e)
        {
            BriveriaApi.MetroEventSource.Log.FunctionInner(ClassName, "Enter", "BirthDayDateSelector_MouseEnter");

            BirthDayDateUpArraw.Visibility = System.Windows.Visibility.Visible;
            BirthDayDateDownArraw.Visibility = System.Windows.Visibility.Visible;
        }

        private void BirthDayDateSelector_MouseLeave(object sender, MouseEventArgs e)
        {
            BriveriaApi.MetroEventSource.Log.FunctionInner(ClassName, "Leave", "BirthDayDateSelector_MouseLeave");

            BirthDayDateUpArraw.Visibility = System.Windows.Visibility.Collapsed;
            BirthDayDateDownArraw.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void BirthDayDateUpArraw_Click(object sender, RoutedEventArgs e)
        {
            // Same arrow handling as the year wheel, applied to the day list and its saved offset.
            this.SelectedDate = _UpArraw_Click(this.BirthDayDateListBox, m_DateList,
                dateVerticalOffset, this.SelectedDate);
        }

        private void BirthDayDateDownArraw_Click(object sender, RoutedEventArgs e)
        {
            this.SelectedDate = _DownArraw_Click(this.BirthDayDateListBox, m_DateList,
                dateVerticalOffset, this.SelectedDate);
        }

        private void BirthDayDateListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection is only logged; the chosen day comes from the centre row.
            if (BirthDayDateListBox.SelectedIndex != -1)
            {
                BriveriaApi.MetroEventSource.Log.FunctionInner(ClassName, "Select " + m_DateList[BirthDayDateListBox.SelectedIndex].displayText, "BirthDayDateListBox_SelectionChanged");
            }
        }


        private void BirthDayDateListBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Same click-to-centre handling as the year wheel, applied to the day list.
            var item = System.Windows.Controls.ItemsControl.ContainerFromElement(BirthDayDateListBox, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (item != null)
            {
                DateSelectorItem dateSelectorItem = (DateSelectorItem)(item.DataContext);
                if (dateSelectorItem.num > 0)
                {
                    ListBox_ScrollToItem(BirthDayDateListBox, m_DateList, dateVerticalOffset, dateSelectorItem);
                }
            }

            e.Handled = true;
        }

        private void BirthDayDateListBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            BriveriaApi.MetroEventSource.Log.FunctionInner(ClassName, "=====================Vertical Offset: " + e.VerticalOffset.ToString(), "BirthDayDateListBox_ScrollChanged");

            if (this.PART_Popup.IsOpen)
            {
                // Unlike the month wheel, a day change rebuilds no other list.
                SelectedDate = _ListBox_ScrollChanged(BirthDayDateListBox, m_DateList, (Int32)e.VerticalOffset, out dateVerticalOffset);

                if (dateVerticalOffset > (m_DateList.Count - 1 - EMPTY_ITEM_NUMBER * 2))
                {
                    this.ListBox_ScrollToItemIndex(this.BirthDayDateListBox, m_DateList, this.dateVerticalOffset, m_DateList.Count - 1 - EMPTY_ITEM_NUMBER);
                }

            }
        }

        private void DateListBoxItem_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Day labels are two-digit numbers, so a label like 05 parses to 5; blank rows
                // fail to parse and end in the catch.
                int date = int.Parse((string)((ListBoxItem)sender).GetValue(AutomationProperties.NameProperty));

                SelectedDate = date;


                // When no row has the parsed num, Find returns null and the num access below lands
                // in the catch, after SelectedDate has already been set.
                DateSelectorItem dateSelectorItem = m_DateList.Find(item => item.num == date);
                if (dateSelectorItem.num > 0)
                {
                    ListBox_ScrollToItem(BirthDayDateListBox, m_DateList, dateVerticalOffset, dateSelectorItem);
                }
            }
            catch (Exception ex)
            {
                BriveriaApi.MetroEventSource.Log.FunctionException(ClassName, ex.Message, ex.StackTrace, "DateListBoxItem_GotFocus");
            }
        }


        private void ContentBorder_MouseEnter(object sender, MouseEventArgs e)
        {

        }

        private void ContentBorder_MouseLeave(object sender, MouseEventArgs e)
        {

        }


        #endregion

        private void PART_Popup_Closed(object sender, EventArgs e)
        {
            // Runs however the popup closes, including a click outside it since StaysOpen is
            // false; then the pending values are not committed, and the next open overwrites them.
            // The lists are released here, rebuilt by InitList on the next open, and focus returns
            // to the big button. Emptied wheels are back at the top, and the scroll events that
            // say so are ignored while closed, so the saved offsets are set to 0 here.
            BirthDayYearListBox.ItemsSource = null;
            BirthDayMonthListBox.ItemsSource = null;
            BirthDayDateListBox.ItemsSource = null;
            yearVerticalOffset = 0;
            monthVerticalOffset = 0;
            dateVerticalOffset = 0;

            m_YearList.Clear();
            m_MonthList.Clear();
            m_DateList.Clear();

            this.PART_PopupButton.Focus();
        }
    }
}
