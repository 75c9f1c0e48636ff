/*
 * Exercises the day list that opens when a day in the calendar is double-clicked. Rows are read
 * from the grid's cells, and actions come from simulated clicks on its button columns. The list,
 * the editor it opens and the calendar behind it therefore run as they would for a user. The first
 * test saves from the calendar and then reloads the month from the files to check what was stored.
 * The second opens the list itself in the employee view.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Configurazioni;
using Xunit;

namespace Calendario.Tests
{
    public class SelezioneAppuntamentoTests
    {
        /// <summary>
        /// Each row becomes column 2 plus column 4. That is the hour and the employee in the
        /// commessa view, or the hour and the commessa description in the employee view.
        /// </summary>
        private static string[] Righe(SelezioneAppuntamento f)
        {
            MyDataGrid grid = Ui.Get<MyDataGrid>(f, "gridAppuntamenti");
            return Enumerable.Range(0, grid.RowCount).Select(i => grid[2, i].Value + " " + grid[4, i].Value).ToArray();
        }

        /// <summary>
        /// Calls the grid's protected OnCellClick, which raises CellClick as a real click would.
        /// Column 6 opens a row in the editor, and column 7 asks to delete it.
        /// </summary>
        private static void Pulsante(SelezioneAppuntamento f, int colonna, int riga) =>
            Ui.Call(Ui.Get<MyDataGrid>(f, "gridAppuntamenti"), "OnCellClick", new DataGridViewCellEventArgs(colonna, riga));

        [Fact]
        public void ListsTheDayByHourAndOpensAddsAndDeletes()
        {
            ConfigurazioniSoftware cfg = VisualizzaTests.Dati();
            var script = new Script()
                .On<Visualizza>(f => VisualizzaTests.DoppioClic(f, VisualizzaTests.Giorno))
                .On<SelezioneAppuntamento>(f =>
                {
                    // Rows come sorted by hour even though Dati saved the 11:00 appointment first.
                    // The commessa 2 appointment of the same day is left out.
                    Assert.Equal(new[] { "09:00 Rossi", "11:00 Bianchi" }, Righe(f));
                    // Opens row 1, the 11:00 appointment, so the editor must start on that hour.
                    Pulsante(f, 6, 1);
                })
                .On<GestioneAppuntamento>(f =>
                {
                    Assert.Equal("11:00", Ui.Get<MyComboBox>(f, "cmbOreDa").SelectedValue);
                    Ui.Get<MyButton>(f, "btnAnnulla").PerformClick();
                })
                .On<SelezioneAppuntamento>(f => Ui.Get<MyButton>(f, "btnVisitaNew").PerformClick())
                .On<GestioneAppuntamento>(f =>
                {
                    Assert.True(f.Appuntamento.ID <= 0);
                    Ui.Get<MyComboBox>(f, "cmbOreDa").SelectedValue = "15:00";
                    MyComboBox oreA = Ui.Get<MyComboBox>(f, "cmbOreA");
                    // The last end hour offered is 23:30.
                    oreA.SelectedIndex = oreA.Items.Count - 1;
                    Assert.Equal("23:30", oreA.SelectedValue);
                    // The employee is added straight to the grid's backing table: employee 2, no
                    // recall, empty reason.
                    Ui.Get<System.Data.DataTable>(f, "dtDipendenti").Rows.Add(2, false, string.Empty);
                    Ui.Get<MyButton>(f, "btnOK").PerformClick();
                })
                .On<SelezioneAppuntamento>(f =>
                {
                    Assert.Equal(new[] { "09:00 Rossi", "11:00 Bianchi", "15:00 Bianchi" }, Righe(f));
                    // The first delete is answered No and must leave all three rows. The second,
                    // answered Yes, removes the 09:00 row.
                    Pulsante(f, 7, 0);
                })
                .Answer("No")
                .On<SelezioneAppuntamento>(f =>
                {
                    Assert.Equal(3, Righe(f).Length);
                    Pulsante(f, 7, 0);
                })
                .Answer("Yes")
                .On<SelezioneAppuntamento>(f =>
                {
                    Assert.Equal(new[] { "11:00 Bianchi", "15:00 Bianchi" }, Righe(f));
                    Assert.True(f.bModifica);
                    Ui.Get<MyButton>(f, "btnAnnulla").PerformClick();
                })
                .On<Visualizza>(f =>
                {
                    // The new item must reach the calendar with its hours intact before SALVA
                    // writes it.
                    Assert.Contains(VisualizzaTests.Calendario(f).Items, i => i.StartDate.Hour == 15 && i.EndDate.TimeOfDay == new TimeSpan(23, 30, 0));
                    Ui.Toolbar(f, "SALVA");
                    f.Close();
                });
            script.Run(() => VisualizzaTests.Apri(cfg));

            // The month is reloaded from the files, so the next-month appointment of Dati is
            // absent. The deleted 09:00 row of commessa 1 is gone, and the new 15:00 row follows
            // the older ones.
            var salvati = new Appuntamenti { ConfigurazioniSoftware = cfg }.Load(VisualizzaTests.Mese.Month, VisualizzaTests.Mese.Year, VisualizzaTests.Mese.Month, VisualizzaTests.Mese.Year);
            Assert.Equal(new[] { "09:00 2", "11:00 1", "15:00 1", "08:00 1" }, salvati.Select(a => a.OraDa + " " + a.CommessaID));
            // The new appointment is expected with ID 6, after the five saved by Dati.
            Assert.Equal(6, salvati[2].ID);
        }

        [Fact]
        public void EmployeeViewListsTheCommessaOfTheSavedAppointment()
        {
            ConfigurazioniSoftware cfg = VisualizzaTests.Dati();
            // The list is opened from inside the calendar step, shares its dtAppuntamentiComplete
            // table and is filtered to commessa 2. ShowDialog blocks this step, which works
            // because Script posts its actions.
            new Script()
                .On<Visualizza>(f => new SelezioneAppuntamento { ConfigurazioniSoftware = cfg, TipoVisualizzazione = "Dipendente", Filter = "CommessaID = 2", DataConsiderataDa = VisualizzaTests.Giorno,
                    DataConsiderataA = VisualizzaTests.Giorno, dtAppuntamentiComplete = Ui.Get<System.Data.DataTable>(f, "dtAppuntamentiComplete") }.ShowDialog())
                .On<SelezioneAppuntamento>(f => Ui.Get<MyButton>(f, "btnVisitaNew").PerformClick())
                .On<GestioneAppuntamento>(f =>
                {
                    Ui.Get<MyComboBox>(f, "cmbOreDa").SelectedValue = "15:00";
                    Ui.Get<MyComboBox>(f, "cmbOreA").SelectedValue = "16:00";
                    Ui.Get<MyComboBox>(f, "cmbCommessaCliente").SelectedValue = 2;
                    Ui.Get<MyButton>(f, "btnOK").PerformClick();
                })
                .On<SelezioneAppuntamento>(f =>
                {
                    // In this view column 4 shows the commessa description.
                    Assert.Contains("15:00 Cantiere Due", Righe(f));
                    f.Close();
                })
                .On<Visualizza>(f => f.Close())
                .Run(() => VisualizzaTests.Apri(cfg));
        }
    }
}
