/*
 * Writes the same log to a plain text file and to an HTML file side by side, and the flags passed
 * to Open pick which of the two are created. Open must run before any write, because it creates
 * the writer array. Close writes the HTML footer and closes both files.
 */
using System.IO;
using System.Text;

namespace Utilities
{
	public class LogFile
	{
		const int MaxModes = 2;
		string [] FileExt = { ".txt", ".html" };
		string CR = "\r\n";

		StreamWriter [] files;
		LogMode m_mode;

		public LogFile()
		{
		}
		private int LogModeToIndex(LogMode mode)
		{
			switch (mode)
			{
				case LogMode.Text: return 0;
				case LogMode.Html: return 1;
				default: return 0;
			}
		}
		private LogMode IndexToLogMode(int i)
		{
			// Index i maps to flag 1 << i, so index 0 gives 1 and index 1 gives 2; Open expects
			// this to be the inverse of LogModeToIndex.
			return (LogMode)(1 << i);
		}
		public string GetFullFileName(string sFilename, LogMode mode)
		{
			return sFilename + FileExt[LogModeToIndex(mode)];
		}
		public void Open(string sFilename, LogMode mode)
		{
			Open(sFilename, mode, Encoding.Default);
		}
		public void Open(string sFilename, LogMode mode, Encoding encoding)
		{
			m_mode = mode;

			// Create the instance of the streams
			files = new StreamWriter[MaxModes];
			for (int i=0; i<MaxModes; i++)
			{
				LogMode m = IndexToLogMode(i);
				// Each file is created anew because append is false, so it overwrites an earlier
				// log of the same name. A mode without its flag gets a null writer, which the
				// WriteTo methods skip.
				files[i] = mode.HasFlag(m) ? new StreamWriter(GetFullFileName(sFilename, m), false, encoding) : null;
			}

			WriteHead();
		}
		public void Close()
		{
			WriteFoot();
			for (int i=0; i<MaxModes; i++)
				if (files[i] != null)
					files[i].Close();
		}

		private void WriteToText(string s)
		{
			if (files[LogModeToIndex(LogMode.Text)] != null)
				files[LogModeToIndex(LogMode.Text)].Write(s);
		}
		private void WriteToHtml(string s)
		{
			if (files[LogModeToIndex(LogMode.Html)] != null)
			{
				files[LogModeToIndex(LogMode.Html)].Write(s);
				// Each HTML fragment ends its own source line; the visible line break comes from
				// the br tag that NewLine writes.
				files[LogModeToIndex(LogMode.Html)].Write("\n");
			}
		}

		private void WriteHead()
		{
			string s = "<html><body>";
			WriteToHtml(s);
		}

		private void WriteFoot()
		{
			string s = "</body></html>";
			WriteToHtml(s);
		}

		public void WriteTitle(string s, int nTitle)
		{
			WriteToText(s + CR+CR);
			// nTitle is the heading level, so 2 gives h2 tags around the title; the title is
			// written to HTML as given, while Write encodes its text.
			WriteToHtml(string.Format("<h{1}>{0}</h{1}>", s, nTitle));
		}

		public void Write_NewLine(string s)
		{
			Write(s);
			NewLine();
		}
		public void Write(string s)
		{
			WriteToText(s);
			// The text is plain, so markup characters are escaped for the HTML log.
			WriteToHtml(System.Net.WebUtility.HtmlEncode(s));
		}
		public void NewLine()
		{
			WriteToText(CR);
			WriteToHtml("<br>");
		}
	}
}
