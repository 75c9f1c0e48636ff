/*
 * A maintenance window for the program's data archive folder (PercorsoFilesDB). It deletes
 * employee files or GestioneOrari files, either for every year folder or for one year and month,
 * backs the folder up to a chosen location, restores it from such a backup, and uploads its XML
 * files to a remote server. The constructor attaches the form events and creates the checkboxes
 * and toolbar through property setters that wire their handlers. Load builds every control from
 * ConfigurazioniSoftware and then calls ConfiguraOggetti for the pixel layout. The two checkboxes
 * enable and disable the year and month inputs, and btnOK_Click reads those same states to decide
 * what to delete.
 */
namespace Utilita
{
    using Configurazioni;

    using FunzioniComuni;

    using Microsoft.VisualBasic;

    using Microsoft.VisualBasic.CompilerServices;

    using System;


    using System.ComponentModel;

    using System.Diagnostics;

    using System.Drawing;

    using System.IO;

    using System.Runtime.CompilerServices;

    using System.Threading;

    using System.Windows.Forms;
    /// <summary>
    /// The form reads descriptions, paths and options from ConfigurazioniSoftware in Load, in the
    /// key handler and in every button handler, so that property must be assigned before the form
    /// is shown.
    /// </summary>
    [DesignerGenerated]
    public class Utilita : MyForm
    {

        // Form esegue l'override del metodo Dispose per pulire l'elenco dei componenti.
        [DebuggerNonUserCode]
        protected override void Dispose(bool disposing)
        {
            // Only an explicit Dispose(true) releases the designer container; the finalizer path
            // passes false and leaves managed objects alone before the base class runs.
            if (disposing && components is not null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        // Richiesto da Progettazione Windows Form
        private IContainer components;

        private ConfigurazioniSoftware _ConfigurazioniSoftware;

        /// <summary>
        /// A plain pass-through with no validation. It cannot be set until the constructor has
        /// returned, which is why all layout that depends on it waits for the Load event.
        /// </summary>
        public ConfigurazioniSoftware ConfigurazioniSoftware
        {
            get => _ConfigurazioniSoftware;

            set => _ConfigurazioniSoftware = value;
        }

        /// <summary>
        /// FunzioniFiles runs every existence test, delete and copy on the archive folders.
        /// FunzioniWeb performs the availability check, the FTP session and the upload, and
        /// FunzioniStringhe builds month suffixes and the upload folder identifier.
        /// </summary>
        private readonly FormattaStringhe FunzioniStringhe = new();

        private readonly GestioneFiles FunzioniFiles = new();

        private readonly GestioneWeb FunzioniWeb = new();

        /// <summary>
        /// Controls created in field initializers get their text from the IndiceDescrizione set in
        /// Load, and they are added to the form or to panelOrari only there.
        /// </summary>
        private readonly MyLabel lblDipendenti = new(1.0);

        private readonly MyLabel lblOrari = new(1.0);

        private readonly MyLabel lblOrariAll = new(1.0);

        private readonly MyLabel lblOrariAnno = new(1.0);

        private readonly MyLabel lblOrariMese = new(1.0);
        /// <summary>
        /// The setter detaches CheckStateChanged from the old instance before storing the new one
        /// and attaching to it. Replacing the checkbox therefore never leaves a handler on a
        /// discarded control or subscribes it twice. Synchronized locks the instance during the
        /// swap.
        /// </summary>
        private MyCheckBox chkDipendenti
        {
            get => _chkDipendenti;

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler handler = chkDipendenti_CheckStateChanged;
                if (_chkDipendenti is not null)
                {
                    _chkDipendenti.CheckStateChanged -= handler;
                }

                _chkDipendenti = value;

                if (_chkDipendenti is not null)
                {
                    _chkDipendenti.CheckStateChanged += handler;
                }
            }
        }

        private MyCheckBox _chkDipendenti;

        private readonly MyPanel panelOrari = new();
        /// <summary>
        /// Same handler-swapping setter as chkDipendenti, used for the checkbox that targets
        /// GestioneOrari files in every year folder.
        /// </summary>
        private MyCheckBox chkOrariAll
        {
            get => _chkOrariAll;

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                EventHandler handler = chkOrariAll_CheckStateChanged;
                if (_chkOrariAll is not null)
                {
                    _chkOrariAll.CheckStateChanged -= handler;
                }

                _chkOrariAll = value;

                if (_chkOrariAll is not null)
                {
                    _chkOrariAll.CheckStateChanged += handler;
                }
            }
        }

        private MyCheckBox _chkOrariAll;

        /// <summary>
        /// The year box. Its limits are set in Load, and its Enabled state is what btnOK_Click uses
        /// to decide whether a single year is deleted.
        /// </summary>
        private readonly MyNumericBox txtOrariAnno = new();

        /// <summary>
        /// A drop-down whose first entry has ID 0; btnOK_Click treats 0 as every month of the year.
        /// </summary>
        private readonly MyComboBox cmbOrariMese = new(1.0);

        private readonly MyButton btnBackup = new(1.0);

        private readonly MyButton btnRestore = new(1.0);

        private readonly MyButton btnInvioArchivio = new(1.0);

        private readonly MyButton btnOK = new(1.0);

        private readonly MyButton btnAnnulla = new(1.0);
        /// <summary>
        /// Unlike the checkbox setters, this one only stores the value; ButtonClick is attached
        /// later, in Load.
        /// </summary>
        private MyToolBar tlbStandard
        {
            get => _tlbStandard;

            [MethodImpl(MethodImplOptions.Synchronized)]
            set => _tlbStandard = value;
        }

        private MyToolBar _tlbStandard;

        private readonly MyToolBarButton tlbBtnHelp = new();

        // Required by the Windows Form Designer

        [DebuggerStepThrough]
        private void InitializeComponent()
        {
            components = new Container();
            AutoScaleMode = AutoScaleMode.Font;
            Text = "Eliminazione";
        }

        /// <summary>
        /// Handlers are attached before InitializeComponent. Assigning the checkboxes through their
        /// properties is what wires their CheckStateChanged handlers, because assigning the backing
        /// fields would skip that.
        /// </summary>
        public Utilita()
        {
            Load += Utilita_Load;
            KeyPress += Utilita_KeyPress;
            KeyDown += Utilita_KeyDown;
            FormClosing += Utilita_FormClosing;
            chkDipendenti = new MyCheckBox();
            chkOrariAll = new MyCheckBox();
            tlbStandard = new MyToolBar();
            InitializeComponent();
        }

        private void Utilita_Load(object sender, EventArgs e)
        {
            Utilita_Load_EventHandler();
        }

        /// <summary>
        /// The form stays hidden while controls are added and positioned, and it is made visible
        /// only after ConfiguraOggetti has sized everything. The button Click handlers are attached
        /// here, once per load.
        /// </summary>
        private void Utilita_Load_EventHandler()
        {
            tlbStandard.ButtonClick += tlbStandard_ButtonClick;
            btnBackup.Click += btnBackup_Click;
            btnRestore.Click += btnRestore_Click;
            btnInvioArchivio.Click += btnInvioArchivio_Click;
            btnOK.Click += btnOK_Click;
            btnAnnulla.Click += btnAnnulla_Click;

            Visible = false;

            ConfigurazioniSoftware.DefinizioneObjStd(this, "");

            // The title is a localized description followed by the localized version label and the
            // application version constant in parentheses.
            Text = ConfigurazioniSoftware.DescrizioniInLingua[709] + " (" + ConfigurazioniSoftware.DescrizioniInLingua[ConfigurazioniSoftware.Constants.StandardDescriptions.Versione] + " " + ConfigurazioniSoftware.Constants.Application.Versione + ")";

            // The Tag "HELP" is the value tlbStandard_ButtonClick compares against, so every
            // toolbar button needs a non-null Tag.
            tlbStandard.Buttons.Add(tlbBtnHelp);
            tlbStandard.ImageList = ConfigurazioniSoftware.imlStandard;
            tlbBtnHelp.ImageKey = "HELP";
            tlbBtnHelp.IndiceDescrizione = 3;
            tlbBtnHelp.Tag = "HELP";

            Controls.Add(tlbStandard);

            lblOrari.IndiceDescrizione = 711;
            Controls.Add(lblOrari);

            panelOrari.PosizioneRiga = 1;
            Controls.Add(panelOrari);

            // Positions are row and column values chained from one control to the next.
            // chkDipendenti sits at row 1, column 1, and chkOrariAll at row 2, column 1. The month
            // label, combo, year label and year box fill row 3 in columns 1 to 4, and btnOK takes
            // row 4. Moving one control shifts every control derived from it.
            chkDipendenti.PosizioneRiga = 1;
            chkDipendenti.PosizioneColonna = 1;
            panelOrari.Controls.Add(chkDipendenti);

            lblDipendenti.IndiceDescrizione = 710;
            lblDipendenti.PosizioneRiga = chkDipendenti.PosizioneRiga;
            panelOrari.Controls.Add(lblDipendenti);

            chkOrariAll.PosizioneRiga = chkDipendenti.PosizioneRiga + 1;
            chkOrariAll.PosizioneColonna = chkDipendenti.PosizioneColonna;
            panelOrari.Controls.Add(chkOrariAll);

            lblOrariAll.IndiceDescrizione = 713;
            lblOrariAll.PosizioneRiga = chkOrariAll.PosizioneRiga;
            panelOrari.Controls.Add(lblOrariAll);

            lblOrariMese.IndiceDescrizione = 82;
            lblOrariMese.PosizioneRiga = chkOrariAll.PosizioneRiga + 1;
            lblOrariMese.PosizioneColonna = chkOrariAll.PosizioneColonna;
            panelOrari.Controls.Add(lblOrariMese);

            cmbOrariMese.PosizioneRiga = lblOrariMese.PosizioneRiga;
            cmbOrariMese.PosizioneColonna = lblOrariMese.PosizioneColonna + 1;
            cmbOrariMese.DropDownStyle = ComboBoxStyle.DropDownList;
            panelOrari.Controls.Add(cmbOrariMese);

            // An extra entry with ID 0 is placed before the GlobalMesi items, so index 0 is always
            // the whole-year choice. Load and both checkbox handlers reset to that index.
            var allMonths = new GenericListClass();
            allMonths.ID = 0;
            allMonths.Descrizione = ConfigurazioniSoftware.DescrizioniInLingua[712];
            cmbOrariMese.Items.Add(allMonths);
            foreach (GenericListClass item in ConfigurazioniSoftware.GlobalMesi)
                cmbOrariMese.Items.Add(item);
            // The members are set after the items are added. Each item shows its Descrizione, and
            // the code reads its ID straight from SelectedItem rather than through SelectedValue.
            cmbOrariMese.ValueMember = "ID";
            cmbOrariMese.DisplayMember = "Descrizione";
            cmbOrariMese.SelectedIndex = 0;

            lblOrariAnno.IndiceDescrizione = 83;
            lblOrariAnno.PosizioneRiga = lblOrariMese.PosizioneRiga;
            lblOrariAnno.PosizioneColonna = cmbOrariMese.PosizioneColonna + 1;
            panelOrari.Controls.Add(lblOrariAnno);

            txtOrariAnno.PosizioneRiga = lblOrariAnno.PosizioneRiga;
            txtOrariAnno.PosizioneColonna = lblOrariAnno.PosizioneColonna + 1;
            txtOrariAnno.Definisci_Limiti(9999, 2000, 0);
            // The box starts empty here, and ConfiguraOggetti then fills it with the current year.
            txtOrariAnno.Text = string.Empty;
            panelOrari.Controls.Add(txtOrariAnno);

            btnBackup.IndiceDescrizione = 756;
            Controls.Add(btnBackup);

            btnRestore.IndiceDescrizione = 757;
            Controls.Add(btnRestore);

            btnInvioArchivio.IndiceDescrizione = 726;
            Controls.Add(btnInvioArchivio);

            // btnOK is the only button added to panelOrari, on the row below the year box. Its
            // Left is therefore relative to the panel, while the other buttons are placed on the
            // form.
            btnOK.IndiceDescrizione = ConfigurazioniSoftware.Constants.StandardDescriptions.OK;
            btnOK.PosizioneRiga = txtOrariAnno.PosizioneRiga + 1;
            panelOrari.Controls.Add(btnOK);

            btnAnnulla.IndiceDescrizione = ConfigurazioniSoftware.Constants.StandardDescriptions.Annulla;
            Controls.Add(btnAnnulla);

            // inizializzo il form
            ConfiguraOggetti();

            Visible = true;
        }

        /// <summary>
        /// Turns Enter into a Tab keystroke so that Enter moves focus to the next control.
        /// </summary>
        private void Utilita_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                SendKeys.Send("\t");
            }
        }

        /// <summary>
        /// The help key opens the same topic as the toolbar help button: the Italian topic when
        /// LinguaUtente is exactly "ITALIANO", otherwise the English one.
        /// </summary>
        private void Utilita_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == ConfigurazioniSoftware.Constants.Key.Help)
            {
                if (ConfigurazioniSoftware.CurrentOptions.LinguaUtente == "ITALIANO")
                {
                    ConfigurazioniSoftware.Help_Avvia("Utilità");
                }
                else
                {
                    ConfigurazioniSoftware.Help_Avvia("Delete File");
                }
            }
        }

        private void Utilita_FormClosing(object sender, FormClosingEventArgs e)
        {
            Dispose();
        }

        /// <summary>
        /// Runs after the standard configuration has given the controls their sizes, then turns
        /// those sizes into pixel positions. Every gap is scaled by the screen factors. With
        /// Width_FattoreMoltiplicativo at 1.5, for example, the 10-unit gap becomes 15, so
        /// lblDipendenti.Left equals chkDipendenti.Left plus its width plus 15.
        /// </summary>
        private void ConfiguraOggetti()
        {
            ConfigurazioniSoftware.ConfigurazioneStandardOggetti(this, null);

            tlbBtnHelp.ToolTipText = tlbBtnHelp.ToolTipText + " (" + ConfigurazioniSoftware.Constants.Key.Help.ToString() + ")";

            lblDipendenti.Left = (int)Math.Round(chkDipendenti.Left + chkDipendenti.Width + 10d * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo);
            lblOrariAll.Left = (int)Math.Round(chkOrariAll.Left + chkOrariAll.Width + 10d * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo);
            txtOrariAnno.Text = DateAndTime.Now.Date.Year.ToString();

            panelOrari.Left = (int)Math.Round(20d * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo);

            // The three action buttons take the panel's width and btnOK's height. They are stacked
            // under the panel with a 20-unit gap, then 15-unit gaps between them, all scaled by
            // the height factor.
            btnBackup.Width = panelOrari.Width;
            btnBackup.Height = btnOK.Height;
            btnBackup.Top = (int)Math.Round(panelOrari.Top + panelOrari.Height + 20d * ConfigurazioniSoftware.Constants.Screen.Height_FattoreMoltiplicativo);
            // Because btnBackup.Width was just set to the panel width, the offset (panel width −
            // button width) / 2 is 0, so the button lines up with panelOrari.Left.
            btnBackup.Left = (int)Math.Round(panelOrari.Left + (panelOrari.Width - btnBackup.Width) / 2d);

            btnRestore.Width = btnBackup.Width;
            btnRestore.Height = btnOK.Height;

            btnInvioArchivio.Width = btnBackup.Width;
            btnInvioArchivio.Height = btnOK.Height;

            btnRestore.Top = (int)Math.Round(btnBackup.Top + btnBackup.Height + 15d * ConfigurazioniSoftware.Constants.Screen.Height_FattoreMoltiplicativo);
            btnRestore.Left = btnBackup.Left;

            btnInvioArchivio.Top = (int)Math.Round(btnRestore.Top + btnRestore.Height + 15d * ConfigurazioniSoftware.Constants.Screen.Height_FattoreMoltiplicativo);
            btnInvioArchivio.Left = btnBackup.Left;

            btnAnnulla.Top = (int)Math.Round(btnInvioArchivio.Top + btnInvioArchivio.Height + 20d * ConfigurazioniSoftware.Constants.Screen.Height_FattoreMoltiplicativo);
            // Annulla is right-aligned with the panel's right edge, and that edge then sets the
            // form width.
            btnAnnulla.Left = panelOrari.Left + panelOrari.Width - btnAnnulla.Width;

            // No panelOrari.Left is added because btnOK is a child of the panel. With a 300-pixel
            // panel and a 100-pixel button, Left becomes 100.
            btnOK.Left = (int)Math.Round((double)(panelOrari.Width - btnOK.Width) / 2);

            // The form size wraps the bottom-right button with a scaled margin of 20 on the right
            // and 45 below.
            Width = (int)Math.Round(btnAnnulla.Left + btnAnnulla.Width + 20d * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo);
            Height = (int)Math.Round(btnAnnulla.Top + btnAnnulla.Height + 45d * ConfigurazioniSoftware.Constants.Screen.Height_FattoreMoltiplicativo);

            // Inizializzo il form caricando l'immagine di sfondo
            if (ConfigurazioniSoftware.CurrentOptions.FileSfondo.Length > 0 && FunzioniFiles.File.TestaEsistenza(ConfigurazioniSoftware.CurrentOptions.FileSfondo))
            {
                // The image is loaded only when the configured path is non-empty and the file
                // exists. Image.FromFile keeps that file open for as long as the image lives.
                BackgroundImage = Image.FromFile(ConfigurazioniSoftware.CurrentOptions.FileSfondo);
            }

            // posiziono la barra degli strumenti all'ultimo bottone a destra
            tlbStandard.ToolTip.Left = Width - tlbStandard.ToolTip.Width;
            tlbStandard.ToolTip.Height = tlbStandard.Height;

            // Centering comes last, after Width and Height are final, so that it uses the real
            // size.
            CenterToScreen();
        }

        private void btnAnnulla_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Checking this box makes it exclusive: no GestioneOrari deletion can happen together with
        /// the employee deletion. Unchecking chkOrariAll comes first because that may fire its
        /// handler, which refills and enables the year and month. The lines after it then clear and
        /// disable them again.
        /// </summary>
        private void chkDipendenti_CheckStateChanged(object sender, EventArgs e)
        {
            if (chkDipendenti.Checked)
            {
                chkOrariAll.Checked = false;
                chkOrariAll.Enabled = false;
                txtOrariAnno.Text = string.Empty;
                txtOrariAnno.Enabled = false;
                cmbOrariMese.Enabled = false;
            }
            else
            {
                chkOrariAll.Enabled = true;
                txtOrariAnno.Text = DateAndTime.Now.Date.Year.ToString();
                txtOrariAnno.Enabled = true;
                cmbOrariMese.Enabled = true;
            }

            // Both branches return the month to the whole-year entry, so a month chosen earlier
            // never carries over.
            cmbOrariMese.SelectedIndex = 0;
        }

        /// <summary>
        /// Checking this box selects every year folder, so the year and month inputs are cleared
        /// and disabled. Unchecking it restores the current year.
        /// </summary>
        private void chkOrariAll_CheckStateChanged(object sender, EventArgs e)
        {
            if (chkOrariAll.Checked)
            {
                txtOrariAnno.Text = string.Empty;
                txtOrariAnno.Enabled = false;
                cmbOrariMese.Enabled = false;
            }
            else
            {
                txtOrariAnno.Text = DateAndTime.Now.Date.Year.ToString();
                txtOrariAnno.Enabled = true;
                cmbOrariMese.Enabled = true;
            }

            cmbOrariMese.SelectedIndex = 0;
        }

        private void tlbStandard_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
        {
            // ToString is called on Tag with no null check, so every button on this toolbar must
            // carry a Tag.
            string key = e.Button.Tag.ToString();
            if (key == "HELP")
            {
                if (ConfigurazioniSoftware.CurrentOptions.LinguaUtente == "ITALIANO")
                {
                    ConfigurazioniSoftware.Help_Avvia("Utilità");
                }
                else
                {
                    ConfigurazioniSoftware.Help_Avvia("Delete File");
                }
            }
        }

        /// <summary>
        /// The confirmation text mirrors the branches taken below. The employee line appears when
        /// chkDipendenti is checked. Then comes either the every-year line or, when the year box is
        /// enabled, the year line with the month and year or the year alone. Both boxes use No as
        /// their default button.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            // Cancellazione file
            int i, Mese;
            string S;

            // Verifico se l' utente è sicuro di voler agire sui files dati...
            S = ConfigurazioniSoftware.DescrizioniInLingua[121] + Environment.NewLine + Environment.NewLine;
            // SelectedItem is cast without a check. This relies on the combo always having a
            // selection, which Load and both checkbox handlers keep by resetting it to index 0.
            Mese = ((GenericListClass)cmbOrariMese.SelectedItem).ID;
            if (chkDipendenti.Checked)
            {
                S = S + ConfigurazioniSoftware.DescrizioniInLingua[122] + Environment.NewLine;
            }

            if (chkOrariAll.Checked)
            {
                S += ConfigurazioniSoftware.DescrizioniInLingua[126];
            }
            else if (txtOrariAnno.Enabled)
            {
                S += ConfigurazioniSoftware.DescrizioniInLingua[127];
                if (Mese > 0)
                    S = S + " (" + ConfigurazioniSoftware.DescrizioniInLingua[128] + ": " + cmbOrariMese.Text + " - " + txtOrariAnno.Text + ")";
                else
                    S = S + " (" + ConfigurazioniSoftware.DescrizioniInLingua[129] + ": " + txtOrariAnno.Text + ")";
            }

            S += Environment.NewLine;
            S += Environment.NewLine;
            S += ConfigurazioniSoftware.DescrizioniInLingua[130];

            // Verifica cancellazione file
            if (MessageBox.Show(S, ConfigurazioniSoftware.DescrizioniInLingua[ConfigurazioniSoftware.Constants.Messages.Attenzione], MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.No)
            {
                // A second, separate confirmation is required before any file is touched.
                // Answering No to either box ends the method with nothing deleted.
                if (MessageBox.Show(ConfigurazioniSoftware.DescrizioniInLingua[131] + Environment.NewLine + ConfigurazioniSoftware.DescrizioniInLingua[132], ConfigurazioniSoftware.DescrizioniInLingua[ConfigurazioniSoftware.Constants.Messages.Attenzione], MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.No)
                {
                    Cursor = Cursors.WaitCursor;

                    // Cancellazione
                    if (chkDipendenti.Checked)
                    {
                        // The file names are concatenated directly onto PercorsoFilesDB, which
                        // therefore has to end with a path separator.
                        FunzioniFiles.File.Delete(ConfigurazioniSoftware.PercorsoFilesDB + "Dipendenti.xml");
                        FunzioniFiles.File.Delete(ConfigurazioniSoftware.PercorsoFilesDB + "DipendentiOreStandard.xml");
                    }

                    if (chkOrariAll.Checked)
                    {
                        // Only the immediate subfolders of PercorsoFilesDB are scanned. Files
                        // whose upper-cased name starts with GESTIONEORARI are deleted, and files
                        // lying directly in PercorsoFilesDB are not touched.
                        var Directories = Directory.GetDirectories(ConfigurazioniSoftware.PercorsoFilesDB);
                        for (i = 0; i <= Directories.Length - 1; i++)
                        {
                            var DirPath = Directories[i];
                            var Files = Directory.GetFiles(DirPath);
                            for (int j = 0; j <= Files.Length - 1; j++)
                            {
                                var FilePath = Files[j];
                                if (Path.GetFileName(FilePath).ToUpper().StartsWith("GESTIONEORARI", StringComparison.Ordinal))
                                {
                                    FunzioniFiles.File.Delete(FilePath);
                                }
                            }

                            // The file list is read again after the deletions. A folder is removed
                            // only when nothing at all is left in it, so folders that still hold
                            // other files are kept.
                            if (Directory.GetFiles(DirPath).Length == 0)
                            {
                                FunzioniFiles.Directory.Delete(DirPath);
                            }
                        }
                    }
                    else if (txtOrariAnno.Enabled && FunzioniFiles.Directory.TestaEsistenza(ConfigurazioniSoftware.PercorsoFilesDB + txtOrariAnno.Text))
                    {
                        if (Mese > 0)
                        {
                            // The month number gets a "0" prefix (3 becomes "03", 11 becomes
                            // "011"). It is then passed to Stringa_Destra with length 2 to build
                            // "GestioneOrari <month>.xml" inside the year folder.
                            S = ConfigurazioniSoftware.PercorsoFilesDB + txtOrariAnno.Text + "\\GestioneOrari " + FunzioniStringhe.Stringa_Destra("0" + Mese, 2) + ".xml";
                            FunzioniFiles.File.Delete(S);
                        }
                        else
                        {
                            // With month 0, one file name is built for each number from 1 to the
                            // count of GlobalMesi, using the same naming as the single-month case.
                            for (i = 1; i <= ConfigurazioniSoftware.GlobalMesi.Count; i++)
                            {
                                S = ConfigurazioniSoftware.PercorsoFilesDB + txtOrariAnno.Text + "\\GestioneOrari " + FunzioniStringhe.Stringa_Destra("0" + i, 2) + ".xml";
                                FunzioniFiles.File.Delete(S);
                            }
                        }

                        // As with every-year mode, the year folder is removed only if no files
                        // remain in it.
                        if (Directory.GetFiles(ConfigurazioniSoftware.PercorsoFilesDB + txtOrariAnno.Text).Length == 0)
                        {
                            FunzioniFiles.Directory.Delete(ConfigurazioniSoftware.PercorsoFilesDB + txtOrariAnno.Text);
                        }
                    }

                    // Unchecking fires the checkbox handlers only when a box was actually checked.
                    // Those handlers restore the current year and re-enable the inputs; otherwise
                    // the year typed by the user stays.
                    chkDipendenti.Checked = false;
                    chkOrariAll.Checked = false;
                    Cursor = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// The whole archive folder is copied into a subfolder named after NomeSoftware inside the
        /// chosen folder. The dialog starts at the last backup path when that path still exists.
        /// </summary>
        private void btnBackup_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            using var fb = new FolderBrowserDialog();
            fb.Description = ConfigurazioniSoftware.DescrizioniInLingua[758];
            if (ConfigurazioniSoftware.CurrentOptions.PercorsoBackup.Length > 0 && FunzioniFiles.Directory.TestaEsistenza(ConfigurazioniSoftware.CurrentOptions.PercorsoBackup))
            {
                fb.SelectedPath = ConfigurazioniSoftware.CurrentOptions.PercorsoBackup;
            }

            if (fb.ShowDialog() == DialogResult.OK)
            {
                if (fb.SelectedPath.Length > 0)
                {
                    // For a chosen folder <chosen>, the target is <chosen>\<NomeSoftware>, which
                    // is the folder name that restore later checks for.
                    string S = fb.SelectedPath + @"\" + ConfigurazioniSoftware.Constants.Application.NomeSoftware;
                    if (FunzioniFiles.Directory.TestaEsistenza(S))
                    {
                        // An existing target is deleted only if the user answers Yes. If they
                        // answer No, the target still exists, the check below fails, and the error
                        // message is shown without copying.
                        if (MessageBox.Show(ConfigurazioniSoftware.DescrizioniInLingua[163] + Environment.NewLine + Environment.NewLine + ConfigurazioniSoftware.DescrizioniInLingua[164], ConfigurazioniSoftware.DescrizioniInLingua[ConfigurazioniSoftware.Constants.Messages.Attenzione], MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                        {
                            FunzioniFiles.Directory.Delete(S);
                        }
                    }

                    if (!FunzioniFiles.Directory.TestaEsistenza(S))
                    {
                        FunzioniFiles.Directory.Copy(ConfigurazioniSoftware.PercorsoFilesDB, S);
                        MessageBox.Show(ConfigurazioniSoftware.DescrizioniInLingua[165], ConfigurazioniSoftware.DescrizioniInLingua[ConfigurazioniSoftware.Constants.Messages.Attenzione], MessageBoxButtons.OK, MessageBoxIcon.Information);
                        // The backup date and the chosen parent folder, not the subfolder, are
                        // saved to the options only after a successful copy. The next backup or
                        // restore dialog therefore opens at that parent.
                        ConfigurazioniSoftware.CurrentOptions.DataUltimoBackup = DateAndTime.Now;
                        ConfigurazioniSoftware.CurrentOptions.PercorsoBackup = fb.SelectedPath;
                        ConfigurazioniSoftware.CurrentOptions.Save();
                    }
                    else
                    {
                        MessageBox.Show(ConfigurazioniSoftware.DescrizioniInLingua[166], ConfigurazioniSoftware.DescrizioniInLingua[ConfigurazioniSoftware.Constants.Messages.Attenzione], MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }

            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Both the backup folder itself and its parent are accepted: when the chosen folder
        /// contains a NomeSoftware subfolder, S moves down into it.
        /// </summary>
        private void btnRestore_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            using var fb = new FolderBrowserDialog();
            fb.Description = ConfigurazioniSoftware.DescrizioniInLingua[759];
            if (ConfigurazioniSoftware.CurrentOptions.PercorsoBackup.Length > 0 && FunzioniFiles.Directory.TestaEsistenza(ConfigurazioniSoftware.CurrentOptions.PercorsoBackup))
            {
                fb.SelectedPath = ConfigurazioniSoftware.CurrentOptions.PercorsoBackup;
            }

            if (fb.ShowDialog() == DialogResult.OK)
            {
                if (fb.SelectedPath.Length > 0)
                {
                    string S = fb.SelectedPath;
                    if (FunzioniFiles.Directory.TestaEsistenza(S + @"\" + ConfigurazioniSoftware.Constants.Application.NomeSoftware))
                        S = S + @"\" + ConfigurazioniSoftware.Constants.Application.NomeSoftware;
                    // a backup is the folder Backup writes, named after the program, apart from the archives it replaces
                    string percorsoScelto = Path.GetFullPath(S + @"\");
                    // The trailing separator added before GetFullPath makes the prefix tests
                    // compare whole folder names, case-insensitively. A choice equal to
                    // PercorsoFilesDB, inside it, or above it is rejected, because PercorsoFilesDB
                    // would then start with the chosen path. A sibling such as "...\AppX\" does
                    // not falsely match "...\App\".
                    bool isBackup = Path.GetFileName(S) == ConfigurazioniSoftware.Constants.Application.NomeSoftware && !percorsoScelto.StartsWith(ConfigurazioniSoftware.PercorsoFilesDB, StringComparison.OrdinalIgnoreCase) && !ConfigurazioniSoftware.PercorsoFilesDB.StartsWith(percorsoScelto, StringComparison.OrdinalIgnoreCase);
                    if (isBackup && MessageBox.Show(ConfigurazioniSoftware.DescrizioniInLingua[167], ConfigurazioniSoftware.DescrizioniInLingua[ConfigurazioniSoftware.Constants.Messages.Attenzione], MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                    {
                        // The archive folder is deleted before the copy, so files missing from the
                        // backup do not survive next to the restored ones.
                        FunzioniFiles.Directory.Delete(ConfigurazioniSoftware.PercorsoFilesDB);
                        FunzioniFiles.Directory.Copy(S, ConfigurazioniSoftware.PercorsoFilesDB);
                        MessageBox.Show(ConfigurazioniSoftware.DescrizioniInLingua[168], ConfigurazioniSoftware.DescrizioniInLingua[ConfigurazioniSoftware.Constants.Messages.Attenzione], MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        // Both a rejected folder and a No answer to the confirmation end here,
                        // with the same error message.
                        MessageBox.Show(ConfigurazioniSoftware.DescrizioniInLingua[169], ConfigurazioniSoftware.DescrizioniInLingua[ConfigurazioniSoftware.Constants.Messages.Attenzione], MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }

            Cursor = Cursors.Default;
        }

        /// <summary>
        /// A fixed Italian disclaimer is shown with No as the default. On Yes, the site
        /// availability check decides between uploading and showing the connection error. When the
        /// site is available, the form is hidden and then closed whether or not the FTP session
        /// opened.
        /// </summary>
        private void btnInvioArchivio_Click(object sender, EventArgs e)
        {
            string S;

            // Verifico se l' utente è sicuro di voler agire sui files dati...
            S = "Procedendo con l’operazione, verranno inviati, al supporto tecnico di Quasavan, gli archivi per essere testati. Quasavan si impegna a trattare gli archivi secondo le Normative vigenti e a NON conservare gli stessi una volta ritenute risolte le problematiche tecniche oggetto della segnalazione." + Environment.NewLine;
            S += "In nessun caso Quasavan, i suoi collaboratori e Rivenditori potranno essere ritenuti responsabili per danni di qualsiasi tipo (inclusi danni al sistema, perdita di dati, accessi, benefici o altri vantaggi economici) sorti, o connessi in qualsiasi modo, con questo servizio." + Environment.NewLine + Environment.NewLine;
            S += "Se ha qualche dubbio sull'identità, abilità tecnica o altro aspetto riguardante la nostra Società, non proceda con l’operazione!" + Environment.NewLine + Environment.NewLine;
            S += "Vuole quindi procedere con l'operazione?";

            // Verifica  se si vuole procedere con l'operazione
            if (MessageBox.Show(S, ConfigurazioniSoftware.DescrizioniInLingua[ConfigurazioniSoftware.Constants.Messages.Attenzione], MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.No)
            {
                if (FunzioniWeb.WebSiteIsAvailable())
                {
                    Visible = false;
                    // S is reused here: it changes from the disclaimer text to an identifier for
                    // the upload folder, built from the user's mail when user data exists and
                    // otherwise set to "trialuser".
                    if (ConfigurazioniSoftware.CurrentUser.HasData)
                    {
                        S = FunzioniStringhe.Mail_to_String(ConfigurazioniSoftware.CurrentUser.Mail);
                    }
                    else
                    {
                        S = "trialuser";
                    }

                    if (FunzioniWeb.ApriFtp("ftp.support.example", "<FTP_USER>", "<FTP_PASSWORD>", 21217))
                    {
                        // The waiting window runs on its own thread, with one progress value and
                        // one operation description queued before the thread starts.
                        Waiting waiting = new();
                        waiting.ConfigurazioniSoftware = ConfigurazioniSoftware;
                        var waitingThread = new Thread(waiting.WaitingStart);
                        waiting.LastExecutionProgress.Add(60);
                        waiting.OperationsInProgress.Add(ConfigurazioniSoftware.DescrizioniInLingua[893]); // Invio archivio
                        waitingThread.Start();

                        // The XML files of PercorsoFilesDB go to the ArchiviPath folder plus the
                        // name FindFreePath returns for S. The connection is closed before the
                        // waiting thread is advanced.
                        var uploaded = FunzioniWeb.Directory.Upload(ConfigurazioniSoftware.PercorsoFilesDB, ConfigurazioniSoftware.Constants.Site.ArchiviPath + "/" + FunzioniWeb.Directory.FindFreePath(ConfigurazioniSoftware.Constants.Site.ArchiviPath, S), "*.xml", false);
                        FunzioniWeb.Close();

                        // Incrementing ActiveOperation moves the waiting object past its single
                        // queued operation. The loop then spins until waiting.IsAlive turns false,
                        // so the result message appears only after that.
                        waiting.ActiveOperation += 1;
                        do
                        {
                        }
                        while (waiting.IsAlive);

                        // Messaggio conclusivo
                        if (uploaded)
                        {
                            MessageBox.Show(ConfigurazioniSoftware.DescrizioniInLingua[148], ConfigurazioniSoftware.DescrizioniInLingua[ConfigurazioniSoftware.Constants.Messages.Attenzione], MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        else
                        {
                            MessageBox.Show(ConfigurazioniSoftware.DescrizioniInLingua[149], ConfigurazioniSoftware.DescrizioniInLingua[ConfigurazioniSoftware.Constants.Messages.Attenzione], MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }

                    Close();
                }
                else
                {
                    MessageBox.Show(ConfigurazioniSoftware.DescrizioniInLingua[ConfigurazioniSoftware.Constants.Messages.Connessione], ConfigurazioniSoftware.DescrizioniInLingua[ConfigurazioniSoftware.Constants.Messages.Attenzione], MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
    }
}
