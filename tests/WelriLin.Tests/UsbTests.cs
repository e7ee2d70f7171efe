/*
 * Drives the USB sync by calling Form1's private SyncToLocal and SyncToKindle on a scratch folder
 * used as the Kindle's root. xUnit builds a new instance per test, so every test gets a fresh
 * folder and a Form1 with useWIFI off and an empty backup/. The folder holds a .dkx in
 * DK_BookStore, a .dkx and a .pdf in DK_Documents/sub, and a .txt in documents.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace WelriLin.Tests
{
    public class UsbTests : IDisposable
    {
        private readonly string kindle = App.NewDir();
        private readonly Form1 form = App.Start("useWIFI=False\n");

        public UsbTests()
        {
            App.Set(form, "path_Kindle", kindle);
            App.Write(kindle, "DK_BookStore/s.dkx", "store notes");
            App.Write(kindle, "DK_Documents/sub/a.dkx", "notes a");
            App.Write(kindle, "DK_Documents/sub/a.pdf", "book a");
            App.Write(kindle, "documents/b.txt", "book b");
        }

        public void Dispose()
        {
            form.Dispose();
        }

        private string Local(string relative)
        {
            return Path.Combine(App.Backup, relative);
        }

        [Fact]
        public void BackupWithBooksCopiesEveryFileAndSavesBackuped()
        {
            App.Get<CheckBox>(form, "checkBox_Book").Checked = true;
            App.Call(form, "SyncToLocal", kindle);

            Assert.Equal("store notes", File.ReadAllText(Local("DK_BookStore/s.dkx")));
            Assert.Equal("notes a", File.ReadAllText(Local("DK_Documents/sub/a.dkx")));
            Assert.Equal("book a", File.ReadAllText(Local("DK_Documents/sub/a.pdf")));
            Assert.Equal("book b", File.ReadAllText(Local("documents/b.txt")));
            MyConfig m = new MyConfig();
            m.readconfig(App.Config);
            // The backup run leaves KindleBackuped=True in config.txt, read back here through
            // MyConfig.
            Assert.True(m.cfg.KindleBackuped);
        }

        [Fact]
        public void BackupOfNotesMirrorsDkxOnlyAndCopiesEqualTimes()
        {
            string old = App.Write(App.Backup, "documents/old.dkx", "gone from the Kindle");
            string kept = App.Write(App.Backup, "documents/kept.pdf", "local book");
            string same = App.Write(App.Backup, "DK_Documents/sub/a.dkx", "OTHER a");
            // Both copies get the same timestamp to show that equal times still copy: the local
            // "OTHER a" must become "notes a".
            DateTime time = new DateTime(2012, 6, 1, 10, 0, 0);
            File.SetLastWriteTime(same, time);
            File.SetLastWriteTime(Path.Combine(kindle, "DK_Documents/sub/a.dkx"), time);

            App.Call(form, "SyncToLocal", kindle);

            Assert.Equal("notes a", File.ReadAllText(same));
            // Without checkBox_Book only .dkx files are mirrored. Books are not copied and
            // old.dkx, absent on the Kindle, is deleted, yet the local kept.pdf stays.
            Assert.False(File.Exists(Local("DK_Documents/sub/a.pdf")));
            Assert.False(File.Exists(Local("documents/b.txt")));
            Assert.False(File.Exists(old));
            Assert.True(File.Exists(kept));
        }

        [Fact]
        public void RestoreMirrorsBackupOntoTheKindle()
        {
            App.Get<CheckBox>(form, "checkBox_Book").Checked = true;
            App.Call(form, "SyncToLocal", kindle);
            // After a full backup, removing b.txt and adding c.txt locally must both be mirrored
            // onto the Kindle.
            File.Delete(Local("documents/b.txt"));
            App.Write(App.Backup, "documents/c.txt", "book c");

            App.Call(form, "SyncToKindle", kindle);

            Assert.False(File.Exists(Path.Combine(kindle, "documents/b.txt")));
            Assert.Equal("book c", File.ReadAllText(Path.Combine(kindle, "documents/c.txt")));
            Assert.Equal("notes a", File.ReadAllText(Path.Combine(kindle, "DK_Documents/sub/a.dkx")));
        }
    }
}
