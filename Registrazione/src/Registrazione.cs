/*
 * Runs a registration dialog in which a person or company enters contact details, requests a test
 * license and then types in the registration key. The form, toolbar, panels, labels, text boxes,
 * links and buttons are all built in code during Load, and every value comes from the shared
 * ConfigurazioniSoftware: localized texts, the current user's data, options, image lists and
 * screen scale factors. ConfiguraOggetti then turns that setup into pixel positions and the final
 * window size. btnInvia_Click checks the fields and writes them back to CurrentUser, creates a
 * test key through GestioneLicenza, and opens the request page online or, through
 * GenerateFileRequest, saves it as an HTML redirect file. btnRegistra_Click checks the typed key
 * with the same GestioneLicenza and stores it. ConfigurazioniSoftware must be assigned before the
 * form loads, because the Load handler and every other handler dereference it.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Configurazioni;
using FunzioniComuni;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace Registrazione
{
    /// <summary>
    /// Designer-tagged form whose InitializeComponent only sets scaling and the title; every
    /// control is a field created with the instance and placed on the form by Registrazione_Load.
    /// </summary>
    [DesignerGenerated()]
    public class Registrazione : MyForm
    {

        // Form overrides dispose to clean up the component list.
        [DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            // The component container is disposed only on an explicit Dispose call, not on the
            // finalizer path, and only if it has been created.
            if (disposing && components is object)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        // Required by the Windows Form Designer
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Has no default value, so it must be set through the ConfigurazioniSoftware property
        /// before the form loads; Load and every event handler read through it.
        /// </summary>
        private ConfigurazioniSoftware _ConfigurazioniSoftware;
        /// <summary>
        /// One license object serves both actions: btnInvia_Click generates the test key on it and
        /// passes it to the request page builder, and btnRegistra_Click tests the typed key against
        /// it.
        /// </summary>
        private Licenza _GestioneLicenza = new Licenza();

        // NOTE: The following procedure is required by the Windows Form Designer
        // It can be modified using the Windows Form Designer.  
        // Do not modify it using the code editor.
        [DebuggerStepThrough()]
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Text = "Registrazione";
        }

        /// <summary>
        /// Supplies localized texts (DescrizioniInLingua), CurrentUser, CurrentOptions, Constants
        /// and image lists to every handler in this form.
        /// </summary>
        public ConfigurazioniSoftware ConfigurazioniSoftware
        {
            get
            {
                return _ConfigurazioniSoftware;
            }

            set
            {
                _ConfigurazioniSoftware = value;
            }
        }

        /// <summary>
        /// Can be replaced by the caller before the buttons are used; otherwise the Licenza created
        /// with the form is used.
        /// </summary>
        public Licenza GestioneLicenza
        {
            get
            {
                return _GestioneLicenza;
            }

            set
            {
                _GestioneLicenza = value;
            }
        }

        private readonly FormattaStringhe FunzioniStringhe = new FormattaStringhe();
        /// <summary>
        /// Holds the individual-person fields; row and column positions of its children count from
        /// 1 inside the panel, not on the form.
        /// </summary>
        private readonly MyPanel panelPersonaFisica = new MyPanel();

        /// <summary>
        /// Holds the company fields; btnInvia_Click scans this panel's Controls separately, because
        /// a foreach over the form's Controls does not reach controls nested in a panel.
        /// </summary>
        private readonly MyPanel panelPersonaGiuridica = new MyPanel();
        /// <summary>
        /// The labels get no Text in this file; each one carries only an IndiceDescrizione index,
        /// which is set during Load.
        /// </summary>
        private readonly MyLabel lblCognome = new MyLabel(1d);

        private readonly MyLabel lblNome = new MyLabel(1d);


        private readonly MyLabel lblCodiceFiscale = new MyLabel(1d);

        private readonly MyLabel lblRagioneSociale = new MyLabel(1d);

        private readonly MyLabel lblPartitaIva = new MyLabel(1d);


        private readonly MyLabel lblCodiceFiscaleAzienda = new MyLabel(1d);

        private readonly MyLabel lblIndirizzo = new MyLabel(1d);

        private readonly MyLabel lblCap = new MyLabel(1d);

        private readonly MyLabel lblCitta = new MyLabel(1d);

        private readonly MyLabel lblProvincia = new MyLabel(1d);

        private readonly MyLabel lblNazione = new MyLabel(1d);

        private readonly MyLabel lblTerritorio = new MyLabel(1d);


        private readonly MyNumericBox txtCodice = new MyNumericBox();

        private readonly MyTextBox txtCognome = new MyTextBox(1d);

        private readonly MyTextBox txtNome = new MyTextBox(1d);


        private readonly MyTextBox txtCodiceFiscale = new MyTextBox(1d);

        private readonly MyTextBox txtRagioneSociale = new MyTextBox(1d);

        private readonly MyTextBox txtPartitaIva = new MyTextBox(1d);


        private readonly MyTextBox txtCodiceFiscaleAzienda = new MyTextBox(1d);

        private readonly MyTextBox txtIndirizzo = new MyTextBox(1d);


        private readonly MyTextBox txtCap = new MyTextBox(1d);


        private readonly MyTextBox txtCitta = new MyTextBox(1d);

        private readonly MyTextBox txtProvincia = new MyTextBox(1d);

        private readonly MyTextBox txtNazione = new MyTextBox(1d);

        /// <summary>
        /// Label and box for the recipient code share the partita IVA row; their horizontal
        /// position is computed in ConfiguraOggetti.
        /// </summary>
        private readonly MyLabel lblCodiceDestinatario = new MyLabel(1d);

        private readonly MyTextBox txtCodiceDestinatario = new MyTextBox(1d);


        private readonly MyLabel lblTelefono = new MyLabel(1d);

        private readonly MyLabel lblFax = new MyLabel(1d);

        private readonly MyLabel lblMail = new MyLabel(1d);

        private readonly MyLabel lblRegistrazione = new MyLabel(1d);


        private readonly MyTextBox txtTelefono = new MyTextBox(1d);

        private readonly MyTextBox txtFax = new MyTextBox(1d);

        private readonly MyTextBox txtMail = new MyTextBox(1d);

        private readonly MyTextBox txtRegistrazione = new MyTextBox(1d);

        private readonly MyLabel lblSito = new MyLabel(1d);

        /// <summary>
        /// Link labels whose first link gets its LinkData during Load; MsgConnessione receives the
        /// localized connection message.
        /// </summary>
        private readonly MyLinkLabel txtSito = new MyLinkLabel();

        private readonly MyLinkLabel txtSupport = new MyLinkLabel();


        /// <summary>
        /// The three action buttons; their Click handlers are attached in Load, not in the
        /// constructor.
        /// </summary>
        private readonly MyButton btnInvia = new MyButton(1d);

        private readonly MyButton btnRegistra = new MyButton(1d);

        private readonly MyButton btnAnnulla = new MyButton(1d);

        private readonly MyToolBar tlbStandard = new MyToolBar();

        private readonly MyToolBarButton tlbBtnHelp = new MyToolBarButton();

        /// <summary>
        /// Only form-level events are wired here, before InitializeComponent; control handlers are
        /// attached in Load, once the form is opening.
        /// </summary>
        public Registrazione()
        {
            base.Load += Registrazione_Load;
            KeyPress += Registrazione_KeyPress;
            KeyDown += Registrazione_KeyDown;
            FormClosing += Registrazione_FormClosing;
            InitializeComponent();
        }

        /// <summary>
        /// Builds the whole UI while the form is hidden and shows it only at the end. Rows and
        /// columns are logical grid slots: each text box takes its label's row and the next column,
        /// and each new line is the previous label's row plus one.
        /// </summary>
        private void Registrazione_Load(object sender, EventArgs e)
        {
            tlbStandard.ButtonClick += tlbStandard_ButtonClick;
            btnInvia.Click += btnInvia_Click;
            btnRegistra.Click += btnRegistra_Click;
            btnAnnulla.Click += btnAnnulla_Click;
            Visible = false;
            // Called while the form still has no controls of its own, because every control is
            // added after this line.
            ConfigurazioniSoftware.DefinizioneObjStd(this, "");
            // The title is description 19, followed in parentheses by the localized word for
            // version and the application's version constant.
            Text = ConfigurazioniSoftware.DescrizioniInLingua[19] + " (" + ConfigurazioniSoftware.DescrizioniInLingua[ConfigurazioniSoftware.Constants.StandardDescriptions.Versione] + " " + ConfigurazioniSoftware.Constants.Application.Versione + ")";
            // The toolbar has a single button; its "HELP" Tag is the value tlbStandard_ButtonClick
            // compares against.
            tlbStandard.Buttons.Add(tlbBtnHelp);
            tlbStandard.ImageList = ConfigurazioniSoftware.imlStandard;
            tlbBtnHelp.ImageKey = "HELP";
            tlbBtnHelp.IndiceDescrizione = 3;
            tlbBtnHelp.Tag = "HELP";
            Controls.Add(tlbStandard);
            // The person panel takes form row 1; its three label/box pairs then take rows 1 to 3
            // inside the panel, in column 1 for labels and column 2 for boxes.
            panelPersonaFisica.PosizioneRiga = 1;
            Controls.Add(panelPersonaFisica);
            lblCognome.IndiceDescrizione = 20;
            lblCognome.PosizioneRiga = 1;
            lblCognome.PosizioneColonna = 1;
            panelPersonaFisica.Controls.Add(lblCognome);
            txtCognome.PosizioneRiga = lblCognome.PosizioneRiga;
            txtCognome.PosizioneColonna = lblCognome.PosizioneColonna + 1;
            // Each box is prefilled from CurrentUser, so reopening the form shows the data saved
            // by an earlier btnInvia_Click.
            txtCognome.Text = ConfigurazioniSoftware.CurrentUser.Cognome;
            txtCognome.Definisci_MaxLenght(100);
            panelPersonaFisica.Controls.Add(txtCognome);
            lblNome.IndiceDescrizione = 21;
            lblNome.PosizioneRiga = lblCognome.PosizioneRiga + 1;
            lblNome.PosizioneColonna = lblCognome.PosizioneColonna;
            panelPersonaFisica.Controls.Add(lblNome);
            txtNome.PosizioneRiga = lblNome.PosizioneRiga;
            txtNome.PosizioneColonna = txtCognome.PosizioneColonna;
            txtNome.Text = ConfigurazioniSoftware.CurrentUser.Nome;
            txtNome.Definisci_MaxLenght(100);
            panelPersonaFisica.Controls.Add(txtNome);
            lblCodiceFiscale.IndiceDescrizione = 22;
            lblCodiceFiscale.PosizioneRiga = lblNome.PosizioneRiga + 1;
            lblCodiceFiscale.PosizioneColonna = lblCognome.PosizioneColonna;
            panelPersonaFisica.Controls.Add(lblCodiceFiscale);
            txtCodiceFiscale.PosizioneRiga = lblCodiceFiscale.PosizioneRiga;
            txtCodiceFiscale.PosizioneColonna = txtCognome.PosizioneColonna;
            txtCodiceFiscale.Text = ConfigurazioniSoftware.CurrentUser.CodiceFiscale;
            txtCodiceFiscale.Definisci_MaxLenght(50);
            panelPersonaFisica.Controls.Add(txtCodiceFiscale);
            // The company panel takes form row 2, directly under the person panel.
            panelPersonaGiuridica.PosizioneRiga = panelPersonaFisica.PosizioneRiga + 1;
            Controls.Add(panelPersonaGiuridica);
            lblRagioneSociale.IndiceDescrizione = 23;
            lblRagioneSociale.PosizioneRiga = 1;
            lblRagioneSociale.PosizioneColonna = 1;
            panelPersonaGiuridica.Controls.Add(lblRagioneSociale);
            txtRagioneSociale.PosizioneRiga = lblRagioneSociale.PosizioneRiga;
            txtRagioneSociale.PosizioneColonna = lblRagioneSociale.PosizioneColonna + 1;
            txtRagioneSociale.Text = ConfigurazioniSoftware.CurrentUser.RagioneSociale;
            txtRagioneSociale.Definisci_MaxLenght(100);
            panelPersonaGiuridica.Controls.Add(txtRagioneSociale);
            // Unlike the other labels, this one takes its index from a named constant rather than
            // a literal.
            lblPartitaIva.IndiceDescrizione = Configurazioni.ClassConstants.DescrizioniInLingua.PartitaIva;
            lblPartitaIva.PosizioneRiga = lblRagioneSociale.PosizioneRiga + 1;
            lblPartitaIva.PosizioneColonna = lblRagioneSociale.PosizioneColonna;
            panelPersonaGiuridica.Controls.Add(lblPartitaIva);
            txtPartitaIva.PosizioneRiga = lblPartitaIva.PosizioneRiga;
            txtPartitaIva.PosizioneColonna = txtRagioneSociale.PosizioneColonna;
            txtPartitaIva.Text = ConfigurazioniSoftware.CurrentUser.PartitaIva;
            txtPartitaIva.Definisci_MaxLenght(30);
            panelPersonaGiuridica.Controls.Add(txtPartitaIva);
            // No PosizioneColonna is set here or for the other controls that share a row with an
            // earlier pair; ConfiguraOggetti places them by pixel offsets instead.
            lblCodiceFiscaleAzienda.IndiceDescrizione = 22;
            lblCodiceFiscaleAzienda.PosizioneRiga = lblPartitaIva.PosizioneRiga;
            panelPersonaGiuridica.Controls.Add(lblCodiceFiscaleAzienda);
            txtCodiceFiscaleAzienda.PosizioneRiga = lblPartitaIva.PosizioneRiga;
            txtCodiceFiscaleAzienda.Text = ConfigurazioniSoftware.CurrentUser.CodiceFiscaleAzienda;
            txtCodiceFiscaleAzienda.Definisci_MaxLenght(30);
            panelPersonaGiuridica.Controls.Add(txtCodiceFiscaleAzienda);
            lblCodiceDestinatario.IndiceDescrizione = 903;
            lblCodiceDestinatario.PosizioneRiga = lblPartitaIva.PosizioneRiga;
            panelPersonaGiuridica.Controls.Add(lblCodiceDestinatario);
            txtCodiceDestinatario.PosizioneRiga = lblPartitaIva.PosizioneRiga;
            txtCodiceDestinatario.Text = ConfigurazioniSoftware.CurrentUser.CodiceDestinatario;
            txtCodiceDestinatario.Definisci_MaxLenght(20);
            panelPersonaGiuridica.Controls.Add(txtCodiceDestinatario);
            // lblPartitaIva is on row 2 inside its panel, so this gives row 3 on the form, the
            // first row after panelPersonaGiuridica (row 2). From here the remaining controls go
            // straight onto the form.
            lblIndirizzo.IndiceDescrizione = 25;
            lblIndirizzo.PosizioneRiga = lblPartitaIva.PosizioneRiga + 1;
            lblIndirizzo.PosizioneColonna = 1;
            Controls.Add(lblIndirizzo);
            txtIndirizzo.PosizioneRiga = lblIndirizzo.PosizioneRiga;
            txtIndirizzo.PosizioneColonna = 2;
            txtIndirizzo.Text = ConfigurazioniSoftware.CurrentUser.Indirizzo;
            txtIndirizzo.Definisci_MaxLenght(100);
            // A nonzero IndiceMsg marks the box as required: btnInvia_Click rejects it when it is
            // blank and shows DescrizioniInLingua[IndiceMsg]. In this file that applies to
            // address, CAP, city, country and mail.
            txtIndirizzo.IndiceMsg = 156;
            Controls.Add(txtIndirizzo);
            lblCap.IndiceDescrizione = 26;
            // Row 4 holds CAP, then city and province to its right; country is row 5, telephone
            // and fax row 6, mail row 7 and the registration key row 8.
            lblCap.PosizioneRiga = lblIndirizzo.PosizioneRiga + 1;
            lblCap.PosizioneColonna = lblIndirizzo.PosizioneColonna;
            Controls.Add(lblCap);
            txtCap.PosizioneRiga = lblCap.PosizioneRiga;
            txtCap.PosizioneColonna = txtIndirizzo.PosizioneColonna;
            txtCap.Text = ConfigurazioniSoftware.CurrentUser.CAP;
            txtCap.Definisci_MaxLenght(8);
            txtCap.IndiceMsg = 157;
            Controls.Add(txtCap);
            lblCitta.IndiceDescrizione = 27;
            lblCitta.PosizioneRiga = lblCap.PosizioneRiga;
            Controls.Add(lblCitta);
            txtCitta.PosizioneRiga = lblCitta.PosizioneRiga;
            txtCitta.Text = ConfigurazioniSoftware.CurrentUser.Citta;
            txtCitta.Definisci_MaxLenght(65);
            txtCitta.IndiceMsg = 158;
            Controls.Add(txtCitta);
            lblProvincia.IndiceDescrizione = 28;
            lblProvincia.PosizioneRiga = lblCap.PosizioneRiga;
            Controls.Add(lblProvincia);
            txtProvincia.PosizioneRiga = lblProvincia.PosizioneRiga;
            txtProvincia.Text = ConfigurazioniSoftware.CurrentUser.Provincia;
            txtProvincia.Definisci_MaxLenght(5);
            Controls.Add(txtProvincia);
            lblNazione.IndiceDescrizione = 29;
            lblNazione.PosizioneRiga = lblCap.PosizioneRiga + 1;
            lblNazione.PosizioneColonna = lblIndirizzo.PosizioneColonna;
            Controls.Add(lblNazione);
            txtNazione.PosizioneRiga = lblNazione.PosizioneRiga;
            txtNazione.PosizioneColonna = txtIndirizzo.PosizioneColonna;
            txtNazione.IndiceMsg = 106;
            txtNazione.Text = ConfigurazioniSoftware.CurrentUser.Nazione;
            txtNazione.Definisci_MaxLenght(50);
            Controls.Add(txtNazione);
            lblTelefono.IndiceDescrizione = 719;
            lblTelefono.PosizioneRiga = lblNazione.PosizioneRiga + 1;
            lblTelefono.PosizioneColonna = lblIndirizzo.PosizioneColonna;
            Controls.Add(lblTelefono);
            txtTelefono.PosizioneRiga = lblTelefono.PosizioneRiga;
            txtTelefono.PosizioneColonna = txtIndirizzo.PosizioneColonna;
            txtTelefono.Text = ConfigurazioniSoftware.CurrentUser.Telefono;
            txtTelefono.Definisci_MaxLenght(40);
            Controls.Add(txtTelefono);
            lblFax.IndiceDescrizione = 720;
            lblFax.PosizioneRiga = lblTelefono.PosizioneRiga;
            Controls.Add(lblFax);
            txtFax.PosizioneRiga = lblFax.PosizioneRiga;
            txtFax.Text = ConfigurazioniSoftware.CurrentUser.Fax;
            txtFax.Definisci_MaxLenght(40);
            Controls.Add(txtFax);
            lblMail.IndiceDescrizione = 30;
            lblMail.PosizioneRiga = lblFax.PosizioneRiga + 1;
            lblMail.PosizioneColonna = lblIndirizzo.PosizioneColonna;
            Controls.Add(lblMail);
            txtMail.PosizioneRiga = lblMail.PosizioneRiga;
            txtMail.PosizioneColonna = txtIndirizzo.PosizioneColonna;
            txtMail.IndiceMsg = 110;
            txtMail.Text = ConfigurazioniSoftware.CurrentUser.Mail;
            txtMail.Definisci_MaxLenght(50);
            Controls.Add(txtMail);
            lblRegistrazione.IndiceDescrizione = 32;
            lblRegistrazione.PosizioneRiga = lblMail.PosizioneRiga + 1;
            lblRegistrazione.PosizioneColonna = lblMail.PosizioneColonna;
            Controls.Add(lblRegistrazione);
            txtRegistrazione.PosizioneRiga = lblRegistrazione.PosizioneRiga;
            txtRegistrazione.PosizioneColonna = txtMail.PosizioneColonna;
            // The key is forced to upper case as it is typed, so the text stored and passed to
            // TestaLicenza is always upper case.
            txtRegistrazione.CharacterCasing = CharacterCasing.Upper;
            txtRegistrazione.Text = ConfigurazioniSoftware.CurrentUser.License.RegistrationKey;
            // Limits the key box to 10 characters; the same text is later checked by TestaLicenza.
            txtRegistrazione.Definisci_MaxLenght(10);
            Controls.Add(txtRegistrazione);
            // AutoSize is off so the size set below holds. With a height factor of 1.25 the font
            // is 17.5 pt, and with a width factor of 1.25 the width is 250 px; the height is the
            // label's current height scaled by the height factor.
            lblSito.AutoSize = false;
            lblSito.Font = new Font("Trebuchet MS", (float)(14d * ConfigurazioniSoftware.Constants.Screen.Height_FattoreMoltiplicativo), FontStyle.Regular, GraphicsUnit.Point);
            lblSito.Width = (int)Math.Round(200d * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo);
            lblSito.Height = (int)Math.Round(lblSito.Height * ConfigurazioniSoftware.Constants.Screen.Height_FattoreMoltiplicativo);
            lblSito.IndiceDescrizione = 33;
            Controls.Add(lblSito);
            txtSito.Font = new Font("Trebuchet MS", (float)(14d * ConfigurazioniSoftware.Constants.Screen.Height_FattoreMoltiplicativo), FontStyle.Regular, GraphicsUnit.Point);
            txtSito.ForeColor = Color.Blue;
            txtSito.Text = "www.quasavan.example";
            txtSito.Cursor = Cursors.Hand;
            txtSito.MsgConnessione = ConfigurazioniSoftware.DescrizioniInLingua[ConfigurazioniSoftware.Constants.Messages.Connessione];
            // This is an exact, case-sensitive match: only "ITALIANO" gets the "/it/" path
            // appended to the site URL, and any other language gets the bare URL.
            if (Operators.CompareString(ConfigurazioniSoftware.CurrentOptions.LinguaUtente, "ITALIANO", false) == 0)
            {
                txtSito.Links[0].LinkData = ConfigurazioniSoftware.Constants.Site.WebUrl + "/it/";
            }
            else
            {
                txtSito.Links[0].LinkData = ConfigurazioniSoftware.Constants.Site.WebUrl;
            }

            Controls.Add(txtSito);
            txtSupport.Font = new Font("Trebuchet MS", (float)(14d * ConfigurazioniSoftware.Constants.Screen.Height_FattoreMoltiplicativo), FontStyle.Regular, GraphicsUnit.Point);
            txtSupport.ForeColor = Color.Blue;
            txtSupport.Cursor = Cursors.Hand;
            txtSupport.MsgConnessione = ConfigurazioniSoftware.DescrizioniInLingua[ConfigurazioniSoftware.Constants.Messages.Connessione];
            txtSupport.Text = ConfigurazioniSoftware.DescrizioniInLingua[34];
            // The support link carries the software name as a query parameter, plus the user's
            // mail when there is one.
            string lnk = "http://shop.quasavan.example/help-request.php?software=" + ConfigurazioniSoftware.Constants.Application.NomeSoftware;
            if (ConfigurazioniSoftware.CurrentUser.Mail.Length > 0)
            {
                lnk = lnk + "&email=" + Uri.EscapeDataString(ConfigurazioniSoftware.CurrentUser.Mail);
            }

            txtSupport.Links[0].LinkData = lnk;
            Controls.Add(txtSupport);
            // All three buttons show their image on top and their text at the bottom; their final
            // size and position are set in ConfiguraOggetti.
            btnAnnulla.IndiceDescrizione = ConfigurazioniSoftware.Constants.StandardDescriptions.Annulla;
            btnAnnulla.Image = ConfigurazioniSoftware.imlMenu.Images["ESCI"];
            btnAnnulla.ImageAlign = ContentAlignment.TopCenter;
            btnAnnulla.TextAlign = ContentAlignment.BottomCenter;
            Controls.Add(btnAnnulla);
            btnInvia.IndiceDescrizione = 35;
            btnInvia.Image = ConfigurazioniSoftware.imlMenu.Images["MAIL"];
            btnInvia.ImageAlign = ContentAlignment.TopCenter;
            btnInvia.TextAlign = ContentAlignment.BottomCenter;
            Controls.Add(btnInvia);
            btnRegistra.IndiceDescrizione = 36;
            btnRegistra.Image = ConfigurazioniSoftware.imlMenu.Images["REGISTRA"];
            btnRegistra.ImageAlign = ContentAlignment.TopCenter;
            btnRegistra.TextAlign = ContentAlignment.BottomCenter;
            Controls.Add(btnRegistra);
            // Must run after every control has been added and configured, because it computes
            // positions from their Left, Width, Top and Height.
            ConfiguraOggetti();
            Visible = true;
        }

        /// <summary>
        /// Turns Enter into a Tab keystroke, so Enter moves focus to the next control instead of
        /// acting on the current one.
        /// </summary>
        private void Registrazione_KeyPress(object sender, KeyPressEventArgs e)
        {
            if ((int)e.KeyChar == (int)Keys.Enter)
            {
                SendKeys.Send("\t");
            }
        }

        /// <summary>
        /// The configured help key opens the help topic in the user's language; the same rule
        /// applies to the toolbar button in tlbStandard_ButtonClick.
        /// </summary>
        private void Registrazione_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == ConfigurazioniSoftware.Constants.Key.Help)
            {
                if (Operators.CompareString(ConfigurazioniSoftware.CurrentOptions.LinguaUtente, "ITALIANO", false) == 0)
                {
                    ConfigurazioniSoftware.Help_Avvia("Registrazione");
                }
                else
                {
                    ConfigurazioniSoftware.Help_Avvia("Registration");
                }
            }
        }

        /// <summary>
        /// Closing the window and pressing Annulla both end in Dispose on this form.
        /// </summary>
        private void Registrazione_FormClosing(object sender, FormClosingEventArgs e)
        {
            Dispose();
        }

        private void btnAnnulla_Click(object sender, EventArgs e)
        {
            Dispose();
        }

        /// <summary>
        /// Applies the standard configuration, then converts the logical layout into pixels: each
        /// chained control sits a scaled gap to the right of the previous one, and buttons, links
        /// and window size are derived from controls placed before them.
        /// </summary>
        private void ConfiguraOggetti()
        {
            // Both branches apply the same standard configuration. Only when the user has no saved
            // data and the upper-cased language is "ITALIANO" is the country prefilled; this
            // check, unlike the others, ignores case.
            if (ConfigurazioniSoftware.CurrentUser.HasData)
            {
                ConfigurazioniSoftware.ConfigurazioneStandardOggetti(this, null);
            }
            else
            {
                ConfigurazioniSoftware.ConfigurazioneStandardOggetti(this, null);
                string linguaUtente;
                linguaUtente = ConfigurazioniSoftware.CurrentOptions.LinguaUtente.ToUpper();
                if (Operators.CompareString(linguaUtente, "ITALIANO", false) == 0)
                {
                    txtNazione.Text = "Italia";
                }
            }

            // Appends the help key's name to the tooltip; for example, if the key were Keys.F1 the
            // suffix would be " (F1)".
            tlbBtnHelp.ToolTipText += " (" + ConfigurazioniSoftware.Constants.Key.Help.ToString() + ")";
            // Both panels start at the same left edge as the address label, so panel contents line
            // up with the form's label column.
            panelPersonaFisica.Left = lblIndirizzo.Left;
            panelPersonaGiuridica.Left = panelPersonaFisica.Left;
            // Each chained label starts 15 scaled pixels after the previous box's right edge; with
            // factor 1, txtPartitaIva at Left 120 and Width 200 puts this label at 335. These
            // coordinates are relative to the panel.
            lblCodiceFiscaleAzienda.Left = (int)Math.Round(txtPartitaIva.Left + txtPartitaIva.Width + 15d * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo);
            txtCodiceFiscaleAzienda.Left = (int)Math.Round(lblCodiceFiscaleAzienda.Left + lblCodiceFiscaleAzienda.Width + 15d * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo);
            lblCodiceDestinatario.Left = (int)Math.Round(txtCodiceFiscaleAzienda.Left + txtCodiceFiscaleAzienda.Width + 10d * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo);
            txtCodiceDestinatario.Left = (int)Math.Round(lblCodiceDestinatario.Left + lblCodiceDestinatario.Width + 10d * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo);
            // Stretches the recipient-code box so its right edge lines up with the company-name
            // box: if txtRagioneSociale ends at 720 and this box starts at 650, its width becomes
            // 70.
            txtCodiceDestinatario.Width = txtRagioneSociale.Left + txtRagioneSociale.Width - txtCodiceDestinatario.Left;
            lblCitta.Left = (int)Math.Round(txtCap.Left + txtCap.Width + 15d * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo);
            txtCitta.Left = (int)Math.Round(lblCitta.Left + lblCitta.Width + 15d * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo);
            lblProvincia.Left = (int)Math.Round(txtCitta.Left + txtCitta.Width + 15d * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo);
            txtProvincia.Left = (int)Math.Round(lblProvincia.Left + lblProvincia.Width + 15d * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo);
            lblFax.Left = (int)Math.Round(txtTelefono.Left + txtTelefono.Width + 15d * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo);
            txtFax.Left = (int)Math.Round(lblFax.Left + lblFax.Width + 15d * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo);
            // Buttons sit 20 scaled pixels below the registration key box and share one Top.
            btnAnnulla.Top = (int)Math.Round(txtRegistrazione.Top + txtRegistrazione.Height + 20d * ConfigurazioniSoftware.Constants.Screen.Height_FattoreMoltiplicativo);
            btnInvia.Top = btnAnnulla.Top;
            btnRegistra.Top = btnAnnulla.Top;
            // Annulla's right edge is aligned with txtProvincia's; Invia and Registra follow
            // leftwards with 10 scaled pixels between them, giving Registra, Invia, Annulla from
            // left to right.
            btnAnnulla.Left = txtProvincia.Left + txtProvincia.Width - btnAnnulla.Width;
            btnInvia.Left = (int)Math.Round(btnAnnulla.Left - btnInvia.Width - 10d * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo);
            btnRegistra.Left = (int)Math.Round(btnInvia.Left - btnRegistra.Width - 10d * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo);
            txtRegistrazione.Width = (int)Math.Round(100d * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo);
            // All buttons get the tallest button's height plus 40 scaled pixels; heights of 40, 44
            // and 42 with factor 1 give 84 each.
            int altezzaPulsanti;
            altezzaPulsanti = btnInvia.Height;
            altezzaPulsanti = Math.Max(altezzaPulsanti, btnRegistra.Height);
            altezzaPulsanti = Math.Max(altezzaPulsanti, btnAnnulla.Height);
            altezzaPulsanti += (int)Math.Round(40d * ConfigurazioniSoftware.Constants.Screen.Height_FattoreMoltiplicativo);
            btnRegistra.Height = altezzaPulsanti;
            btnInvia.Height = altezzaPulsanti;
            btnAnnulla.Height = altezzaPulsanti;
            lblSito.Left = lblMail.Left;
            // The site link sits on the buttons' bottom line: its top is the button bottom minus
            // the link height.
            lblSito.Top = btnRegistra.Top + btnRegistra.Height - txtSito.Height;
            txtSito.Top = lblSito.Top;
            txtSito.Left = (int)Math.Round(lblSito.Left + lblSito.Width + 10d * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo);
            // The support link goes 10 scaled pixels above the site line, at the same left edge.
            txtSupport.Top = (int)Math.Round(lblSito.Top - txtSupport.Height - 10d * ConfigurazioniSoftware.Constants.Screen.Height_FattoreMoltiplicativo);
            txtSupport.Left = lblSito.Left;
            // The window size is derived from Annulla's bottom-right corner plus scaled margins of
            // 20 horizontally and 40 vertically, so it must follow the button layout above.
            Width = (int)Math.Round(btnAnnulla.Left + btnAnnulla.Width + 20d * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo);
            Height = (int)Math.Round(btnAnnulla.Top + btnAnnulla.Height + 40d * ConfigurazioniSoftware.Constants.Screen.Height_FattoreMoltiplicativo);
            // The toolbar's ToolTip control is right-aligned to the new form width and matched to
            // the toolbar height.
            tlbStandard.ToolTip.Left = Width - tlbStandard.ToolTip.Width;
            tlbStandard.ToolTip.Height = tlbStandard.Height;
            // Centered only after Width and Height are final, so the centering uses the real size.
            CenterToScreen();
        }

        /// <summary>
        /// Tag is read with ToString, so every toolbar button needs a non-null Tag; only the "HELP"
        /// button is added in this file.
        /// </summary>
        private void tlbStandard_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
        {
            string Tag;
            Tag = e.Button.Tag.ToString();
            if (Operators.CompareString(Tag, "HELP", false) == 0)
            {
                if (Operators.CompareString(ConfigurazioniSoftware.CurrentOptions.LinguaUtente, "ITALIANO", false) == 0)
                {
                    ConfigurazioniSoftware.Help_Avvia("Registrazione");
                }
                else
                {
                    ConfigurazioniSoftware.Help_Avvia("Registration");
                }
            }
        }

        /// <summary>
        /// Checks run in order and the first failure returns: a surname or company name is
        /// required; for "ITALIANO" users a surname needs a codice fiscale, or, if there is no
        /// surname, a company name needs a partita IVA; then the required boxes are checked. When
        /// both names are filled, only the codice fiscale rule applies.
        /// </summary>
        private void btnInvia_Click(object sender, EventArgs e)
        {
            if (txtCognome.Text.Trim().Length == 0 && txtRagioneSociale.Text.Trim().Length == 0)
            {
                MessageBox.Show(ConfigurazioniSoftware.DescrizioniInLingua[104] + Environment.NewLine + ConfigurazioniSoftware.DescrizioniInLingua[105], ConfigurazioniSoftware.DescrizioniInLingua[ConfigurazioniSoftware.Constants.Messages.Attenzione], MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (txtCognome.Text.Trim().Length > 0)
            {
                if (txtCodiceFiscale.Text.Trim().Length == 0 && Operators.CompareString(ConfigurazioniSoftware.CurrentOptions.LinguaUtente, "ITALIANO", false) == 0)
                {
                    txtCodiceFiscale.Focus();
                    MessageBox.Show(ConfigurazioniSoftware.DescrizioniInLingua[159], ConfigurazioniSoftware.DescrizioniInLingua[ConfigurazioniSoftware.Constants.Messages.Attenzione], MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }
            else if (txtRagioneSociale.Text.Trim().Length > 0)
            {
                if (txtPartitaIva.Text.Trim().Length == 0 && Operators.CompareString(ConfigurazioniSoftware.CurrentOptions.LinguaUtente, "ITALIANO", false) == 0)
                {
                    txtPartitaIva.Focus();
                    MessageBox.Show(ConfigurazioniSoftware.DescrizioniInLingua[160], ConfigurazioniSoftware.DescrizioniInLingua[ConfigurazioniSoftware.Constants.Messages.Attenzione], MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }

            // The wait cursor starts only after the first checks; each later early return resets
            // it before showing its message.
            Cursor = Cursors.WaitCursor;
            // Scans the form's own controls first, then each panel; the first blank required box
            // found gets its message and the focus.
            foreach (Control obj in Controls)
            {
                if (obj is MyTextBox)
                {
                    var MyControl = (MyTextBox)obj;
                    if (MyControl.IndiceMsg != 0 && MyControl.Text.Trim().Length == 0)
                    {
                        Cursor = Cursors.Default;
                        MessageBox.Show(ConfigurazioniSoftware.DescrizioniInLingua[MyControl.IndiceMsg], ConfigurazioniSoftware.DescrizioniInLingua[ConfigurazioniSoftware.Constants.Messages.Attenzione], MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        MyControl.Focus();
                        return;
                    }
                }
            }

            foreach (Control obj in panelPersonaFisica.Controls)
            {
                if (obj is MyTextBox)
                {
                    var MyControl = (MyTextBox)obj;
                    if (MyControl.IndiceMsg != 0 && MyControl.Text.Trim().Length == 0)
                    {
                        Cursor = Cursors.Default;
                        MessageBox.Show(ConfigurazioniSoftware.DescrizioniInLingua[MyControl.IndiceMsg], ConfigurazioniSoftware.DescrizioniInLingua[ConfigurazioniSoftware.Constants.Messages.Attenzione], MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        MyControl.Focus();
                        return;
                    }
                }
            }

            foreach (Control obj in panelPersonaGiuridica.Controls)
            {
                if (obj is MyTextBox)
                {
                    var MyControl = (MyTextBox)obj;
                    if (MyControl.IndiceMsg != 0 && MyControl.Text.Trim().Length == 0)
                    {
                        Cursor = Cursors.Default;
                        MessageBox.Show(ConfigurazioniSoftware.DescrizioniInLingua[MyControl.IndiceMsg], ConfigurazioniSoftware.DescrizioniInLingua[ConfigurazioniSoftware.Constants.Messages.Attenzione], MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        MyControl.Focus();
                        return;
                    }
                }
            }

            // Copies the trimmed values into CurrentUser and clears Richieste before Write saves
            // them; the registration key is not copied here.
            var withBlock = ConfigurazioniSoftware.CurrentUser;
            withBlock.Cognome = txtCognome.Text.Trim();
            withBlock.Nome = txtNome.Text.Trim();
            withBlock.CodiceFiscale = txtCodiceFiscale.Text.Trim();
            withBlock.RagioneSociale = txtRagioneSociale.Text.Trim();
            withBlock.PartitaIva = txtPartitaIva.Text.Trim();
            withBlock.CodiceFiscaleAzienda = txtCodiceFiscaleAzienda.Text.Trim();
            withBlock.CodiceDestinatario = txtCodiceDestinatario.Text.Trim();
            withBlock.Indirizzo = txtIndirizzo.Text.Trim();
            withBlock.CAP = txtCap.Text.Trim();
            withBlock.Citta = txtCitta.Text.Trim();
            withBlock.Provincia = txtProvincia.Text.Trim();
            withBlock.Nazione = txtNazione.Text.Trim();
            withBlock.Telefono = txtTelefono.Text.Trim();
            withBlock.Fax = txtFax.Text.Trim();
            withBlock.Mail = txtMail.Text.Trim();
            withBlock.Richieste = string.Empty;
            ConfigurazioniSoftware.CurrentUser.Write();
            // Generates the test key before the request page URL is built from GestioneLicenza, on
            // both the online and the file route.
            GestioneLicenza.GeneraChiaveLicenzaTest();
            var GestioneWeb = new GestioneWeb();
            try
            {
                // When the site check fails, or when the check or the launch throws, the request
                // is offered as a file instead; otherwise the request page opens through
                // Process.Start.
                if (!GestioneWeb.WebSiteIsAvailable())
                {
                    GenerateFileRequest();
                }
                else
                {
                    Process.Start(ConfigurazioniSoftware.GetSoftwareRequestsPage(GestioneLicenza, RequestTypeEnum.OpenTestLicense));
                }
            }
            catch (Exception ex)
            {
                // Records and then clears the exception in the Visual Basic runtime's error state
                // around the fallback.
                ProjectData.SetProjectError(ex);
                GenerateFileRequest();
                ProjectData.ClearProjectError();
            }

            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Asks a yes/no question that defaults to No. On Yes, a folder dialog starts at the root
        /// of the database path's drive (for example "C:\" for a path under C:) and writes an HTML
        /// page there whose script redirects to the request page, replacing any file with the same
        /// name.
        /// </summary>
        private void GenerateFileRequest()
        {
            if (MessageBox.Show(ConfigurazioniSoftware.DescrizioniInLingua[154] + Environment.NewLine + ConfigurazioniSoftware.DescrizioniInLingua[155], ConfigurazioniSoftware.DescrizioniInLingua[ConfigurazioniSoftware.Constants.Messages.Attenzione], MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                var fb = new FolderBrowserDialog();
                fb.SelectedPath = System.IO.Directory.GetDirectoryRoot(ConfigurazioniSoftware.PercorsoFilesDB);
                fb.ShowNewFolderButton = true;
                if (fb.ShowDialog() == DialogResult.OK)
                {
                    System.IO.File.WriteAllText(fb.SelectedPath + @"\flinsoftRequest.html", "<html><head><script>location.href='" + ConfigurazioniSoftware.GetSoftwareRequestsPage(GestioneLicenza, RequestTypeEnum.OpenTestLicense) + "';</script></head><body></body></html>");
                }
            }
        }

        /// <summary>
        /// Does nothing unless CurrentUser has data, that is, after details have been saved; no
        /// message is shown in that case.
        /// </summary>
        private void btnRegistra_Click(object sender, EventArgs e)
        {
            var withBlock = ConfigurazioniSoftware;
            if (withBlock.CurrentUser.HasData)
            {
                // On a valid key it is stored and written with License.Write, a confirmation
                // appears and frmAvvio is disposed; on a rejected key RegistrationKey is emptied
                // in memory only, and the box is cleared and focused for another try.
                if (GestioneLicenza.TestaLicenza(txtRegistrazione.Text))
                {
                    withBlock.CurrentUser.License.RegistrationKey = txtRegistrazione.Text;
                    withBlock.CurrentUser.License.Write();
                    MessageBox.Show(withBlock.DescrizioniInLingua[111] + Environment.NewLine + Environment.NewLine + withBlock.DescrizioniInLingua[112], withBlock.DescrizioniInLingua[withBlock.Constants.Messages.Attenzione], MessageBoxButtons.OK, MessageBoxIcon.Information);
                    withBlock.frmAvvio.Dispose();
                }
                else
                {
                    withBlock.CurrentUser.License.RegistrationKey = string.Empty;
                    MessageBox.Show(withBlock.DescrizioniInLingua[113], withBlock.DescrizioniInLingua[withBlock.Constants.Messages.Attenzione], MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    txtRegistrazione.Text = string.Empty;
                    txtRegistrazione.Focus();
                }
            }
        }
    }
}
