/*
 * Runs the badge export of ExportToWord for employees saved through Dipendenti, then opens the
 * Word files it writes with the Open XML SDK. xUnit builds a new instance for each test, so each
 * test gets its own configuration folder and save folder, both removed in Dispose. Esegui creates
 * the exporter on first use, with handlers that log to eventi, and reuses it on later calls within
 * the same test. It also closes any message box by itself, so an error path returns the box's
 * caption instead of waiting for a user.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Configurazioni;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using WordExport;
using Xunit;

namespace Export.Tests
{
    public class ExportToWordTests : IDisposable
    {
        private readonly ConfigurazioniSoftware configurazioni = new ConfigurazioniSoftware(ExportToExcelTests.CartellaTemporanea());
        private readonly List<string> eventi = new List<string>();
        /// <summary>
        /// The trailing separator lets file paths be built by plain concatenation, as the checks
        /// below do.
        /// </summary>
        private readonly string salvataggio = ExportToExcelTests.CartellaTemporanea() + Path.DirectorySeparatorChar;
        private ExportToWord export;

        public void Dispose()
        {
            Directory.Delete(configurazioni.CartellaDati, true);
            Directory.Delete(salvataggio, true);
        }

        /// <summary>
        /// Returns the caption of the last message box closed during the run, or null if none
        /// appeared.
        /// </summary>
        private string Esegui(params int[] dipendenti)
        {
            if (export == null)
            {
                export = new ExportToWord { ConfigurazioniSoftware = configurazioni };
                export.IniziaElaborazione += n => eventi.Add("inizia " + n);
                export.ContinuaElaborazione += r => eventi.Add(r);
                export.ElaborazioneTerminata += () => eventi.Add("fine");
            }

            // risponde da sé al messaggio d'errore, se compare
            string messaggio = null;
            // A Windows Forms timer ticks through the message loop, which a modal message box
            // keeps running, so the handler can fire while DipendentiTesserinoRun is blocked.
            // Every 100 ms it closes forms whose type name contains MessageBox.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name.Contains("MessageBox")).ToList())
                {
                    messaggio = f.Text;
                    f.Close();
                }
            };
            timer.Start();
            try
            {
                export.DipendentiTesserinoRun(dipendenti.ToList(), salvataggio);
            }
            finally
            {
                // Disposed in finally, so it stops ticking after the run even when the export
                // throws.
                timer.Dispose();
            }
            return messaggio;
        }

        private DipendenteClass Dipendente(string cognome, string nome, string matricola, string foto)
        {
            var dipendente = new DipendenteClass
            {
                Cognome = cognome, Nome = nome, Matricola = matricola, Foto = foto,
                DataNascita = new DateTime(1980, 5, 4), DataAssunzione = new DateTime(2010, 1, 2)
            };
            // Fails the test here, before any export runs, if the save does not report OK.
            Assert.Equal("OK", new Dipendenti { ConfigurazioniSoftware = configurazioni }.SaveOne(dipendente));
            return dipendente;
        }

        [Fact]
        public void DipendentiTesserinoRun_WritesOneBadgePerEmployeeWithCode()
        {
            UserClass utente = configurazioni.CurrentUser;
            utente.RagioneSociale = "Officine Rossi Srl";
            utente.Indirizzo = "Via Roma 1";
            utente.CAP = "20100";
            utente.Citta = "Milano";
            utente.Provincia = "MI";
            utente.PartitaIva = "01234567890";
            // The photo is a blank 30 × 40 PNG in the configured photo folder, and both employees
            // refer to it by its bare file name.
            Directory.CreateDirectory(configurazioni.PercorsoFilesFoto);
            string foto = configurazioni.PercorsoFilesFoto + "foto.png";
            using (var immagine = new Bitmap(30, 40))
                immagine.Save(foto, System.Drawing.Imaging.ImageFormat.Png);
            DipendenteClass verdi = Dipendente("Verdi", "Anna", "M001", "foto.png");
            DipendenteClass lungo = Dipendente("Bianchi De Longhi Fontanarosa", "Maria Luisa Antonietta", "M002", "foto.png");

            // Code 999 matches no saved employee: the run still reports it with an empty name, but
            // writes no file for it and shows no message.
            Assert.Null(Esegui(verdi.Codice, lungo.Codice, 999));

            Assert.Equal(new[] { "inizia 3", verdi.NomeCompleto, lungo.NomeCompleto, string.Empty, "fine" }, eventi);
            // The file name is the lower-cased full name cut to its first 40 characters, followed
            // by .doc.
            string nomeLungo = lungo.NomeCompleto.ToLower().Substring(0, 40) + ".doc";
            Assert.Equal(new[] { nomeLungo, "verdi anna.doc" }, Directory.GetFiles(salvataggio).Select(Path.GetFileName).OrderBy(n => n));

            foreach (DipendenteClass dipendente in new[] { verdi, lungo })
            {
                string file = salvataggio + (dipendente == verdi ? "verdi anna.doc" : nomeLungo);
                using (WordprocessingDocument documento = WordprocessingDocument.Open(file, false))
                {
                    Body corpo = documento.MainDocumentPart.Document.Body;
                    string testo = corpo.InnerText;
                    // The checks expect no << marker and no [Foto] text left in the body, and
                    // exactly one picture inside the single text box, backed by one image part.
                    Assert.DoesNotContain("<<", testo);
                    // The address line is expected as postal code, city and province in
                    // parentheses, and PartitaIva follows the localized label at index 24 and a
                    // colon.
                    foreach (string atteso in new[] { dipendente.NomeCompleto, "M00", "Officine Rossi Srl", "Via Roma 1", "20100 Milano (MI)",
                                                      configurazioni.DescrizioniInLingua[24] + ": 01234567890",
                                                      dipendente.DataNascita.ToShortDateString(), dipendente.DataAssunzione.ToShortDateString(),
                                                      DateTime.Now.Date.ToShortDateString() })
                        Assert.Contains(atteso, testo);
                    Assert.DoesNotContain("[Foto]", testo);
                    TextBoxContent tesserino = corpo.Descendants<TextBoxContent>().Single();
                    Assert.Single(tesserino.Descendants<Drawing>());
                    Assert.Single(documento.MainDocumentPart.ImageParts);
                }
            }

            // the same exporter makes the badges a second time
            File.Delete(salvataggio + "verdi anna.doc");
            // export is already set, so Esegui reuses the same instance and its handlers, and the
            // deleted file must be written again.
            Assert.Null(Esegui(verdi.Codice));
            Assert.True(File.Exists(salvataggio + "verdi anna.doc"));
        }

        [Fact]
        public void DipendentiTesserinoRun_MissingTemplateShowsErrorAndEnds()
        {
            // The template name points to a file that does not exist, so the run is expected to
            // show the localized Attenzione message, emit only the start and end events, and save
            // nothing.
            configurazioni.CurrentOptions.DipendentiTesserino_Template = "Manca.docx";
            DipendenteClass verdi = Dipendente("Verdi", "Anna", "M001", string.Empty);

            string messaggio = Esegui(verdi.Codice);

            Assert.Equal(configurazioni.DescrizioniInLingua[configurazioni.Constants.Messages.Attenzione], messaggio);
            Assert.Equal(new[] { "inizia 1", "fine" }, eventi);
            Assert.Empty(Directory.GetFiles(salvataggio));
        }
    }
}
