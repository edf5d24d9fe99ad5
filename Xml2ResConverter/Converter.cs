/*
 * Builds a binary string table from an Excel XML sheet whose column A holds string ids and column
 * B holds their texts. Each id is trimmed, upper-cased, checked and hashed to an integer key. Keys
 * already present in an optional input resource file are skipped, so the output holds only new
 * strings. Problems go into a text log and an HTML log, and after a run the TextLogfile and
 * HTMLLogfile properties give their file names.
 */
using System;
using System.Windows.Forms;
using System.Data;

namespace Xml2ResConverter
{
	public class Converter
	{
		private string m_sTextLogFile;
		private string m_sHTMLLogFile;

		private Utilities.LogFile m_logfile = new Utilities.LogFile();
		private string sLogFilename = "Xml2ResConvert";

		public Converter()
		{
		}
		
		/// <summary>
		/// Returns false only if an input cannot be read or the output cannot be created. Output
		/// is written even after hash conflicts. The log name is relative, so the logs go to the
		/// current directory.
		/// </summary>
		public bool Convert(string sResIn, string sXML, string sResOut)
		{
			//
			// Read Xml file..
			//
			Utilities.ExcelXML xml = new Utilities.ExcelXML();
			DataSet ds = new DataSet();
			DataTable table = CreateTable("XML", 2);
			ds.Tables.Add(table);
			// Only the first worksheet is read, because the DataSet has one table; columns after B
			// are dropped.
			if (!xml.ReadFromFile(ds, sXML))
				return false;
				
			Utilities.ResFile res_in = null;

			if (sResIn != null && sResIn != "")
			{
				res_in = new Utilities.ResFile();
				// The input file is read without a header, and only its keys are used.
				if (!res_in.ReadFromFile(sResIn, false))
					return false;
			}

			// The log opens only after both inputs are read, so an early false return leaves no
			// log and leaves the log file properties unchanged.
			BeginLog(sLogFilename, "XML --> Resource Converter");

			Utilities.ResFile res_out = new Utilities.ResFile();

			bool bAllOK = true;
			foreach (DataRow row in table.Rows)
			{
				// For example, " abc " becomes "ABC"; the length check below applies to the
				// trimmed id.
				string sId = row[0].ToString().Trim().ToUpper();

				if (sId == "")
					continue;
				if (sId.Length < 3 || sId.Length > 80)
				{
					m_logfile.Write_NewLine(sId + ": StringId too short or too long (3-80)!");
					continue;
				}
				if (Lokatool.Controls.Id.ContainsInvalidChars(sId))
				{
					m_logfile.Write_NewLine(sId + ": StringId contains invalid chars!");
					continue;
				}
				string sText = row[1].ToString();
				int nKey = (int)Hash(sId);
				
				// An id whose key is in the input file is left out without being logged or counted
				// as an error.
				bool bIsNotInGlobalRes = res_in != null ? !res_in.ExistsHash(nKey) : true;

				// AddString fails on a key already added, which happens both for a repeated id and
				// for two different ids with the same hash.
				if (bIsNotInGlobalRes && !res_out.AddString(nKey, sText))
				{
					m_logfile.Write_NewLine(sId + ": Hash conflict!");
					bAllOK = false;
				}
			}

			EndLog(bAllOK, "Successfully converted", "Errors while conversion");

			return res_out.WriteToFile(sResOut);
		}

		private DataTable CreateTable(string sTableName, int nCols)
		{
			DataTable table = new DataTable(sTableName);

			System.Type stringType;
			stringType = System.Type.GetType("System.String");

			DataColumn [] columns = new DataColumn[nCols];
			for (int i=0; i<columns.Length; i++)
			{
				// Columns are lettered by index: 0 gives A and 1 gives B.
				string sCol = System.Char.ToString((char)('A'+i));

				// Create column
				columns[i] = new DataColumn(sCol, stringType);
			}

			table.Columns.AddRange(columns);
			
			return table;
		}

		public static UInt32 Hash(string s)
		{
			int nHash = 0;
			for (int i=0; i<s.Length; i++)
			{
				// This is a polynomial hash with base 113, reduced by 999999991; for example, "AB"
				// gives 65 after the first char, then 113*65+66 = 7411.
				nHash = (113*nHash + s[i])%(999999991);
			}
			return (UInt32)nHash;
		}

		public string TextLogfile
		{
			get {return m_sTextLogFile;}
		}
		public string HTMLLogfile
		{
			get {return m_sHTMLLogFile;}
		}
		
		private void BeginLog(string sLogFile, string sTitle)
		{
			m_logfile.Open(sLogFile, Utilities.LogMode.Text | Utilities.LogMode.Html);
			m_sTextLogFile = m_logfile.GetFullFileName(sLogFile, Utilities.LogMode.Text);
			m_sHTMLLogFile = m_logfile.GetFullFileName(sLogFile, Utilities.LogMode.Html);

			m_logfile.NewLine();
		}

		private void EndLog(bool bOK, string sSuccess, string sFailed)
		{
			m_logfile.NewLine();

			if (bOK)
				m_logfile.Write(sSuccess);
			else
				m_logfile.Write(sFailed);
			m_logfile.NewLine();

			m_logfile.Close();
		}
	}
}
