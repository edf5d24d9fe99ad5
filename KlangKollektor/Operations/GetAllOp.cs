using System;
using System.Collections;
using System.Xml;

namespace KlangKollektor.Operations
{
	/// <summary>
	/// Collects every element with the tag, in document order.
	/// </summary>
	public class GetAllOp : Operation
	{
		private string m_sTag;
		private Queue m_Result = new Queue();

		public Queue Result
		{
			get {return m_Result;}
		}

		public GetAllOp(string tag)
		{
			m_sTag = tag;
		}

		public override bool PerNodeOp(XmlNode node)
		{
			if(node is XmlElement && node.Name == m_sTag)
				m_Result.Enqueue(node);
			return true;
		}
	}
}
