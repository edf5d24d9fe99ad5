using System;
using System.Xml;

namespace KlangKollektor.Operations
{
	/// <summary>
	/// Reads the database's Config element: its ReleasePath is where %MOD% paths are looked up.
	/// </summary>
	public class ReadConfigOp : Operation
	{
		public override bool PerNodeOp(XmlNode node)
		{
			XmlElement e = node as XmlElement;
			if(null != e && "Config" == e.Name)
			{
				Klangfile.ReleasePath = e.GetAttribute("ReleasePath");
			}
			return true;
		}
	}
}
