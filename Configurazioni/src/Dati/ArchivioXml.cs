/*
 * Base for the data managers that keep a DataSet in an XML file. A subclass gives the file name
 * and an empty schema; Leggi fills that schema from the file, and Scrivi overwrites the file with
 * the changed DataSet. ConfigurazioniSoftware must be set before any read or write, since the path
 * is built from its PercorsoFilesDB.
 */
using System;
using System.Data;
using System.IO;

namespace Configurazioni
{
    /// <summary>Base of the data managers whose data is kept as an XML file in PercorsoFilesDB.</summary>
    public abstract class ArchivioXml
    {
        public ConfigurazioniSoftware ConfigurazioniSoftware { get; set; }

        /// <summary>Name of the data file in PercorsoFilesDB.</summary>
        protected abstract string NomeFile { get; }

        /// <summary>The tables of the file, with their columns.</summary>
        protected abstract DataSet Schema();

        /// <summary>
        /// PercorsoFilesDB already ends with the separator, so the name is simply appended.
        /// </summary>
        private string Percorso => ConfigurazioniSoftware.PercorsoFilesDB + NomeFile;

        protected DataSet Leggi()
        {
            DataSet ds = Schema();
            // With no file, the tables come back empty.
            if (File.Exists(Percorso))
            {
                using (var file = File.OpenRead(Percorso))
                    ds.ReadXml(file, XmlReadMode.IgnoreSchema);
            }
            return ds;
        }

        protected void Scrivi(DataSet ds)
        {
            // AcceptChanges removes the rows marked Deleted, so they are not written; File.Create
            // replaces the whole file.
            ds.AcceptChanges();
            using (var file = File.Create(Percorso))
                ds.WriteXml(file);
        }

        protected static DataTable Tabella(DataSet ds, string nome, params (string Nome, Type Tipo)[] colonne)
        {
            DataTable t = ds.Tables.Add(nome);
            foreach (var c in colonne)
                t.Columns.Add(c.Nome, c.Tipo);
            return t;
        }

        /// <summary>
        /// Deleted rows are skipped because their values cannot be read, and null values are
        /// skipped too; an empty table gives 1.
        /// </summary>
        protected static int CodiceLibero(DataTable t, string colonna)
        {
            int max = 0;
            foreach (DataRow r in t.Rows)
                if (r.RowState != DataRowState.Deleted && r[colonna] != DBNull.Value)
                    max = Math.Max(max, (int)r[colonna]);
            return max + 1;
        }

        protected static T Campo<T>(DataRow r, string colonna, T vuoto = default)
        {
            // DBNull gives vuoto; any other value is unboxed, so T must match the column's type
            // exactly, e.g. int for an int column.
            return r[colonna] == DBNull.Value ? vuoto : (T)r[colonna];
        }
    }
}
