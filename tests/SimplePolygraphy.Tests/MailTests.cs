/*
 * Checks that mail the site sends reaches the server named in its mail configuration, with the
 * right envelope, subject and body. ReceiveOne plays a minimal SMTP server on a listener that the
 * test opens on a free loopback port. The test points mail.config at that port, adds a page that
 * calls the site's mail sender, requests the page, and then reads what the server was sent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace SimplePolygraphy.Tests
{
    [Collection("Site")]
    public class MailTests
    {
        private readonly Site _site;

        public MailTests(Site site)
        {
            _site = site;
        }

        /// <summary>An SMTP receiver on 127.0.0.1 that takes one mail and gives back its commands and the lines of its message.</summary>
        private static Task<(List<string> Commands, List<string> Data)> ReceiveOne(TcpListener listener)
        {
            // Only one connection is accepted, so the task's Result waits until the site connects
            // and then sends QUIT or closes the connection.
            return Task.Run(() =>
            {
                var (lines, data) = (new List<string>(), new List<string>());
                using (var client = listener.AcceptTcpClient())
                using (var stream = client.GetStream())
                using (var reader = new StreamReader(stream, Encoding.ASCII))
                using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
                {
                    writer.WriteLine("220 test");
                    for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
                    {
                        lines.Add(line);
                        // After DATA the message lines are kept apart from the commands until the
                        // lone dot. The reply after them is then 250, since the current line is
                        // the dot.
                        if (line == "DATA")
                        {
                            writer.WriteLine("354 go on");
                            for (line = reader.ReadLine(); line != "."; line = reader.ReadLine())
                                data.Add(line);
                        }
                        // Any command but QUIT gets 250 OK, EHLO and RCPT included.
                        writer.WriteLine(line.StartsWith("QUIT") ? "221 bye" : "250 OK");
                        if (line.StartsWith("QUIT"))
                            break;
                    }
                }
                return (lines, data);
            });
        }

        [Fact]
        public void TheTemplatedMessageGoesThroughTheConfiguredServer()
        {
            // Port 0 lets the system pick a free port, and the config then names that port in
            // place of 25.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var received = ReceiveOne(listener);
            var email = Path.Combine(_site.SiteFolder, "Configuration/email");
            File.WriteAllText(Path.Combine(email, "mail.config"), File.ReadAllText(Path.Combine(email, "mail.config"))
                .Replace("<Port>25</Port>", $"<Port>{((IPEndPoint) listener.LocalEndpoint).Port}</Port>"));
            File.WriteAllText(Path.Combine(_site.SiteFolder, "MailTest.aspx"), "<%@ Page Language=\"C#\" %><% " +
                "SimplePolygraphy.Code.Mail.Sender.Send(new[] { \"a@example.com\", \"b@example.com\" }, \"Order\", Request[\"m\"]); %>sent");

            Assert.Equal("sent", _site.Client.GetStringAsync("MailTest.aspx?m=Hello%20there").Result);
            var (commands, data) = received.Result;
            listener.Stop();

            Assert.Contains("MAIL FROM:<simplepolygraphy@localhost>", commands);
            Assert.Contains("RCPT TO:<a@example.com>", commands);
            Assert.Contains("RCPT TO:<b@example.com>", commands);
            Assert.Contains("Subject: Order", data);
            // Everything after the first blank line, which ends the headers, is joined and decoded
            // from base64 as UTF-8.
            var body = Encoding.UTF8.GetString(Convert.FromBase64String(string.Concat(data.GetRange(data.IndexOf("") + 1, data.Count - data.IndexOf("") - 1))));
            // MailTemplate.txt: the time stamp, a blank line, the message.
            Assert.Matches(@"^\d{1,2} \w{3} \d{4} .*\n\nHello there\n$", body);
        }
    }
}
