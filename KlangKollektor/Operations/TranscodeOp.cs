/*
 * Builds a per-build output sound file while walking a source KlangFile. Each Sound2D, Sound3D or
 * Stream element can name source sounds in attributes starting with "Resrc". Each such sound is
 * converted or copied into a folder named after the build and added to OutFile, together with the
 * source element's other attributes. LocatorClasses elements are copied under an ASE_Database root
 * and merged into the output document. Assigning Klangfile sets the output base path, which
 * PerformCheck needs, and Write finally checks and saves the result.
 */
using System;
using System.Collections;
using System.Xml;

using KlangKollektor.Tools;

namespace KlangKollektor.Operations
{
	/// <summary>
	/// Summary description for TranscodeOp.
	/// </summary>
	public class TranscodeOp : Operation
	{
		public override KlangFile Klangfile
		{
			get
			{
				return m_KlangFile;
			}
			set
			{
				m_KlangFile = value;
				// For example, base "C:\snd\" and build "default" give "C:\snd\default\".
				// Assigning OutFile later replaces the object whose path was set here.
				m_OutFile.BasePath = Klangfile.BasePath+m_sBuild+System.IO.Path.DirectorySeparatorChar;
			}
		}

		public KlangFile OutFile
		{
			get
			{
				return m_OutFile;
			}
			set
			{
				m_OutFile = value;
			}
		}


		public string OutFileName
		{
			get
			{
				return m_sOutFileName;
			}
			set
			{
				m_sOutFileName = value;
			}
		}
		public void Write()
		{
			// An empty output name skips the whole step. Otherwise a build-mode FileCheckOp runs
			// on the output, and hidden attributes are removed before saving.
			if("" != OutFileName)
			{
				FileCheckOp fco = new FileCheckOp(true, true);
				fco.Build = true;
				OutFile.ExecuteOperation(fco);
				OutFile.Document.RemoveHiddenAttributes();
				OutFile.Save(m_sOutFileName);
			}
		}
		private string m_sBuild = "default";
		private string m_sOutFileName = "";
		private KlangFile m_OutFile = new KlangFile();

		private static string[] s_SoundNodes =
			{
				"Sound2D",
				"Sound3D",
				"Stream"
			};
		private static string[] s_MergeNodes =
			{
				"LocatorClasses"
			};
		public string Build
		{
			get
			{
				return m_sBuild;
			}
			set
			{
				m_sBuild = value;
			}
		}
		public TranscodeOp(string build, string outfile)
		{
			Fix = true;
			m_sBuild = build;
			m_sOutFileName = outfile;
		}
		public override bool PerNodeOp(XmlNode n)
		{
			// With an empty Build, every node returns false and nothing is converted or merged.
			if("" == Build)
			{
				return false;
			}
			if(n is XmlElement)
			{
				XmlElement e = (XmlElement)n;
				foreach(string nName in s_SoundNodes)
				{
					if(null != e.Attributes && e.Name==nName)
					{
						foreach(XmlAttribute a in e.Attributes)
						{
							if(a.Name.StartsWith("Resrc"))
							{
								// Each Resrc attribute is handled on its own. An element with two
								// such attributes therefore adds two output elements, each named
								// by GetElementName.
								Queue cq = this.PerformCheck(KlangKollektor.RemovePrefix(a.Value));
								XmlElement outEl = this.AddSounds(cq, e);
								if(null!=outEl)
								{
									outEl.SetAttribute("Name", "", GetElementName(e));
								}
								
							}
						}
					}
				}
				foreach(string nName in s_MergeNodes)
				{
					if(e.Name==nName)
					{
						KlangXmlDocument doc = new KlangXmlDocument();
						XmlElement destEl = doc.CreateRootElement("ASE_Database");
						XmlNode impNode = doc.ImportNode(e, true);
						destEl.AppendChild(impNode);
						// A deep copy of the element is imported under a new ASE_Database root,
						// and that document is passed with the output document to XmlMerge.
						new XmlMerge(OutFile.Document, doc);
					}
				}
			}
			return true;
		}

		protected XmlElement AddSounds(Queue files, XmlElement e)
		{
			XmlElement outEl = OutFile.AddMultiSound(files);
			if(null != outEl) 
			{
				// Only when outEl has more than two attributes is its first attribute named
				// exactly "Resrc" passed to Remove. The loop stops at that attribute.
				if(outEl.Attributes.Count > 2)
				{
					foreach(XmlAttribute a in outEl.Attributes)
					{
						if(a.Name=="Resrc")
						{
							Remove(a);
							break;
						}
					}

				}
				if(null != e.Attributes)
				{
					foreach(XmlAttribute a in e.Attributes)
					{
						// GetAttribute returns "" for a missing attribute, so source attributes
						// fill gaps. Values AddMultiSound already set non-empty are kept.
						if(""==outEl.GetAttribute(a.Name))
						{
							outEl.SetAttribute(a.Name, "", a.Value);
						}
					}
				}
			}
			return outEl;
		}

		/// <summary>
		/// Performs a check on a filename and returns a queue
		/// of checked filenames, each with an associated resrc.
		/// The first file in the queue will have a resrc of 0, to be
		/// interpreted by the standard pipelines.
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		protected Queue PerformCheck(string filename)
		{
			Queue rValue = new Queue();

			SoundAssetData sad = new SoundAssetData(filename);
			if(sad.Exists)
			{
				// Only the last extension is stripped: "music/theme.wav" becomes "music/theme",
				// and each conversion's suffix is appended to that.
				int lastDotPos = filename.LastIndexOf('.');
				string truncFilename = filename;
				if(-1 != lastDotPos)
				{
					truncFilename = filename.Substring(0, lastDotPos);
				}
				string destPath = m_OutFile.BasePath + truncFilename;

				Queue convs = sad.GetConversions(Build);

				// ------------------------- if no conversions, copy file to dest
				if(0 == convs.Count)
				{
					// The file keeps its original name under the output path and is queued with
					// resrc 0.
					string dest = m_OutFile.BasePath + filename;
					this.CopyFile(filename, dest);

					rValue.Enqueue(new Pair(dest, (uint)0));
				}
				// ------------------------- otherwise do all required conversions
				else
				{
					// Whether the sound changed is decided once, before the first conversion
					// stamps the build with the new CRC.
					bool changed = sad.FileHasChanged((SoundAssetFile.Conversion)convs.Peek());
					foreach(SoundAssetFile.Conversion conv in convs)
					{
						string dest = destPath + conv.suffix;
						System.IO.FileInfo outFile = new System.IO.FileInfo(dest);
						// A conversion runs when the source changed or its output file is missing.
						// The asset data is updated and written after each conversion that runs.
						if(changed || !outFile.Exists)
						{
							SoundConverter.Convert(
								filename, dest, conv.format, conv.rate, conv.bps, conv.channel);
							sad.UpdateConversion(conv);
							sad.WriteChanges();
						}
						rValue.Enqueue(new Pair(dest, conv.resrc));
					}
				}
			}
			else
			{
				// A sound with no asset data is copied unchanged with resrc 0, just like one
				// without conversions.
				string dest = m_OutFile.BasePath + filename;
				this.CopyFile(filename, dest);
				rValue.Enqueue(new Pair(dest, (uint)0));
			}
			return rValue;
		}


		protected void CopyFile(string filename, string destname)
		{
			try
			{
				System.IO.FileInfo src = new System.IO.FileInfo(filename);

				System.IO.FileInfo dest = new System.IO.FileInfo(destname);
				// Missing destination folders are created. Any failure is logged as an error
				// instead of thrown, so PerformCheck still queues the destination path.
				if(!dest.Directory.Exists)
				{
					dest.Directory.Create();
				}
				src.CopyTo(destname, true);
			}
			catch(Exception e)
			{
				ConsoleOut.Error("Copy of '{0}' to '{1}' failed: {2}",
					filename, destname, e.Message);
			}
		}




		public override void PostOp()
		{
			base.PostOp ();
		}
	}
}
