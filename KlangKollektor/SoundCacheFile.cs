using System;
using System.IO;
using System.Globalization;
using System.Xml;

namespace KlangKollektor
{
	/// <summary>
	/// 
	/// SoundCacheFile
	/// 
	/// represents the *.cache file for all build-configurations/applicaton
	/// 
	/// </summary>
	public class SoundCacheFile : KlangXmlDocument
	{
		public string File
		{
			get {
				return m_sFile;
			}		
 			set	{
				m_sFile = value;
			}
		}
		private string m_sFile = "";
		/// <summary>
		/// Purge
		/// 
		/// never expicitely set it true..
		/// this could be a command line switch later on
		/// </summary>
		private static bool m_bPurge = false;
		public static bool Purge {
			get {
				return m_bPurge;
			}
			set {
				m_bPurge = value;
			}
		}


		public override void Load(string filename)
		{
			// appends .cache
			// *.cache must be provided
			File = filename + ".cache";
			if( Purge )
			{
				// When purging, the old cache file is deleted and nothing is loaded, so every
				// stamp lookup misses and all assets are rebuilt.
				Delete();
				return;
			}
			try
			{
				base.Load( filename+".cache" );
			}
			catch( FileNotFoundException )
			{
			}
		}

	
		public SoundCacheFile()
		{
		}
		public SoundCacheFile(string filename)
		{
			Load(filename);
		}




		/// <summary>
		/// 
		/// SetStamp
		/// 
		/// this one is called to save a stamp in the xml-node
		/// belonging to the active build
		/// has to be pulished / flushed never in particular
		/// </summary>
		/// <param name="build"></param>
		public void SetStamp( string build, 
			DateTime time, uint crc )
		{
			XmlElement element = GetElementForBuild( build );
			// The time uses the current culture's format, so it is only for reading; HasValidStamp
			// relies on crc instead.
			element.SetAttribute("time", "", time.ToString() );
			// Written as uppercase hex, for example 255 becomes "FF", which matches the HexNumber
			// parse in HasValidStamp.
			element.SetAttribute("crc", "", crc.ToString("X") );
		}


		protected XmlElement FindElementForBuild(string build)
		{
			// A null build is stored and searched as "", so null and empty refer to the same Stamp
			// element.
			if( null==build ) build = "";

			Operations.FindElementOp op =  
					(Operations.FindElementOp)ExecuteOperation(
					new Operations.FindElementOp("Stamp", "build", build ));
			return op.Result;
		}

		protected XmlElement GetElementForBuild(string build)
		{
			XmlElement stamp = FindElementForBuild( build );
			if( null == stamp )
			{
				// create new node for the build
				XmlElement root = CreateRootElement( "AssetCache");
				stamp = CreateElement("","Stamp", "");
				stamp.SetAttribute( "build", "", build );
				root.AppendChild( stamp );
			}
			return stamp;
		}


		/// <summary>
		/// 
		/// HasValidStamp
		/// 
		/// 
		/// </summary>
		/// <param name="build"></param>
		/// <returns></returns>
		public bool HasValidStamp(string build)
		{
			if( "" == File ) return false;

			XmlElement stamp = FindElementForBuild( build );
			if( null == stamp ) return false;

			System.IO.FileInfo cacheFile = new System.IO.FileInfo( File );
			if( !cacheFile.Exists  )
				return false;

			// Only a sound written later than its cache goes on to the CRC check; an older one is
			// accepted as valid.
			string soundFile = File.Substring( 0, File.Length - ".cache".Length );
			if( new System.IO.FileInfo( soundFile ).LastWriteTime > cacheFile.LastWriteTime )
			{
				// first try build-independend crc
				ConsoleOut.Info( "timestamp mismatch" );
				uint binIndepStamp = Crc.FromFile( soundFile );
				try {
					if( binIndepStamp != uint.Parse( stamp.GetAttribute("crc"), NumberStyles.HexNumber ))
					{
						// the binary independend stamp doesnt match ether
						ConsoleOut.Info( "CRC mismatch" );
						return false;
					}
				} catch( System.Exception ) {
					// An unreadable crc attribute warns, and the stamp counts as invalid.
					ConsoleOut.Warn( "Error reading the CRC-value for '{0}', build '{1}'", File, build );
					return false;
				}
			}
			return true;
		}


		public void Delete()
		{
			System.IO.FileInfo info = new System.IO.FileInfo( File );
			try {
				info.Delete();
			} catch( System.Exception ex ) {
				ConsoleOut.Warn( "Deletion of '{0}' failed: "+ex.Message, File );
			}
		}
	}
}
