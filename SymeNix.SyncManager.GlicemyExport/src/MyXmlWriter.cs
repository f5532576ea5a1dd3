using System.IO;
using System.Xml;

namespace SymeNix.SyncManager.GlicemyExport
{
    /// <summary>
    /// XmlTextWriter su un TextWriter: ExportToFile vi scrive ogni lettura e ogni impostazione dei pasti.
    /// </summary>
    public class MyXmlWriter : XmlTextWriter
    {
        public MyXmlWriter(TextWriter Writer) : base(Writer)
        {
        }
    }
}
