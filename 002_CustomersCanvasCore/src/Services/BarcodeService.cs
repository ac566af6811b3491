/*
 * Validates barcode content and produces cached PNG barcode images, keyed by a hash of every input
 * that affects the picture. GetBarcodeStorageId reuses the file when the cache already has it;
 * otherwise it renders either a real barcode or, for null content, a sample with a caption, and
 * writes the result to the cache. The metadata methods wrap the storage id in an ImageMetaData,
 * and the BarcodeData overloads default the format to QR_CODE.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.Codecs;
using CustomersCanvas.Core.ProductModel.Items;
using CustomersCanvas.Core.Validators;
using ZXing;

namespace CustomersCanvas.Core.Services
{
    public class BarcodeService
    {
        /// <summary>
        /// Validation works by trying to encode the content; any exception becomes an error result
        /// carrying the exception's message.
        /// </summary>
        public ValidationResult ValidateBarcodeContentData(BarcodeData barcode)
        {
            ValidationResult result = new ValidationResult()
            {
                Error = false
            };

            try
            {
                BarcodeWriterSvg writer = new BarcodeWriterSvg
                {
                    Format = barcode.BarcodeFormat ?? BarcodeFormat.QR_CODE
                };


                writer.Write(barcode.ToString());
            }
            catch (Exception ex)
            {
                result.Error = true;
                result.ErrorMessage = ex.Message;
            }

            return result;
        }

        public string GetBarcodeStorageId(BarcodeData barcodeData, float dpi, int size, string stubText = "Sample", string stubPostScriptName = "ArialMT")
        {
            return GetBarcodeStorageId(barcodeData.BarcodeFormat ?? BarcodeFormat.QR_CODE
                , barcodeData.ToString(), dpi, size, stubText, stubPostScriptName);
        }

        public string GetBarcodeStorageId(BarcodeFormat barcodeFormat, string content, float dpi, int size, string stubText = "Sample", string stubPostScriptName = "ArialMT")
        {
            // Null content yields the text "empty". The caption and font are part of the id even
            // for real content, so changing them gives a new file. Dpi is added as raw float bytes
            // after the text.
            string idString = $"{content ?? "empty"}{barcodeFormat}{stubText}{stubPostScriptName}{size}";
            var idBytes = new List<byte>();
            // Literal content "empty" builds the same text as null content, so the extra 0xFF byte
            // keeps the two hashes apart.
            if (content == "empty")
            {
                idBytes.Add(0xFF);
            }
            idBytes.AddRange(Encoding.UTF8.GetBytes(idString));
            idBytes.AddRange(BitConverter.GetBytes(dpi));
            string id = $"{idBytes.ToArray().CalculateMD5()}.png";

            // An existing cache entry is returned as it is, and no image is rendered.
            if (Configuration.FileCache.FileExists(id))
            {
                return id;
            }

            try
            {
                // Null content selects the captioned sample image; any other content, including an
                // empty string, is encoded as given.
                Bitmap image = content != null
                    ? BarcodeGenerator.CreateBarcodeImage(content, barcodeFormat, dpi, size)
                    : BarcodeGenerator.CreateBarcodeSampleImage(barcodeFormat, dpi, size, stubText, stubPostScriptName);

                Configuration.FileCache.WriteToStream(id, stream =>
                {
                    image.Save(stream, new PngSettings());
                    // The bitmap is disposed inside the write callback, after it has been saved.
                    image.Dispose();
                });
            }
            catch (Exception)
            {
                // On failure, a file that was partly written is removed so no bad image stays
                // under this id, and the original exception is rethrown.
                if (Configuration.FileCache.FileExists(id))
                {
                    Configuration.FileCache.RemoveFile(id);
                }
                throw;
            }

            return id;
        }

        public ImageMetaData GetBarcodeMetadata(BarcodeFormat barcodeFormat, string content, float dpi, int size, string stubText = "Sample", string stubPostScriptName = "ArialMT", string name = "")
        {
            return ImageMetaData.Create(
                GetBarcodeStorageId(barcodeFormat, content, dpi, size, stubText, stubPostScriptName),
                name);
        }


        public ImageMetaData GetBarcodeMetadata(BarcodeData barcodeData, float dpi, int size, string stubText = "Sample", string stubPostScriptName = "ArialMT", string name = "")
        {
            return ImageMetaData.Create(
                GetBarcodeStorageId(barcodeData, dpi, size, stubText, stubPostScriptName),
                name);
        }
    }
}
