/*
 * Keeps integer keys with their strings, sorted by key, and saves them as a binary string table.
 * The file holds an optional header of file id and version, then a count, then one 16-byte entry
 * per string, then the UTF-16 text of all strings in key order. Reading loads only the header and
 * the keys, each with a null string, which is enough for key lookups through ExistsHash.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;

namespace Utilities
{
	/// <summary>
	/// Read, add, delete and write StringTables..
	/// </summary>
	public class ResFile
	{
		private UInt32 m_nFileId;
		private UInt32 m_nVersion;

		// Keep sorted by key
		private SortedList m_ht;

		public ResFile()
		{
			m_ht = new SortedList();
		}
		public void Clear()
		{
			m_ht.Clear();
		}

		public bool AddString(int nKey, string sText)
		{
			try
			{
				// A key already present makes SortedList throw ArgumentException, so a duplicate
				// returns false and the first text is kept.
				m_ht.Add(nKey, sText);
			}
			catch (ArgumentException)
			{
				return false;
			}
			return true;
		}
		public bool AddString(UInt32 nKey, string sText)
		{
			try
			{
				m_ht.Add(nKey, sText);
			}
			catch (ArgumentException)
			{
				return false;
			}
			return true;
		}
		public bool ExistsHash(int nKey)
		{
			return m_ht.Contains(nKey);
		}
		public bool ExistsHash(UInt32 nKey)
		{
			return m_ht.Contains(nKey);
		}
		public string GetStr(int nKey)
		{
			return m_ht[nKey].ToString();
		}
		public string GetStr(UInt32 nKey)
		{
			return m_ht[nKey].ToString();
		}

		public bool WriteToFile(string sFilename)
		{
			return WriteToFile(sFilename, 0, 0);
		}
		public bool WriteToFile(string sFilename, UInt32 nFileId, UInt32 nVersion)
		{
			// A file that can't be created returns false.
			FileStream fs;
			try
			{
				fs = new FileStream(sFilename, FileMode.Create);
			}
			catch
			{
				return false;
			}
			BinaryWriter bw = new BinaryWriter(fs, Encoding.Unicode);
			
			// The header is written only when both values are nonzero, so the one-argument
			// overload writes none; such a file must be read with bWithHeader false.
			if (nFileId > 0 && nVersion > 0)
			{
				bw.Write(nFileId);
				bw.Write(nVersion);
			}

			// Cnt
			bw.Write(m_ht.Count);

			// Entries..
			UInt32 dwPos = (UInt32)(16 * m_ht.Count);
			// Offsets count from the start of the entry table, which takes 16 bytes per entry. For
			// example, strings "Hi" and "abc" get offsets 32 and 36 and byte lengths 4 and 6.
			UInt32 dwLen;
			foreach (DictionaryEntry entry in m_ht)
			{
				// The length is in bytes, two per UTF-16 char.
				dwLen = (UInt32)(2*(entry.Value as string).Length);

				// Hack
				if (entry.Key.GetType() == typeof(int))
					bw.Write((int)entry.Key);
				else
					bw.Write((UInt32)entry.Key);

				bw.Write(dwPos);
				bw.Write((int)0);
				bw.Write(dwLen);

				dwPos += dwLen;
			}

			// text..
			foreach (DictionaryEntry entry in m_ht)
			{
				string s = entry.Value as string;

				// With Encoding.Unicode, BinaryWriter writes each char as two bytes, which matches
				// dwLen.
				for (int i=0; i<s.Length; i++)
					bw.Write(s[i]);
			}
		
			bw.Close();
			fs.Close();

			return true;
		}

		public bool ReadFromFile(string sFilename, bool bWithHeader)
		{
			try
			{
				return _ReadFromFile(sFilename, bWithHeader);
			}
			catch
			{
				// Any read failure, including a file shorter than its count promises, is reported
				// as false.
				return false;
			}
		}
		private bool _ReadFromFile(string sFilename, bool bWithHeader)
		{
			// The file is read whole and closed at once, so a failed read leaves it unlocked.
			MemoryStream fs = new MemoryStream(File.ReadAllBytes(sFilename));
			BinaryReader br = new BinaryReader(fs, Encoding.Unicode);

			// The header flag must match how the file was written, because the file itself does
			// not say whether it has a header.
			if (bWithHeader)
			{
				m_nFileId = br.ReadUInt32();
				m_nVersion = br.ReadUInt32();
			}
			else
			{
				m_nFileId = 0;
				m_nVersion = 0;
			}

			int nCnt = br.ReadInt32();

			int nKey;
			UInt32 nPos, nNull, nLen;

			for (int i=0; i<nCnt; i++)
			{
				nKey = br.ReadInt32();
				// The offset, the zero field and the length are read only to move past each
				// 16-byte entry.
				nPos = br.ReadUInt32();
				nNull = br.ReadUInt32();
				nLen = br.ReadUInt32();

				// Keys are added to what the list already holds; AddString ignores a repeated key
				// without any error.
				AddString(nKey, null);
			}

			br.Close();
			fs.Close();

			return true;
		}

		public UInt32 FileId
		{
			get {return m_nFileId;}
		}
		public UInt32 Version
		{
			get {return m_nVersion;}
		}
	}
}
