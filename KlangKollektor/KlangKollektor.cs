/*
 * Runs the command-line tool. The constructor parses the arguments into flags and two path queues,
 * then runs a fixed sequence of operations on one KlangFile. First it loads and checks an input
 * database, then adds the listed files and directories, checks files, duplicates and groups, and
 * optionally tidies. Finally it either transcodes for a build or writes or prints the XML. The
 * constructor ends the process through Environment.Exit, so it never returns to its caller.
 * AppendPrefix and RemovePrefix add and strip the "%MOD%" marker on resource paths.
 */
using System.Reflection;
using System;
using System.Diagnostics;
using System.IO;
using System.Collections;
using System.Threading;
using System.Globalization;

namespace KlangKollektor
{
    public class KlangKollektor
    {

        /// <summary>
        /// Set by -o, by -f and by any path argument. It is passed to the checks of the input
        /// database and to the duplicate check.
        /// </summary>
        private bool  m_bFix = false;
        /// <summary>
        /// Holds full paths of existing files, in the order given on the command line.
        /// </summary>
        private Queue m_Files = new Queue();
        /// <summary>
        /// Holds full paths of existing directories, each ending in a separator.
        /// </summary>
        private Queue m_Directories = new Queue();
        private KlangFile m_File = new KlangFile();
        private string m_sInFile = "";
        private string m_sOutFile = "";
        private bool   m_bRemoveComments = false;
        private bool   m_bRemoveDups = false;
        private string m_sBuild = "";
        private bool   m_bTidy = false;
        private bool m_bAutoADPCM = false;

        /// <summary>
        /// Shared by AppendPrefix and RemovePrefix, so a path that one prefixes is restored by the
        /// other.
        /// </summary>
        private static string sm_sModPrefix = @"%MOD%";

        private static string s_sUsage =
@"KlangKollektor <options> [files|directories]
	-h		print this help-message
	-o <file>	write output to <file>. implies -f
	-c <file>	check the XML-file for errors
	-f		fix errors. used with -c, implied if you
			  add sounds to the file
	-r		remove comments before parsing. only makes
			  sense with -c
	-d		remove duplicates instead of commenting them out
	-v n	set verbosity level. n=0..3
	-t		tidy the output, removing all KlangKollektor comments
	-l		log output to KlangKollektor.log with maximum verbosity.
	-e		When checking, only test if the files exist
	-b <build>	transcode the sounds for <build> into the folder
			  <build> beside the database and write the build's
			  database to the -o file
	[files]		any number of files that will be put into
			  the database
	[directories]	any number of directories that will be
			  put into banks with the paths as their names
";


        protected bool AutoADPCM
        {
            get {return m_bAutoADPCM;}
            set {m_bAutoADPCM = value;}
        }
        protected bool       Tidy
        {
            get {return m_bTidy;}
            set {m_bTidy = value;}
        }
        public string       Build
        {
            get {return m_sBuild;}
            set {m_sBuild = value;}
        }
        protected bool       RemoveDups
        {
            get {return m_bRemoveDups;}
            set {m_bRemoveDups = value;}
        }
        protected bool       RemoveComments
        {
            get {return m_bRemoveComments;}
            set {m_bRemoveComments = value;}
        }
        protected bool       Fix
        {
            get {return m_bFix;}
            set {m_bFix = value;}
        }
        protected KlangFile File
        {
            get {return m_File;}
            set {m_File = value;}
        }
        protected Queue      Files
        {
            get {return m_Files;}
            set {m_Files = value;}
        }
        protected Queue      Directories
        {
            get {return m_Directories;}
            set {m_Directories = value;}
        }
        protected string OutFile
        {
            get {return m_sOutFile;}
            set {m_sOutFile = value;}
        }
        protected string InFile
        {
            get {return m_sInFile;}
            set {m_sInFile = value;}
        }


        /// <summary>
        /// An empty argument list acts like -h. Options that take a value read the next argument
        /// with ++i. A missing value throws IndexOutOfRangeException, and a non-numeric -v throws
        /// from int.Parse. Both reach the outer catch, which reports a malformed command line and
        /// exits with code 1. Arguments are handled left to right, so a later -o or -c replaces an
        /// earlier one.
        /// </summary>
        protected void CommandLine( string[] args )
        {
            try
            {
                if(args.Length==0)
                    args = new string[]{"-h"};

                for(int i=0; i<args.Length; ++i)
                {
                    if("-h" == args[i])
                    {
                        // print usage and exit gracefully
                        ConsoleOut.Result(s_sUsage);
                        // Exit ends the process at once, so arguments after -h are never read.
                        Environment.Exit(0);
                    }
                    else if("-o" == args[i] )
                    {
                        // ausgabedatei angegeben
                        OutFile = args[++i];
                        Fix = true;
                    }
                    else if( "-f" == args[i])
                    {
                        Fix = true;
                    }
                    else if( "-c" == args[i])
                    {
                        // alle eintraege checken
                        InFile = args[++i];
                    }
                    else if( "-r" == args[i] )
                    {
                        RemoveComments = true;
                    }
                    else if( "-d" == args[i] )
                    {
                        RemoveDups = true;
                    }
                    else if("-v" == args[i])
                    {
                        ConsoleOut.Verbosity = int.Parse( args[++i] );
                    }
                    else if( "-t" == args[i] )
                        Tidy = true;
                    else if( "-l" == args[i] )
                        ConsoleOut.Logging = true;
                    else if( "-a" == args[i] )
                        AutoADPCM =true;
                    else if( "-e" == args[i] )
                        FileInfo.OnlyCheckExistence = true;
                    else if( "-b" == args[i] )
                        Build = args[++i];
                    else
                    {

                        FileSystemInfo fsi = null;

                        // erst pruefen, ob's ein Verzeichnis ist
                        try
                        {
                            // An invalid path makes the constructor throw. The catch lets the same
                            // text be tried as a file instead.
                            fsi = new DirectoryInfo(args[i]);
                            if(!fsi.Exists)
                                fsi = null;
                        }
                        catch(Exception)
                        {}

                        // sonst pruefen, ob's eine existierende Datei ist
                        if(null==fsi)
                        {
                            try
                            {
                                fsi = new System.IO.FileInfo(args[i]);
                                if(!fsi.Exists)
                                    fsi = null;
                            }
                            catch(Exception)
                            {}
                        }

                        if(null == fsi)
                        {
                            ConsoleOut.Error("{0} not found.\n", args[i]);
                            // An unknown path stops the run with exit code 1.
                            Environment.Exit(1);
                        }

                        // Any path argument means the database will change, so fixing is switched
                        // on as with -f.
                        Fix = true;
                        if((fsi.Attributes & FileAttributes.Directory)!=0)
                        {
                            string fqd = fsi.FullName;
                            // The trailing separator lets directory paths be joined with file
                            // names without adding one.
                            if(!fqd.EndsWith(Path.DirectorySeparatorChar.ToString()))
                            {
                                fqd = fqd + Path.DirectorySeparatorChar;
                            }
                            
                            Directories.Enqueue( fqd );
                        }
                        else
                        {
                            Files.Enqueue( fsi.FullName );
                        }
                    }
                }
            }
            catch(Exception)
            {
                ConsoleOut.Error("malformed commandline\n");
                Environment.Exit(1);
            }
        }


        public KlangKollektor( string[] argv )
        {
            // default verbosity for console out
            ConsoleOut.Verbosity = 2;
            
            // Formatting and case conversion that use the current culture, such as the ToLower
            // calls in KlangFile, follow en-US rules whatever the machine's settings are.
            Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-us");

            // commandline lesen
            CommandLine( argv );

            ConsoleOut.Fluff("KlangKollektor. v" + Assembly.GetExecutingAssembly().GetName().Version.ToString()+"\n");

            // Relative resource paths of added files start from the working directory. Loading
            // InFile below replaces this with the input file's folder when its path has a
            // separator.
            File.BasePath = System.IO.Directory.GetCurrentDirectory();

            // The input file is loaded and then read for configuration and group tags. Its file
            // check only repairs when Fix is set.
            if(""!=InFile)
            {
                // File laden und Basisoperationen ausfuehren
                File.Load( InFile );
                File.ExecuteOperation(new Operations.ReadConfigOp());
                File.ExecuteOperation(new Operations.TagGroupsOp());
                File.ExecuteOperation(new Operations.FileCheckOp(Fix, false));
            }

            // Without -c this acts on the newly created, otherwise empty database.
            if(RemoveComments)
            {
                File.ExecuteOperation(new Operations.UnCommentOp(true));
            }

            if(Files.Count!=0 || Directories.Count!=0 )
            {
                if(Files.Count!=0)
                {
                    File.AddSounds( Files );
                }
                if(Directories.Count!=0)
                {
                    // alle directories zu File hinzufuegen
                    File.ExecuteOperation(new Operations.AddDirectoryOp(Directories));
                }

                // Pfade pruefen
                ConsoleOut.Debug("File check...");
                // Unlike the input check, this file check repairs whether or not Fix was
                // requested.
                File.ExecuteOperation(new Operations.FileCheckOp(true, true));
            }
            
            // File auf Eintraege checken
            
            ConsoleOut.Debug("Dup check...");
            
            // The duplicate and group checks run on every invocation, even when nothing was loaded
            // or added.
            File.ExecuteOperation(new Operations.DupCheckOp(Fix, RemoveDups));

            // alle Gruppen pruefen

            ConsoleOut.Debug("Group check...");
            File.ExecuteOperation(new Operations.GroupCheckOp());

            if(Tidy)
            {
                ConsoleOut.Debug("Tidy...");
                File.ExecuteOperation(new Operations.TidyOp());
            }

            // In build mode the written database is the transcode operation's own KlangFile, not
            // File, and hidden attributes are not removed from it.
            if("" != Build)
            {
                // transenconden
                ConsoleOut.Debug("Transcode...");
                // The cast holds because ExecuteOperation hands back the same operation object it
                // was given.
                Operations.TranscodeOp o = (Operations.TranscodeOp)File.ExecuteOperation(new Operations.TranscodeOp(Build, OutFile));

                // nur die files, die auch wirklich existieren!!
                ConsoleOut.Debug("File check...");
                // The output's BasePath is switched to the source database's folder while it is
                // checked, then restored before Write. Relative paths are therefore checked
                // against the source location.
                string tmppath = o.OutFile.BasePath;
                o.OutFile.BasePath = File.BasePath;
                o.OutFile.ExecuteOperation(new Operations.FileCheckOp(true, true, Build));

                // alle Gruppen checken
                ConsoleOut.Debug("Group check...");
                o.OutFile.ExecuteOperation(new Operations.GroupCheckOp());

                o.OutFile.BasePath = tmppath;
                o.Write();
            }
            else
            {
                // Hidden Attribute entfernen
                ConsoleOut.Debug("Remove hidden...");
                // Attributes that earlier operations marked as hidden are stripped here, so they
                // do not appear in the saved or printed XML.
                File.Document.RemoveHiddenAttributes();

                // Datei schreiben, wenn angegeben, sonst ausgeben
                if(""!=OutFile)
                {
                    ConsoleOut.Debug("Save...");
                    // A failed save only logs a warning, and the run still ends with exit code 0.
                    File.Save( OutFile );
                }
                else
                    ConsoleOut.Result("{0}", File.Document.OuterXml);
            }
            
            ConsoleOut.Fluff("KlangKollektor Ende.");

            Environment.Exit(0);
        }

        /// <summary>
        /// Relative paths get the mod prefix. Rooted paths and paths containing ":" (a drive) or
        /// "\\" (a network share) are left unchanged. Example: "fx\a.wav" gives "%MOD%fx\a.wav".
        /// </summary>
        public static string AppendPrefix(string path )
        {
            bool special_path = false;

            if(-1 != path.IndexOf( ":" ) || Path.IsPathRooted( path ))
            {
                // zb c:\
                special_path = true;
            }
            else if(-1 != path.IndexOf( @"\\" ))
            {
                // \\Servername\Sharename usw
                // fuer Netzwerkaufmachungen
                special_path = true;
            }

            if(!special_path)
                return sm_sModPrefix + path;

            return path;
        }

        /// <summary>
        /// Only a leading "%MOD%" is removed: "%MOD%fx\a.wav" gives "fx\a.wav", and any other path
        /// comes back unchanged.
        /// </summary>
        public static string RemovePrefix( string path )
        {
            if(path.StartsWith(sm_sModPrefix))
            {
                return path.Remove(0, sm_sModPrefix.Length);
            }
            return path;
        }
    }
}
