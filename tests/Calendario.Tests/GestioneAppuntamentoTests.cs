/*
 * Drives the appointment editor through Script and checks what it stores on OK. Each test queues
 * one action for each time the editor appears. A first OK with invalid input raises a message box,
 * which is answered. The editor then stays open and unsaved, and the next step fills it in and
 * confirms it. The assertions run after Run returns, on the values left in the dialog's
 * Appuntamento.
 */
using System;
using System.Windows.Forms;
using System.Linq;
using Configurazioni;
using Xunit;

namespace Calendario.Tests
{
    public class GestioneAppuntamentoTests
    {
        private static readonly DateTime Giorno = new DateTime(2026, 12, 10);

        /// <summary>
        /// Every dialog starts on a new appointment (ID -1) of the fixed day, already tied to
        /// commessa 1. A test that needs no commessa overwrites CommessaID before the dialog is
        /// shown.
        /// </summary>
        private static GestioneAppuntamento Apri(ConfigurazioniSoftware cfg, string vista) => new GestioneAppuntamento
        {
            ConfigurazioniSoftware = cfg,
            TipoVisualizzazione = vista,
            Appuntamento = new AppuntamentoClass { ID = -1, Data = Giorno, CommessaID = 1 }
        };

        [Fact]
        public void CommessaViewChecksTheHoursAndKeepsTheEmployees()
        {
            ConfigurazioniSoftware cfg = Ui.Dati();
            GestioneAppuntamento dialog = null;
            var script = new Script().On<GestioneAppuntamento>(f =>
            {
                dialog = f;
                // The employee column offers only two names, sorted. The third employee of
                // Ui.Dati, the one with a leaving date, is left out.
                var offerti = Ui.Get<MyDataGridTextColumn>(f, "gridDipendenti_colDipendente").ValueItems.Values.Select(v => v.DisplayValue.ToString()).ToList();
                Assert.Equal(new[] { "Bianchi Anna", "Rossi Mario" }, offerti);
                // Equal start and end hours are refused. The OK below must raise a message box and
                // leave HasSaved false.
                Ui.Get<MyComboBox>(f, "cmbOreDa").SelectedValue = "10:00";
                Ui.Get<MyComboBox>(f, "cmbOreA").SelectedValue = "10:00";
                Ui.Get<MyButton>(f, "btnOK").PerformClick();
            }).Answer("OK").On<GestioneAppuntamento>(f =>
            {
                Assert.False(f.HasSaved);
                Ui.Get<MyComboBox>(f, "cmbOreA").SelectedValue = "11:30";
                Ui.Get<MyTextBox>(f, "txtPromemoria").Text = "Portare i disegni";
                var grid = Ui.Get<MyDataGrid>(f, "gridDipendenti");
                // Edits row 0 of the employee grid. Column 0 picks the second entry of its combo
                // and column 2 gets the recall reason. Column 1 is a check cell and is set
                // straight on the cell.
                Ui.Cella(grid, 0, c => ((ComboBox)c).SelectedIndex = 1);
                Ui.Cella(grid, 2, c => c.Text = "Verifica impianto");
                grid[1, 0].Value = true;
                Ui.Get<MyButton>(f, "btnOK").PerformClick();
            });
            script.Run(() => Apri(cfg, "Commessa"));

            // Only the equal-hours refusal shows a message; the second OK goes through.
            Assert.Single(script.MessageBoxes);
            Assert.True(dialog.HasSaved);
            AppuntamentoClass app = dialog.Appuntamento;
            // ID stays -1, so the dialog keeps the appointment unsaved instead of giving it an ID.
            // The whole expected state is compared as one tuple.
            Assert.Equal((-1, Giorno, "10:00", "11:30", "Portare i disegni", 1), (app.ID, app.Data, app.OraDa, app.OraA, app.Promemoria, app.CommessaID));
            AppuntamentoDipendenteClass dip = Assert.Single(app.AppuntamentoDipendenti);
            Assert.Equal((1, true, "Verifica impianto"), (dip.IDDipendente, dip.HasRichiamo, dip.MotivoRichiamo));
        }

        [Fact]
        public void EmployeeViewKeepsTheChosenCommessa()
        {
            ConfigurazioniSoftware cfg = Ui.Dati();
            GestioneAppuntamento dialog = null;
            var script = new Script().On<GestioneAppuntamento>(f =>
            {
                dialog = f;
                Ui.Get<MyButton>(f, "btnOK").PerformClick();
            }).Answer("OK").On<GestioneAppuntamento>(f =>
            {
                Ui.Get<MyComboBox>(f, "cmbOreDa").SelectedValue = "08:00";
                Ui.Get<MyComboBox>(f, "cmbOreA").SelectedValue = "09:00";
                Ui.Get<MyButton>(f, "btnOK").PerformClick();
            }).Answer("OK").On<GestioneAppuntamento>(f =>
            {
                Assert.False(f.HasSaved);
                Ui.Get<MyComboBox>(f, "cmbCommessaCliente").SelectedValue = 2;
                Ui.Get<MyButton>(f, "btnOK").PerformClick();
            });
            // a new appointment: no hours and no commessa chosen yet
            script.Run(() => { GestioneAppuntamento g = Apri(cfg, "Dipendente"); g.Appuntamento.CommessaID = 0; return g; });

            // Both refusals show the same caption, the language text at index 2. The first has no
            // hours, and the second has hours but no commessa.
            Assert.Equal(new[] { cfg.DescrizioniInLingua[2], cfg.DescrizioniInLingua[2] }, script.MessageBoxes);
            Assert.True(dialog.HasSaved);
            Assert.Equal((2, "08:00", "09:00"), (dialog.Appuntamento.CommessaID, dialog.Appuntamento.OraDa, dialog.Appuntamento.OraA));
            // In the employee view no employee rows are stored.
            Assert.Empty(dialog.Appuntamento.AppuntamentoDipendenti);
        }
    }
}
