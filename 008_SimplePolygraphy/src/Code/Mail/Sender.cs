using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Mail;
using System.Net.Mime;
using System.Text;
using System.Web.Hosting;
using System.Xml.Serialization;
using System.IO;

namespace SimplePolygraphy.Code.Mail {
	public static class Sender {
		public static void Send(IEnumerable<string> emails, string subject, string message) {
			var serializer = new XmlSerializer(typeof(Configuration));
			Configuration config;

			var configFile = HostingEnvironment.MapPath("~/Configuration/email/mail.config");

			using (var configReader = new StreamReader(configFile)) {
				config = serializer.Deserialize(configReader) as Configuration;
			}

			if (config == null) {
				throw new MailException($"Mail configuration file {configFile} corrupted");
			}

			if(!Path.IsPathRooted(config.TemplateFileName)) {
				config.TemplateFileName = Path.Combine(HostingEnvironment.MapPath("~/Configuration/email"), config.TemplateFileName);
			}

			using (var client = new SmtpClient(config.SmtpServerName, config.Port) {
				EnableSsl = config.SslEnabled
			}) {
				// System.Net.Mail picks the SMTP authentication mechanism itself: Login and Auto both send the credentials.
				switch(config.AuthMethod) {
					case Configuration.AuthMode.None:
						client.UseDefaultCredentials = false;
						break;
					case Configuration.AuthMode.Login:
					case Configuration.AuthMode.Auto:
						client.Credentials = new NetworkCredential(config.Login, config.Password);
						break;
				}


				string template;
				
				if (File.Exists(config.TemplateFileName)) {
					try {
						template = File.ReadAllText(config.TemplateFileName);
					} catch(Exception ex) {
						throw new MailException($"Unable read template file {config.TemplateFileName}: {ex.Message}", ex);
					}
				} else {
					template = "[TIMESTAMP]: [MESSAGE]";
				}

				message = template
					.Replace("[TIMESTAMP]", DateTime.Now.ToString("d MMM yyyy HH:m:s tt zzz", CultureInfo.InvariantCulture))
					.Replace("[MESSAGE]", message);

				using (var msg = new MailMessage {
					BodyTransferEncoding = TransferEncoding.Base64,
					HeadersEncoding = Encoding.UTF8,
					SubjectEncoding = Encoding.UTF8,
					BodyEncoding = Encoding.UTF8,
					Subject = subject,
					Body = message,
					From = new MailAddress(config.From)
				}) {
					foreach (string email in emails) {
						msg.To.Add(new MailAddress(email));
					}

					try {
						client.Send(msg);
					} catch (SmtpException ex) {
						throw new MailException($"Send mail failed on {ex.StatusCode}: {ex.Message}", ex);
					}
				}
			}
		}
	}
}
