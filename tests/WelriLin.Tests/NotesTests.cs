/*
 * Covers the notes path: scanning backup/ for changed .dkx files, exporting several books into one
 * text, and opening the comment and data windows on the selected list entry. StartWith copies data
 * files into backup/ at the given relative paths after Form1 has started.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace WelriLin.Tests
{
    public class NotesTests
    {
        private static Form1 StartWith(params string[] files)
        {
            Form1 f = App.Start(null);
            foreach (string file in files)
            {
                // Only the file name picks the source in data/; the relative path decides where it
                // lands in backup/.
                App.Write(App.Backup, file, File.ReadAllText(App.Data(Path.GetFileName(file))));
            }
            return f;
        }

        [Fact]
        public void ScanListsNestedModifiedDkxOnlyWithoutTheBackupPath()
        {
            using (Form1 f = StartWith(@"DK_Documents/sub/notes.dkx", "plain.dkx"))
            {
                // The list must hold just the nested notes.dkx, shown relative to backup/, so
                // neither plain.dkx nor this .txt with a Modified tag may appear.
                File.WriteAllText(Path.Combine(App.Backup, "notes.txt"), "<Modified>1</Modified>");
                App.Click(f, "button_Scan_Click");
                string entry = Path.Combine("DK_Documents", "sub", "notes.dkx");
                Assert.Equal(new object[] { entry }, App.Get<ListBox>(f, "listBox1").Items.Cast<object>());
            }
        }

        [Fact]
        public void ExportJoinsBooksInListOrderWithoutRepeatingNotes()
        {
            DuoKanXml dkx = new DuoKanXml();
            string text = "";
            foreach (string file in new[] { "notes.dkx", "digests.dkx" })
            {
                dkx.ReadXml(App.Data(file));
                text += dkx.ExportComments();
            }

            Assert.Matches(new Regex("红楼梦.*第一回.*满纸荒唐言.*假作真时真亦假.*太虚幻境的对联.*围城.*城外的人想冲进去", RegexOptions.Singleline), text);
            // Reusing one DuoKanXml must not carry rows over, so the digest from notes.dkx appears
            // exactly once.
            Assert.Single(Regex.Matches(text, "满纸荒唐言"));
            Assert.DoesNotContain("书签处的文字", text);
            Assert.EndsWith("\n", text);
        }

        [Fact]
        public void CommentsAndDataViewOpenOnTheSelectedEntry()
        {
            using (Form1 f = StartWith("notes.dkx"))
            {
                App.Click(f, "button_ViewComments_Click");
                // With nothing selected, the button opens no window.
                Assert.Empty(Application.OpenForms.OfType<Comments>());

                App.Click(f, "button_Scan_Click");
                App.Get<ListBox>(f, "listBox1").SelectedIndex = 0;
                App.Click(f, "button_ViewComments_Click");
                App.Click(f, "buttonViewDataset_Click");

                Comments comments = Application.OpenForms.OfType<Comments>().Single();
                DataGridView grid = App.Get<DataGridView>(comments, "grid");
                // Four rows means the grid shows every ReadingDataItem row whatever its Type,
                // unlike the text export.
                Assert.Equal(4, grid.Rows.Count);
                Assert.Equal("太虚幻境的对联", grid.Rows[2].Cells["UserContent"].Value);
                comments.Close();

                DataView view = Application.OpenForms.OfType<DataView>().Single();
                System.Data.DataSet ds = (System.Data.DataSet)App.Get<DataGrid>(view, "grid").DataSource;
                Assert.Equal(4, ds.Tables["ReadingDataItem"].Rows.Count);
                Assert.Equal("红楼梦", ds.Tables["BookInfo"].Rows[0]["BookName"]);
                view.Close();

                // The dropped file goes after the scanned entry, so index 1 selects it.
                App.Drop(f, App.Data("digests.dkx"));
                App.Get<ListBox>(f, "listBox1").SelectedIndex = 1;
                App.Click(f, "button_ViewComments_Click");
                comments = Application.OpenForms.OfType<Comments>().Single();
                Assert.Equal("城外的人想冲进去，城里的人想逃出来", App.Get<DataGridView>(comments, "grid").Rows[0].Cells["BookContent"].Value);
                comments.Close();
            }
        }
    }
}
