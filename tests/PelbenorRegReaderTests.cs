/*
 * Checks that the reader returns the Base64-decoded text of the node at an XPath in its file. A
 * missing node gives an empty string.
 */
using System;
using System.IO;
using System.Text;
using LiveUpdateComLib;
using Xunit;

public class PelbenorRegReaderTests
{
    [Fact]
    public void GetSettingDecodesTheBase64AtAnXPath()
    {
        string path = Path.Combine(Path.GetTempPath(), "pelbenorReg.xml");
        File.WriteAllText(path, "<Pelbenor><Firma>" + Convert.ToBase64String(Encoding.ASCII.GetBytes("AlriDor AS")) + "</Firma></Pelbenor>");
        try
        {
            PelbenorRegReader reader = new PelbenorRegReader();
            reader.RegFilePath = path;
            Assert.Equal("AlriDor AS", reader.GetSetting("/Pelbenor/Firma"));
            Assert.Equal("", reader.GetSetting("/Pelbenor/Missing"));

            // A path to a file that does not exist also gives an empty string rather than an
            // exception.
            reader.RegFilePath = path + ".missing";
            Assert.Equal("", reader.GetSetting("/Pelbenor/Firma"));
        }
        finally
        {
            File.Delete(path);
        }
    }
}
