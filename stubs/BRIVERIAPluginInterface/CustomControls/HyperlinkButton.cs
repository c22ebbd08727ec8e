// Stand-in for the host program's plug-in contract (assembly BRIVERIAPluginInterface): the link-looking button.
// A click raises Click and then, when NavigateUri is set, opens that address with the system's default handler.
// Template in Themes/Generic.xaml.
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace BRIVERIAPluginInterface.CustomControls.HyperlinkButton
{
    public class HyperlinkButton : Button
    {
        public static readonly DependencyProperty NavigateUriProperty =
            DependencyProperty.Register(nameof(NavigateUri), typeof(string), typeof(HyperlinkButton));

        static HyperlinkButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HyperlinkButton), new FrameworkPropertyMetadata(typeof(HyperlinkButton)));
        }

        public string NavigateUri
        {
            get { return (string)GetValue(NavigateUriProperty); }
            set { SetValue(NavigateUriProperty, value); }
        }

        protected override void OnClick()
        {
            base.OnClick();
            if (!string.IsNullOrWhiteSpace(NavigateUri))
            {
                try
                {
                    Process.Start(NavigateUri);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("HyperlinkButton: cannot open " + NavigateUri + ": " + ex.Message);
                }
            }
        }
    }
}
