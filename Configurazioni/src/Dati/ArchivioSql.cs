using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using FunzioniComuni.GestioneDB;

namespace Configurazioni
{
    /// <summary>The SQL archive of the data managers (CurrentOptions.ConnessioneTipo 1): the procedures that
    /// CheckIntegrity installs from MainDirectory\Sql, called on CurrentOptions.ConnessioneString.</summary>
    internal static class ArchivioSql
    {
        public static bool Attivo(ConfigurazioniSoftware configurazioni)
        {
            return configurazioni.CurrentOptions.ConnessioneTipo == (int)ConnectionTypeClass.Sql;
        }

        private static List<ParametroSql> Parametri(object[] nomiValori)
        {
            var list = new List<ParametroSql>();
            for (int i = 0; i < nomiValori.Length; i += 2)
            {
                // SQL datetime starts in 1753: an empty date (MinValue) is kept as NULL
                object valore = nomiValori[i + 1] is DateTime d && d == DateTime.MinValue ? DBNull.Value : nomiValori[i + 1];
                list.Add(new ParametroSql { Nome = (string)nomiValori[i], Valore = valore });
            }
            return list;
        }

        /// <summary>Runs the procedure with the parameters (name, value, name, value...); "OK" or the error text.</summary>
        public static string Esegui(ConfigurazioniSoftware configurazioni, string sp, params object[] nomiValori)
        {
            var parametri = Parametri(nomiValori);
            using (var conn = new SqlConnection(configurazioni.CurrentOptions.ConnessioneString))
            {
                try
                {
                    conn.Open();
                }
                catch (SqlException ex)
                {
                    return ex.ToString();
                }
                return new GestioneDati().SP_Execute(conn, ref sp, ref parametri);
            }
        }

        /// <summary>The rows the procedure returns.</summary>
        public static DataTable Leggi(ConfigurazioniSoftware configurazioni, string sp)
        {
            var parametri = new List<ParametroSql>();
            var table = new DataTable();
            using (var conn = new SqlConnection(configurazioni.CurrentOptions.ConnessioneString))
            {
                conn.Open();
                new GestioneDati().SP_RestituisciDataAdapter(conn, ref sp, ref parametri).Fill(table);
            }
            return table;
        }
    }
}
