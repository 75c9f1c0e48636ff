/*
 * Keeps the employees and their qualifications either in a local XML archive, through the
 * ArchivioXml base (Schema, Leggi, Scrivi, CodiceLibero, Campo), or, when ArchivioSql reports it
 * active, through stored procedures. DipendenteClass is the in-memory record, and Dipendente
 * builds one from a data row, calling Campo with a default for each field. Reads pick their source
 * from the ConnectionTypeClass passed in or from the current options' ConnessioneTipo. Saves pick
 * theirs from ArchivioSql.Attivo instead. Saves return "OK" or the error text rather than
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Configurazioni
{
    public class DipendenteClass
    {
        public int Codice { get; set; }
        public string Cognome { get; set; } = string.Empty;
        public string Nome { get; set; } = string.Empty;
        public string Matricola { get; set; } = string.Empty;
        /// <summary>Name of the photo file in PercorsoFilesFoto.</summary>
        public string Foto { get; set; } = string.Empty;
        public DateTime DataNascita { get; set; }
        public DateTime DataAssunzione { get; set; }
        /// <summary>Last working day; DateTime.MinValue while employed.</summary>
        public DateTime DataLicenziamento { get; set; }

        /// <summary>
        /// Trim drops the joining space when a part is empty: Cognome "Rossi" with an empty Nome
        /// gives "Rossi".
        /// </summary>
        public string NomeCompleto => (Cognome + " " + Nome).Trim();

        /// <summary>Whether the employee is employed on the date.</summary>
        public bool IsAttivo(DateTime data)
        {
            // Only the date parts are compared, so the last working day still counts as active.
            // DataLicenziamento equal to DateTime.MinValue means the employee is still employed,
            // whatever the date.
            return DataAssunzione.Date <= data.Date && (DataLicenziamento == DateTime.MinValue || DataLicenziamento.Date >= data.Date);
        }
    }

    /// <summary>The employees and their qualifications, kept in Dipendenti.xml.</summary>
    public class Dipendenti : ArchivioXml
    {
        protected override string NomeFile => "Dipendenti.xml";

        protected override DataSet Schema()
        {
            var ds = new DataSet("Dipendenti");
            // Codice must stay the first column, because SaveOne adds new rows with
            // Rows.Add(codice), which fills the columns in order.
            Tabella(ds, "Dipendente", ("Codice", typeof(int)), ("Cognome", typeof(string)), ("Nome", typeof(string)), ("Matricola", typeof(string)), ("Foto", typeof(string)),
                ("DataNascita", typeof(DateTime)), ("DataAssunzione", typeof(DateTime)), ("DataLicenziamento", typeof(DateTime)));
            // Codice is first here as well, for the same Rows.Add(codice) call in QualificaSave.
            Tabella(ds, "Qualifica", ("Codice", typeof(int)), ("Descrizione", typeof(string)));
            return ds;
        }

        /// <summary>
        /// Codice is cast directly, so a row whose Codice is DBNull throws an InvalidCastException.
        /// The other fields fall back to their defaults.
        /// </summary>
        private static DipendenteClass Dipendente(DataRow r)
        {
            return new DipendenteClass
            {
                Codice = (int)r["Codice"],
                Cognome = Campo(r, "Cognome", string.Empty),
                Nome = Campo(r, "Nome", string.Empty),
                Matricola = Campo(r, "Matricola", string.Empty),
                Foto = Campo(r, "Foto", string.Empty),
                DataNascita = Campo(r, "DataNascita", DateTime.MinValue),
                DataAssunzione = Campo(r, "DataAssunzione", DateTime.MinValue),
                DataLicenziamento = Campo(r, "DataLicenziamento", DateTime.MinValue)
            };
        }

        private DataTable TabellaDipendenti(ConnectionTypeClass connectionType)
        {
            // On SQL this is the table returned by usp_DipendentiGet. Locally it is the Dipendente
            // table of the archive just read.
            return connectionType == ConnectionTypeClass.Sql ? ArchivioSql.Leggi(ConfigurazioniSoftware, "usp_DipendentiGet") : Leggi().Tables["Dipendente"];
        }

        /// <summary>The employees that match the filter (a row filter on the fields, empty for all), by surname and name.</summary>
        public List<DipendenteClass> Load(string filter)
        {
            // ConnessioneTipo 0 maps to Local and 1 to Sql. TabellaDipendenti tests only for Sql,
            // so any other value reads the local archive.
            return Load(filter, (ConnectionTypeClass)ConfigurazioniSoftware.CurrentOptions.ConnessioneTipo);
        }

        /// <summary>The employees of the local archive or of the SQL one.</summary>
        public List<DipendenteClass> Load(string filter, ConnectionTypeClass connectionType)
        {
            var list = new List<DipendenteClass>();
            // The filter uses DataTable.Select expression syntax, and an empty filter returns
            // every row. Rows are sorted by Cognome, then by Nome.
            foreach (DataRow r in TabellaDipendenti(connectionType).Select(filter, "Cognome, Nome"))
                list.Add(Dipendente(r));
            return list;
        }

        /// <summary>The employee with the code; an empty one (Codice 0) when there is none.</summary>
        public DipendenteClass GetDipendente_ByID(int id)
        {
            // Builds a filter such as "Codice = 5". If several rows match, the first one is
            // returned.
            DataRow[] found = TabellaDipendenti((ConnectionTypeClass)ConfigurazioniSoftware.CurrentOptions.ConnessioneTipo).Select("Codice = " + id);
            return found.Length > 0 ? Dipendente(found[0]) : new DipendenteClass();
        }

        /// <summary>Adds (Codice 0 or unknown) or changes the employee.</summary>
        public string SaveOne(DipendenteClass dipendente)
        {
            // Here the target is chosen by ArchivioSql.Attivo, not by a ConnectionTypeClass. On
            // SQL, the procedure alone decides between insert and update.
            if (ArchivioSql.Attivo(ConfigurazioniSoftware))
                return ArchivioSql.Esegui(ConfigurazioniSoftware, "usp_DipendenteSave", "@Codice", dipendente.Codice, "@Cognome", dipendente.Cognome, "@Nome", dipendente.Nome,
                    "@Matricola", dipendente.Matricola, "@Foto", dipendente.Foto, "@DataNascita", dipendente.DataNascita, "@DataAssunzione", dipendente.DataAssunzione,
                    "@DataLicenziamento", dipendente.DataLicenziamento);
            try
            {
                DataSet ds = Leggi();
                DataTable t = ds.Tables["Dipendente"];
                // Only a positive code is looked up. Zero or a negative code skips the search and
                // always creates a new row.
                DataRow[] found = dipendente.Codice > 0 ? t.Select("Codice = " + dipendente.Codice) : new DataRow[0];
                // The free code is written back into the caller's object, so after saving it holds
                // the code that was assigned.
                if (dipendente.Codice <= 0)
                    dipendente.Codice = CodiceLibero(t, "Codice");
                // A positive code that is not found is added with that same code. Rows.Add leaves
                // the other columns empty until the assignments below.
                DataRow row = found.Length > 0 ? found[0] : t.Rows.Add(dipendente.Codice);
                row["Cognome"] = dipendente.Cognome;
                row["Nome"] = dipendente.Nome;
                row["Matricola"] = dipendente.Matricola;
                row["Foto"] = dipendente.Foto;
                row["DataNascita"] = dipendente.DataNascita;
                row["DataAssunzione"] = dipendente.DataAssunzione;
                row["DataLicenziamento"] = dipendente.DataLicenziamento;
                // The whole data set, qualifications included, is written back.
                Scrivi(ds);
                return "OK";
            }
            catch (Exception ex)
            {
                // The caller's Codice may already have been changed by then, even though the write
                // failed.
                return ex.Message;
            }
        }

        /// <summary>The descriptions of the qualifications, by code.</summary>
        public List<string> GetQualifiche(ConnectionTypeClass connectionType)
        {
            var list = new List<string>();
            // The list is ordered by Codice but holds only the descriptions. With codes 1 and 3,
            // index 1 of the list holds the text of code 3.
            DataTable t = connectionType == ConnectionTypeClass.Sql ? ArchivioSql.Leggi(ConfigurazioniSoftware, "usp_QualificheGet") : Leggi().Tables["Qualifica"];
            foreach (DataRow r in t.Select(string.Empty, "Codice"))
                list.Add(Campo(r, "Descrizione", string.Empty));
            return list;
        }

        /// <summary>The first code not used by a qualification.</summary>
        public int QualificaGetCodiceLibero()
        {
            if (ArchivioSql.Attivo(ConfigurazioniSoftware))
                return Convert.ToInt32(ArchivioSql.Leggi(ConfigurazioniSoftware, "usp_QualificaGetCodiceLibero").Rows[0]["Codice"]);
            return CodiceLibero(Leggi().Tables["Qualifica"], "Codice");
        }

        /// <summary>Adds or changes the qualification with the code.</summary>
        public string QualificaSave(int codice, string descrizione)
        {
            if (ArchivioSql.Attivo(ConfigurazioniSoftware))
                return ArchivioSql.Esegui(ConfigurazioniSoftware, "usp_QualificaSave", "@Codice", codice, "@Descrizione", descrizione);
            try
            {
                DataSet ds = Leggi();
                DataTable t = ds.Tables["Qualifica"];
                DataRow[] found = t.Select("Codice = " + codice);
                // Unlike SaveOne, the code is used exactly as given, with no free-code lookup, so
                // 0 is stored as code 0.
                DataRow row = found.Length > 0 ? found[0] : t.Rows.Add(codice);
                row["Descrizione"] = descrizione;
                Scrivi(ds);
                return "OK";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
