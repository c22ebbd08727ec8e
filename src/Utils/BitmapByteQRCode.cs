/*
 * Turns the square module matrix of a QRCodeData into a byte array shaped as an uncompressed
 * bitmap: fixed header bytes, then pixel rows built from two caller-supplied colours.
 * AbstractQRCode holds the QRCodeData that subclasses render. It can be supplied through the
 * constructor or through SetQRCodeData, and it must be set before GetGraphic runs, because
 * GetGraphic reads it without a null check. Dispose only clears that reference.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using QRCoder;

namespace UserCenter.Utils
{
    public abstract class AbstractQRCode
    {
        protected QRCodeData QrCodeData { get; set; }

        protected AbstractQRCode()
        {
        }

        /// <summary>
        /// Init an instance of the AbstractQRCode class
        /// </summary>
        /// <param name="data"></param>
        protected AbstractQRCode(QRCodeData data)
        {
            this.QrCodeData = data;
        }

        /// <summary>
        /// If the object is not initialized with a QRCodeData object you can do it here.
        /// </summary>
        /// <param name="data">QRCodeData object</param>
        public virtual void SetQRCodeData(QRCodeData data)
        {
            QrCodeData = data;
        }

        /// <summary>
        /// Dispose only drops the reference to the data, so any later GetGraphic call on the same
        /// object fails.
        /// </summary>
        public void Dispose()
        {
            QrCodeData = null;
        }
    }

    public class BitmapByteQRCode : AbstractQRCode, IDisposable
    {
        public BitmapByteQRCode() : base() { }

        /// <summary>
        /// Init an instance of the BitmapByteQRCode class
        /// </summary>
        /// <param name="data"></param>
        public BitmapByteQRCode(QRCodeData data) : base(data)
        { }

        /// <summary>
        /// Returns an uncompressed byte array in BMP format containing the QR Code
        /// </summary>
        /// <param name="pixelsPerModule">The amount of pixels per QR Code Module</param>
        /// <param name="darkColorRgb">The color to be used instead of "black" as RGB bytes</param>
        /// <param name="lightColorRgb">The color to be used instead of "white" as RGB bytes</param>
        /// <returns>Returns a byte array that contains an uncompressed BMP. Since it is uncompressed you don't need any libraries to create the image.</returns>
        public byte[] GetGraphic(int pixelsPerModule, byte[] darkColorRgb, byte[] lightColorRgb)
        {
            // The image is square because the module count is used for both sides; for example, 25
            // modules at 4 pixels per module give 100 pixels per side.
            var size = QrCodeData.ModuleMatrix.Count * pixelsPerModule;
            //Color is being saved BGR since that is how it will be saved in the Bitmap
            var darkRgb = darkColorRgb.Reverse();
            // Each pixel adds every byte of the reversed array, so the pixel width in bytes
            // follows the length of the colour arrays passed in.
            var lightRgb = lightColorRgb.Reverse();

            var header = new List<byte>();
            header.AddRange(new byte[] { 66, 77, 76, 00, 00, 00, 00, 00, 00, 00, 26, 00, 00, 00, 12, 00, 00, 00 });   //Header Layout    
            // IntTo4Byte adds two bytes per call, so the width and height together add four bytes
            // here.
            header.AddRange(IntTo4Byte(size)); //size
            header.AddRange(IntTo4Byte(size)); //size
            header.AddRange(new byte[] { 01, 00, 24, 00 });    //extra Data

            // Pixel rows are written from the last module row upward, stepping one module per
            // pass; the inner j loop then writes that same module row pixelsPerModule times.
            for (var y = size - 1; y >= 0; y -= pixelsPerModule) //Y-Axis
            {
                for (var j = 0; j < pixelsPerModule; j++)
                {
                    for (var x = 0; x < size; x += pixelsPerModule)    //X-Axis
                    {
                        // This index is y / pixelsPerModule in integer arithmetic; with size 100
                        // and 4 pixels per module, y = 99 gives (103 / 4) - 1 = 24, the last
                        // module row, and y = 3 gives row 0.
                        var i = QrCodeData.ModuleMatrix[((y + pixelsPerModule) / pixelsPerModule) - 1][((x + pixelsPerModule) / pixelsPerModule) - 1];   //Because we need to Invert the QR Code
                        // Each module is stretched horizontally into pixelsPerModule identical
                        // pixels.
                        for (int k = 0; k < pixelsPerModule; k++)
                        {
                            header.AddRange(i ? darkRgb : lightRgb);   //Color of the QR Code      
                        }
                    }
                    // The number of zero bytes appended after each pixel row is size % 4; for
                    // example, size 50 adds 2 and size 100 adds none.
                    if (size % 4 != 0)
                    { //Fill up the remainder of the line with zeros
                        for (int i = 0; i < size % 4; i++)
                            header.Add(0x00);
                    }
                }
            }
            header.AddRange(new byte[] { 00, 00 });
            //add empty multiple of 4 (so image aligns with 4 byte)
            return header.ToArray();
        }
        /// <summary>
        /// Strips an optional leading '#', then parses each pair of hex digits and stores the bytes
        /// in reverse order; for example, "#102030" yields 0x30, 0x20, 0x10.
        /// </summary>
        private byte[] HexColorToByteArray(string colorString)
        {
            if (colorString.StartsWith("#"))
            {
                colorString = colorString.Substring(1);
            }
            var outputBytes = new byte[colorString.Length / 2];
            for (var i = 0; i < outputBytes.Length; i++)
            {
                outputBytes[2 - i] = byte.Parse(colorString.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }

            return outputBytes;
        }
        /// <summary>
        /// Returns the low byte of inp followed by its next byte; for example, 300 gives {44, 1}.
        /// </summary>
        private byte[] IntTo4Byte(int inp)
        {
            var outp = new byte[] { 0x00, (byte)(inp >> 8) };
            outp[0] = (byte)(inp);
            return outp;
        }
    }
}
