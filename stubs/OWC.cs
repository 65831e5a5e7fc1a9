// Stand-in for OWC, the Office Web Components spreadsheet (Windows-only COM, served by no registry):
// it keeps the cells that are set and exports them, row by row, as an HTML table, which Excel opens.
using System ;
using System.Collections.Generic ;
using System.IO ;
using System.Net ;
using System.Text ;

namespace OWC
{
	public enum SheetExportActionEnum { ssExportActionNone }

	public interface Spreadsheet
	{
		Worksheet Cells { get ; }
		Worksheet ActiveSheet { get ; }
	}

	public class SpreadsheetClass : Spreadsheet
	{
		private Worksheet sheet= new Worksheet() ;
		public Worksheet Cells { get { return sheet ; } }
		public Worksheet ActiveSheet { get { return sheet ; } }
	}

	public class Worksheet
	{
		private SortedDictionary<int,SortedDictionary<int,object>> rows= new SortedDictionary<int,SortedDictionary<int,object>>() ;

		public object this[int Row, int Column]
		{
			set
			{
				if (!rows.ContainsKey(Row))
				{
					rows[Row]= new SortedDictionary<int,object>() ;
				}
				rows[Row][Column]= value ;
			}
		}

		public void Export(string FileName, SheetExportActionEnum Action)
		{
			StringBuilder html= new StringBuilder("<table>\n") ;
			foreach(SortedDictionary<int,object> row in rows.Values)
			{
				html.Append("<tr>") ;
				foreach(object cell in row.Values)
				{
					html.Append("<td>" + WebUtility.HtmlEncode(Convert.ToString(cell)) + "</td>") ;
				}
				html.Append("</tr>\n") ;
			}
			File.WriteAllText(FileName, html.Append("</table>\n").ToString(), Encoding.UTF8) ;
		}
	}
}
