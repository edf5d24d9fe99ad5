using System;
using System.Collections;
using System.Xml;

namespace KlangKollektor.Operations
{
	/// <summary>
	/// A sound whose fully qualified name an earlier sound already has is a duplicate. With fix it
	/// is removed (removeDups) or commented out.
	/// </summary>
	public class DupCheckOp : Operation
	{
		private bool m_bRemoveDups;
		private Hashtable m_Names = new Hashtable();

		public DupCheckOp(bool fix, bool removeDups)
		{
			this.Fix = fix;
			m_bRemoveDups = removeDups;
		}

		public override bool PerNodeOp(XmlNode node)
		{
			XmlElement e = node as XmlElement;
			if(null == e || !e.HasAttribute("Resrc"))
				return true;

			string fqn = KlangFile.GetFullyQualifiedName(e);
			if(m_Names.ContainsKey(fqn))
			{
				ConsoleOut.Warn("duplicate entry '{0}'", fqn);
				if(m_bRemoveDups)
					Remove(e);
				else
					Comment(e, "duplicate");
			}
			else
			{
				m_Names[fqn] = e;
			}
			return true;
		}
	}
}
