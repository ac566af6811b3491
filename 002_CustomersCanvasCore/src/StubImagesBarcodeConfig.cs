/*
 * Holds the text and PostScript font name for a stub image barcode, together with fixed defaults
 * and a byte form of both values.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CustomersCanvas.Core.Model;

namespace CustomersCanvas.Core
{
    /// <summary>
    /// Configuration for stub images' barcode. <seealso cref="T:CustomersCanvas.Core.IStubImagesParametersGenerator" />
    /// </summary>
    public class StubImagesBarcodeConfig
    {
        public string Text { get; set; }

        /// <summary>
        /// Imposer barcode will be generated based on it
        /// </summary>
        public string PostScriptName { get; set; }

        /// <summary>
        /// Every call returns a new instance with the same fixed values; renderingConfig is not
        /// read.
        /// </summary>
        public static StubImagesBarcodeConfig GetDefault(RenderingConfig renderingConfig = null)
        {
            return new StubImagesBarcodeConfig
            {
                Text = "Sample",
                PostScriptName = "ArialMT",
            };
        }

        /// <summary>
        /// Concatenates the UTF-8 bytes of Text and then PostScriptName with no separator, skipping
        /// null parts; for example, the defaults give the 13 bytes of "SampleArialMT".
        /// </summary>
        public byte[] GetBytes()
        {
            var resultList = new List<byte>();

            if (Text != null)
            {
                resultList.AddRange(Encoding.UTF8.GetBytes(Text));
            }

            if (PostScriptName != null)
            {
                resultList.AddRange(Encoding.UTF8.GetBytes(PostScriptName));
            }

            return resultList.ToArray();
        }
    }
}
