// Stand-in for Windows: its XML document, handing the work to System.Xml.
namespace Windows.Data.Xml.Dom
{
    public class XmlDocument : System.Xml.XmlDocument
    {
    }
}
