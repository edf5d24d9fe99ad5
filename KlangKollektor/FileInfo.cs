/*
 * Inspects an audio file through the Miles library and records its format type, channel count, bit
 * depth, sampling rate, sample count and length in milliseconds. Init starts the library and tries
 * to open a digital driver; DeInit releases them, and Check relies on Init having run. Check reads
 * the whole file into memory and maps the library's file-type code to a format string. It then
 * tries to read a WAV header, and if that fails it falls back to an ASI decode: in memory when no
 * driver opened, or as a stream on the file when one did. With OnlyCheckExistence set, Check only
 * tests whether the file is present.
 */
using System;
using System.Diagnostics;
using System.IO;

using NMiles;


namespace KlangKollektor
{
	public class FileInfo
	{
		#region constants
		public const string FMT_UNKNOWN = "unknown/unsupported";
		public const string FMT_PCM_WAV = "wave/pcm";
		public const string FMT_ADPCM_WAV = "wave/adpcm";
		public const string FMT_OTHER_WAV = "wave/unsupported";
		public const string FMT_OTHER_ASI_WAV = "wave/ASI";
		public const string FMT_VOC = "VOC";
		public const string FMT_MIDI = "MIDI";
		public const string FMT_XMIDI = "XMIDI";
		public const string FMT_XMIDI_DLS = "XMIDI/DLS";
		public const string FMT_XMIDI_MLS = "XMIDI/MLS";
		public const string FMT_DLS = "DLS";
		public const string FMT_MLS = "MLS";
		public const string FMT_MPEG_L1_AUDIO = "MP1/unsupported";
		public const string FMT_MPEG_L2_AUDIO = "MP2/unsupported";
		public const string FMT_MPEG_L3_AUDIO = "MP3";
		#endregion
		#region class implementation data
		static private bool m_bOnlyCheckExistence = false;
		/// <summary>
		/// A single process is shared by all instances. The MilesInfo accessor starts it on first
		/// read with all three standard streams redirected and reuses it after that.
		/// </summary>
		static private Process s_MilesInfo = null;
		#endregion
		#region implementation data
		string m_sType="";
		uint m_uiLength=0;
		uint m_uiChannels=0;
		uint m_uiBitsPerSample=0;
		uint m_uiSamplingRate=0;
		uint m_uiSamples=0;
		bool m_bValid=false;
		bool m_bExists=false;
		string m_sName="";
		/// <summary>
		/// This handle is set by Init and cleared by DeInit. IntPtr.Zero means no driver, which
		/// makes Check use CheckASISlow instead of CheckASIFast.
		/// </summary>
		IntPtr m_hDig = IntPtr.Zero;
		#endregion
		/// <summary>
		/// Reset leaves m_hDig alone, so the driver opened by Init stays in use across repeated
		/// Check calls.
		/// </summary>
		private void Reset()
		{
			m_sType="";
			m_uiLength=0;
			m_uiChannels=0;
			m_uiBitsPerSample=0;
			m_uiSamplingRate=0;
			m_uiSamples = 0;
			m_bValid=false;
			m_bExists=false;
			m_sName="";
		}
		#region member accessors
		public string Name
		{
			get
			{
				return m_sName;
			}
		}

		public static bool OnlyCheckExistence
		{
			get
			{
				return m_bOnlyCheckExistence;
			}
			set
			{
				m_bOnlyCheckExistence = value;
			}
		}
		static protected Process MilesInfo
		{
			get
			{
				if(null == s_MilesInfo)
				{
					ProcessStartInfo psi = new ProcessStartInfo();
					psi.RedirectStandardOutput = true;
					psi.RedirectStandardInput = true;
					psi.RedirectStandardError = true;
					psi.UseShellExecute = false;
					psi.FileName = "milesinfo.exe";
					s_MilesInfo = Process.Start(psi);
				}
				return s_MilesInfo;
			}
		}

		#endregion
		public void Init()
		{
			// A driver is requested only when AIL_startup returns nonzero. DeInit still calls
			// AIL_shutdown in either case.
			if(0!=Miles.AIL_startup())
			{
				try
				{
					// This asks for 44100 Hz, 16-bit, two-channel output. Exceptions thrown by the
					// native call are treated the same as a null handle.
					m_hDig = Miles.AIL_open_digital_driver(44100, 16, 2, Miles.AIL_OPEN_DIGITAL_FORCE_PREFERENCE);
				}
				catch(NullReferenceException)
				{
					m_hDig = IntPtr.Zero;
				}
				catch(System.Runtime.InteropServices.SEHException)
				{
					m_hDig = IntPtr.Zero;
				}
				if(IntPtr.Zero == m_hDig)
				{
					ConsoleOut.Debug("No DIG_DRIVER, going slow path.");
				}
				else
				{
					ConsoleOut.Debug("DIG_DRIVER found, doing it with speed.");
				}
			}
		}

		public void DeInit()
		{
			// The driver is closed only when one was opened; the library is shut down either way,
			// as Init started it.
			if(IntPtr.Zero != m_hDig)
			{
				Miles.AIL_close_digital_driver(m_hDig);
				m_hDig = IntPtr.Zero;
			}
			Miles.AIL_shutdown();
		}

		#region Operations
		public bool Check(string s)
		{
			// Existence-only mode skips Reset, so Type, lengths and the other fields keep their
			// values from any earlier full Check. Valid and Exists are both set to whether the
			// file is present.
			if(OnlyCheckExistence)
			{
				System.IO.FileInfo fi = new System.IO.FileInfo(s);
				return m_bValid = m_bExists = fi.Exists;
			}

			this.Reset();
			byte[] buffer = null;
			FileStream fs = null;
			BinaryReader br = null;

			try
			{
				fs = File.Open(s, FileMode.Open, FileAccess.Read, FileShare.Read);
				br = new BinaryReader(fs);
				// The whole file is read into one buffer, and the stream length is cast to int for
				// the read.
				buffer = new byte[fs.Length];
				br.Read(buffer, 0, (int)fs.Length);
				br.Close();
				fs.Close();
				br = null;
				fs = null;
				m_bExists = true;
			}
			catch(Exception)
			{
				m_bExists = false;
			}

			// If File.Open fails, buffer is still null. No type or header check runs, and Check
			// returns false.
			if(null != buffer)
			{
				int type = Miles.AIL_file_type(
					buffer,
					(UInt32)buffer.Length);
				// A type code with no matching case leaves m_sType as the empty string set by
				// Reset.
				switch(type)
				{
					case Miles.AILFILETYPE_UNKNOWN: // Unrecognized file type.  This type will be returned for any unsupported audio compression method.
						m_sType = FMT_UNKNOWN;
						break;

					case Miles.AILFILETYPE_PCM_WAV: // Standard PCM WAV or Dolby Surround RIFF (type 3) files. 
						m_sType = FMT_PCM_WAV;
						break;

					case Miles.AILFILETYPE_ADPCM_WAV: // 4-bit IMA or DVI ADPCM files.
						m_sType = FMT_ADPCM_WAV;
						break;

					case Miles.AILFILETYPE_OTHER_WAV: // ACM or MP3 WAV file.
						m_sType = FMT_OTHER_WAV;
						break;

					case Miles.AILFILETYPE_OTHER_ASI_WAV: // Audio Streaming Interface file.
						m_sType = FMT_OTHER_ASI_WAV;
						break;

					case Miles.AILFILETYPE_VOC: // Creative Voice File (8-bit only)- No support for ASP4 compression.
						m_sType = FMT_VOC;
						break;

					case Miles.AILFILETYPE_MIDI: // Standard 0 or 1 MIDI file. 
						m_sType = FMT_MIDI;
						break;

					case Miles.AILFILETYPE_XMIDI: // Extended MIDI file.
						m_sType = FMT_XMIDI;
						break;

					case Miles.AILFILETYPE_XMIDI_DLS: // XMIDI with embedded DLS. 
						m_sType = FMT_XMIDI_DLS;
						break;

					case Miles.AILFILETYPE_XMIDI_MLS: // XMIDI with embedded MLS. 
						m_sType = FMT_XMIDI_MLS;
						break;
                            
					case Miles.AILFILETYPE_DLS: // Stand-alone DLS collection file.
						m_sType = FMT_DLS;
						break;

					case Miles.AILFILETYPE_MLS: // Stand-alone MLS collection file. 
						m_sType = FMT_MLS;
						break;

					case Miles.AILFILETYPE_MPEG_L1_AUDIO: // MPEG Layer 1 Audio - not supported by MSS.
						m_sType = FMT_MPEG_L1_AUDIO;
						break;

					case Miles.AILFILETYPE_MPEG_L2_AUDIO: // MPEG Layer 2 Audio - not supported by MSS.
						m_sType = FMT_MPEG_L2_AUDIO;
						break;

					case Miles.AILFILETYPE_MPEG_L3_AUDIO: // MPEG Layer 3 Audio. 
						m_sType = FMT_MPEG_L3_AUDIO;
						break;

				}
				// The WAV header is tried first. The ASI paths run only when AIL_WAV_info rejects
				// the buffer.
				if(!this.CheckWave(buffer))
				{
					if(IntPtr.Zero == m_hDig)
					{
						string ext = "";
						// The extension keeps its dot, so "sfx/boom.mp3" gives ".mp3". A name with
						// no dot passes an empty extension to the decoder.
						int lastDotPos = s.LastIndexOf(".");
						if(-1 != lastDotPos)
							ext = s.Substring(lastDotPos);
						m_bValid = this.CheckASISlow(buffer, ext);
					}
					else
					{
						m_bValid = this.CheckASIFast(s);
					}
				}
				else
				{
					m_bValid = true;
				}
				// CheckWave's length formula divides by channels, treating the reported sample
				// count as a total over all channels. Dividing here gives samples per channel:
				// 88200 over 2 channels becomes 44100. CheckASIFast leaves the count at 0, so
				// nothing changes on that path.
				if(m_uiChannels > 0)
					m_uiSamples = m_uiSamples / m_uiChannels;
			}

			// Check returns true only when the file was read and one of the format checks
			// succeeded.
			return this.m_bExists && this.m_bValid;
		}

		/// <summary>
		/// The library decompresses the buffer into memory it allocates itself. That memory is
		/// checked as WAV and then released with AIL_mem_free_lock. On failure, the library's last
		/// error text is logged as a warning and the result stays false.
		/// </summary>
		private bool CheckASISlow(byte[] _buffer, string _extension)
		{
			UIntPtr DecompressedASIBuffer = UIntPtr.Zero;
			uint DecompressedASIBufferSize = 0;
			bool rValue = false;

			try
			{
				int retVal = Miles.AIL_decompress_ASI(
					_buffer,
					(uint)_buffer.Length,
					_extension,
					ref DecompressedASIBuffer,
					ref DecompressedASIBufferSize,
					IntPtr.Zero);
				if(0 != retVal)
				{
					rValue = this.CheckWave(DecompressedASIBuffer, DecompressedASIBufferSize);
					Miles.AIL_mem_free_lock(DecompressedASIBuffer);
				}
				else
				{
					ConsoleOut.Warn("AIL_decompress_ASI returned an error: " + System.Runtime.InteropServices.Marshal.PtrToStringAnsi(Miles.AIL_last_error()));
				}
			}
			catch(NullReferenceException)
			{
				// in unmanaged, ASI impl.DLL was not found
			}
			return rValue;
		}

		/// <summary>
		/// Opens a stream through the driver and takes the rate and the format flags from it. A set
		/// stereo bit means 2 channels, otherwise 1; a set 16-bit bit means 16 bits per sample,
		/// otherwise 8. The length comes from the stream's total milliseconds. The sample count is
		/// left at 0, so Samples derives it.
		/// </summary>
		private bool CheckASIFast(string _fileName)
		{
			IntPtr stream = IntPtr.Zero;
			bool rValue = false;

			stream = Miles.AIL_open_stream(this.m_hDig, _fileName, 0);
			if(IntPtr.Zero!=stream)
			{
				int rate=0, format=0, length=0, memoryUsed=0;
				Miles.AIL_stream_info(stream, ref rate, ref format, ref length, ref memoryUsed);
				this.m_uiSamplingRate = (uint)rate;

				if(0!=(format&Miles.DIG_F_STEREO_MASK)) //Stereo
					this.m_uiChannels = 2;
				else
					this.m_uiChannels = 1;
				if(0!=(format&Miles.DIG_F_16BITS_MASK)) //16 bit PCM
					this.m_uiBitsPerSample = 16;
				else
					this.m_uiBitsPerSample = 8;

				int totalMillis = 0, currentMillis = 0;
				Miles.AIL_stream_ms_position(stream, ref totalMillis, ref currentMillis);
				this.m_uiLength = (uint)totalMillis;
				Miles.AIL_close_stream(stream);
				rValue = true;
			}
			return rValue;
		}

		private bool CheckWave(byte[] _buffer)
		{
			Miles.AILSOUNDINFO info = new Miles.AILSOUNDINFO();
			if(0!=Miles.AIL_WAV_info(_buffer, ref info))
			{
				this.m_uiSamplingRate = info.rate;
				this.m_uiChannels = (uint)info.channels;
				this.m_uiBitsPerSample = (uint)info.bits;
				this.m_uiSamples = info.samples;
				// Length in milliseconds is samples × 1000 ÷ (rate × channels). For 88200 samples
				// at 44100 Hz in 2 channels that gives 1000 ms. The multiplication is done in 64
				// bits before dividing.
				this.m_uiLength = (uint)((long)(info.samples*1000UL) /
										 ((long)info.rate*info.channels));
				return true;
			}
			return false;
		}

		/// <summary>
		/// This overload does the same work as the byte-array version, for decompressed data held
		/// in library-owned memory.
		/// </summary>
		private bool CheckWave(UIntPtr _ptr, uint _size)
		{
			Miles.AILSOUNDINFO info = new Miles.AILSOUNDINFO();
			if(0!=Miles.AIL_WAV_info(_ptr, ref info))
			{
				this.m_uiSamplingRate = info.rate;
				this.m_uiChannels = (uint)info.channels;
				this.m_uiBitsPerSample = (uint)info.bits;
				this.m_uiSamples = info.samples;
				this.m_uiLength = (uint)((long)(info.samples*1000UL) /
										 ((long)info.rate*info.channels));
				return true;
			}
			return false;
		}

		#endregion

		public string Type
		{
			get
			{
				return m_sType;
			}
		}

		public bool Valid
		{
			get
			{
				return m_bValid;
			}
		}

		public bool Exists
		{
			get
			{
				return m_bExists;
			}
		}

		public uint Length
		{
			get
			{
				return m_uiLength;
			}
		}

		public uint Samples
		{
			get
			{
				// When no sample count was stored, as after CheckASIFast, the count is derived as
				// rate × length ÷ 1000. For example, 22050 Hz and 2000 ms give 44100, computed in
				// 64 bits.
				if(0 != m_uiSamples)
					return m_uiSamples;
				return (uint)(((ulong)SamplingRate * Length) / 1000);
			}
		}

		public uint Channels
		{
			get
			{
				return m_uiChannels;
			}
		}
		
		public uint BitsPerSample
		{
			get
			{
				return m_uiBitsPerSample;
			}
		}

		public uint SamplingRate
		{
			get
			{
				return m_uiSamplingRate;
			}
		}
	}
}
