/*
 * OpzioniClass is saved and read with XmlSerializer through the Xml helpers. Carica returns the
 * built-in defaults when the file is missing, and remembers the path that Save later writes to.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Configurazioni
{
    /// <summary>The options of the program, kept in the data folder (Opzioni.xml) and read back on the next start.</summary>
    public class OpzioniClass
    {
        /// <summary>
        /// Also the language chosen when no options file exists yet.
        /// </summary>
        public string LinguaUtente { get; set; } = "ITALIANO";
        /// <summary>Set when the language has been changed and the program must reload its texts.</summary>
        [XmlIgnore]
        public bool IsLinguaModificata { get; set; }
        /// <summary>0: local files, 1: SQL Server.</summary>
        public int ConnessioneTipo { get; set; }
        public string ConnessioneString { get; set; } = string.Empty;
        public string FileSfondo { get; set; } = string.Empty;
        public string OrariOrdineVisualizza { get; set; } = "Codice";
        public string CommesseOrdineVisualizza { get; set; } = "Codice";
        public bool HasGestioneSede { get; set; }
        public string PercorsoBackup { get; set; } = string.Empty;
        public DateTime DataUltimoBackup { get; set; }
        public string DipendentiTesserino_Template { get; set; } = "Tesserino.docx";

        /// <summary>
        /// Not serialized: Carica sets it from the path actually read.
        /// </summary>
        [XmlIgnore]
        public string NomeFile { get; set; }

        public static OpzioniClass Carica(string nomeFile)
        {
            // A missing file gives a fresh instance with the defaults above. A file that cannot be
            // deserialized throws out of Xml.Leggi.
            var opzioni = File.Exists(nomeFile) ? Xml.Leggi<OpzioniClass>(nomeFile) : new OpzioniClass();
            opzioni.NomeFile = nomeFile;
            return opzioni;
        }

        public void Save()
        {
            Xml.Scrivi(NomeFile, this);
        }
    }

    internal static class Xml
    {
        public static T Leggi<T>(string nomeFile)
        {
            using (var s = File.OpenRead(nomeFile))
                return (T)new XmlSerializer(typeof(T)).Deserialize(s);
        }

        public static void Scrivi<T>(string nomeFile, T valore)
        {
            // The folder is created first, and File.Create overwrites any existing file
            // completely.
            Directory.CreateDirectory(Path.GetDirectoryName(nomeFile));
            using (var s = File.Create(nomeFile))
                new XmlSerializer(typeof(T)).Serialize(s, valore);
        }
    }
}
