using System;
using System.IO;
using System.Collections;

namespace KlangKollektor
{
    /// <summary>
    /// Assets beschreiben den Bauplan für die ASE bank. In Ihnen ist festgelegt,
    /// wie die Samples zu transenconden sind. Der Cache beschreibt den Zustand
    /// der seit dem letztenmal dort drin war
    /// </summary>
    public class SoundAssetData
    {
        /// <summary>
        /// Bauplan fuer die bank
        /// </summary>
        private SoundAssetFile m_AssetFile = new SoundAssetFile();
        /// <summary>
        /// Aktueller Stand der cachierten Dateien
        /// </summary>
        private SoundCacheFile m_CacheFile = new SoundCacheFile();


        /// <summary>
        /// Set only after the .asset file has loaded.
        /// </summary>
        private bool   m_bExists = false;
        private string m_File="";
        /// <summary>
        /// True by default. It becomes false when there is no .asset file or it fails to load.
        /// </summary>
        protected bool m_bValid = true;

        /// <summary>
        /// Ist der Sound valid. Ein Sound, dessen sb nicht der Sounddatei
        /// entsprechen ist es nicht. Momentan ignoriert die Klasse ihn ganz
        /// einfach.
        /// </summary>
        public bool Valid
        {
            get { return m_bValid; }
        }
        protected SoundAssetFile AssetFile
        {
            get {return m_AssetFile;}
            set {m_AssetFile = value;}
        }
        protected SoundCacheFile CacheFile
        {
            get {return m_CacheFile;}
            set {m_CacheFile = value;}
        }
        /// <summary>
        /// Existiert die Asset-Datei
        /// </summary>
        public bool Exists
        {
            get {return m_bExists;}
        }
        /// <summary>
        /// Der Dateiname der Sounddatei
        /// </summary>
        public string File
        {
            get {return m_File;}
            set {m_File = value;}
        }




        /// <summary>
        /// Zugriff auf die Konvertierungsdirektiven
        /// </summary>
        /// <returns>Eine Queue mit
        /// <see cref="KlangKollektor.SoundAssetFile.Conversions"/></returns>
        public Queue Conversions
        {
            get { return AssetFile.Conversions; }
        }

        /// <summary>
        /// The .asset file's existence decides everything. Without it the object is invalid and
        /// nothing is loaded.
        /// </summary>
        public SoundAssetData(string file)
        {
            File = file;

            if(new System.IO.FileInfo(file + ".asset").Exists)
            {
                try
                {
                    //  XML-Datei laden
                    AssetFile.PreserveWhitespace = false;
                    AssetFile.Load(file);
                    m_bExists=true;

                    // A missing or broken cache is allowed. The cache then stays empty, and every
                    // conversion counts as changed.
                    try
                    {
                        CacheFile.PreserveWhitespace = false;
                        CacheFile.Load(file);
                    }
                    catch(Exception )
                    {
                    }

                    // Direktiven analysieren
                    AssetFile.Parse();
                }
                catch(Exception ex)
                {
                    m_bValid = false;
                    ConsoleOut.Error(ex.Message);
                }
            }
            else
                m_bValid = false;
        }

        /// <summary>
        /// Liste alle gefundenen Direktiven mit verwendbarem Build-Attribut
        /// auf
        /// </summary> 
        /// <param name="build">den Platformbuild</param>
        /// <returns>Eine Queue mt passenden
        /// <see cref="KlangKollektor.SoundAssetFile.Conversion"/>/>. Falls keine
        /// gefunden wurden, wird versucht nach passenden noch nicht
        /// spezifischeren zu suchen.
        /// </returns>
        public Queue GetConversions(string build)
        {
            Queue conversions = AssetFile.GetConversions(build);

            if(0==conversions.Count)
            {
                conversions = AssetFile.GetConversions(null);
            }

            return conversions;
        }

        /// <summary>
        /// Wenn nach dem letzten Schreibvorgang Änderungen durchgeführt wurden, 
        /// müssen sie geschrieben werden.
        /// </summary>
        public void WriteChanges()
        {
            // The asset is saved only when it is not valid, so an asset that loaded cleanly is
            // never rewritten.
            if(!AssetFile.Valid)
            {
                AssetFile.Save(File + ".asset");
            }
            

            // The cache is written only once it has a root, so an untouched cache creates no file.
            if(null!=CacheFile.GetRoot())
            {
                CacheFile.Save(File + ".cache");
            }
        }

        /// <summary>
        /// Creates an empty Asset root only for an invalid sound. CreateRootElement keeps an
        /// existing root.
        /// </summary>
        public void Create()
        {
            if(false==Valid)
            {
                AssetFile.CreateRootElement("Asset");
            }

            WriteChanges();
        }
        protected void CreateCache()
        {
            CacheFile.CreateRootElement( "AssetCache" );
        }

        public Queue GetAttributesElement()
        {
            return AssetFile.GetAttributesElement();
        }

        /// <summary>
        /// True when the cache has no valid stamp for the conversion's build.
        /// </summary>
        public bool FileHasChanged( SoundAssetFile.Conversion conv )
        {
            return !CacheFile.HasValidStamp(conv.build);
        }


        public void UpdateConversion(SoundAssetFile.Conversion conversion)
        {
            // The stamp is the current time plus a CRC of the sound file, so later checks can
            // detect edits to the source file.
            CacheFile.SetStamp( conversion.build, DateTime.Now, Crc.FromFile(File));
        }
    }
}
