/*
 * Renders barcodes to Graphics Mill bitmaps. CreateBarcodeImage sizes a square in points at the
 * given dpi, shortens EAN codes, has ZXing write the barcode as SVG, removes the SVG background
 * style and rasterizes the result into a 32-bit ARGB bitmap. CreateBarcodeSampleImage builds a
 * placeholder barcode from zero digits and draws a centered caption on a dimmed image with a dark
 * band behind it. The shared font registry is copied under a lock before drawing.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AdvancedDrawing;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math;
using Aurigma.GraphicsMill.Codecs;
using ZXing;
using ZXing.Common;
using ZXing.Rendering;
using Bitmap = Aurigma.GraphicsMill.Bitmap;
using Graphics = Aurigma.GraphicsMill.AdvancedDrawing.Graphics;
using SolidBrush = Aurigma.GraphicsMill.AdvancedDrawing.SolidBrush;
using Utils = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Utils;
using PointF = System.Drawing.PointF;

namespace CustomersCanvas.Core.Services
{
    public class BarcodeGenerator
    {
        /// <summary>
        /// Font used for the sample caption when the requested PostScript name is not in the
        /// registry.
        /// </summary>
        const string _defaultPostScriptName = "ArialMT";
        
        public static Bitmap CreateBarcodeImage(string content, BarcodeFormat barcodeFormat, float dpi, int size)
        {
            // The size is in points, at 72 per inch, and is scaled to pixels. For example, size
            // 100 at 300 dpi gives ceil(100*300/72) = ceil(416.67) = 417, so the square is 417 by
            // 417.
            Size barcodeSize = Utils.EqualsOfFloatNumbers(dpi, 72) ? new Size(size, size) : new Size((int)Math.Ceiling(size * dpi / 72.0f), ((int)Math.Ceiling(size * dpi / 72.0f)));

            if (barcodeFormat == BarcodeFormat.EAN_8 || barcodeFormat == BarcodeFormat.EAN_13)
            {
                // EAN barcodes become wider than tall: in the example above the height becomes
                // ceil(417/2.5) = ceil(166.8) = 167.
                barcodeSize.Height = (int) Math.Ceiling(barcodeSize.Height/2.5);
            }
            
            var svgWriter = new BarcodeWriterSvg
            {
                Format = barcodeFormat,
                Options = new EncodingOptions()
            };

            svgWriter.Options.Hints[EncodeHintType.CHARACTER_SET] = "utf-8";
            svgWriter.Options.PureBarcode = true;
            if (barcodeFormat != BarcodeFormat.QR_CODE)
            {
                // Integer division: a width of 417 gives a margin of 10. QR codes keep the
                // library's default margin.
                svgWriter.Options.Margin = barcodeSize.Width / 40; // 40 - is magic number 
            }
            svgWriter.Options.Width = barcodeSize.Width;
            svgWriter.Options.Height = barcodeSize.Height;

            string svgCode = svgWriter.Write(content).Content;
            svgCode = svgCode.Replace(@"style=""background-color:rgb(255,255,255);background-color:rgba(1);""", ""); // clear background
            

            // The SVG is read at the target dpi for both axes, so it fills the bitmap created at
            // the same pixel size and dpi.
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(svgCode)))
            using (var reader = new SvgReader(stream, dpi, dpi))
            {
                Bitmap image = new Bitmap(barcodeSize.Width, barcodeSize.Height, PixelFormat.Format32bppArgb)
                {
                    DpiX = dpi,
                    DpiY = dpi
                };

                Pipeline.Run(reader + image);

                return image;
            }

        }

        public static Bitmap CreateBarcodeSampleImage(BarcodeFormat barcodeFormat, float dpi, int size, string text, string postScriptName)
        {
            // EAN-8 gets 7 zero digits, and every other format, QR included, gets 12, which is the
            // number of data digits EAN-13 takes.
            Bitmap image = CreateBarcodeImage(barcodeFormat == BarcodeFormat.EAN_8 ? "0000000" : "000000000000", barcodeFormat, dpi, size);

            using (Graphics graphics = image.GetAdvancedGraphics())
            {
                SolidBrush whiteBrush = new SolidBrush(RgbColor.White);
                // The shared registry is locked only while it is copied, so this drawing uses its
                // own registry object.
                lock (Configuration.Instance.FontRegistry)
                {
                    graphics.FontRegistry = new CustomFontRegistry(Configuration.Instance.FontRegistry);
                }

                PlainText stubText = new PlainText(text, graphics.CreateFont(graphics.FontRegistry.Contains(postScriptName) ? postScriptName : _defaultPostScriptName, 30), whiteBrush);

                RectangleF blackBox = stubText.GetBlackBox();

                // Scales the caption, drawn at 30 pt, so it fills 70% of the tighter dimension.
                // For example, a 417x167 image and a 100x25 black box give min(4.17, 6.68)*0.7 =
                // 2.92.
                float scale = Math.Min(image.Width / blackBox.Width, image.Height / blackBox.Height) * 0.7f;
                stubText.Transform.Scale(scale, scale);
                blackBox = stubText.GetBlackBox();

                graphics.FillRectangle(new SolidBrush(new RgbColor(255, 255, 255, 128)), new RectangleF(0, 0, image.Width, image.Height));
                // The dark band is the caption height divided by 0.7, centered vertically, so the
                // text takes up about 70% of the band's height.
                graphics.FillRectangle(new SolidBrush(new RgbColor(0, 0, 0, 128)), new RectangleF(0, (image.Height - blackBox.Height / 0.7f) / 2f, image.Width, blackBox.Height / 0.7f));

                // The centered offsets are divided by scale because the text's scaling transform
                // also scales its position; the vertical value adds the box height so the text's
                // bottom lies at the centered box's lower edge.
                stubText.Position = new PointF(((image.Width - blackBox.Width) / 2f) / scale, (((image.Height - blackBox.Height) / 2f) + blackBox.Height) / scale);
                graphics.DrawText(stubText);
            }

            return image;
        }
    }
}
