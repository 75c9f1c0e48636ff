/*
 * Checks, for each of three dialogs, that pressing F1 and clicking the toolbar's help button each
 * raise one message box. Every message must start with the localised connection text and carry the
 * dialog's help topic as an escaped query value.
 */
using System;
using System.Windows.Forms;
using Configurazioni;
using Xunit;

namespace Dialoghi.Tests
{
    public class GuidaTests
    {
        /// <summary>
        /// Pairs each dialog with the topic its help must name.
        /// </summary>
        public static TheoryData<string, string> Dialoghi => new TheoryData<string, string>
        {
            { "Registrazione", "Registrazione" },
            { "Parametri", "Configurazioni Software" },
            { "Utilita", "Utilità" },
        };

        /// <summary>F1 and the toolbar's help button open the help on the dialog's topic (here the site is unreachable: the message says so).</summary>
        [Theory]
        [MemberData(nameof(Dialoghi))]
        public void F1EPulsanteGuida_ApronoLArgomentoDelDialogo(string dialogo, string argomento)
        {
            var cfg = new ConfigurazioniSoftware(Copione.CartellaNuova());
            // Each dialog is built around the same fresh settings, so the expected message text
            // can be read from that settings object.
            Func<Form> apri = () => dialogo == "Registrazione" ? new Registrazione.Registrazione { ConfigurazioniSoftware = cfg }
                : dialogo == "Parametri" ? new Opzioni.Parametri { ConfigurazioniSoftware = cfg } : (Form)new Utilita.Utilita { ConfigurazioniSoftware = cfg };
            // F1 and the help button each raise one box, and each box is answered OK before the
            // next step finds the dialog again.
            var copione = new Copione()
                .Con<MyForm>(f => Copione.Tasto(f, Keys.F1)).Rispondi("OK")
                .Con<MyForm>(f => Copione.Barra(f, "tlbBtnHelp")).Rispondi("OK");
            copione.Esegui(apri);

            Assert.Equal(2, copione.Messaggi.Count);
            foreach (string messaggio in copione.Messaggi)
            {
                Assert.StartsWith(cfg.DescrizioniInLingua[cfg.Constants.Messages.Connessione], messaggio);
                // Topics are percent-encoded as UTF-8: "Configurazioni Software" becomes
                // "Configurazioni%20Software" and "Utilità" becomes "Utilit%C3%A0".
                Assert.Contains("topic=" + Uri.EscapeDataString(argomento), messaggio);
            }
        }
    }
}
