/*
 * Runs KlangKollektor.exe under mono in a fresh temp folder per test, feeding it generated WAV and
 * MP3 files and small XML databases. The tests then check its console output, exit code and the
 * files it writes. Parallel runs are disabled, and each run's exit code is kept in the exitCode
 * field.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// Runs KlangKollektor.exe in a child process as a user would, with the README's PATH and
	/// LD_LIBRARY_PATH, in a folder of its own.
	/// </summary>
	public class KlangKollektorTests : IDisposable
	{
		/// <summary>
		/// Four levels above the test binaries, where the KlangKollektor build output and the stubs
		/// folder are looked up.
		/// </summary>
		internal static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
		static readonly char Sep = Path.DirectorySeparatorChar;
		/// <summary>
		/// A Guid-named folder per test instance, so tests never see each other's files; Dispose
		/// deletes it with everything in it.
		/// </summary>
		readonly string dir = Path.Combine(Path.GetTempPath(), "kk" + Guid.NewGuid().ToString("N"));
		int exitCode;

		public KlangKollektorTests()
		{
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		string Run(params string[] args)
		{
			ProcessStartInfo psi = new ProcessStartInfo("mono");
			// Each argument is wrapped in quotes, so paths with spaces or parentheses stay one
			// argument.
			psi.Arguments = "\"" + Path.Combine(Root, "KlangKollektor/bin/Debug/net48/KlangKollektor.exe") + "\"";
			foreach (string a in args)
				psi.Arguments += " \"" + a + "\"";
			psi.WorkingDirectory = dir;
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			// The stubs folder comes first on PATH, with ':' as the separator, so its sox is found
			// before any installed one.
			psi.EnvironmentVariables["PATH"] = Path.Combine(Root, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH");
			psi.EnvironmentVariables["LD_LIBRARY_PATH"] = Path.Combine(Root, "stubs/mss32");
			using (Process p = Process.Start(psi))
			{
				// Standard output is read fully before WaitForExit, so a chatty run cannot fill
				// the pipe and hang.
				string output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				exitCode = p.ExitCode;
				return output;
			}
		}

		string Write(string name, string text)
		{
			string path = Path.Combine(dir, name);
			// Creates missing parent folders, so names like "snd/grp_Fx/x.wav" work directly.
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
			return path;
		}

		/// <summary>
		/// A 16 bit mono PCM WAV of the given length in ms.
		/// </summary>
		void Wav(string name, int rate = 22050, int ms = 500, short level = 1000)
		{
			// For example, 22050 Hz and 500 ms give 11025 samples, which is 22050 data bytes after
			// a 44-byte header.
			int samples = rate * ms / 1000;
			string path = Write(name, "");
			using (BinaryWriter w = new BinaryWriter(File.Create(path)))
			{
				w.Write(Encoding.ASCII.GetBytes("RIFF"));
				// The RIFF size counts everything after these 8 bytes: the 36 remaining header
				// bytes plus the data.
				w.Write(36 + 2 * samples);
				w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
				w.Write(16);
				w.Write((short)1);
				w.Write((short)1);
				w.Write(rate);
				w.Write(rate * 2);
				w.Write((short)2);
				w.Write((short)16);
				w.Write(Encoding.ASCII.GetBytes("data"));
				w.Write(2 * samples);
				// Writes a square wave that holds +level for 25 samples, then -level for 25.
				for (int i = 0; i < samples; i++)
					w.Write((short)(i % 50 < 25 ? level : -level));
			}
		}

		void Mp3(string name)
		{
			// Writing an empty file first creates the folder; sox then overwrites it with half a
			// second of a 440 Hz sine.
			Write(name, "");
			using (Process p = Process.Start("sox", "-n \"" + Path.Combine(dir, name) + "\" synth 0.5 sine 440"))
				p.WaitForExit();
		}

		XmlDocument Load(string name)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(Path.Combine(dir, name));
			return doc;
		}

		[Fact]
		public void HelpAndNoArgumentsPrintTheUsage()
		{
			// Runs once with -h and once with no arguments at all; both must print the usage and
			// exit with 0.
			foreach (string[] args in new string[][] { new string[] { "-h" }, new string[0] })
			{
				string output = Run(args);
				Assert.Contains("-c <file>\tcheck the XML-file for errors", output);
				Assert.Contains("-b <build>", output);
				Assert.Contains("log output to KlangKollektor.log", output);
				Assert.Equal(0, exitCode);
			}
		}

		[Fact]
		public void UnknownPathIsReported()
		{
			Assert.Contains("nothere not found.", Run("nothere"));
			Assert.Equal(1, exitCode);
		}

		[Fact]
		public void NewDatabaseFromFilesAndDirectories()
		{
			Wav("snd/grp_Fx/grp_Hit/Boom(2D).wav");
			Write("snd/grp_Fx/grp_Hit/Boom(2D).wav.asset", "<Asset/>");
			Write("snd/grp_Fx/grp_Hit/Boom(2D).wav.cache", "<AssetCache/>");
			Wav("snd/grp_Amb/Wind(Stream).wav");
			Wav("snd/grp_Amb/NoType.wav");
			Wav("snd/grp_Bad.Name/Bang(3D).wav");
			Write("snd/more.include", "<ASE_Database><LocatorClasses Name=\"Doors\"/></ASE_Database>");
			Write("snd/named.include", "<ASE_Database Name=\"Named\"><LocatorClasses Name=\"Gates\"/></ASE_Database>");
			Wav("loose/Shot(3D).wav");

			// Folders named grp_X become groups, and the tag in parentheses picks the element
			// type. The .asset, .cache and .include files are not added as sounds, so only Boom,
			// Wind and Shot end up with a Resrc. NoType has no tag, and Bang sits under a group
			// name containing a dot.
			string output = Run("-o", "new.xml", "snd", "loose/Shot(3D).wav");
			XmlDocument doc = Load("new.xml");

			XmlElement boom = (XmlElement)doc.SelectSingleNode("/ASE_Database/Group[@Name='Fx']/Group[@Name='Hit']/Sound2D[@Name='Boom(2D)']");
			Assert.Equal("%MOD%snd" + Sep + "grp_Fx" + Sep + "grp_Hit" + Sep + "Boom(2D).wav", boom.GetAttribute("Resrc"));
			Assert.NotNull(doc.SelectSingleNode("/ASE_Database/Group[@Name='Amb']/Stream[@Name='Wind(Stream)']"));
			XmlElement shot = (XmlElement)doc.SelectSingleNode("/ASE_Database/Sound3D[@Name='Shot(3D)']");
			Assert.Equal("%MOD%loose" + Sep + "Shot(3D).wav", shot.GetAttribute("Resrc"));
			Assert.Equal(3, doc.SelectNodes("//*[@Resrc]").Count);
			Assert.NotNull(doc.SelectSingleNode("/ASE_Database/LocatorClasses[@Name='Doors']"));
			Assert.NotNull(doc.SelectSingleNode("/ASE_Database/LocatorClasses[@Name='Gates']"));
			Assert.Contains("NoType.wav is missing a type ID", output);
			Assert.Contains("illegal group name", output);
		}

		[Fact]
		public void CheckReportsAndFixesEntries()
		{
			Wav("Boom.wav");
			Mp3("Wind.mp3");
			Write("Fake.wav", "not a sound");
			Wav("Curly{1}.wav");
			Write("db.xml", "<ASE_Database><Group Name=\"Fx\">" +
				"<Sound2D Name=\"Boom\" Resrc=\"%MOD%Boom.wav\"/>" +
				"<Sound2D Name=\"Curly\" Resrc=\"%MOD%Curly{1}.wav\"/>" +
				"<Stream Name=\"Wind\" Resrc=\"%MOD%Wind.mp3\"/>" +
				"<Sound3D Name=\"Fake\" Resrc=\"%MOD%Fake.wav\"/>" +
				"<Sound2D Name=\"Gone\" Resrc=\"%MOD%Gone.wav\"/>" +
				"<Sound2D Name=\"Boom\" Resrc=\"%MOD%Boom.wav\"/>" +
				"</Group></ASE_Database>");

			// Verbosity 3 also prints the per-file debug line with type, rate, bits, channels and
			// length. The braces in Curly{1} must reach the output unchanged.
			string output = Run("-v", "3", "-c", "db.xml");
			Assert.Contains("Fx.Fake: invalid sound file", output);
			Assert.Contains("Fx.Gone: file not found", output);
			Assert.Contains("duplicate entry 'Fx.Boom'", output);
			Assert.Contains("Boom.wav: wave/pcm 22050 Hz 16 bit 1 ch 500 ms", output);
			Assert.Contains("Wind.mp3: MP3 ", output);
			Assert.Contains("AIL_decompress_ASI returned an error: no ASI decoder for this file type", output);
			Assert.Contains("Resrc=\"%MOD%Curly{1}.wav\"", output);

			Run("-c", "db.xml", "-o", "fixed.xml");
			string fixedXml = File.ReadAllText(Path.Combine(dir, "fixed.xml"));
			Assert.Contains("<!--KK invalid sound file: <Sound3D Name=\"Fake\"", fixedXml);
			Assert.Contains("<!--KK file not found: <Sound2D Name=\"Gone\"", fixedXml);
			Assert.Contains("<!--KK duplicate: <Sound2D Name=\"Boom\"", fixedXml);
			// Boom, Curly and Wind keep their elements; Fake, Gone and the second Boom became KK
			// comments.
			Assert.Equal(3, Load("fixed.xml").SelectNodes("//*[@Resrc]").Count);

			// With -d the duplicate is deleted rather than commented out, leaving one Boom.
			Run("-c", "db.xml", "-d", "-o", "dedup.xml");
			string dedup = File.ReadAllText(Path.Combine(dir, "dedup.xml"));
			Assert.DoesNotContain("KK duplicate", dedup);
			Assert.Single(Load("dedup.xml").SelectNodes("//Sound2D[@Name='Boom']"));

			// With -e the fake WAV is no longer reported, but the missing file still is.
			output = Run("-e", "-c", "db.xml");
			Assert.DoesNotContain("Fx.Fake", output);
			Assert.Contains("Fx.Gone: file not found", output);
		}

		[Fact]
		public void CommentedEntriesComeBackOrAreTidied()
		{
			Wav("Boom.wav");
			Write("db.xml", "<ASE_Database><Group Name=\"Fx\">" +
				"<Sound2D Name=\"Boom\" Resrc=\"%MOD%Boom.wav\"/>" +
				"<!--KK file not found: <Sound2D Name=\"Gone\" Resrc=\"%MOD%Gone.wav\" />-->" +
				"<!--a note-->" +
				"</Group></ASE_Database>");

			// -r turns the KK comment back into the Gone element; the plain note stays as the only
			// comment.
			Run("-r", "-c", "db.xml", "-o", "restored.xml");
			XmlDocument restored = Load("restored.xml");
			Assert.NotNull(restored.SelectSingleNode("//Sound2D[@Name='Gone']"));
			Assert.Equal(1, restored.SelectNodes("//comment()").Count);

			// -t drops the KK comment without restoring it and keeps the note.
			Run("-t", "-c", "db.xml", "-o", "tidy.xml");
			XmlDocument tidy = Load("tidy.xml");
			Assert.Null(tidy.SelectSingleNode("//Sound2D[@Name='Gone']"));
			Assert.Equal("a note", tidy.SelectSingleNode("//comment()").Value);
		}

		[Fact]
		public void LoadedDatabaseKeepsItsGroupsAndReleasePath()
		{
			Wav("db/Old.wav");
			Wav("new/grp_Fx/Hit(2D).wav");
			Write("db/db.xml", "<ASE_Database><Group Name=\"Fx\"><Sound2D Name=\"Old\" Resrc=\"%MOD%Old.wav\"/></Group></ASE_Database>");

			// Adding to a loaded database reuses its existing Fx group rather than creating a
			// second one.
			Run("-c", "db/db.xml", "-o", "db/db.xml", "new");
			XmlDocument doc = Load("db/db.xml");
			Assert.Single(doc.SelectNodes("//Group"));
			Assert.Equal(2, doc.SelectNodes("/ASE_Database/Group[@Name='Fx']/Sound2D").Count);

			Wav("release/Far.wav");
			Wav("release/grp_Fx/Near(2D).wav");
			Write("rel.xml", "<ASE_Database><Config ReleasePath=\"" + Path.Combine(dir, "release") + "\"/>" +
				"<Sound2D Name=\"Far\" Resrc=\"%MOD%Far.wav\"/><Sound2D Name=\"Old\" Resrc=\"%MOD%Old.wav\"/></ASE_Database>");
			// The Config ReleasePath makes %MOD% entries resolve under release: Far exists there,
			// Old does not. The added sound's Resrc is relative to that folder.
			string output = Run("-c", "rel.xml", "-o", "rel.xml", "release/grp_Fx/Near(2D).wav");
			Assert.DoesNotContain("Far: file not found", output);
			Assert.Contains("Old: file not found '" + Path.Combine(dir, "release") + Sep + "Old.wav'", output);
			XmlElement near = (XmlElement)Load("rel.xml").SelectSingleNode("/ASE_Database/Group[@Name='Fx']/Sound2D[@Name='Near(2D)']");
			Assert.Equal("%MOD%grp_Fx" + Sep + "Near(2D).wav", near.GetAttribute("Resrc"));
		}

		[Fact]
		public void TranscodeForABuild()
		{
			Wav("grp_Fx/Boom(2D).wav");
			// Two conversions for build xbox: an 11025 Hz copy into Resrc1 and an 8-bit copy into
			// Resrc2.
			Write("grp_Fx/Boom(2D).wav.asset", "<Asset><Convert build=\"xbox\" format=\"pcm\" rate=\"11025\" suffix=\".xbox.wav\" resrc=\"1\"/>" +
				"<Convert build=\"xbox\" format=\"pcm\" bps=\"8\" suffix=\".8.wav\" resrc=\"2\"/></Asset>");
			Wav("grp_Fx/Plain(2D).wav");
			Wav("grp_Fx/Untagged.wav");
			Write("db.xml", "<ASE_Database><Group Name=\"Fx\">" +
				"<Sound2D Name=\"Boom\" Resrc=\"%MOD%grp_Fx/Boom(2D).wav\" Volume=\"3\"/>" +
				"<Sound2D Name=\"Plain\" Resrc=\"%MOD%grp_Fx/Plain(2D).wav\"/>" +
				"<Sound2D Name=\"Gone\" Resrc=\"%MOD%grp_Fx/Gone(2D).wav\"/>" +
				"<Sound2D Name=\"Untagged\" Resrc=\"%MOD%grp_Fx/Untagged.wav\"/>" +
				"</Group><LocatorClasses><Class Name=\"Door\"/></LocatorClasses></ASE_Database>");

			Assert.Contains("Untagged.wav is missing a type ID", Run("-c", "db.xml", "-b", "xbox", "-o", "out.xml"));
			XmlDocument doc = Load("out.xml");
			XmlElement boom = (XmlElement)doc.SelectSingleNode("//Sound2D[@Name='Boom']");
			Assert.Equal("%MOD%grp_Fx" + Sep + "Boom(2D).xbox.wav", boom.GetAttribute("Resrc1"));
			Assert.Equal("3", boom.GetAttribute("Volume"));
			Assert.NotNull(doc.SelectSingleNode("//Sound2D[@Name='Plain']"));
			Assert.Null(doc.SelectSingleNode("//Sound2D[@Name='Gone']"));
			Assert.NotNull(doc.SelectSingleNode("/ASE_Database/LocatorClasses/Class[@Name='Door']"));
			// A sound without an asset file is still copied unchanged into the build folder.
			Assert.True(File.Exists(Path.Combine(dir, "xbox/grp_Fx/Plain(2D).wav")));
			string converted = Path.Combine(dir, "xbox/grp_Fx/Boom(2D).xbox.wav");
			// Offset 24 of a WAV header holds the sampling rate, and offset 34 holds the bits per
			// sample.
			Assert.Equal(11025, BitConverter.ToInt32(File.ReadAllBytes(converted), 24));
			string eightBit = Path.Combine(dir, "xbox/grp_Fx/Boom(2D).8.wav");
			Assert.Equal(8, BitConverter.ToInt16(File.ReadAllBytes(eightBit), 34));
			Assert.NotNull(Load("grp_Fx/Boom(2D).wav.cache").SelectSingleNode("/AssetCache/Stamp[@build='xbox']"));

			// An unchanged sound is not converted again; an edited one is, by every conversion.
			DateTime written = File.GetLastWriteTimeUtc(converted);
			// Waits over a second, so a rewrite would get a visibly later write time even where
			// times are kept to the second.
			System.Threading.Thread.Sleep(1100);
			Run("-c", "db.xml", "-b", "xbox", "-o", "out.xml");
			Assert.Equal(written, File.GetLastWriteTimeUtc(converted));
			Wav("grp_Fx/Boom(2D).wav", 22050, 1000, 2000);
			Run("-c", "db.xml", "-b", "xbox", "-o", "out.xml");
			// The edited source lasts 1000 ms. At 11025 Hz and 16 bit that is 11025 samples, or
			// 22050 bytes plus 44. The 8-bit copy keeps 22050 Hz at one byte per sample, giving
			// 22050 bytes plus 44.
			Assert.Equal(44 + 2 * 11025, new FileInfo(converted).Length);
			Assert.Equal(44 + 22050, new FileInfo(eightBit).Length);
		}

		[Fact]
		public void PathRules()
		{
			// The type tag is matched ignoring case and may come from a folder, while an unclosed
			// "(2D" is no tag.
			Assert.Equal("Sound3D", KlangKollektor.KlangFile.GetSoundType("a(x)" + Sep + "Boom(3d).wav"));
			Assert.Equal("Stream", KlangKollektor.KlangFile.GetSoundType("(STREAM)" + Sep + "a(2D.wav"));
			Assert.Null(KlangKollektor.KlangFile.GetSoundType("Boom.wav"));
			// The grp_ prefix ignores case, other folders are skipped, and the groups are joined
			// with dots; a dot inside a group folder gives null.
			Assert.Equal("Fx.Hit", KlangKollektor.KlangFile.GetGroupName("x" + Sep + "GRP_Fx" + Sep + "y" + Sep + "grp_Hit" + Sep + "a.wav"));
			Assert.Null(KlangKollektor.KlangFile.GetGroupName("grp_F.x" + Sep + "a.wav"));
			// The common start "/a/" matches "/A/" regardless of case, leaving one step up to
			// "x/Y.wav".
			Assert.Equal(".." + Sep + "x" + Sep + "Y.wav", KlangKollektor.Tools.Tools.getRelPath(Sep + "a" + Sep + "b" + Sep, Sep + "A" + Sep + "x" + Sep + "Y.wav"));
			Assert.Equal("c:\\x.wav", KlangKollektor.KlangKollektor.AppendPrefix("c:\\x.wav"));
			Assert.Equal("x.wav", KlangKollektor.KlangKollektor.RemovePrefix(KlangKollektor.KlangKollektor.AppendPrefix("x.wav")));
		}
	}
}
