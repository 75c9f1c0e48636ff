/*
 * Shows one saved note that is due for attention in a small fixed-size window and asks the user
 * whether it should be shown again. The caller sets ConfigurazioniSoftware and
 * AppuntoVisualizzato, then shows the form. Load builds and lays out the controls in code, with
 * ConfiguraOggetti doing the final geometry. The combo's change handler shows or hides the date
 * box. When the form closes, SalvaAppunto reads the combo index and the date box's visibility and
 * saves the outcome through Configurazioni.Appunti.
 */
using Configurazioni;
using DevComponents.DotNetBar.Controls;
using Microsoft.VisualBasic;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Drawing;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Appunti
{
    [Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
    public class Segnalazione : Configurazioni.MyForm
    {

        /// <summary>
        /// The handlers are attached first. Then the three event-bearing controls are assigned
        /// through their properties, whose setters hook the events on each control.
        /// </summary>
        public Segnalazione() : base()
        {
            Load += new EventHandler(Segnalazione_Load);
            KeyPress += new KeyPressEventHandler(Segnalazione_KeyPress);
            KeyDown += new KeyEventHandler(Segnalazione_KeyDown);
            FormClosing += new FormClosingEventHandler(Segnalazione_FormClosing);
            cmbRiproponi = new MyComboBox(1d);
            tlbStandard = new MyToolBar();
            btnOK = new MyButton(1d);
            InitializeComponent();
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            // Releases the designer container only on an explicit dispose, and always lets the
            // base form clean up, even if that release throws.
            try
            {
                if (disposing && components != null)
                    components.Dispose();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        // Requisito del Progettazione Windows Form
        private IContainer components;

        // NOTA: la procedura che segue è richiesta dalla Progettazione Windows Form
        // Può essere modificata in Progettazione Windows Form.  
        // Non modificarla nell'editor del codice.
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            components = new Container();
            AutoScaleMode = AutoScaleMode.Font;
            Text = "Segnalazione";
        }
        // declare variables
        private ConfigurazioniSoftware _ConfigurazioniSoftware;
        /// <summary>
        /// Must be assigned before the form loads. Load, the key handlers, the layout and saving
        /// all dereference it.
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
        private AppuntoClass _AppuntoVisualizzato;
        private MyLabel lblData = new MyLabel(1d);
        private MyTextBox txtID = new MyTextBox(1d);
        private MyLabel txtData = new MyLabel(1d);
        private MyLabel txtNota = new MyLabel(1d);
        private MyDateBox txtRiproponiData = new MyDateBox();
        [AccessedThroughProperty("cmbRiproponi")]
        private MyComboBox _cmbRiproponi;

        /// <summary>
        /// The setter unhooks SelectedIndexChanged from the old combo and hooks it to the new one,
        /// so replacing the control never leaves two subscriptions or a stale one. The lock makes
        /// the swap atomic.
        /// </summary>
        private MyComboBox cmbRiproponi
        {
            get
            {
                return _cmbRiproponi;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                var withEventsField_cmbRiproponi = _cmbRiproponi;
                if (withEventsField_cmbRiproponi is not null)
                    withEventsField_cmbRiproponi.SelectedIndexChanged -= cmbRiproponi_SelectedIndexChanged;
                _cmbRiproponi = value;
                withEventsField_cmbRiproponi = _cmbRiproponi;
                if (withEventsField_cmbRiproponi is not null)
                    withEventsField_cmbRiproponi.SelectedIndexChanged += cmbRiproponi_SelectedIndexChanged;
            }
        }

        private readonly Dipendenti GestioneDipendenti = new Dipendenti();
        [AccessedThroughProperty("tlbStandard")]
        private MyToolBar _tlbStandard;

        /// <summary>
        /// Same unhook/rehook pattern as cmbRiproponi, for the toolbar's ButtonClick.
        /// </summary>
        private MyToolBar tlbStandard
        {
            get
            {
                return _tlbStandard;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                var withEventsField_tlbStandard = _tlbStandard;
                if (withEventsField_tlbStandard is not null)
                    withEventsField_tlbStandard.ButtonClick -= tlbStandard_ButtonClick;
                _tlbStandard = value;
                withEventsField_tlbStandard = _tlbStandard;
                if (withEventsField_tlbStandard is not null)
                    withEventsField_tlbStandard.ButtonClick += tlbStandard_ButtonClick;
            }
        }

        private MyToolBarButton tlbBtnHelp = new MyToolBarButton();
        [AccessedThroughProperty("btnOK")]
        private MyButton _btnOK;

        /// <summary>
        /// Same unhook/rehook pattern, for the OK button's Click.
        /// </summary>
        private MyButton btnOK
        {
            get
            {
                return _btnOK;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                var withEventsField__btnOK = _btnOK;
                if (withEventsField__btnOK is not null)
                    withEventsField__btnOK.Click -= btnOK_Click;
                _btnOK = value;
                withEventsField__btnOK = _btnOK;
                if (withEventsField__btnOK is not null)
                    withEventsField__btnOK.Click += btnOK_Click;
            }
        }

        private void Segnalazione_Load(object sender, EventArgs e)
        {
            // The form stays hidden while controls are added and positioned, and it is made
            // visible again at the end of this method.
            this.Visible = false;
            // inizializzazione l'oggetto connessione
            ConfigurazioniSoftware.DefinizioneObjStd(this, "");

            //impostazione di carattere generale
            Text = ConfigurazioniSoftware.DescrizioniInLingua[741] + " (" + ConfigurazioniSoftware.DescrizioniInLingua[ConfigurazioniSoftware.Constants.StandardDescriptions.Versione] + " " + ConfigurazioniSoftware.Constants.Application.Versione + ")";
            MinimizeBox = false;
            MaximizeBox = false;
            GestioneDipendenti.ConfigurazioniSoftware = ConfigurazioniSoftware;

            //Aggiunge delle toolbar standcard
            tlbStandard.Buttons.Add(tlbBtnHelp);
            tlbStandard.ImageList = ConfigurazioniSoftware.imlStandard;
            tlbBtnHelp.ImageKey = "HELP";
            tlbBtnHelp.IndiceDescrizione = 3;
            tlbBtnHelp.Tag = "HELP";
            Controls.Add(tlbStandard);

            //aggiunge oggetti al controllo
            txtID.Enabled = false;
            txtID.Visible = false;
            // The ID sits in a hidden, disabled box, so it is never shown or edited.
            txtID.Text = AppuntoVisualizzato.ID.ToString();
            Controls.Add(txtID);
            lblData.IndiceDescrizione = 742;
            lblData.PosizioneRiga = 1;
            lblData.PosizioneColonna = 1;
            Controls.Add(lblData);
            txtData.PosizioneRiga = lblData.PosizioneRiga;
            txtData.PosizioneColonna = 2;
            txtData.Text = AppuntoVisualizzato.DataSegnalazione.ToShortDateString();
            // The point size scales with the screen height factor. With a factor of 1.2, the date
            // is drawn at 12 points.
            txtData.Font = new Font("Trebuchet MS", Convert.ToSingle(10 * ConfigurazioniSoftware.Constants.Screen.Height_FattoreMoltiplicativo), System.Drawing.FontStyle.Regular);
            txtData.ForeColor = Color.Blue;
            Controls.Add(txtData);

            txtNota.PosizioneRiga = lblData.PosizioneRiga + 1;
            txtNota.Text = AppuntoVisualizzato.Nota;
            // The employee's full name is appended on a second line only for a positive
            // DipendenteID. Zero or negative IDs show the note text alone.
            if (AppuntoVisualizzato.DipendenteID > 0)
                txtNota.Text = txtNota.Text + Environment.NewLine + "(" + ConfigurazioniSoftware.DescrizioniInLingua[902] + ": " + GestioneDipendenti.GetDipendente_ByID(AppuntoVisualizzato.DipendenteID).NomeCompleto + ")";
            txtNota.Font = new Font("Trebuchet MS", Convert.ToSingle(14 * ConfigurazioniSoftware.Constants.Screen.Height_FattoreMoltiplicativo), System.Drawing.FontStyle.Regular);
            txtNota.ForeColor = Color.Blue;
            txtNota.AutoSize = false;
            // Worked example: with a width factor of 1.5, the note label is 750 pixels wide. Its
            // height is ten times its default single-line height, so the text can wrap.
            txtNota.Width = Convert.ToInt32(Math.Round(500 * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo));
            txtNota.Height = txtNota.Height * 10;
            Controls.Add(txtNota);

            // The combo holds three choices, in a fixed order. SalvaAppunto and
            // cmbRiproponi_SelectedIndexChanged rely on that order by index: 0 and 1 keep the date
            // box hidden, and 2 shows it.
            StringCollection Valori = new StringCollection() { ConfigurazioniSoftware.DescrizioniInLingua[743], ConfigurazioniSoftware.DescrizioniInLingua[744], ConfigurazioniSoftware.DescrizioniInLingua[745] };
            cmbRiproponi.PosizioneRiga = txtNota.PosizioneRiga + 1;
            cmbRiproponi.DropDownStyle = ComboBoxStyle.DropDownList;
            int MaxLenght = 0;

            foreach (var item in Valori)
            {
                cmbRiproponi.Items.Add(item);
                // Tracks the longest trimmed caption, which is then handed to Definisci_MaxLenght.
                if (item.Trim().Length > MaxLenght)
                    MaxLenght = item.Trim().Length;
            }
            cmbRiproponi.Definisci_MaxLenght(MaxLenght);
            // Starts on the first choice, so closing without touching the combo takes the index 0
            // path in SalvaAppunto. If the combo raises SelectedIndexChanged here, the handler
            // runs and keeps the date box hidden.
            cmbRiproponi.SelectedIndex = 0;                
            Controls.Add(cmbRiproponi);

            txtRiproponiData.PosizioneRiga = cmbRiproponi.PosizioneRiga;
            // The date box's visibility doubles as the flag for the third choice. It is only
            // turned on by the combo handler.
            txtRiproponiData.Visible = false;
            Controls.Add(txtRiproponiData);

            btnOK.IndiceDescrizione = ConfigurazioniSoftware.Constants.StandardDescriptions.OK;
            Controls.Add(btnOK);
            // Layout runs only after every control has been added, because it reads their sizes
            // and their standard positions.
            ConfiguraOggetti();
            this.Visible = true;

        }


        // imposta il tasto di TAB quando si preme invio
        private void Segnalazione_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Converts Enter into a Tab keystroke, so Enter moves focus to the next control.
            if (e.KeyChar == (char)Keys.Return)
                SendKeys.Send("\t");
        }

        private void Segnalazione_KeyDown(object sender, KeyEventArgs e)
        {
            // The help key opens the same topic as the toolbar's help button, picked by the user's
            // language. Any language other than "ITALIANO" gets the English topic.
            if (e.KeyCode == ConfigurazioniSoftware.Constants.Key.Help)
            {
                if (ConfigurazioniSoftware.CurrentOptions.LinguaUtente == "ITALIANO")
                    ConfigurazioniSoftware.Help_Avvia("Segnalazione Appunti");
                else
                    ConfigurazioniSoftware.Help_Avvia("View Notes");
            }
        }

        private void Segnalazione_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Saving happens on every close, whether through OK or the window's close box, so the
            // combo's choice is always applied. The form is then disposed here.
            SalvaAppunto();
            this.Dispose();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void ConfiguraOggetti()
        {
            // posizionamento oggetti nel form
            ConfigurazioniSoftware.ConfigurazioneStandardOggetti(this, null);
            // aggiunta alla descrizione dei tasti
            tlbBtnHelp.ToolTipText = tlbBtnHelp.ToolTipText + " (" + ConfigurazioniSoftware.Constants.Key.Help.ToString() + ")";
            // modifica posizione grafica dei componenti
            txtNota.Left = lblData.Left;
            // The combo is indented 30 pixels (scaled) from the note. The date box sits 20 pixels
            // (scaled) to the right of the combo.
            cmbRiproponi.Left = Convert.ToInt32(Math.Round(txtNota.Left + 30 * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo));
            txtRiproponiData.Left = Convert.ToInt32(Math.Round(cmbRiproponi.Left + cmbRiproponi.Width + 20 * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo));
            // The form is made as wide as the note plus equal margins on both sides. With the note
            // at Left 10 and 750 wide, the form is 770 wide.
            Width = txtNota.Left * 2 + txtNota.Width;
            btnOK.Top = Convert.ToInt32(Math.Round(cmbRiproponi.Top + cmbRiproponi.Height + 20 * ConfigurazioniSoftware.Constants.Screen.Height_FattoreMoltiplicativo));
            // Centers the button horizontally. A 770-wide form and an 80-wide button give Left =
            // 345.
            btnOK.Left = Convert.ToInt32(Math.Round((Width - btnOK.Width) / 2.0));
            // The form's height ends 45 scaled pixels below the OK button, which is itself 20
            // scaled pixels below the combo.
            Height = Convert.ToInt32(Math.Round(btnOK.Top + btnOK.Height + 45 * ConfigurazioniSoftware.Constants.Screen.Height_FattoreMoltiplicativo));
            // aggiustamento posizione delle toolbar
            tlbStandard.ToolTip.Left = this.Width - tlbStandard.ToolTip.Width;
            tlbStandard.ToolTip.Height = tlbStandard.Height;
            // centra la maschera nello schermo
            base.CenterToScreen();
        }

        private void tlbStandard_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
        {
            // Buttons are told apart by their Tag string. Only "HELP" is handled, and any other
            // tag does nothing.
            string Tag = e.Button.Tag.ToString();
            switch (Tag)
            {
                case "HELP":
                    {
                        if (ConfigurazioniSoftware.CurrentOptions.LinguaUtente == "ITALIANO")
                            ConfigurazioniSoftware.Help_Avvia("Segnalazione Appunti");
                        else
                            ConfigurazioniSoftware.Help_Avvia("View Notes");
                        break;
                    }
            }
        }

        private void cmbRiproponi_SelectedIndexChanged(object sender, EventArgs e)
        {
            switch (cmbRiproponi.SelectedIndex)
            {
                // The first two choices need no date, so the date box is hidden.
                case 0:
                case 1:
                    {
                        txtRiproponiData.Visible = false;
                        break;
                    }
                default:
                    {
                        txtRiproponiData.Visible = true;
                        // Every time the third choice is picked, the date is reset to tomorrow:
                        // today's date at midnight plus one day.
                        txtRiproponiData.Value = Microsoft.VisualBasic.DateAndTime.DateAdd(Microsoft.VisualBasic.DateInterval.Day, 1.0, Microsoft.VisualBasic.DateAndTime.Now.Date);
                        break;
                    }
            }
        }

        private void SalvaAppunto()
        {
            List<AppuntoClass> Appunti = new();
            Configurazioni.Appunti GestioneAppunti = new()
            {
                ConfigurazioniSoftware = ConfigurazioniSoftware
            };
            // Index 0 only clears the flag on the displayed note and saves it.
            if (cmbRiproponi.SelectedIndex == 0)
            {
                AppuntoVisualizzato.DaSegnalare = false;
                Appunti.Add(AppuntoVisualizzato);
                GestioneAppunti.Save(Appunti);
            }
            else if (txtRiproponiData.Visible)
            {
                AppuntoVisualizzato.DaSegnalare = false;
                Appunti.Add(AppuntoVisualizzato);
                AppuntoClass NuovoSegnalazione = new()
                {
                    ID = 0,
                    DaSegnalare = true,
                    DataSegnalazione = txtRiproponiData.Value,
                    Nota = AppuntoVisualizzato.Nota
                };
                Appunti.Add(NuovoSegnalazione);
                GestioneAppunti.Save(Appunti);
            }
        }

        /// <summary>
        /// Must be assigned before Load, which reads its ID, date, text and employee. SalvaAppunto
        /// then changes DaSegnalare on this same instance.
        /// </summary>
        public AppuntoClass AppuntoVisualizzato
        {
            get
            {
                return _AppuntoVisualizzato;
            }

            set
            {
                _AppuntoVisualizzato = value;
            }
        }
    }
}
