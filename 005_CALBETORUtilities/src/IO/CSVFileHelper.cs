using System;
using System.Collections;
using System.Linq;

namespace CALBETOR.Utilities.IO
{
	public static class CSVFileHelper
	{
		private static readonly char[] s_CharsThatNeedQuotes = { ',', '"', '\r', '\n' };

		/// <summary>
		/// Makes one CSV line, line end included, from the cells. A null cell is empty; a cell
		/// holding a comma, a quote, a line break or outer spaces is quoted, its quotes doubled.
		/// </summary>
		public static string MakeCSVLine(IEnumerable cells)
		{
			return string.Join(",", cells.Cast<object>().Select(MakeCSVCell)) + Environment.NewLine;
		}

		private static string MakeCSVCell(object cell)
		{
			string text = cell == null ? string.Empty : cell.ToString();
			if (text.IndexOfAny(s_CharsThatNeedQuotes) < 0 && text.Trim() == text)
				return text;

			return "\"" + text.Replace("\"", "\"\"") + "\"";
		}
	}
}
