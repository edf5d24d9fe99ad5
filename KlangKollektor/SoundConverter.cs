/*
 * Converts a sound file by running sox.exe with switches built from the format, rate, bit depth
 * and channel arguments. When sox rejects the rate or the channel averaging, it retries with that
 * setting zeroed. Any other text sox writes to its error stream counts as failure.
 */
using System;
using System.Diagnostics;

namespace KlangKollektor
{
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
			// A null format is treated as "" and adds no format switch. The match ignores case.
			switch( null == format ? "" : format.ToLower() )
			{
				default:
				break;

				case "pcm":
				cmdLine += "-s ";
				// PCM with no bit depth given becomes 16 bit, so "-w" is added further down.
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

					// An unlisted depth such as 24 only warns; the command goes on without a size
					// switch.
					default:
					ConsoleOut.Warn("illegal bitrate: "+bitsPerSample);
					break;
				}
			}
			if( 0!=channel )
			{
				cmdLine += "-c 1 ";
			}
			// Switches before the destination describe the output file; the effects named after it
			// (polyphase, avg) act on the samples. For example, pcm at rate 11025 with
			// bitsPerSample 0 builds "\"src\" -s -r 11025 -w \"dst\" polyphase ".
			cmdLine +=  "\"" + destinationFile + "\" ";
			if( 0 != samplingRate )
			{
				cmdLine += "polyphase ";
			}
			if( 0!=channel )
			{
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
				// The error stream is read to its end before WaitForExit, so a child filling the
				// pipe cannot block both processes.
				string result = p.StandardError.ReadToEnd();
				p.WaitForExit();
				p.Close();
	
				if( -1 != result.IndexOf("sox.exe: Input and Output rate must not be the same") )
				{
					// This retry passes rate 0, which drops both "-r" and "polyphase".
					return Convert( sourceFile, destinationFile, format, 0, bitsPerSample, channel );
				}
				else
				if(    -1 != result.IndexOf("sox.exe: Can't average") 
					|| -1 != result.IndexOf("sox.exe: avg:")  )
				{
					// This retry passes channel 0, which drops both "-c 1" and the avg effect.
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
