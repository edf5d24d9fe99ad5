using System.Xml;


namespace KlangKollektor
{
	public class XmlMerge
	{
		/// <summary>
		/// 
		/// XmlMerge
		/// 
		/// takes 2 xmldocuments, and merges 'additions' into 'master'
		/// </summary>
		/// <param name="master"></param>
		/// <param name="additions"></param>
		/// 
		public XmlMerge( XmlDocument master, XmlDocument additions )
		{
			DoMerge( master, additions );
		}


		/// <summary>
		/// 
		/// XmlMerge
		/// 
		/// convenience-constructor which opens 'additions_file'
		/// </summary>
		/// <param name="master"></param>
		/// <param name="additions_file"></param>
		public XmlMerge( XmlDocument master, string additions_file )
		{
			XmlDocument additions = new XmlDocument();
			// A null resolver stops the loader from fetching external DTDs or entities while an
			// include is read.
			additions.XmlResolver = null;
			try {
				additions.Load( additions_file );
				DoMerge( master, additions  );
			}
			catch( XmlException e )
			{
				// Only XML parse errors are caught; a missing or unreadable file still throws out
				// of the constructor.
				ConsoleOut.Warn("XmlMerge of file '{0}' failed: {1}", additions_file, e.Message );
			}
		}


		private XmlDocument m_Master = null;
		private XmlDocument m_Additions = null;

		// read only properties
		public XmlDocument Master {
			get {
				return m_Master;
			}
		}
		public XmlDocument Additions {
			get {
				return m_Additions;
			}
		}


		/// <summary>
		/// 
		/// DoMerge
		/// 
		/// takes the 'additions' document and copies all it's information into
		/// the 'master' document
		/// it checks if the elements already exist, and adds
		/// the missing attributes..
		/// 
		/// </summary>
		/// <param name="master"></param>
		/// <param name="additions"></param>
		/// 
		protected void DoMerge( XmlDocument master, XmlDocument additions )
		{
			m_Master = master;
			m_Additions = additions;
			// Documents with different root names are silently left unmerged, and Master and
			// Additions are still recorded.
			if( additions.DocumentElement.LocalName == master.DocumentElement.LocalName )
			{
				Merge( master, additions.DocumentElement );
			}
		}



		/// <summary>
		/// 
		/// Merge
		/// 
		/// very straight forward:
		/// - append all nodes, which do not exist yet
		/// - update all attributes
		/// 
		/// it checks the type and the name of the
		/// destination node,
		/// as soon both equal, it recursively merges their contents
		/// </summary>
		/// <param name="master"></param>
		/// <param name="addition"></param>
		/// 
		protected void Merge( XmlNode master, XmlElement addition )
		{
			// Elements match on both local name and "Name" attribute; a missing Name counts as "",
			// so unnamed elements with the same tag merge into each other. A document has one root,
			// so the roots match on their local name alone.
			bool bFoundTarget = false;
			// search for node in master
			foreach( XmlNode child in master.ChildNodes )
			{
				if( child is XmlElement )
				{
					XmlElement element = (XmlElement)child;
					if( element.LocalName == addition.LocalName
						&& ( master is XmlDocument || element.GetAttribute("Name") == addition.GetAttribute("Name") ) )
					{
						bFoundTarget = true;
						CopyAttributes( element, addition );
						foreach( XmlNode node in addition.ChildNodes )
						{
							if( node is XmlElement )
							{
								Merge( child, (XmlElement)node );
							}
						}	
						// Only the first match is merged, so duplicate siblings in master beyond
						// the first never receive additions.
						break;
					}
				}
			}

			// create/add the node if not found
			if( !bFoundTarget )
			{
				XmlNode importedAssetNode = 
					master.OwnerDocument.ImportNode( addition, true );
				// Non-element children of matched nodes, such as text, are never merged; they
				// arrive only when a whole unmatched subtree is imported.
				master.AppendChild( importedAssetNode );
			}
		}



		/// <summary>
		/// 
		/// CopyAttributes
		/// 
		/// it checks if the target already contains the
		/// attribute and prints a warning if the values collide
		/// 
		/// </summary>
		/// <param name="target"></param>
		/// <param name="source"></param>
		/// 
		protected void CopyAttributes( XmlElement target, XmlElement source )
		{
			foreach( XmlAttribute attrib in source.Attributes )
			{
				if( target.HasAttribute( attrib.Name ) )
				{
					// On a conflict the master value always wins and only a warning is printed.
					if( target.GetAttribute( attrib.Name ) != attrib.Value )
					{
						ConsoleOut.Warn( "include collides with existing values: {0}",
							source.OwnerDocument.BaseURI );
					}
				}
				else
				{
					target.SetAttribute( attrib.Name,"",attrib.Value );
				}
			}
		}
	}
}
