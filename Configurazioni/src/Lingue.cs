/*
 * DescrizioniClass reads the text file of the current language on first use, and reads it again
 * whenever the options' LinguaUtente changes. It falls back to ITALIANO.txt when the language has
 * no file. Lingue lists the available languages from the same folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Configurazioni
{
    /// <summary>
    /// The texts of the user's language, read from Files/Lingue/LINGUA.txt ("index=text" lines, \n for a new line),
    /// read again when the language changes.
    /// </summary>
    public class DescrizioniClass
    {
        private readonly ConfigurazioniSoftware _Configurazioni;
        private Dictionary<int, string> _Testi;
        private string _Lingua;

        internal DescrizioniClass(ConfigurazioniSoftware configurazioni)
        {
            _Configurazioni = configurazioni;
        }

        public string this[int indice]
        {
            get
            {
                // Upper-casing makes both the change check and the file name independent of how
                // the option is written.
                string lingua = _Configurazioni.CurrentOptions.LinguaUtente.ToUpper();
                if (_Testi == null || lingua != _Lingua)
                {
                    _Lingua = lingua;
                    _Testi = new Dictionary<int, string>();
                    string file = Path.Combine(_Configurazioni.MainDirectory, "Lingue", lingua + ".txt");
                    // A missing language file falls back to Italian. If that file is missing too,
                    // ReadAllLines throws.
                    if (!File.Exists(file))
                        file = Path.Combine(_Configurazioni.MainDirectory, "Lingue", "ITALIANO.txt");
                    foreach (var riga in File.ReadAllLines(file))
                    {
                        int uguale = riga.IndexOf('=');
                        // Lines with no '=' after the first character, or with a non-numeric key,
                        // are skipped, and a repeated key keeps its last text. For example,
                        // "12=Salva\nTutto" stores under 12 the text with a real line break.
                        if (uguale > 0 && int.TryParse(riga.Substring(0, uguale), out int i))
                            _Testi[i] = riga.Substring(uguale + 1).Replace("\\n", Environment.NewLine);
                    }
                }
                // An index absent from the file gives an empty string, not an error.
                return _Testi.TryGetValue(indice, out string testo) ? testo : string.Empty;
            }
        }
    }

    /// <summary>The languages shipped (one text file each).</summary>
    public class Lingue
    {
        public ConfigurazioniSoftware ConfigurazioniSoftware { get; set; }

        public List<GenericListClass> Load()
        {
            // IDs are positions in alphabetical order, so adding a language file shifts the IDs of
            // those after it.
            return Directory.GetFiles(Path.Combine(ConfigurazioniSoftware.MainDirectory, "Lingue"), "*.txt")
                .Select(f => Path.GetFileNameWithoutExtension(f).ToUpper()).OrderBy(l => l)
                .Select((l, i) => new GenericListClass { ID = i, Key = l, Descrizione = l }).ToList();
        }
    }
}
