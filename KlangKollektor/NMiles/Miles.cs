using System;
using System.Runtime.InteropServices;
using System.Security;

namespace NMiles
{
    /// <summary>
    /// Skipping the security stack walk makes each call into the native library cheaper. Callers
    /// must be fully trusted code.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public sealed class Miles
    {
        #region Structs
        /// <summary>
        /// Sequential layout so the fields match the native struct in order. Adding, removing or
        /// reordering a field breaks the marshalling.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct AILSOUNDINFO
        {
            /// <summary>
            /// Format of the file; see AILFILETYPE_* constants.
            /// </summary>
            public int format;
            /// <summary>
            /// Pointer to start of raw sample data
            /// </summary>
            public UIntPtr data_ptr;
            /// <summary>
            /// Number of bytes of raw sample data
            /// </summary>
            public uint data_len;
            
            /// <summary>
            /// Sampling rate in Hz
            /// </summary>
            public uint rate;
            /// <summary>
            /// Bits/sample (8 or 16)
            /// </summary>
            public int bits;
            /// <summary>
            /// Channels (1 = mono, 2 = stereo)
            /// </summary>
            public int channels;
            /// <summary>
            /// Sample blocks in data (valid for ADPCM only)
            /// </summary>
            public uint samples;
            /// <summary>
            /// Bytes per sample block (valid for ADPCM only)
            /// </summary>
            public uint block_size;
            /// <summary>
            /// Pointer to start of first sample address in file
            /// </summary>
            public UIntPtr initial_ptr;
        }
        /// <summary>
        /// This layout must match the native inspection state field for field, including the fields
        /// marked internal, because the native side writes all of them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MP3_INFO
        {
            /// <summary>
            /// User's image of ASI file
            /// </summary>
            public UIntPtr MP3_file_image;
            
            /// <summary>
            /// Size of MP3 file image in bytes
            /// </summary>
            public int MP3_image_size;
            
            /// <summary>
            /// Pointer to ID3v2 tag in file (or NULL)
            /// </summary>
            public UIntPtr ID3v2;
            
            /// <summary>
            /// Bytes in ID3v2 tag
            /// </summary>
            public int ID3v2_size;
            
            /// <summary>
            /// Pointer to first 128 bytes of ID3 1.0/1.1 tag
            /// </summary>
            public UIntPtr ID3v1;
            
            /// <summary>
            /// Pointer to start of first MP3 frame in file
            /// </summary>
            public UIntPtr start_MP3_data;
            
            /// <summary>
            /// Pointer past last MP3 frame in file
            /// </summary>
            public UIntPtr end_MP3_data;
            
            /// <summary>
            /// Average sampling rate in Hz
            /// </summary>
            public int sample_rate;
            
            /// <summary>
            /// Average bit rate in Hz.
            /// Use this and average_frame size to
            /// estimate cross-fading times.
            /// </summary>
            public int bit_rate;
            
            /// <summary>
            /// Number of channels (typically 1 or 2)
            /// </summary>
            public int channels_per_sample;
            
            /// <summary>
            /// Number of samples per MP3 frame
            /// </summary>
            public int samples_per_frame;
            
            /// <summary>
            /// Integer byte offset to desired seek position
            /// </summary>
            public int byte_offset;
            
            /// <summary>
            /// Average bytes in an MP3 file image frame
            /// </summary>
            public int average_frame_size;
            
            /// <summary>
            /// Total bytes of digital audio data
            /// </summary>
            public int data_size;
            
            /// <summary>
            /// Bytes in last unpacked header (internal use only)
            /// </summary>
            public int header_size;
            
            /// <summary>
            /// Bytes in last unpacked side info (internal use only)
            /// </summary>
            public int side_info_size;
            
            /// <summary>
            /// Number of granules in a frame (internal use only)
            /// </summary>
            public int ngr;
            
            /// <summary>
            /// main_data_begin (internal use only)
            /// </summary>
            public int main_data_begin;
            
            /// <summary>
            /// Bytes in main data heap (internal use only)
            /// </summary>
            public int hpos;
            
            /// <summary>
            /// TRUE for MPEG 1 frame (internal use only)
            /// </summary>
            public int MPEG1;

            /// <summary>
            /// TRUE for MPEG 2.5 frame (internal use only)
            /// </summary>
            public int MPEG25;
            
            /// <summary>
            /// Layer of current frame; 1,2, or 3 (internal use only)
            /// </summary>
            public int layer;
            
            /// <summary>
            /// Protection of current frame (internal use only)
            /// </summary>
            public int protection_bit;
            
            /// <summary>
            /// Bitrate index of current frame (internal use only)
            /// </summary>
            public int bitrate_index;

            /// <summary>
            /// Sampling frequency of current frame (internal use only)
            /// </summary>
            public int sampling_frequency;
            
            /// <summary>
            /// Padding size of current frame in bytes (internal use only)
            /// </summary>
            public int padding_bit;
            
            /// <summary>
            /// Private bit of current frame (internal use only)
            /// </summary>
            public int private_bit;
            
            /// <summary>
            /// Mode of current frame; 0=stereo, 2=dual, 3=single (internal use only)
            /// </summary>
            public int mode;
            
            /// <summary>
            /// Mode extension of current frame (internal use only)
            /// </summary>
            public int mode_extension;

            /// <summary>
            /// Copyright of current frame (internal use only)
            /// </summary>
            public int copyright;
            
            /// <summary>
            /// Original bit of current frame (internal use only)
            /// </summary>
            public int original;
            
            /// <summary>
            /// Emphasis of current frame (internal use only)
            /// </summary>
            public int emphasis;
            
            /// <summary>
            /// Current pointer within MP3 file image (internal use only)
            /// </summary>
            public UIntPtr ptr;
            
            /// <summary>
            /// Bytes left in MP3 file image (internal use only)
            /// </summary>
            public int bytes_left;
            
            /// <summary>
            /// Set to 0 to disable bit-stream checks, 1 to enable (internal use only)
            /// </summary>
            public int check_valid;
            
            /// <summary>
            /// Bit-stream check: MPEG1 value (internal use only)
            /// </summary>
            public int check_MPEG1;

            /// <summary>
            /// Bit-stream check: MPEG2/2.5 value (internal use only)
            /// </summary>
            public int check_MPEG25;
            
            /// <summary>
            /// Bit-stream check: MPEG layer value (internal use only)
            /// </summary>
            public int check_layer;
            
            /// <summary>
            /// Bit-stream check: MPEG Layer 1/2 protection value (internal use only)
            /// </summary>
            public int check_protection_bit;
            
            /// <summary>
            /// Bit-stream check: MPEG Layer 3 sample frequency value (internal use only)
            /// </summary>
            public int check_sampling_frequency;
            
            /// <summary>
            /// Bit-stream check: MPEG mode value (internal use only)
            /// </summary>
            public int check_mode;
            
            /// <summary>
            /// Bit-stream check: MPEG copyright value (internal use only)
            /// </summary>
            public int check_copyright;
            
            /// <summary>
            /// Bit-stream check: MPEG original value (internal use only)
            /// </summary>
            public int check_original;
        }
      #endregion

        #region Constants
        // Pre-open flags
        public const uint AIL_OPEN_DIGITAL_FORCE_PREFERENCE        =0x00000001; // Wave output will be set prference to another card if sanity check fails
        /// <summary>
        /// These flags can be combined with a bitwise OR.
        /// </summary>
        public const uint AIL_OPEN_DIGITAL_NEED_HW_3D              =0x00000002; // Sanity will demand driver supports hardware 3D processing
        public const uint AIL_OPEN_DIGITAL_NEED_FULL_3D            =0x00000004; //   "        "     "      "     "      "     "       "       "  doppler
        public const uint AIL_OPEN_DIGITAL_NEED_LIGHT_3D           =0x00000008; //   "        "     "      "     "      "     "       "       "  rolloff
        public const uint AIL_OPEN_DIGITAL_NEED_HW_REVERB          =0x00000010; //   "        "     "      "     "      "     "       "  hardware processed reverb
        public const uint AIL_OPEN_DIGITAL_NEED_REVERB             =0x00000020; //   "        "     "      "     "      "     "       "       "  reverb
        
        // Wave file formats
        public const uint DIG_F_MONO_8             =0x00000000;
        /// <summary>
        /// The format values follow the mask bits below: bit 0 means 16-bit, bit 1 stereo, bit 2
        /// ADPCM, bit 3 Xbox ADPCM, bit 4 multichannel. So 0x3 is stereo 16-bit.
        /// </summary>
        public const uint DIG_F_MONO_16            =0x00000001;
        public const uint DIG_F_STEREO_8           =0x00000002;
        public const uint DIG_F_MULTICHANNEL_8     =0x00000010;
        public const uint DIG_F_STEREO_16          =0x00000003;
        public const uint DIG_F_MULTICHANNEL_16    =0x00000011;
        public const uint DIG_F_ADPCM_MONO_16      =0x00000005;
        public const uint DIG_F_ADPCM_STEREO_16    =0x00000007;
        /// <summary>
        /// This has the same value as ADPCM stereo, so the two formats cannot be told apart by
        /// value alone.
        /// </summary>
        public const uint DIG_F_ADPCM_MULTICHANNEL_16=0x00000007;
        public const uint DIG_F_XBOX_ADPCM_MONO_16 =0x00000009;
        public const uint DIG_F_XBOX_ADPCM_STEREO_16=0x0000000b;
        public const uint DIG_F_XBOX_ADPCM_MULTICHANNEL_16=0x00000019;
        
        // Wave file types
        public const int AILFILETYPE_UNKNOWN             =0;  // Type could not be determined
        /// <summary>
        /// These file types are the values returned by AIL_file_type and stored in
        /// AILSOUNDINFO.format.
        /// </summary>
        public const int AILFILETYPE_PCM_WAV             =1;  // 16-bit MS PCM WAV or WAVX
        public const int AILFILETYPE_ADPCM_WAV           =2;  // 4-bit MS ADPCM WAV or WAVX
        public const int AILFILETYPE_OTHER_WAV           =3;  // any other .WAV or .WAVX file type
        public const int AILFILETYPE_VOC                 =4;  // .VOC
        public const int AILFILETYPE_MIDI                =5;  // .MID or HMP/HMI/HMIMIDP/HMQMIDP RMID
        public const int AILFILETYPE_XMIDI               =6;  // .XMI or HMIGLBD/HMQGLBD RMID
        public const int AILFILETYPE_XMIDI_DLS           =7;  // .XMI or HMIGLBD/HMQGLBD RMID with embedded DLS data
        public const int AILFILETYPE_XMIDI_MLS           =8;  // .XMI or HMIGLBD/HMQGLBD RMID with embedded MLS data
        public const int AILFILETYPE_DLS                 =9;  // .DLS/.RDLS file
        public const int AILFILETYPE_MLS                 =10; // .MLS file
        public const int AILFILETYPE_MPEG_L1_AUDIO       =11; // MPEG Layer 1 audio (.MP1)
        public const int AILFILETYPE_MPEG_L2_AUDIO       =12; // MPEG Layer 2 audio (.MP2)
        public const int AILFILETYPE_MPEG_L3_AUDIO       =13; // MPEG Layer 3 audio (.MP3)
        public const int AILFILETYPE_OTHER_ASI_WAV       =14; // Other wave files handled by an .ASI file
        public const int AILFILETYPE_XBOX_ADPCM_WAV		 =15; // XBox ADPCM WAV    
        
        // Wave output digital format flags
        public const uint DIG_F_16BITS_MASK             =0x00000001;  // if set uses 16-bit samples
        public const uint DIG_F_STEREO_MASK             =0x00000002;  // if set is stereo, otherwise mono
        public const uint DIG_F_ADPCM_MASK              =0x00000004;  // if set is compressed
        public const uint DIG_F_XBOX_ADPCM_MASK			=0x00000008;  // if set is xbox adpcm
        public const uint DIG_F_MULTICHANNEL_MASK       =0x00000010;  // if set is a multi-channel driver
        public const uint DIG_F_OUTPUT_FILTER_IN_USE    =0x00000020;  // if output filter is in use (Windows only)
        #endregion

        // Sound System control functions:
        [DllImport("mss32.dll")]
        public static extern Int32 AIL_startup();

        [DllImport("mss32.dll")]
        public static extern void AIL_shutdown();
        
        [DllImport("mss32.dll")]
        public static extern IntPtr AIL_open_digital_driver( uint /*UInt32*/ _frequency, Int32 _bits, Int32 _channels, uint /*UInt32*/ _flags );

        [DllImport("mss32.dll")]
        public static extern void AIL_close_digital_driver( IntPtr /*HDIGDRIVER*/ _pDigDriver );

        // Streaming functions

        // AIL_open_stream()
        //
        // Open up a digital sound stream object from a file.
        //  
        // After you are done playing with a stream, close it with 
        // AIL_close_stream() to free up its resources.
        [DllImport("mss32.dll")]
        public static extern IntPtr AIL_open_stream( IntPtr /*HDIGDRIVER*/ _pDigDriver, [MarshalAs(UnmanagedType.LPStr)] string _fileName, Int32 _streamMemory );

        // AIL_stream_info()
        //
        // Get the current information for a stream.
        //
        // The format value may have the following bits set:
        // DIG_F_STEREO_MASK  - is the data in stereo?
        // DIG_F_16BITS_MASK  - are the samples 16 bits?
        // DIG_F_ADPCM_MASK   - is the data ADPCM compressed?
        // DIG_F_XBOX_ADPCM   - is the data compressed in XBox-format?
        [DllImport("mss32.dll")]
        public static extern void AIL_stream_info( IntPtr /*HSTREAM*/ _pStream, ref Int32 _dataRate, ref Int32 _soundType, ref Int32 _length, ref Int32 _memoryUsed );

        // AIL_stream_ms_position()
        //
        // Get or set a stream's current position.  (Use an integer value of NULL [zero] to bypass 
        // assignment for the unwanted attribute.)
        [DllImport("mss32.dll")]
        public static extern void AIL_stream_ms_position( IntPtr /*HSTREAM*/ _pStream, ref Int32 _totalMillis, ref Int32 _currentMillis );

        // AIL_close_stream()
        //
        // Close a previously opened stream.
        [DllImport("mss32.dll")]
        public static extern void AIL_close_stream(  IntPtr _pStream );

        // Wave file support functions

        // AIL_WAV_info()
        //
        // Get information from an audio file (WAV, VOC, MP1, MP2, MP3, etc) and fill in an AILSOUNDINFO structure.
        [DllImport("mss32.dll")]
        public static extern Int32 AIL_WAV_info( [MarshalAs(UnmanagedType.LPArray)] byte[] _memory, ref AILSOUNDINFO _pInfo );
        
        /// <summary>
        /// This overload reads unmanaged memory, so the pointer must stay valid for the whole call.
        /// </summary>
        [DllImport("mss32.dll")]
        public static extern Int32 AIL_WAV_info( UIntPtr /*void*/ _memory, ref AILSOUNDINFO _pInfo );
        
        /// <summary>
        /// This overload takes a raw byte buffer for the info. It must be at least as large as
        /// AILSOUNDINFO.
        /// </summary>
        [DllImport("mss32.dll")]
        public static extern Int32 AIL_WAV_info( UIntPtr /*void*/ _memory, [MarshalAs(UnmanagedType.LPArray)] byte[] _info );
        
        #region MP3 support functions

        /// <summary>
        /// AIL_inspect_MP3()
        ///  
        /// When given a user-created memory image of an MP3 ASI bitstream file as input, 
        /// returns information about the bitstream that MSS uses internally.
        /// </summary>
        /// <param name="_pInfo">(MSS_32) Application's data destination pointer</param>
        /// <param name="_mp3Image">(MSS_32) Pointer to memory image of MP3 file; the state points
        /// into it, so it must stay at this address while the state is used</param>
        /// <param name="_mp3ImageSize">(MSS_32) Size of the image in bytes</param>
        [DllImport("mss32.dll")]
        public static extern void AIL_inspect_MP3( ref MP3_INFO _pInfo, UIntPtr /*void*/ _mp3Image, Int32 _mp3ImageSize );

        /// <summary>
        /// AIL_enumerate_MP3_frames()
        ///
        /// Returns the average frame size of the MP3 bit-stream, and the total number of MP3 
        /// frames in the data, assuming the bit-stream is sane.
        /// </summary>
        /// <param name="_inspectionState">(MSS_32) Application's pointer to MP3 inspection pointer</param>
        /// <returns>(INT) Averaged frame size, or 0 if error</returns>
        [DllImport("mss32.dll")]
        public static extern Int32 AIL_enumerate_MP3_frames( ref MP3_INFO _inspectionState );

        #endregion

        // Specialized dynamically loaded decompression for compressed audio formats

        // AIL_decompress_ASI()
        //
        // Decompresses ASI files (or automatically loaded MP3 or compressed WAV files) in memory.  
        // PCM data is allocated from the heap using AIL_mem_alloc_lock() and returned in mem -- free with AIL_mem_free_lock()
        [DllImport("mss32.dll")]
        public static extern Int32 AIL_decompress_ASI( [MarshalAs(UnmanagedType.LPArray)] byte[] /*void const*/ _indata, uint /*UINT32*/ _inSize, [MarshalAs(UnmanagedType.LPStr)] string _extension, ref UIntPtr /*void **/ _mem, ref uint /*UINT32 **/ _memSize,  IntPtr _callbackAlwaysSetToZero );
        
        /// <summary>
        /// Manually and cleanly allow free/delete of memory allocated on DLLs
        /// </summary>
        /// <param name="_ptr">Pointer obtained from DLL</param>
        [DllImport("mss32.dll")]
        public static extern void AIL_mem_free_lock( UIntPtr /*void*/ _ptr );

        /// <summary>
        ///
        /// AIL_file_type()
        ///
        /// Returns the type of the specified audio image ( MP3, Wav, Ogg, etc. )
        /// </summary>
        /// <param name="_data">Image data to scan</param>
        /// <param name="_size">Image size</param>
        [DllImport("mss32.dll")]
        public static extern Int32 AIL_file_type( [MarshalAs(UnmanagedType.LPArray)] byte[] /*void const*/ _data, uint /*UINT32*/ _size );


        // AIL_last_error()
        //
        // Return a system dependent (possibly localized) string that indicates the most recent
        // error that occured in the Miles Sound System (no matter what driver).  This isn't usually
        // used in a 'real' application, but can be incredibly helpful in debugging.
        // The string belongs to the library: read it with Marshal.PtrToStringAnsi, never free it.
        [DllImport("mss32.dll")]
        public static extern IntPtr /*char const*/ AIL_last_error();
    }
}
