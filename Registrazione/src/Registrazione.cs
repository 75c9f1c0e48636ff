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
    [DesignerGenerated()]
    public class Registrazione : MyForm
    {

        // Form overrides dispose to clean up the component list.
        [DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            if (disposing && components is object)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        // Required by the Windows Form Designer
        private System.ComponentModel.IContainer components;
        private ConfigurazioniSoftware _ConfigurazioniSoftware;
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
        private readonly MyPanel panelPersonaFisica = new MyPanel();

        private readonly MyPanel panelPersonaGiuridica = new MyPanel();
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

        private readonly MyLinkLabel txtSito = new MyLinkLabel();

        private readonly MyLinkLabel txtSupport = new MyLinkLabel();


        private readonly MyButton btnInvia = new MyButton(1d);

        private readonly MyButton btnRegistra = new MyButton(1d);

        private readonly MyButton btnAnnulla = new MyButton(1d);

        private readonly MyToolBar tlbStandard = new MyToolBar();

        private readonly MyToolBarButton tlbBtnHelp = new MyToolBarButton();

        public Registrazione()
        {
            base.Load += Registrazione_Load;
            KeyPress += Registrazione_KeyPress;
            KeyDown += Registrazione_KeyDown;
            FormClosing += Registrazione_FormClosing;
            InitializeComponent();
        }

        private void Registrazione_Load(object sender, EventArgs e)
        {
            tlbStandard.ButtonClick += tlbStandard_ButtonClick;
            btnInvia.Click += btnInvia_Click;
            btnRegistra.Click += btnRegistra_Click;
            btnAnnulla.Click += btnAnnulla_Click;
            Visible = false;
            ConfigurazioniSoftware.DefinizioneObjStd(this, "");
            Text = ConfigurazioniSoftware.DescrizioniInLingua[19] + " (" + ConfigurazioniSoftware.DescrizioniInLingua[1] + " " + ConfigurazioniSoftware.Constants.Application.Versione + ")";
            var withBlock = tlbStandard;
            withBlock.Buttons.Add(tlbBtnHelp);
            withBlock.ImageList = ConfigurazioniSoftware.imlStandard;
            var withBlock1 = tlbBtnHelp;
            withBlock1.ImageKey = "HELP";
            withBlock1.IndiceDescrizione = 3;
            withBlock1.Tag = "HELP";
            Controls.Add(tlbStandard);
            panelPersonaFisica.PosizioneRiga = 1;
            Controls.Add(panelPersonaFisica);
            var withBlock2 = lblCognome;
            withBlock2.IndiceDescrizione = 20;
            withBlock2.PosizioneRiga = 1;
            withBlock2.PosizioneColonna = 1;
            panelPersonaFisica.Controls.Add(lblCognome);
            var withBlock3 = txtCognome;
            withBlock3.PosizioneRiga = lblCognome.PosizioneRiga;
            withBlock3.PosizioneColonna = lblCognome.PosizioneColonna + 1;
            withBlock3.Text = ConfigurazioniSoftware.CurrentUser.Cognome;
            withBlock3.Definisci_MaxLenght(100);
            panelPersonaFisica.Controls.Add(txtCognome);
            var withBlock4 = lblNome;
            withBlock4.IndiceDescrizione = 21;
            withBlock4.PosizioneRiga = lblCognome.PosizioneRiga + 1;
            withBlock4.PosizioneColonna = lblCognome.PosizioneColonna;
            panelPersonaFisica.Controls.Add(lblNome);
            var withBlock5 = txtNome;
            withBlock5.PosizioneRiga = lblNome.PosizioneRiga;
            withBlock5.PosizioneColonna = txtCognome.PosizioneColonna;
            withBlock5.Text = ConfigurazioniSoftware.CurrentUser.Nome;
            withBlock5.Definisci_MaxLenght(100);
            panelPersonaFisica.Controls.Add(txtNome);
            var withBlock6 = lblCodiceFiscale;
            withBlock6.IndiceDescrizione = 22;
            withBlock6.PosizioneRiga = lblNome.PosizioneRiga + 1;
            withBlock6.PosizioneColonna = lblCognome.PosizioneColonna;
            panelPersonaFisica.Controls.Add(lblCodiceFiscale);
            var withBlock7 = txtCodiceFiscale;
            withBlock7.PosizioneRiga = lblCodiceFiscale.PosizioneRiga;
            withBlock7.PosizioneColonna = txtCognome.PosizioneColonna;
            withBlock7.Text = ConfigurazioniSoftware.CurrentUser.CodiceFiscale;
            withBlock7.Definisci_MaxLenght(50);
            panelPersonaFisica.Controls.Add(txtCodiceFiscale);
            panelPersonaGiuridica.PosizioneRiga = panelPersonaFisica.PosizioneRiga + 1;
            Controls.Add(panelPersonaGiuridica);
            var withBlock8 = lblRagioneSociale;
            withBlock8.IndiceDescrizione = 23;
            withBlock8.PosizioneRiga = 1;
            withBlock8.PosizioneColonna = 1;
            panelPersonaGiuridica.Controls.Add(lblRagioneSociale);
            var withBlock9 = txtRagioneSociale;
            withBlock9.PosizioneRiga = lblRagioneSociale.PosizioneRiga;
            withBlock9.PosizioneColonna = lblRagioneSociale.PosizioneColonna + 1;
            withBlock9.Text = ConfigurazioniSoftware.CurrentUser.RagioneSociale;
            withBlock9.Definisci_MaxLenght(100);
            panelPersonaGiuridica.Controls.Add(txtRagioneSociale);
            var withBlock10 = lblPartitaIva;
            withBlock10.IndiceDescrizione = 24;
            withBlock10.PosizioneRiga = lblRagioneSociale.PosizioneRiga + 1;
            withBlock10.PosizioneColonna = lblRagioneSociale.PosizioneColonna;
            panelPersonaGiuridica.Controls.Add(lblPartitaIva);
            var withBlock11 = txtPartitaIva;
            withBlock11.PosizioneRiga = lblPartitaIva.PosizioneRiga;
            withBlock11.PosizioneColonna = txtRagioneSociale.PosizioneColonna;
            withBlock11.Text = ConfigurazioniSoftware.CurrentUser.PartitaIva;
            withBlock11.Definisci_MaxLenght(30);
            panelPersonaGiuridica.Controls.Add(txtPartitaIva);
            var withBlock12 = lblCodiceFiscaleAzienda;
            withBlock12.IndiceDescrizione = 22;
            withBlock12.PosizioneRiga = lblPartitaIva.PosizioneRiga;
            panelPersonaGiuridica.Controls.Add(lblCodiceFiscaleAzienda);
            var withBlock13 = txtCodiceFiscaleAzienda;
            withBlock13.PosizioneRiga = lblPartitaIva.PosizioneRiga;
            withBlock13.Text = ConfigurazioniSoftware.CurrentUser.CodiceFiscaleAzienda;
            withBlock13.Definisci_MaxLenght(30);
            panelPersonaGiuridica.Controls.Add(txtCodiceFiscaleAzienda);
            var withBlock14 = lblCodiceDestinatario;
            withBlock14.IndiceDescrizione = 903;
            withBlock14.PosizioneRiga = lblPartitaIva.PosizioneRiga;
            panelPersonaGiuridica.Controls.Add(lblCodiceDestinatario);
            var withBlock15 = txtCodiceDestinatario;
            withBlock15.PosizioneRiga = lblPartitaIva.PosizioneRiga;
            withBlock15.Text = ConfigurazioniSoftware.CurrentUser.CodiceDestinatario;
            withBlock15.Definisci_MaxLenght(20);
            panelPersonaGiuridica.Controls.Add(txtCodiceDestinatario);
            var withBlock16 = lblIndirizzo;
            withBlock16.IndiceDescrizione = 25;
            withBlock16.PosizioneRiga = lblPartitaIva.PosizioneRiga + 1;
            withBlock16.PosizioneColonna = 1;
            Controls.Add(lblIndirizzo);
            var withBlock17 = txtIndirizzo;
            withBlock17.PosizioneRiga = lblIndirizzo.PosizioneRiga;
            withBlock17.PosizioneColonna = 2;
            withBlock17.Text = ConfigurazioniSoftware.CurrentUser.Indirizzo;
            withBlock17.Definisci_MaxLenght(100);
            withBlock17.IndiceMsg = 156;
            Controls.Add(txtIndirizzo);
            var withBlock18 = lblCap;
            withBlock18.IndiceDescrizione = 26;
            withBlock18.PosizioneRiga = lblIndirizzo.PosizioneRiga + 1;
            withBlock18.PosizioneColonna = lblIndirizzo.PosizioneColonna;
            Controls.Add(lblCap);
            var withBlock19 = txtCap;
            withBlock19.PosizioneRiga = lblCap.PosizioneRiga;
            withBlock19.PosizioneColonna = txtIndirizzo.PosizioneColonna;
            withBlock19.Text = ConfigurazioniSoftware.CurrentUser.CAP;
            withBlock19.Definisci_MaxLenght(8);
            withBlock19.IndiceMsg = 157;
            Controls.Add(txtCap);
            var withBlock20 = lblCitta;
            withBlock20.IndiceDescrizione = 27;
            withBlock20.PosizioneRiga = lblCap.PosizioneRiga;
            Controls.Add(lblCitta);
            var withBlock21 = txtCitta;
            withBlock21.PosizioneRiga = lblCitta.PosizioneRiga;
            withBlock21.Text = ConfigurazioniSoftware.CurrentUser.Citta;
            withBlock21.Definisci_MaxLenght(65);
            withBlock21.IndiceMsg = 158;
            Controls.Add(txtCitta);
            var withBlock22 = lblProvincia;
            withBlock22.IndiceDescrizione = 28;
            withBlock22.PosizioneRiga = lblCap.PosizioneRiga;
            Controls.Add(lblProvincia);
            var withBlock23 = txtProvincia;
            withBlock23.PosizioneRiga = lblProvincia.PosizioneRiga;
            withBlock23.Text = ConfigurazioniSoftware.CurrentUser.Provincia;
            withBlock23.Definisci_MaxLenght(5);
            Controls.Add(txtProvincia);
            var withBlock24 = lblNazione;
            withBlock24.IndiceDescrizione = 29;
            withBlock24.PosizioneRiga = lblCap.PosizioneRiga + 1;
            withBlock24.PosizioneColonna = lblIndirizzo.PosizioneColonna;
            Controls.Add(lblNazione);
            var withBlock25 = txtNazione;
            withBlock25.PosizioneRiga = lblNazione.PosizioneRiga;
            withBlock25.PosizioneColonna = txtIndirizzo.PosizioneColonna;
            withBlock25.IndiceMsg = 106;
            withBlock25.Text = ConfigurazioniSoftware.CurrentUser.Nazione;
            withBlock25.Definisci_MaxLenght(50);
            Controls.Add(txtNazione);
            var withBlock26 = lblTelefono;
            withBlock26.IndiceDescrizione = 719;
            withBlock26.PosizioneRiga = lblNazione.PosizioneRiga + 1;
            withBlock26.PosizioneColonna = lblIndirizzo.PosizioneColonna;
            Controls.Add(lblTelefono);
            var withBlock27 = txtTelefono;
            withBlock27.PosizioneRiga = lblTelefono.PosizioneRiga;
            withBlock27.PosizioneColonna = txtIndirizzo.PosizioneColonna;
            withBlock27.Text = ConfigurazioniSoftware.CurrentUser.Telefono;
            withBlock27.Definisci_MaxLenght(40);
            Controls.Add(txtTelefono);
            var withBlock28 = lblFax;
            withBlock28.IndiceDescrizione = 720;
            withBlock28.PosizioneRiga = lblTelefono.PosizioneRiga;
            Controls.Add(lblFax);
            var withBlock29 = txtFax;
            withBlock29.PosizioneRiga = lblFax.PosizioneRiga;
            withBlock29.Text = ConfigurazioniSoftware.CurrentUser.Fax;
            withBlock29.Definisci_MaxLenght(40);
            Controls.Add(txtFax);
            var withBlock30 = lblMail;
            withBlock30.IndiceDescrizione = 30;
            withBlock30.PosizioneRiga = lblFax.PosizioneRiga + 1;
            withBlock30.PosizioneColonna = lblIndirizzo.PosizioneColonna;
            Controls.Add(lblMail);
            var withBlock31 = txtMail;
            withBlock31.PosizioneRiga = lblMail.PosizioneRiga;
            withBlock31.PosizioneColonna = txtIndirizzo.PosizioneColonna;
            withBlock31.IndiceMsg = 110;
            withBlock31.Text = ConfigurazioniSoftware.CurrentUser.Mail;
            withBlock31.Definisci_MaxLenght(50);
            Controls.Add(txtMail);
            var withBlock32 = lblRegistrazione;
            withBlock32.IndiceDescrizione = 32;
            withBlock32.PosizioneRiga = lblMail.PosizioneRiga + 1;
            withBlock32.PosizioneColonna = lblMail.PosizioneColonna;
            Controls.Add(lblRegistrazione);
            var withBlock33 = txtRegistrazione;
            withBlock33.PosizioneRiga = lblRegistrazione.PosizioneRiga;
            withBlock33.PosizioneColonna = txtMail.PosizioneColonna;
            withBlock33.CharacterCasing = CharacterCasing.Upper;
            withBlock33.Text = ConfigurazioniSoftware.CurrentUser.License.RegistrationKey;
            withBlock33.Definisci_MaxLenght(10);
            Controls.Add(txtRegistrazione);
            var withBlock34 = lblSito;
            withBlock34.AutoSize = false;
            withBlock34.Font = new Font("Trebuchet MS", (float)(14d * ConfigurazioniSoftware.Constants.Screen.Height_FattoreMoltiplicativo), FontStyle.Regular, GraphicsUnit.Point);
            withBlock34.Width = (int)Math.Round(200d * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo);
            withBlock34.Height = (int)Math.Round(withBlock34.Height * ConfigurazioniSoftware.Constants.Screen.Height_FattoreMoltiplicativo);
            withBlock34.IndiceDescrizione = 33;
            Controls.Add(lblSito);
            var withBlock35 = txtSito;
            withBlock35.Font = new Font("Trebuchet MS", (float)(14d * ConfigurazioniSoftware.Constants.Screen.Height_FattoreMoltiplicativo), FontStyle.Regular, GraphicsUnit.Point);
            withBlock35.ForeColor = Color.Blue;
            withBlock35.Text = "www.quasavan.example";
            withBlock35.Cursor = Cursors.Hand;
            withBlock35.MsgConnessione = ConfigurazioniSoftware.DescrizioniInLingua[(int)ConfigurazioniSoftware.Constants.Messages.Connessione];
            if (Operators.CompareString(ConfigurazioniSoftware.CurrentOptions.LinguaUtente, "ITALIANO", false) == 0)
            {
                withBlock35.Links[0].LinkData = ConfigurazioniSoftware.Constants.Site.WebUrl + "/it/";
            }
            else
            {
                withBlock35.Links[0].LinkData = ConfigurazioniSoftware.Constants.Site.WebUrl;
            }

            Controls.Add(txtSito);
            var withBlock36 = txtSupport;
            withBlock36.Font = new Font("Trebuchet MS", (float)(14d * ConfigurazioniSoftware.Constants.Screen.Height_FattoreMoltiplicativo), FontStyle.Regular, GraphicsUnit.Point);
            withBlock36.ForeColor = Color.Blue;
            withBlock36.Cursor = Cursors.Hand;
            withBlock36.MsgConnessione = ConfigurazioniSoftware.DescrizioniInLingua[(int)ConfigurazioniSoftware.Constants.Messages.Connessione];
            withBlock36.Text = ConfigurazioniSoftware.DescrizioniInLingua[34];
            string lnk = "http://shop.quasavan.example/help-request.php?software=" + ConfigurazioniSoftware.Constants.Application.NomeSoftware;
            if (ConfigurazioniSoftware.CurrentUser.Mail.Length > 0)
            {
                lnk = lnk + "&email=" + Uri.EscapeDataString(ConfigurazioniSoftware.CurrentUser.Mail);
            }

            withBlock36.Links[0].LinkData = lnk;
            Controls.Add(txtSupport);
            var withBlock37 = btnAnnulla;
            withBlock37.IndiceDescrizione = 9;
            withBlock37.Image = ConfigurazioniSoftware.imlMenu.Images["ESCI"];
            withBlock37.ImageAlign = ContentAlignment.TopCenter;
            withBlock37.TextAlign = ContentAlignment.BottomCenter;
            Controls.Add(btnAnnulla);
            var withBlock38 = btnInvia;
            withBlock38.IndiceDescrizione = 35;
            withBlock38.Image = ConfigurazioniSoftware.imlMenu.Images["MAIL"];
            withBlock38.ImageAlign = ContentAlignment.TopCenter;
            withBlock38.TextAlign = ContentAlignment.BottomCenter;
            Controls.Add(btnInvia);
            var withBlock39 = btnRegistra;
            withBlock39.IndiceDescrizione = 36;
            withBlock39.Image = ConfigurazioniSoftware.imlMenu.Images["REGISTRA"];
            withBlock39.ImageAlign = ContentAlignment.TopCenter;
            withBlock39.TextAlign = ContentAlignment.BottomCenter;
            Controls.Add(btnRegistra);
            ConfiguraOggetti();
            Visible = true;
        }

        private void Registrazione_KeyPress(object sender, KeyPressEventArgs e)
        {
            if ((int)e.KeyChar == (int)Keys.Enter)
            {
                SendKeys.Send("\t");
            }
        }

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

        private void Registrazione_FormClosing(object sender, FormClosingEventArgs e)
        {
            Dispose();
        }

        private void btnAnnulla_Click(object sender, EventArgs e)
        {
            Dispose();
        }

        private void ConfiguraOggetti()
        {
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

            var withBlock = tlbBtnHelp;
            withBlock.ToolTipText += " (" + ConfigurazioniSoftware.Constants.Key.Help.ToString() + ")";
            panelPersonaFisica.Left = lblIndirizzo.Left;
            panelPersonaGiuridica.Left = panelPersonaFisica.Left;
            lblCodiceFiscaleAzienda.Left = (int)Math.Round(txtPartitaIva.Left + txtPartitaIva.Width + 15d * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo);
            txtCodiceFiscaleAzienda.Left = (int)Math.Round(lblCodiceFiscaleAzienda.Left + lblCodiceFiscaleAzienda.Width + 15d * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo);
            lblCodiceDestinatario.Left = (int)Math.Round(txtCodiceFiscaleAzienda.Left + txtCodiceFiscaleAzienda.Width + 10d * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo);
            txtCodiceDestinatario.Left = (int)Math.Round(lblCodiceDestinatario.Left + lblCodiceDestinatario.Width + 10d * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo);
            txtCodiceDestinatario.Width = txtRagioneSociale.Left + txtRagioneSociale.Width - txtCodiceDestinatario.Left;
            lblCitta.Left = (int)Math.Round(txtCap.Left + txtCap.Width + 15d * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo);
            txtCitta.Left = (int)Math.Round(lblCitta.Left + lblCitta.Width + 15d * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo);
            lblProvincia.Left = (int)Math.Round(txtCitta.Left + txtCitta.Width + 15d * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo);
            txtProvincia.Left = (int)Math.Round(lblProvincia.Left + lblProvincia.Width + 15d * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo);
            lblFax.Left = (int)Math.Round(txtTelefono.Left + txtTelefono.Width + 15d * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo);
            txtFax.Left = (int)Math.Round(lblFax.Left + lblFax.Width + 15d * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo);
            btnAnnulla.Top = (int)Math.Round(txtRegistrazione.Top + txtRegistrazione.Height + 20d * ConfigurazioniSoftware.Constants.Screen.Height_FattoreMoltiplicativo);
            btnInvia.Top = btnAnnulla.Top;
            btnRegistra.Top = btnAnnulla.Top;
            btnAnnulla.Left = txtProvincia.Left + txtProvincia.Width - btnAnnulla.Width;
            btnInvia.Left = (int)Math.Round(btnAnnulla.Left - btnInvia.Width - 10d * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo);
            btnRegistra.Left = (int)Math.Round(btnInvia.Left - btnRegistra.Width - 10d * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo);
            txtRegistrazione.Width = (int)Math.Round(100d * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo);
            int altezzaPulsanti;
            altezzaPulsanti = btnInvia.Height;
            altezzaPulsanti = Math.Max(altezzaPulsanti, btnRegistra.Height);
            altezzaPulsanti = Math.Max(altezzaPulsanti, btnAnnulla.Height);
            altezzaPulsanti += (int)Math.Round(40d * ConfigurazioniSoftware.Constants.Screen.Height_FattoreMoltiplicativo);
            btnRegistra.Height = altezzaPulsanti;
            btnInvia.Height = altezzaPulsanti;
            btnAnnulla.Height = altezzaPulsanti;
            lblSito.Left = lblMail.Left;
            lblSito.Top = btnRegistra.Top + btnRegistra.Height - txtSito.Height;
            txtSito.Top = lblSito.Top;
            txtSito.Left = (int)Math.Round(lblSito.Left + lblSito.Width + 10d * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo);
            txtSupport.Top = (int)Math.Round(lblSito.Top - txtSupport.Height - 10d * ConfigurazioniSoftware.Constants.Screen.Height_FattoreMoltiplicativo);
            txtSupport.Left = lblSito.Left;
            Width = (int)Math.Round(btnAnnulla.Left + btnAnnulla.Width + 20d * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo);
            Height = (int)Math.Round(btnAnnulla.Top + btnAnnulla.Height + 40d * ConfigurazioniSoftware.Constants.Screen.Height_FattoreMoltiplicativo);
            tlbStandard.ToolTip.Left = Width - tlbStandard.ToolTip.Width;
            tlbStandard.ToolTip.Height = tlbStandard.Height;
            CenterToScreen();
        }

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

        private void btnInvia_Click(object sender, EventArgs e)
        {
            if (txtCognome.Text.Trim().Length == 0 && txtRagioneSociale.Text.Trim().Length == 0)
            {
                MessageBox.Show(ConfigurazioniSoftware.DescrizioniInLingua[104] + Environment.NewLine + ConfigurazioniSoftware.DescrizioniInLingua[105], ConfigurazioniSoftware.DescrizioniInLingua[(int)ConfigurazioniSoftware.Constants.Messages.Attenzione], MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (txtCognome.Text.Trim().Length > 0)
            {
                if (txtCodiceFiscale.Text.Trim().Length == 0 && Operators.CompareString(ConfigurazioniSoftware.CurrentOptions.LinguaUtente, "ITALIANO", false) == 0)
                {
                    txtCodiceFiscale.Focus();
                    MessageBox.Show(ConfigurazioniSoftware.DescrizioniInLingua[159], ConfigurazioniSoftware.DescrizioniInLingua[(int)ConfigurazioniSoftware.Constants.Messages.Attenzione], MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }
            else if (txtRagioneSociale.Text.Trim().Length > 0)
            {
                if (txtPartitaIva.Text.Trim().Length == 0 && Operators.CompareString(ConfigurazioniSoftware.CurrentOptions.LinguaUtente, "ITALIANO", false) == 0)
                {
                    txtPartitaIva.Focus();
                    MessageBox.Show(ConfigurazioniSoftware.DescrizioniInLingua[160], ConfigurazioniSoftware.DescrizioniInLingua[(int)ConfigurazioniSoftware.Constants.Messages.Attenzione], MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }

            Cursor = Cursors.WaitCursor;
            foreach (Control obj in Controls)
            {
                if (obj is MyTextBox)
                {
                    var MyControl = (MyTextBox)obj;
                    if (MyControl.IndiceMsg != 0 && MyControl.Text.Trim().Length == 0)
                    {
                        Cursor = Cursors.Default;
                        MessageBox.Show(ConfigurazioniSoftware.DescrizioniInLingua[MyControl.IndiceMsg], ConfigurazioniSoftware.DescrizioniInLingua[(int)ConfigurazioniSoftware.Constants.Messages.Attenzione], MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        MyControl.Focus();
                        return;
                    }
                }
            }

            foreach (Control obj1 in panelPersonaFisica.Controls)
            {
                if (obj1 is MyTextBox)
                {
                    var MyControl = (MyTextBox)obj1;
                    if (MyControl.IndiceMsg != 0 && MyControl.Text.Trim().Length == 0)
                    {
                        Cursor = Cursors.Default;
                        MessageBox.Show(ConfigurazioniSoftware.DescrizioniInLingua[MyControl.IndiceMsg], ConfigurazioniSoftware.DescrizioniInLingua[(int)ConfigurazioniSoftware.Constants.Messages.Attenzione], MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        MyControl.Focus();
                        return;
                    }
                }
            }

            foreach (Control obj2 in panelPersonaGiuridica.Controls)
            {
                if (obj2 is MyTextBox)
                {
                    var MyControl = (MyTextBox)obj2;
                    if (MyControl.IndiceMsg != 0 && MyControl.Text.Trim().Length == 0)
                    {
                        Cursor = Cursors.Default;
                        MessageBox.Show(ConfigurazioniSoftware.DescrizioniInLingua[MyControl.IndiceMsg], ConfigurazioniSoftware.DescrizioniInLingua[(int)ConfigurazioniSoftware.Constants.Messages.Attenzione], MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        MyControl.Focus();
                        return;
                    }
                }
            }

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
            GestioneLicenza.GeneraChiaveLicenzaTest();
            var GestioneWeb = new GestioneWeb();
            try
            {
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
                ProjectData.SetProjectError(ex);
                GenerateFileRequest();
                ProjectData.ClearProjectError();
            }

            Cursor = Cursors.Default;
        }

        private void GenerateFileRequest()
        {
            if (MessageBox.Show(ConfigurazioniSoftware.DescrizioniInLingua[154] + Environment.NewLine + ConfigurazioniSoftware.DescrizioniInLingua[155], ConfigurazioniSoftware.DescrizioniInLingua[(int)ConfigurazioniSoftware.Constants.Messages.Attenzione], MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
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

        private void btnRegistra_Click(object sender, EventArgs e)
        {
            var withBlock = ConfigurazioniSoftware;
            if (withBlock.CurrentUser.HasData)
            {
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
