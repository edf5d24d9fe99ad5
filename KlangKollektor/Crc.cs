using System;
using System.IO;

namespace KlangKollektor
{
	/// <summary>
	/// CRC-32 (polynomial 0xEDB88320) of a file's bytes, the stamp that tells whether a sound
	/// changed since its last conversion.
	/// </summary>
	public class Crc
	{
		private static uint[] s_Table = null;

		private Crc()
		{
		}

		public static uint FromFile(string file)
		{
			if(null == s_Table)
			{
				uint[] table = new uint[256];
				for(uint n=0; n<256; ++n)
				{
					uint c = n;
					for(int k=0; k<8; ++k)
						c = (0 != (c & 1)) ? 0xEDB88320 ^ (c >> 1) : c >> 1;
					table[n] = c;
				}
				s_Table = table;
			}

			uint crc = 0xFFFFFFFF;
			foreach(byte b in File.ReadAllBytes(file))
				crc = s_Table[(crc ^ b) & 0xFF] ^ (crc >> 8);
			return crc ^ 0xFFFFFFFF;
		}
	}
}
