/*
 * Lets the user mail the exported notes over SMTP. The constructor fills the fields from the
 * shared info object and the body from mail.txt. Pressing send copies the four fields back into
 * that same object before trying, so edits are kept even when sending fails. On success the window
 * closes; otherwise the exception message is shown.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Windows.Forms;

namespace WelriLin
{
    /// <summary>
    /// 把导出的书摘批注（mail.txt）通过SMTP服务器发到邮箱。邮件设置来自info，发送时写回info，
    /// 由Form1关闭时保存到config.txt。
    /// </summary>
    public class SendMail : Form
    {
        private info configInfo;
        private TextBox txtServer = new TextBox();
        private TextBox txtFrom = new TextBox();
        private TextBox txtPassword = new TextBox();
        private TextBox txtTo = new TextBox();
        private TextBox txtBody = new TextBox();
        private Button btnSend = new Button();

        public SendMail(info cfg)
        {
            configInfo = cfg;
            txtServer.Text = cfg.SMTP_Server;
            txtFrom.Text = cfg.Mail_From;
            txtPassword.Text = cfg.Mail_Password;
            txtPassword.PasswordChar = '*';
            txtTo.Text = cfg.Mail_To;
            // mail.txt must exist in the startup folder when the window is built, or ReadAllText
            // throws and no form appears.
            txtBody.Text = File.ReadAllText(Application.StartupPath + @"\mail.txt");
            txtBody.Multiline = true;
            txtBody.ScrollBars = ScrollBars.Both;

            AddRow("SMTP服务器:", txtServer, 0);
            AddRow("发件人:", txtFrom, 1);
            AddRow("密码:", txtPassword, 2);
            AddRow("收件人:", txtTo, 3);
            txtBody.SetBounds(10, 130, 460, 220);
            btnSend.SetBounds(390, 360, 80, 28);
            btnSend.Text = "发送";
            btnSend.Click += new EventHandler(this.btnSend_Click);
            this.Controls.Add(txtBody);
            this.Controls.Add(btnSend);
            this.ClientSize = new Size(480, 400);
            this.Text = "发送书摘到邮箱";
        }

        private void AddRow(string caption, TextBox box, int row)
        {
            Label label = new Label();
            label.Text = caption;
            // Rows are 28 pixels apart: row 3 puts its box at y=94 and its label at y=96, clear of
            // the body at y=130.
            label.SetBounds(10, 12 + row * 28, 90, 20);
            box.SetBounds(100, 10 + row * 28, 370, 20);
            this.Controls.Add(label);
            this.Controls.Add(box);
        }

        private void btnSend_Click(object sender, EventArgs e)
        {
            configInfo.SMTP_Server = txtServer.Text;
            configInfo.Mail_From = txtFrom.Text;
            configInfo.Mail_Password = txtPassword.Text;
            configInfo.Mail_To = txtTo.Text;
            try
            {
                // 服务器写成 主机 或 主机:端口
                string[] server = txtServer.Text.Split(':');
                // "host:2525" gives that host and port 2525, while a bare host uses SmtpClient's
                // default port. A non-numeric port makes int.Parse throw, which the catch reports.
                SmtpClient smtp = server.Length > 1 ? new SmtpClient(server[0], int.Parse(server[1])) : new SmtpClient(server[0]);
                // With an empty password the mail goes out without credentials.
                if (txtPassword.Text != "")
                {
                    smtp.Credentials = new NetworkCredential(txtFrom.Text, txtPassword.Text);
                }
                MailMessage mail = new MailMessage(txtFrom.Text, txtTo.Text, "多看书摘批注", txtBody.Text);
                // UTF-8 for both subject and body keeps the Chinese text intact.
                mail.SubjectEncoding = Encoding.UTF8;
                mail.BodyEncoding = Encoding.UTF8;
                smtp.Send(mail);
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "发送失败");
            }
        }
    }
}
