/*
 * Defines the appointment records and the XML archive that stores them in two tables, Appuntamento
 * and AppuntamentoDipendente, joined on IDAppuntamento. Load reads the whole file through
 * ArchivioXml.Leggi and turns the rows in a range of months into AppuntamentoClass objects, each
 * with its employees. Save reads the file again, applies the list row by row and writes the whole
 * file back, so each call works on the current contents of the file.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Configurazioni
{
    public class AppuntamentoDipendenteClass
    {
        public int IDDipendente { get; set; }
        public bool HasRichiamo { get; set; }
        public string MotivoRichiamo { get; set; } = string.Empty;
    }

    public class AppuntamentoClass
    {
        public int ID { get; set; }
        public DateTime Data { get; set; }
        public int CommessaID { get; set; }
        public string OraDa { get; set; } = string.Empty;
        public string OraA { get; set; } = string.Empty;
        public string Promemoria { get; set; } = string.Empty;
        /// <summary>
        /// On Save, the employee rows stored for the appointment are replaced by this list.
        /// </summary>
        public List<AppuntamentoDipendenteClass> AppuntamentoDipendenti { get; set; } = new List<AppuntamentoDipendenteClass>();
        /// <summary>Set on a row to delete it on Save.</summary>
        public bool Elimina { get; set; }
    }

    /// <summary>A kind of calendar view (month, week, day) offered in a combo box.</summary>
    public class TipoVisualizzazioneClass
    {
        public System.Windows.Forms.Calendar.MonthView.MonthViewSelection ID { get; set; }
        public string Descrizione { get; set; } = string.Empty;
    }

    /// <summary>The appointments, kept in Appuntamenti.xml.</summary>
    public class Appuntamenti : ArchivioXml
    {
        protected override string NomeFile => "Appuntamenti.xml";

        protected override DataSet Schema()
        {
            var ds = new DataSet("Appuntamenti");
            // Save adds rows by position (t.Rows.Add with the ID alone, and the four employee
            // values in this order), so the column order here must match.
            Tabella(ds, "Appuntamento", ("ID", typeof(int)), ("Data", typeof(DateTime)), ("CommessaID", typeof(int)), ("OraDa", typeof(string)), ("OraA", typeof(string)), ("Promemoria", typeof(string)));
            Tabella(ds, "AppuntamentoDipendente", ("IDAppuntamento", typeof(int)), ("IDDipendente", typeof(int)), ("HasRichiamo", typeof(bool)), ("MotivoRichiamo", typeof(string)));
            return ds;
        }

        /// <summary>The appointments from the first day of fromMonth/fromYear to the last day of toMonth/toYear, by date and hour.</summary>
        public List<AppuntamentoClass> Load(int fromMonth, int fromYear, int toMonth, int toYear)
        {
            DataSet ds = Leggi();
            DateTime da = new DateTime(fromYear, fromMonth, 1);
            // The upper bound is exclusive: the first day of the month after toMonth. E.g.
            // fromMonth 11 and toMonth 1 of the next year give the first of November to the first
            // of February. Months outside 1-12 throw.
            DateTime a = new DateTime(toYear, toMonth, 1).AddMonths(1);
            var list = new List<AppuntamentoClass>();
            // All rows are sorted by Data, then by OraDa as text, which keeps time order for
            // two-digit "HH:mm" values; the date range is applied afterwards, so every call reads
            // the whole table.
            foreach (DataRow r in ds.Tables["Appuntamento"].Select(string.Empty, "Data, OraDa"))
            {
                var item = new AppuntamentoClass
                {
                    ID = (int)r["ID"],
                    Data = (DateTime)r["Data"],
                    CommessaID = Campo(r, "CommessaID", 0),
                    OraDa = Campo(r, "OraDa", string.Empty),
                    OraA = Campo(r, "OraA", string.Empty),
                    Promemoria = Campo(r, "Promemoria", string.Empty)
                };
                // Save stores only the date part, so the time of Data is midnight when compared
                // with the bounds.
                if (item.Data < da || item.Data >= a) continue;
                foreach (DataRow d in ds.Tables["AppuntamentoDipendente"].Select("IDAppuntamento = " + item.ID))
                {
                    item.AppuntamentoDipendenti.Add(new AppuntamentoDipendenteClass
                    {
                        IDDipendente = (int)d["IDDipendente"],
                        HasRichiamo = Campo(d, "HasRichiamo", false),
                        MotivoRichiamo = Campo(d, "MotivoRichiamo", string.Empty)
                    });
                }
                list.Add(item);
            }
            return list;
        }

        /// <summary>Writes the list: rows with ID 0 or less are added, the others changed, the Elimina ones deleted.</summary>
        public string Save(List<AppuntamentoClass> list)
        {
            DataSet ds = Leggi();
            DataTable t = ds.Tables["Appuntamento"];
            DataTable td = ds.Tables["AppuntamentoDipendente"];
            foreach (AppuntamentoClass item in list)
            {
                // An item with ID 0 or less matches no row and is treated as new.
                DataRow[] found = item.ID > 0 ? t.Select("ID = " + item.ID) : new DataRow[0];
                // The employee rows of an existing appointment are removed first, whether it is
                // deleted or rewritten from the list below.
                foreach (DataRow d in item.ID > 0 ? td.Select("IDAppuntamento = " + item.ID) : new DataRow[0])
                    d.Delete();
                // A new item (ID 0 or less) marked Elimina writes nothing.
                if (item.Elimina)
                {
                    foreach (DataRow r in found)
                        r.Delete();
                    continue;
                }
                // Reuses the found row; otherwise it adds one with the item's own ID if positive,
                // or with CodiceLibero's highest ID + 1 (IDs 3 and 7 give 8). The new ID is not
                // copied back into the item.
                DataRow row = found.Length > 0 ? found[0] : t.Rows.Add(item.ID > 0 ? item.ID : CodiceLibero(t, "ID"));
                // Only the date is stored; the time of day is dropped.
                row["Data"] = item.Data.Date;
                row["CommessaID"] = item.CommessaID;
                row["OraDa"] = item.OraDa;
                row["OraA"] = item.OraA;
                row["Promemoria"] = item.Promemoria;
                // A null employee list is treated as empty.
                foreach (AppuntamentoDipendenteClass d in item.AppuntamentoDipendenti ?? new List<AppuntamentoDipendenteClass>())
                    td.Rows.Add(row["ID"], d.IDDipendente, d.HasRichiamo, d.MotivoRichiamo);
            }
            // Rows deleted above are removed from the file; "OK" is returned after every write,
            // and a file error is thrown rather than returned.
            Scrivi(ds);
            return "OK";
        }
    }
}
