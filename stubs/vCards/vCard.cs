// Stand-in for the Thought.vCards library: the contact fields that 002's barcode data sets, written as vCard text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Thought.vCards
{
    public class vCard
    {
        public string FamilyName { get; set; }
        public string GivenName { get; set; }
        public string Organization { get; set; }
        public string Title { get; set; }
        public List<vCardPhone> Phones { get; } = new List<vCardPhone>();
        public List<vCardEmailAddress> EmailAddresses { get; } = new List<vCardEmailAddress>();
        public List<vCardWebsite> Websites { get; } = new List<vCardWebsite>();
    }

    /// <summary>
    /// Only Cellular and Work are defined in this stub; the library's enum has more phone types,
    /// such as Home and Fax.
    /// </summary>
    [Flags]
    public enum vCardPhoneTypes
    {
        Default = 0,
        Cellular = 1,
        Work = 2
    }

    public class vCardPhone
    {
        public vCardPhone(string fullNumber, vCardPhoneTypes phoneType)
        {
            FullNumber = fullNumber;
            PhoneType = phoneType;
        }

        public string FullNumber { get; }
        public vCardPhoneTypes PhoneType { get; }
    }

    public class vCardEmailAddress
    {
        public vCardEmailAddress(string address)
        {
            Address = address;
        }

        public string Address { get; }
    }

    public class vCardWebsite
    {
        public vCardWebsite(string url)
        {
            Url = url;
        }

        public string Url { get; }
    }

    /// <summary>
    /// Writes a card as vCard 3.0 text (RFC 2426), one property a line.
    /// </summary>
    public class vCardStandardWriter
    {
        public void Write(vCard card, TextWriter output)
        {
            var given = Escape(card.GivenName);
            var family = Escape(card.FamilyName);
            output.Write("BEGIN:VCARD\r\nVERSION:3.0\r\n");
            output.Write("N:" + family + ";" + given + ";;;\r\n");
            output.Write("FN:" + string.Join(" ", new[] { given, family }.Where(x => x.Length > 0)) + "\r\n");
            if (!string.IsNullOrEmpty(card.Organization))
            {
                output.Write("ORG:" + Escape(card.Organization) + "\r\n");
            }
            if (!string.IsNullOrEmpty(card.Title))
            {
                output.Write("TITLE:" + Escape(card.Title) + "\r\n");
            }
            foreach (var phone in card.Phones)
            {
                var types = new List<string>();
                if (phone.PhoneType.HasFlag(vCardPhoneTypes.Cellular)) types.Add("CELL");
                if (phone.PhoneType.HasFlag(vCardPhoneTypes.Work)) types.Add("WORK");
                output.Write("TEL" + (types.Count > 0 ? ";TYPE=" + string.Join(",", types) : "") + ":" + Escape(phone.FullNumber) + "\r\n");
            }
            foreach (var email in card.EmailAddresses)
            {
                output.Write("EMAIL;TYPE=INTERNET:" + Escape(email.Address) + "\r\n");
            }
            foreach (var site in card.Websites)
            {
                output.Write("URL:" + Escape(site.Url) + "\r\n");
            }
            output.Write("END:VCARD\r\n");
        }

        private static string Escape(string value)
        {
            return (value ?? "").Replace(@"\", @"\\").Replace(",", @"\,").Replace(";", @"\;").Replace("\r\n", @"\n").Replace("\n", @"\n");
        }
    }
}
