/*
 * Drives the options dialog and checks what it saves and what it offers. One test changes the
 * background, the language, two sort orders and a flag, then reads the settings from disk and
 * reopens the dialog to see the same values. The other two show that the connection-type list
 * depends on the first-run date, and that a connection type already saved survives when the list
 * shrinks.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Configurazioni;
using Xunit;

namespace Dialoghi.Tests
{
    public class ParametriTests
    {
        /// <summary>
        /// Every opening gets a new dialog bound to the given settings object.
        /// </summary>
        private static Opzioni.Parametri Apri(ConfigurazioniSoftware cfg) => new Opzioni.Parametri { ConfigurazioniSoftware = cfg };

        private static ComboBox Combo(Form f, string nome) => Copione.Campo<ComboBox>(f, nome);

        [Fact]
        public void Salva_OpzioniESfondoRiletteAllaRiapertura()
        {
            string dati = Copione.CartellaNuova(), altrove = Copione.CartellaNuova();
            string immagine = Path.Combine(altrove, "sfondo.png"), nonImmagine = Path.Combine(altrove, "testo.png");
            // A real 8×8 bitmap next to a text file with the same extension, so the dialog must
            // check the content and not the extension.
            using (var bmp = new Bitmap(8, 8))
                bmp.Save(immagine);
            File.WriteAllText(nonImmagine, "non sono un'immagine");
            var cfg = new ConfigurazioniSoftware(dati);
            // Read before the script runs; it is the only message the test expects.
            string nonValida = cfg.DescrizioniInLingua[103];
            // The first pick copies the image without a message. The second pick is answered OK at
            // its message box. Then the remaining options are set and OK saves them.
            var copione = new Copione()
                .Con<Opzioni.Parametri>(f => Copione.Clic(f, "btnSfondo")).File(immagine)
                .Con<Opzioni.Parametri>(f => Copione.Clic(f, "btnSfondo")).File(nonImmagine).Rispondi("OK")
                .Con<Opzioni.Parametri>(f =>
                {
                    Combo(f, "cmbLingua").Text = "ENGLISH";
                    Combo(f, "cmbOrariOrdineVisualizzazione").SelectedIndex = 1;
                    Combo(f, "cmbCommesseOrdineVisualizzazione").SelectedIndex = 1;
                    Copione.Campo<CheckBox>(f, "chkHasGestioneSede").Checked = true;
                    Copione.Clic(f, "btnOK");
                });
            copione.Esegui(() => Apri(cfg));

            Assert.Equal(new[] { nonValida }, copione.Messaggi);
            // Only the valid image is copied into the data folder's Sfondi subfolder.
            Assert.True(File.Exists(Path.Combine(dati, "Sfondi", "sfondo.png")));
            Assert.False(File.Exists(Path.Combine(dati, "Sfondi", "testo.png")));
            // Builds a new settings object from the same folder, so the checks see what was
            // written to disk rather than what stayed in memory.
            var riletto = new ConfigurazioniSoftware(dati);
            Assert.Equal("ENGLISH", riletto.CurrentOptions.LinguaUtente);
            // Index 13 now yields the English "Settings", so the new language takes effect in the
            // loaded descriptions as well as in the stored option.
            Assert.Equal("Settings", riletto.DescrizioniInLingua[13]);
            // The stored background is the backgrounds folder concatenated with the file name, so
            // the folder value carries its own trailing separator.
            Assert.Equal(riletto.PercorsoFilesSfondi + "sfondo.png", riletto.CurrentOptions.FileSfondo);
            // Index 1 in either sort combo is saved as "Descrizione".
            Assert.Equal("Descrizione", riletto.CurrentOptions.OrariOrdineVisualizza);
            Assert.Equal("Descrizione", riletto.CurrentOptions.CommesseOrdineVisualizza);
            Assert.True(riletto.CurrentOptions.HasGestioneSede);
            // Reopening with the reloaded settings must show every choice in its control again.
            new Copione().Con<Opzioni.Parametri>(f =>
            {
                Assert.Equal("ENGLISH", Combo(f, "cmbLingua").Text);
                Assert.Equal("sfondo.png", Combo(f, "cmbSfondo").Text);
                Assert.Equal(1, Combo(f, "cmbOrariOrdineVisualizzazione").SelectedIndex);
                Assert.Equal(1, Combo(f, "cmbCommesseOrdineVisualizzazione").SelectedIndex);
                Assert.True(Copione.Campo<CheckBox>(f, "chkHasGestioneSede").Checked);
            }).Esegui(() => Apri(riletto));
        }

        /// <summary>
        /// The first-run date is moved relative to today. Today (0) offers 2 connection types,
        /// while 30 days ago (-30) and tomorrow (+1) offer only 1.
        /// </summary>
        [Theory]
        [InlineData(0, 2)]
        [InlineData(-30, 1)]
        [InlineData(1, 1)]
        public void ConnessioneSql_OffertaSoloConTrialValido(int giorniDalPrimoAvvio, int scelte)
        {
            string dati = Copione.CartellaNuova();
            var cfg = new ConfigurazioniSoftware(dati);
            cfg.CurrentUser.DataPrimoAvvio = DateTime.Today.AddDays(giorniDalPrimoAvvio);
            // Written to disk before the dialog opens, because the dialog gets a settings object
            // freshly loaded from the folder.
            cfg.CurrentUser.Write();
            int offerte = 0;
            // Runs a single step that only reads how many items the combo holds.
            new Copione().Con<Opzioni.Parametri>(f => offerte = Combo(f, "cmbConnessioneTipo").Items.Count).Esegui(() => Apri(new ConfigurazioniSoftware(dati)));
            Assert.Equal(scelte, offerte);
        }

        [Fact]
        public void ConnessioneSqlSalvata_TrialScaduto_SiApreELaTiene()
        {
            string dati = Copione.CartellaNuova();
            var cfg = new ConfigurazioniSoftware(dati);
            cfg.CurrentUser.DataPrimoAvvio = DateTime.Today.AddDays(-30);
            cfg.CurrentUser.Write();
            cfg.CurrentOptions.ConnessioneTipo = 1;
            cfg.CurrentOptions.Save();
            // The dialog is opened with an expired first-run date and a saved type of 1, then
            // confirmed with OK; the saved type must still be 1 afterwards.
            new Copione().Con<Opzioni.Parametri>(f => Copione.Clic(f, "btnOK")).Esegui(() => Apri(new ConfigurazioniSoftware(dati)));
            Assert.Equal(1, new ConfigurazioniSoftware(dati).CurrentOptions.ConnessioneTipo);
        }
    }
}
