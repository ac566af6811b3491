// Stand-in for HigLabo's SMTP client (not served): the members the program calls, handing on to System.Net.Mail.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using HigLabo.Net.Mail;
using SysMail = System.Net.Mail;

namespace HigLabo.Net.Mail
{
    public enum TransferEncoding
    {
        SevenBit,
        Base64,
        QuotedPrintable
    }

    public class MailAddress
    {
        public MailAddress(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}

namespace HigLabo.Net.Smtp
{
    public enum SmtpAuthenticateMode
    {
        Auto,
        None,
        Login
    }

    public class SmtpMessage
    {
        public TransferEncoding ContentTransferEncoding { get; set; }
        public TransferEncoding HeaderTransferEncoding { get; set; }
        public string Subject { get; set; }
        public string BodyText { get; set; }
        public MailAddress From { get; set; }
        public List<MailAddress> To { get; } = new List<MailAddress>();
    }

    public class SendMailResult
    {
        public bool SendSuccessful { get; internal set; }

        /// <summary>The SMTP status of a failed send, or "Ok".</summary>
        public string State { get; internal set; }
    }

    public class SmtpClient : IDisposable
    {
        public string ServerName { get; set; }
        public int Port { get; set; } = 25;
        public bool Ssl { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public SmtpAuthenticateMode AuthenticateMode { get; set; }

        public SendMailResult SendMail(SmtpMessage message)
        {
            using (var client = new SysMail.SmtpClient(ServerName, Port) { EnableSsl = Ssl })
            using (var mail = new SysMail.MailMessage { From = new SysMail.MailAddress(message.From.Value), Subject = message.Subject, Body = message.BodyText })
            {
                // System.Net.Mail picks the authentication mechanism itself: Login and Auto both send the credentials.
                if (AuthenticateMode != SmtpAuthenticateMode.None && !string.IsNullOrEmpty(UserName))
                    client.Credentials = new NetworkCredential(UserName, Password);
                // UTF-8 text: System.Net.Mail picks the transfer encodings itself.
                mail.SubjectEncoding = mail.HeadersEncoding = mail.BodyEncoding = Encoding.UTF8;
                foreach (var to in message.To)
                    mail.To.Add(to.Value);
                try
                {
                    client.Send(mail);
                    return new SendMailResult { SendSuccessful = true, State = "Ok" };
                }
                catch (SysMail.SmtpException ex)
                {
                    return new SendMailResult { SendSuccessful = false, State = $"{ex.StatusCode}: {ex.Message}" };
                }
            }
        }

        /// <summary>
        /// Empty in this stub, since each SendMail creates and disposes its own System.Net.Mail
        /// client, unlike HigLabo's client, whose Dispose closes its socket connection.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
