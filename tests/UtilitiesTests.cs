/*
 * Each test runs in a fresh temporary directory that is made the current directory, so the log
 * files the converter and LogFile write by relative name land there and are removed in Dispose.
 * The first two tests build a spreadsheet XML and a global res file, run Converter.Convert, then
 * inspect the output res and the text log. The other tests check that ExcelXML and ResFile read
 * back what they wrote, and that LogFile creates only the files its mode selects.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Xml2ResConverter's conversion as MainForm calls it, and the Utilities library's own jobs.
	/// </summary>
	public class UtilitiesTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new class instance per test, so the 32-hex-digit Guid gives every test
		/// its own directory.
		/// </summary>
		readonly string dir = Path.Combine(Path.GetTempPath(), "ut" + Guid.NewGuid().ToString("N"));
		readonly string oldDir = Environment.CurrentDirectory;

		public UtilitiesTests()
		{
			Directory.CreateDirectory(dir);
			// Converter writes its logs to the current directory.
			Environment.CurrentDirectory = dir;
		}

		public void Dispose()
		{
			// The old directory is restored first, so the process no longer sits in the directory
			// being deleted.
			Environment.CurrentDirectory = oldDir;
			Directory.Delete(dir, true);
		}

		/// <summary>
		/// The id and text are inserted without escaping, so callers pass only markup-free values;
		/// the ss prefix relies on the namespace declared on Workbook.
		/// </summary>
		static string Row(string id, string text)
		{
			return "<Row><Cell><Data ss:Type=\"String\">" + id + "</Data></Cell><Cell><Data ss:Type=\"String\">" + text + "</Data></Cell></Row>";
		}

		[Fact]
		public void ConvertAppliesTheIdRules()
		{
			string xml = Path.Combine(dir, "strings.xml");
			// The test expects " menu_start" to be accepted as MENU_START, MENU-QUIT and AB to be
			// rejected, the second MENU_START to collide with the first, and IN_GLOBAL to be
			// dropped because the global res already holds it.
			File.WriteAllText(xml, "<?xml version=\"1.0\"?><Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\" " +
				"xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\"><Worksheet ss:Name=\"Strings\"><Table>" +
				Row(" menu_start", "Start") + Row("MENU-QUIT", "Quit") + Row("AB", "Short") +
				Row("MENU_START", "Again") + Row("IN_GLOBAL", "Global") +
				"</Table></Worksheet></Workbook>");
			// IN_GLOBAL's hash is stored in a separate global res that Convert receives as its
			// first argument.
			Utilities.ResFile global = new Utilities.ResFile();
			global.AddString((int)Xml2ResConverter.Converter.Hash("IN_GLOBAL"), "Global");
			global.WriteToFile(Path.Combine(dir, "global.res"));

			Xml2ResConverter.Converter converter = new Xml2ResConverter.Converter();
			Assert.True(converter.Convert(Path.Combine(dir, "global.res"), xml, Path.Combine(dir, "out.res")));

			Utilities.ResFile res = new Utilities.ResFile();
			Assert.True(res.ReadFromFile(Path.Combine(dir, "out.res"), false));
			Assert.True(res.ExistsHash((int)Xml2ResConverter.Converter.Hash("MENU_START")));
			foreach (string id in new string[] { "MENU-QUIT", "AB", "IN_GLOBAL" })
				Assert.False(res.ExistsHash((int)Xml2ResConverter.Converter.Hash(id)));
			// Decoding the whole file as UTF-16 and finding "Start" shows that texts are stored as
			// UTF-16; "Again" must be missing because its row lost the hash conflict.
			string texts = Encoding.Unicode.GetString(File.ReadAllBytes(Path.Combine(dir, "out.res")));
			Assert.Contains("Start", texts);
			Assert.DoesNotContain("Again", texts);

			string log = File.ReadAllText(converter.TextLogfile);
			Assert.Contains("MENU-QUIT: StringId contains invalid chars!", log);
			Assert.Contains("AB: StringId too short or too long (3-80)!", log);
			Assert.Contains("MENU_START: Hash conflict!", log);
			Assert.Contains("Errors while conversion", log);
			Assert.True(File.Exists(converter.HTMLLogfile));
		}

		[Fact]
		public void ConvertFailsOnUnreadableXmlOrUnwritableRes()
		{
			File.WriteAllText(Path.Combine(dir, "broken.xml"), "<Workbook><Worksheet>");
			// A truncated workbook must fail and leave no output file behind.
			Assert.False(new Xml2ResConverter.Converter().Convert("", Path.Combine(dir, "broken.xml"), Path.Combine(dir, "out.res")));
			Assert.False(File.Exists(Path.Combine(dir, "out.res")));
			File.WriteAllText(Path.Combine(dir, "empty.xml"), "<Workbook/>");
			// A well-formed but empty workbook with an empty output path must also return false.
			Assert.False(new Xml2ResConverter.Converter().Convert("", Path.Combine(dir, "empty.xml"), ""));
		}

		[Fact]
		public void ExcelXmlReadsBackWhatItWrote()
		{
			DataSet ds = new DataSet();
			foreach (string name in new string[] { "One", "Two" })
			{
				DataTable t = ds.Tables.Add(name);
				t.Columns.Add("A");
				t.Columns.Add("B");
				t.Rows.Add(name + "1", "x & <y>");
				t.Rows.Add(name + "2", "z");
			}
			string file = Path.Combine(dir, "book.xml");
			Assert.True(new Utilities.ExcelXML().WriteToFile(ds, file, 80));

			// Clone copies only the schema, so ReadFromFile refills empty tables matched by name,
			// and "x & <y>" checks that XML special characters survive the round trip.
			DataSet back = ds.Clone();
			Assert.True(new Utilities.ExcelXML().ReadFromFile(back, file));
			foreach (DataTable t in ds.Tables)
			{
				DataTable b = back.Tables[t.TableName];
				Assert.Equal(t.Rows.Count, b.Rows.Count);
				for (int i = 0; i < t.Rows.Count; i++)
					Assert.Equal(t.Rows[i].ItemArray, b.Rows[i].ItemArray);
			}
		}

		[Fact]
		public void ResFileWithHeaderReadsBack()
		{
			Utilities.ResFile res = new Utilities.ResFile();
			res.AddString(42u, "forty-two");
			res.AddString(7u, "seven");
			string file = Path.Combine(dir, "h.res");
			Assert.True(res.WriteToFile(file, 0x52455331, 3));

			Utilities.ResFile back = new Utilities.ResFile();
			Assert.True(back.ReadFromFile(file, true));
			Assert.Equal(0x52455331u, back.FileId);
			Assert.Equal(3u, back.Version);
			Assert.True(back.ExistsHash(7) && back.ExistsHash(42));
			// The version 3 is header data, not a key, so it must not appear as a hash.
			Assert.False(back.ExistsHash(3));
		}

		[Fact]
		public void LogWritesOnlyTheChosenFiles()
		{
			Utilities.LogFile log = new Utilities.LogFile();
			log.Open("log", Utilities.LogMode.Text);
			log.WriteTitle("Title", 1);
			log.Write_NewLine("line");
			log.Close();
			// WriteTitle at level 1 in text mode adds a blank line after the title, and lines end
			// with CRLF.
			Assert.Equal("Title\r\n\r\nline\r\n", File.ReadAllText("log.txt"));
			Assert.False(File.Exists("log.html"));

			log.Open("both", Utilities.LogMode.Text | Utilities.LogMode.Html);
			log.WriteTitle("Title", 2);
			log.Close();
			// Level 2 maps to an h2 heading in the HTML log.
			Assert.Contains("<h2>Title</h2>", File.ReadAllText("both.html"));
		}
	}
}
