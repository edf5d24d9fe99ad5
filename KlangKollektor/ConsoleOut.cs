/*
 * Writes levelled messages to the console and, when Logging is on, to a log file. Each call sends
 * its message to Log with a level tag, then prints it only if Verbosity passes that level's
 * threshold. The log file is opened on the first logged message and flushed after every line.
 */
using System;
using System.IO;

namespace KlangKollektor
{
	public class ConsoleOut
	{
		#region class implementation data
		private static StreamWriter m_Log;
		/// <summary>
		/// The default of 100 passes every console threshold below, so every level is printed.
		/// </summary>
		private static int m_iVerbosity = 100;
		private static bool m_bLogging = false;
		#endregion

		#region construction/destruction

		private ConsoleOut()
		{
		}

		#endregion
		#region member accessors

		public static int Verbosity
		{
			get
			{
				return m_iVerbosity;
			}
			set
			{
				m_iVerbosity = value;
			}
		}

		public static bool Logging
		{
			get
			{
				return m_bLogging;
			}
			set
			{
				m_bLogging = value;
			}
		}

		#endregion
		#region Operations
		/// <summary>
		/// File.CreateText creates or overwrites KlangKollektor.log in the working directory the
		/// first time a message is logged while Logging is set. Flushing after each line keeps the
		/// file current even if the process ends without closing it.
		/// </summary>
		static protected void Log(string format, params object[] args)
		{
			if(false == Logging)
				return;
			if(null==m_Log)
			{
				m_Log = File.CreateText("KlangKollektor.log");
			}
			m_Log.WriteLine(format, args);
			m_Log.Flush();
		}

		public static void Warn(string format, params object[] args)
		{
			ConsoleOut.Log("WARN: " + format, args);
			// The console thresholds differ by level: Warn needs Verbosity above 0, Info above 1
			// and Debug above 2, while Error needs at least 0, Fluff at least -1 and Result at
			// least -2. At Verbosity 0, for example, Error, Fluff and Result are printed but not
			// Warn.
			if(ConsoleOut.Verbosity>0)
				Console.WriteLine(format, args);
		}

		public static void Error(string format, params object[] args)
		{
			ConsoleOut.Log("ERROR: " + format, args);
			if(ConsoleOut.Verbosity>=0)
				Console.WriteLine(format, args);
		}

		public static void Info(string format, params object[] args)
		{
			ConsoleOut.Log("INFO: " + format, args);
			if(ConsoleOut.Verbosity>1)
				Console.WriteLine(format, args);
		}

		public static void Debug(string format, params object[] args)
		{
			ConsoleOut.Log("DEBUG: " + format, args);
			if(ConsoleOut.Verbosity>2)
				Console.WriteLine(format, args);
		}

		public static void Fluff(string format, params object[] args)
		{
			ConsoleOut.Log("FLUFF: " + format, args);
			// At Verbosity -1 the console still shows Fluff and Result but not Error; at -2 it
			// shows only Result.
			if(ConsoleOut.Verbosity>=-1)
				Console.WriteLine(format, args);
		}

		public static void Result(string format, params object[] args)
		{
			ConsoleOut.Log("RESULT: " + format, args);
			if(ConsoleOut.Verbosity>=-2)
				Console.WriteLine(format, args);
		}
		#endregion
	}
}
