/*
 * Drives the utilities dialog against archive files in a temp data folder. It covers deleting data
 * by kind, month, year and all years, each behind two confirmations; a backup that replaces the
 * previous one, and a restore that brings it back; restores that must leave data untouched; and
 * sending the archive to a local FTP server through a child process. A file disappears only when
 * both questions in a step are answered Yes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Configurazioni;
using Xunit;

namespace Dialoghi.Tests
{
    public class UtilitaTests
    {
        private static Utilita.Utilita Apri(ConfigurazioniSoftware cfg) => new Utilita.Utilita { ConfigurazioniSoftware = cfg };

        /// <summary>
        /// Writes a file under the data folder's Archivi, creating subfolders such as "2025" along
        /// the way.
        /// </summary>
        private static string Archivio(ConfigurazioniSoftware cfg, string file, string testo = "<Dati />")
        {
            string percorso = Path.Combine(cfg.CartellaDati, "Archivi", file);
            Directory.CreateDirectory(Path.GetDirectoryName(percorso));
            File.WriteAllText(percorso, testo);
            return percorso;
        }

        [Fact]
        public void Elimina_DipendentiMeseAnnoETuttiGliAnni_DopoDueConferme()
        {
            var cfg = new ConfigurazioniSoftware(Copione.CartellaNuova());
            string dipendenti = Archivio(cfg, "Dipendenti.xml"), oreStandard = Archivio(cfg, "DipendentiOreStandard.xml"), commesse = Archivio(cfg, "Commesse.xml");
            string gennaio = Archivio(cfg, "2025/GestioneOrari 01.xml"), febbraio = Archivio(cfg, "2025/GestioneOrari 02.xml"), altroAnno = Archivio(cfg, "2026/GestioneOrari 03.xml");
            // Sets the year text and the month index, then presses OK.
            Action<Form, string, int> orari = (f, anno, mese) => { Copione.Campo<TextBox>(f, "txtOrariAnno").Text = anno; Copione.Campo<ComboBox>(f, "cmbOrariMese").SelectedIndex = mese; Copione.Clic(f, "btnOK"); };
            // With the employees box ticked and two Yes answers, both employee files go while the
            // job and time files stay. Month index 1 removes only the "01" file of 2025. Index 0
            // followed by Yes then No changes nothing; answered Yes twice it removes the whole
            // 2025 folder. The all-years box answered No keeps 2026, and answered Yes twice
            // removes it.
            new Copione()
                .Con<Utilita.Utilita>(f => { Copione.Campo<MyCheckBox>(f, "_chkDipendenti").Checked = true; Copione.Clic(f, "btnOK"); }).Rispondi("Yes").Rispondi("Yes")
                .Con<Utilita.Utilita>(f =>
                {
                    Assert.False(File.Exists(dipendenti) || File.Exists(oreStandard));
                    Assert.True(File.Exists(commesse) && File.Exists(gennaio));
                    orari(f, "2025", 1);
                }).Rispondi("Yes").Rispondi("Yes")
                .Con<Utilita.Utilita>(f =>
                {
                    Assert.False(File.Exists(gennaio));
                    Assert.True(File.Exists(febbraio));
                    orari(f, "2025", 0);
                }).Rispondi("Yes").Rispondi("No")
                .Con<Utilita.Utilita>(f =>
                {
                    Assert.True(File.Exists(febbraio));
                    orari(f, "2025", 0);
                }).Rispondi("Yes").Rispondi("Yes")
                .Con<Utilita.Utilita>(f =>
                {
                    Assert.False(Directory.Exists(Path.GetDirectoryName(febbraio)));
                    Assert.True(File.Exists(altroAnno));
                    Copione.Campo<MyCheckBox>(f, "_chkOrariAll").Checked = true;
                    Copione.Clic(f, "btnOK");
                }).Rispondi("No")
                .Con<Utilita.Utilita>(f =>
                {
                    Assert.True(File.Exists(altroAnno));
                    Copione.Campo<MyCheckBox>(f, "_chkOrariAll").Checked = true;
                    Copione.Clic(f, "btnOK");
                }).Rispondi("Yes").Rispondi("Yes")
                .Con<Utilita.Utilita>(f => Copione.Clic(f, "btnAnnulla"))
                .Esegui(() => Apri(cfg));

            // The job archive was never selected and outlives every delete.
            Assert.False(Directory.Exists(Path.GetDirectoryName(altroAnno)));
            Assert.True(File.Exists(commesse));
        }

        [Fact]
        public void BackupSostituisceIlPrecedente_RipristinoLoRiporta()
        {
            string dati = Copione.CartellaNuova(), destinazione = Copione.CartellaNuova();
            var cfg = new ConfigurazioniSoftware(dati);
            string dipendenti = Archivio(cfg, "Dipendenti.xml", "v1");
            // The backup keeps the archive files in a folder named after the software inside the
            // chosen destination.
            string copia = Path.Combine(destinazione, cfg.Constants.Application.NomeSoftware, "Dipendenti.xml");
            // The first backup just confirms. The second asks to replace the previous one,
            // answered Yes, and copies the v2 data. The restore is also confirmed, and it puts v2
            // back over v3.
            var copione = new Copione()
                .Con<Utilita.Utilita>(f => Copione.Clic(f, "btnBackup")).Cartella(destinazione).Rispondi("OK")
                .Con<Utilita.Utilita>(f =>
                {
                    Assert.Equal("v1", File.ReadAllText(copia));
                    File.WriteAllText(dipendenti, "v2");
                    Copione.Clic(f, "btnBackup");
                }).Cartella(destinazione).Rispondi("Yes").Rispondi("OK")
                .Con<Utilita.Utilita>(f =>
                {
                    Assert.Equal("v2", File.ReadAllText(copia));
                    File.WriteAllText(dipendenti, "v3");
                    Archivio(cfg, "Nuovo.xml");
                    Copione.Clic(f, "btnRestore");
                }).Cartella(destinazione).Rispondi("Yes").Rispondi("OK");
            copione.Esegui(() => Apri(cfg));

            // The five expected messages follow the clicks. Entry 163 is followed by a blank line
            // and entry 164, which is the replace question.
            Assert.Equal(new[] { 165, 163, 165, 167, 168 }.Select(i => cfg.DescrizioniInLingua[i] + (i == 163 ? Environment.NewLine + Environment.NewLine + cfg.DescrizioniInLingua[164] : "")), copione.Messaggi);
            Assert.Equal("v2", File.ReadAllText(dipendenti));
            // A file added after the backup is gone, so restoring replaces the whole archive
            // folder rather than copying over it.
            Assert.False(File.Exists(Path.Combine(dati, "Archivi", "Nuovo.xml")));
            // The chosen destination is remembered as the backup path.
            Assert.Equal(destinazione, new ConfigurazioniSoftware(dati).CurrentOptions.PercorsoBackup);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Ripristino_DaArchiviODaCartellaSenzaBackup_NonToccaIDati(bool daArchivi)
        {
            var cfg = new ConfigurazioniSoftware(Copione.CartellaNuova());
            string dipendenti = Archivio(cfg, "Dipendenti.xml", "v1");
            new Copione()
                .Con<Utilita.Utilita>(f =>
                {
                    // a user who answers Yes to the question and OK to the notice
                    var utente = new System.Windows.Forms.Timer { Interval = 100 };
                    // Neither the number nor the order of boxes is scripted, so every 100 ms this
                    // timer clicks Yes on an open message box, or else its first button. Sorting
                    // by "not Yes" puts Yes first, since false sorts before true. The timer ticks
                    // inside the nested loops that btnRestore opens.
                    utente.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(m => m.GetType().Name == "MessageBoxForm").SelectMany(Copione.Tutti).OfType<Button>()
                        .OrderBy(b => b.Text.Replace("&", "") != "Yes").FirstOrDefault()?.PerformClick();
                    utente.Start();
                    Copione.Clic(f, "btnRestore");
                    // Stopped once the restore has returned, so it cannot answer later boxes.
                    utente.Dispose();
                }).Cartella(daArchivi ? Path.GetDirectoryName(dipendenti) : Copione.CartellaNuova())
                .Con<Utilita.Utilita>(f => Copione.Clic(f, "btnAnnulla"))
                .Esegui(() => Apri(cfg));

            Assert.Equal("v1", File.ReadAllText(dipendenti));
        }

        /// <summary>
        /// The archive goes to the support FTP server: pyftpdlib on 127.0.0.1:21217 (the port the code names), with the
        /// site's and the FTP server's host names pointed at 127.0.0.1 by nss_wrapper's hosts file in the child process.
        /// </summary>
        [Fact]
        public void InvioArchivio_PerFtpAlSupporto()
        {
            // Uses the first libnss_wrapper.so found in the usual library folders.
            string wrapper = new[] { "/usr/lib/x86_64-linux-gnu", "/usr/lib/aarch64-linux-gnu", "/usr/lib" }.Select(d => Path.Combine(d, "libnss_wrapper.so")).FirstOrDefault(File.Exists);
            Assert.True(wrapper != null, "libnss-wrapper is not installed");
            // The hosts file sits beside the FTP home rather than inside it, so it never counts as
            // an uploaded folder.
            string dati = Copione.CartellaNuova(), home = Copione.CartellaNuova(), hosts = Path.Combine(home, "..", Path.GetFileName(home) + ".hosts");
            Directory.CreateDirectory(Path.Combine(home, "archivi"));
            // Both host names resolve to loopback in the child, so its web and FTP calls reach
            // this machine.
            File.WriteAllText(hosts, "127.0.0.1 www.sitoweb.example\n127.0.0.1 ftp.support.example\n");
            var cfg = new ConfigurazioniSoftware(dati);
            Archivio(cfg, "Dipendenti.xml", "<Dipendenti />");
            // Runs an FTP server on port 21217 with one user whose home is the temp folder, with
            // full permissions.
            string script = "from pyftpdlib import authorizers, handlers, servers\n" +
                "a = authorizers.DummyAuthorizer(); a.add_user('<FTP_USER>', '<FTP_PASSWORD>', '" + home + "', perm='elradfmwMT')\n" +
                "handlers.FTPHandler.authorizer = a\nservers.FTPServer(('127.0.0.1', 21217), handlers.FTPHandler).serve_forever()";
            using (var server = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-c \"" + script + "\"") { UseShellExecute = false, RedirectStandardError = true }))
            {
                try
                {
                    // Waits up to 5 seconds (50 × 100 ms) for the port to accept connections.
                    for (int i = 0; i < 50 && !InAscolto(21217); i++)
                        Thread.Sleep(100);
                    // Runs this same test assembly under mono with the "invio" arguments; the
                    // child sends the archive and prints the messages it answered, joined by "|".
                    var figlio = new ProcessStartInfo("mono", "\"" + typeof(Program).Assembly.Location + "\" invio \"" + dati + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
                    figlio.EnvironmentVariables["LD_PRELOAD"] = wrapper;
                    figlio.EnvironmentVariables["NSS_WRAPPER_HOSTS"] = hosts;
                    // The passwd and group lookups point at the system files, so only host-name
                    // resolution changes.
                    figlio.EnvironmentVariables["NSS_WRAPPER_PASSWD"] = "/etc/passwd";
                    figlio.EnvironmentVariables["NSS_WRAPPER_GROUP"] = "/etc/group";
                    // Asks Mono to map path case and separators, so Windows-style paths in the
                    // code resolve.
                    figlio.EnvironmentVariables["MONO_IOMAP"] = "all";
                    using (var p = Process.Start(figlio))
                    {
                        // The output is read to the end before waiting, so a full pipe cannot
                        // stall the child.
                        string uscita = p.StandardOutput.ReadToEnd();
                        p.WaitForExit();
                        // The last message printed must be the one at index 148.
                        Assert.EndsWith(cfg.DescrizioniInLingua[148], uscita.Trim());
                    }
                }
                finally
                {
                    // Runs even if an assertion fails, so the FTP server never outlives the test.
                    server.Kill();
                }
            }
            // Exactly one folder must have arrived; its name starts with "trialuser" and it holds
            // the archive's file unchanged.
            string inviato = Assert.Single(Directory.GetDirectories(Path.Combine(home, "archivi")));
            Assert.StartsWith("trialuser", Path.GetFileName(inviato));
            Assert.Equal("<Dipendenti />", File.ReadAllText(Path.Combine(inviato, "Dipendenti.xml")));
        }

        /// <summary>
        /// A port counts as listening when a TCP connection to it on loopback succeeds; a refusal
        /// raises SocketException and gives false.
        /// </summary>
        private static bool InAscolto(int porta)
        {
            try
            {
                using (var c = new TcpClient())
                {
                    c.Connect(IPAddress.Loopback, porta);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
