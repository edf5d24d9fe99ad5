using System;
using System.Data;
using System.Text;

namespace UtilitiesExample
{
	/// <summary>
	/// Writes a DataSet as Excel 2003 XML, a .res file with a header and a titled log, reads the
	/// first two back and prints what came back. The files go to the current directory.
	/// </summary>
	class Program
	{
		static void Main(string[] args)
		{
			DataSet ds = new DataSet();
			foreach (string name in new string[] { "Menu", "Game" })
			{
				DataTable table = ds.Tables.Add(name);
				table.Columns.Add("A");
				table.Columns.Add("B");
				table.Rows.Add(name.ToUpper() + "_TITLE", name + " title");
			}
			Utilities.ExcelXML excel = new Utilities.ExcelXML();
			excel.WriteToFile(ds, "example.xml", 100);
			DataSet back = ds.Clone();
			excel.ReadFromFile(back, "example.xml");
			foreach (DataTable table in back.Tables)
				foreach (DataRow row in table.Rows)
					Console.WriteLine("{0}: {1} = {2}", table.TableName, row[0], row[1]);

			Utilities.ResFile res = new Utilities.ResFile();
			res.AddString(1u, "one");
			res.AddString(2u, "two");
			Console.WriteLine("key 2 holds '{0}'", res.GetStr(2u));
			res.WriteToFile("example.res", 0x1234, 1);
			Utilities.ResFile resBack = new Utilities.ResFile();
			resBack.ReadFromFile("example.res", true);
			Console.WriteLine("example.res: file id {0:X}, version {1}, key 1 {2}, key 3 {3}", resBack.FileId,
				resBack.Version, resBack.ExistsHash(1) ? "found" : "missing", resBack.ExistsHash(3) ? "found" : "missing");

			Utilities.LogFile log = new Utilities.LogFile();
			log.Open("example", Utilities.LogMode.Text | Utilities.LogMode.Html, Encoding.UTF8);
			log.WriteTitle("Example", 1);
			log.Write_NewLine("written by UtilitiesExample");
			log.Close();
			Console.WriteLine("log written to {0} and {1}", log.GetFullFileName("example", Utilities.LogMode.Text),
				log.GetFullFileName("example", Utilities.LogMode.Html));
		}
	}
}
