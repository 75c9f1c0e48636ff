/*
 * Works out a column's type and length in a SQL Server table by sending catalogue queries through
 * the usp_GenericSP procedure via GestioneDati. TipoCampo reads DATA_TYPE from sp_columns and
 * folds it into four DbType groups. Dimensione and DimensioneMAX call it first, then return either
 * a fixed size or the result of a length query. Each method opens its own connection from the
 * caller's connection string, so the connection passed in is only read for that string.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace FunzioniComuni.GestioneDB
{
    public class DefinizioneCampiSql
    {
        /// <summary>
        /// Shared helper that runs usp_GenericSP and hands back the reader on its result.
        /// </summary>
        private GestioneDati FunzioniDb;
        public DefinizioneCampiSql()
        {
            FunzioniDb = new GestioneDati();
        }

        /// <summary>
        /// Maps the DATA_TYPE value that sp_columns returns to a DbType. If no row comes back, nTipoDato
        /// stays 0, which matches no group, so the result is Object.
        /// </summary>
        public System.Data.DbType TipoCampo(ref System.Data.SqlClient.SqlConnection Conn, string Tabella, string Campo)

        {
            
            System.Data.DbType tmpDatoVariant = default;
            System.Data.SqlClient.SqlDataReader rstDati;
            
            double nTipoDato = default;

            // A separate connection leaves the caller's connection untouched; the reader lives on
            // it, and both are closed before the code is mapped.
            System.Data.SqlClient.SqlConnection CONN = new System.Data.SqlClient.SqlConnection();


            try
            {
                CONN.ConnectionString = Conn.ConnectionString;
                CONN.Open();
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                throw;
            }

            var ParametriSql = new List<ParametroSql>();
            var Parametro = new ParametroSql();

            Parametro.Nome = "@SqlCommand";
            // The names are embedded as SQL string literals, so each single quote is doubled: a
            // column named O'Neil is sent as 'O''Neil'.
            Parametro.Valore = "sp_columns @column_name = '" + Campo.Replace("'", "''") + "', @table_name = '" + Tabella.Replace("'", "''") + "'";
            ParametriSql.Add(Parametro);
            string strSP = "usp_GenericSP";
            rstDati = FunzioniDb.SP_RestituisciDataReader(CONN, ref strSP, ref ParametriSql);
            if (rstDati.Read())
            {
                nTipoDato = Conversions.ToDouble(rstDati["DATA_TYPE"]);
            }

            rstDati.Close();
            rstDati.Dispose();
            CONN.Close();
            CONN.Dispose();
            // Worked case: DATA_TYPE 4 falls in the third group and yields Double, 12 yields
            // String, -7 yields Boolean, and a code in none of the lists, such as 0, yields
            // Object.
            if (nTipoDato == -10d || nTipoDato == -9d || nTipoDato == -8d || nTipoDato == -1d || nTipoDato == 1d || nTipoDato == 10d || nTipoDato == 12d)
            {
                tmpDatoVariant = System.Data.DbType.String;
            }
            else if (nTipoDato == -2d || nTipoDato == 93d || nTipoDato == 11d)
            {
                tmpDatoVariant = System.Data.DbType.Date;
            }
            else if (nTipoDato == -5d || nTipoDato == -6d || nTipoDato == 4d || nTipoDato == 5d|| nTipoDato == 7d || nTipoDato == 8d)
            {
                tmpDatoVariant = System.Data.DbType.Double;
            }
            else if (nTipoDato == -7d)
            {
                tmpDatoVariant = System.Data.DbType.Boolean;
            }
            else
            {
                tmpDatoVariant = System.Data.DbType.Object;
            }

            return tmpDatoVariant;
        }

        /// <summary>
        /// Returns a size for the column: 50 for an empty table name without touching the database,
        /// 10 for date columns, otherwise the COL_LENGTH result, with 5000 when that comes back
        /// NULL or -1.
        /// </summary>
        public int Dimensione(ref System.Data.SqlClient.SqlConnection Conn, string Tabella, string Campo)

        {
            int DimensioneRet = default;
            if (Tabella.Length == 0)
            {
                DimensioneRet = 50;
            }
            else
            {
                System.Data.SqlClient.SqlConnection CONN = new System.Data.SqlClient.SqlConnection();
                System.Data.SqlClient.SqlDataReader rstDati;

                string strQuery;

                try
                {
                    CONN.ConnectionString = Conn.ConnectionString;
                    CONN.Open();
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    throw;
                }

                // TipoCampo opens its own connection from Conn, so CONN is unused on the date path
                // and is closed here before returning.
                switch (TipoCampo(ref Conn, Tabella, Campo))
                {
                    case System.Data.DbType.Date:
                        {
                            DimensioneRet = 10;
                            CONN.Close();
                            CONN.Dispose();
                            return DimensioneRet;
                        }

                    default:
                        {
                            // COL_LENGTH reports the declared length in bytes, so an nvarchar(50)
                            // column gives 100 and a varchar(50) column gives 50.
                            strQuery = "SELECT COL_LENGTH('" + Tabella.Replace("'", "''") + "','" + Campo.Replace("'", "''") + "') AS [Lunghezza]";
                            break;
                        }
                }

                var ParametriSql = new List<ParametroSql>();
                var Parametro = new ParametroSql();

                Parametro.Nome = "@SqlCommand";
                Parametro.Valore = strQuery;
                ParametriSql.Add(Parametro);
                string strSP = "usp_GenericSP";
                rstDati = FunzioniDb.SP_RestituisciDataReader(CONN, ref strSP, ref ParametriSql);
                rstDati.Read();
                // A NULL length, as for a name that matches no column, is turned into -1 so it
                // joins the -1 case below.
                if (rstDati["Lunghezza"] != System.DBNull.Value)
                {
                    DimensioneRet = Conversions.ToInteger(rstDati["Lunghezza"]);
                }
                else
                {
                    DimensioneRet = -1;
                }

                // -1 is what COL_LENGTH gives for max-length types, so both it and NULL end as
                // 5000.
                if (DimensioneRet == -1)
                {
                    DimensioneRet = 5000;
                }

                rstDati.Close();
                rstDati.Dispose();
                CONN.Close();
                CONN.Dispose();
            }

            return DimensioneRet;
        }




        /// <summary>
        /// For string columns, gives the longest length actually stored, measured over every row of
        /// the table. Dates get a fixed 10 and numbers a fixed 9, and other types use COL_LENGTH.
        /// </summary>
        public int DimensioneMAX(ref System.Data.SqlClient.SqlConnection Conn, string Tabella, string Campo)

        {
            int DimensioneMAXRet = default;
            System.Data.SqlClient.SqlConnection CONN = new System.Data.SqlClient.SqlConnection();
            System.Data.SqlClient.SqlDataReader rstDati = null;
            string strQuery;

            System.Data.DbType tipocampo;

            try
            {
                CONN.ConnectionString = Conn.ConnectionString;
                CONN.Open();
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                throw;
            }

            // CONN is passed only for its connection string; TipoCampo opens and closes another
            // connection of its own.
            tipocampo = TipoCampo(ref CONN, Tabella, Campo);

            switch (tipocampo)
            {
                case System.Data.DbType.Date:
                    {
                        DimensioneMAXRet = 10;
                        CONN.Close();
                        CONN.Dispose();
                        return DimensioneMAXRet;
                    }

                case System.Data.DbType.Double:
                    {
                        DimensioneMAXRet = 9;
                        CONN.Close();
                        CONN.Dispose();
                        return DimensioneMAXRet;
                    }

                default:
                    {
                        // This inner switch on the same value picks the query for the types the
                        // outer switch did not settle.
                        switch (tipocampo)
                        {
                            case System.Data.DbType.String:
                                {
                                    // Identifiers go in brackets with ] doubled. Casting to
                                    // nvarchar(max) lets LEN work on any text type, and LEN
                                    // ignores trailing spaces, so 'ab  ' counts as 2.
                                    strQuery = "SELECT MAX(Len(CAST([" + Campo.Replace("]", "]]") + "] AS nvarchar(max)))) AS [Lunghezza] FROM [" + Tabella.Replace("]", "]]") + "]";
                                    break;
                                }

                            default:
                                {
                                    strQuery = "SELECT COL_LENGTH('" + Tabella.Replace("'", "''") + "','" + Campo.Replace("'", "''") + "') AS [Lunghezza]";
                                    break;
                                }
                        }

                        break;
                    }
            }

            var ParametriSql = new List<ParametroSql>();
            var Parametro = new ParametroSql();

            Parametro.Nome = "@SqlCommand";
            Parametro.Valore = strQuery;
            ParametriSql.Add(Parametro);
            string strSP = "usp_GenericSP";
            // The finally block closes the reader and the connection even when the query or the
            // conversion throws.
            try
            {
                rstDati = FunzioniDb.SP_RestituisciDataReader(CONN, ref strSP, ref ParametriSql);
                rstDati.Read();
                if (rstDati["Lunghezza"] != System.DBNull.Value)
                {
                    DimensioneMAXRet = Conversions.ToInteger(rstDati["Lunghezza"]);
                }
                else
                {
                    // MAX is NULL when the table is empty or every value is NULL. The declared
                    // size from Dimensione is used then, which opens yet another connection.
                    DimensioneMAXRet = Dimensione(ref CONN, Tabella, Campo);
                }
            }
            finally
            {
                if (rstDati != null)
                {
                    rstDati.Close();
                    rstDati.Dispose();
                }
                CONN.Close();
                CONN.Dispose();
            }

            return DimensioneMAXRet;
        }
    }
}
