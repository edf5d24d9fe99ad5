using System;
using System.Xml;

namespace KlangKollektor.Operations
{
	/// <summary>
	/// Warns about each Group that holds no sound, in itself or in its subgroups.
	/// </summary>
	public class GroupCheckOp : Operation
	{
		public override bool PerNodeOp(XmlNode node)
		{
			if(node is XmlElement && "Group" == node.Name &&
				null == node.SelectSingleNode(".//*[@*[starts-with(name(), 'Resrc')]]"))
			{
				ConsoleOut.Warn("group '{0}' is empty", KlangFile.GetFullyQualifiedName((XmlElement)node));
			}
			return true;
		}
	}
}
