// Stand-in for the imaging library: its licence types. The stand-in holds no licence, so Current is null.
using System;

namespace Aurigma.GraphicsMill.Licensing
{
    public sealed class License : System.ComponentModel.License
    {
        private License()
        {
        }

        /// <summary>The applied licence; none is ever applied to the stand-in.</summary>
        public static License Current => null;

        public override string LicenseKey => null;

        public override void Dispose()
        {
        }
    }

    public class LicenseException : Exception
    {
        public LicenseException(string message) : base(message)
        {
        }
    }
}
