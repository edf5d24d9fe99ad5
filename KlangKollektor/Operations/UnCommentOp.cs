/*
 * Turns XML comments whose text begins with "KK" back into elements. PerNodeOp only queues
 * matching comments during traversal. PostOp performs the replacements when Fix is set, then calls
 * the base PostOp.
 */
using System;
using System.Collections;
using System.Xml;

namespace KlangKollektor.Operations
{
	public class UnCommentOp : Operation
	{
		#region private or protected member data
		private Queue m_ScheduledUncoms = new Queue();
		#endregion
		#region construction Ops
		public UnCommentOp(bool fix)
		{
			this.Fix = fix;
		}
		#endregion
		#region Ops
		protected void Uncomment(XmlComment node)
		{
			m_ScheduledUncoms.Enqueue(node);
		}

		#region virtual implementations
		public override bool PerNodeOp(XmlNode node)
		{
			if(node is XmlComment)
			{
				XmlComment c = (XmlComment)node;
				if(c.Data.StartsWith("KK"))
				{
					this.Uncomment(c);
				}
			}
			return true;
		}
		public override void PostOp()
		{
			if(this.Fix)
			{
				this.ApplyUnComs();
			}
			
			base.PostOp();
		}
		#endregion
		#endregion

		protected void ApplyUnComs()
		{
			foreach(XmlComment c in this.m_ScheduledUncoms)
			{
				try
				{
					// ---------- get substring of node value after first '<'
					int idxOfFirstBracket = c.Data.IndexOf("<");
					// The text from the first '<' onward is parsed, so "KK <Sound2D Name="a"/>"
					// yields "<Sound2D Name="a"/>". With no '<', Substring(-1) throws and the
					// comment is left as it is.
					string xmlC = c.Data.Substring(idxOfFirstBracket);
					// ---------- create a new XmlDocument
					XmlDocument doc = new XmlDocument();
					doc.LoadXml(xmlC);
					// The first element in document order is the parsed root.
					XmlNodeList rootnodes = doc.GetElementsByTagName("*");

					// ---------- get first element
					XmlElement rootnode = (XmlElement)rootnodes.Item(0);

					if(null != rootnode)
					{
						// The element is imported into the comment's document before it replaces
						// the comment in place.
						c.ParentNode.ReplaceChild(c.OwnerDocument.ImportNode(rootnode, true), c);
					}
				}
				catch(Exception e)
				{
					// A comment that fails to parse is logged at Debug level, and the remaining
					// queued comments are still processed.
					ConsoleOut.Debug("ApplyUnComs: " + e.Message);
				}
			}
		}
	}
}
