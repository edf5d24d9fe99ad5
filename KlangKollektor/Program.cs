/*
 * Constructs KlangKollektor from the command-line arguments and reports any exception's message
 * and stack trace through ConsoleOut.Error.
 */
using System;

namespace KlangKollektor 
{
	class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			try
			{
				new KlangKollektor(args);
			}
			catch(Exception e)
			{
				ConsoleOut.Error(e.Message);
				ConsoleOut.Error(e.StackTrace);
			}
		}
	}
}
