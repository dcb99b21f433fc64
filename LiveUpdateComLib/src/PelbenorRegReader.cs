using System;
using System.Linq;
using System.Text;
using System.Xml;

namespace LiveUpdateComLib
{
    /// <summary>
    /// Reads base64-encoded settings from pelbenorReg.xml. Every call reloads the file and returns "" on
    /// any failure.
    /// </summary>
    public class PelbenorRegReader
    {
        private string m_RegFilePath;
        private XmlDocument m_XMLdoc;

        public PelbenorRegReader()
        {
            m_RegFilePath = "";
        }

        public string RegFilePath
        {
            get
            {
                return m_RegFilePath;
            }
            set
            {
                m_RegFilePath = value;
            }
        }

        private bool LoadXML()
        {
            try
            {
                string path = m_RegFilePath;

                if (path.Length == 0)
                {
                    // A fixed per-user path is used when RegFilePath is unset. GetPelbenorRegPath in
                    // LiveUpdateCom builds the path from the actual profile.
                    path = "C:\\Users\\user\\AppData\\Roaming\\alridor\\pelbenorReg.xml";
                }

                m_XMLdoc = new XmlDocument();
                m_XMLdoc.Load(path);
                return true;
            }
            catch {
                return false;
            }    
        }

        /// <summary>
        /// Get a setting from pelbenorReg.xml
        /// </summary>
        /// <returns></returns>
        public string GetSetting(string key)
        {
            try
            {
                if (!this.LoadXML()) return "";

                // The key is an XPath expression. No match gives a null node, and the catch turns
                // that into "".
                XmlNode node = m_XMLdoc.SelectSingleNode(key);
                return this.DecodeBase64string(node.InnerText);
            }
            catch
            {
                return "";
            }
        }

        private string DecodeBase64string(string value)
        {
            try
            {
                byte[] ar = System.Convert.FromBase64String(value);
                ASCIIEncoding enc = new ASCIIEncoding();
                // Decoded as ASCII, so bytes above 127 become "?".
                return enc.GetString(ar);
            }
            catch
            {
                return "";
            }
        }
    }
}
