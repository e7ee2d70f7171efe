/*
 * Reads a .dkx XML file into a DataSet and turns its digests and comments into plain text. ReadXml
 * must run before ExportComments, which works on the dataset field. Each ReadXml replaces that
 * field, so several files are exported by reading and exporting each in turn and joining the
 * strings.
 */
using System;
using System.Data;
using System.Text;

namespace WelriLin
{
    /// <summary>
    /// 读取多看的.dkx文件（XML），导出其中的书摘和批注。
    /// </summary>
    public class DuoKanXml
    {
        public DataSet dataset;

        /// <summary>
        /// 每次读取都换一个新的DataSet，不留上一个文件的数据。
        /// </summary>
        public void ReadXml(string filename)
        {
            dataset = new DataSet();
            dataset.ReadXml(filename);
        }

        /// <summary>
        /// 书名，然后每条书摘(DIGEST)和批注(COMMENT)的章节、原文和批注，以换行结束。
        /// </summary>
        public string ExportComments()
        {
            StringBuilder sb = new StringBuilder();
            foreach (DataTable t in dataset.Tables)
            {
                // Only the first row's BookName is used from each table, and empty tables are
                // skipped so Rows[0] cannot throw.
                if (t.Columns.Contains("BookName") && t.Rows.Count > 0)
                {
                    sb.AppendLine("《" + t.Rows[0]["BookName"] + "》");
                }
            }
            DataTable items = dataset.Tables["ReadingDataItem"];
            if (items != null)
            {
                foreach (DataRow r in items.Rows)
                {
                    string type = r["Type"].ToString();
                    // Rows of any other Type are left out of the text.
                    if (type != "DIGEST" && type != "COMMENT")
                    {
                        continue;
                    }
                    sb.AppendLine((type == "DIGEST" ? "[书摘] " : "[批注] ") + Field(r, "ChapterTitle"));
                    sb.AppendLine(Field(r, "BookContent"));
                    string note = Field(r, "UserContent");
                    if (note != "")
                    {
                        sb.AppendLine("批注：" + note);
                    }
                    sb.AppendLine();
                }
            }
            // This extra blank line closes the book's block, so joined exports stay apart.
            sb.AppendLine();
            return sb.ToString();
        }

        private static string Field(DataRow r, string column)
        {
            // A missing column gives an empty string instead of throwing, and trimming turns a
            // whitespace-only UserContent into an empty note, which skips the 批注 line.
            return r.Table.Columns.Contains(column) ? r[column].ToString().Trim() : "";
        }
    }
}
