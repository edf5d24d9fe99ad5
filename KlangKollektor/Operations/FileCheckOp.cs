using System;
using System.IO;
using System.Xml;

namespace KlangKollektor.Operations
{
	/// <summary>
	/// Checks the file named by every attribute whose name starts with "Resrc". %MOD% paths are
	/// relative to ReleasePath when it is set, else to BasePath; for a build, to the build's
	/// folder under BasePath. A build's files are only checked for existence. With fix, the
	/// element of a missing or invalid file is removed (remove) or commented out.
	/// </summary>
	public class FileCheckOp : Operation
	{
		private bool m_bRemove;
		private bool m_bBuild = false;
		private string m_sBuild = "";
		private FileInfo m_Info = null;

		public bool Build
		{
			get {return m_bBuild;}
			set {m_bBuild = value;}
		}

		public FileCheckOp(bool fix, bool remove)
		{
			this.Fix = fix;
			m_bRemove = remove;
		}

		public FileCheckOp(bool fix, bool remove, string build) : this(fix, remove)
		{
			m_sBuild = build;
			m_bBuild = true;
		}

		protected string GetPath(string resrc)
		{
			string path = KlangKollektor.RemovePrefix(resrc);
			if(path == resrc)
				return path;
			if("" != m_sBuild)
				return Klangfile.BasePath + m_sBuild + Path.DirectorySeparatorChar + path;
			if("" != Klangfile.ReleasePath)
				return Klangfile.ReleasePath + path;
			return Klangfile.BasePath + path;
		}

		public override bool PerNodeOp(XmlNode node)
		{
			XmlElement e = node as XmlElement;
			if(null == e)
				return true;

			foreach(XmlAttribute a in e.Attributes)
			{
				if(!a.Name.StartsWith("Resrc"))
					continue;

				string path = GetPath(a.Value);
				string reason = null;
				if(Build)
				{
					if(!System.IO.File.Exists(path))
						reason = "file not found";
				}
				else
				{
					if(null == m_Info)
					{
						m_Info = new FileInfo();
						m_Info.Init();
					}
					if(!m_Info.Check(path))
						reason = m_Info.Exists ? "invalid sound file" : "file not found";
					else
						ConsoleOut.Debug("{0}: {1} {2} Hz {3} bit {4} ch {5} ms", path, m_Info.Type,
							m_Info.SamplingRate, m_Info.BitsPerSample, m_Info.Channels, m_Info.Length);
				}

				if(null != reason)
				{
					ConsoleOut.Error("{0}: {1} '{2}'", KlangFile.GetFullyQualifiedName(e), reason, path);
					if(m_bRemove)
						Remove(e);
					else
						Comment(e, reason);
				}
			}
			return true;
		}

		public override void PostOp()
		{
			if(null != m_Info)
				m_Info.DeInit();
			base.PostOp();
		}
	}
}
