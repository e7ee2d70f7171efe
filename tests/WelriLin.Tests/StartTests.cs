/*
 * Checks what Form1 does with config.txt. On start it creates backup/ and shows the saved WiFi
 * settings. The sync button is relabelled when useWIFI changes, and the settings are saved on
 * close. Dropped files other than .jpg are listed, and the list can be cleared.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace WelriLin.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsSavedWifiSettingsAndTogglesTheSyncButton()
        {
            // The config uses \n line ends, which ReadAllLines splits on as well.
            using (Form1 f = App.Start("useWIFI=False\nWIFI_IP=127.0.0.1:2121\n"))
            {
                Assert.True(Directory.Exists(App.Backup));
                CheckBox wifi = App.Get<CheckBox>(f, "useWIFI");
                Button sync = App.Get<Button>(f, "Button_SyncToKindle");
                Assert.False(wifi.Checked);
                Assert.Equal("127.0.0.1:2121", App.Get<TextBox>(f, "txtIP").Text);
                Assert.Equal("本地--->Kindle", sync.Text);

                wifi.Checked = true;
                Assert.Equal("上传书籍", sync.Text);
            }
        }

        [Fact]
        public void ClosingTheWindowSavesWifiSettings()
        {
            // Showing the form first gives it a window, so Close runs the closing events through
            // which the settings get saved.
            Form1 f = App.Start(null);
            f.Show();
            App.Get<CheckBox>(f, "useWIFI").Checked = false;
            App.Get<TextBox>(f, "txtIP").Text = "127.0.0.1:2121";
            f.Close();

            // A second Form1 reads the config.txt the first one left behind.
            using (Form1 again = new Form1())
            {
                Assert.False(App.Get<CheckBox>(again, "useWIFI").Checked);
                Assert.Equal("127.0.0.1:2121", App.Get<TextBox>(again, "txtIP").Text);
            }
        }

        [Fact]
        public void DroppedFilesAreListedExceptJpgAndTheListClears()
        {
            using (Form1 f = App.Start(null))
            {
                ListBox list = App.Get<ListBox>(f, "listBox1");
                App.Drop(f, App.Data("notes.dkx"));
                App.Drop(f, "/tmp/cover.jpg");
                Assert.Equal(new object[] { App.Data("notes.dkx") }, list.Items.Cast<object>());

                App.Click(f, "btnClearList_Click");
                Assert.Empty(list.Items);
            }
        }
    }
}
