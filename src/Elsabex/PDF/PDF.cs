/*
 * Static helpers. One writes decoded text into every element with a given id. The other turns a
 * DataTable into a list of row dictionaries keyed by column name.
 */
using System.Collections.Generic;
using System.Data;
using System.Xml;
using System.Web;
using System.Web.UI;

namespace Elsabex.PDF
{
	public class PDF
	{
		public static void ReplaceHtmlWithData(XmlDocument doc, string id, string value)
		{
			XmlNodeList nodeList = doc.SelectNodes("//*[@id='" + id + "']");
			foreach (XmlNode node in nodeList)
			{
				// The value is entity-decoded and then set as text, so any markup in it appears as
				// literal text and is not parsed.
				node.InnerText = HttpUtility.HtmlDecode(value);
			}
		}

		public static object DataTableToJSON(DataTable dt)
		{

			if (dt == null)
				return null;

			List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
			foreach (DataRow row in dt.Rows)
			{
				Dictionary<string, object> r = new Dictionary<string, object>();
				foreach (DataColumn col in dt.Columns)
				{
					r.Add(col.ColumnName, row[col]);
				}
				rows.Add(r);
			}
			return rows;

		}

	}
}
