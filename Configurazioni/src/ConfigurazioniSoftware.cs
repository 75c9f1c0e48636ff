using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

[assembly: System.Reflection.AssemblyVersion("1.0.0.0")]

namespace Configurazioni
{
    /// <summary>
    /// The program's settings, user, language texts, folders and the standard layout of the dialogs.
    /// Shipped files (texts, SQL scripts, templates) are read from the folder Files beside this library;
    /// the user's data (settings, user, archives, backgrounds, photos) live in the data folder given.
    /// </summary>
    public class ConfigurazioniSoftware
    {
        private static readonly char S = Path.DirectorySeparatorChar;

        public ConfigurazioniSoftware(string cartellaDati)
        {
            CartellaDati = Path.GetFullPath(cartellaDati).TrimEnd('\\', '/');
            MainDirectory = Path.Combine(Path.GetDirectoryName(typeof(ConfigurazioniSoftware).Assembly.Location), "Files");
            PercorsoFilesDB = CartellaDati + S + "Archivi" + S;
            PercorsoFilesSfondi = CartellaDati + S + "Sfondi" + S;
            PercorsoFilesFoto = CartellaDati + S + "Foto" + S;
            PercorsoFilesDoc = MainDirectory + S + "Doc" + S;
            Directory.CreateDirectory(PercorsoFilesDB);
            CurrentOptions = OpzioniClass.Carica(CartellaDati + S + "Opzioni.xml");
            CurrentUser = UserClass.Carica(CartellaDati + S + "Utente.xml");
            if (CurrentUser.DataPrimoAvvio == DateTime.MinValue)
            {
                CurrentUser.DataPrimoAvvio = DateTime.Today;
                CurrentUser.Write();
            }
            DescrizioniInLingua = new DescrizioniClass(this);
        }

        public string CartellaDati { get; }
        public string MainDirectory { get; }
        public string PercorsoFilesDB { get; }
        public string PercorsoFilesSfondi { get; }
        public string PercorsoFilesFoto { get; }
        public string PercorsoFilesDoc { get; }
        public ConstantsClass Constants { get; } = new ConstantsClass();
        public OpzioniClass CurrentOptions { get; }
        public UserClass CurrentUser { get; }
        public DescrizioniClass DescrizioniInLingua { get; }
        /// <summary>The program's start window, closed after a registration so that the program starts again.</summary>
        public Form frmAvvio { get; set; }

        public ImageList imlStandard { get; } = Immagini(16, "HELP", "ELIMINA", "APRI", "SALVA", "ABBANDONA", "STAMPA", "VIDEO");
        public ImageList imlMenu { get; } = Immagini(32, "ESCI", "MAIL", "REGISTRA");
        public ImageList imlCheck { get; } = Immagini(16, "ON", "OFF");

        // Blank placeholder images under the keys the dialogs ask for.
        private static ImageList Immagini(int lato, params string[] chiavi)
        {
            var lista = new ImageList { ImageSize = new Size(lato, lato) };
            foreach (var chiave in chiavi)
                lista.Images.Add(chiave, new Bitmap(lato, lato));
            return lista;
        }

        private CultureInfo Cultura => new CultureInfo(CurrentOptions.LinguaUtente == "ITALIANO" ? "it-IT" : "en-US");

        /// <summary>The twelve months (ID 1-12) in the user's language.</summary>
        public List<GenericListClass> GlobalMesi => Enumerable.Range(1, 12).Select(m => new GenericListClass { ID = m, Key = m.ToString("00"), Descrizione = Cultura.TextInfo.ToTitleCase(Cultura.DateTimeFormat.GetMonthName(m)) }).ToList();

        /// <summary>Start times of an appointment, every half hour from 00:00 to 23:30.</summary>
        public List<GenericListClass> GlobalOre => Ore(0);

        /// <summary>End times of an appointment, every half hour from 00:30 to 23:30, the end of Visualizza's whole-day row.</summary>
        public List<GenericListClass> GlobalOre2 => Ore(1);

        private static List<GenericListClass> Ore(int primo)
        {
            return Enumerable.Range(primo, 48 - primo).Select(i => { string ora = (i / 2).ToString("00") + ":" + (i % 2 * 30).ToString("00"); return new GenericListClass { ID = i, Key = ora, Descrizione = ora }; }).ToList();
        }

        /// <summary>Standard look of a dialog: font, border, keys reach the form first (F1).</summary>
        public void DefinizioneObjStd(Form form, string icona)
        {
            form.Font = new Font("Trebuchet MS", (float)(9d * Math.Max(Constants.Screen.Height_FattoreMoltiplicativo, 0.8d)), FontStyle.Regular, GraphicsUnit.Point);
            form.KeyPreview = true;
            form.FormBorderStyle = FormBorderStyle.FixedSingle;
            form.MaximizeBox = false;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.AutoScroll = false;
        }

        /// <summary>
        /// Gives every My* control its text (toolbar buttons their tooltip) from DescrizioniInLingua[IndiceDescrizione]
        /// and places it in the rows and columns given by PosizioneRiga / PosizioneColonna, inside panels too
        /// (a 0 leaves that coordinate to the dialog); a panel's label that does not size itself gets at least its font's height.
        /// Then focuses controlloFocus, if given.
        /// </summary>
        public void ConfigurazioneStandardOggetti(Control contenitore, Control controlloFocus)
        {
            Disponi(contenitore);
            controlloFocus?.Select();
        }

        private void Disponi(Control contenitore)
        {
            double fx = Constants.Screen.Width_FattoreMoltiplicativo, fy = Constants.Screen.Height_FattoreMoltiplicativo;
            bool pannello = contenitore is MyPanel;
            int inizioY = pannello ? 3 : (int)(15 * fy), inizioX = pannello ? 0 : (int)(20 * fx);
            var larghezze = new SortedDictionary<int, int>();
            var altezze = new SortedDictionary<int, int>();
            foreach (Control c in contenitore.Controls)
            {
                if (c is MyToolBar barra)
                {
                    foreach (ToolBarButton b in barra.Buttons)
                        if (b is MyToolBarButton mb && mb.IndiceDescrizione > 0)
                            b.ToolTipText = DescrizioniInLingua[mb.IndiceDescrizione];
                    inizioY += barra.Height;
                }
                if (!(c is IMyObject o))
                    continue;
                if (o.IndiceDescrizione > 0)
                    c.Text = DescrizioniInLingua[o.IndiceDescrizione];
                if (c is MyButton pulsante && !pulsante.AutoSize)
                    pulsante.Size = new Size(Math.Max((int)(90 * fx), TextRenderer.MeasureText(pulsante.Text, pulsante.Font).Width + 20), Math.Max(pulsante.Height, (int)(28 * fy)));
                if (pannello && c is MyLabel etichetta && !etichetta.AutoSize)
                    etichetta.Height = Math.Max(etichetta.Height, etichetta.PreferredHeight);
                if (c is MyPanel)
                {
                    Disponi(c);
                    c.Size = c.GetPreferredSize(Size.Empty);
                }
                if (o.PosizioneColonna > 0)
                    larghezze[o.PosizioneColonna] = Math.Max(larghezze.TryGetValue(o.PosizioneColonna, out int l) ? l : 0, c.Width);
                if (o.PosizioneRiga > 0)
                    altezze[o.PosizioneRiga] = Math.Max(altezze.TryGetValue(o.PosizioneRiga, out int a) ? a : 0, c.Height);
            }
            var colonne = Posizioni(larghezze, inizioX, (int)(10 * fx));
            var righe = Posizioni(altezze, inizioY, (int)(8 * fy));
            foreach (Control c in contenitore.Controls)
            {
                if (!(c is IMyObject o))
                    continue;
                if (o.PosizioneColonna > 0)
                    c.Left = colonne[o.PosizioneColonna];
                if (o.PosizioneRiga > 0)
                    c.Top = righe[o.PosizioneRiga] + (altezze[o.PosizioneRiga] - c.Height) / 2;
            }
        }

        // Start of each row (column): after the previous ones and their largest control.
        private static Dictionary<int, int> Posizioni(SortedDictionary<int, int> misure, int inizio, int spazio)
        {
            var posizioni = new Dictionary<int, int>();
            int corrente = inizio;
            foreach (var m in misure)
            {
                posizioni[m.Key] = corrente;
                corrente += m.Value + spazio;
            }
            return posizioni;
        }

        /// <summary>Opens the online help on the topic; without a connection it tells so.</summary>
        public void Help_Avvia(string argomento)
        {
            string pagina = Constants.Site.WebUrl + "/help/?software=" + Constants.Application.NomeSoftware + "&lang=" + CurrentOptions.LinguaUtente.ToLower() + "&topic=" + Uri.EscapeDataString(argomento);
            try
            {
                if (new FunzioniComuni.GestioneWeb().WebSiteIsAvailable())
                {
                    Process.Start(pagina);
                    return;
                }
            }
            catch (Exception)
            {
            }
            MessageBox.Show(DescrizioniInLingua[Constants.Messages.Connessione] + Environment.NewLine + pagina, DescrizioniInLingua[3] + " - " + argomento, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>The vendor's page that takes a request (e.g. a test licence) for this user and this machine.</summary>
        public string GetSoftwareRequestsPage(Licenza licenza, RequestTypeEnum tipoRichiesta)
        {
            return Constants.Site.WebUrl + "/requests.php?software=" + Uri.EscapeDataString(Constants.Application.NomeSoftware) + "&version=" + Constants.Application.Versione
                + "&request=" + tipoRichiesta + "&code=" + licenza.CodiceRichiesta + "&email=" + Uri.EscapeDataString(CurrentUser.Mail)
                + "&name=" + Uri.EscapeDataString(CurrentUser.RagioneSociale.Length > 0 ? CurrentUser.RagioneSociale : (CurrentUser.Cognome + " " + CurrentUser.Nome).Trim());
        }
    }

    public class ConstantsClass
    {
        public ApplicationClass Application { get; } = new ApplicationClass();
        public ScreenClass Screen { get; } = new ScreenClass();
        public KeyClass Key { get; } = new KeyClass();
        public MessagesClass Messages { get; } = new MessagesClass();
        public StandardDescriptionsClass StandardDescriptions { get; } = new StandardDescriptionsClass();
        public SiteClass Site { get; } = new SiteClass();

        public class ApplicationClass
        {
            public string Versione => typeof(ConfigurazioniSoftware).Assembly.GetName().Version.ToString(2);
            public string NomeSoftware => "GestioneOrari";
        }

        /// <summary>Scale of the layout: the dialogs are drawn for 1024 x 768.</summary>
        public class ScreenClass
        {
            public double Width_FattoreMoltiplicativo => System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width / 1024d;
            public double Height_FattoreMoltiplicativo => System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height / 768d;
        }

        public class KeyClass
        {
            public Keys Help => Keys.F1;
            public Keys Salva => Keys.F2;
            public Keys Abbandona => Keys.F3;
        }

        /// <summary>Indexes of the message texts.</summary>
        public class MessagesClass
        {
            public int Attenzione => 2;
            public int Connessione => 4;
            public int EliminaRigaGrid => 5;
        }

        /// <summary>Indexes of the standard captions.</summary>
        public class StandardDescriptionsClass
        {
            public int Versione => 1;
            public int Annulla => 9;
            public int OK => 17;
        }

        public class SiteClass
        {
            public string WebUrl => "http://www.sitoweb.example";
            public string ArchiviPath => "/archivi";
        }
    }
}
