/*
 * Runs the WiFi sync against a writable pyftpdlib server on a free port that serves a scratch
 * folder as the Kindle, with Form1 set to WiFi at that address. The folder holds .dkx files with
 * the Modified tag in DK_Documents and documents, a .dkx one folder deeper, and two books. Each
 * test gets its own server and form.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace WelriLin.Tests
{
    public class WifiTests : IDisposable
    {
        private readonly string kindle = App.NewDir();
        private readonly LocalServer ftp;
        private readonly Form1 form;

        public WifiTests()
        {
            App.Write(kindle, "DK_Documents/a.dkx", "<Modified>1</Modified>");
            App.Write(kindle, "DK_Documents/a.pdf", "book a");
            App.Write(kindle, "DK_Documents/a.sdr/x.dkx", "inside a subfolder");
            App.Write(kindle, "documents/b.dkx", "<Modified>1</Modified>");
            App.Write(kindle, "documents/b.txt", "book b");
            ftp = new LocalServer("-m pyftpdlib -i 127.0.0.1 -p {0} -w -d " + kindle);
            form = App.Start("useWIFI=True\nWIFI_IP=127.0.0.1:" + ftp.Port + "\n");
        }

        public void Dispose()
        {
            form.Dispose();
            ftp.Dispose();
        }

        private string[] Downloaded()
        {
            return Directory.GetFiles(App.Backup, "*", SearchOption.AllDirectories);
        }

        [Fact]
        public void DownloadThroughChilkatStopsAtItsLicence()
        {
            App.Click(form, "button_SyncToLocal_Click");
            // On the Chilkat path the component refuses every call because it was never unlocked,
            // yet the label still reports the download as complete and nothing lands in backup/.
            Assert.Equal("下载完成。", App.Get<Label>(form, "lblMsg").Text);
            Assert.Empty(Downloaded());
        }

        [Fact]
        public void DownloadFetchesDkxOnlyOrEveryFileWithBooks()
        {
            App.Get<CheckBox>(form, "chbUseExtral").Checked = false;
            App.Click(form, "button_SyncToLocal_Click");
            // Only a.dkx and b.dkx arrive: x.dkx inside a.sdr is not fetched, since the listing
            // keeps files and skips folders.
            Assert.Equal(2, Downloaded().Length);
            Assert.Equal("<Modified>1</Modified>", File.ReadAllText(Path.Combine(App.Backup, "DK_Documents", "a.dkx")));
            Assert.True(File.Exists(Path.Combine(App.Backup, "documents", "b.dkx")));

            App.Get<CheckBox>(form, "checkBox_Book").Checked = true;
            App.Click(form, "button_SyncToLocal_Click");
            // With books, a.pdf and b.txt join them, making four.
            Assert.Equal(4, Downloaded().Length);
            Assert.Equal("book b", File.ReadAllText(Path.Combine(App.Backup, "documents", "b.txt")));
        }

        [Fact]
        public void UploadPutsScannedAndDroppedFilesIntoDocuments()
        {
            App.Get<CheckBox>(form, "chbUseExtral").Checked = false;
            App.Write(App.Backup, "DK_Documents/c.dkx", "<Modified>1</Modified>");
            App.Click(form, "button_Scan_Click");
            string book = App.Write(App.NewDir(), "新书.txt", "new book");
            App.Drop(form, book);
            App.Click(form, "Button_SyncToKindle_Click");
            string uploaded = Path.Combine(kindle, "documents", "新书.txt");
            // Uploads run in the background, so the test polls until each file exists with its
            // full content.
            Assert.True(App.WaitFor(() => File.Exists(uploaded) && File.ReadAllText(uploaded) == "new book"));
            string scanned = Path.Combine(kindle, "documents", "c.dkx");
            Assert.True(App.WaitFor(() => File.Exists(scanned) && File.ReadAllText(scanned) == "<Modified>1</Modified>"));
        }
    }
}
