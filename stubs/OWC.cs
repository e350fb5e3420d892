// Stand-in for the Office Web Components spreadsheet (OWC), a Windows COM component. It keeps
// the cells that are set and exports them as an HTML table, which spreadsheet programs open.
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;

namespace OWC
{
    public enum SheetExportActionEnum
    {
        ssExportActionNone = 0
    }

    public class Spreadsheet
    {
        public Worksheet ActiveSheet = new Worksheet();
    }

    public class Worksheet
    {
        public Cells Cells = new Cells();

        /// <summary>
        /// In this stub the action argument is ignored and the file is always an HTML table; OWC
        /// also offers ssExportActionOpenInExcel, which opens the export in Excel.
        /// </summary>
        public void Export(string path, SheetExportActionEnum action)
        {
            StringBuilder html = new StringBuilder("<html><head><meta charset=\"utf-8\"></head><body><table>\r\n");
            for (int row = 1; row <= Cells.Rows; row++)
            {
                html.Append("<tr>");
                for (int col = 1; col <= Cells.Columns; col++)
                {
                    html.Append("<td>" + HttpUtility.HtmlEncode(Cells[row, col]) + "</td>");
                }
                html.Append("</tr>\r\n");
            }
            html.Append("</table></body></html>\r\n");
            File.WriteAllText(path, html.ToString(), Encoding.UTF8);
        }
    }

    public class Cells
    {
        private Dictionary<long, string> values = new Dictionary<long, string>();
        public long Rows;
        public long Columns;

        public string this[long row, long col]
        {
            get
            {
                string value;
                return values.TryGetValue(row * 100000 + col, out value) ? value : "";
            }
            set
            {
                values[row * 100000 + col] = value;
                if (row > Rows) Rows = row;
                if (col > Columns) Columns = col;
            }
        }
    }
}
