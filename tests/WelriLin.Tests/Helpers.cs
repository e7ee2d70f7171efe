/*
 * App resets the program folder before each Form1, reaches Form1's non-public fields and handlers
 * by reflection, and makes scratch folders and files. LocalServer runs a python3 module on a free
 * loopback port, waits until it accepts connections, and kills it on Dispose.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using WelriLin;
using Xunit;

// Every Form1 shares the test host's folder (backup/, config.txt, mail.txt), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelriLin.Tests
{
    /// <summary>The program's folder as Form1 sees it, and access to Form1's private members.</summary>
    static class App
    {
        public static readonly string Dir = Application.StartupPath;
        public static readonly string Backup = Path.Combine(Dir, "backup");
        public static readonly string Config = Path.Combine(Dir, "config.txt");

        public static string Data(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);
        }

        /// <summary>A Form1 started on an empty backup/ and the given config.txt (none when null).</summary>
        public static Form1 Start(string config)
        {
            // Clearing backup/ and config.txt first means the new Form1 sees nothing left by an
            // earlier test.
            if (Directory.Exists(Backup)) Directory.Delete(Backup, true);
            File.Delete(Config);
            if (config != null) File.WriteAllText(Config, config);
            return new Form1();
        }

        public static T Get<T>(object o, string field)
        {
            // Get also accepts public fields, while Set and Call only look at non-public instance
            // members.
            return (T)o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
        }

        public static void Set(object o, string field, object value)
        {
            o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(o, value);
        }

        public static object Call(object o, string method, params object[] args)
        {
            return o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args);
        }

        public static void Click(object o, string handler)
        {
            // Handlers get a null sender and empty args.
            Call(o, handler, null, EventArgs.Empty);
        }

        public static void Drop(Form1 f, string file)
        {
            DataObject data = new DataObject(DataFormats.FileDrop, new[] { file });
            // One path in FileDrop format, with Link both allowed and chosen, imitates dropping a
            // file on listBox1.
            Call(f, "listBox1_DragDrop", null, new DragEventArgs(data, 0, 0, 0, DragDropEffects.Link, DragDropEffects.Link));
        }

        public static string NewDir()
        {
            // The GUID keeps every scratch folder distinct across tests and runs.
            string dir = Path.Combine(Path.GetTempPath(), "welrilin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string Write(string dir, string relative, string text)
        {
            string file = Path.Combine(dir, relative);
            // Parent folders are created first, so a nested path such as DK_Documents/sub/a.dkx
            // can be written in one call.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
            return file;
        }

        public static bool WaitFor(Func<bool> done)
        {
            // Polls every 100 ms up to 100 times, about ten seconds, then checks once more so the
            // result reflects the final state.
            for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(100);
            return done();
        }
    }

    /// <summary>A python3 server (pyftpdlib or aiosmtpd) on 127.0.0.1, stopped on Dispose.</summary>
    class LocalServer : IDisposable
    {
        public readonly int Port;
        private readonly Process process;

        public LocalServer(string arguments)
        {
            // Binding port 0 lets the OS pick a free port, which is released just before the
            // server is told to use it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // {0} in the arguments receives the port, so "-p {0}" becomes "-p 40123" for port
            // 40123.
            process = Process.Start(new ProcessStartInfo("/usr/bin/python3", string.Format(arguments, Port)) { UseShellExecute = false });
            Assert.True(App.WaitFor(() =>
            {
                try { new TcpClient("127.0.0.1", Port).Close(); return true; }
                catch (SocketException) { return false; }
            }), "server did not start: " + arguments);
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}
