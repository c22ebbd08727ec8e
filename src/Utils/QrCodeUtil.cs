/*
 * Turns data into WPF visuals: a multi-value converter picks a translucent background brush for
 * each ListView row, and a helper renders a string as a QR code image. CreateQrCode builds bitmap
 * bytes with QRCoder and passes them to CovertArrayToImageSource, which decodes them into a
 * BitmapImage. Both helpers log exceptions instead of throwing them.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using QRCoder;
using UserCenter.Utils;

namespace UserCenter.Utils
{
    /// <summary>
    /// Expects values[0] to be the row's ListViewItem, values[1] an int, and the parameter a color
    /// string; the row's alpha depends on whether its index is even and whether values[1] is zero.
    /// </summary>
    class BackgroundOpacityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var item = (ListViewItem)values[0];
            var listView = ItemsControl.ItemsControlFromItemContainer(item) as ListView;
            int index = listView.ItemContainerGenerator.IndexFromContainer(item);

            var baseColor = (Color)ColorConverter.ConvertFromString(parameter.ToString());

            Double opacity = 0.5;

            var mod = (int)values[1];
            // Rows with zero height use the swapped pattern, so an even row gets the odd-row
            // opacities and vice versa.
            if (item.ActualHeight > 0)
            {
                if ((index % 2) == 0)
                {
                    opacity = (mod == 0) ? 0.05 : 0.60;
                }
                else
                {
                    opacity = (mod == 0) ? 0.08 : 0.40;
                }
            }
            else
            {
                if ((index % 2) == 0)
                {
                    opacity = (mod == 0) ? 0.08 : 0.40;
                }
                else
                {
                    opacity = (mod == 0) ? 0.05 : 0.60;
                }
            }
            // The color keeps its RGB and takes the opacity as alpha: 0.60 gives 153, and 0.05
            // gives 12.75, rounded to 13.
            return new SolidColorBrush(Color.FromArgb((byte)Math.Round(opacity * 255), baseColor.R, baseColor.G, baseColor.B));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    class QrCodeUtil
    {

        public static BitmapImage CreateQrCode(string s)
        {   
            BitmapImage bitmapImage =  null;
            try
            {
                QRCodeGenerator qrGenerator = new QRCodeGenerator();
                // Uses error correction level Q; the result is null when generation fails.
                QRCodeData data = qrGenerator.CreateQrCode(s, QRCodeGenerator.ECCLevel.Q, false, false, QRCodeGenerator.EciMode.Default, -1);
                BitmapByteQRCode qrCode = new BitmapByteQRCode(data);
                // Draws 20 pixels per module, with black modules on a white background.
                bitmapImage = CovertArrayToImageSource(qrCode.GetGraphic(20, new byte[] { 0, 0, 0 }, new byte[] { 255, 255, 255 }));
            }
            catch (Exception ex)
            {
                MiscUtils.WriteAccountExceptionLog(ex, "", "CreateQrCode");
            }
            return bitmapImage;
        }

        public static BitmapImage CovertArrayToImageSource(byte[] source)
        {
            BitmapImage bitmapImage = null;
            try
            {
                if (source != null)
                {
                    using (MemoryStream ms = new MemoryStream(source))
                    {
                        bitmapImage = new BitmapImage();
                        bitmapImage.BeginInit();
                        bitmapImage.StreamSource = ms;
                        // OnLoad decodes the whole image during EndInit, so it stays usable after
                        // the using block disposes the stream.
                        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                        bitmapImage.EndInit();
                    }
                }
            }
            catch (Exception ex)
            {
                MiscUtils.WriteAccountExceptionLog(ex, "", "CovertArrayToImageSource");
            }
            return bitmapImage;
        }
    }
}
