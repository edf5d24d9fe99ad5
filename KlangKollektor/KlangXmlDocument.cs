/*
 * Extends XmlDocument with a stack-based depth-first walk that drives operation objects.
 * ExecuteOperation attaches the document, calls PerNodeOp once per node in document order, then
 * calls PostOp once. The document also queues attributes for removal in one later pass, and finds
 * or creates the root element. Its XmlResolver is null, so external resources are not fetched
 * while loading.
 */
using System;
using System.Xml;
using System.Collections;
using System.Security.Cryptography;

namespace KlangKollektor
{
    public class KlangXmlDocument : XmlDocument
    {
        public delegate bool PerNodeOperation( XmlNode n );

        public KlangXmlDocument()
        {
            XmlResolver = null;
        }

        /// <summary>
        /// Children are pushed last to first, so the first child pops next. The order is document,
        /// declaration, root, then the root's first subtree. A false from op stops the whole walk,
        /// not only the current subtree.
        /// </summary>
        public void InorderTreeWalk(PerNodeOperation op)
        {
            Stack nodes = new Stack();
            nodes.Push(this);
            while(0!=nodes.Count)
            {
                XmlNode n = nodes.Pop() as XmlNode;

                // irgend ein fehler? gleich abruch
                if(!op(n))
                    return;

                for(XmlNode it = n.LastChild; null!=it; it = it.PreviousSibling)
                    nodes.Push(it);
            }

        }
        /// <summary>
        /// Children are pushed in order and so pop in reverse. Siblings are visited last to first,
        /// each still before its descendants.
        /// </summary>
        public void PrefixTreeWalk(PerNodeOperation op)
        {
            Stack nodes = new Stack();
            nodes.Push(this);
            while(0!=nodes.Count)
            {
                XmlNode n = nodes.Pop() as XmlNode;

                if(!op(n))
                    return;

                foreach(XmlNode i in n.ChildNodes)
                    nodes.Push(i);
            }
        }
        public Operations.Operation ExecuteOperation(Operations.Operation op)
        {
            op.Document = this;
            InorderTreeWalk(new PerNodeOperation(op.PerNodeOp));
            op.PostOp();
            return op;
        }

        Queue m_HiddenAttributes = new Queue();

        public void MarkAttributeHidden(XmlNode node, string attribute)
        {
            if(null!=node.Attributes)
            {
                foreach(XmlAttribute i in node.Attributes)
                {
                    if(i.Name == attribute)
                        MarkAttributeHidden(i);
                }
            }
        }
        public void MarkAttributeHidden( XmlAttribute a)
        {
            m_HiddenAttributes.Enqueue( a );
        }
        /// <summary>
        /// Each queued attribute is detached from its element. An error for one, such as an
        /// attribute that is no longer attached, is logged and the rest still run.
        /// </summary>
        public void RemoveHiddenAttributes()
        {
            foreach(XmlAttribute i in m_HiddenAttributes)
            {
                try
                {
                    i.OwnerElement.RemoveAttributeNode(i);
                }
                catch(Exception e)
                {
                    ConsoleOut.Error(e.Message);
                }
            }
        }

        public XmlElement CreateRootElement(string tag)
        {
            XmlElement r = GetRoot();

            // neues erzeugen, wenn es keinen gibt
            if(null==r)
            {
                r = this.CreateElement("", tag, "");
                this.AppendChild( r );
            }

            return r;
        }

        /// <summary>
        /// Skips the XML declaration and other non-element children, and returns the first element
        /// or null.
        /// </summary>
        public XmlElement GetRoot()
        {
            XmlElement node = null;
            foreach(XmlNode i in ChildNodes)
            {
                if(i is XmlElement)
                {
                    node = (XmlElement)i;
                    break;
                }
            }

            return node;
        }



    }
}
