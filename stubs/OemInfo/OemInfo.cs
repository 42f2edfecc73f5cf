/*
 * Stand-in for the video system's OEM information library, OemInfoNativeLibrary.OemInfo: gives the
 * product name and the interface colours a branded installation uses. They are read from the
 * settings file OemInfoNativeLibrary.xml beside this assembly; colours are HTML colour texts
 * (#RRGGBB or a colour name).
 */
using System.Drawing;
using System.IO;
using System.Xml.Linq;

namespace OemInfoNativeLibrary
{
    public static class OemInfo
    {
        public static string Get_Oem_ProductName()
        {
            return getSetting("ProductName");
        }

        public static Color Get_Oem_Client_Interface_Form_Color()
        {
            return ColorTranslator.FromHtml(getSetting("ClientInterfaceFormColor"));
        }

        public static Color Get_Oem_Product_Color()
        {
            return ColorTranslator.FromHtml(getSetting("ProductColor"));
        }

        private static string getSetting(string name)
        {
            string file = Path.Combine(Path.GetDirectoryName(typeof(OemInfo).Assembly.Location), "OemInfoNativeLibrary.xml");
            return (string)XDocument.Load(file).Root.Element(name);
        }
    }
}
