// Stand-in for WebCamService.FtpClient, the outside FTP client Form1 uses when chbUseExtral is
// unchecked. Only the members Form1 calls; the protocol is left to the framework's
// FtpWebRequest and WebClient, and every transfer opens its own connection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

namespace WebCamService
{
    public class FtpClient
    {
        private string server;
        private NetworkCredential credentials;

        /// <summary>Folder under the server's root, written with backslashes.</summary>
        public string RemotePath = "";

        /// <param name="server">host or host:port</param>
        public FtpClient(string server, string user, string password)
        {
            this.server = server;
            credentials = new NetworkCredential(user, password);
        }

        private string Url(string name)
        {
            string path = RemotePath.Replace('\\', '/').Trim('/');
            return "ftp://" + server + "/" + (path == "" ? "" : path + "/") + name;
        }

        private FtpWebRequest Request(string url, string method)
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Credentials = credentials;
            return request;
        }

        /// <summary>Throws when the server refuses the user.</summary>
        public void Login()
        {
            Request(Url(""), WebRequestMethods.Ftp.PrintWorkingDirectory).GetResponse().Close();
        }

        /// <summary>The files (not folders) in RemotePath whose names match a mask such as *.dkx.</summary>
        public string[] GetFileList(string mask)
        {
            Regex match = new Regex("^" + Regex.Escape(mask).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
            // A Unix listing line: permissions, links, owner, group, size, three date fields, name.
            Regex line = new Regex(@"^([-l])\S*(\s+\S+){7}\s(.+)$");
            List<string> names = new List<string>();
            using (WebResponse response = Request(Url(""), WebRequestMethods.Ftp.ListDirectoryDetails).GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                string s;
                while ((s = reader.ReadLine()) != null)
                {
                    Match m = line.Match(s);
                    if (m.Success && match.IsMatch(m.Groups[3].Value))
                    {
                        names.Add(m.Groups[3].Value);
                    }
                }
            }
            return names.ToArray();
        }

        public void Download(string name, string localPath)
        {
            using (WebClient client = new WebClient())
            {
                client.Credentials = credentials;
                client.DownloadFile(Url(name), localPath);
            }
        }

        /// <summary>Uploads the file under its own name into RemotePath in the background.</summary>
        public IAsyncResult BeginUpload(string localPath, AsyncCallback callback)
        {
            string url = Url(Path.GetFileName(localPath));
            Action upload = delegate
            {
                using (WebClient client = new WebClient())
                {
                    client.Credentials = credentials;
                    client.UploadFile(url, localPath);
                }
            };
            return upload.BeginInvoke(callback, null);
        }

        /// <summary>Nothing stays open between transfers, so a running upload goes on.</summary>
        public void Close()
        {
        }
    }
}
