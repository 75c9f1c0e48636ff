/*
 * Drives the registration dialog. The first test fills the request form field by field, checking
 * each message shown, saves the user and writes the request page into a chosen folder; the second
 * shows that a rejected key is neither kept in the field nor saved. The assembly attribute turns
 * off parallel runs for every test here, since each script looks for windows among all of the
 * process's open forms.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Configurazioni;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dialoghi.Tests
{
    public class RegistrazioneTests
    {
        /// <summary>
        /// Every opening gets a new dialog bound to the given settings.
        /// </summary>
        private static Registrazione.Registrazione Apri(ConfigurazioniSoftware cfg) => new Registrazione.Registrazione { ConfigurazioniSoftware = cfg };

        /// <summary>
        /// Sets a text box found through its private field.
        /// </summary>
        private static void Scrivi(Form f, string campo, string testo) => Copione.Campo<TextBox>(f, campo).Text = testo;

        [Fact]
        public void InviaRichiesta_ControlliPoiSalvaUtenteEScriveLaPaginaDiRichiesta()
        {
            string dati = Copione.CartellaNuova(), scelta = Copione.CartellaNuova();
            var cfg = new ConfigurazioniSoftware(dati);
            bool focusSulCampo = false;
            // Five presses of the send button, each adding data, produce five messages in order:
            // with no data, with only a surname, with a company name, and after the VAT number.
            // The fifth press asks a question, which is answered Yes before a folder is picked.
            // Cancel then closes the dialog.
            var copione = new Copione()
                .Con<Registrazione.Registrazione>(f => Copione.Clic(f, "btnInvia")).Rispondi("OK")
                .Con<Registrazione.Registrazione>(f => { Scrivi(f, "txtCognome", "Rossi"); Copione.Clic(f, "btnInvia"); }).Rispondi("OK")
                .Con<Registrazione.Registrazione>(f => { Scrivi(f, "txtCognome", ""); Scrivi(f, "txtRagioneSociale", "Rossi Srl"); Copione.Clic(f, "btnInvia"); }).Rispondi("OK")
                .Con<Registrazione.Registrazione>(f => { Scrivi(f, "txtPartitaIva", "01234567890"); Copione.Clic(f, "btnInvia"); }).Rispondi("OK")
                .Con<Registrazione.Registrazione>(f =>
                {
                    // Recorded before any field is written, to show where the previous step's
                    // message left the focus.
                    focusSulCampo = f.ActiveControl == Copione.Campo<TextBox>(f, "txtIndirizzo");
                    Scrivi(f, "txtIndirizzo", "Via Roma 1");
                    Scrivi(f, "txtCap", "20100");
                    Scrivi(f, "txtCitta", "Milano");
                    Scrivi(f, "txtMail", "info@rossi.example");
                    Copione.Clic(f, "btnInvia");
                }).Rispondi("Yes").Cartella(scelta)
                .Con<Registrazione.Registrazione>(f => Copione.Clic(f, "btnAnnulla"));
            copione.Esegui(() => Apri(cfg));

            // The expected texts come from indexed descriptions, two of them joined by a line
            // break.
            Assert.Equal(new[] { cfg.DescrizioniInLingua[104] + Environment.NewLine + cfg.DescrizioniInLingua[105], cfg.DescrizioniInLingua[159], cfg.DescrizioniInLingua[160], cfg.DescrizioniInLingua[156], cfg.DescrizioniInLingua[154] + Environment.NewLine + cfg.DescrizioniInLingua[155] }, copione.Messaggi);
            Assert.True(focusSulCampo);
            string pagina = File.ReadAllText(Path.Combine(scelta, "flinsoftRequest.html"));
            // A newly generated test licence must give the same request page and request code that
            // the dialog wrote.
            var licenza = new Licenza();
            licenza.GeneraChiaveLicenzaTest();
            Assert.Contains(cfg.GetSoftwareRequestsPage(licenza, RequestTypeEnum.OpenTestLicense), pagina);
            Assert.Contains("code=" + licenza.CodiceRichiesta, pagina);

            // Reloaded from disk so the checks see the saved user rather than the dialog's memory;
            // the last step reopens the dialog to show the address again.
            var riletto = new ConfigurazioniSoftware(dati);
            Assert.True(riletto.CurrentUser.HasData);
            Assert.Equal("Rossi Srl", riletto.CurrentUser.RagioneSociale);
            Assert.Equal("01234567890", riletto.CurrentUser.PartitaIva);
            Assert.Equal("Milano", riletto.CurrentUser.Citta);
            new Copione().Con<Registrazione.Registrazione>(f => Assert.Equal("Via Roma 1", Copione.Campo<TextBox>(f, "txtIndirizzo").Text)).Esegui(() => Apri(riletto));
        }

        [Fact]
        public void RegistraChiave_ChiaveNonDelFornitoreRifiutataENonSalvata()
        {
            string dati = Copione.CartellaNuova();
            var cfg = new ConfigurazioniSoftware(dati);
            cfg.CurrentUser.Cognome = "Bianchi";
            cfg.CurrentUser.Write();
            string campo = null;
            var copione = new Copione()
                .Con<Registrazione.Registrazione>(f => { Scrivi(f, "txtRegistrazione", "0123456789"); Copione.Clic(f, "btnRegistra"); }).Rispondi("OK")
                .Con<Registrazione.Registrazione>(f => campo = Copione.Campo<TextBox>(f, "txtRegistrazione").Text);
            copione.Esegui(() => Apri(cfg));

            Assert.Equal(new[] { cfg.DescrizioniInLingua[113] }, copione.Messaggi);
            Assert.Equal(string.Empty, campo);
            // The registration key on disk stays empty.
            Assert.Equal(string.Empty, new ConfigurazioniSoftware(dati).CurrentUser.License.RegistrationKey);
            // An overlong key of 256 letters is also rejected by the licence check itself.
            Assert.False(new Licenza().TestaLicenza(new string('A', 256)));
        }
    }
}
