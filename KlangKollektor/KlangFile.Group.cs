using System;
using System.Xml;

namespace KlangKollektor
{
    public partial class KlangFile
    {
        /// <summary>
        /// Returns the group of a dotted name, creating the missing ones: null gives null, ""
        /// the root, and "Fx.Hit" the group "Hit" inside the group "Fx".
        /// </summary>
        public XmlElement GetGroup(string name)
        {
            if(null == name)
                return null;
            if("" == name)
                return Document.CreateRootElement("ASE_Database");
            if(m_KnownGroupNodes.ContainsKey(name))
                return m_KnownGroupNodes[name] as XmlElement;

            int last = name.LastIndexOf('.');
            XmlElement parent = GetGroup(-1 == last ? "" : name.Substring(0, last));
            XmlElement group = Document.CreateElement("", "Group", "");
            group.SetAttribute("Name", "", name.Substring(last+1));
            parent.AppendChild(group);
            RegisterGroup(group);
            return group;
        }

        /// <summary>
        /// Makes the group known under its fully qualified name.
        /// </summary>
        public void RegisterGroup(XmlElement group)
        {
            m_KnownGroupNodes[GetFullyQualifiedName(group)] = group;
        }
    }
}
