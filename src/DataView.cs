/*
 * Shows every table of the DataSet in one read-only DataGrid that fills the window, letting the
 * user move between the set's tables.
 */
using System.Data;
using System.Windows.Forms;

namespace WelriLin
{
    /// <summary>
    /// 显示.dkx文件的详细数据：DataSet中的所有表。
    /// </summary>
    public class DataView : Form
    {
        private DataGrid grid = new DataGrid();

        public DataView(DataSet ds)
        {
            grid.DataSource = ds;
            grid.Dock = DockStyle.Fill;
            grid.ReadOnly = true;
            this.Controls.Add(grid);
            this.ClientSize = new System.Drawing.Size(720, 400);
            this.Text = "详细数据";
        }
    }
}
