using System;

namespace KlangKollektor.Tools
{
	/// <summary>
	/// Two values kept together, such as a file and its channel.
	/// </summary>
	public class Pair
	{
		public object first;
		public object second;

		public Pair(object first, object second)
		{
			this.first = first;
			this.second = second;
		}
	}
}
