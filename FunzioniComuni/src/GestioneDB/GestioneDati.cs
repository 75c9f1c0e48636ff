/*
 * Runs SQL Server stored procedures over a connection the caller supplies, and deploys procedure
 * scripts from disk. The three SP_ methods follow one pattern: each ParametroSql in the list
 * becomes a command parameter by name and value, and the command runs as a stored procedure. They
 * differ only in what they hand back. CheckIntegrity creates or updates procedures from script
 * files and runs those from the Tables folder. None of the methods opens or closes the connection.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace FunzioniComuni.GestioneDB
{
    public class GestioneDati
    {

        public GestioneDati()
        {
        }

        /// <summary>
        /// Reads every file in the Tables folder, then every file in the Stored folder, under
        /// SqlPath. The folder name is appended with no separator, so SqlPath must end with one.
        /// Each file name minus its extension is the procedure name, and the file must hold what
        /// follows 'PROCEDURE name' in the statement.
        /// </summary>
        public void CheckIntegrity(System.Data.SqlClient.SqlConnection cnArchivio, ref string SqlPath)

        {
            List<string> lista = new List<string>();
            lista.Add("Tables");
            lista.Add("Stored");
            foreach (var sCartella in lista)
            {

                string[] Files = System.IO.Directory.GetFiles(SqlPath + sCartella);
                foreach (var sFile in Files)
                {
                    System.IO.FileInfo File = new System.IO.FileInfo(sFile);
                    string NomeStoredProcedure = File.Name.Substring(0, File.Name.Length - File.Extension.Length);
                    System.Data.SqlClient.SqlCommand cmdArchivio = new System.Data.SqlClient.SqlCommand();


                    cmdArchivio.CommandText = "SELECT COUNT(*) FROM INFORMATION_SCHEMA.ROUTINES WHERE ROUTINE_NAME = @NomeRoutine";
                    cmdArchivio.Parameters.AddWithValue("@NomeRoutine", NomeStoredProcedure);
                    cmdArchivio.CommandType = System.Data.CommandType.Text;
                    cmdArchivio.Connection = cnArchivio;
                    string strContenuto = string.Empty;
                    try
                    {
                        // If no routine has that name the statement starts with CREATE, otherwise
                        // with ALTER; if the count query fails, the prefix stays empty.
                        if (Conversions.ToInteger(cmdArchivio.ExecuteScalar()) == 0)
                        {
                            strContenuto += "CREATE";
                        }
                        else
                        {
                            strContenuto += "ALTER";
                        }
                    }
                    catch (System.Data.SqlClient.SqlException ex)
                    {
                    }
                    cmdArchivio.Parameters.Clear();

                    // Example: file Stored\Foo.sql for an existing routine becomes 'ALTER
                    // PROCEDURE Foo', a newline, then the file text.
                    strContenuto += " PROCEDURE " + NomeStoredProcedure + System.Environment.NewLine;
                    strContenuto += System.IO.File.ReadAllText(sFile);
                    cmdArchivio.CommandText = strContenuto;
                    cmdArchivio.CommandType = System.Data.CommandType.Text;
                    cmdArchivio.Connection = cnArchivio;
                    try
                    {
                        cmdArchivio.ExecuteNonQuery();
                    }
                    catch (System.Data.SqlClient.SqlException ex)
                    {
                        // A failing script stops the whole run, while files already processed stay
                        // applied.
                        throw;
                    }

                    // Procedures from the Tables folder are run once right after deployment, with
                    // no parameters, and their errors are ignored.
                    if (Operators.CompareString(sCartella.ToLower(), "tables", false) == 0)
                    {
                        cmdArchivio.CommandText = NomeStoredProcedure;
                        cmdArchivio.CommandType = System.Data.CommandType.StoredProcedure;
                        cmdArchivio.Connection = cnArchivio;
                        try
                        {
                            cmdArchivio.ExecuteNonQuery();
                        }
                        catch (System.Data.SqlClient.SqlException ex)
                        {
                        }
                    }
                    cmdArchivio.Dispose();
                    cmdArchivio = null;
                }
            }

        }

        /// <summary>
        /// Returns an open reader on the procedure's result. The caller must read and close it
        /// before sending another command on the same connection, unless that connection allows
        /// multiple active result sets.
        /// </summary>
        public System.Data.SqlClient.SqlDataReader SP_RestituisciDataReader(System.Data.SqlClient.SqlConnection cnArchivio, ref string strSP, ref List<ParametroSql> ParametriSql)
        {
            System.Data.SqlClient.SqlCommand cmdArchivio = new System.Data.SqlClient.SqlCommand();

            foreach (var Parametro in ParametriSql)
                cmdArchivio.Parameters.AddWithValue(Parametro.Nome, RuntimeHelpers.GetObjectValue(Parametro.Valore));
            cmdArchivio.CommandText = strSP;
            cmdArchivio.CommandType = System.Data.CommandType.StoredProcedure;
            cmdArchivio.Connection = cnArchivio;
            return cmdArchivio.ExecuteReader(System.Data.CommandBehavior.Default);
        }

        /// <summary>
        /// Nothing runs here; the adapter executes its SelectCommand when the caller fills a
        /// DataSet or table, and opens and closes the connection itself if it is closed.
        /// </summary>
        public System.Data.SqlClient.SqlDataAdapter SP_RestituisciDataAdapter(System.Data.SqlClient.SqlConnection cnArchivio, ref string strSP, ref List<ParametroSql> ParametriSql)
        {
            System.Data.SqlClient.SqlDataAdapter adpArchivio = new System.Data.SqlClient.SqlDataAdapter();
            System.Data.SqlClient.SqlCommand cmdArchivio = new System.Data.SqlClient.SqlCommand();

            foreach (var Parametro in ParametriSql)
                cmdArchivio.Parameters.AddWithValue(Parametro.Nome, RuntimeHelpers.GetObjectValue(Parametro.Valore));
            cmdArchivio.CommandText = strSP;
            cmdArchivio.CommandType = System.Data.CommandType.StoredProcedure;
            cmdArchivio.Connection = cnArchivio;
            adpArchivio.SelectCommand = cmdArchivio;
            return adpArchivio;

        }

        /// <summary>
        /// Returns "OK" on success or the full text of a SqlException on failure; other exception
        /// types still propagate to the caller.
        /// </summary>
        public string SP_Execute(System.Data.SqlClient.SqlConnection cnArchivio, ref string strSP, ref List<ParametroSql> ParametriSql)
        {
            var strEsito = "OK";
            System.Data.SqlClient.SqlCommand cmdArchivio = new System.Data.SqlClient.SqlCommand();

            foreach (var Parametro in ParametriSql)
                cmdArchivio.Parameters.AddWithValue(Parametro.Nome, RuntimeHelpers.GetObjectValue(Parametro.Valore));
            cmdArchivio.CommandText = strSP;
            cmdArchivio.CommandType = System.Data.CommandType.StoredProcedure;
            cmdArchivio.Connection = cnArchivio;
            try
            {
                cmdArchivio.ExecuteNonQuery();
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                strEsito = ex.ToString();

            }
            cmdArchivio.Dispose();
            cmdArchivio = null;
            return strEsito;
        }

    }
}
