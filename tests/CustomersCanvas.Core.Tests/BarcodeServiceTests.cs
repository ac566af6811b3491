/*
 * Tests barcode images made by BarcodeService, resolved from the program's container. Each image
 * is found by the storage id the service returns, read as a PNG from the file cache, drawn on
 * white and decoded with ZXing, so the checks cover both the encoded content and the pixel size
 * derived from dpi and width. Other tests check that EAN content the format cannot hold is refused
 * without writing a file, that the id changes with content, format and dpi, and that null content
 * gives a marked sample while the text "empty" is encoded as text.
 */
using System;
using System.Collections.Generic;
using Autofac;
using CustomersCanvas.Core.ProductModel.Items;
using CustomersCanvas.Core.Services;
using Xunit;
using ZXing;
using Configuration = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Configuration;

namespace CustomersCanvas.Core.Tests
{
    public class BarcodeServiceTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so the service is resolved from
        /// the container once per test.
        /// </summary>
        private readonly BarcodeService _service = Program.Container.Resolve<BarcodeService>();

        [Fact]
        public void QrCodesAndEan13BecomeCachedImagesThatDecodeToTheirContent()
        {
            // The four inputs cover the URL, phone and vCard subtypes of a QR code and a linear
            // EAN-13 code; the subtype decides which fields of BarcodeData are encoded.
            var url = new BarcodeData { BarcodeFormat = BarcodeFormat.QR_CODE, BarcodeSubType = BarcodeSubType.Url, Url = "https://example.com/p?id=7" };
            var phone = new BarcodeData { BarcodeFormat = BarcodeFormat.QR_CODE, BarcodeSubType = BarcodeSubType.Phone, Phone = "+1 555 0100" };
            var card = new BarcodeData { BarcodeFormat = BarcodeFormat.QR_CODE, BarcodeSubType = BarcodeSubType.VCard, FirstName = "Ann", LastName = "Lee", Email = "ann@example.com" };
            var ean = new BarcodeData { BarcodeFormat = BarcodeFormat.EAN_13, BarcodeValue = "5901234123457" };

            // The numbers after the data are dpi and width in points, as the EAN check below
            // shows; at 72 dpi one point is one pixel, so 120 gives a 120 by 120 image for a
            // square QR code.
            var urlMeta = _service.GetBarcodeMetadata(url, 72, 120, name: "url");
            Assert.Equal(120, urlMeta.Size.Width);
            Assert.Equal(120, urlMeta.Size.Height);
            Assert.Equal("url", urlMeta.Name);
            Assert.Equal("https://example.com/p?id=7", Decode(urlMeta.StorageId).Text);

            // A phone subtype encodes the number as given, so the decoded text equals the input
            // string.
            Assert.Equal("+1 555 0100", Decode(_service.GetBarcodeStorageId(phone, 72, 120)).Text);

            // The vCard subtype encodes card text; its N property puts the family name before the
            // given name, hence Lee before Ann.
            var vCard = Decode(_service.GetBarcodeStorageId(card, 72, 150)).Text;
            Assert.StartsWith("BEGIN:VCARD", vCard);
            Assert.Contains("N:Lee;Ann", vCard);
            Assert.Contains("ann@example.com", vCard);

            // wide enough for the bars to decode after the stand-in's drawing widens each by a pixel
            var eanMeta = _service.GetBarcodeMetadata(ean, 150, 480);
            Assert.Equal(1000, eanMeta.Size.Width); // 480 pt at 150 dpi
            Assert.Equal(400, eanMeta.Size.Height); // linear codes are 2.5 times flatter
            // Decoding also checks that the format survives, not only the digits.
            var eanResult = Decode(eanMeta.StorageId);
            Assert.Equal(BarcodeFormat.EAN_13, eanResult.BarcodeFormat);
            Assert.Equal("5901234123457", eanResult.Text);
        }

        [Fact]
        public void ContentThatTheFormatCannotHoldIsRefusedAndLeavesNoFile()
        {
            // A letter cannot be an EAN-13 digit; the second value differs from the valid code
            // above only in its last digit, 8 instead of 7, so its check digit fails.
            var letter = new BarcodeData { BarcodeFormat = BarcodeFormat.EAN_13, BarcodeValue = "59012341234A" };
            var badCheckDigit = new BarcodeData { BarcodeFormat = BarcodeFormat.EAN_13, BarcodeValue = "5901234123458" };

            var result = _service.ValidateBarcodeContentData(letter);
            Assert.True(result.Error);
            Assert.False(string.IsNullOrEmpty(result.ErrorMessage));
            Assert.True(_service.ValidateBarcodeContentData(badCheckDigit).Error);
            // Seven digits, the EAN-8 data without its check digit, must pass validation.
            Assert.False(_service.ValidateBarcodeContentData(new BarcodeData { BarcodeFormat = BarcodeFormat.EAN_8, BarcodeValue = "9638507" }).Error);

            // The whole cache folder is listed before and after, so the test fails if the refused
            // call leaves any file behind, under any name.
            var filesBefore = CachedFiles();
            // ThrowsAny accepts ArgumentException or any type derived from it.
            Assert.ThrowsAny<ArgumentException>(() => _service.GetBarcodeStorageId(letter, 72, 100));
            Assert.Equal(filesBefore, CachedFiles());
        }

        [Fact]
        public void TheStorageIdFollowsContentFormatAndDpi()
        {
            var data = new BarcodeData { BarcodeFormat = BarcodeFormat.QR_CODE, Url = "https://example.com/id" };

            var id = _service.GetBarcodeStorageId(data, 72, 100);
            // A clone carries the same content and must map to the same id; changing only the dpi,
            // 72 to 144, or only the text must give a new id.
            Assert.Equal(id, _service.GetBarcodeStorageId(data.Clone(), 72, 100));
            Assert.NotEqual(id, _service.GetBarcodeStorageId(data, 144, 100));
            // This overload takes the format and the text directly instead of a BarcodeData.
            Assert.NotEqual(id, _service.GetBarcodeStorageId(BarcodeFormat.QR_CODE, "https://example.com/other", 72, 100));
            // No subtype on a QR code means a URL.
            Assert.Equal("https://example.com/id", Decode(id).Text);
        }

        [Fact]
        public void NoContentGivesAMarkedSampleOfTheFormat()
        {
            // With null content the service draws a sample of the format marked with the given
            // text and font; 100 pt at 72 dpi gives 100 px wide and, for a linear code, 100 / 2.5
            // = 40 px high.
            var id = _service.GetBarcodeStorageId(BarcodeFormat.EAN_8, null, 72, 100, "Sample", "DejaVuSans");

            using (var image = Load(id))
            {
                Assert.Equal(100, image.Width);
                Assert.Equal(40, image.Height);
                // the band across the middle is darkened under the stub text
                Assert.True(image.GetPixel(2, image.Height / 2).R < 200);
            }
            // Real content in the same format must not reuse the sample's id.
            Assert.NotEqual(id, _service.GetBarcodeStorageId(BarcodeFormat.EAN_8, "96385074", 72, 100, "Sample", "DejaVuSans"));
        }

        [Fact]
        public void TheTextEmptyIsNotTakenForNoContent()
        {
            var sample = _service.GetBarcodeStorageId(BarcodeFormat.QR_CODE, null, 72, 100, "Sample", "DejaVuSans");
            var id = _service.GetBarcodeStorageId(BarcodeFormat.QR_CODE, "empty", 72, 100, "Sample", "DejaVuSans");

            // The string "empty" must be encoded rather than treated like null, so its id differs
            // from the sample's and it decodes to itself.
            Assert.NotEqual(sample, id);
            Assert.Equal("empty", Decode(id).Text);
        }

        /// <summary>
        /// TryHarder makes the reader spend more effort before giving up; a null result fails the
        /// test instead of being returned.
        /// </summary>
        private static Result Decode(string storageId)
        {
            using (var image = Load(storageId))
            {
                var reader = new BarcodeReader { Options = { TryHarder = true } };
                var result = reader.Decode(image);
                Assert.NotNull(result);
                return result;
            }
        }

        /// <summary>
        /// Fails the test unless the id names a PNG present in the file cache; a copy is returned
        /// because a bitmap from Image.FromStream needs its stream kept open, and both stream and
        /// image are disposed here.
        /// </summary>
        private static System.Drawing.Bitmap Load(string storageId)
        {
            Assert.EndsWith(".png", storageId);
            Assert.True(Configuration.FileCache.FileExists(storageId));
            using (var stream = Configuration.FileCache.GetReadStream(storageId))
            using (var image = System.Drawing.Image.FromStream(stream))
            {
                // the code is drawn on a transparent ground; show it on white as the barcode item does
                var onWhite = new System.Drawing.Bitmap(image.Width, image.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                using (var graphics = System.Drawing.Graphics.FromImage(onWhite))
                {
                    graphics.Clear(System.Drawing.Color.White);
                    graphics.DrawImage(image, 0, 0, image.Width, image.Height);
                }
                return onWhite;
            }
        }

        /// <summary>
        /// Lists every file under the cache folder recursively, sorted, so two snapshots compare as
        /// sets of paths.
        /// </summary>
        private static ISet<string> CachedFiles()
        {
            return new SortedSet<string>(System.IO.Directory.GetFiles(Configuration.FileCache.Folder, "*", System.IO.SearchOption.AllDirectories));
        }
    }
}
