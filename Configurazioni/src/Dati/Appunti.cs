/*
 * Defines the note record and the XML archive that keeps notes in a single table. Save reads the
 * file, changes or adds one row per item and writes the whole file back; it has no way to delete a
 * note.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Configurazioni
{
    public class AppuntoClass
    {
        public int ID { get; set; }
        public DateTime DataSegnalazione { get; set; }
        public string Nota { get; set; } = string.Empty;
        public int DipendenteID { get; set; }
        public bool DaSegnalare { get; set; }
    }

    /// <summary>The notes to propose on a date, kept in Appunti.xml.</summary>
    public class Appunti : ArchivioXml
    {
        protected override string NomeFile => "Appunti.xml";

        protected override DataSet Schema()
        {
            var ds = new DataSet("Appunti");
            Tabella(ds, "Appunto", ("ID", typeof(int)), ("DataSegnalazione", typeof(DateTime)), ("Nota", typeof(string)), ("DipendenteID", typeof(int)), ("DaSegnalare", typeof(bool)));
            return ds;
        }

        /// <summary>Writes the notes: ID 0 adds a note, another ID changes (or adds) that note.</summary>
        public string Save(List<AppuntoClass> list)
        {
            DataSet ds = Leggi();
            DataTable t = ds.Tables["Appunto"];
            foreach (AppuntoClass item in list)
            {
                DataRow[] found = item.ID > 0 ? t.Select("ID = " + item.ID) : new DataRow[0];
                // A positive ID that is not found is added with that ID; ID 0 or less gets the
                // highest existing ID + 1, e.g. IDs 1, 2 and 5 give 6.
                DataRow row = found.Length > 0 ? found[0] : t.Rows.Add(item.ID > 0 ? item.ID : CodiceLibero(t, "ID"));
                // Stored with its time of day.
                row["DataSegnalazione"] = item.DataSegnalazione;
                row["Nota"] = item.Nota;
                row["DipendenteID"] = item.DipendenteID;
                row["DaSegnalare"] = item.DaSegnalare;
            }
            Scrivi(ds);
            return "OK";
        }
    }
}
