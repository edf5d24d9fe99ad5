using System;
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
			Queue attributeElements = new Queue();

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
							attributeElements.Enqueue( child );
					}
				}
			}
			return attributeElements;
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
}
