using System;
using Configurazioni;

namespace Dialoghi.Tests
{
    /// <summary>
    /// The FTP test's child process (started with the host names pointed at 127.0.0.1):
    /// Dialoghi.Tests.exe invio DATA_FOLDER sends the archive from Utilita and prints the messages shown.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            var cfg = new ConfigurazioniSoftware(args[1]);
            var copione = new Copione()
                .Con<Utilita.Utilita>(f => Copione.Clic(f, "btnInvioArchivio")).Rispondi("Yes").Rispondi("OK");
            copione.Esegui(() => new Utilita.Utilita { ConfigurazioniSoftware = cfg });
            Console.WriteLine(string.Join("|", copione.Messaggi.ConvertAll(m => m.Replace(Environment.NewLine, " "))));
            return 0;
        }
    }
}
