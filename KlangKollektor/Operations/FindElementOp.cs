using System;
using System.Xml;

namespace KlangKollektor.Operations
{
	/// <summary>
	/// Finds the first element with the tag and, when an attribute is given, that attribute value.
	/// The walk stops at the match.
	/// </summary>
	public class FindElementOp : Operation
	{
		private string m_sTag;
		private string m_sAttribute;
		private string m_sValue;
		private XmlElement m_Result = null;

		public XmlElement Result
		{
			get {return m_Result;}
		}

		public FindElementOp(string tag, string attribute, string value)
		{
			m_sTag = tag;
			m_sAttribute = attribute;
			m_sValue = value;
		}

		public override bool PerNodeOp(XmlNode node)
		{
			XmlElement e = node as XmlElement;
			if(null != e && e.Name == m_sTag &&
				(null == m_sAttribute || e.GetAttribute(m_sAttribute) == m_sValue))
			{
				m_Result = e;
				return false;
			}
			return true;
		}
	}
}
