/*
 * Sends one plain-text mail to several addresses, re-reading the SMTP settings from an XML file in
 * the application's Configuration/email folder on each call. The settings are deserialized into
 * Configuration, a relative template path is resolved against that folder, and the template's
 * placeholders are filled before the message is built and sent. A null configuration, an
 * unreadable template and a failed send are raised as MailException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Sockets;
using System.Web.Hosting;
using System.Xml.Serialization;
using HigLabo.Net.Mail;
using HigLabo.Net.Smtp;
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

			// A rooted path is used unchanged; the default "MailTemplate.txt" resolves to the file
			// next to mail.config.
			if(!Path.IsPathRooted(config.TemplateFileName)) {
				config.TemplateFileName = Path.Combine(HostingEnvironment.MapPath("~/Configuration/email"), config.TemplateFileName);
			}

			using (var client = new SmtpClient {
				ServerName = config.SmtpServerName,
				Port = config.Port,
				Ssl = config.SslEnabled,
				UserName = config.Login,
				Password = config.Password
			}) {
				// Maps each AuthMode value one-to-one onto the library's mode.
				switch(config.AuthMethod) {
					case Configuration.AuthMode.None:
						client.AuthenticateMode = SmtpAuthenticateMode.None;
						break;
					case Configuration.AuthMode.Login:
						client.AuthenticateMode = SmtpAuthenticateMode.Login;
						break;
					case Configuration.AuthMode.Auto:
						client.AuthenticateMode = SmtpAuthenticateMode.Auto;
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
					// Without a template file, the body is just the timestamp and the message.
					template = "[TIMESTAMP]: [MESSAGE]";
				}

				// The timestamp is replaced first, so "[TIMESTAMP]" inside the caller's message
				// stays literal. Minutes and seconds are not zero-padded.
				message = template
					.Replace("[TIMESTAMP]", DateTime.Now.ToString("d MMM yyyy HH:m:s tt zzz", CultureInfo.InvariantCulture))
					.Replace("[MESSAGE]", message);

				var msg = new SmtpMessage {
					ContentTransferEncoding = TransferEncoding.Base64,
					HeaderTransferEncoding = TransferEncoding.Base64,
					Subject = subject,
					BodyText = message,
					From = new MailAddress(config.From)
				};

				// All recipients share one message's To list.
				foreach (string email in emails) {
					msg.To.Add(new MailAddress(email));
				}

				var res = client.SendMail(msg);

				if (!res.SendSuccessful) {
					throw new MailException($"Send mail failed on {res.State}");
				}
			}
		}
	}
}
