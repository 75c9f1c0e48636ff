using System;
using System.Collections.Generic;
using System.Data;

namespace Configurazioni
{
    public class CommessaClass
    {
        public int Codice { get; set; }
        public string Descrizione { get; set; } = string.Empty;
        /// <summary>Day the commessa was closed; DateTime.MinValue while open.</summary>
        public DateTime DataChiusura { get; set; }
    }

    /// <summary>The commesse (jobs), kept in Commesse.xml.</summary>
    public class Commesse : ArchivioXml
    {
        protected override string NomeFile => "Commesse.xml";

        protected override DataSet Schema()
        {
            var ds = new DataSet("Commesse");
            Tabella(ds, "Commessa", ("Codice", typeof(int)), ("Descrizione", typeof(string)), ("DataChiusura", typeof(DateTime)));
            return ds;
        }

        private static CommessaClass Commessa(DataRow r)
        {
            return new CommessaClass
            {
                Codice = (int)r["Codice"],
                Descrizione = Campo(r, "Descrizione", string.Empty),
                DataChiusura = Campo(r, "DataChiusura", DateTime.MinValue)
            };
        }

        /// <summary>
        /// The commesse that match the filter (a row filter, empty for all), in the order of the option
        /// CommesseOrdineVisualizza: only the open ones when soloAperte, only those open on apertaAl unless
        /// it is DateTime.MinValue, an empty one first when conRigaVuota, the code before the description when conCodice.
        /// </summary>
        public List<CommessaClass> Load(string filter, bool soloAperte, bool conRigaVuota, DateTime apertaAl, bool conCodice)
        {
            string ordine = string.Equals(ConfigurazioniSoftware.CurrentOptions.CommesseOrdineVisualizza, "codice", StringComparison.OrdinalIgnoreCase) ? "Codice" : "Descrizione";
            var list = new List<CommessaClass>();
            if (conRigaVuota)
                list.Add(new CommessaClass());
            foreach (DataRow r in Leggi().Tables["Commessa"].Select(filter, ordine))
            {
                CommessaClass item = Commessa(r);
                bool chiusa = item.DataChiusura != DateTime.MinValue;
                if (soloAperte && chiusa && item.DataChiusura.Date < DateTime.Today) continue;
                if (apertaAl != DateTime.MinValue && chiusa && item.DataChiusura.Date < apertaAl.Date) continue;
                if (conCodice)
                    item.Descrizione = item.Codice + " - " + item.Descrizione;
                list.Add(item);
            }
            return list;
        }

        /// <summary>The commessa with the code; an empty one (Codice 0) when there is none.</summary>
        public CommessaClass GetCommessa_ByCodice(int codice)
        {
            DataRow[] found = Leggi().Tables["Commessa"].Select("Codice = " + codice);
            return found.Length > 0 ? Commessa(found[0]) : new CommessaClass();
        }
    }
}
