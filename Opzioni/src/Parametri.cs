/*
 * Builds and runs a settings dialog, entirely in code, for the language, the data connection, the
 * background image, the sort order of the Orari and Commesse lists and the GestioneSede flag. The
 * ConfigurazioniSoftware property must be set before the form loads. Parametri_Load creates and
 * fills every control from ConfigurazioniSoftware.CurrentOptions, then ConfiguraOggetti sizes and
 * places them. btnOK_Click writes the choices back into the same CurrentOptions object and saves
 * it, testing an SQL connection first when that type is picked. btnAllineaArchivioSql_Click copies
 * locally loaded qualifiche and dipendenti while CurrentOptions.ConnessioneTipo is temporarily set
 * to 1.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Configurazioni;
using global::DevComponents.DotNetBar.Controls;
using FunzioniComuni.GestioneDB;
using MyPanel = Configurazioni.MyPanel;

namespace Opzioni
{
    [Microsoft.VisualBasic.CompilerServices.DesignerGenerated]
    public class Parametri : MyForm
    {
        #region Code imported and System Events
        private IContainer components;

        /// <summary>
        /// Only the form-level events are wired here. Each control is created before
        /// InitializeComponent so that the fields are never null when Load configures them.
        /// </summary>
        public Parametri() : base()
        {
            this.Load += Parametri_Load;
            this.KeyPress += Parametri_KeyPress;
            this.KeyDown += Parametri_KeyDown;
            this.FormClosing += Parametri_FormClosing;

            FunzioniFiles = new FunzioniComuni.GestioneFiles();
            lblLingua = new MyLabel(1.0);
            cmbLingua = new MyComboBox(1.0);
            panelConnessione = new MyPanel();
            lblConnessioneTipo = new MyLabel(1.0);
            cmbConnessioneTipo = new MyComboBox(1.0);
            lblConnessioneString = new MyLabel(1.0);
            txtConnessioneString = new MyTextBox(1.0);
            btnAllineaArchivioSql = new MyButton(1.0);
            lblSfondo = new MyLabel(1.0);
            cmbSfondo = new MyComboBox(1.0);
            btnSfondo = new MyButton(1.0);
            lblOrariOrdineVisualizzazione = new MyLabel(1.0);
            lblCommesseOrdineVisualizzazione = new MyLabel(1.0);
            cmbOrariOrdineVisualizzazione = new MyComboBox(1.0);
            cmbCommesseOrdineVisualizzazione = new MyComboBox(1.0);
            lblHasGestioneSede = new MyLabel(1.0);
            chkHasGestioneSede = new MyCheckBox();
            btnAnnulla = new MyButton(1.0);
            btnOK = new MyButton(1.0);
            tlbStandard = new MyToolBar();
            tlbBtnHelp = new MyToolBarButton();

            InitializeComponent();
        }

        /// <summary>
        /// Releases the designer container, if one was created, before the base form disposes its
        /// controls.
        /// </summary>
        [DebuggerNonUserCode]
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets only the container, the scaling mode and a provisional title; the real title and
        /// every control are set up in Parametri_Load.
        /// </summary>
        [DebuggerStepThrough]
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Text = "Parametri";
        }
        #endregion

        #region Members and Properties
        /// <summary>
        /// Shared settings object read and written by every handler; Parametri_Load dereferences it
        /// at once, so it must be assigned before the form is shown.
        /// </summary>
        private ConfigurazioniSoftware _ConfigurazioniSoftware;
        public ConfigurazioniSoftware ConfigurazioniSoftware
        {
            get { return _ConfigurazioniSoftware; }
            set { _ConfigurazioniSoftware = value; }
        }
        /// <summary>
        /// Used to create the backgrounds folder and to test whether a chosen image already exists
        /// there.
        /// </summary>
        private FunzioniComuni.GestioneFiles FunzioniFiles;
        private MyLabel lblLingua;
        private MyComboBox cmbLingua;
        private MyPanel panelConnessione;
        private MyLabel lblConnessioneTipo;
        private MyComboBox cmbConnessioneTipo;
        private MyLabel lblConnessioneString;
        private MyTextBox txtConnessioneString;
        private MyButton btnAllineaArchivioSql;
        private MyLabel lblSfondo;
        private MyComboBox cmbSfondo;
        private MyButton btnSfondo;
        private MyLabel lblOrariOrdineVisualizzazione;
        private MyLabel lblCommesseOrdineVisualizzazione;
        private MyComboBox cmbOrariOrdineVisualizzazione;
        private MyComboBox cmbCommesseOrdineVisualizzazione;
        private MyLabel lblHasGestioneSede;
        private MyCheckBox chkHasGestioneSede;
        private MyButton btnOK;
        private MyButton btnAnnulla;
        private MyToolBar tlbStandard;
        private MyToolBarButton tlbBtnHelp;
        #endregion

        #region Public Events
        /// <summary>
        /// Control events are wired before any selection is set, so setting
        /// cmbConnessioneTipo.SelectedIndex near the end already runs its handler and shows or
        /// hides the SQL button to match the stored type.
        /// </summary>
        private void Parametri_Load(object sender, System.EventArgs e)
        {
            tlbStandard.ButtonClick += tlbStandard_ButtonClick;
            cmbConnessioneTipo.SelectedValueChanged += cmbConnessioneTipo_SelectedValueChanged;
            btnAllineaArchivioSql.Click += btnAllineaArchivioSql_Click;
            btnSfondo.Click += btnSfondo_Click;
            btnOK.Click += btnOK_Click;
            btnAnnulla.Click += btnAnnulla_Click;

            // Makes sure the backgrounds folder exists before Directory.GetFiles lists it further
            // down, since listing a missing folder throws.
            FunzioniFiles.Directory.Create(ConfigurazioniSoftware.PercorsoFilesSfondi);

            // Kept hidden while controls are added and sized; it is shown again only after
            // ConfiguraOggetti has run.
            this.Visible = false;

            ConfigurazioniSoftware.DefinizioneObjStd(this, "");

            // The title is description 13 followed by the localized word for version and the
            // application version in brackets.
            this.Text = ConfigurazioniSoftware.DescrizioniInLingua[13] + " (" + ConfigurazioniSoftware.DescrizioniInLingua[ConfigurazioniSoftware.Constants.StandardDescriptions.Versione] + " " + ConfigurazioniSoftware.Constants.Application.Versione + ")";

            tlbStandard.Buttons.Add(tlbBtnHelp);
            tlbStandard.ImageList = ConfigurazioniSoftware.imlStandard;
            tlbBtnHelp.ImageKey = "HELP";
            tlbBtnHelp.IndiceDescrizione = 3;
            tlbBtnHelp.Tag = "HELP";
            this.Controls.Add(tlbStandard);

            // IndiceDescrizione selects the localized caption, and PosizioneRiga and
            // PosizioneColonna give a row and column slot. Each control is placed relative to the
            // previous one, so inserting a row means shifting the rows that follow.
            lblLingua.IndiceDescrizione = 14;
            lblLingua.PosizioneRiga = 1;
            lblLingua.PosizioneColonna = 1;
            this.Controls.Add(lblLingua);

            cmbLingua.PosizioneRiga = lblLingua.PosizioneRiga;
            cmbLingua.PosizioneColonna = 2;
            cmbLingua.Definisci_MaxLenght(50);
            cmbLingua.DropDownStyle = ComboBoxStyle.DropDownList;
            this.Controls.Add(cmbLingua);

            // Languages are bound with Descrizione as both display and value, so setting
            // cmbLingua.Text to the stored language later selects the matching entry.
            var lingue = new Configurazioni.Lingue();
            lingue.ConfigurazioniSoftware = ConfigurazioniSoftware;
            cmbLingua.DisplayMember = "Descrizione";
            cmbLingua.ValueMember = "Descrizione";
            cmbLingua.DataSource = lingue.Load();
            lingue = null;

            panelConnessione.PosizioneRiga = cmbLingua.PosizioneRiga + 1;
            // The connection panel starts hidden, and nothing in this form makes it visible.
            // ConfiguraOggetti counts its width only while it reports visible.
            panelConnessione.Visible = false;
            this.Controls.Add(panelConnessione);

            lblConnessioneTipo.IndiceDescrizione = 862;
            lblConnessioneTipo.PosizioneRiga = 1;
            lblConnessioneTipo.PosizioneColonna = 1;
            panelConnessione.Controls.Add(lblConnessioneTipo);

            cmbConnessioneTipo.PosizioneRiga = lblConnessioneTipo.PosizioneRiga;
            cmbConnessioneTipo.PosizioneColonna = lblConnessioneTipo.PosizioneColonna + 1;
            cmbConnessioneTipo.Width = (int)Math.Round(Screen.PrimaryScreen.Bounds.Width * 0.15);
            cmbConnessioneTipo.DropDownStyle = ComboBoxStyle.DropDownList;
            // Item 0 is always present. Item 1, the second connection type, is added only when the
            // current user's trial is valid, so ConnessioneTipo 1 can be selected only in that
            // case.
            cmbConnessioneTipo.Items.Add(ConfigurazioniSoftware.DescrizioniInLingua[863]);
            if (ConfigurazioniSoftware.CurrentUser.Trial.Validita == ControlloTrialResult.Valido)
            {
                cmbConnessioneTipo.Items.Add(ConfigurazioniSoftware.DescrizioniInLingua[864]);
            }
            panelConnessione.Controls.Add(cmbConnessioneTipo);

            // The connection string box and the SQL button are added to the panel under the same
            // trial check; for other users they exist but are never placed on the form.
            if (ConfigurazioniSoftware.CurrentUser.Trial.Validita == ControlloTrialResult.Valido)
            {
                lblConnessioneString.IndiceDescrizione = 865;
                lblConnessioneString.PosizioneRiga = lblConnessioneTipo.PosizioneRiga;
                lblConnessioneString.PosizioneColonna = cmbConnessioneTipo.PosizioneColonna + 1;
                panelConnessione.Controls.Add(lblConnessioneString);

                txtConnessioneString.PosizioneRiga = lblConnessioneString.PosizioneRiga;
                txtConnessioneString.PosizioneColonna = lblConnessioneString.PosizioneColonna + 1;
                txtConnessioneString.Width = (int)Math.Round(Screen.PrimaryScreen.Bounds.Width * 0.3);
                panelConnessione.Controls.Add(txtConnessioneString);

                btnAllineaArchivioSql.PosizioneRiga = lblConnessioneString.PosizioneRiga;
                btnAllineaArchivioSql.PosizioneColonna = txtConnessioneString.PosizioneColonna + 1;
                btnAllineaArchivioSql.Text = "Allinea archivio Sql";
                btnAllineaArchivioSql.AutoSize = true;
                // Starts hidden; cmbConnessioneTipo_SelectedValueChanged shows it whenever an
                // index above 0 is selected.
                btnAllineaArchivioSql.Visible = false;
                panelConnessione.Controls.Add(btnAllineaArchivioSql);
            }

            lblSfondo.IndiceDescrizione = 15;
            lblSfondo.PosizioneRiga = panelConnessione.PosizioneRiga + 1;
            lblSfondo.PosizioneColonna = 1;
            this.Controls.Add(lblSfondo);

            cmbSfondo.PosizioneRiga = lblSfondo.PosizioneRiga;
            cmbSfondo.PosizioneColonna = lblSfondo.PosizioneColonna + 1;
            cmbSfondo.DropDownStyle = ComboBoxStyle.DropDownList;
            // The empty first entry means no background; btnOK_Click stores an empty FileSfondo
            // for it.
            cmbSfondo.Items.Add(string.Empty);
            var sfondiFiles = System.IO.Directory.GetFiles(ConfigurazioniSoftware.PercorsoFilesSfondi);
            foreach (var sfondo in sfondiFiles)
            {
                cmbSfondo.Items.Add(System.IO.Path.GetFileName(sfondo));
            }
            // FileSfondo is stored as the folder path followed by the file name, as btnOK_Click
            // writes it, so cutting the folder's length off recovers the bare name. For example,
            // with a 20-character folder path and a stored 25-character value, Substring(20)
            // leaves the 5-character file name. A name no longer in the folder falls back to the
            // empty entry.
            if (ConfigurazioniSoftware.CurrentOptions.FileSfondo.Length > 0 && cmbSfondo.Items.Contains(ConfigurazioniSoftware.CurrentOptions.FileSfondo.Substring(ConfigurazioniSoftware.PercorsoFilesSfondi.Length)))
            {
                cmbSfondo.Text = ConfigurazioniSoftware.CurrentOptions.FileSfondo.Substring(ConfigurazioniSoftware.PercorsoFilesSfondi.Length);
            }
            else
            {
                cmbSfondo.SelectedIndex = 0;
            }
            this.Controls.Add(cmbSfondo);

            btnSfondo.IndiceDescrizione = 16;
            btnSfondo.AutoSize = true;
            this.Controls.Add(btnSfondo);

            lblOrariOrdineVisualizzazione.IndiceDescrizione = 800;
            lblOrariOrdineVisualizzazione.PosizioneRiga = lblSfondo.PosizioneRiga + 1;
            lblOrariOrdineVisualizzazione.PosizioneColonna = 1;
            this.Controls.Add(lblOrariOrdineVisualizzazione);

            cmbOrariOrdineVisualizzazione.PosizioneRiga = lblOrariOrdineVisualizzazione.PosizioneRiga;
            cmbOrariOrdineVisualizzazione.PosizioneColonna = lblOrariOrdineVisualizzazione.PosizioneColonna + 1;
            cmbOrariOrdineVisualizzazione.Definisci_MaxLenght(30);
            cmbOrariOrdineVisualizzazione.DropDownStyle = ComboBoxStyle.DropDownList;
            this.Controls.Add(cmbOrariOrdineVisualizzazione);

            // Both order combos hold two GenericListClass items keyed "Codice" and "Descrizione";
            // btnOK_Click saves the Key of the selected item.
            var orariPerCodice = new GenericListClass();
            orariPerCodice.Key = "Codice";
            orariPerCodice.Descrizione = ConfigurazioniSoftware.DescrizioniInLingua[801];
            cmbOrariOrdineVisualizzazione.Items.Add(orariPerCodice);

            var orariPerDescrizione = new GenericListClass();
            orariPerDescrizione.Key = "Descrizione";
            orariPerDescrizione.Descrizione = ConfigurazioniSoftware.DescrizioniInLingua[802];
            cmbOrariOrdineVisualizzazione.Items.Add(orariPerDescrizione);

            cmbOrariOrdineVisualizzazione.ValueMember = "Key";
            cmbOrariOrdineVisualizzazione.DisplayMember = "Descrizione";

            // The comparison ignores case, and any stored value other than "codice" selects the
            // description order at index 1.
            if (ConfigurazioniSoftware.CurrentOptions.OrariOrdineVisualizza.ToLower() == "codice")
            {
                cmbOrariOrdineVisualizzazione.SelectedIndex = 0;
            }
            else
            {
                cmbOrariOrdineVisualizzazione.SelectedIndex = 1;
            }

            lblCommesseOrdineVisualizzazione.IndiceDescrizione = 899;
            lblCommesseOrdineVisualizzazione.PosizioneRiga = lblOrariOrdineVisualizzazione.PosizioneRiga + 1;
            lblCommesseOrdineVisualizzazione.PosizioneColonna = 1;
            this.Controls.Add(lblCommesseOrdineVisualizzazione);

            cmbCommesseOrdineVisualizzazione.PosizioneRiga = lblCommesseOrdineVisualizzazione.PosizioneRiga;
            cmbCommesseOrdineVisualizzazione.PosizioneColonna = lblCommesseOrdineVisualizzazione.PosizioneColonna + 1;
            cmbCommesseOrdineVisualizzazione.Definisci_MaxLenght(30);
            cmbCommesseOrdineVisualizzazione.DropDownStyle = ComboBoxStyle.DropDownList;
            this.Controls.Add(cmbCommesseOrdineVisualizzazione);

            var commessePerCodice = new GenericListClass();
            commessePerCodice.Key = "Codice";
            commessePerCodice.Descrizione = ConfigurazioniSoftware.DescrizioniInLingua[801];
            cmbCommesseOrdineVisualizzazione.Items.Add(commessePerCodice);

            var commessePerDescrizione = new GenericListClass();
            commessePerDescrizione.Key = "Descrizione";
            commessePerDescrizione.Descrizione = ConfigurazioniSoftware.DescrizioniInLingua[802];
            cmbCommesseOrdineVisualizzazione.Items.Add(commessePerDescrizione);

            cmbCommesseOrdineVisualizzazione.ValueMember = "Key";
            cmbCommesseOrdineVisualizzazione.DisplayMember = "Descrizione";
            // Same rule as for the Orari order: only a case-insensitive "codice" selects index 0.
            if (ConfigurazioniSoftware.CurrentOptions.CommesseOrdineVisualizza.ToLower() == "codice")
            {
                cmbCommesseOrdineVisualizzazione.SelectedIndex = 0;
            }
            else
            {
                cmbCommesseOrdineVisualizzazione.SelectedIndex = 1;
            }

            lblHasGestioneSede.IndiceDescrizione = 896;
            lblHasGestioneSede.PosizioneRiga = cmbCommesseOrdineVisualizzazione.PosizioneRiga + 1;
            lblHasGestioneSede.PosizioneColonna = 1;
            this.Controls.Add(lblHasGestioneSede);

            chkHasGestioneSede.PosizioneRiga = lblHasGestioneSede.PosizioneRiga;
            chkHasGestioneSede.PosizioneColonna = lblHasGestioneSede.PosizioneColonna + 1;
            chkHasGestioneSede.Checked = ConfigurazioniSoftware.CurrentOptions.HasGestioneSede;
            this.Controls.Add(chkHasGestioneSede);

            // Annulla goes one row below the checkbox. OK shares that row, and ConfiguraOggetti
            // computes the horizontal position of both buttons.
            btnAnnulla.IndiceDescrizione = ConfigurazioniSoftware.Constants.StandardDescriptions.Annulla;
            btnAnnulla.PosizioneRiga = chkHasGestioneSede.PosizioneRiga + 1;
            this.Controls.Add(btnAnnulla);

            btnOK.IndiceDescrizione = ConfigurazioniSoftware.Constants.StandardDescriptions.OK;
            btnOK.PosizioneRiga = btnAnnulla.PosizioneRiga;
            this.Controls.Add(btnOK);

            cmbLingua.Text = ConfigurazioniSoftware.CurrentOptions.LinguaUtente;
            // The stored type is applied only if the combo offers it. For a stored 1 with a single
            // item, SelectedIndex stays at -1 and the SQL button stays hidden.
            if (ConfigurazioniSoftware.CurrentOptions.ConnessioneTipo < cmbConnessioneTipo.Items.Count)
            {
                cmbConnessioneTipo.SelectedIndex = ConfigurazioniSoftware.CurrentOptions.ConnessioneTipo;
            }
            txtConnessioneString.Text = ConfigurazioniSoftware.CurrentOptions.ConnessioneString;

            // Layout runs after every control has been added and filled, because it measures the
            // final widths.
            ConfiguraOggetti();
            this.Visible = true;
        }

        /// <summary>
        /// Turns Enter into Tab, so Enter moves focus to the next control instead of confirming the
        /// form.
        /// </summary>
        private void Parametri_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                SendKeys.Send("\t");
            }
        }

        /// <summary>
        /// The help key opens the same topic as the toolbar button, with an Italian title only when
        /// the stored language is exactly "ITALIANO".
        /// </summary>
        private void Parametri_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == ConfigurazioniSoftware.Constants.Key.Help)
            {
                if (ConfigurazioniSoftware.CurrentOptions.LinguaUtente == "ITALIANO")
                {
                    ConfigurazioniSoftware.Help_Avvia("Configurazioni Software");
                }
                else
                {
                    ConfigurazioniSoftware.Help_Avvia("Software Configurations");
                }
            }
        }

        /// <summary>
        /// Disposes the form on every close path, including the window's close box.
        /// </summary>
        private void Parametri_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.Dispose();
        }

        /// <summary>
        /// The standard configuration runs first, and the measurements below rely on the sizes and
        /// positions it leaves behind.
        /// </summary>
        private void ConfiguraOggetti()
        {
            ConfigurazioniSoftware.ConfigurazioneStandardOggetti(this, null);

            tlbBtnHelp.ToolTipText += " (" + ConfigurazioniSoftware.Constants.Key.Help.ToString() + ")";

            panelConnessione.Left = lblLingua.Left;

            // The background combo and its button together span the language combo's width. With a
            // factor of 1, a 300-pixel language combo and an 80-pixel button, the combo gets 300 -
            // 80 - 10 = 210. The button then starts 10 pixels after it, so its right edge is 300
            // pixels from the combo's left.
            cmbSfondo.Width = (int)Math.Round(cmbLingua.Width - btnSfondo.Width - 10 * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo);
            // Centres the button vertically on the combo: a 24-pixel combo and a 30-pixel button
            // give an offset of (24 - 30) / 2 = -3, so the button sits 3 pixels higher.
            btnSfondo.Top = (int)Math.Round(cmbSfondo.Top + (cmbSfondo.Height - btnSfondo.Height) / 2.0);
            btnSfondo.Left = (int)Math.Round(cmbSfondo.Left + cmbSfondo.Width + 10 * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo);

            // newX becomes the rightmost edge among the connection panel (only while it reports
            // visible), the language combo and the GestioneSede checkbox.
            int newX = 0;
            if (panelConnessione.Visible == true)
            {
                newX = panelConnessione.Left + panelConnessione.Width;
            }

            newX = Math.Max(newX, cmbLingua.Left + cmbLingua.Width);
            newX = Math.Max(newX, chkHasGestioneSede.Left + chkHasGestioneSede.Width);

            // Annulla is right-aligned to newX, and OK sits 20 scaled units to its left.
            btnAnnulla.Left = newX - btnAnnulla.Width;
            btnOK.Left = (int)Math.Round(btnAnnulla.Left - btnOK.Width - 20 * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo);

            // The form is 20 scaled units wider than Annulla's right edge, which equals newX + 20.
            // It is 45 units taller than Annulla's bottom, leaving room for the border and title
            // bar.
            this.Width = (int)Math.Round(btnAnnulla.Left + btnAnnulla.Width + 20 * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo);
            this.Height = (int)Math.Round(btnAnnulla.Top + btnAnnulla.Height + 45 * ConfigurazioniSoftware.Constants.Screen.Height_FattoreMoltiplicativo);

            this.CenterToScreen();
        }

        /// <summary>
        /// Closes without writing anything, so the changes made in the controls are dropped;
        /// CurrentOptions stays untouched.
        /// </summary>
        private void btnAnnulla_Click(object sender, System.EventArgs e)
        {
            this.Dispose();
        }

        private void btnSfondo_Click(object sender, System.EventArgs e)
        {
            // The dialog opens in the backgrounds folder. Cancel, or an empty file name, leaves
            // the combo unchanged.
            using (var dlg = new OpenFileDialog())
            {
                dlg.Title = ConfigurazioniSoftware.DescrizioniInLingua[18];
                dlg.InitialDirectory = ConfigurazioniSoftware.PercorsoFilesSfondi;

                if (dlg.ShowDialog() == DialogResult.OK && dlg.FileName.Length > 0)
                {
                    try
                    {
                        // Loading and immediately disposing the image checks that the file is a
                        // readable image. Any failure here or in the copy below shows message 103
                        // and changes nothing in the combo.
                        Image.FromFile(dlg.FileName).Dispose();
                        string nomeFile = System.IO.Path.GetFileName(dlg.FileName);

                        // A file with the same name already in the folder is kept and not
                        // overwritten, and the combo then points to that existing copy.
                        if (!FunzioniFiles.File.TestaEsistenza(ConfigurazioniSoftware.PercorsoFilesSfondi + nomeFile))
                        {
                            System.IO.File.Copy(dlg.FileName, ConfigurazioniSoftware.PercorsoFilesSfondi + nomeFile);
                        }
                        // The name is added only once, so picking the same image twice leaves no
                        // duplicate entry.
                        if (!cmbSfondo.Items.Contains(nomeFile))
                        {
                            cmbSfondo.Items.Add(nomeFile);
                        }
                        cmbSfondo.Text = nomeFile;
                    }
                    catch (Exception)
                    {
                        MessageBox.Show(ConfigurazioniSoftware.DescrizioniInLingua[103], ConfigurazioniSoftware.DescrizioniInLingua[ConfigurazioniSoftware.Constants.Messages.Attenzione], MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
        }

        /// <summary>
        /// The SQL alignment button is shown only when the second connection type, index 1, is
        /// selected.
        /// </summary>
        private void cmbConnessioneTipo_SelectedValueChanged(object sender, System.EventArgs e)
        {
            this.btnAllineaArchivioSql.Visible = this.cmbConnessioneTipo.SelectedIndex > 0;
        }

        /// <summary>
        /// Only buttons tagged "HELP" are handled, and this form's toolbar adds just that one.
        /// </summary>
        private void tlbStandard_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
        {
            string key = e.Button.Tag.ToString();
            if (key == "HELP")
            {
                if (ConfigurazioniSoftware.CurrentOptions.LinguaUtente == "ITALIANO")
                {
                    ConfigurazioniSoftware.Help_Avvia("Configurazioni Software");
                }
                else
                {
                    ConfigurazioniSoftware.Help_Avvia("Software Configurations");
                }
            }
        }

        private void btnOK_Click(object sender, System.EventArgs e)
        {
            // Languages are stored in upper case. IsLinguaModificata is set only on a real change,
            // so other code can tell whether the language was switched.
            if (ConfigurazioniSoftware.CurrentOptions.LinguaUtente != cmbLingua.Text.ToUpper())
            {
                ConfigurazioniSoftware.CurrentOptions.LinguaUtente = cmbLingua.Text.ToUpper();
                ConfigurazioniSoftware.CurrentOptions.IsLinguaModificata = true;
            }
            // no choice shown (a stored SQL connection the combo does not offer): the connection stays as it is
            if (this.cmbConnessioneTipo.SelectedIndex >= 0 && (ConfigurazioniSoftware.CurrentOptions.ConnessioneTipo != this.cmbConnessioneTipo.SelectedIndex || ConfigurazioniSoftware.CurrentOptions.ConnessioneString != this.txtConnessioneString.Text.Trim()))
            {
                // The new type and string are written before the test, and the old values are kept
                // so they can be put back if the connection fails.
                int connessioneTipoTmp = ConfigurazioniSoftware.CurrentOptions.ConnessioneTipo;
                string connessioneStringTmp = ConfigurazioniSoftware.CurrentOptions.ConnessioneString;
                ConfigurazioniSoftware.CurrentOptions.ConnessioneTipo = this.cmbConnessioneTipo.SelectedIndex;
                ConfigurazioniSoftware.CurrentOptions.ConnessioneString = this.txtConnessioneString.Text.Trim();

                // Only type 1 is tested. On failure the exception text is shown, both values are
                // restored and the method returns before anything else is saved, leaving the form
                // open.
                if (ConfigurazioniSoftware.CurrentOptions.ConnessioneTipo == 1)
                {
                    var sqlConnection = new System.Data.SqlClient.SqlConnection();
                    try
                    {
                        sqlConnection.ConnectionString = this.txtConnessioneString.Text;
                        sqlConnection.Open();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.ToString(), ConfigurazioniSoftware.DescrizioniInLingua[ConfigurazioniSoftware.Constants.Messages.Attenzione], MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        ConfigurazioniSoftware.CurrentOptions.ConnessioneTipo = connessioneTipoTmp;
                        ConfigurazioniSoftware.CurrentOptions.ConnessioneString = connessioneStringTmp;
                        return;
                    }
                    // Once the connection opens, CheckIntegrity receives it together with the Sql
                    // subfolder of the main directory; the connection is then closed and disposed.
                    var gestioneDatiSql = new GestioneDati();
                    string path = ConfigurazioniSoftware.MainDirectory + "\\Sql\\";
                    gestioneDatiSql.CheckIntegrity(sqlConnection, ref path);
                    sqlConnection.Close();
                    sqlConnection.Dispose();
                }
            }

            // A blank choice clears the background; otherwise the folder path is added in front of
            // the name, which is the form Parametri_Load strips again.
            if (this.cmbSfondo.Text.Trim().Length == 0)
            {
                ConfigurazioniSoftware.CurrentOptions.FileSfondo = string.Empty;
            }
            else
            {
                ConfigurazioniSoftware.CurrentOptions.FileSfondo = ConfigurazioniSoftware.PercorsoFilesSfondi + this.cmbSfondo.Text;
            }

            // The casts assume both order combos have a selection, which Parametri_Load always
            // sets.
            ConfigurazioniSoftware.CurrentOptions.OrariOrdineVisualizza = ((GenericListClass)this.cmbOrariOrdineVisualizzazione.SelectedItem).Key;
            ConfigurazioniSoftware.CurrentOptions.CommesseOrdineVisualizza = ((GenericListClass)this.cmbCommesseOrdineVisualizzazione.SelectedItem).Key;
            ConfigurazioniSoftware.CurrentOptions.HasGestioneSede = this.chkHasGestioneSede.Checked;

            // Everything is saved in one call, after all fields are updated, and the form then
            // closes itself.
            ConfigurazioniSoftware.CurrentOptions.Save();

            this.Dispose();
        }

        /// <summary>
        /// The copy runs with CurrentOptions.ConnessioneTipo forced to 1, and the finally block
        /// restores the previous value and the cursor on every exit, including the early returns.
        /// </summary>
        private void btnAllineaArchivioSql_Click(object sender, System.EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;
            int connessioneTipoTmp = ConfigurazioniSoftware.CurrentOptions.ConnessioneTipo;

            ConfigurazioniSoftware.CurrentOptions.ConnessioneTipo = 1;
            try
            {
                var sqlConnection = new System.Data.SqlClient.SqlConnection();
                string strRitorno = "";

                // Uses the text in the connection box as typed, even though it has not yet been
                // confirmed with OK. An open failure shows the exception and stops before any data
                // is touched.
                try
                {
                    sqlConnection.ConnectionString = this.txtConnessioneString.Text;
                    sqlConnection.Open();
                }
                catch (Exception ex)
                {
                    this.Cursor = Cursors.Default;
                    MessageBox.Show(ex.ToString(), ConfigurazioniSoftware.DescrizioniInLingua[ConfigurazioniSoftware.Constants.Messages.Attenzione], MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    ConfigurazioniSoftware.CurrentOptions.ConnessioneTipo = connessioneTipoTmp;
                    return;
                }
                // The integrity check runs on the SQL connection before any data is written, with
                // the Sql subfolder of the main directory passed by reference.
                var gestioneDatiSql = new GestioneDati();
                string path = ConfigurazioniSoftware.MainDirectory + "\\Sql\\";
                gestioneDatiSql.CheckIntegrity(sqlConnection, ref path);
                sqlConnection.Close();
                sqlConnection.Dispose();
                strRitorno = "OK";

                Configurazioni.User utentiManager = new Configurazioni.User();
                utentiManager.ConfigurazioniSoftware = ConfigurazioniSoftware;

                // The current user is saved first; any result other than "OK" is shown and stops
                // the copy.
                strRitorno = utentiManager.Save(ConfigurazioniSoftware.CurrentUser);
                if (strRitorno != "OK")
                {
                    this.Cursor = Cursors.Default;
                    MessageBox.Show(strRitorno, ConfigurazioniSoftware.DescrizioniInLingua[ConfigurazioniSoftware.Constants.Messages.Attenzione], MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    ConfigurazioniSoftware.CurrentOptions.ConnessioneTipo = connessioneTipoTmp;
                    return;
                }

                var gestioneDipendenti = new Dipendenti();
                gestioneDipendenti.ConfigurazioniSoftware = ConfigurazioniSoftware;
            
                // Each qualifica read with ConnectionTypeClass.Local is saved under a code from
                // QualificaGetCodiceLibero, requested fresh for each one; the first failure stops
                // the loop, and records saved before it remain.
                foreach (var qualifica in gestioneDipendenti.GetQualifiche(ConnectionTypeClass.Local))
                {
                    strRitorno = gestioneDipendenti.QualificaSave(gestioneDipendenti.QualificaGetCodiceLibero(), qualifica);
                    if (strRitorno != "OK")
                    {
                        this.Cursor = Cursors.Default;
                        MessageBox.Show(strRitorno, ConfigurazioniSoftware.DescrizioniInLingua[ConfigurazioniSoftware.Constants.Messages.Attenzione], MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        ConfigurazioniSoftware.CurrentOptions.ConnessioneTipo = connessioneTipoTmp;
                        return;
                    }
                }

                // Each local dipendente has its Codice set to 0 before SaveOne, and the first
                // result other than "OK" is shown and ends the copy.
                foreach (var dipendente in gestioneDipendenti.Load("", ConnectionTypeClass.Local))
                {
                    dipendente.Codice = 0;
                    strRitorno = gestioneDipendenti.SaveOne(dipendente);
                    if (strRitorno != "OK")
                    {
                        this.Cursor = Cursors.Default;
                        MessageBox.Show(strRitorno, ConfigurazioniSoftware.DescrizioniInLingua[ConfigurazioniSoftware.Constants.Messages.Attenzione], MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        ConfigurazioniSoftware.CurrentOptions.ConnessioneTipo = connessioneTipoTmp;
                        return;
                    }
                }
            }
            finally
            {
                ConfigurazioniSoftware.CurrentOptions.ConnessioneTipo = connessioneTipoTmp;
                this.Cursor = Cursors.Default;
            }
        }
        #endregion
    }
}
