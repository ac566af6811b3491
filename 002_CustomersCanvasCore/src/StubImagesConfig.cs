/*
 * Holds stub image settings, where the barcode settings are the only member, and flattens them to
 * bytes. GetDefault fills in the barcode defaults, and GetBytes returns the barcode's bytes or an
 * empty array when Barcode is null.
 */
using System.Collections.Generic;
using System.Linq;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.Codecs;
using CustomersCanvas.Core.Convert;

namespace CustomersCanvas.Core
{
    public class StubImagesConfig
    {
        public static StubImagesConfig GetDefault(RenderingConfig renderingConfig = null)
        {
            return new StubImagesConfig()
            {
                Barcode = StubImagesBarcodeConfig.GetDefault()
            };
        }

        public StubImagesBarcodeConfig Barcode;

        public byte[] GetBytes()
        {
            var result = new List<byte>();
            if (Barcode != null)
            {
                result.AddRange(this.Barcode.GetBytes());
            }

            return result.ToArray();
        }
    }
}
