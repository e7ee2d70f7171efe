// Stand-in for the licensed Chilkat FTP component (Chilkat.Ftp2), which no package registry
// serves. Only the members Form1 uses. Its licence check stays in force: no unlock code is
// accepted, and every call on a component that was never unlocked fails (false, 0, no listing)
// and says so in LastErrorText.
namespace Chilkat
{
    public class FtpPercentDoneEventArgs : System.EventArgs
    {
        public int PercentDone;
    }

    public class Ftp2
    {
        private const string NotUnlocked = "The component is not unlocked.";

        public delegate void FtpPercentDoneEventHandler(object sender, FtpPercentDoneEventArgs args);

#pragma warning disable 67
        public event FtpPercentDoneEventHandler OnFtpPercentDone;
#pragma warning restore 67

        public string Hostname;
        public string Username;
        public string Password;
        public bool EnableEvents;
        public bool Passive;
        public string DirListingCharset;
        public string ListPattern;
        public string LastErrorText = "";

        public int NumFilesAndDirs
        {
            get { Refuse(); return 0; }
        }

        public bool UnlockComponent(string unlockCode)
        {
            LastErrorText = "UnlockComponent: the unlock code is not valid. " + NotUnlocked;
            return false;
        }

        public bool Connect() { return Refuse(); }

        public bool ChangeRemoteDir(string dir) { return Refuse(); }

        public bool SetTypeBinary() { return Refuse(); }

        public string GetXmlDirListing(string pattern) { Refuse(); return null; }

        public bool GetIsDirectory(int index) { return Refuse(); }

        public string GetFilename(int index) { Refuse(); return null; }

        public bool GetFile(string remoteFilename, string localFilename) { return Refuse(); }

        public bool PutFile(string localFilename, string remoteFilename) { return Refuse(); }

        public bool Disconnect() { return Refuse(); }

        // A component that was never unlocked transfers nothing, so it never raises
        // OnFtpPercentDone: the call fails and says why.
        private bool Refuse()
        {
            LastErrorText = NotUnlocked;
            return false;
        }
    }
}
