// Stand-in for the maker's base UI library (assembly BriveriaBaseUI): the theme holder that the plug-in root
// creates, feeds with the host's theme changes and hands to its pages and dialogs. Theme 0 is light, any other
// value dark (the pages pick their "...Light" / "...Dark" images the same way).
using System;
using System.Windows;
using System.Windows.Media;

namespace BaseUI
{
    public class ThemeDelegator
    {
        public delegate void UIThemeChangeDoOtherThingCallBack(int style, int theme);

        public event Action<int, int> UIThemeChanged;

        public int Style { get; set; }

        public int Theme { get; set; }

        public ThemeDelegator(object owner)
        {
        }

        /// <summary>Keeps the host's style and theme and tells the subscribed pages.</summary>
        public void UIThemeChangeCallback(int style, int theme)
        {
            Style = style;
            Theme = theme;
            UIThemeChanged?.Invoke(style, theme);
        }

        /// <summary>Applies a theme change to one page or control: runs its own follow-up on the element's thread.</summary>
        public static void DoUIThemeChange(int style, int theme, FrameworkElement target, UIThemeChangeDoOtherThingCallBack doOtherThing = null)
        {
            if (doOtherThing == null)
            {
                return;
            }
            if (target != null && !target.Dispatcher.CheckAccess())
            {
                target.Dispatcher.Invoke(new Action(() => doOtherThing(style, theme)));
            }
            else
            {
                doOtherThing(style, theme);
            }
        }

        // Colours of the stand-in windows for a theme.
        internal static void Paint(System.Windows.Controls.Control control, int theme)
        {
            control.Background = theme == 0 ? Brushes.White : new SolidColorBrush(Color.FromRgb(0x20, 0x20, 0x20));
            control.Foreground = theme == 0 ? Brushes.Black : Brushes.White;
        }
    }
}
