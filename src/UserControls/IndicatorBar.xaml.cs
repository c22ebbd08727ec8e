/*
 * Draws a row of radio-button dots, one per banner slot, and turns checking a dot into a
 * selection-changed event. Setting IndicatorCount rebuilds the dots. CheckIndicator checks one
 * dot, and that dot's Checked handler assigns IndicatorSelectedIndex. The setter then checks the
 * new dot, raises IndicatorIndexChangedEvent with the old and new positions, unchecks the old dot,
 * and only then stores the value. The XAML template draws each dot from the bar's size and brush
 * properties. It switches to the focus brush when a dot is checked, and to the larger bordered
 * focus shape while a dot has keyboard focus.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;
using System.Windows.Input;

namespace UserCenter.UserControls
{
    public partial class IndicatorBar : UserControl
    {
        /// <summary>
        /// Starts at -1, meaning no dot is selected; CheckIndicator(-1) returns the bar to that
        /// state.
        /// </summary>
        public static readonly DependencyProperty IndicatorSelectedIndexProperty =
           DependencyProperty.Register("IndicatorSelectedIndex", typeof(int), typeof(IndicatorBar), new PropertyMetadata(-1));

        /// <summary>
        /// Defaults to 4, so the constructor builds four dots before any caller sets the real
        /// count.
        /// </summary>
        public static readonly DependencyProperty IndicatorCountProperty =
            DependencyProperty.Register("IndicatorCount", typeof(int), typeof(IndicatorBar), new PropertyMetadata(4));

        /// <summary>
        /// Width and height of an unfocused dot, bound by the XAML template; IndicatorFocusWidth
        /// and IndicatorFocusHeight replace them while a dot has keyboard focus.
        /// </summary>
        public static readonly DependencyProperty IndicatorWidthProperty =
            DependencyProperty.Register("IndicatorWidth", typeof(int), typeof(IndicatorBar), new PropertyMetadata(17));

        public static readonly DependencyProperty IndicatorHeightProperty =
            DependencyProperty.Register("IndicatorHeight", typeof(int), typeof(IndicatorBar), new PropertyMetadata(3));

        public static readonly DependencyProperty IndicatorCornerRadiusProperty =
            DependencyProperty.Register("IndicatorCornerRadius", typeof(CornerRadius), typeof(IndicatorBar), new PropertyMetadata(new CornerRadius(1d)));

        public static readonly DependencyProperty IndicatorFocusCornerRadiusProperty =
            DependencyProperty.Register("IndicatorFocusCornerRadius", typeof(CornerRadius), typeof(IndicatorBar), new PropertyMetadata(new CornerRadius(3d)));

        public static readonly DependencyProperty IndicatorFocusBorderThicknessProperty =
            DependencyProperty.Register("IndicatorFocusBorderThickness", typeof(Thickness), typeof(IndicatorBar), new PropertyMetadata(new Thickness(1)));

        public static readonly DependencyProperty IndicatorFocusHeightProperty =
            DependencyProperty.Register("IndicatorFocusHeight", typeof(int), typeof(IndicatorBar), new PropertyMetadata(9));


        public static readonly DependencyProperty IndicatorFocusWidthProperty =
            DependencyProperty.Register("IndicatorFocusWidth", typeof(int), typeof(IndicatorBar), new PropertyMetadata(25));



        /// <summary>
        /// Uniform margin applied around every dot through the style, so two neighbours are
        /// separated by twice this value: 8 + 8 = 16 by default.
        /// </summary>
        public static readonly DependencyProperty IndicatorSeparatorMarginProperty =
            DependencyProperty.Register("IndicatorSeparatorMargin", typeof(Thickness), typeof(IndicatorBar), new PropertyMetadata(new Thickness(8d)));

        /// <summary>
        /// Unchecked fill. The IsChecked trigger swaps in IndicatorFocusBrush, and the
        /// keyboard-focus trigger, declared later, takes precedence over both with
        /// IndicatorFocusBackgroundBrush.
        /// </summary>
        public static readonly DependencyProperty IndicatorBrushProperty =
            DependencyProperty.Register("IndicatorBrush", typeof(System.Windows.Media.Brush), typeof(IndicatorBar), new PropertyMetadata(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black)));

        public static readonly DependencyProperty IndicatorFocusBrushProperty =
            DependencyProperty.Register("IndicatorFocusBrush", typeof(System.Windows.Media.Brush), typeof(IndicatorBar), new PropertyMetadata(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White)));

        public static readonly DependencyProperty IndicatorFocusBorderBrushProperty =
            DependencyProperty.Register("IndicatorFocusBorderBrush", typeof(System.Windows.Media.Brush), typeof(IndicatorBar), new PropertyMetadata(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Blue)));

        public static readonly DependencyProperty IndicatorFocusBackgroundBrushProperty =
            DependencyProperty.Register("IndicatorFocusBackgroundBrush", typeof(System.Windows.Media.Brush), typeof(IndicatorBar), new PropertyMetadata(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Blue)));

        /// <summary>
        /// Raised from ChangeSelectedIndex on every assignment of an in-range index, including
        /// re-selecting the current one; never raised for -1 or other out-of-range values.
        /// </summary>
        public event EventHandler<IndicatorIndexEventArgs> IndicatorIndexChangedEvent;

        public IndicatorBar()
        {
            this.InitializeComponent();

            CreateIndicators();
        }

        /// <summary>
        /// Discards the existing dots and creates IndicatorCount new unchecked ones, so any earlier
        /// check is lost while IndicatorSelectedIndex keeps its value. GroupIndex records each
        /// dot's position, and the handlers report it as the selected index. All dots share one
        /// parent panel and no GroupName, so WPF radio grouping unchecks the others when one is
        /// checked.
        /// </summary>
        private void CreateIndicators()
        {
            this.IndicatoreContainer.Children.Clear();

            for (var i = 0; i < IndicatorCount; i++)
            {
                Indicator indicator = new Indicator()
                {
                    Style = (Style)Resources["IndicatorStyle"],
                    Name = "IndicatorBar" + i.ToString(),
                    GroupIndex = i,
                    IsChecked = false
                };
                // Checking a dot, by click or by CheckIndicator, is what feeds
                // IndicatorSelectedIndex.
                indicator.Checked += Indicator_Checked;
                indicator.KeyDown += Indicator_KeyDown;

                this.IndicatoreContainer.Children.Add(indicator);
            }
        }

        /// <summary>
        /// Gives every dot the same accessible name; the indexed overload below names one dot and
        /// ignores out-of-range indexes.
        /// </summary>
        public void SetAutomationName(String name)
        {
            foreach (var indicator in IndicatoreContainer.Children)
            {
                ((Indicator)indicator).SetValue(AutomationProperties.NameProperty, name);
            }
        }
        public void SetAutomationName(int index, String name)
        {
            if (index >= 0 && index < IndicatorCount)
            {
                IndicatoreContainer.Children[index].SetValue(AutomationProperties.NameProperty, name);
            }
        }

        void Indicator_KeyDown(object sender, KeyEventArgs e)
        {
            var ind = sender as Indicator;
            // Checked fires only when a dot goes from unchecked to checked, but Enter always
            // assigns the index. Pressing Enter on the selected dot therefore raises
            // IndicatorIndexChangedEvent again, with equal previous and current values.
            if (ind != null && e.Key == Key.Enter)
            {
                this.IndicatorSelectedIndex = ind.GroupIndex;
            }
        }

        void Indicator_Checked(object sender, RoutedEventArgs e)
        {
            var ind = sender as Indicator;
            if (ind != null)
            {
                this.IndicatorSelectedIndex = ind.GroupIndex;
            }
        }

        /// <summary>
        /// Selects through the dot rather than the property: setting IsChecked fires Checked, which
        /// assigns IndicatorSelectedIndex. Checking a dot that is already checked fires nothing, so
        /// no event is raised. -1 clears the selection directly and unchecks the old dot without
        /// raising the event; other out-of-range values are ignored.
        /// </summary>
        public void CheckIndicator(int index)
        {
            if (index == -1)
            {
                IndicatorSelectedIndex = -1;
                return;
            }
            if (index >= 0 && index < IndicatorCount)
            {
                ((Indicator)IndicatoreContainer.Children[index]).IsChecked = true;
            }
        }

        /// <summary>
        /// Runs before the new value is stored, so IndicatorSelectedIndex still returns the old
        /// index inside IndicatorIndexChangedEvent handlers. Example with 3 dots moving from 1 to
        /// 2: dot 2 is checked, the event carries PreviousIndicatorIndex 1 and IndicatorIndex 2,
        /// then dot 1 is unchecked. With curIndex -1, only the uncheck step runs.
        /// </summary>
        private void ChangeSelectedIndex(int curIndex, int preIndex)
        {
            if (curIndex >= 0 && curIndex < IndicatorCount)
            {
                var curIndicator = (Indicator)IndicatoreContainer.Children[curIndex];
                // When the property is assigned directly rather than through a dot's Checked
                // event, checking the dot fires Checked, which assigns the property again and
                // runs this whole step; this call then has nothing left to do.
                if (curIndicator.IsChecked != true)
                {
                    curIndicator.IsChecked = true;
                    return;
                }
                var ie = new IndicatorIndexEventArgs()
                {
                    // A kept index past the dots of a lowered IndicatorCount counts as none.
                    PreviousIndicatorIndex = (preIndex == -1 || preIndex >= IndicatorCount) ? -1 : ((Indicator)IndicatoreContainer.Children[preIndex]).GroupIndex,
                    IndicatorIndex = curIndicator.GroupIndex
                };

                if (IndicatorIndexChangedEvent != null)
                    IndicatorIndexChangedEvent(this, ie);
            }
            // Skipped when the index is unchanged, so re-selecting a dot leaves it checked.
            if (curIndex != preIndex && preIndex >= 0 && preIndex < IndicatorCount)
            {
                ((Indicator)IndicatoreContainer.Children[preIndex]).IsChecked = false;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        /// <summary>
        /// Assigning this property drives the whole selection path; the stored value is written
        /// last, after ChangeSelectedIndex.
        /// </summary>
        public int IndicatorSelectedIndex
        {
            get
            {
                return (int)GetValue(IndicatorSelectedIndexProperty);
            }
            set
            {
                ChangeSelectedIndex(value, IndicatorSelectedIndex);
                SetValue(IndicatorSelectedIndexProperty, value);
            }
        }
        /// <summary>
        /// Setting the count rebuilds all dots and hides the bar unless there are at least two: 0
        /// or 1 collapses it, 2 shows it. The rebuild and the visibility change run only when the
        /// value is assigned through this property; SetValue or a binding on IndicatorCountProperty
        /// changes the number without creating new dots.
        /// </summary>
        public int IndicatorCount
        {
            get
            {
                return (int)GetValue(IndicatorCountProperty);
            }
            set
            {
                // Stored first because CreateIndicators reads IndicatorCount to decide how many
                // dots to make.
                this.SetValue(IndicatorCountProperty, value);
                CreateIndicators();
                this.Visibility = value > 1 ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        public int IndicatorWidth
        {
            get
            {
                return (int)GetValue(IndicatorWidthProperty);
            }
            set
            {
                this.SetValue(IndicatorWidthProperty, value);
            }
        }
        public int IndicatorHeight
        {
            get
            {
                return (int)GetValue(IndicatorHeightProperty);
            }
            set
            {
                this.SetValue(IndicatorHeightProperty, value);
            }
        }

        public CornerRadius IndicatorCornerRadius
        {
            get
            {
                return (CornerRadius)GetValue(IndicatorCornerRadiusProperty);
            }
            set
            {
                this.SetValue(IndicatorCornerRadiusProperty, value);
            }
        }

        public CornerRadius IndicatorFocusCornerRadius
        {
            get
            {
                return (CornerRadius)GetValue(IndicatorFocusCornerRadiusProperty);
            }
            set
            {
                this.SetValue(IndicatorFocusCornerRadiusProperty, value);
            }
        }
        public int IndicatorFocusHeight
        {
            get
            {
                return (int)GetValue(IndicatorFocusHeightProperty);
            }
            set
            {
                this.SetValue(IndicatorFocusHeightProperty, value);
            }
        }
        public int IndicatorFocusWidth
        {
            get
            {
                return (int)GetValue(IndicatorFocusWidthProperty);
            }
            set
            {
                this.SetValue(IndicatorFocusWidthProperty, value);
            }
        }

        public Thickness IndicatorFocusBorderThickness
        {
            get
            {
                return (Thickness)GetValue(IndicatorFocusBorderThicknessProperty);
            }
            set
            {
                this.SetValue(IndicatorFocusBorderThicknessProperty, value);
            }
        }
        public Thickness IndicatorSeparatorMargin
        {
            get
            {
                return (Thickness)GetValue(IndicatorSeparatorMarginProperty);
            }
            set
            {
                this.SetValue(IndicatorSeparatorMarginProperty, value);
            }
        }
        public System.Windows.Media.Brush IndicatorBrush
        {
            get
            {
                return (System.Windows.Media.Brush)GetValue(IndicatorBrushProperty);
            }
            set
            {
                this.SetValue(IndicatorBrushProperty, value);
            }
        }
        public System.Windows.Media.Brush IndicatorFocusBrush
        {
            get
            {
                return (System.Windows.Media.Brush)GetValue(IndicatorFocusBrushProperty);
            }
            set
            {
                this.SetValue(IndicatorFocusBrushProperty, value);
            }
        }

        public System.Windows.Media.Brush IndicatorFocusBackgroundBrush
        {
            get
            {
                return (System.Windows.Media.Brush)GetValue(IndicatorFocusBackgroundBrushProperty);
            }
            set
            {
                this.SetValue(IndicatorFocusBackgroundBrushProperty, value);
            }
        }
        public System.Windows.Media.Brush IndicatorFocusBorderBrush
        {
            get
            {
                return (System.Windows.Media.Brush)GetValue(IndicatorFocusBorderBrushProperty);
            }
            set
            {
                this.SetValue(IndicatorFocusBorderBrushProperty, value);
            }
        }
    }
    /// <summary>
    /// A radio button that carries its position in the bar; the bar assigns its style explicitly
    /// and reads GroupIndex in its Checked and KeyDown handlers.
    /// </summary>
    public class Indicator : RadioButton
    {
        public Indicator()
        {
            this.DefaultStyleKey = typeof(Indicator);
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }
        public int GroupIndex
        {
            get
            {
                return (int)GetValue(GroupIndexProperty);
            }
            set
            {
                this.SetValue(GroupIndexProperty, value);
            }
        }
        public static readonly DependencyProperty GroupIndexProperty =
          DependencyProperty.Register("GroupIndex", typeof(int), typeof(Indicator), new PropertyMetadata(0));
    }
    /// <summary>
    /// PreviousIndicatorIndex is -1 when nothing was selected before, for example for the first dot
    /// checked after the selection was cleared.
    /// </summary>
    public class IndicatorIndexEventArgs : EventArgs
    {
        public int PreviousIndicatorIndex { get; set; }
        public int IndicatorIndex { get; set; }
    }
}
