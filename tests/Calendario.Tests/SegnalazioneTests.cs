/*
 * Shows a flagged note in Segnalazione and checks what each choice of the repeat combo writes to
 * Appunti.xml. Mostra runs the dialog once per choice against the same data folder, so saved rows
 * pile up across calls. Each check reads the file back with Salvati.
 */
using System;
using System.Data;
using System.Linq;
using Appunti;
using Configurazioni;
using Xunit;

namespace Calendario.Tests
{
    public class SegnalazioneTests
    {
        /// <summary>
        /// Reads the stored notes as plain rows sorted by ID. With no file, or a file with no
        /// tables, it returns an empty array, so the first check can assert that nothing was
        /// written.
        /// </summary>
        private static DataRow[] Salvati(ConfigurazioniSoftware cfg)
        {
            var ds = new DataSet();
            if (System.IO.File.Exists(cfg.PercorsoFilesDB + "Appunti.xml"))
                using (var file = System.IO.File.OpenRead(cfg.PercorsoFilesDB + "Appunti.xml"))
                    ds.ReadXml(file);
            return ds.Tables.Count == 0 ? new DataRow[0] : ds.Tables["Appunto"].Select(string.Empty, "ID");
        }

        /// <summary>
        /// The note always has ID 5 and is flagged for showing. With choice 2 a later date is also
        /// entered before OK.
        /// </summary>
        private static void Mostra(ConfigurazioniSoftware cfg, int riproponi, Action<Segnalazione> verifica = null)
        {
            var nota = new AppuntoClass { ID = 5, DataSegnalazione = new DateTime(2026, 12, 18), Nota = "Chiamare il fornitore", DipendenteID = 1, DaSegnalare = true };
            new Script().On<Segnalazione>(f =>
            {
                verifica?.Invoke(f);
                // Per the assertions below, index 0 stores the note as handled, index 1 stores
                // nothing, and index 2 stores it again for the date entered here.
                Ui.Get<MyComboBox>(f, "_cmbRiproponi").SelectedIndex = riproponi;
                if (riproponi == 2)
                    Ui.Get<MyDateBox>(f, "txtRiproponiData").Value = new DateTime(2027, 1, 15);
                Ui.Get<MyButton>(f, "_btnOK").PerformClick();
            }).Run(() => new Segnalazione { ConfigurazioniSoftware = cfg, AppuntoVisualizzato = nota });
        }

        [Fact]
        public void ShowsTheNoteAndSavesWhatTheUserChose()
        {
            ConfigurazioniSoftware cfg = Ui.Dati();
            Mostra(cfg, 1, f =>
            {
                // The date label uses the current culture's short date format.
                Assert.Equal(new DateTime(2026, 12, 18).ToShortDateString(), Ui.Get<MyLabel>(f, "txtData").Text);
                string testo = Ui.Get<MyLabel>(f, "txtNota").Text;
                Assert.StartsWith("Chiamare il fornitore", testo);
                Assert.Contains("Rossi Mario", testo);
            });
            Assert.Empty(Salvati(cfg));

            Mostra(cfg, 0);
            DataRow fatta = Assert.Single(Salvati(cfg));
            Assert.Equal("5", fatta["ID"].ToString());
            // The flag is read back as text and lower-cased, so either spelling of the boolean
            // passes.
            Assert.Equal("false", fatta["DaSegnalare"].ToString().ToLower());

            Mostra(cfg, 2);
            // The row from choice 0 stays. Choice 2 adds a second row that sorts after it by ID,
            // still flagged, with the same text and the new date. Only the date part of that date
            // is compared.
            DataRow[] salvati = Salvati(cfg);
            Assert.Equal(2, salvati.Length);
            Assert.Equal("false", salvati[0]["DaSegnalare"].ToString().ToLower());
            Assert.Equal("true", salvati[1]["DaSegnalare"].ToString().ToLower());
            Assert.Equal("Chiamare il fornitore", salvati[1]["Nota"]);
            Assert.Equal(new DateTime(2027, 1, 15), DateTime.Parse(salvati[1]["DataSegnalazione"].ToString()).Date);
        }
    }
}
