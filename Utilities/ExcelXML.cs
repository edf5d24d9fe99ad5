/*
 * Converts between a DataSet and the Excel 2003 XML spreadsheet format. WriteToFile writes one
 * Worksheet per DataTable, with every cell typed as String. ReadFromFile fills tables the caller
 * has already built, by position: the first Worksheet goes into Tables[0], the next into
 * Tables[1], and so on. Reading is a chain of nested methods sharing one XmlTextReader field,
 * going Workbook to Worksheet to Table to Row to Cell to Data. Each level reads forward until it
 * meets its child element or its own end tag, then returns to its caller.
 */
using System;
using System.Xml;
using System.Data;
using System.Text;

namespace Utilities
{
	/// <summary>
	/// Reading & Writing a Microsoft Excel 2003 Xml File into DataSet
	/// </summary>
	public class ExcelXML
	{
		/// <summary>
		/// Shared cursor for the Read methods; it is set only for the length of one ReadFromFile
		/// call and set back to null after it.
		/// </summary>
		XmlTextReader xml;
		DataSet m_dataset;
		public ExcelXML()
		{
		}

		public bool WriteToFile(DataSet ds, string sFilename, int nWidth)
		{
			Encoding utf8 = new UTF8Encoding();
			XmlTextWriter xtw = new XmlTextWriter(sFilename, utf8);
			
			xtw.Formatting = Formatting.Indented; 

			xtw.WriteStartDocument(); 
			xtw.WriteStartElement("Workbook");
			xtw.WriteAttributeString("xmlns","urn:schemas-microsoft-com:office:spreadsheet");
			xtw.WriteAttributeString("xmlns:o","urn:schemas-microsoft-com:office:office");
			xtw.WriteAttributeString("xmlns:x","urn:schemas-microsoft-com:office:excel");
			xtw.WriteAttributeString("xmlns:ss","urn:schemas-microsoft-com:office:spreadsheet");
			xtw.WriteAttributeString("xmlns:html","http://www.w3.org/TR/REC-html40");
				
			foreach (DataTable table in ds.Tables)
			{
				xtw.WriteStartElement("Worksheet");
				xtw.WriteAttributeString("ss:Name", table.TableName);

				xtw.WriteStartElement("Table");

				// A width of zero or less writes no Column elements, so column widths are left to
				// whatever opens the file.
				if (nWidth > 0)
					for (int i=0; i<table.Columns.Count; i++)
					{
						xtw.WriteStartElement("Column");
						xtw.WriteAttributeString("ss:Width", nWidth.ToString());
						xtw.WriteEndElement();
					}

				foreach (DataRow row in table.Rows)
				{
					xtw.WriteStartElement("Row");

					foreach (DataColumn col in table.Columns)
					{
						xtw.WriteStartElement("Cell");
						xtw.WriteStartElement("Data");
						xtw.WriteAttributeString("ss:Type", "String");
						// Each value goes through ToString, so a DBNull cell is written as an
						// empty string and numbers lose their type.
						xtw.WriteString(row[col].ToString());
						xtw.WriteEndElement();
						xtw.WriteEndElement();
					}

					xtw.WriteEndElement();
				}

				xtw.WriteEndElement();
				xtw.WriteEndElement();
			}

			xtw.WriteEndElement();
			xtw.WriteEndDocument();
			xtw.Close();

			return true;
		}

		public bool ReadFromFile(DataSet ds, string sFilename)
		{
			try
			{
				m_dataset = ds;
				xml = new XmlTextReader(sFilename);    
				// With a null resolver, external resources such as DTDs referenced by the file are
				// not fetched.
				xml.XmlResolver = null;

				// First node = Workbook
				if (xml.MoveToContent() == XmlNodeType.Element && xml.Name == "Workbook")
					ReadWorkbook();
				else
					return false;
			}
			catch (Exception)
			{
				// Any exception, such as malformed XML, becomes false; rows added before it stay
				// in the DataSet.
				return false;
			}
			finally
			{
				if (xml != null)
				{
					xml.Close();
					xml = null;
				}
			}
			return true;
		}

		private void ReadWorkbook()
		{
			int i = 0;

			while (xml.Read())
			{
				// Start Worksheet?
				if (xml.NodeType == XmlNodeType.Element && xml.Name == "Worksheet")
				{
					// An empty Worksheet element still uses up a table slot, so later sheets keep
					// their positions.
					if (!xml.IsEmptyElement)
						ReadWorksheet(m_dataset.Tables[i]);

					i++;
					// Worksheets beyond the number of tables are not read; with one table, only
					// the first sheet is loaded.
					if (i >= m_dataset.Tables.Count)
						return;
				}
				// Reach the end of the root element?
				else if (xml.NodeType == XmlNodeType.EndElement && xml.Name == "Workbook")
				{
					return;
				}
			}
		}

		private void ReadWorksheet(DataTable table)
		{
			while (xml.Read())
			{
				// Start Table?
				if (xml.NodeType == XmlNodeType.Element && xml.Name == "Table")
				{
					if (!xml.IsEmptyElement)
						ReadTable(table);
				}
				// Reach the end of Worksheet?
				else if (xml.NodeType == XmlNodeType.EndElement && xml.Name == "Worksheet")
				{
					return;
				}
			}
		}

		private void ReadTable(DataTable table)
		{
			while (xml.Read())
			{
				// Start Row?
				if (xml.NodeType == XmlNodeType.Element && xml.Name == "Row")
				{
					if (!xml.IsEmptyElement)
						ReadRow(table);
				}
				// Reach the end of Table?
				else if (xml.NodeType == XmlNodeType.EndElement && xml.Name == "Table")
				{
					return;
				}
			}
		}

		private void ReadRow(DataTable table)
		{
			DataRow row = table.NewRow();
			int nCol = 0;

			while (xml.Read())
			{
				// Start Cell?
				if (xml.NodeType == XmlNodeType.Element && xml.Name == "Cell")
				{
					if (!xml.IsEmptyElement)
					{
						// Index?
						String sIndex = xml.GetAttribute("ss:Index");
						// ss:Index is 1-based and skips over omitted cells: a Cell with ss:Index 3
						// sets nCol to 2, so it fills column C, and after the increment the next
						// cell goes to column D.
						if (sIndex != null)
							nCol = Convert.ToInt32(sIndex)-1;

						// Cells past the last column are read over and dropped.
						if (nCol < table.Columns.Count)
							ReadCell(row, nCol);
					}
					// An empty Cell element still moves to the next column.
					nCol++;
				}
				// End Row?
				else if (xml.NodeType == XmlNodeType.EndElement && xml.Name == "Row")
				{
					break;
				}
			}

			// A Row with no Cell children still adds a row, and its fields stay DBNull.
			table.Rows.Add(row);
		}

		private void ReadCell(DataRow row, int nCol)
		{
			// Read Data
			while (xml.Read())
			{
				// Start Data
				if (xml.NodeType == XmlNodeType.Element && xml.Name == "Data")
				{
					if (!xml.IsEmptyElement)
						ReadData(row, nCol);
					// Stops after the first Data element; ReadRow's loop then passes over the Cell
					// end tag.
					break;
				}
				// End Cell?
				else if (xml.NodeType == XmlNodeType.EndElement && xml.Name == "Cell")
				{
					return;
				}

			}
		}
		/// <summary>
		/// The node after the Data start tag is normally its text, and that node's Value is stored
		/// as the cell string.
		/// </summary>
		private void ReadData(DataRow row, int nCol)
		{
			// Read data
			if (xml.Read())
				row[nCol] = xml.Value;
		}
	}
}
