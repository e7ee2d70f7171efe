/*
 * Loads an XML directory listing once and returns an entry's name by position, reading the name
 * child of the i-th child of the root element.
 */
using System.Xml;

namespace WelriLin
{
    /// <summary>
    /// 分析Ftp2.GetXmlDirListing返回的XML目录列表：根元素的每个子元素是一个文件或文件夹，
    /// 其name子元素是名字，顺序与列表相同。
    /// </summary>
    public class ChilkatFtpUtility
    {
        private XmlNodeList entries;

        public ChilkatFtpUtility(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            entries = doc.DocumentElement.ChildNodes;
        }

        public string GetFilename(int i)
        {
            return entries[i]["name"].InnerText;
        }
    }
}
