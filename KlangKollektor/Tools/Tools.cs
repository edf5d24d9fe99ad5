/*
 * Computes a file path relative to a base directory.
 */
using System;
using System.IO;

namespace KlangKollektor.Tools
{
	/// <summary>
	/// Summary description for Tools.
	/// </summary>
	public abstract class Tools
	{
		public static string getRelPath(string BasePath, string File)
		{
			if(null==File)
				return "";
			string sFile = File.ToLower();
			string sBase = "";
			if(null!=BasePath)
				sBase = BasePath.TrimEnd(Path.DirectorySeparatorChar).ToLower();
			string[] tokens = sFile.Split(Path.DirectorySeparatorChar);
			string[] fsplit = File.Split(Path.DirectorySeparatorChar);
			string[] bsplit = sBase.Split(Path.DirectorySeparatorChar);
			string resStr = "";


			int count = 0;
			// Leading path components are compared case-insensitively. For base "C:\a\b" and file
			// "C:\a\c\x.wav", two components match, one ".." is added, and the result is
			// "..\c\x.wav" in the file's original case.
			while(count < tokens.Length && count < bsplit.Length)
			{
				if(!tokens[count].Equals(bsplit[count]))
					break;
				count++;
			}
			// When even the first component differs, the file path is returned unchanged.
			if(count == 0) //No match... return entire path
				return File;

			int toDo = (bsplit.Length-count);

			for(int i = 0; i < toDo; i++)
				resStr+=".."+Path.DirectorySeparatorChar;

			resStr+=string.Join(Path.DirectorySeparatorChar.ToString(), fsplit, count, fsplit.Length-count);

			return resStr;
		}
	}
}
