/*
 * Tests the calendar form: filtering by commessa, the month, week and day views, and whether
 * deletions made through the day list are saved or dropped. Appointments are read back from the
 * calendar control as sortable day, hour and text strings. Days are opened by feeding the control
 * a synthetic double click. The other test classes share these helpers, so they all work on the
 * same data and day.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Calendar;
using Configurazioni;
using Xunit;

namespace Calendario.Tests
{
    public class VisualizzaTests
    {
        /// <summary>
        /// Based on today, so the data lies in the month the calendar opens on. Giorno is the tenth
        /// day of it.
        /// </summary>
        internal static readonly DateTime Mese = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        internal static readonly DateTime Giorno = Mese.AddDays(9);

        /// <summary>Data with three appointments of commessa 1 this month (two on Giorno), one of commessa 2, one next month.</summary>
        internal static ConfigurazioniSoftware Dati()
        {
            ConfigurazioniSoftware cfg = Ui.Dati();
            new Appuntamenti { ConfigurazioniSoftware = cfg }.Save(new List<AppuntamentoClass>
            {
                Ui.Appuntamento(1, Giorno, "11:00", "12:00", 2),
                Ui.Appuntamento(1, Giorno, "09:00", "10:00", 1),
                Ui.Appuntamento(2, Giorno, "09:00", "10:00", 2),
                Ui.Appuntamento(1, Giorno.AddDays(1), "08:00", "09:00", 1),
                Ui.Appuntamento(1, Giorno.AddMonths(1), "14:00", "15:00", 2)
            });
            return cfg;
        }

        internal static Visualizza Apri(ConfigurazioniSoftware cfg) => new Visualizza { ConfigurazioniSoftware = cfg };

        internal static MyCalendar Calendario(Visualizza v) => Ui.Get<MyCalendar>(v, "calendarVisite");

        /// <summary>
        /// Each item becomes a two-digit day, the hour and the text, sorted as strings. Comparisons
        /// therefore do not depend on the calendar's item order.
        /// </summary>
        internal static string[] Voci(Visualizza v) => Calendario(v).Items.Select(i => i.StartDate.ToString("dd HH:mm ") + i.Text).OrderBy(s => s).ToArray();

        /// <summary>Double-click on the day of the month view.</summary>
        internal static void DoppioClic(Visualizza v, DateTime giorno)
        {
            MyCalendar cal = Calendario(v);
            // DayBounds gives the day's cell, and the click lands 3 pixels inside its lower-left
            // corner.
            Rectangle r = (Rectangle)Ui.Call(cal, "DayBounds", giorno);
            var e = new MouseEventArgs(MouseButtons.Left, 2, r.Left + 3, r.Bottom - 3, 0);
            // Sends mouse down, then DoubleClick, then MouseDoubleClick with two clicks, the order
            // WinForms raises them for a real double click.
            Ui.Call(cal, "OnMouseDown", e);
            Ui.Call(cal, "OnDoubleClick", EventArgs.Empty);
            Ui.Call(cal, "OnMouseDoubleClick", e);
        }

        /// <summary>Deletes the first appointment of the day in SelezioneAppuntamento and closes it.</summary>
        private static Script EliminaPrimo(Script s, Visualizza[] v) => s
            .On<Visualizza>(f => { v[0] = f; DoppioClic(f, Giorno); })
            .On<SelezioneAppuntamento>(f =>
            {
                Assert.Equal(Giorno, f.DataConsiderataDa);
                // Column 7 of row 0 asks to delete the first appointment of the day, and the next
                // step confirms with Yes.
                Ui.Call(Ui.Get<MyDataGrid>(f, "gridAppuntamenti"), "OnCellClick", new DataGridViewCellEventArgs(7, 0));
            })
            .Answer("Yes")
            .On<SelezioneAppuntamento>(f => Ui.Get<MyButton>(f, "btnAnnulla").PerformClick());

        [Fact]
        public void ShowsTheCommessaByMonthWeekDayAndSavesOrDropsTheChanges()
        {
            ConfigurazioniSoftware cfg = Dati();
            string d = Giorno.ToString("dd "), d1 = Giorno.AddDays(1).ToString("dd ");
            var v = new Visualizza[1];
            var script = new Script().On<Visualizza>(f =>
            {
                MyCalendar cal = Calendario(f);
                // The calendar opens on the first day of the month and shows only commessa 1. The
                // commessa 2 and next-month appointments are not listed.
                Assert.Equal(Mese, cal.ViewStart);
                Assert.Equal(new[] { d + "09:00 Rossi", d + "11:00 Bianchi", d1 + "08:00 Rossi" }, Voci(f));
                // Choosing commessa 2 reloads the items down to its single appointment.
                Ui.Get<MyComboBox>(f, "cmbCommesse").SelectedValue = 2;
                Assert.Equal(new[] { d + "09:00 Bianchi" }, Voci(f));
                Ui.Get<MyComboBox>(f, "cmbCommesse").SelectedValue = 1;

                // In week view, the date set next selects the Monday-to-Sunday week around Giorno.
                // Day view then narrows the list to Giorno alone.
                Ui.Get<MyComboBox>(f, "cmbTipoVisualizzazione").SelectedValue = MonthView.MonthViewSelection.Week;
                Ui.Get<MyDateBox>(f, "txtData").Value = Giorno;
                Assert.Equal(DayOfWeek.Monday, cal.ViewStart.DayOfWeek);
                Assert.Equal(6, (cal.ViewEnd.Date - cal.ViewStart.Date).Days);
                Assert.Contains(d + "09:00 Rossi", Voci(f));
                Ui.Get<MyComboBox>(f, "cmbTipoVisualizzazione").SelectedValue = MonthView.MonthViewSelection.Day;
                Assert.Equal(new[] { d + "09:00 Rossi", d + "11:00 Bianchi" }, Voci(f));

                // Back in month view, moving the date a month ahead shows only that month's
                // appointment, on the same day number.
                Ui.Get<MyComboBox>(f, "cmbTipoVisualizzazione").SelectedValue = MonthView.MonthViewSelection.Month;
                Ui.Get<MyDateBox>(f, "txtData").Value = Giorno.AddMonths(1);
                Assert.Equal(new[] { d + "14:00 Bianchi" }, Voci(f));
                Ui.Get<MyDateBox>(f, "txtData").Value = Giorno;
            });
            EliminaPrimo(script, v).On<Visualizza>(f =>
            {
                // Two items: the deletion shows in the calendar before anything is saved.
                Assert.Equal(2, Voci(f).Length);
                // ABBANDONA drops the unsaved deletion and brings back all three items.
                Ui.Toolbar(f, "ABBANDONA");
                Assert.Equal(3, Voci(f).Length);
            });
            EliminaPrimo(script, v).On<Visualizza>(f =>
            {
                // F2 keeps the deletion, and the calendar reopened at the end shows it was stored.
                Ui.Key(f, Keys.F2);
                Assert.Equal(new[] { d + "11:00 Bianchi", d1 + "08:00 Rossi" }, Voci(f));
            });
            // Closing with an unsaved deletion asks first. No keeps the calendar open, so it is
            // closed again and answered Yes. The final reopen shows this third deletion was not
            // stored.
            EliminaPrimo(script, v).On<Visualizza>(f => f.Close()).Answer("No").On<Visualizza>(f => f.Close()).Answer("Yes");
            script.Run(() => Apri(cfg));
            // Three delete confirmations plus two closing questions. The closing questions share
            // the language text at index 109.
            Assert.Equal(5, script.MessageBoxes.Count);
            Assert.Equal(new[] { cfg.DescrizioniInLingua[109], cfg.DescrizioniInLingua[109] }, script.MessageBoxes.Skip(3));

            // A new calendar reads the files, so only saved changes remain.
            new Script().On<Visualizza>(f =>
            {
                Assert.Equal(new[] { d + "11:00 Bianchi", d1 + "08:00 Rossi" }, Voci(f));
                f.Close();
            }).Run(() => Apri(cfg));
        }

        [Fact]
        public void OpensWithNoCommesseAndNoEmployees()
        {
            // An empty folder with no commesse, employees or appointments. Double-clicking a day
            // and closing the calendar must not throw.
            var cfg = new ConfigurazioniSoftware(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "cal" + Guid.NewGuid().ToString("N")));
            new Script().On<Visualizza>(f => { DoppioClic(f, Giorno); f.Close(); }).Run(() => Apri(cfg));
        }

        [Fact]
        public void WeekStartingInTheMonthBeforeAndSameMonthOfAnotherYearShowTheirAppointments()
        {
            // The first appointment falls on the Monday that starts the week of the month's second
            // day, which is in the previous month. The second lies in the same month one year
            // earlier.
            ConfigurazioniSoftware cfg = Ui.Dati();
            new Appuntamenti { ConfigurazioniSoftware = cfg }.Save(new List<AppuntamentoClass>
            {
                Ui.Appuntamento(1, new DateTime(2026, 11, 30), "08:00", "09:00", 1),
                Ui.Appuntamento(1, new DateTime(2025, 12, 2), "10:00", "11:00", 2)
            });
            new Script().On<Visualizza>(f =>
            {
                // The view is first moved to the month and switched to week view. After that, each
                // date change must show appointments outside the month loaded before.
                Ui.Get<MyDateBox>(f, "txtData").Value = new DateTime(2026, 12, 10);
                Ui.Get<MyComboBox>(f, "cmbTipoVisualizzazione").SelectedValue = MonthView.MonthViewSelection.Week;
                Ui.Get<MyDateBox>(f, "txtData").Value = new DateTime(2026, 12, 2);
                // Only the previous-month item shows. The one a year earlier is excluded even
                // though its month matches.
                Assert.Equal(new[] { "30 08:00 Rossi" }, Voci(f));
                Ui.Get<MyDateBox>(f, "txtData").Value = new DateTime(2025, 12, 2);
                Assert.Equal(new[] { "02 10:00 Bianchi" }, Voci(f));
                f.Close();
            }).Run(() => Apri(cfg));
        }
    }
}
