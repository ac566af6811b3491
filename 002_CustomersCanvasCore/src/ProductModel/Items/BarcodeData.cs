/*
 * Holds the data for a barcode: contact fields, a raw value, a ZXing format and a subtype, with
 * value equality, a shallow Clone, and a ToString that yields a single text value. ToString picks
 * its source by format and subtype. Non-QR formats return the raw value. QR codes return a URL, a
 * phone number, or a vCard built from the contact fields and written to a string with
 * vCardStandardWriter. The two enum properties are serialized by name through StringEnumConverter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.IO;
using Thought.vCards;
using ZXing;

namespace CustomersCanvas.Core.ProductModel.Items
{
    public class BarcodeData
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Organization { get; set; }
        public string Position { get; set; }
        public string Email { get; set; }
        public string MobilePhone { get; set; }
        public string Url { get; set; }
        public string Phone { get; set; }
        public string BarcodeValue { get; set; }

        /// <summary>
        /// This is nullable: ToString treats a null format as non-QR and returns BarcodeValue.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public BarcodeFormat? BarcodeFormat { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public BarcodeSubType BarcodeSubType { get; set; }

        /// <summary>
        /// Strings compare with ordinal equality, where null matches only null; the nullable format
        /// matches when both are null or both hold the same value.
        /// </summary>
        protected bool Equals(BarcodeData other)
        {
            return string.Equals(FirstName, other.FirstName) && string.Equals(LastName, other.LastName) &&
                    string.Equals(Organization, other.Organization) &&
                    string.Equals(Position, other.Position) &&
                    string.Equals(Email, other.Email) &&
                    string.Equals(MobilePhone, other.MobilePhone) &&
                    string.Equals(Url, other.Url) &&
                    string.Equals(Phone, other.Phone) &&
                    string.Equals(BarcodeValue, other.BarcodeValue) &&
                    BarcodeFormat == other.BarcodeFormat &&
                    BarcodeSubType == other.BarcodeSubType;
        }

        /// <summary>
        /// Copies every property into a new instance; since all of them are strings or enums, the
        /// copy shares no mutable state with the original.
        /// </summary>
        public BarcodeData Clone()
        {
            return new BarcodeData
            {
                FirstName = this.FirstName,
                LastName = this.LastName,
                Organization = this.Organization,
                Position = this.Position,
                Email = this.Email,
                MobilePhone = this.MobilePhone,
                Url = this.Url,
                Phone = this.Phone,
                BarcodeValue = this.BarcodeValue,
                BarcodeFormat = this.BarcodeFormat,
                BarcodeSubType = this.BarcodeSubType
            };
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((BarcodeData)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (FirstName != null ? FirstName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (LastName != null ? LastName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Organization != null ? Organization.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Position != null ? Position.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Email != null ? Email.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (MobilePhone != null ? MobilePhone.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Url != null ? Url.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Phone != null ? Phone.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (BarcodeValue != null ? BarcodeValue.GetHashCode() : 0);
                // Nullable GetHashCode gives 0 for a null format, so a missing format still hashes
                // without throwing.
                hashCode = (hashCode * 397) ^ BarcodeFormat.GetHashCode();
                hashCode = (hashCode * 397) ^ BarcodeSubType.GetHashCode();
                return hashCode;
            }
        }

        public override string ToString()
        {
            // Any format other than QR_CODE, including null, returns BarcodeValue as it stands,
            // which may itself be null.
            if (BarcodeFormat != global::ZXing.BarcodeFormat.QR_CODE)
            {
                return BarcodeValue;
            }
            switch (BarcodeSubType)
            {
                // None is handled like Url, so a QR code with no subtype yields only the Url
                // property.
                case BarcodeSubType.None:
                case BarcodeSubType.Url:
                    return Url;
                case BarcodeSubType.Phone:
                    return Phone;
                // The remaining subtypes build a vCard. The name, organization and title are
                // copied whether or not they are blank, and they count toward any only when they
                // hold non-whitespace text.
                default:
                    var any = !String.IsNullOrWhiteSpace(LastName) ||
                            !String.IsNullOrWhiteSpace(FirstName) ||
                            !String.IsNullOrWhiteSpace(Organization) ||
                            !String.IsNullOrWhiteSpace(Position);
                    var vCard = new vCard()
                    {
                        FamilyName = LastName,
                        GivenName = FirstName,
                        Organization = Organization,
                        Title = Position
                    };
                    // Each optional contact entry is added only when it has visible text, and
                    // adding one sets any; the mobile number is tagged cellular and Phone is
                    // tagged work.
                    if (!String.IsNullOrWhiteSpace(Url))
                    {
                        vCard.Websites.Add(new vCardWebsite(Url));
                        any = true;
                    }
                    if (!String.IsNullOrWhiteSpace(MobilePhone))
                    {
                        vCard.Phones.Add(new vCardPhone(MobilePhone, vCardPhoneTypes.Cellular));
                        any = true;
                    }
                    if (!String.IsNullOrWhiteSpace(Phone))
                    {
                        vCard.Phones.Add(new vCardPhone(Phone, vCardPhoneTypes.Work));
                        any = true;
                    }
                    if (!String.IsNullOrWhiteSpace(Email))
                    {
                        vCard.EmailAddresses.Add(new vCardEmailAddress(Email));
                        any = true;
                    }

                    // When every contact field is empty or whitespace, the method returns null
                    // rather than an empty vCard.
                    if (!any)
                    {
                        return null;
                    }

                    // The standard writer serializes the card into the StringWriter, whose
                    // buffered text becomes the result.
                    using (var writer = new StringWriter())
                    {
                        var standardWriter = new vCardStandardWriter();
                        standardWriter.Write(vCard, writer);
                        return writer.ToString();
                    }
            }
        }
    }
}
