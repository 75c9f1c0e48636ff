/*
 * Checks that F1 and the toolbar's HELP button each show the help in every dialog, here through
 * the message box the help falls back to. One script walks from the calendar into the appointment
 * list and editor and runs the help pair at each. It then closes them in reverse order. The note
 * dialog gets a script of its own, since it is opened directly.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Appunti;
using Configurazioni;
using Xunit;

namespace Calendario.Tests
{
    public class HelpTests
    {
        // F1 and the toolbar's help button; without a browser the help tells so in a message
        private static Script Guida<T>(Script s) where T : Form => s
            .On<T>(f => Ui.Key(f, Keys.F1)).Answer("OK")
            .On<T>(f => Ui.Toolbar(f, "HELP")).Answer("OK");

        [Fact]
        public void F1AndToolbarOpenTheHelpOfEachDialog()
        {
            ConfigurazioniSoftware cfg = VisualizzaTests.Dati();
            var script = Guida<Visualizza>(new Script())
                .On<Visualizza>(f => VisualizzaTests.DoppioClic(f, VisualizzaTests.Giorno));
            script = Guida<SelezioneAppuntamento>(script)
                .On<SelezioneAppuntamento>(f => Ui.Get<MyButton>(f, "btnVisitaNew").PerformClick());
            script = Guida<GestioneAppuntamento>(script)
                .On<GestioneAppuntamento>(f => f.Close())
                .On<SelezioneAppuntamento>(f => f.Close())
                .On<Visualizza>(f => f.Close());
            script.Run(() => VisualizzaTests.Apri(cfg));

            var nota = new Script();
            // Guida returns the same Script it was given, so its result can be dropped here.
            Guida<Segnalazione>(nota).On<Segnalazione>(f => f.Close());
            nota.Run(() => new Segnalazione { ConfigurazioniSoftware = cfg, AppuntoVisualizzato = new AppuntoClass { Nota = "Nota" } });

            string guida = cfg.DescrizioniInLingua[3] + " - ";
            // The six captions are three dialogs times two ways in, all under the same help title.
            // The note dialog adds two captions with its own title.
            Assert.Equal(Enumerable.Repeat(guida + "Gestione Appuntamenti", 6).Concat(Enumerable.Repeat(guida + "Segnalazione Appunti", 2)), script.MessageBoxes.Concat(nota.MessageBoxes));
        }
    }
}
