/*
 * Holds optional barcode encoding settings as nullable values and converts them to ZXing's
 * EncodingOptions, copying only those that are set. Width, height, margin and pure-barcode mode
 * map to the matching ZXing properties. The rest go into its Hints dictionary under the matching
 * EncodeHintType keys. Equality and hashing walk the same thirteen members in the same order.
 */
using ZXing;
using ZXing.Common;
using ZXing.QrCode;

namespace CustomersCanvas.Core.ProductModel.Items
{
    public class EncodingOptions
    {
        public int? Width { get; set; }
        public int? Height { get; set; }
        public int? Margin { get; set; }
        public bool? PureBarcode { get; set; }
        /// <summary>
        /// Kept as a string and stored in the hint as that string, with no conversion to a ZXing
        /// error-correction level.
        /// </summary>
        public string ErrorCorrection { get; set; }
        public string CharacterSet { get; set; }
        public bool? Pdf417Compact { get; set; }
        public string Pdf417Compaction { get; set; }
        /// <summary>
        /// Typed as object and handed to the hint unchanged; Equals compares it by reference.
        /// </summary>
        public object Pdf417Dimensions { get; set; }
        public bool? DisableEci { get; set; }
        public bool? Code128ForceCodesetB { get; set; }
        public int? AztecLayers { get; set; }
        public int? QrVersion { get; set; }
        
        public ZXing.Common.EncodingOptions ToZXingEncodingOptions()
        {
            // Starts from ZXing's own defaults, and a null member leaves the matching default
            // untouched. For example, setting only Width to 200 yields options with width 200 and
            // no hints added by this method.
            var options = new ZXing.Common.EncodingOptions();
            if (Width.HasValue)
                options.Width = Width.Value;
            if (Height.HasValue)
                options.Height = Height.Value;
            if (Margin.HasValue)
                options.Margin = Margin.Value;
            if (PureBarcode.HasValue)
                options.PureBarcode = PureBarcode.Value;
            // Indexer assignment adds the key or overwrites an existing one.
            if (ErrorCorrection != null)
                options.Hints[EncodeHintType.ERROR_CORRECTION] = ErrorCorrection;
            if (CharacterSet != null)
                options.Hints[EncodeHintType.CHARACTER_SET] = CharacterSet;
            if (Pdf417Compact.HasValue)
                options.Hints[EncodeHintType.PDF417_COMPACT] = Pdf417Compact.Value;
            if (Pdf417Compaction != null)
                options.Hints[EncodeHintType.PDF417_COMPACTION] = Pdf417Compaction;
            if (Pdf417Dimensions != null)
                options.Hints[EncodeHintType.PDF417_DIMENSIONS] = Pdf417Dimensions;
            if (DisableEci.HasValue)
                options.Hints[EncodeHintType.DISABLE_ECI] = DisableEci.Value;
            if (Code128ForceCodesetB.HasValue)
                options.Hints[EncodeHintType.CODE128_FORCE_CODESET_B] = Code128ForceCodesetB.Value;
            if (AztecLayers.HasValue)
                options.Hints[EncodeHintType.AZTEC_LAYERS] = AztecLayers.Value;
            if (QrVersion.HasValue)
                options.Hints[EncodeHintType.QR_VERSION] = QrVersion.Value;
            return options;
        }

        private bool Equals(EncodingOptions other)
        {
            // Nullable members are equal when both are null, strings compare by value, and
            // Pdf417Dimensions, typed as object, uses reference equality.
            return Width == other.Width && Height == other.Height && Margin == other.Margin && PureBarcode == other.PureBarcode && ErrorCorrection == other.ErrorCorrection && CharacterSet == other.CharacterSet && Pdf417Compact == other.Pdf417Compact && Pdf417Compaction == other.Pdf417Compaction && Pdf417Dimensions == other.Pdf417Dimensions && DisableEci == other.DisableEci && Code128ForceCodesetB == other.Code128ForceCodesetB && AztecLayers == other.AztecLayers && QrVersion == other.QrVersion;
        }


        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != this.GetType())
                return false;
            return Equals((EncodingOptions)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Starts at 0, so the first step yields just the Width hash. Each later step
                // multiplies by 397 and XORs in the next member, with null counting as 0. If only
                // Width is set, to 2, this gives 2, then 794, then 794*397 and so on, wrapping
                // silently under unchecked.
                var hashCode = 0;
                hashCode = (hashCode * 397) ^ (Width.HasValue ? Width.Value.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Height.HasValue ? Height.Value.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Margin.HasValue ? Margin.Value.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (PureBarcode.HasValue ? PureBarcode.Value.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (ErrorCorrection != null ? ErrorCorrection.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (CharacterSet != null ? CharacterSet.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Pdf417Compact.HasValue ? Pdf417Compact.Value.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Pdf417Compaction != null ? Pdf417Compaction.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Pdf417Dimensions != null ? Pdf417Dimensions.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (DisableEci.HasValue ? DisableEci.Value.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Code128ForceCodesetB.HasValue ? Code128ForceCodesetB.Value.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (AztecLayers.HasValue ? AztecLayers.Value.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (QrVersion.HasValue ? QrVersion.Value.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
