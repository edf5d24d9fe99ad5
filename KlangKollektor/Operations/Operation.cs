using System;
using System.Collections;
using System.Xml;

using KlangKollektor.Tools;

namespace KlangKollektor.Operations
{
	/// <summary>
	/// Base of every operation. KlangXmlDocument.ExecuteOperation walks the tree with PerNodeOp
	/// and then calls PostOp. Changes to the tree are queued during the walk and applied by
	/// PostOp when Fix is set.
	/// </summary>
	public abstract class Operation
	{
		#region private or protected member data
		protected KlangFile m_KlangFile = null;
		private KlangXmlDocument m_Document = null;
		private bool m_bFix = false;
		/// <summary>
		/// Pairs of node and reason; a null reason removes the node, any other comments it out.
		/// </summary>
		private Queue m_ScheduledChanges = new Queue();
		#endregion
		#region member accessors
		public KlangXmlDocument Document
		{
			get {return m_Document;}
			set {m_Document = value;}
		}
		public virtual KlangFile Klangfile
		{
			get {return m_KlangFile;}
			set {m_KlangFile = value;}
		}
		public bool Fix
		{
			get {return m_bFix;}
			set {m_bFix = value;}
		}
		#endregion
		#region Ops
		/// <summary>
		/// Returns whether the walk goes on.
		/// </summary>
		public abstract bool PerNodeOp(XmlNode node);

		public virtual void PostOp()
		{
			if(!this.Fix)
				return;

			foreach(Pair change in m_ScheduledChanges)
			{
				XmlNode node = (XmlNode)change.first;
				string reason = change.second as string;
				if(node is XmlAttribute)
				{
					XmlAttribute a = (XmlAttribute)node;
					if(null != a.OwnerElement)
						a.OwnerElement.RemoveAttributeNode(a);
				}
				// A node queued twice is already gone from its parent the second time.
				else if(null != node.ParentNode)
				{
					if(null == reason)
						node.ParentNode.RemoveChild(node);
					else
						node.ParentNode.ReplaceChild(
							node.OwnerDocument.CreateComment("KK " + reason + ": " + node.OuterXml), node);
				}
			}
		}

		protected void Remove(XmlNode node)
		{
			m_ScheduledChanges.Enqueue(new Pair(node, null));
		}

		/// <summary>
		/// The comment text is "KK reason: " and the element's XML, the form UnCommentOp restores.
		/// </summary>
		protected void Comment(XmlNode node, string reason)
		{
			m_ScheduledChanges.Enqueue(new Pair(node, reason));
		}

		protected string GetElementName(XmlElement e)
		{
			return e.GetAttribute("Name");
		}
		#endregion
	}
}
