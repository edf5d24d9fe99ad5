using System;

namespace Utilities
{
	/// <summary>
	/// The logs LogFile writes. Bit i is the file with extension FileExt[i].
	/// </summary>
	[Flags]
	public enum LogMode
	{
		Text = 1,
		Html = 2
	}
}
