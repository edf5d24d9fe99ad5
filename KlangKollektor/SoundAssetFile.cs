using System;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using System.Xml;
using System.Collections;

namespace KlangKollektor
{
	/// <summary>
	/// SoundAssetFile
	/// 
	/// parses and provides functions to analyse *.asset-files
	/// </summary>
	public class SoundAssetFile : KlangXmlDocument
	{
		//'internal struct' for the dequeued conversion process info
		public struct Conversion 
		{
			public string format;		//PCM, VOX, ADPCM, MS-ADPCM, MP3
			public uint	rate;			//Sample Frequency
			public uint bps;			//Bits per Sample 8bit/16bit
			public bool splitChannels;	//A/D (Application uses *.wav - *.mono.wav)
			public char channel;		//is limited to left/right
			public string suffix;		//used for file rename for external support i.e. .adpcm.bp16.dat
			public string build;		//debug, optimized, tools
			internal XmlElement xmlNode;
			public uint resrc;

		}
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
		/// Valid
		/// 
		/// returns true only after the file has loaded correctly
		/// </summary>
		private bool m_bValid;
		public bool Valid {
			get {
				return m_bValid;
			}
		}

		/// <summary>
		/// Conversions
		/// 
		/// returns the parsed conversion queue, empty if parse was not successful
		/// </summary>
		protected Queue m_Conversions = null;
		public Queue Conversions {
			get {
				return m_Conversions;
			}
		}

		
		public override void Save(string filename)
		{
			base.Save( filename );
		}

		
		public override void Load(string filename)
		{
			// appends .asset
			// *.asset must be provided
			try
			{
				// Load appends ".asset" itself, so callers pass the base name; File is set only
				// after base.Load succeeds, so it stays unchanged on failure.
				base.Load( filename+".asset" );
				File = filename + ".asset";
				m_bValid = true;
			}
			catch(System.Exception)
			{
				// Valid drops to false before the exception is rethrown, so a caller that catches
				// it still sees the failed state.
				m_bValid = false;
				throw;
			}
		}

	
		public SoundAssetFile()
		{
		}
		public SoundAssetFile(string filename)
		{
			Load(filename);
		}


		public string GetParseMessage()
		{
			Operations.FindElementOp op = 
				(Operations.FindElementOp)this.ExecuteOperation(new Operations.FindElementOp("ParseMessage", null, null));
			XmlElement element = op.Result;
			if( null != element )
				return element.InnerText;
			return "";
		}

		/// <summary>
		/// ParseConversions
		/// 
		/// returns command queue, empty if parse failed
		/// </summary>
		/// <returns></returns>
		protected Queue ParseConversions()
		{
			Queue retVal = new Queue();
			IEnumerable nodes =
				((Operations.GetAllOp)this.ExecuteOperation(new Operations.GetAllOp("Convert"))).Result;
			foreach( XmlNode node in nodes )
			{
				if( node is XmlElement )
				{
					XmlElement xmlNode = (XmlElement)node;
					if( null != xmlNode.Attributes )
					{
						Conversion conversion = new Conversion();
						conversion.xmlNode = xmlNode;
						foreach( XmlAttribute attr in xmlNode.Attributes )
						{
							try {
								switch( attr.Name )
								{
									case "format":
									conversion.format = attr.Value.ToLower();
									break;

									case "rate":
									conversion.rate = uint.Parse(attr.Value);
									break;

									case "suffix":
									conversion.suffix = attr.Value;
									break;

									case "channel":
									// Only the first character is kept, so "left" and "l" both
									// give 'l'; an empty value throws here and is reported as a
									// warning.
									conversion.channel = attr.Value.ToLower()[0];
									break;
									
									case "bps":
									conversion.bps = uint.Parse(attr.Value);
									break;

									case "build":
									conversion.build = attr.Value;
									break;

									case "resrc":
									conversion.resrc = uint.Parse(attr.Value);
									break;
								}
							} catch( System.Exception ex ) {
								ConsoleOut.Warn( "reading '"+attr.Name+"':"+ex.Message );
							}
						}
						// The entry is enqueued even if no attribute matched, so a bare Convert
						// element yields a conversion with all defaults.
						retVal.Enqueue( conversion );
					}
				}
			}
			return retVal;
		}


		public Queue GetAttributesElement()
		{
			Queue comments = new Queue();

			XmlElement root = GetRoot();
			// Returns null rather than an empty queue when there is no root, so callers must check
			// for both.
			if( null== root ) return null;

			if( root.HasChildNodes )
			{
				foreach( XmlNode node in root.ChildNodes )
				{
					if( node is XmlElement )
					{
						XmlElement child = (XmlElement)node;
						if( "Attributes" == child.Name )
							comments.Enqueue( child );
					}
				}
			}
			return comments;
		}

		/// <summary>
		/// Parse
		/// 
		/// parses conversion commands and other useful information
		/// </summary>
		public void Parse()
		{
			// conversion
			m_Conversions = ParseConversions();

			// message
			string message = GetParseMessage();
			if( ""!= message )
			{
				ConsoleOut.Warn( "ParseMessage:"+message );
			}
		}


		/// <summary>
		/// 
		/// GetConversions
		/// 
		/// returns a filtered conversion queue
		/// let us say we only want the conversion for
		/// the debug version
		/// </summary>
		/// <param name="build"></param>
		/// <returns></returns>
		public Queue GetConversions( string build )
		{
			Queue queue = new Queue();
			// Throws if Parse has not run yet, because Conversions stays null until then.
			foreach( Conversion conversion in Conversions )
			{
				// Plain string equality: matching is case-sensitive, and a Convert without a build
				// attribute matches only a null build.
				if( build == conversion.build )
				{
					queue.Enqueue( conversion );
				}
			}
			return queue;
		}
	}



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
			XmlElement caches = FindElementForBuild( build );
			if( null == caches )
			{
				// create new node for the build
				XmlElement root = CreateRootElement( "AssetCache");
				caches = CreateElement("","Stamp", "");
				caches.SetAttribute( "build", "", build );
				root.AppendChild( caches );
			}
			return caches;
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




	/// <summary>
	/// 
	/// SoundConverter
	/// 
	/// interface to sox
	/// </summary>
	/// 
	public class SoundConverter
	{
		private SoundConverter()
		{
		}

		static public bool Convert( string sourceFile, string destinationFile,
			string format, uint samplingRate, uint bitsPerSample, char channel )
		{
			// ensure directory exists
			System.IO.FileInfo destInfo = new System.IO.FileInfo( destinationFile );
			if( !destInfo.Directory.Exists )
			{
				destInfo.Directory.Create();
			}


			//build command line
			string cmdLine = "\"" + sourceFile + "\" ";
			// An unknown or null format adds no type switch, leaving the output type to sox.
			switch( null == format ? "" : format.ToLower() )
			{
				default:
				break;

				case "pcm":
				cmdLine += "-s ";
				// PCM with no bit depth defaults to 16 bits, so "-w" is always emitted for it.
				if( 0==bitsPerSample ) bitsPerSample=16;
				break;

				case "adpcm":
				cmdLine += "-i ";
				break;

				case "ima-adpcm":
				cmdLine += "-i ";
				break;

				case "ms-adpcm":
				cmdLine += "-a ";
				break;

				case "mp3":
				cmdLine += "-t mp3 ";
				break;
			}

			if( 0 != samplingRate )
				cmdLine += "-r "+samplingRate+" ";
			if( 0 != bitsPerSample )
			{
				switch( bitsPerSample )
				{
					case 8:
					cmdLine += "-b ";
					break;

					case 16:
					cmdLine += "-w ";
					break;

					case 32:
					cmdLine += "-l ";
					break;

					case 64:
					cmdLine += "-d ";
					break;

					default:
					ConsoleOut.Warn("illegal bitrate: "+bitsPerSample);
					break;
				}
			}
			if( 0!=channel )
			{
				cmdLine += "-c 1 ";
			}
			// Options before the destination apply to the output file; "polyphase" and "avg" come
			// after it because they are effects.
			cmdLine +=  "\"" + destinationFile + "\" ";
			if( 0 != samplingRate )
			{
				cmdLine += "polyphase ";
			}
			if( 0!=channel )
			{
				// The channel char is appended as-is, so 'l' gives "avg -l" and 'r' gives "avg
				// -r".
				cmdLine += "avg -"+channel+" ";
			}
		    
			try 
			{
				ConsoleOut.Debug( "sox {0}", cmdLine );
				ProcessStartInfo psi = new ProcessStartInfo();
				psi.RedirectStandardError = true;
				psi.UseShellExecute = false;
				psi.FileName = "sox.exe";
				psi.Arguments = cmdLine;

				Process p = Process.Start( psi );
				// Stderr is read to the end before WaitForExit so a full pipe cannot block sox
				// while this process waits.
				string result = p.StandardError.ReadToEnd();
				p.WaitForExit();
				p.Close();
	
				if( -1 != result.IndexOf("sox.exe: Input and Output rate must not be the same") )
				{
					// The same rate was requested, so it retries with rate 0, which drops "-r" and
					// "polyphase". It cannot loop because rate 0 never triggers this message.
					return Convert( sourceFile, destinationFile, format, 0, bitsPerSample, channel );
				}
				else
				if(    -1 != result.IndexOf("sox.exe: Can't average") 
					|| -1 != result.IndexOf("sox.exe: avg:")  )
				{
					// Averaging failed, so it retries with channel 0, which drops "-c 1" and
					// "avg".
					return Convert( sourceFile, destinationFile, format, samplingRate, bitsPerSample, (char)0 );
				}
				else
				if( ""!= result )
				{
					ConsoleOut.Info( "sox: {0}", result );
					return false;
				}
			}
			catch( System.Exception ex )
			{
				ConsoleOut.Error( ex.Message );
				return false;
			}
			return true;
		}
	}
}
