using System.Xml.Serialization;

namespace SimplePolygraphy.Code.Mail {
	public class Configuration {
		public Configuration() {}

		// SMTP server name
		public string SmtpServerName;

		// 'true' if SSL(TLS) must enable'
		public bool SslEnabled;

		// port number to connected SMTP server (25 or 587)
		public ushort Port = 25;

		// Sender email address
		public string From;

		// Authentication information
		public string Login;
		public string Password;

		// Authentication Method
		public AuthMode AuthMethod = AuthMode.None;

		// Message template
		public string TemplateFileName = "MailTemplate.txt";

		public enum AuthMode {
			[XmlEnum(Name = "login")]
			Login,
			[XmlEnum(Name = "auto")]
			Auto,
			[XmlEnum(Name = "none")]
			None,
		}
	}
}
