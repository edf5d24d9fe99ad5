using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace KlangKollektor.Operations
{
	/// <summary>
	/// Adds every file under the directories, subdirectories included, in name order so the
	/// result does not depend on the file system. It walks no node.
	/// </summary>
	public class AddDirectoryOp : Operation
	{
		private Queue m_Directories;

		public AddDirectoryOp(Queue directories)
		{
			m_Directories = directories;
		}

		public override bool PerNodeOp(XmlNode node)
		{
			return false;
		}

		public override void PostOp()
		{
			foreach(string dir in m_Directories)
			{
				string[] files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
				Array.Sort(files, StringComparer.Ordinal);
				Klangfile.AddSounds(files);
			}
			base.PostOp();
		}
	}
}
