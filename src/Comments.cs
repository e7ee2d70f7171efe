/*
 * Shows a book's ReadingDataItem rows in a read-only grid that fills the window, keeping only
 * those of the four listed columns that the table actually has.
 */
using System;
using System.Data;
using System.Windows.Forms;

namespace WelriLin
{
    /// <summary>
    /// 显示一本书的书摘批注：每个ReadingDataItem一行（类型、章节、原文、批注）。
    /// </summary>
    public class Comments : Form
    {
        private static readonly string[] columns = { "Type", "ChapterTitle", "BookContent", "UserContent" };
        private DataGridView grid = new DataGridView();

        public Comments(DataSet ds)
        {
            DataTable items = ds.Tables["ReadingDataItem"];
            if (items != null)
            {
                // System.Data.DataView is spelled out because this namespace has its own DataView
                // form; FindAll keeps the columns array's order, so a file without UserContent
                // still shows the other three.
                grid.DataSource = new System.Data.DataView(items).ToTable(false, Array.FindAll(columns, items.Columns.Contains));
            }
            grid.Dock = DockStyle.Fill;
            grid.ReadOnly = true;
            grid.AllowUserToAddRows = false;
            grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.Controls.Add(grid);
            this.ClientSize = new System.Drawing.Size(720, 400);
            this.Text = "书摘批注";
        }
    }
}
