/*
 * A product as the pages show it: the product data of ProductInfoItem (which is what is cached and
 * sent to other plug-ins) plus its picture. The picture is the downloaded product image, read from
 * its bytes, or a default image by product type; ImageSource raises PropertyChanged, so a shown
 * product changes picture when its download ends.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;
using UserCenter.Utils;

namespace UserCenter
{
    public class ProductInfoItemExtended : ProductInfoItem, INotifyPropertyChanged
    {
        private const string ClassName = "ProductInfoItemExtended";

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// A copy of the product's data, without picture yet; null for null.
        /// </summary>
        public static ProductInfoItemExtended FromBase(ProductInfoItem item)
        {
            if (item == null)
            {
                return null;
            }

            return new ProductInfoItemExtended()
            {
                SerialNo = item.SerialNo,
                ProductHashID = item.ProductHashID,
                Model = item.Model,
                Type = item.Type,
                ProductMarketName = item.ProductMarketName,
                parentLevel2Name = item.parentLevel2Name,
                PurchaseDate = item.PurchaseDate,
                RegisterDate = item.RegisterDate,
                ProductImgFilePath = item.ProductImgFilePath,
                ProductImgsmallFilePath = item.ProductImgsmallFilePath,
                AdpEnabled = item.AdpEnabled,
                BriveriaAdpText = item.BriveriaAdpText,
                WarrantyEndDate = item.WarrantyEndDate
            };
        }

        private BitmapImage _ImageSource = null;

        /// <summary>
        /// The product's picture; null until one is set.
        /// </summary>
        [JsonIgnore]
        public BitmapImage ImageSource
        {
            get { return _ImageSource; }
            private set
            {
                _ImageSource = value;
                NotifyPropertyChanged("ImageSource");
            }
        }

        /// <summary>
        /// The picture from an image file's bytes (the downloaded product image). Bytes that are no image
        /// are logged and leave the picture as it was.
        /// </summary>
        public void SetImageSource(byte[] imageData)
        {
            if (imageData == null || imageData.Length == 0)
            {
                return;
            }

            try
            {
                BitmapImage image = new BitmapImage();
                using (MemoryStream stream = new MemoryStream(imageData))
                {
                    image.BeginInit();
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = stream;
                    image.EndInit();
                }
                image.Freeze();
                ImageSource = image;
            }
            catch (Exception ex)
            {
                MiscUtils.WriteAccountExceptionLog(ex, "Product image of " + SerialNo, ClassName + ".SetImageSource");
            }
        }

        /// <summary>
        /// A picture already made, such as the default image of the product's type.
        /// </summary>
        public void SetBitmapImage(BitmapImage image)
        {
            ImageSource = image;
        }
    }
}
