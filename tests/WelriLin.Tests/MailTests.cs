/*
 * Follows the mail path end to end. It scans one backed-up file and drops another, then exports to
 * mail and checks SendMail's body and that mail.txt is gone. Finally it sends through a local
 * aiosmtpd Mailbox and decodes what arrived.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace WelriLin.Tests
{
    public class MailTests
    {
        [Fact]
        public void ExportToMailOpensSendMailThatMailsTheNotes()
        {
            string maildir = Path.Combine(App.NewDir(), "maildir");
            using (LocalServer smtp = new LocalServer("-m aiosmtpd -n -l 127.0.0.1:{0} -c aiosmtpd.handlers.Mailbox " + maildir))
            using (Form1 f = App.Start(null))
            {
                File.Copy(App.Data("notes.dkx"), Path.Combine(App.Backup, "notes.dkx"));
                App.Click(f, "button_Scan_Click");
                App.Drop(f, App.Data("digests.dkx"));
                App.Get<RadioButton>(f, "radioButton_Mail").Checked = true;
                App.Click(f, "button_Save2TXT_Click");

                DuoKanXml dkx = new DuoKanXml();
                dkx.ReadXml(App.Data("notes.dkx"));
                // The expected text reads and exports each file in list order and joins the
                // results: the scanned entry first, then the dropped one.
                string export = dkx.ExportComments();
                dkx.ReadXml(App.Data("digests.dkx"));
                export += dkx.ExportComments();
                SendMail mail = Application.OpenForms.OfType<SendMail>().Single();
                Assert.Equal(export, App.Get<TextBox>(mail, "txtBody").Text);
                Assert.False(File.Exists(Path.Combine(App.Dir, "mail.txt")));

                App.Get<TextBox>(mail, "txtServer").Text = "127.0.0.1:" + smtp.Port;
                App.Get<TextBox>(mail, "txtFrom").Text = "reader@localhost";
                App.Get<TextBox>(mail, "txtTo").Text = "me@localhost";
                App.Click(mail, "btnSend_Click");

                // The Mailbox handler stores each message as one file under new/, so Single also
                // proves that exactly one message was sent.
                string received = Directory.GetFiles(Path.Combine(maildir, "new")).Select(File.ReadAllText).Single();
                Assert.Contains("To: me@localhost", received);
                Assert.Contains("Content-Transfer-Encoding: base64", received);
                // The body starts after the first blank line and arrives base64 encoded because of
                // the UTF-8 body, so it is decoded before comparing.
                string body = received.Substring(received.IndexOf("\n\n") + 2);
                Assert.Equal(export, Encoding.UTF8.GetString(Convert.FromBase64String(body)));
                // A successful send closes the window.
                Assert.Empty(Application.OpenForms.OfType<SendMail>());
            }
        }
    }
}
