// Example: opens one dialog of the business program on a data folder.
// Usage: MONO_IOMAP=all mono Dialoghi.exe DATA_FOLDER DIALOG
using System;
using System.Windows.Forms;
using Configurazioni;

namespace Dialoghi
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            // With fewer than two arguments the usage goes to standard error and the exit code is
            // 2, the same code as for an unknown dialog name.
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: Dialoghi.exe DATA_FOLDER DIALOG   (Registrazione | Parametri | Utilita | Excel | Word | Visualizza | Segnalazione NOTE)");
                return 2;
            }
            var configurazioni = new ConfigurazioniSoftware(args[0]);
            Form dialogo;
            // The dialog name is lowered with the invariant culture before matching, so "Excel",
            // "EXCEL" and "excel" all open the same case.
            switch (args[1].ToLowerInvariant())
            {
                case "registrazione":
                    dialogo = new Registrazione.Registrazione { ConfigurazioniSoftware = configurazioni };
                    break;
                case "parametri":
                    dialogo = new Opzioni.Parametri { ConfigurazioniSoftware = configurazioni };
                    break;
                case "utilita":
                    dialogo = new Utilita.Utilita { ConfigurazioniSoftware = configurazioni };
                    break;
                case "excel":
                    // the employees of the data folder in a grid, exported to a workbook shown in its window
                    var righe = new System.Data.DataTable();
                    righe.Columns.Add("Cognome");
                    righe.Columns.Add("Nome");
                    righe.Columns.Add("DataAssunzione", typeof(DateTime));
                    // The list from Load(string.Empty) is read twice in this switch, here row by
                    // row and in the word case through ConvertAll, each time from a fresh
                    // Dipendenti bound to the same configuration.
                    foreach (DipendenteClass d in new Dipendenti { ConfigurazioniSoftware = configurazioni }.Load(string.Empty))
                        righe.Rows.Add(d.Cognome, d.Nome, d.DataAssunzione);
                    // One text grid column is declared per table column, with the table column
                    // name as both data field and caption, before SetDataBinding binds the grid
                    // with holdFields true.
                    var griglia = new MyDataGrid { Caption = "Dipendenti" };
                    foreach (System.Data.DataColumn colonna in righe.Columns)
                        griglia.Columns.Add(new MyDataGridTextColumn { DataField = colonna.ColumnName, Caption = colonna.ColumnName });
                    dialogo = new Form { Text = "Excel" };
                    dialogo.Controls.Add(griglia);
                    griglia.SetDataBinding(righe.DefaultView, string.Empty, true);
                    // The export starts on Shown, so it runs once, after the window with its bound
                    // grid is first displayed; closing the window still ends Application.Run
                    // below.
                    dialogo.Shown += (s, e) => new Excel.ExportToExcel { ConfigurazioniSoftware = configurazioni, GridToExport = griglia, FieldElaborazione = "Cognome" }.Run();
                    break;
                case "word":
                    // the badges of the data folder's employees, saved in DATA_FOLDER/Tesserini
                    string tesserini = configurazioni.CartellaDati + "/Tesserini/";
                    System.IO.Directory.CreateDirectory(tesserini);
                    var word = new WordExport.ExportToWord { ConfigurazioniSoftware = configurazioni };
                    // Each name reported through ContinuaElaborazione is echoed to standard output
                    // while the badges are produced.
                    word.ContinuaElaborazione += nome => Console.WriteLine(nome);
                    // The word case passes only the employee codes and returns 0 at once, with no
                    // window and no Application.Run.
                    word.DipendentiTesserinoRun(new Dipendenti { ConfigurazioniSoftware = configurazioni }.Load(string.Empty).ConvertAll(d => d.Codice), tesserini);
                    Console.WriteLine("Saved in " + tesserini);
                    return 0;
                case "visualizza":
                    dialogo = new Calendario.Visualizza { ConfigurazioniSoftware = configurazioni };
                    break;
                case "segnalazione":
                    // the note given on the command line, due today
                    var nota = new AppuntoClass { DataSegnalazione = DateTime.Today, Nota = args.Length > 2 ? args[2] : string.Empty, DaSegnalare = true };
                    dialogo = new Appunti.Segnalazione { ConfigurazioniSoftware = configurazioni, AppuntoVisualizzato = nota };
                    break;
                default:
                    Console.Error.WriteLine("Unknown dialog: " + args[1]);
                    return 2;
            }
            // Here the dialog is the start window: a registration closes it.
            configurazioni.frmAvvio = dialogo;
            // Application.Run blocks until the dialog closes; only then does Main return 0.
            Application.Run(dialogo);
            return 0;
        }
    }
}
