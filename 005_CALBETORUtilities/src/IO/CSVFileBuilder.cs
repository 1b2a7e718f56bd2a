using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel;

namespace CALBETOR.Utilities.IO
{
	/// <summary>
	/// Static utility class for the CSVFileBuilder
	/// </summary>
	public static class CSVFileBuilder
	{
		/// <summary>
		/// Creates a new CSV file builder object.
		/// </summary>
		public static CSVFileBuilder<T> Create<T>(IEnumerable<T> rows)
		{
			return new CSVFileBuilder<T>(rows);
		}

		/// <summary>
		/// Creates a new CSV file builder object, optionally doing AutoBuildColumns()...
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="rows"></param>
		/// <param name="autoBuildColumns"></param>
		/// <returns></returns>
		public static CSVFileBuilder<T> Create<T>(IEnumerable<T> rows, bool autoBuildColumns)
		{
			return new CSVFileBuilder<T>(rows, autoBuildColumns);
		}
	}

	/// <summary>
	/// Builder class for building up a CSV file from a list of objects
	/// to dump out to a file or string for working in Excel.
	/// </summary>
	public class CSVFileBuilder<T>
	{
		/// <summary>
		/// Utility class to describe a column header and its
		/// corresponding cell value "getter" for an object.
		/// </summary>
		public class ColumnDescriptor
		{
			/// <summary>
			/// What will be written out in the header for this column in the file.
			/// </summary>
			public string Header { get; set; }
			
			/// <summary>
			/// Never null: the setter throws on null, so every cell getter can be called.
			/// </summary>
			private Func<T,object> m_GetCellValue;
			
			/// <summary>
			/// Used to produce an object from the object in question.
			/// </summary>
			public Func<T, object> GetCellValue
			{
				get {return m_GetCellValue;}
				set 
				{
					if (value == null)
						throw new ArgumentNullException();
				
					m_GetCellValue = value;
				}
			}
			
			public ColumnDescriptor()
			{
				Header = string.Empty;
				// The default getter writes the row object itself as the cell.
				GetCellValue = v=>v;
			}

			public ColumnDescriptor(string headerName, Func<T, object> getCellValue)
			{
				Header = headerName;
				GetCellValue = getCellValue;
			}
		}
		
		/// <summary>
		/// Controls whether or not the file will have a 1st row with the column headers.
		/// </summary>
		public bool WriteHeaderRow { get; set; }

		/// <summary>
		/// The set of headers and functions to produce values for CSV file creation.
		/// </summary>
		public IList<ColumnDescriptor> Columns { get; private set; }

		/// <summary>
		/// The set of row objects to go into the file.  They will be produced as CSV lines in the order given here.
		/// </summary>
		public IEnumerable<T> Rows { get; set; }

		/// <summary>
		/// Initializes a new instance of the CSVFileBuilder, overriding the default value 
		/// for WriteHeaderRow to true.
		/// </summary>
		public CSVFileBuilder()
		{
			WriteHeaderRow = true;
			Columns = new List<ColumnDescriptor>();
		}

		/// <summary>
		/// Object constructor to prepare a new builder with
		/// the given set of rows.  Doing so avoids the need to 
		/// empty the rows property out and build it up 1by1.
		/// </summary>
		/// <param name="rows">The rows to write to the file.</param>
		/// <param name="autoBuildColumns">If true, will call AutoBuildColumns() for you...</param>
		public CSVFileBuilder(IEnumerable<T> rows, bool autoBuildColumns = false)
		{
			WriteHeaderRow = true;
			Columns = new List<ColumnDescriptor>();
			Rows = rows;
			if (autoBuildColumns == true)
			{
				AutoBuildColumns();
			}
		}

		/// <summary>
		/// Add a new column to the end of the columns list.  Useful for tagging your data...
		/// </summary>
		/// <param name="header"></param>
		/// <param name="getCellValue"></param>
		public void AddColumn(string header, Func<T, object> getCellValue)
		{
			Columns.Add(new ColumnDescriptor(header, getCellValue));
		}

		/// <summary>
		/// Overriden object reporting function to get a CVS-formatted string of all the row data.
		/// </summary>
		/// <returns>The CSV formatted "file".</returns>
		public override string ToString()
		{
			if (Rows == null)
			{
				return string.Empty;
			}

			StringBuilder sb = new StringBuilder();

			// Write out the header, if necessary...
			if (WriteHeaderRow)
			{
				// Writes the headers from Columns, even when Columns is empty.
				IEnumerable<string> headers = Columns.Select(c => c.Header);
				string headerLine = CSVFileHelper.MakeCSVLine(headers);
				sb.Append(headerLine);
			}

			// Rows is enumerated lazily, once per ToString call. A deferred query runs again each
			// time.
			foreach (T item in Rows)
			{
				// Cells come out in the order of Columns, matching the header order.
				IEnumerable<object> cells =
						(from c in Columns
						 let cellValue = c.GetCellValue(item)
						 select cellValue);
						 
				string line = CSVFileHelper.MakeCSVLine(cells);
				sb.Append(line);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Attempts to figure out the columns needed by looking at the type of object(s) to be written...
		/// </summary>
		public void AutoBuildColumns()
		{
			// Replaces any columns added by hand or by an earlier call.
			Columns.Clear();

			Type objtype = typeof(T);
			IEnumerable<PropertyInfo> properties =
				from p in objtype.GetProperties()
				where p.CanRead && p.GetIndexParameters().Length == 0 && (p.GetCustomAttributes(typeof(NonSerializedAttribute), false)).Length == 0
				select p;

			foreach (PropertyInfo prop in properties)
			{
				DisplayNameAttribute dnattr =
					(from a in prop.GetCustomAttributes(typeof(DisplayNameAttribute), true).OfType<DisplayNameAttribute>()
					 select a).FirstOrDefault();
				// Uses DisplayName when it is present, otherwise the property name.
				string col_name = (dnattr != null ? dnattr.DisplayName : prop.Name);

				// Each column gets its own captured property, so the getters do not all share the
				// last loop value. Indexers are left out above, since GetValue is called with null
				// index arguments.
				PropertyInfo propInfo = prop;
				Columns.Add(new ColumnDescriptor(col_name, (v => propInfo.GetValue(v, null))));
			}
		}
	}
}
