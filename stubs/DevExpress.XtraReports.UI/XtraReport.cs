// Stand-in for DevExpress XtraReport (commercial report renderer): holds a report's layout definition and data source; renders nothing.
using System.IO;

namespace DevExpress.XtraReports.UI
{
    public class XtraReport
    {
        public string Layout { get; private set; }
        public object DataSource { get; set; }
        public void LoadLayout(Stream stream)
        {
            // Only the layout text is kept; DevExpress builds the report's bands and controls from
            // it.
            Layout = new StreamReader(stream).ReadToEnd();
        }
    }
}
