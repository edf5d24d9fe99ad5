// Stand-in for the Lokatool.Controls library, the control library of another program, which no
// registry serves. It holds only what Xml2ResConverter calls.
using System;

namespace Lokatool.Controls
{
	public class Id
	{
		private Id()
		{
		}

		/// <summary>
		/// True when the id holds a character other than A-Z, 0-9 and '_'.
		/// </summary>
		public static bool ContainsInvalidChars(string id)
		{
			foreach (char c in id)
			{
				if (!((c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '_'))
					return true;
			}
			return false;
		}
	}
}
