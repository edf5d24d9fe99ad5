using System;
using System.Xml;

namespace KlangKollektor.Operations
{
	/// <summary>
	/// Removes every comment that KlangKollektor wrote, those starting with "KK".
	/// </summary>
	public class TidyOp : Operation
	{
		public TidyOp()
		{
			this.Fix = true;
		}

		public override bool PerNodeOp(XmlNode node)
		{
			if(node is XmlComment && ((XmlComment)node).Data.StartsWith("KK"))
			{
				Remove(node);
			}
			return true;
		}
	}
}
