/*
 * Keeps the settings in an info object and maps each public field of info to one Name=value line
 * of a text file, both ways, by reflection. readconfig overwrites only fields whose names appear,
 * so absent lines keep their defaults. writeConfig writes every field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace WelriLin
{
    /// <summary>
    /// 保存在config.txt中的设置。初始值与设计器一致，config.txt中的值覆盖它们。
    /// </summary>
    public class info
    {
        public bool KindleBackuped = false;
        public bool useWIFI = true;
        public string WIFI_IP = "192.168.123.123";
        public string SMTP_Server = "";
        public string Mail_From = "";
        public string Mail_Password = "";
        public string Mail_To = "";
    }

    /// <summary>
    /// 读写config.txt：每个设置一行，格式为 名称=值。
    /// </summary>
    public class MyConfig
    {
        public info cfg = new info();

        public void readconfig(string path)
        {
            if (!File.Exists(path))
            {
                return;
            }
            foreach (string line in File.ReadAllLines(path))
            {
                int i = line.IndexOf('=');
                // The name is whatever comes before the first '=', so a value may itself contain
                // '='. Lines without '=', lines starting with it, and unknown names are skipped.
                FieldInfo f = i > 0 ? typeof(info).GetField(line.Substring(0, i)) : null;
                if (f != null)
                {
                    // ChangeType parses the text, e.g. "False" becomes false for useWIFI; text
                    // that cannot convert throws.
                    f.SetValue(cfg, Convert.ChangeType(line.Substring(i + 1), f.FieldType));
                }
            }
        }

        public void writeConfig(string path)
        {
            List<string> lines = new List<string>();
            foreach (FieldInfo f in typeof(info).GetFields())
            {
                lines.Add(f.Name + "=" + f.GetValue(cfg));
            }
            File.WriteAllLines(path, lines.ToArray());
        }
    }
}
