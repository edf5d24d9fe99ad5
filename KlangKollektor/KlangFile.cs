/*
 * Keeps a sound database as an XML document, together with the two folder paths that resource
 * paths are made relative to. Load reads a database file and records its folder as BasePath.
 * AddSound turns one sound file path into an element named after the file's "(2D)", "(3D)" or
 * "(Stream)" tag. It appends that element to the element GetGroup returns for the file's "grp_"
 * folders and stores Resrc relative to ReleasePath, or else to BasePath. ExecuteOperation gives an
 * operation this instance, then lets the document run it. Load and Save report failure as a
 * warning and false instead of throwing.
 */
using System;
using System.IO;
using System.Xml;
using System.Diagnostics;
using System.Collections;
using KlangKollektor.Tools;

namespace KlangKollektor
{
    public partial class KlangFile
    {
        /// <summary>
        /// Always empty or ending in a separator, because the setter appends one to any non-empty
        /// value.
        /// </summary>
        private string    m_sReleasePath = "";
        /// <summary>
        /// Keeps the same trailing-separator rule as m_sReleasePath. Load also sets it to the
        /// loaded file's folder.
        /// </summary>
        private string    m_sBasePath = "";
        private KlangXmlDocument m_Document = new KlangXmlDocument();
        private Hashtable m_KnownGroupNodes = new Hashtable();

        public string ReleasePath
        {
            get
            {
                return m_sReleasePath;
            }
            set
            {
                // Appends a trailing separator so callers can concatenate a file name directly;
                // "C:\snd" becomes "C:\snd\". An empty string stays empty.
                if ( value.Length > 0 &&
                     value[value.Length - 1] != Path.DirectorySeparatorChar )
                    value += Path.DirectorySeparatorChar;
                
                m_sReleasePath = value;
            }
        }
        public string BasePath
        {
            get
            {
                return m_sBasePath;
            }
            set
            {
                // Same rule as ReleasePath: a non-empty value always ends in a separator, so
                // "C:\db" is stored as "C:\db\".
                if ( value.Length > 0 &&
                     value[value.Length - 1] != Path.DirectorySeparatorChar )
                    value += Path.DirectorySeparatorChar;
                
                m_sBasePath = value;
            }
        }
        public KlangXmlDocument Document
        {
            get
            {
                return m_Document;
            }
            set
            {
                m_Document = value;
            }
        }
        
        /// <summary>
        /// A new database holds an XML declaration with ISO-8859-1 encoding and a root element
        /// "ASE_Database". CreateRootElement adds the root only because the fresh document has
        /// none.
        /// </summary>
        public KlangFile()
        {
            // XML-Dokument initialisieren
            Document.AppendChild(Document.CreateXmlDeclaration("1.0",
                    "ISO-8859-1", ""));
            Document.CreateRootElement("ASE_Database");
        }
        /// <summary>
        /// This constructor adds no declaration or root of its own. If Load fails, the only sign is
        /// its warning.
        /// </summary>
        public KlangFile( string file )
        {
            Load(file);
        }

        /// <summary>
        /// Any exception from reading or parsing is caught, logged and turned into false. BasePath
        /// changes only on success and only when the name holds a separator: "C:\db\snd.xml" sets
        /// "C:\db\", while a bare "snd.xml" leaves the previous BasePath.
        /// </summary>
        public bool Load( string filename )
        {
            try
            {
                // XML-File laden
                Document.PreserveWhitespace = false;
                Document.Load(filename);

                // pfad merken
                int pos = filename.LastIndexOf(Path.DirectorySeparatorChar);
                if(pos != -1)
                    BasePath = filename.Substring(0, pos+1);

            }
            catch(Exception ex)
            {
                ConsoleOut.Warn("{0}", ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Save mirrors Load: a failed write is logged and gives false, and nothing is thrown.
        /// </summary>
        public bool Save( string filename )
        {
            try
            {
                //  XML-File speichern
                Document.PreserveWhitespace = false;
                Document.Save(filename);
            }
            catch(Exception ex)
            {
                ConsoleOut.Warn("{0}", ex.Message);
                return false;
            }
            return true;
        }

        
        /// <summary>
        /// Walks from e up through its parent elements and pushes each Name attribute onto a stack.
        /// Enumerating the stack yields the outermost ancestor first. Ancestors without a Name are
        /// skipped, so root &gt; bank Name="Fx" &gt; Sound Name="Hit" gives "Fx.Hit". The walk ends
        /// at the document node, because it is not an XmlElement and the "as" cast yields null.
        /// </summary>
        public static string GetFullyQualifiedName(XmlElement e)
        {
            Stack qualifiers = new Stack();
            XmlElement i;
            try
            {
                for (i = e; i != null; i = i.ParentNode as System.Xml.XmlElement)
                {
                    string name = i.GetAttribute("Name");
                    // An empty stack means this is e itself, so an unnamed starting element has no
                    // qualified name and gets "".
                    if (name == "" && qualifiers.Count == 0)
                    {
                        return "";
                    }

                    qualifiers.Push(name);
                }
            }
            catch (InvalidCastException ex)
            {
                ConsoleOut.Debug("GetFullyQualifiedName: " + ex.Message);
            }


            string fqn = "";
            foreach (string qualifier in qualifiers)
            {
                if ("" != qualifier)
                {
                    fqn += qualifier + "." ;
                }
            }

            // Drops the period added after the last qualifier.
            fqn = fqn.TrimEnd('.');

            return fqn;
        }
        /// <summary>
        /// Derives the group from the "grp_" folders in the file's path. "x\grp_Fx\y\grp_Hit\a.wav"
        /// gives "Fx.Hit". Returns "" when no folder matches or the path has no separator, and null
        /// when a group folder contains a period.
        /// </summary>
        public static string GetGroupName(string file)
        {
            if(-1==file.LastIndexOf(Path.DirectorySeparatorChar))
                return "";

            // Cuts off the file name, so only folder names are tested; a file named "grp_x.wav"
            // does not form a group.
            file = file.Substring(0, file.LastIndexOf(Path.DirectorySeparatorChar));
            string[] tokens = file.Split(Path.DirectorySeparatorChar);

            string groupname = "";
            foreach(string grp in tokens)
            {
                // The match ignores case, so "GRP_Fx" counts too. A folder named just "grp_" adds
                // an empty part: "grp_\a.wav" yields "." before trimming, and "" after it.
                if(grp.ToLower().StartsWith("grp_"))
                {
                    string n = grp.Substring("grp_".Length);

                    if(-1!=n.IndexOf('.'))
                        return null;

                    groupname = groupname + n + '.';
                }
            }

            return groupname.TrimEnd('.');
        }
        /// <summary>
        /// The operation gets this KlangFile before the tree walk starts, so its per-node steps can
        /// use BasePath, ReleasePath and AddSound.
        /// </summary>
        public Operations.Operation ExecuteOperation(Operations.Operation op)
        {
            op.Klangfile = this;
            return Document.ExecuteOperation(op);
        }
        /// <summary>
        /// Returns null whenever nothing is added. That covers .asset and .cache files, which are
        /// skipped silently, and .include files, which are merged into the document by constructing
        /// XmlMerge. It also covers an unusable group and a name with no type tag. The extension
        /// test is lower-cased, so ".ASSET" is skipped as well.
        /// </summary>
        public XmlElement AddSound( string file)
        {
            const string _sLogFormat = "AddSound({0})\n";

            ConsoleOut.Debug(_sLogFormat, file );
            
            System.IO.FileInfo f = new System.IO.FileInfo(file);
            if(".asset" == f.Extension.ToLower() ||
                ".cache" == f.Extension.ToLower())
            {
                return null;
            }
            else if(".include" == f.Extension.ToLower())
            {
                new XmlMerge(Document, file);
                return null;
            }
            XmlElement group = GetGroup(GetGroupName(file));
            if(null==group)
            {
                ConsoleOut.Warn("illegal group name for file '{0}'. Is there a period in a group name?", file);
                return null;
            }

            string type = GetSoundType(file);
            if(null==type)
            {
                ConsoleOut.Warn("{0} is missing a type ID \"(2D\", \"(3D)\" or \"(Stream)\"", file);
                return null;
            }

            // The element's tag is the mapped type, so "Boom(3D).wav" becomes a Sound3D element.
            XmlElement sound = Document.CreateElement("", type, "");
            int last = file.LastIndexOf(Path.DirectorySeparatorChar);
            string file_name;
            if(-1!=last)
            {
                file_name = file.Substring(last+1);
            }
            else
            {
                file_name = file;
            }
            // Only the last extension is cut and the type tag stays: "a\b\Boom(3D).wav" is named
            // "Boom(3D)".
            last = file_name.LastIndexOf(".");
            if(-1!=last)
            {
                file_name = file_name.Substring(0, last);
            }
            sound.SetAttribute("Name", "", file_name);
            // Resrc is stored relative to ReleasePath when set, else to BasePath, and gets the mod
            // prefix unless the result is still a rooted, drive or UNC path.
            sound.SetAttribute("Resrc", "", KlangKollektor.AppendPrefix(Tools.Tools.getRelPath("" != ReleasePath ? ReleasePath : BasePath, file)));
            group.AppendChild( sound );

            return sound;
        }
        /// <summary>
        /// Each item must be a string path. Return values are ignored, so a rejected file leaves
        /// only its warning.
        /// </summary>
        public void AddSounds( IEnumerable files )
        {
            foreach( string file in files )
            {
                ConsoleOut.Debug("AddSound: '{0}'", file);
                AddSound( file );
            }
        }        
        /// <summary>
        /// Each item is a Pair of a file path and a boxed uint channel. The first file creates the
        /// element through AddSound. Every file, the first included, then writes "Resrc" plus its
        /// channel, and channel 0 writes plain "Resrc". So (a.wav,0), (b.wav,1), (c.wav,2) give
        /// Resrc, Resrc1 and Resrc2 on one element. An empty sequence returns null.
        /// </summary>
        public XmlElement AddMultiSound( IEnumerable files)
        {
            XmlElement sound=null;
            
            foreach(Tools.Pair file in files)
            {
                // Unboxing needs the boxed value to be exactly uint; an int in second throws
                // InvalidCastException.
                uint channel = (uint)file.second;
                string f = file.first as string;

                string mul = "";
                if(channel>0)
                    mul = channel.ToString();

                if(null==sound)
                    sound = AddSound(f);
    
                // A set whose first file AddSound rejects adds no element.
                if(null==sound)
                    return null;
                sound.SetAttribute("Resrc"+mul, "", KlangKollektor.AppendPrefix(Tools.Tools.getRelPath("" != ReleasePath ? ReleasePath : BasePath, f)));
            }

            return sound;
        }

        /// <summary>
        /// Filled lazily on the first GetSoundType call. Keys are lower-case because the tag text
        /// is lower-cased before lookup.
        /// </summary>
        private static Hashtable s_Types = null;

        /// <summary>
        /// Takes the text from each '(' to the next ')', lower-cased, and returns the first text
        /// that is a known key. "Boom(v2)(3D).wav" skips "v2" and gives "Sound3D". It returns null
        /// when no bracket pair matches.
        /// </summary>
        public static string GetSoundType(String filename)
        {
            if(null==s_Types)
            {
                Hashtable ht = new Hashtable();
                ht["2d"] = "Sound2D";
                ht["3d"] = "Sound3D";
                ht["stream"] = "Stream";
                s_Types = ht;
            }

            for(int i=0; i<filename.Length; ++i)
            {
                if('('==filename[i])
                {
                    try
                    {
                        int end = filename.IndexOf(")",i);
                        if(-1!=end)
                        {
                            string tmp = filename.Substring(i+1, end-i-1).ToLower();

                            if(s_Types.ContainsKey(tmp))
                                return s_Types[tmp] as string;
                        }
                    }
                    catch(Exception)
                    {}
                }
            }

            return null;
        }
    }
}
