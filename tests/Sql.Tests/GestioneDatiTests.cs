/*
 * Runs GestioneDati and DefinizioneCampiSql against the server that the class fixture starts, over
 * a connection each test opens itself. The tests cover four things: CheckIntegrity installing
 * procedures from a script folder, SP_Execute reporting success or the exception text, the reader
 * and adapter wrappers passing named parameters, and the column type and size queries. Procedures
 * are called by name with a list of ParametroSql built from alternating names and values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using FunzioniComuni.GestioneDB;
using Xunit;

namespace Sql.Tests
{
    /// <summary>
    /// All tests of the class share one fixture and so one server, which is why each test creates
    /// its tables and procedures under names of its own.
    /// </summary>
    public class GestioneDatiTests : IClassFixture<SqlServerFixture>
    {
        private readonly SqlServerFixture server;
        private readonly GestioneDati dati = new GestioneDati();

        public GestioneDatiTests(SqlServerFixture server)
        {
            this.server = server;
        }

        private SqlConnection Open()
        {
            var conn = new SqlConnection(server.ConnectionString);
            conn.Open();
            return conn;
        }

        /// <summary>
        /// Runs any SQL text and returns the first column of the first row. It is also used for DDL
        /// and inserts, where the result is ignored.
        /// </summary>
        private static object Scalar(SqlConnection conn, string sql)
        {
            using (var cmd = new SqlCommand(sql, conn))
                return cmd.ExecuteScalar();
        }

        /// <summary>
        /// Pairs the arguments as name, value, name, value. No arguments give an empty list, and an
        /// odd count fails on reading the last value.
        /// </summary>
        private static List<ParametroSql> Parametri(params object[] nomiValori)
        {
            var list = new List<ParametroSql>();
            for (int i = 0; i < nomiValori.Length; i += 2)
                list.Add(new ParametroSql { Nome = (string)nomiValori[i], Valore = nomiValori[i + 1] });
            return list;
        }

        /// <summary>
        /// Calls a procedure through SP_RestituisciDataReader and returns the first column of its
        /// first row, or null when no row comes back. The reader is disposed before returning.
        /// </summary>
        private object Esegui(SqlConnection conn, string sp, params object[] nomiValori)
        {
            var pars = Parametri(nomiValori);
            using (var r = dati.SP_RestituisciDataReader(conn, ref sp, ref pars))
                return r.Read() ? r[0] : null;
        }

        [Fact]
        public void CheckIntegrity_CreatesProceduresThenAltersThemAndRunsTheTablesOnes()
        {
            // A fresh folder ending with a separator, because the subpaths below and the string
            // passed to CheckIntegrity are built by plain concatenation.
            string dir = Path.Combine(Path.GetTempPath(), "sqlscripts" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir + "Tables");
            Directory.CreateDirectory(dir + "Stored");
            // Each script holds only a procedure's parameters and body, and the checks expect the
            // procedure to take the file's name. The Tables script inserts one row each time it
            // runs, so the row count shows how often CheckIntegrity ran it.
            File.WriteAllText(dir + "Tables/usp_ContaEsecuzioni.sql", "AS\nINSERT INTO Esecuzioni (n) VALUES (1)");
            File.WriteAllText(dir + "Stored/usp_Somma.sql", "@a int\nAS\nSELECT @a + 1 AS r");
            using (var conn = Open())
            {
                Scalar(conn, "CREATE TABLE Esecuzioni (n int)");
                // The first run must create usp_Somma and run the Tables script once.
                dati.CheckIntegrity(conn, ref dir);
                Assert.Equal(1, Convert.ToInt32(Scalar(conn, "SELECT COUNT(*) FROM INFORMATION_SCHEMA.ROUTINES WHERE ROUTINE_NAME = 'usp_Somma'")));
                Assert.Equal(2, Convert.ToInt32(Esegui(conn, "usp_Somma", "@a", 1)));
                Assert.Equal(1, Convert.ToInt32(Scalar(conn, "SELECT COUNT(*) FROM Esecuzioni")));

                // A changed body plus a second run must replace the existing procedure, giving 11
                // instead of 2. The Tables script runs again, taking the count to 2.
                File.WriteAllText(dir + "Stored/usp_Somma.sql", "@a int\nAS\nSELECT @a + 10 AS r");
                dati.CheckIntegrity(conn, ref dir);
                Assert.Equal(11, Convert.ToInt32(Esegui(conn, "usp_Somma", "@a", 1)));
                Assert.Equal(2, Convert.ToInt32(Scalar(conn, "SELECT COUNT(*) FROM Esecuzioni")));
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void SP_Execute_ReturnsOkOrTheErrorText()
        {
            using (var conn = Open())
            {
                Scalar(conn, "CREATE TABLE Valori (x nvarchar(10))");
                Scalar(conn, "CREATE PROCEDURE usp_Inserisci\n@x nvarchar(10)\nAS\nINSERT INTO Valori (x) VALUES (@x)");
                // usp_Rotta can be created although its table does not exist, so it fails only
                // when executed.
                Scalar(conn, "CREATE PROCEDURE usp_Rotta\nAS\nINSERT INTO TabellaMancante (x) VALUES (1)");
                string sp = "usp_Inserisci";
                var pars = Parametri("@x", "uno");
                Assert.Equal("OK", dati.SP_Execute(conn, ref sp, ref pars));
                Assert.Equal("uno", Scalar(conn, "SELECT x FROM Valori"));

                sp = "usp_Rotta";
                pars = Parametri();
                // On failure SP_Execute returns the exception text, starting with its type name,
                // instead of throwing. On success it returns OK.
                string esito = dati.SP_Execute(conn, ref sp, ref pars);
                Assert.StartsWith("System.Data.SqlClient.SqlException", esito);
                Assert.Contains("TabellaMancante", esito);
            }
        }

        [Fact]
        public void SP_RestituisciDataReaderAndDataAdapter_PassTheParameters()
        {
            using (var conn = Open())
            {
                Scalar(conn, "CREATE TABLE Numeri (n int, nome nvarchar(20))");
                Scalar(conn, "INSERT INTO Numeri VALUES (1, 'uno'); INSERT INTO Numeri VALUES (2, 'due'); INSERT INTO Numeri VALUES (3, 'tre')");
                Scalar(conn, "CREATE PROCEDURE usp_NumeriDa\n@min int, @max int\nAS\nSELECT n, nome FROM Numeri WHERE n >= @min AND n <= @max ORDER BY n");
                string sp = "usp_NumeriDa";
                // Parameters are matched by name. With 2 and 3, only due and tre fall in range, in
                // order of n.
                var pars = Parametri("@min", 2, "@max", 3);
                var nomi = new List<string>();
                using (var r = dati.SP_RestituisciDataReader(conn, ref sp, ref pars))
                    while (r.Read())
                        nomi.Add((string)r["nome"]);
                Assert.Equal(new[] { "due", "tre" }, nomi);

                pars = Parametri("@min", 1, "@max", 2);
                var table = new DataTable();
                // The adapter comes back unfilled. Filling it with 1 and 2 gives uno and then 2 in
                // the second row.
                dati.SP_RestituisciDataAdapter(conn, ref sp, ref pars).Fill(table);
                Assert.Equal(2, table.Rows.Count);
                Assert.Equal("uno", table.Rows[0]["nome"]);
                Assert.Equal(2, Convert.ToInt32(table.Rows[1]["n"]));
            }
        }

        [Fact]
        public void DefinizioneCampiSql_TypesAndSizesThroughTheShippedGenericProcedure()
        {
            // The Files/Sql folder copied next to the tests holds the scripts the field queries
            // need. CheckIntegrity installs them before any table is created.
            string sql = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Files", "Sql") + Path.DirectorySeparatorChar;
            var campi = new DefinizioneCampiSql();
            using (var conn = Open())
            {
                dati.CheckIntegrity(conn, ref sql);
                Scalar(conn, "CREATE TABLE Campi (t varchar(30), d datetime, n int, b bit, w nvarchar(20), nt ntext, tx text, im image)");
                Scalar(conn, "INSERT INTO Campi (t) VALUES ('abc'); INSERT INTO Campi (t) VALUES ('abcdefg   ')");
                Scalar(conn, "INSERT INTO Campi (w, nt, tx) VALUES ('abcde', 'abcdefghijkl', 'abcdefghi')");
                Scalar(conn, "CREATE TABLE Vuota (t varchar(30))");
                // The field methods take the connection by ref, so a local variable is passed.
                var c = conn;

                // Expected mapping: varchar, nvarchar and ntext give String, datetime gives Date,
                // int gives Double and bit gives Boolean. Both image and an unknown column give
                // Object.
                Assert.Equal(DbType.String, campi.TipoCampo(ref c, "Campi", "t"));
                Assert.Equal(DbType.Date, campi.TipoCampo(ref c, "Campi", "d"));
                Assert.Equal(DbType.Double, campi.TipoCampo(ref c, "Campi", "n"));
                Assert.Equal(DbType.Boolean, campi.TipoCampo(ref c, "Campi", "b"));
                Assert.Equal(DbType.Object, campi.TipoCampo(ref c, "Campi", "nessuno"));
                Assert.Equal(DbType.String, campi.TipoCampo(ref c, "Campi", "w"));
                Assert.Equal(DbType.String, campi.TipoCampo(ref c, "Campi", "nt"));
                Assert.Equal(DbType.Object, campi.TipoCampo(ref c, "Campi", "im"));

                // An empty table name still returns a size, 50, instead of failing. datetime
                // counts as 10 and nvarchar(20) as 40. An unknown column falls back to 5000.
                Assert.Equal(50, campi.Dimensione(ref c, "", "t"));
                Assert.Equal(10, campi.Dimensione(ref c, "Campi", "d"));
                Assert.Equal(40, campi.Dimensione(ref c, "Campi", "w"));
                Assert.Equal(5000, campi.Dimensione(ref c, "Campi", "nessuno"));

                // The longest stored value is measured: 'abcdefg   ' counts as 7, so trailing
                // spaces are not counted. Columns holding only nulls give 10 and 9, and an empty
                // table falls back to the declared 30. ntext and text give their value lengths 12
                // and 9, and image gives 16.
                Assert.Equal(7, campi.DimensioneMAX(ref c, "Campi", "t"));
                Assert.Equal(10, campi.DimensioneMAX(ref c, "Campi", "d"));
                Assert.Equal(9, campi.DimensioneMAX(ref c, "Campi", "n"));
                Assert.Equal(30, campi.DimensioneMAX(ref c, "Vuota", "t"));
                Assert.Equal(5, campi.DimensioneMAX(ref c, "Campi", "w"));
                Assert.Equal(12, campi.DimensioneMAX(ref c, "Campi", "nt"));
                Assert.Equal(9, campi.DimensioneMAX(ref c, "Campi", "tx"));
                Assert.Equal(16, campi.DimensioneMAX(ref c, "Campi", "im"));
            }
        }
    }
}
