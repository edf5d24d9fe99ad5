using System;
using System.Xml;

namespace KlangKollektor.Operations
{
	/// <summary>
	/// Registers the Group elements of a loaded database, so sounds added to it go into its
	/// existing groups.
	/// </summary>
	public class TagGroupsOp : Operation
	{
		public override bool PerNodeOp(XmlNode node)
		{
			if(node is XmlElement && "Group" == node.Name)
			{
				Klangfile.RegisterGroup((XmlElement)node);
			}
			return true;
		}
	}
}
