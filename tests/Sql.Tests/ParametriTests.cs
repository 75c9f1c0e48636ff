/*
 * Drives the Parametri settings form on a fresh ConfigurazioniSoftware folder against the server
 * the class fixture starts. It checks how choosing the SQL archive, saving with OK and aligning
 * the archive behave. Ui runs the form in its own STA message loop and calls the test steps once
 * the form is visible. Clicca presses a button and collects the texts of any message boxes, which
 * a timer on the same thread closes. Private controls are reached by reflection through Campo, so
 * renaming a field of the form breaks these tests.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Configurazioni;
using Opzioni;
using Xunit;

namespace Sql.Tests
{
    /// <summary>Parametri's SQL archive: the dialog is opened on a new data folder (trial started today).</summary>
    public class ParametriTests : IClassFixture<SqlServerFixture>, IDisposable
    {
        private readonly SqlServerFixture server;
        /// <summary>
        /// A unique folder per test class instance. xunit builds a new instance for each test, and
        /// Dispose deletes the folder.
        /// </summary>
        private readonly string cartella = Path.Combine(Path.GetTempPath(), "parametri" + Guid.NewGuid().ToString("N"));
        private readonly ConfigurazioniSoftware configurazioni;

        public ParametriTests(SqlServerFixture server)
        {
            this.server = server;
            configurazioni = new ConfigurazioniSoftware(cartella);
        }

        public void Dispose()
        {
            Directory.Delete(cartella, true);
        }

        /// <summary>Runs Parametri as the example program does, on a thread of its own, and, once it shows, runs the steps on it.</summary>
        private void Ui(Action<Parametri> passi)
        {
            // errore and eseguito are written on the UI thread and read only after Join, which
            // orders those reads after the writes.
            Exception errore = null;
            bool eseguito = false;
            var thread = new System.Threading.Thread(() =>
            {
                var form = new Parametri { ConfigurazioniSoftware = configurazioni };
                // A Windows Forms timer ticks on the thread that created it, so the steps run
                // inside the form's message loop. It polls every 50 ms until the form is visible.
                var timer = new Timer { Interval = 50 };
                timer.Tick += (s, e) =>
                {
                    if (!form.Visible)
                        return;
                    timer.Stop();
                    eseguito = true;
                    try { passi(form); }
                    catch (Exception ex) { errore = ex; }
                    // The steps may already have closed the form. Closing it here ends
                    // Application.Run so the thread can finish.
                    if (!form.IsDisposed)
                        form.Close();
                };
                timer.Start();
                try { Application.Run(form); }
                catch (Exception ex) { errore = errore ?? ex; }
                timer.Dispose();
                // If the form never became visible, the steps never ran, and this is reported as a
                // failure instead of a silent pass.
                if (!eseguito)
                    errore = errore ?? new InvalidOperationException("Parametri did not show");
            });
            // Forms and their message boxes need a single-threaded apartment.
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (errore != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(errore).Throw();
        }

        private static T Campo<T>(Parametri form, string nome)
        {
            // Reads a private instance field of the form by name. A wrong name makes GetField
            // return null and this line throw.
            return (T)typeof(Parametri).GetField(nome, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private static void ScegliSql(Parametri form, string connessione)
        {
            // Index 1 is the SQL entry, which the checks confirm through ConnessioneTipo becoming
            // 1. The last test shows that this entry is offered only during the trial.
            Campo<ComboBox>(form, "cmbConnessioneTipo").SelectedIndex = 1;
            Campo<TextBox>(form, "txtConnessioneString").Text = connessione;
        }

        /// <summary>Clicks the button and gives back the texts of the message boxes it shows, closing them.</summary>
        private static List<string> Clicca(Button button)
        {
            var messaggi = new List<string>();
            // The timer keeps ticking while the click handler waits in a modal message box,
            // because that box runs its own message loop on this thread. Each tick reads the box's
            // private text field and then closes the box.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    messaggi.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
                    f.Close();
                }
            };
            timer.Start();
            // as a click does: PerformClick would skip the buttons of the connection panel, which Parametri keeps hidden
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(button, new object[] { EventArgs.Empty });
            // Once OnClick returns, no box is still open, so the timer is dropped.
            timer.Dispose();
            return messaggi;
        }

        /// <summary>
        /// Reads the first column of every row as text over a separate connection, so the checks do
        /// not go through the form.
        /// </summary>
        private List<string> Leggi(string sql)
        {
            var valori = new List<string>();
            using (var conn = new SqlConnection(server.ConnectionString))
            {
                conn.Open();
                using (var r = new SqlCommand(sql, conn).ExecuteReader())
                    while (r.Read())
                        valori.Add(Convert.ToString(r[0]));
            }
            return valori;
        }

        [Fact]
        public void ChoosingSqlInstallsTheScripts_AligningCopiesUserQualificationsAndEmployees()
        {
            // Qualifications and employees are saved in the local archive before SQL is chosen.
            // The alignment must later copy them, along with the current user.
            var dipendenti = new Dipendenti { ConfigurazioniSoftware = configurazioni };
            dipendenti.QualificaSave(1, "Operaio");
            dipendenti.QualificaSave(2, "Impiegato");
            dipendenti.SaveOne(new DipendenteClass { Cognome = "Rossi", Nome = "Mario", DataNascita = new DateTime(1980, 5, 6), DataAssunzione = new DateTime(2010, 1, 1) });
            dipendenti.SaveOne(new DipendenteClass { Cognome = "Bianchi", Nome = "Anna", DataNascita = new DateTime(1990, 2, 3), DataAssunzione = new DateTime(2015, 3, 1) });
            configurazioni.CurrentUser.Cognome = "Verdi";
            configurazioni.CurrentUser.RagioneSociale = "Verdi srl";

            Ui(form =>
            {
                ScegliSql(form, server.ConnectionString);
                // OK with the SQL choice must show no message, save the connection type and
                // install the scripts. The employees table stays empty until alignment.
                Assert.Empty(Clicca(Campo<Button>(form, "btnOK")));
            });
            Assert.Equal(1, configurazioni.CurrentOptions.ConnessioneTipo);
            Assert.Equal(new[] { "usp_DipendenteSave", "usp_GenericSP" }, Leggi("SELECT ROUTINE_NAME FROM INFORMATION_SCHEMA.ROUTINES WHERE ROUTINE_NAME IN ('usp_GenericSP', 'usp_DipendenteSave') ORDER BY ROUTINE_NAME"));
            Assert.Empty(Leggi("SELECT Cognome FROM Dipendenti"));

            // A second Ui run opens a new form on the same configurations, now set to SQL, and
            // runs the alignment.
            Ui(form => Assert.Empty(Clicca(Campo<Button>(form, "btnAllineaArchivioSql"))));
            Assert.Equal(new[] { "Verdi srl" }, Leggi("SELECT RagioneSociale FROM Utenti"));
            Assert.Equal(new[] { "Operaio", "Impiegato" }, Leggi("SELECT Descrizione FROM Qualifiche ORDER BY Codice"));
            // Load now reads from SQL and returns the names in this order. The birth date survives
            // the copy.
            Assert.Equal(new[] { "Bianchi Anna", "Rossi Mario" }, dipendenti.Load("").Select(d => d.NomeCompleto));
            Assert.Equal(new DateTime(1980, 5, 6), dipendenti.Load("Cognome = 'Rossi'")[0].DataNascita);
        }

        [Fact]
        public void AligningWithAWrongConnectionStringShowsTheError()
        {
            List<string> messaggi = null;
            Ui(form =>
            {
                // Nothing listens on port 1, and the short timeout keeps the failure quick.
                ScegliSql(form, "Data Source=127.0.0.1,1;User ID=sa;Password=sa;Connect Timeout=3");
                messaggi = Clicca(Campo<Button>(form, "btnAllineaArchivioSql"));
            });
            // The connection error is shown in a message box that names the exception type; it is
            // not thrown out of the form.
            Assert.Contains("SqlException", messaggi.FirstOrDefault());
        }

        [Fact]
        public void AfterAFailedOkOrAlignmentTheConnectionStaysLocal()
        {
            var messaggi = new List<string>();
            Ui(form =>
            {
                ScegliSql(form, "Data Source=127.0.0.1,1;User ID=sa;Password=sa;Connect Timeout=3");
                // A failing OK shows the SqlException. A malformed string then makes the alignment
                // show an ArgumentException.
                messaggi.AddRange(Clicca(Campo<Button>(form, "btnOK")));
                ScegliSql(form, "not a connection string");
                messaggi.AddRange(Clicca(Campo<Button>(form, "btnAllineaArchivioSql")));
                // not saved with OK first: the archive's own connection string is still empty, and the alignment stops
                ScegliSql(form, server.ConnectionString);
                // This click may throw out of the handler, and reflection wraps that as
                // TargetInvocationException. What is checked is that the wait cursor has been
                // reset.
                try { Clicca(Campo<Button>(form, "btnAllineaArchivioSql")); }
                catch (TargetInvocationException) { }
                Assert.Equal(Cursors.Default, form.Cursor);
            });
            Assert.Equal(2, messaggi.Count);
            Assert.Contains("SqlException", messaggi[0]);
            Assert.Contains("ArgumentException", messaggi[1]);
            // Neither failed step saved anything, so the connection type stays 0 and the string
            // stays empty.
            Assert.Equal(0, configurazioni.CurrentOptions.ConnessioneTipo);
            Assert.Equal(string.Empty, configurazioni.CurrentOptions.ConnessioneString);
        }

        [Fact]
        public void SqlIsOfferedOnlyWhileTheTrialIsValid()
        {
            // A first start exactly GiorniValidita days ago already ends the trial, so the combo
            // keeps only its first entry.
            configurazioni.CurrentUser.DataPrimoAvvio = DateTime.Today.AddDays(-TrialClass.GiorniValidita);
            Ui(form => Assert.Single(Campo<ComboBox>(form, "cmbConnessioneTipo").Items));
        }
    }
}
