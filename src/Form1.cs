/*
 * Manages .dkx annotation files, moving them between a device drive or FTP server and a backup
 * folder under the application's startup path. The constructor loads settings from config.txt into
 * configInfo, and the sync handlers and FormClosed write them back. For a chosen drive,
 * DirectoryCopy mirrors fixed folder sets in either direction, and the books checkbox decides
 * whether whole folders or only .dkx files are mirrored. With WIFI checked, the FTP methods
 * instead download those folders, or upload each listed file to the remote documents folder. scan
 * fills listBox1 with .dkx files whose Modified element is 1, and the view and export handlers
 * load list entries into DuoKanXml objects.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Data;
using System.Windows.Forms;
using WebCamService;

namespace WelriLin
{
	/// <summary>
	/// Form1 的摘要说明。
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
        /// <summary>
        /// Passed to UnlockComponent at the start of every Chilkat Ftp2 session. If unlocking
        /// fails, FtpDownload3 and FtpDownload2 return without a message, while FtpUpload2 and
        /// FtpUpload3 show LastErrorText.
        /// </summary>
        const string DLL_Key = "YOUR_CHILKAT_UNLOCK_CODE";
		/// <summary>
		/// Disposed in Dispose when not null, together with the form.
		/// </summary>
		private System.ComponentModel.IContainer components;
        /// <summary>
        /// Holds the files to view, export and upload. Scanned entries are relative to path_Local,
        /// and dropped entries are full paths.
        /// </summary>
        private System.Windows.Forms.ListBox listBox1;
        private System.Windows.Forms.Button button_Scan;
        private System.Windows.Forms.Button button_SyncToLocal;
        private System.Windows.Forms.Button Button_SyncToKindle;
        private System.Windows.Forms.CheckBox checkBox_Book;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Button button_ViewComments;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button button_Save2TXT;
        private System.Windows.Forms.RadioButton radioButton_Mail;
        private System.Windows.Forms.RadioButton radioButton_File;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.RadioButton radioButton_Selected;
        private System.Windows.Forms.RadioButton radioButton_All;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.CheckBox checkBox_Comments;
        private System.Windows.Forms.CheckBox checkBox_Dicts;
        private System.Windows.Forms.CheckBox checkBox_Fonts;
        private System.Windows.Forms.CheckBox checkBox_Screensaver;
        private System.Windows.Forms.GroupBox groupBox5;
        /// <summary>
        /// Chooses FTP transfer to the address in txtIP over folder copies on a chosen drive.
        /// Restored from config at startup and saved on close.
        /// </summary>
        private System.Windows.Forms.CheckBox useWIFI;
        private System.Windows.Forms.TextBox txtIP;
        /// <summary>
        /// Checked by the designer but hidden. While checked, the Chilkat-based FtpDownload3 and
        /// FtpUpload3 run instead of the FtpClient-based FtpDownload and FtpUpload.
        /// </summary>
        private System.Windows.Forms.CheckBox chbUseExtral;
        private System.Windows.Forms.Button btnClearList;
        private System.Windows.Forms.Label lblMsg;
        /// <summary>
        /// Built once from assembly attributes. The sync methods put it back as the caption after
        /// appending a busy warning during a copy.
        /// </summary>
        private string title = Application.ProductName + " v" + Application.ProductVersion + " " + Application.CompanyName;

		/// <summary>
		/// InitializeComponent must run first, because the config values are written into controls
		/// it creates. setControlTxt runs last so the upload button label matches the restored WIFI
		/// state.
		/// </summary>
		public Form1()
		{
			//
			// Windows 窗体设计器支持所必需的
			//
			InitializeComponent();
            // Replaces the caption that the designer code sets.
            this.Text = title;

            // An empty path_Kindle means no drive has been chosen yet. SyncToLocal and
            // SyncToKindle return at once while it stays empty.
            path_Kindle = "";
            KindleBackuped = false;
            // Root for every local copy, scan and FTP download. It is created here so that later
            // DirectoryInfo and Combine calls find it.
            path_Local = Application.StartupPath + "\\backup";
            if (!Directory.Exists(path_Local))
            {
                Directory.CreateDirectory(path_Local);
            }
            // The same config path is passed to every writeConfig call later on.
            config = Application.StartupPath + "\\config.txt";
            // MyConfig only loads the file here. Its cfg object is then kept as configInfo, which
            // later writes copy back.
            MyConfig m = new MyConfig();
            m.readconfig(config);
            configInfo = m.cfg;
            // Restoring the flag lets a drive restore with books checked go ahead in a later
            // session without a new backup.
            KindleBackuped = configInfo.KindleBackuped;
            // Setting Checked to a value that differs from the designer default raises
            // useWIFI_CheckedChanged, which also sets txtIP visibility.
            useWIFI.Checked = configInfo.useWIFI;
            txtIP.Text = configInfo.WIFI_IP;
            // Also needed when the restored value equals the default, because CheckedChanged does
            // not fire then.
            setControlTxt();
            
            // Shared instance that both view handlers reload on every click. The export handler
            // uses its own instance.
            dkx = new DuoKanXml();
		}

		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Managed components are released only on an explicit Dispose, not during
			// finalization.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			// The base form releases its own handle and controls.
			base.Dispose( disposing );
		}

		#region Windows 窗体设计器生成的代码
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.button_Scan = new System.Windows.Forms.Button();
            this.button_SyncToLocal = new System.Windows.Forms.Button();
            this.Button_SyncToKindle = new System.Windows.Forms.Button();
            this.checkBox_Book = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.radioButton_Selected = new System.Windows.Forms.RadioButton();
            this.radioButton_All = new System.Windows.Forms.RadioButton();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.radioButton_File = new System.Windows.Forms.RadioButton();
            this.radioButton_Mail = new System.Windows.Forms.RadioButton();
            this.button_Save2TXT = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.button_ViewComments = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.chbUseExtral = new System.Windows.Forms.CheckBox();
            this.txtIP = new System.Windows.Forms.TextBox();
            this.useWIFI = new System.Windows.Forms.CheckBox();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.checkBox_Comments = new System.Windows.Forms.CheckBox();
            this.checkBox_Screensaver = new System.Windows.Forms.CheckBox();
            this.checkBox_Fonts = new System.Windows.Forms.CheckBox();
            this.checkBox_Dicts = new System.Windows.Forms.CheckBox();
            this.btnClearList = new System.Windows.Forms.Button();
            this.lblMsg = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.SuspendLayout();
            // 
            // listBox1
            // 
            this.listBox1.AllowDrop = true;
            this.listBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.listBox1.FormattingEnabled = true;
            this.listBox1.HorizontalScrollbar = true;
            this.listBox1.ItemHeight = 12;
            this.listBox1.Location = new System.Drawing.Point(3, 15);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new System.Drawing.Size(718, 280);
            this.listBox1.TabIndex = 0;
            this.listBox1.DragDrop += new System.Windows.Forms.DragEventHandler(this.listBox1_DragDrop);
            this.listBox1.DragEnter += new System.Windows.Forms.DragEventHandler(this.listBox1_DragEnter);
            // 
            // button_Scan
            // 
            this.button_Scan.Location = new System.Drawing.Point(3, 304);
            this.button_Scan.Name = "button_Scan";
            this.button_Scan.Size = new System.Drawing.Size(85, 36);
            this.button_Scan.TabIndex = 2;
            this.button_Scan.Text = "扫描本地备份";
            this.button_Scan.UseVisualStyleBackColor = true;
            this.button_Scan.Click += new System.EventHandler(this.button_Scan_Click);
            // 
            // button_SyncToLocal
            // 
            this.button_SyncToLocal.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button_SyncToLocal.Location = new System.Drawing.Point(9, 24);
            this.button_SyncToLocal.Name = "button_SyncToLocal";
            this.button_SyncToLocal.Size = new System.Drawing.Size(98, 25);
            this.button_SyncToLocal.TabIndex = 4;
            this.button_SyncToLocal.Text = "Kindle--->本地";
            this.button_SyncToLocal.UseVisualStyleBackColor = true;
            this.button_SyncToLocal.Click += new System.EventHandler(this.button_SyncToLocal_Click);
            // 
            // Button_SyncToKindle
            // 
            this.Button_SyncToKindle.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.Button_SyncToKindle.Location = new System.Drawing.Point(116, 24);
            this.Button_SyncToKindle.Name = "Button_SyncToKindle";
            this.Button_SyncToKindle.Size = new System.Drawing.Size(98, 25);
            this.Button_SyncToKindle.TabIndex = 5;
            this.Button_SyncToKindle.Text = "本地--->Kindle";
            this.Button_SyncToKindle.UseVisualStyleBackColor = true;
            this.Button_SyncToKindle.Click += new System.EventHandler(this.Button_SyncToKindle_Click);
            // 
            // checkBox_Book
            // 
            this.checkBox_Book.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.checkBox_Book.AutoSize = true;
            this.checkBox_Book.ForeColor = System.Drawing.Color.Red;
            this.checkBox_Book.Location = new System.Drawing.Point(266, 20);
            this.checkBox_Book.Name = "checkBox_Book";
            this.checkBox_Book.Size = new System.Drawing.Size(48, 16);
            this.checkBox_Book.TabIndex = 9;
            this.checkBox_Book.Text = "书籍";
            this.checkBox_Book.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.groupBox4);
            this.groupBox1.Controls.Add(this.groupBox3);
            this.groupBox1.Controls.Add(this.button_Save2TXT);
            this.groupBox1.Controls.Add(this.button2);
            this.groupBox1.Controls.Add(this.button_ViewComments);
            this.groupBox1.Controls.Add(this.listBox1);
            this.groupBox1.Controls.Add(this.button_Scan);
            this.groupBox1.Location = new System.Drawing.Point(4, 81);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(724, 343);
            this.groupBox1.TabIndex = 11;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "本地书摘批注文件列表：（没有书摘、批注或书签的不显示）";
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.radioButton_Selected);
            this.groupBox4.Controls.Add(this.radioButton_All);
            this.groupBox4.Location = new System.Drawing.Point(436, 300);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(139, 42);
            this.groupBox4.TabIndex = 4;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "源";
            // 
            // radioButton_Selected
            // 
            this.radioButton_Selected.AutoSize = true;
            this.radioButton_Selected.Location = new System.Drawing.Point(61, 18);
            this.radioButton_Selected.Name = "radioButton_Selected";
            this.radioButton_Selected.Size = new System.Drawing.Size(71, 16);
            this.radioButton_Selected.TabIndex = 1;
            this.radioButton_Selected.Text = "选中书籍";
            this.radioButton_Selected.UseVisualStyleBackColor = true;
            // 
            // radioButton_All
            // 
            this.radioButton_All.AutoSize = true;
            this.radioButton_All.Checked = true;
            this.radioButton_All.Location = new System.Drawing.Point(7, 18);
            this.radioButton_All.Name = "radioButton_All";
            this.radioButton_All.Size = new System.Drawing.Size(47, 16);
            this.radioButton_All.TabIndex = 0;
            this.radioButton_All.TabStop = true;
            this.radioButton_All.Text = "所有";
            this.radioButton_All.UseVisualStyleBackColor = true;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.radioButton_File);
            this.groupBox3.Controls.Add(this.radioButton_Mail);
            this.groupBox3.Location = new System.Drawing.Point(581, 300);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(138, 42);
            this.groupBox3.TabIndex = 0;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "目的地";
            // 
            // radioButton_File
            // 
            this.radioButton_File.AutoSize = true;
            this.radioButton_File.Checked = true;
            this.radioButton_File.Location = new System.Drawing.Point(6, 19);
            this.radioButton_File.Name = "radioButton_File";
            this.radioButton_File.Size = new System.Drawing.Size(59, 16);
            this.radioButton_File.TabIndex = 4;
            this.radioButton_File.TabStop = true;
            this.radioButton_File.Text = "到文件";
            this.radioButton_File.UseVisualStyleBackColor = true;
            // 
            // radioButton_Mail
            // 
            this.radioButton_Mail.AutoSize = true;
            this.radioButton_Mail.Location = new System.Drawing.Point(71, 18);
            this.radioButton_Mail.Name = "radioButton_Mail";
            this.radioButton_Mail.Size = new System.Drawing.Size(59, 16);
            this.radioButton_Mail.TabIndex = 5;
            this.radioButton_Mail.Text = "到邮箱";
            this.radioButton_Mail.UseVisualStyleBackColor = true;
            // 
            // button_Save2TXT
            // 
            this.button_Save2TXT.Location = new System.Drawing.Point(349, 304);
            this.button_Save2TXT.Name = "button_Save2TXT";
            this.button_Save2TXT.Size = new System.Drawing.Size(81, 36);
            this.button_Save2TXT.TabIndex = 3;
            this.button_Save2TXT.Text = "文本导出";
            this.button_Save2TXT.UseVisualStyleBackColor = true;
            this.button_Save2TXT.Click += new System.EventHandler(this.button_Save2TXT_Click);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(185, 304);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(87, 36);
            this.button2.TabIndex = 2;
            this.button2.Text = "显示详细数据";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.buttonViewDataset_Click);
            // 
            // button_ViewComments
            // 
            this.button_ViewComments.Location = new System.Drawing.Point(94, 304);
            this.button_ViewComments.Name = "button_ViewComments";
            this.button_ViewComments.Size = new System.Drawing.Size(85, 36);
            this.button_ViewComments.TabIndex = 1;
            this.button_ViewComments.Text = "显示书摘批注";
            this.button_ViewComments.UseVisualStyleBackColor = true;
            this.button_ViewComments.Click += new System.EventHandler(this.button_ViewComments_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.chbUseExtral);
            this.groupBox2.Controls.Add(this.txtIP);
            this.groupBox2.Controls.Add(this.useWIFI);
            this.groupBox2.Controls.Add(this.groupBox5);
            this.groupBox2.Controls.Add(this.button_SyncToLocal);
            this.groupBox2.Controls.Add(this.Button_SyncToKindle);
            this.groupBox2.Location = new System.Drawing.Point(4, 4);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(721, 58);
            this.groupBox2.TabIndex = 12;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "同步书摘、批注、书签";
            // 
            // chbUseExtral
            // 
            this.chbUseExtral.AutoSize = true;
            this.chbUseExtral.Checked = true;
            this.chbUseExtral.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chbUseExtral.Font = new System.Drawing.Font("MS UI Gothic", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.chbUseExtral.Location = new System.Drawing.Point(303, 9);
            this.chbUseExtral.Name = "chbUseExtral";
            this.chbUseExtral.Size = new System.Drawing.Size(76, 15);
            this.chbUseExtral.TabIndex = 17;
            this.chbUseExtral.Text = "第三方DLL";
            this.chbUseExtral.UseVisualStyleBackColor = true;
            this.chbUseExtral.Visible = false;
            // 
            // txtIP
            // 
            this.txtIP.Location = new System.Drawing.Point(234, 27);
            this.txtIP.Name = "txtIP";
            this.txtIP.Size = new System.Drawing.Size(100, 19);
            this.txtIP.TabIndex = 16;
            this.txtIP.Text = "192.168.123.123";
            // 
            // useWIFI
            // 
            this.useWIFI.AutoSize = true;
            this.useWIFI.Checked = true;
            this.useWIFI.CheckState = System.Windows.Forms.CheckState.Checked;
            this.useWIFI.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.useWIFI.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.useWIFI.Location = new System.Drawing.Point(220, 9);
            this.useWIFI.Name = "useWIFI";
            this.useWIFI.Size = new System.Drawing.Size(76, 16);
            this.useWIFI.TabIndex = 13;
            this.useWIFI.Text = "使用WIFI";
            this.useWIFI.UseVisualStyleBackColor = true;
            this.useWIFI.CheckedChanged += new System.EventHandler(this.useWIFI_CheckedChanged);
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.checkBox_Comments);
            this.groupBox5.Controls.Add(this.checkBox_Book);
            this.groupBox5.Controls.Add(this.checkBox_Screensaver);
            this.groupBox5.Controls.Add(this.checkBox_Fonts);
            this.groupBox5.Controls.Add(this.checkBox_Dicts);
            this.groupBox5.Location = new System.Drawing.Point(396, 9);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(320, 44);
            this.groupBox5.TabIndex = 15;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "同步内容可选项";
            // 
            // checkBox_Comments
            // 
            this.checkBox_Comments.AutoSize = true;
            this.checkBox_Comments.Checked = true;
            this.checkBox_Comments.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox_Comments.Location = new System.Drawing.Point(168, 20);
            this.checkBox_Comments.Name = "checkBox_Comments";
            this.checkBox_Comments.Size = new System.Drawing.Size(96, 16);
            this.checkBox_Comments.TabIndex = 13;
            this.checkBox_Comments.Text = "书摘批注书签";
            this.checkBox_Comments.UseVisualStyleBackColor = true;
            // 
            // checkBox_Screensaver
            // 
            this.checkBox_Screensaver.AutoSize = true;
            this.checkBox_Screensaver.Location = new System.Drawing.Point(6, 20);
            this.checkBox_Screensaver.Name = "checkBox_Screensaver";
            this.checkBox_Screensaver.Size = new System.Drawing.Size(48, 16);
            this.checkBox_Screensaver.TabIndex = 14;
            this.checkBox_Screensaver.Text = "屏保";
            this.checkBox_Screensaver.UseVisualStyleBackColor = true;
            // 
            // checkBox_Fonts
            // 
            this.checkBox_Fonts.AllowDrop = true;
            this.checkBox_Fonts.AutoSize = true;
            this.checkBox_Fonts.Location = new System.Drawing.Point(114, 20);
            this.checkBox_Fonts.Name = "checkBox_Fonts";
            this.checkBox_Fonts.Size = new System.Drawing.Size(48, 16);
            this.checkBox_Fonts.TabIndex = 11;
            this.checkBox_Fonts.Text = "字体";
            this.checkBox_Fonts.UseVisualStyleBackColor = true;
            // 
            // checkBox_Dicts
            // 
            this.checkBox_Dicts.AutoSize = true;
            this.checkBox_Dicts.Location = new System.Drawing.Point(60, 20);
            this.checkBox_Dicts.Name = "checkBox_Dicts";
            this.checkBox_Dicts.Size = new System.Drawing.Size(48, 16);
            this.checkBox_Dicts.TabIndex = 12;
            this.checkBox_Dicts.Text = "字典";
            this.checkBox_Dicts.UseVisualStyleBackColor = true;
            // 
            // btnClearList
            // 
            this.btnClearList.Location = new System.Drawing.Point(329, 66);
            this.btnClearList.Name = "btnClearList";
            this.btnClearList.Size = new System.Drawing.Size(80, 20);
            this.btnClearList.TabIndex = 5;
            this.btnClearList.Text = "↓清空列表";
            this.btnClearList.UseVisualStyleBackColor = true;
            this.btnClearList.Click += new System.EventHandler(this.btnClearList_Click);
            // 
            // lblMsg
            // 
            this.lblMsg.AutoSize = true;
            this.lblMsg.ForeColor = System.Drawing.Color.LightCoral;
            this.lblMsg.Location = new System.Drawing.Point(14, 66);
            this.lblMsg.Name = "lblMsg";
            this.lblMsg.Size = new System.Drawing.Size(85, 12);
            this.lblMsg.TabIndex = 13;
            this.lblMsg.Text = "当前没有动作。";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(727, 427);
            this.Controls.Add(this.lblMsg);
            this.Controls.Add(this.btnClearList);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Form1";
            this.Text = "多看书摘批注管理器";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form1_FormClosed);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

        /// <summary>
        /// The first line containing a Modified element set to 1 or 0 decides the result. A file
        /// with neither value, or one that can't be read, gives false; the unreadable case also
        /// shows a message. Example: a file with "&lt;Modified&gt;0&lt;/Modified&gt;" on one line
        /// and "&lt;Modified&gt;1&lt;/Modified&gt;" further down gives false, because the first
        /// match wins.
        /// </summary>
        private bool isNewDKX(string filename)
        {
            try
            {
                // The text is read line by line, so scanning stops at the first match instead of
                // loading the whole file.
                StreamReader sr = File.OpenText(filename);
                string s;
                while ((s = sr.ReadLine()) != null)
                {
                    // Trimming leading whitespace doesn't change a Contains match. The element
                    // must sit whole on a single line to be found.
                    s = s.TrimStart();
                    if (s.Contains("<Modified>1</Modified>"))
                    {
                        sr.Close();
                        return true;
                    }
                    else
                        if (s.Contains("<Modified>0</Modified>"))
                        {
                            sr.Close();
                            return false;
                        }
                        else
                            continue;
                }

                // End of file reached without either marker, so the file is treated as unmodified
                // and left out of the list.
                sr.Close();
                return false;
            }
            catch (Exception e)
            {
                // A read error only hides this file. scan continues with the next one.
                MessageBox.Show(e.Message + "\n" + e.Source);
		        return false;
            }
        }

        /// <summary>
        /// path must end with a backslash, because subfolder paths are built by plain
        /// concatenation. Subfolders are listed before the files of the current folder. List
        /// entries store the path relative to path_Local, and the view, export and upload handlers
        /// combine it with path_Local again, which leaves a dropped full path as it is.
        /// </summary>
        public void scan(string path)
        {            
			// Each recursive call has its own try, so an error in one subfolder shows a message
			// and skips only that subfolder. The parent keeps listing its own files.
			try
			{
				//文件夹信息  
                //实例化类  
                DirectoryInfo d = new DirectoryInfo(path);

                //获取该目录下的文件夹列表  
                DirectoryInfo[] direP = d.GetDirectories();

                //遍历数组  
                foreach (DirectoryInfo dirA in direP)
                {
                    // Subfolders are scanned depth-first before this folder's files. In the list,
                    // nested entries therefore come before their parent's files.
                    scan(path + dirA.Name + @"\");
                }
          
                // Only files directly in this folder are matched here. Deeper files are reached
                // through the recursion above.
                FileInfo[] files = d.GetFiles("*.dkx");

                foreach ( FileInfo f in files)
                {
                    // Example: with path_Local "C:\app\backup", the file
                    // "C:\app\backup\documents\a.dkx" is listed as "documents\a.dkx". The full
                    // backup path is removed, then the leading separator is trimmed.
                    if(isNewDKX(f.FullName))
                        listBox1.Items.Add(f.FullName.Replace(Path.GetFullPath(path_Local),"").TrimStart(Path.DirectorySeparatorChar));
                }
            }
			catch(Exception e)
			{
				MessageBox.Show(e.Message + "\n" + e.Source);
			}
        }

        #region 相关属性

        private string strFileInProgress = "";
        private string path_Kindle;//默认无效
        private string path_Local;//默认无效
        private string config;
        private bool KindleBackuped;
        private DuoKanXml dkx;
        private info configInfo;

        private FtpClient ftp;
        private ArrayList remoteDir;
        private int fileNum;
        private int fileNumInProgress;
        
        #endregion

        #region 扫描本地备份

        //扫描本地备份
        private void button_Scan_Click(object sender, System.EventArgs e)
        {
            // Clearing first keeps a rescan from adding duplicate entries. Dropped entries are
            // removed as well.
            listBox1.Items.Clear();
            // The button is disabled while the scan runs on the UI thread, and enabled again
            // afterwards.
            button_Scan.Enabled = false;
            // The trailing backslash is the form of path that scan needs.
            scan(path_Local + "\\");
            button_Scan.Enabled = true;
        }
        #endregion

        #region 同步
        //目录复制,参数copyAll控制了是否复制
        // Returns false when this folder or one of its subfolders failed, after its message is shown.
        private static bool DirectoryCopy(string sourceDirName, string destDirName, bool copyAll)
        {//http://msdn.microsoft.com/zh-cn/library/44e3z1zf(v=VS.80).aspx
            // One try covers the whole folder. A failure here shows a message and returns false,
            // and the files already copied stay in place.
            try
            {
                // Get the subdirectories for the specified directory.
                DirectoryInfo dir = new DirectoryInfo(sourceDirName);

                // A missing source folder becomes an exception, so it takes the same
                // message-and-false path as any other error.
                if (!dir.Exists)
                {
                    throw new DirectoryNotFoundException(
                        "源文件夹不存在或无权限使用: " + sourceDirName);
                }

                // Source subfolders are listed before the destination is touched. They serve both
                // to prune the destination and to recurse.
                DirectoryInfo[] dirs = dir.GetDirectories();
                // If the destination directory doesn't exist, create it. 
                if (!Directory.Exists(destDirName))
                {
                    // CreateDirectory also creates any missing parent folders, so a deep path such
                    // as the dictionary folder can be new on either side.
                    Directory.CreateDirectory(destDirName);
                }


                DirectoryInfo d = new DirectoryInfo(destDirName);

                // Destination subfolders are pruned against the source by name only, one level
                // deep. Deeper levels are pruned by the recursive calls.
                DirectoryInfo[] dDirs = d.GetDirectories();//获取目标的文件夹

                //先删除不包含备份文件的文件夹
                foreach (DirectoryInfo dDir in dDirs)
                {
                    // Names are compared with ==, so the comparison is case-sensitive. On a
                    // case-insensitive file system, a folder named "Books" on one side and "books"
                    // on the other counts as absent.
                    bool found = false;//对应找到
                    foreach (DirectoryInfo sDir in dirs)
                    {//局部的三个文件夹,所以没有使用递归
                        if (dDir.Name == sDir.Name)
                        {
                            found = true;
                            break;
                        }
                    }
                    // A destination subfolder with no source counterpart loses everything when
                    // copyAll is set. Otherwise it loses only its .dkx files, at every depth, and
                    // its other files and folders stay.
                    if (!found)
                    {//不存在备份目录
                        if (copyAll)
                        {
                            dDir.Delete(true);
                        }
                        else
                        {
                            FileInfo[] dkxs = dDir.GetFiles("*.dkx", SearchOption.AllDirectories);
                            foreach (FileInfo dkx in dkxs)
                            {
                                dkx.Delete();
                            }
                        }
                        
                    } 
                }


                // Get the files in the directory and copy them to the new location.
                FileInfo[] files = null;
                // With copyAll false, only .dkx files are copied or deleted in this folder. Book
                // files on either side are left untouched.
                if (copyAll)
                {
                    files = dir.GetFiles();
                }
                else //打印批注时候处理为了效率,处理的是dkx文件
                {
                    files = dir.GetFiles("*.dkx");
                }
               
                FileInfo[] dfiles = null;
                if (copyAll)
                {
                    dfiles = d.GetFiles();
                }
                else //打印批注时候处理为了效率,处理的是dkx文件
                {
                    dfiles = d.GetFiles("*.dkx");
                }
                // Each source file is either copied new, overwritten, or skipped by the size and
                // time rule below.
                foreach (FileInfo file in files)
                {
                    // Target path for this file in the destination folder, used both to read the
                    // existing copy and to write the new one.
                    string temppath = Path.Combine(destDirName, file.Name);
                    //被处理的文件最后修改时间大于复制的目标的时候,则复制,等于时,虽然内容未变化,
                    // 但是也认为修改过了,所以也复制
                    

                    bool isExist = false;

                    foreach (FileInfo dfile in dfiles)
                    {
                        if (file.Name == dfile.Name)
                        {
                            isExist = true;
                            break;
                        }
                    }

                    // isExist comes from the destination listing taken before any copying, so
                    // files added by this loop aren't checked against it.
                    if (isExist)
                    {
                        FileInfo df = new FileInfo(temppath);
                        // An existing file is skipped only when the lengths match and the source
                        // is older, so an equal timestamp also copies. If the lengths differ,
                        // the file is copied even when the destination is newer. Example: both
                        // 2048 bytes, source at 10:00 and destination at 10:05, gives a skip; both
                        // at 10:00 gives an overwrite; 2048 against 2050 bytes gives an overwrite.
                        if (file.Length == df.Length)
                        {//如果长度一致,检查修改时间
                            // CompareTo is negative only when the source is strictly older, which
                            // is the one case that skips the copy.
                            if (file.LastWriteTime.CompareTo(df.LastWriteTime) < 0)
                            {
                                continue;
                            }
                        }
                        //用于Overwrite=true
                        file.CopyTo(temppath, true);
                    }
                    else
                    {
                        // The overwrite flag isn't needed here, because the listing showed no file
                        // with this name.
                        file.CopyTo(temppath);
                    }

                }

                //删除kindle上不存在的文件
                foreach (FileInfo dfile in dfiles)
                {
                    // Destination files that match the same pattern but have no same-named source
                    // file are deleted. This makes the destination an exact mirror of the source
                    // for that pattern.
                    bool inSource = false;
                    foreach (FileInfo file in files)
                    {
                        if (dfile.Name == file.Name)
                        {
                            inSource = true;
                            break;                            
                        }
                    }
                    // With copyAll false, only .dkx files were listed, so only stray .dkx files
                    // are deleted here.
                    if (!inSource)
                    {
                        dfile.Delete();
                    }
                }

                // If copying subdirectories, copy them and their contents to new location.
                bool copied = true;
                // Recursion keeps the same copyAll value, so a comments-only sync stays limited to
                // .dkx files at every depth.
                foreach (DirectoryInfo dirsub in dirs)
                {
                    string temppath = Path.Combine(destDirName, dirsub.Name);
                    // &= keeps copying the remaining subfolders after one fails, and still reports
                    // the failure to the caller.
                    copied &= DirectoryCopy(dirsub.FullName, temppath,copyAll);
                }
                return copied;
            }
            catch (Exception e)
            {
                // Only this folder's error is caught here. Callers learn of it only through the
                // false result.
                MessageBox.Show(e.Message + "\n" + e.Source);
                return false;
            }
        }


        /// <summary>
        /// 取Kindle上的书摘和批注及相关文件，存于本地
        /// </summary>
        /// <param name="kindle">
        /// 书摘、批注、字体（存在、对应多看的文件夹）
        /// 当不备份图书文件时,仅在DK_Documents和documents下拷贝*dkx文件
        /// </param>
        private void SyncToLocal(string kindle)
        {
            // The drive root is set by the click handler before this method is called.
            if (path_Kindle == "")
            {
                return;
            }


            // The busy warning is appended to the current caption and replaced by title once the
            // copy ends.
            this.Text = this.Text + "---->正在使用 \"" + path_Kindle + "\" 盘，请不要把磁盘弹出。";

            //设置不能进行点击操作
            Button_SyncToKindle.Enabled = false;
            // The buttons and checkboxes are disabled so their state can't change during the
            // synchronous copy.
            button_SyncToLocal.Enabled = false;
            checkBox_Book.Enabled = false;
            checkBox_Book.Enabled = false;
            checkBox_Comments.Enabled = false;
            checkBox_Dicts.Enabled = false;
            checkBox_Fonts.Enabled = false;


            // Only the three book and comment copies feed copied. Dictionary, font and screensaver
            // results don't affect the backup flag.
            bool copied = true;
            // Books or comments checked mirrors the same three folders. The books box alone
            // decides whether whole folders or only .dkx files are mirrored.
            if (checkBox_Book.Checked || checkBox_Comments.Checked)
            {
                // Passing checkBox_Book.Checked as copyAll means that, with books checked, local
                // files absent on the device are deleted from the backup.
                copied &= DirectoryCopy(path_Kindle + @"\DK_BookStore\", path_Local + @"\DK_BookStore\", checkBox_Book.Checked);
                copied &= DirectoryCopy(path_Kindle + @"\DK_Documents\", path_Local + @"\DK_Documents\", checkBox_Book.Checked);
                copied &= DirectoryCopy(path_Kindle + @"\documents\", path_Local + @"\documents\", checkBox_Book.Checked);
            }
            // Dictionaries, fonts and screensavers are always mirrored whole, whatever the books
            // box says.
            if (checkBox_Dicts.Checked)
            {
                //拷贝多看字典文件到本地
                DirectoryCopy(path_Kindle + @"\DK_System\xKindle\res\dict\", path_Local + @"\DK_System\xKindle\res\dict\",true);
            }
            if (checkBox_Fonts.Checked)
            {
                //拷贝多看的字体文本到本地
                DirectoryCopy(path_Kindle + @"\DK_System\xKindle\res\userfonts\", path_Local + @"\DK_System\xKindle\res\userfonts\",true);
            }
            if (checkBox_Screensaver.Checked)
            {
                //拷贝多看的自定义屏保到本地
                DirectoryCopy(path_Kindle + @"\DK_System\xKindle\res\ScreenSaver\", path_Local + @"\DK_System\xKindle\res\ScreenSaver\", true);
            }
            // The flag is set here by a backup with books and cleared when a copy of the books and
            // comments fails, and is saved at once. It is what allows a USB restore with books checked.
            if (!copied)
            {
                // Any failed book or comment copy clears the flag, even when it was set by an
                // earlier full backup.
                KindleBackuped = false;
            }
            else if (checkBox_Book.Checked && !KindleBackuped)
            {
                // A comments-only backup never sets the flag. Only a successful copy with books
                // checked does.
                KindleBackuped = true;
            }
            // The flag is copied into configInfo and saved right away, so it survives a crash
            // before the form closes.
            configInfo.KindleBackuped = KindleBackuped;
            MyConfig m = new MyConfig();
            m.cfg = configInfo;
            m.writeConfig(config);

            // The controls disabled above are enabled again once all copies have run.
            Button_SyncToKindle.Enabled = true;
            button_SyncToLocal.Enabled = true;
            checkBox_Book.Enabled = true;
            checkBox_Book.Enabled = true;
            checkBox_Comments.Enabled = true;
            checkBox_Dicts.Enabled = true;
            checkBox_Fonts.Enabled = true;

            // Resets the caption, removing the warning appended at the start.
            this.Text = title;
        }

        /// <summary>
        /// 把本地的书摘、批注等信息上传到Kindle
        /// </summary>
        /// <param name="kindle">Kindle盘符</param>
        private void SyncToKindle(string kindle)
        {
            // Mirrors the local backup onto the chosen drive. It uses the same folder sets and
            // copyAll choices as SyncToLocal, in the other direction.
            if (path_Kindle == "")
            {
                return;
            }

            // The busy warning in the caption is removed at the end of the method.
            this.Text = this.Text + "---->正在使用 \"" + path_Kindle + "\" 盘，请不要把磁盘弹出。";

            //设置不能进行点击操作
            Button_SyncToKindle.Enabled = false;
            button_SyncToLocal.Enabled = false;
            checkBox_Book.Enabled = false;
            checkBox_Book.Enabled = false;
            checkBox_Comments.Enabled = false;
            checkBox_Dicts.Enabled = false;
            checkBox_Fonts.Enabled = false;


            // With books checked, whole folders are mirrored to the device, so device files absent
            // from the backup are deleted. The click handler's guards and confirmation come before
            // this call.
            if (checkBox_Book.Checked || checkBox_Comments.Checked)
            {
                //拷贝本地的*.dkx和*.dkf到多看目录
                DirectoryCopy(path_Local + @"\DK_BookStore\", path_Kindle + @"\DK_BookStore\", checkBox_Book.Checked);
                // The DirectoryCopy results are not collected here, so a failed copy shows only
                // its own message.
                DirectoryCopy(path_Local + @"\DK_Documents\", path_Kindle + @"\DK_Documents\", checkBox_Book.Checked);
                DirectoryCopy(path_Local + @"\documents\", path_Kindle + @"\documents\", checkBox_Book.Checked);
            }
            if (checkBox_Dicts.Checked)
            {
                //拷贝本地的字典到多看目录
                DirectoryCopy(path_Local + @"\DK_System\xKindle\res\dict\",
                              path_Kindle + @"\DK_System\xKindle\res\dict\", true);
            }
            if (checkBox_Fonts.Checked)
            {
                //拷贝本地的字体到多看目录
                DirectoryCopy(path_Local + @"\DK_System\xKindle\res\userfonts\",
                              path_Kindle + @"\DK_System\xKindle\res\userfonts\", true);
            }
            if (checkBox_Screensaver.Checked)
            {
                //拷贝本地的屏保到多看目录
                DirectoryCopy(path_Local + @"\DK_System\xKindle\res\ScreenSaver\",
                              path_Kindle + @"\DK_System\xKindle\res\ScreenSaver\", true);
                
            }
            
            // Same controls as in SyncToLocal, enabled again after all copies.
            checkBox_Book.Enabled = true;
            checkBox_Book.Enabled = true;
            checkBox_Comments.Enabled = true;
            checkBox_Dicts.Enabled = true;
            checkBox_Fonts.Enabled = true;
            Button_SyncToKindle.Enabled = true;
            button_SyncToLocal.Enabled = true;
            // Resets the caption, removing the busy warning.
            this.Text = title;
        }

        /// <summary>
        /// 同步kindle文件到local，0607更新后为选择同步书摘，书籍，字体，字典，
        /// </summary>
        private void button_SyncToLocal_Click(object sender, EventArgs e)
        {
            // The WIFI branch downloads the chosen folders over FTP. The drive branch asks for a
            // folder and runs SyncToLocal.
            if (useWIFI.Checked)
            {
                // A new list is built on each click from the checkboxes as they are now. Entries
                // are remote paths relative to the FTP root, with backslash separators.
                remoteDir = new ArrayList();
                // Unlike the drive copy, DK_BookStore is not among the folders downloaded over
                // FTP.
                if (checkBox_Book.Checked || checkBox_Comments.Checked)
                {
                     remoteDir.Add("DK_Documents");
                     remoteDir.Add("documents");
                }
                if (checkBox_Dicts.Checked)
                {
                    remoteDir.Add(@"DK_System\xKindle\res\dict");
                }
                if (checkBox_Fonts.Checked)
                {
                    remoteDir.Add(@"DK_System\xKindle\res\userfonts");
                }
                if (checkBox_Screensaver.Checked)
                {
                    remoteDir.Add(@"DK_System\xKindle\res\ScreenSaver");
                }
                
                // Each folder is fetched in its own connection. One folder failing shows its error
                // and the loop goes on to the next folder.
                foreach (string s in remoteDir)
                {
                    // The hidden checkbox picks Chilkat-based FtpDownload3, with progress shown in
                    // lblMsg, over FtpClient-based FtpDownload.
                    if (chbUseExtral.Checked)
                    {
                        FtpDownload3(s);
                    }
					else
					{
						FtpDownload(s);
					}
                }

                // configInfo is saved as it stands. The WIFI branch doesn't change KindleBackuped.
                MyConfig m = new MyConfig();
                m.cfg = configInfo;
                m.writeConfig(config);
                this.Text = title;

                // This status text is set after the loop, whether or not any folder failed.
                lblMsg.Text = "下载完成。";

            }
            else
            {
                // Drive branch: the user picks any folder on the device, and only its drive is
                // used.
                FolderBrowserDialog OpenFile = new FolderBrowserDialog();
                MessageBox.Show("先选择kindle盘");
                if (OpenFile.ShowDialog() == DialogResult.OK)
                {
                    if (Directory.Exists(OpenFile.SelectedPath))
                    {
                        // Substring(0, 2) keeps the drive letter and colon. Example:
                        // "E:\documents" gives "E:", so the copy works from the drive root.
                        path_Kindle = OpenFile.SelectedPath.Substring(0, 2);
                        SyncToLocal(path_Kindle);
                    }
                }
            }
        }

        //同步本地文件到kindle目录，0607更新后为选择同步书摘，书籍，字体，字典，
        private void Button_SyncToKindle_Click(object sender, EventArgs e)
        {
            // The WIFI branch uploads the list entries one by one. The drive branch restores the
            // whole backup after the checks below.
            if (useWIFI.Checked)
            {
                // Every list entry is uploaded to the remote documents folder. Dropped entries are
                // full paths, while scanned entries are relative to path_Local.
                for (int i = 0; i < listBox1.Items.Count; i++)
                {
                    // Same choice between libraries as in the download handler.
                    if (chbUseExtral.Checked)
                    {
                        // Path.Combine returns its second argument unchanged when that argument is
                        // rooted. A dropped full path is therefore uploaded from where it is, and
                        // a scanned entry is resolved under path_Local.
                        FtpUpload3("documents", Path.Combine(path_Local, listBox1.Items[i].ToString()));                       
                    }
					else
					{
                        FtpUpload("documents", Path.Combine(path_Local, listBox1.Items[i].ToString()));
					}
                    
                }
                this.Text = title;

                lblMsg.Text = "上传完成。";
            }
            else
            {
                // Guards and confirmation come before the folder dialog, so a refused restore
                // never asks for a drive.
                FolderBrowserDialog OpenFile = new FolderBrowserDialog();

                // A restore with books requires a successful book backup recorded in
                // KindleBackuped.
                if (!KindleBackuped && checkBox_Book.Checked)
                {
                        MessageBox.Show("该操作强制取消！\n"
                                        +"本地没有备份文件。\n你的操作将可能清空kindle上的所有文件。",
                                        "危险警告！——请先同步到本地");
                        return;  
                }

                // Unchecked books always cancels. So a drive restore goes ahead only with books
                // checked and the backup flag set.
                if (!checkBox_Book.Checked)
                {
                    MessageBox.Show("你的操作将可能清空kindle上的所有批注、书摘、和书签。\n"
                                    + "该操作强制取消！",
                                    "危险警告！——请先同步到本地");
                    return;
                }

                // A final OK/Cancel confirmation; Cancel stops before any drive is chosen.
                if (MessageBox.Show("你的操作将可能清空kindle上的文件！",
                                    "危险警告！——请先同步到本地",
                                    MessageBoxButtons.OKCancel,
                                    MessageBoxIcon.Asterisk) == DialogResult.Cancel)
                {
                    return;
                }
                
                // This prompt is followed by the folder dialog. Only the drive of the chosen
                // folder is kept.
                MessageBox.Show("先选择kindle盘");
                if (OpenFile.ShowDialog() == DialogResult.OK)
                {
                    if (Directory.Exists(OpenFile.SelectedPath))
                    {
                        //OpenFile.SelectedPath为所选择的目录名(带路径)
                        path_Kindle = OpenFile.SelectedPath.Substring(0, 2);
                        // Mirrors the backup onto the drive root taken from the selected folder.
                        SyncToKindle(path_Kindle);
                    }
                }
            }
        }
        #endregion

        #region 书摘批注管理
        private void button_ViewComments_Click(object sender, EventArgs e)
        {
            // With nothing selected, the click does nothing.
            if (listBox1.SelectedItem == null)
                return;
            // A rooted dropped entry passes through Combine unchanged. A scanned entry is resolved
            // under path_Local.
            string filename = Path.Combine(path_Local, listBox1.SelectedItem.ToString());
            // The shared dkx is reloaded. Its dataset is handed to the new window, so this window
            // and ones opened earlier may refer to the same object.
            dkx.ReadXml(filename);
            // The Comments window is shown modeless, so several can be open at once.
            Comments view = new Comments(dkx.dataset);
            view.Show();
        }

        /// <summary>
        /// 显示详细信息, Dataset显示
        /// </summary>
        private void buttonViewDataset_Click(object sender, EventArgs e)
        {
			// Same selection guard and path resolution as the comments view.
			if (listBox1.SelectedItem == null)
				return;

			// A rooted dropped entry passes through Combine unchanged. A scanned entry is resolved
			// under path_Local.
			string filename = Path.Combine(path_Local, listBox1.SelectedItem.ToString());
			dkx.ReadXml(filename);
            // The window shows the whole dataset loaded from the file, not only the extracted
            // comments.
            DataView dv = new DataView(dkx.dataset);
            dv.Show();
        }

        private void button_Save2TXT_Click(object sender, EventArgs e)
        {

            // A separate instance, so exporting doesn't replace the data last loaded into the
            // shared dkx.
            DuoKanXml dkxtemp=new DuoKanXml();
            string strmsg="";
            // With "all" chosen, every list entry is exported in list order, whatever is selected.
            // The results are joined without a separator.
            if (radioButton_All.Checked)
            {
                for (int i = 0; i < listBox1.Items.Count; i++)
                {
                    // The same path resolution as the view handlers, so dropped full paths are
                    // exported too.
                    string filename = Path.Combine(path_Local, listBox1.Items[i].ToString());
                    dkxtemp.ReadXml(filename);
                    strmsg += dkxtemp.ExportComments();
                }
            }
            else
            {
                // "Selected" with no selection returns before any dialog opens.
                if(listBox1.SelectedIndex<0)
                    return;
                string filename = Path.Combine(path_Local, listBox1.SelectedItem.ToString());
                dkxtemp.ReadXml(filename);
                strmsg += dkxtemp.ExportComments();
            }

            // The text is built before the destination is asked for, so a failed read shows up
            // before the save dialog.
            if (radioButton_File.Checked)
            {
                string file = "";
                SaveFileDialog saveFileDialog1 = new SaveFileDialog();
                saveFileDialog1.Filter = "文本文件 (*.txt)|*.txt|所有文件 (*.*)|*.*";
                // Suggested file name; RestoreDirectory puts the working directory back after the
                // dialog closes.
                saveFileDialog1.FileName = "书摘.txt";
                saveFileDialog1.RestoreDirectory = true;
                if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    file = saveFileDialog1.FileName;
                    // Empty text writes nothing, so no file is created.
                    if (strmsg != "")
                    {
                        // AppendAllText adds to an existing file instead of replacing it. Example:
                        // exporting twice to the same name leaves both exports in it, one after
                        // the other.
                        File.AppendAllText(file, strmsg);
                    }
                }                
            }
            else
            {//邮箱
                // Mail destination: empty text opens no mail window.
                if (strmsg != "")
                {
                    // The export goes through mail.txt in the startup folder. The file is written
                    // before SendMail is created, and deleted once its window has been shown.
                    File.WriteAllText(Application.StartupPath + @"\mail.txt", strmsg);
                    SendMail f = new SendMail(configInfo);
                    f.Show();
                    // Show doesn't wait for the mail window to close, so the file is deleted while
                    // that window is still open.
                    File.Delete(Application.StartupPath + @"\mail.txt");
                }
            }
        }



        private void useWIFI_CheckedChanged(object sender, EventArgs e)
        {
            // The IP box is visible only in WIFI mode, and the button label follows the same
            // state.
            txtIP.Visible = useWIFI.Checked;
            setControlTxt();
        }

        private void setControlTxt()
        {
            // WIFI mode relabels the button for uploading the list. Drive mode shows the copy
            // direction.
            if (useWIFI.Checked)
            {
                Button_SyncToKindle.Text = "上传书籍";
            }
            else
            {
                Button_SyncToKindle.Text = "本地--->Kindle";
            }
        }
        #endregion

        #region Ftp

        private bool IsUnderLocalPath(string target)
        {
            // The trailing separator keeps a sibling folder from passing. Example: with base
            // "C:\app\backup\", "C:\app\backup2\x.dkx" does not match.
            string baseDir = Path.GetFullPath(path_Local).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // GetFullPath resolves ".." first, then the prefix is compared ignoring case. Example:
            // "C:\app\backup\documents\..\..\x.txt" becomes "C:\app\x.txt" and gives false.
            return Path.GetFullPath(target).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        //下载带批注统计
        private void FtpDownload3(string path)
        {
            // The counters are reset for each folder. fileNumInProgress holds the index of the
            // entry being processed.
            fileNum = 0;
            fileNumInProgress = 0;
            string Host = txtIP.Text;
            string UserName = "anonymous";
            string Password = "anonymous@anonymous.net";
            string pattern = "*.*";
            
            // The pattern narrows to .dkx only when comments is the only box checked. Any other
            // box fetches every file in the folder.
            if ((checkBox_Comments.Checked)
                && (!checkBox_Book.Checked)
                && (!checkBox_Dicts.Checked)
                && (!checkBox_Fonts.Checked)
                && (!checkBox_Screensaver.Checked))
            {
                // This pattern filters both the item count and the XML listing used below.
                pattern = "*.dkx";            
            }

            // A new Ftp2 object for each folder. The connection is opened and closed within this
            // call.
            Chilkat.Ftp2 ftpDkr = new Chilkat.Ftp2();
            // Unlock failure returns without a message, and this folder is skipped.
            bool success = ftpDkr.UnlockComponent(DLL_Key);
            if (success != true)
            {
                return;
            }

            ftpDkr.Hostname = Host;
            ftpDkr.Username = UserName;
            ftpDkr.Password = Password;
            ftpDkr.EnableEvents = true;
            // Progress events come through OnFtpPercentDone, which repaints the form and updates
            // lblMsg.
            ftpDkr.OnFtpPercentDone += new Chilkat.Ftp2.FtpPercentDoneEventHandler(OnFtpPercentDone);

            // Connect and login to the FTP server.
            success = ftpDkr.Connect();
            // Connect also logs in, using the anonymous user and password set above.
            if (success != true)
            {
                MessageBox.Show(ftpDkr.LastErrorText);
                return;
            }

            //By default, the DirListing and GetXmlDirListing methods return
            //file lists encoded in ANSI.
            ftpDkr.DirListingCharset = "GBK";

            //  The default data transfer mode is "Active".
            ftpDkr.Passive = false;


            //进入目录
            string[] subDirs = path.Split('\\');
            // The remote path is entered one segment at a time. Empty segments from leading,
            // trailing or doubled backslashes are skipped. A segment that can't be entered ends
            // this folder's download with its error.
            foreach (string subdir in subDirs)
            {
                // Whitespace-only segments are skipped as well as empty ones.
                if (!subdir.Trim().Equals(""))
                {
                    // Each segment is entered relative to the last one, so the final remote folder
                    // mirrors the backslash path.
                    success = ftpDkr.ChangeRemoteDir(subdir);
                    if (success != true)
                    {
                        MessageBox.Show(ftpDkr.LastErrorText);
                        ftpDkr.Disconnect();
                        return;
                    }
                }
            }


            //  Set the Type=Binary
            ftpDkr.SetTypeBinary();

            // The pattern is set before NumFilesAndDirs is read, so the count covers only matching
            // entries.
            ftpDkr.ListPattern = pattern;

            //Get the number of files and subdirectories in the current remote directory
            int count = ftpDkr.NumFilesAndDirs;
            // Total entries in this folder, subfolders included.
            this.fileNum = count;

            //  Instantiate an FtpUtility object to help analyze the dir listing XML.
            ChilkatFtpUtility ftpu = new ChilkatFtpUtility(ftpDkr.GetXmlDirListing(pattern));

            // Loop over the files and subdirectories.
            if (count > 0)
            {
                // The same index i is passed to both the Ftp2 listing and the XML-based helper.
                for (int i = 0; i <= count - 1; i++)
                {
                    this.fileNumInProgress = i;
                    //下载目录
                    if (!Directory.Exists(path))
                    {
                        // The local folder mirrors the remote path under path_Local.
                        // CreateDirectory does nothing when the folder already exists.
                        Directory.CreateDirectory(Path.Combine(path_Local, path));
                    }

                    // Subfolders are not entered, so only files directly in the remote folder are
                    // fetched.
                    if (ftpDkr.GetIsDirectory(i) == false)
                    {
                        strFileInProgress = ftpu.GetFilename(i);
                        // The local name comes from the parsed XML listing, and the remote name
                        // from Ftp2's own listing.
                        string localFile = Path.Combine(path_Local, Path.Combine(path, ftpu.GetFilename(i)));
                        // A listed name that resolves outside path_Local is skipped and not
                        // written.
                        if (IsUnderLocalPath(localFile))
                        {
                            // The result of GetFile is not checked, so a failed file doesn't stop
                            // the loop.
                            ftpDkr.GetFile(ftpDkr.GetFilename(i), localFile);
                        }
                    }
                }
            }
            ftpDkr.Disconnect();

        }

        /// <summary>
        /// Same download steps as FtpDownload3, but without progress events and without the fileNum
        /// and fileNumInProgress counters.
        /// </summary>
        private void FtpDownload2(string path)
        {
            string Host = txtIP.Text;
            string UserName = "anonymous";
            string Password = "anonymous@anonymous.net";
            string pattern = "*.*";

            if ((checkBox_Comments.Checked)
                && (!checkBox_Book.Checked)
                && (!checkBox_Dicts.Checked)
                && (!checkBox_Fonts.Checked)
                && (!checkBox_Screensaver.Checked))
            {
                pattern = "*.dkx";            
            }

            Chilkat.Ftp2 ftpDkr = new Chilkat.Ftp2();
            bool success = ftpDkr.UnlockComponent(DLL_Key);
            if (success != true)
            {
                return;
            }

            ftpDkr.Hostname = Host;
            ftpDkr.Username = UserName;
            ftpDkr.Password = Password;

            // Connect and login to the FTP server.
            success = ftpDkr.Connect();
            if (success != true)
            {
                MessageBox.Show(ftpDkr.LastErrorText);
                return;
            }

            //By default, the DirListing and GetXmlDirListing methods return
            //file lists encoded in ANSI.
            ftpDkr.DirListingCharset = "GBK";

            //  The default data transfer mode is "Active".  Do not change this unless you need to.
            ftpDkr.Passive = false;


            //进入目录
            string[] subDirs = path.Split('\\');
            foreach (string subdir in subDirs)
            {
                if (!subdir.Trim().Equals(""))
                {
                    success = ftpDkr.ChangeRemoteDir(subdir);
                    if (success != true)
                    {
                        MessageBox.Show(ftpDkr.LastErrorText);
                        ftpDkr.Disconnect();
                        return;
                    }
                }
            }


            //  Set the Type=Binary
            ftpDkr.SetTypeBinary();

            ftpDkr.ListPattern = pattern;

            //Get the number of files and subdirectories in the current remote directory
            int count = ftpDkr.NumFilesAndDirs;

            //  Instantiate an FtpUtility object to help analyze the dir listing XML.
            ChilkatFtpUtility ftpu = new ChilkatFtpUtility(ftpDkr.GetXmlDirListing(pattern));

            // Loop over the files and subdirectories.
            if (count > 0)
            {
                for (int i = 0; i <= count - 1; i++)
                {
                    //下载目录
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(Path.Combine(path_Local, path));
                    }

                    if (ftpDkr.GetIsDirectory(i) == false)
                    {
                        string localFile = Path.Combine(path_Local, Path.Combine(path, ftpu.GetFilename(i)));
                        if (IsUnderLocalPath(localFile))
                        {
                            ftpDkr.GetFile(ftpDkr.GetFilename(i), localFile);
                        }
                    }
                }
            }
            ftpDkr.Disconnect();

        }

        
        /// <summary>
        /// 从Kindle中WIFI下载
        /// </summary>
        /// <param name="path"></param>
        private void FtpDownload(string path)
        {
            // FtpClient-based download of one folder, with the same anonymous credentials as the
            // Chilkat methods.
            string Host=txtIP.Text; 
            string UserName="anonymous";
            string Password ="anonymous@anonymous.net";
            AsyncCallback asc = DownloadFinished;
            string pattern="*.*";
            
            // The same rule as FtpDownload3: .dkx only when comments is the only box checked.
            if((checkBox_Comments.Checked)
                &&(!checkBox_Book.Checked)
                &&(!checkBox_Dicts.Checked)
                && (!checkBox_Fonts.Checked)
                &&(!checkBox_Screensaver.Checked))
            {
                pattern="*.dkx";
            }
			// The new client replaces the shared ftp field. DownloadFinished and UploadFinished
			// close whatever that field holds.
			ftp = new FtpClient(Host, UserName, Password);
			// RemotePath is set before Login, so the listing below is taken from that folder.
			ftp.RemotePath = path;
			ftp.Login();
            // The pattern filters on the server side. Each returned name is used for both the
            // remote file and the local file.
            string[] list = ftp.GetFileList(pattern);
            foreach (string s in list)
            {
                //下载目录
                if (!Directory.Exists(path))
                {
                    // Combine keeps the remote path's backslashes, so nested folders such as the
                    // dictionary path are created whole.
                    Directory.CreateDirectory(Path.Combine(path_Local,path));
                }
                string localFile = Path.Combine(path_Local,Path.Combine(path,s));
                // Names that resolve outside path_Local are skipped, and the rest of the list
                // still downloads.
                if (!IsUnderLocalPath(localFile))
                {
                    continue;
                }
                ftp.Download(s, localFile);
                
            }
			// Closes the session for this folder. Each call to this method opens a fresh client.
			ftp.Close();
        }

        /// <summary>
        /// 防止多个线程重复操控同一个ftp对象
        /// </summary>
        /// <param name="result"></param>
        private void DownloadFinished(IAsyncResult result)
        {
			// AsyncCallback shape: it reports IsCompleted in the caption, then closes the client
			// in the shared field and clears it.
			this.Text = "Download finished:" + result.IsCompleted.ToString();
			// The null check covers a field already cleared by an earlier callback.
			if (ftp != null)
			{
				ftp.Close();
			}
			ftp = null;
        }

        /// <summary>
        /// 上传文件到Kindle
        /// </summary>
        /// <param name="remoteDir">上传到Kindle上某个文件夹</param>
        /// <param name="filePath">本地文件的物理路径</param>
        private void FtpUpload(string remoteDir, string filePath)
        {
            // FtpClient upload of a single file into remoteDir, using the shared ftp field.
            string Host = txtIP.Text;
            string UserName = "anonymous";
            string Password = "anonymous@anonymous.net";
            AsyncCallback asc = UploadFinished;
			// The new client replaces the shared field, which UploadFinished later closes and sets
			// to null.
			ftp = new FtpClient(Host, UserName, Password);
			ftp.RemotePath = remoteDir;
			ftp.Login();
            // BeginUpload gets UploadFinished as its callback, and Close runs on the next line.
            ftp.BeginUpload(filePath, asc);
			ftp.Close();
        }

        /// <summary>
        /// Chilkat upload of one file. Every failure shows LastErrorText, and the remote name is
        /// the file's own name.
        /// </summary>
        private void FtpUpload2(string remoteDir, string filePath)
        {

            string Host = txtIP.Text;
            string UserName = "anonymous";
            string Password = "anonymous@anonymous.net";

            Chilkat.Ftp2 ftpDkr = new Chilkat.Ftp2();

            bool success = ftpDkr.UnlockComponent(DLL_Key);
            if (success != true)
            {
                MessageBox.Show(ftpDkr.LastErrorText);
                return;
            }

            ftpDkr.Hostname = Host;
            ftpDkr.Username = UserName;
            ftpDkr.Password = Password;

            //  The default data transfer mode is "Active".  Do not change this unless you need to.
            ftpDkr.Passive = false;

            // Connect and login to the FTP server.
            success = ftpDkr.Connect();
            if (success != true)
            {
                MessageBox.Show(ftpDkr.LastErrorText);
                return;
            }

            // Change to the remote directory where the file will be uploaded.
            success = ftpDkr.ChangeRemoteDir(remoteDir);
            if (success != true)
            {
                MessageBox.Show(ftpDkr.LastErrorText);
                return;
            }

            //  The remote filename can be anything you want.
            string localFilename = Path.GetFileName(filePath);
            string remoteFilename = localFilename;

            // Only the file name is passed as the local path, not filePath.
            success = ftpDkr.PutFile(localFilename, remoteFilename);
            if (success != true)
            {
                MessageBox.Show(ftpDkr.LastErrorText);
                return;
            }

            ftpDkr.Disconnect();

        }

		/// <summary>
		/// Chilkat upload with progress reporting. This is the upload the WIFI handler uses while
		/// chbUseExtral is checked.
		/// </summary>
		private void FtpUpload3(string remoteDir, string filePath)
		{
			string Host = txtIP.Text;
			string UserName = "anonymous";
			string Password = "anonymous@anonymous.net";

			Chilkat.Ftp2 ftpDkr = new Chilkat.Ftp2();
			bool success = ftpDkr.UnlockComponent(DLL_Key);
			if (success != true)
			{
				MessageBox.Show(ftpDkr.LastErrorText);
				return;
			}

			ftpDkr.Hostname = Host;
			ftpDkr.Username = UserName;
			ftpDkr.Password = Password;
			ftpDkr.Passive = false;
            ftpDkr.EnableEvents = true;
            ftpDkr.OnFtpPercentDone += new Chilkat.Ftp2.FtpPercentDoneEventHandler(OnFtpPercentDone);

			success = ftpDkr.Connect();
			// A connect failure shows the error, and nothing is uploaded.
			if (success)
			{
                // The charset is set before changing folder, as the download method also does.
                ftpDkr.DirListingCharset = "GBK";
				success = ftpDkr.ChangeRemoteDir(remoteDir);
				// The remote file gets the local file's name, placed in remoteDir.
				string localFilename = Path.GetFileName(filePath);
				string remoteFilename = localFilename;

                // Sets the name shown in the progress label by OnFtpPercentDone.
                strFileInProgress = localFilename;
				// Unlike FtpUpload2, the full local path is passed, so dropped files outside the
				// backup upload as well.
				success = ftpDkr.PutFile(filePath, remoteFilename);
				if (success != true)
				{
					MessageBox.Show(ftpDkr.LastErrorText);
					return;
				}
				ftpDkr.Disconnect();
			}
			else
			{
				MessageBox.Show(ftpDkr.LastErrorText);
			}
		}

        // An event handler method..
        public void OnFtpPercentDone(object source, Chilkat.FtpPercentDoneEventArgs args)
        {
            // DoEvents lets the form repaint and handle input during the synchronous transfer that
            // raises this event.
            System.Windows.Forms.Application.DoEvents();
            // Example: a.dkx at 40 percent shows "文件名:a.dkx,进度:40%". The name is the one stored by
            // the transfer method.
            lblMsg.Text = string.Format("文件名:{0},进度:{1}%",strFileInProgress,args.PercentDone);
        }

        /// <summary>
        /// 防止多个线程重复操控同一个ftp对象
        /// </summary>
        /// <param name="result"></param>
        private void UploadFinished(IAsyncResult result)
        {
			// Same shape as DownloadFinished: reports IsCompleted in the caption, then closes the
			// client in the shared field and clears it.
			this.Text = "Upload finished:" + result.IsCompleted.ToString();
			if (ftp != null)
			{
				ftp.Close();
			}
			ftp = null;
        }
        #endregion

        #region 拖动文件
        private void listBox1_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // Only file drops are accepted. Any other data gets None, so the drop is refused.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Link only changes the drag cursor. The file itself is never moved or copied.
                e.Effect = DragDropEffects.Link;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        private void listBox1_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // Only the first of several dropped files is used. The rest are ignored.
            string fileName = ((Array)e.Data.GetData(DataFormats.FileDrop)).GetValue(0).ToString();
            string[] strtemp = fileName.Split('.');
            // The extension is the text after the last dot, or empty when there is no dot.
            // Example: "C:\x\book.v2.dkx" gives "dkx", and a folder with no dot gives "".
            string strExt = strtemp.Length > 1 ? strtemp[strtemp.Length - 1] : "";
            // The check is exact and case-sensitive: "photo.jpg" is refused, but "photo.JPG" and
            // "photo.jpeg" are added.
            if (strExt == "jpg")
            {
                return;
            }
            // The full path is stored as it is, and later Combine calls leave it unchanged.
            // Folders and non-.dkx files are added too.
            listBox1.Items.Add(fileName);
        }
        #endregion

        private void Form1_Load(object sender, EventArgs e)
        {

        }

        private void btnClearList_Click(object sender, EventArgs e)
        {
            // Removes scanned and dropped entries alike. The WIFI upload then has nothing to send.
            listBox1.Items.Clear();
        }

        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Saving on close keeps KindleBackuped and the other configInfo fields as last set,
            // along with the WIFI state.
            MyConfig m = new MyConfig();
            // The WIFI checkbox and IP text are copied into configInfo only here, so the
            // constructor restores them on the next start.
            configInfo.useWIFI = useWIFI.Checked;
            configInfo.WIFI_IP = txtIP.Text;
            m.cfg = configInfo;
            m.writeConfig(config);
        }
    }
}
