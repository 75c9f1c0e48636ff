/*
 * Edits a single appointment held in Appuntamento, and shows one of two variants chosen by
 * TipoVisualizzazione. ConfigurazioniSoftware, Appuntamento and TipoVisualizzazione must be set
 * before the form loads, because Form_Load reads all three while it builds the controls. Form_Load
 * creates and positions the controls by row and column, fills them through LoadAppuntamento, and
 * then sizes the window through ConfiguraOggetti. In the "Dipendente" variant the user picks a
 * commessa from a combo. In the "Commessa" variant the user edits a grid of employees backed by
 * dtDipendenti. OK validates the input, replaces Appuntamento with a new object built from the
 * controls, sets HasSaved and closes; Annulla closes and leaves both untouched.
 */
using Calendario.My;
using Configurazioni;
using System;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using C1.Win.C1TrueDBGrid;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace Calendario
{
    /// <summary>
    /// Designer-style form, but almost all controls are built and configured in code in Form_Load
    /// rather than in InitializeComponent.
    /// </summary>
    [DesignerGenerated()]
    public class GestioneAppuntamento : MyForm
    {
        /// <summary>
        /// Created in InitializeComponent and released in Dispose; the controls created in the
        /// constructor are not added to it.
        /// </summary>
        private System.ComponentModel.IContainer components;

        // Form overrides dispose to clean up the component list.
        [DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            // The try/finally makes base.Dispose run even if disposing the component container
            // throws.
            try
            {
                if (disposing && components != null)
                {
                    components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        // NOTE: The following procedure is required by the Windows Form Designer
        // It can be modified using the Windows Form Designer.  
        // Do not modify it using the code editor.
        [DebuggerStepThrough()]
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Font;
            Text = "GestioneAppuntamento";
        }

        /// <summary>
        /// Every control and helper is created here because the fields are readonly. Their
        /// properties are set only in Form_Load, so the public properties can still be assigned
        /// between construction and showing the form.
        /// </summary>
        public GestioneAppuntamento() : base()
        {
            {
                // The form-level events are wired here, while the button and toolbar handlers are
                // wired at the start of Form_Load.
                Load += Form_Load;
                KeyPress += Form_KeyPress;
                KeyDown += Form_KeyDown;
                FormClosing += Form_FormClosing;
                txtID = new MyNumericBox();
                lblData = new MyLabel(1.0d);
                lblOreDa = new MyLabel(1.0d);
                lblOreA = new MyLabel(1.0d);
                lblPromemoria = new MyLabel(1.0d);
                txtData = new MyDateBox();
                cmbOreDa = new MyComboBox(1.0d);
                cmbOreA = new MyComboBox(1.0d);
                txtPromemoria = new MyTextBox(1.0d);
                panelCommessaCliente = new MyPanel();
                lblCommessaCliente = new MyLabel(1.0d);
                cmbCommessaCliente = new MyComboBox(1.0d);
                panelDipendenti = new MyPanel();
                lblDipendenti = new MyLabel(1.0d);
                dtDipendenti = new DataTable();
                gridDipendenti = new MyDataGrid();
                gridDipendenti_colDipendente = new MyDataGridTextColumn();
                gridDipendenti_colRichiamo = new MyDataGridCheckBoxColumn();
                gridDipendenti_colMotivoRichiamo = new MyDataGridTextColumn();
                gridDipendenti_colDeleteRow = new MyDataGridDeleteRowColumn();
                tlbStandard = new MyToolBar();
                tlbBtnHelp = new MyToolBarButton();
                btnOK = new MyButton(1.0d);
                btnAnnulla = new MyButton(1.0d);
                // The three helpers have no configuration until Form_Load copies
                // ConfigurazioniSoftware into them.
                GestioneAppuntamenti = new Appuntamenti();
                GestioneDipendenti = new Dipendenti();
                GestioneCommesse = new Commesse();
                // HasSaved stays false unless btnOK_Click completes its validation and save.
                _HasSaved = false;

                // This call is required by the designer.
                InitializeComponent();
            }
        }
        /// <summary>
        /// Shared configuration object that supplies localized text, images, scale factors and the
        /// hour lists. A null value makes Form_Load throw at its first use.
        /// </summary>
        private Configurazioni.ConfigurazioniSoftware _ConfigurazioniSoftware;

        public Configurazioni.ConfigurazioniSoftware ConfigurazioniSoftware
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
        private readonly MyNumericBox txtID;
        private readonly MyLabel lblData;
        private readonly MyLabel lblOreDa;
        private readonly MyLabel lblOreA;
        private readonly MyLabel lblPromemoria;
        private readonly MyDateBox txtData;
        private readonly MyComboBox cmbOreDa;
        private readonly MyComboBox cmbOreA;
        private readonly MyTextBox txtPromemoria;
        private readonly MyPanel panelCommessaCliente;
        private readonly MyLabel lblCommessaCliente;
        private readonly MyComboBox cmbCommessaCliente;
        private readonly MyPanel panelDipendenti;
        private readonly MyLabel lblDipendenti;
        private readonly DataTable dtDipendenti;
        private readonly MyDataGrid gridDipendenti;
        private readonly MyDataGridTextColumn gridDipendenti_colDipendente;
        private readonly MyDataGridCheckBoxColumn gridDipendenti_colRichiamo;
        private readonly MyDataGridTextColumn gridDipendenti_colMotivoRichiamo;
        private readonly MyDataGridDeleteRowColumn gridDipendenti_colDeleteRow;
        private readonly Configurazioni.MyToolBar tlbStandard;
        private readonly Configurazioni.MyToolBarButton tlbBtnHelp;
        private readonly MyButton btnOK;
        private readonly MyButton btnAnnulla;
        private readonly Appuntamenti GestioneAppuntamenti;
        private readonly Dipendenti GestioneDipendenti;
        private readonly Commesse GestioneCommesse;
        /// <summary>
        /// Result flag for whoever opened the form: true only after OK succeeded.
        /// </summary>
        private bool _HasSaved;

        public bool HasSaved
        {
            get
            {
                return _HasSaved;
            }

            set
            {
                _HasSaved = value;
            }
        }

        /// <summary>
        /// Both input and output: Form_Load and LoadAppuntamento read it, and btnOK_Click replaces
        /// it with a new instance that holds the edited values.
        /// </summary>
        private Configurazioni.AppuntamentoClass _Appuntamento;

        public AppuntamentoClass Appuntamento
        {
            get
            {
                return _Appuntamento;
            }

            set
            {
                _Appuntamento = value;
            }
        }

        /// <summary>
        /// Selects the variant. Only "Dipendente" and "Commessa" are handled; null is turned into
        /// "" and, like any other value, shows neither the commessa panel nor the grid.
        /// </summary>
        private string _TipoVisualizzazione;

        public string TipoVisualizzazione
        {
            get
            {
                return _TipoVisualizzazione;
            }

            set
            {
                _TipoVisualizzazione = value;
            }
        }

        /// <summary>
        /// Builds the whole form in order: handlers, title, helper configuration, toolbar, fields,
        /// variant-specific panel, buttons, then values and layout. Later steps rely on earlier
        /// ones, as noted below.
        /// </summary>
        private void Form_Load(object sender, EventArgs e)
        {
            // Load [Form] event.
            // Inizializzo le variabili locali.
            {
                tlbStandard.ButtonClick += tlbStandard_ButtonClick;
                btnOK.Click += btnOK_Click;
                btnAnnulla.Click += btnAnnulla_Click;
            }

            // La visibilità del "Form" label d'attesa.
            {
                // The form stays hidden while controls are created and positioned and is shown
                // again only at the end of Form_Load.
                Visible = false;
            }

            // Imposto lo "ScaleScreen" e i "Sottofondi" per la videata corrente.
            {
                var withBlock = ConfigurazioniSoftware;
                withBlock.DefinizioneObjStd(this, "");
                // The title is localized text followed, in parentheses, by the localized version
                // label and the application version.
                Text = withBlock.DescrizioniInLingua[887] + " (" + withBlock.DescrizioniInLingua[withBlock.Constants.StandardDescriptions.Versione] + " " + withBlock.Constants.Application.Versione + ")";
            }

            // Istanzio la classe Main Group che gestisce le variabili del
            // programma condivise fra le varie videate.
            {
                // Must run before the field definitions, because GestioneCommesse.Load is called
                // in the "Dipendente" branch.
                GestioneAppuntamenti.ConfigurazioniSoftware = ConfigurazioniSoftware;
                GestioneDipendenti.ConfigurazioniSoftware = ConfigurazioniSoftware;
                GestioneCommesse.ConfigurazioniSoftware = ConfigurazioniSoftware;
            }

            // Definisco lo ToolBar Standard.
            {
                // The toolbar has a single help button. Its Tag "HELP" is the value that
                // tlbStandard_ButtonClick matches.
                var withBlock = tlbStandard;
                withBlock.Buttons.Add(tlbBtnHelp);
                withBlock.ImageList = ConfigurazioniSoftware.imlStandard;
                var withBlock1 = tlbBtnHelp;
                withBlock1.ImageKey = "HELP";
                withBlock1.IndiceDescrizione = 3;
                withBlock1.Tag = "HELP";
                Controls.Add(tlbStandard);
            }

            // Definizione dei campi
            {
                {
                    // The ID is kept in a hidden box. btnOK_Click takes the ID from Appuntamento,
                    // not from this control.
                    var withBlock = txtID;
                    withBlock.Visible = false;
                    Controls.Add(txtID);
                }

                {
                    // Placement is given as row and column indices
                    // (PosizioneRiga/PosizioneColonna) instead of pixels. Each later row is
                    // derived from an earlier label's row, so moving one row shifts everything
                    // below it.
                    var withBlock = lblData;
                    withBlock.IndiceDescrizione = 888;
                    withBlock.PosizioneRiga = 1;
                    withBlock.PosizioneColonna = 1;
                    Controls.Add(lblData);
                }

                {
                    // The date is filled here from Appuntamento.Data, while LoadAppuntamento fills
                    // the other fields.
                    var withBlock = txtData;
                    withBlock.PosizioneRiga = lblData.PosizioneRiga;
                    withBlock.PosizioneColonna = 2;
                    withBlock.Value = Appuntamento.Data;
                    Controls.Add(txtData);
                }

                {
                    var withBlock = lblOreDa;
                    withBlock.IndiceDescrizione = 885;
                    withBlock.PosizioneRiga = lblData.PosizioneRiga + 1;
                    withBlock.PosizioneColonna = 1;
                    Controls.Add(lblOreDa);
                }

                {
                    // DropDownList restricts the choice to list entries, so SelectedValue is
                    // always a Key from GlobalOre or null.
                    var withBlock = cmbOreDa;
                    withBlock.PosizioneRiga = lblOreDa.PosizioneRiga;
                    withBlock.PosizioneColonna = 2;
                    withBlock.DropDownStyle = ComboBoxStyle.DropDownList;
                    Controls.Add(cmbOreDa);
                }

                {
                    // ValueMember and DisplayMember are set before DataSource, so the list binds
                    // with the right columns from the start.
                    var withBlock = cmbOreDa;
                    withBlock.ValueMember = "Key";
                    withBlock.DisplayMember = "Descrizione";
                    withBlock.DataSource = ConfigurazioniSoftware.GlobalOre;
                }

                {
                    // This label has no column; ConfiguraOggetti places it to the right of
                    // cmbOreDa.
                    var withBlock = lblOreA;
                    withBlock.IndiceDescrizione = 886;
                    withBlock.PosizioneRiga = lblOreDa.PosizioneRiga;
                    Controls.Add(lblOreA);
                }

                {
                    var withBlock = cmbOreA;
                    withBlock.PosizioneRiga = lblOreA.PosizioneRiga;
                    withBlock.DropDownStyle = ComboBoxStyle.DropDownList;
                    Controls.Add(cmbOreA);
                }

                {
                    // The end hour is bound to a separate list, GlobalOre2, with the same
                    // Key/Descrizione shape.
                    var withBlock = cmbOreA;
                    withBlock.ValueMember = "Key";
                    withBlock.DisplayMember = "Descrizione";
                    withBlock.DataSource = ConfigurazioniSoftware.GlobalOre2;
                }

                {
                    var withBlock = lblPromemoria;
                    withBlock.IndiceDescrizione = 890;
                    withBlock.PosizioneRiga = lblOreA.PosizioneRiga + 1;
                    withBlock.PosizioneColonna = 1;
                    Controls.Add(lblPromemoria);
                }

                {
                    // The reminder is capped at 100 characters.
                    var withBlock = txtPromemoria;
                    withBlock.PosizioneRiga = lblPromemoria.PosizioneRiga;
                    withBlock.PosizioneColonna = lblPromemoria.PosizioneColonna + 1;
                    withBlock.Definisci_MaxLenght(100);
                    Controls.Add(txtPromemoria);
                }

                // Only the panel for the active variant is added to the form; the other panel's
                // controls are created but never added.
                switch (TipoVisualizzazione ?? "")
                {
                    case "Dipendente":
                        {
                            {
                                // The commessa panel sits one row below the reminder, and its
                                // label and combo are positioned inside the panel starting at row
                                // 1.
                                var withBlock = panelCommessaCliente;
                                withBlock.PosizioneRiga = lblPromemoria.PosizioneRiga + 1;
                                Controls.Add(panelCommessaCliente);
                            }

                            {
                                var withBlock = lblCommessaCliente;
                                withBlock.IndiceDescrizione = 322;
                                withBlock.PosizioneRiga = 1;
                                withBlock.PosizioneColonna = 1;
                                panelCommessaCliente.Controls.Add(lblCommessaCliente);
                            }

                            {
                                // Declared values of the combo come from the Codice field;
                                // btnOK_Click unboxes SelectedValue with an (int) cast, which
                                // succeeds only if Codice is a boxed int.
                                var withBlock = cmbCommessaCliente;
                                withBlock.PosizioneRiga = lblCommessaCliente.PosizioneRiga;
                                withBlock.PosizioneColonna = lblCommessaCliente.PosizioneColonna + 1;
                                withBlock.Definisci_MaxLenght(100);
                                panelCommessaCliente.Controls.Add(cmbCommessaCliente);
                            }

                            {
                                var withBlock = cmbCommessaCliente;
                                withBlock.ValueMember = "Codice";
                                withBlock.DisplayMember = "Descrizione";
                                // The selection starts empty (index -1). LoadAppuntamento then
                                // selects the appointment's CommessaID, and btnOK_Click refuses to
                                // save while nothing is selected.
                                withBlock.DataSource = GestioneCommesse.Load(string.Empty, true, false, DateTime.MinValue, false);
                                withBlock.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
                                withBlock.AutoCompleteSource = AutoCompleteSource.ListItems;
                                withBlock.SelectedIndex = -1;
                            }

                            break;
                        }

                    case "Commessa":
                        {
                            {
                                // The employee panel takes the same row below the reminder that
                                // the commessa panel would use.
                                var withBlock = panelDipendenti;
                                withBlock.PosizioneRiga = lblPromemoria.PosizioneRiga + 1;
                                Controls.Add(panelDipendenti);
                            }

                            {
                                var withBlock = lblDipendenti;
                                withBlock.AutoSize = false;
                                withBlock.BackgroundStyle.TextAlignment = DevComponents.DotNetBar.eStyleTextAlignment.Center;
                                // The font size scales with the screen height factor, e.g. a
                                // factor of 1.5 gives 14 × 1.5 = 21 points.
                                withBlock.Font = new Font("Trebuchet MS", (float)(14d * ConfigurazioniSoftware.Constants.Screen.Height_FattoreMoltiplicativo), FontStyle.Regular, GraphicsUnit.Point);
                                withBlock.ForeColor = Color.Blue;
                                withBlock.IndiceDescrizione = 889;
                                withBlock.PosizioneRiga = 1;
                                withBlock.PosizioneColonna = 1;
                                // The header is 60% of the screen width, e.g. 1920 pixels gives
                                // 1152.
                                withBlock.Width = (int)Math.Round(MyProject.Computer.Screen.Bounds.Width * 0.6d);
                                panelDipendenti.Controls.Add(lblDipendenti);
                            }

                            // Must follow the label setup, because DefinizioneGrid positions the
                            // grid at lblDipendenti.PosizioneRiga + 1.
                            DefinizioneGrid();
                            break;
                        }
                }

                // i pulsanti
                {
                    // The buttons go two rows below the reminder, leaving the row between for the
                    // variant panel. With lblData at row 1, the hours at 2 and the reminder at 3,
                    // the panel is at 4 and the buttons at 5.
                    var withBlock = btnOK;
                    withBlock.PosizioneRiga = lblPromemoria.PosizioneRiga + 2;
                    withBlock.IndiceDescrizione = ConfigurazioniSoftware.Constants.StandardDescriptions.OK;
                    Controls.Add(btnOK);
                }

                {
                    var withBlock = btnAnnulla;
                    withBlock.PosizioneRiga = btnOK.PosizioneRiga;
                    withBlock.IndiceDescrizione = ConfigurazioniSoftware.Constants.StandardDescriptions.Annulla;
                    Controls.Add(btnAnnulla);
                }
            }

            // Inizializzazione campi
            {
                // Runs after every combo has its DataSource, so SelectedValue can match list
                // entries, and after DefinizioneGrid, which AggiornaGrid needs.
                LoadAppuntamento();
            }

            // Configurazione degli oggetti della form (Posizioni, Valori, ecc).
            {
                // Layout comes last because it reads the final Left and Width of the controls.
                ConfiguraOggetti();
            }

            // Abilito la videata
            {
                Visible = true;
            }
        }

        /// <summary>
        /// Enter is turned into a Tab keystroke, so Enter moves focus to the next field instead of
        /// confirming.
        /// </summary>
        private void Form_KeyPress(object sender, KeyPressEventArgs e)
        {
            // KeyPress [Event] event.
            // Cambio il RETURN con il TAB.
            if (e.KeyChar == Convert.ToChar(Keys.Enter))
            {
                SendKeys.Send(Conversions.ToString(ControlChars.Tab));
            }
        }

        /// <summary>
        /// The help key comes from configuration. The help topic name is Italian when the user's
        /// language is exactly "ITALIANO" (case-sensitive) and English otherwise, the same rule the
        /// toolbar button uses.
        /// </summary>
        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyDown [Event] event.
            // KeyDown per la GUIDA IN LINEA.
            if (e.KeyCode == ConfigurazioniSoftware.Constants.Key.Help)
            {
                if (Operators.CompareString(ConfigurazioniSoftware.CurrentOptions.LinguaUtente, "ITALIANO", false) == 0)
                    ConfigurazioniSoftware.Help_Avvia("Gestione Appuntamenti");
                else
                    ConfigurazioniSoftware.Help_Avvia("Appointment Management");
            }
        }

        /// <summary>
        /// The form is disposed as soon as closing starts. The results are kept in the Appuntamento
        /// and HasSaved fields, not in controls, so they can still be read afterwards.
        /// </summary>
        private void Form_FormClosing(object sender, FormClosingEventArgs e)
        {
            // FormClosing [Event] event.
            Dispose();
        }

        /// <summary>
        /// Applies the standard positioning, then sets a few positions and the window size
        /// directly. The numbers below are traced with a scale factor of 1.
        /// </summary>
        private void ConfiguraOggetti()
        {
            // Configurazione dimensioni e posizioni dei campi.
            ConfigurazioniSoftware.ConfigurazioneStandardOggetti(this, null);
            // The end-hour label and combo follow cmbOreDa with 20 scaled pixels between them;
            // cmbOreDa at Left 100 and Width 80 puts lblOreA at 200.
            lblOreA.Left = (int)Math.Round(cmbOreDa.Left + cmbOreDa.Width + 20d * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo);
            cmbOreA.Left = (int)Math.Round(lblOreA.Left + lblOreA.Width + 20d * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo);
            // The right edge is the larger of the reminder's right edge and the grid's right edge.
            int Left = txtPromemoria.Left + txtPromemoria.Width;
            if (gridDipendenti.Left + gridDipendenti.Width > Left)
                Left = gridDipendenti.Left + gridDipendenti.Width;
            // Annulla is right-aligned to that edge, and OK sits 30 scaled pixels to its left. An
            // edge at 600 with both buttons 100 wide gives Annulla 500 and OK 370.
            btnAnnulla.Left = Left - btnAnnulla.Width;
            btnOK.Left = (int)Math.Round(btnAnnulla.Left - btnOK.Width - 30d * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo);
            // The window is 20 scaled pixels wider than Annulla's right edge (620 in that example)
            // and 45 scaled pixels taller than its bottom edge.
            Width = (int)Math.Round(btnAnnulla.Left + btnAnnulla.Width + 20d * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo);
            Height = (int)Math.Round(btnAnnulla.Top + btnAnnulla.Height + 45d * ConfigurazioniSoftware.Constants.Screen.Height_FattoreMoltiplicativo);
            // The toolbar tooltip is pinned to the right end and matches the toolbar's height.
            tlbStandard.ToolTip.Left = Width - tlbStandard.ToolTip.Width;
            tlbStandard.ToolTip.Height = tlbStandard.Height;
            // Centering is done after the final size is known.
            CenterToScreen();
        }

        /// <summary>
        /// Closes without touching Appuntamento or HasSaved, so HasSaved stays false.
        /// </summary>
        private void btnAnnulla_Click(object sender, EventArgs e)
        {
            // Cancella i dati.
            Close();
        }

        /// <summary>
        /// Defines the four grid columns and the employee choices. The DataField names must match
        /// the column names that AggiornaGrid creates in dtDipendenti.
        /// </summary>
        private void DefinizioneGrid()
        {
            // Definizioni 
            {
                var withBlock = gridDipendenti_colDipendente;
                withBlock.IndiceDescrizione = 301;
                withBlock.DataField = "Dipendente";
                // Column widths are fractions of the screen width: 0.3 + 0.06 + 0.5 + 0.03 = 0.89
                // of it in total.
                withBlock.Width = (int)Math.Round(MyProject.Computer.Screen.Bounds.Width * 0.3d);
            }

            {
                // Boolean ToString gives "True" and "False", so these value items show the ON or
                // OFF image for the stored HasRichiamo value.
                var VItemTrue = new ValueItem();
                var VItemFalse = new ValueItem();
                {
                    var withBlock = VItemTrue;
                    withBlock.Value = true.ToString();
                    withBlock.DisplayValue = ConfigurazioniSoftware.imlCheck.Images["ON"];
                }

                {
                    var withBlock = VItemFalse;
                    withBlock.Value = false.ToString();
                    withBlock.DisplayValue = ConfigurazioniSoftware.imlCheck.Images["OFF"];
                }

                {
                    var withBlock = gridDipendenti_colRichiamo;
                    withBlock.IndiceDescrizione = 891;
                    withBlock.DataField = "HasRichiamo";
                    withBlock.Width = (int)Math.Round(MyProject.Computer.Screen.Bounds.Width * 0.06d);
                    withBlock.ValueItems.Values.Add(VItemTrue);
                    withBlock.ValueItems.Values.Add(VItemFalse);
                }
            }

            {
                var withBlock = gridDipendenti_colMotivoRichiamo;
                withBlock.IndiceDescrizione = 892;
                withBlock.DataField = "MotivoRichiamo";
                withBlock.Width = (int)Math.Round(MyProject.Computer.Screen.Bounds.Width * 0.5d);
            }

            {
                var withBlock = gridDipendenti_colDeleteRow;
                withBlock.Allineamento = MyDataGridTextColumn.valAllineamento.Centro;
                withBlock.Width = (int)Math.Round(MyProject.Computer.Screen.Bounds.Width * 0.03d);
            }

            // Definizione Grid
            {
                var withBlock = gridDipendenti;
                withBlock.PosizioneRiga = lblDipendenti.PosizioneRiga + 1;
                withBlock.PosizioneColonna = 1;
                // The grid is limited to 5 rows, and users can add and delete rows.
                withBlock.MaxRow = 5;
                withBlock.AllowDelete = true;
                withBlock.AllowAddNew = true;
                withBlock.Columns.Add(gridDipendenti_colDipendente);
                withBlock.Columns.Add(gridDipendenti_colRichiamo);
                withBlock.Columns.Add(gridDipendenti_colMotivoRichiamo);
                withBlock.Columns.Add(gridDipendenti_colDeleteRow);
                // The delete button is drawn on every row, not only on the current cell, and it
                // uses the ELIMINA image.
                withBlock.Splits[0].DisplayColumns[gridDipendenti_colDeleteRow].ButtonAlways = true;
                withBlock.Splits[0].DisplayColumns[gridDipendenti_colDeleteRow].Style.ForegroundImage = ConfigurazioniSoftware.imlStandard.Images["ELIMINA"];
                panelDipendenti.Controls.Add(gridDipendenti);
            }

            // Valorizzo la combo Dipendente
            {
                // A separately configured Dipendenti instance loads the employees. Only those for
                // which IsAttivo returns true on the appointment's stored date become choices, and
                // the list is built once, so changing txtData does not refresh it.
                var withBlock = new Dipendenti();
                withBlock.ConfigurazioniSoftware = ConfigurazioniSoftware;
                foreach (Configurazioni.DipendenteClass DipendenteElement in withBlock.Load(""))
                {
                    if (DipendenteElement.IsAttivo(Appuntamento.Data) == true)
                    {
                        {
                            var VItem = new ValueItem();
                            VItem.Value = Conversions.ToString(DipendenteElement.Codice);
                            VItem.DisplayValue = DipendenteElement.NomeCompleto;
                            gridDipendenti_colDipendente.ValueItems.Values.Add(VItem);
                        }
                    }
                }

                // With Translate on, a cell stores the employee Codice and shows NomeCompleto; the
                // combo presentation offers only those items.
                gridDipendenti_colDipendente.ValueItems.Presentation = PresentationEnum.ComboBox;
                gridDipendenti_colDipendente.ValueItems.Translate = true;
            }
        }

        /// <summary>
        /// Rebuilds the grid data from Appuntamento.AppuntamentoDipendenti, with the grid hidden
        /// during the rebuild. The columns are created only on the first call; later calls just
        /// clear the rows and add them again.
        /// </summary>
        private void AggiornaGrid()
        {
            gridDipendenti.Visible = false;
            dtDipendenti.Rows.Clear();
            var dataColumns = dtDipendenti.Columns;
            if (dataColumns.Count == 0)
            {
                dataColumns.Add("Dipendente", typeof(int));
                dataColumns.Add("HasRichiamo", typeof(bool));
                dataColumns.Add("MotivoRichiamo", typeof(string));
            }

            {
                var withBlock = Appuntamento.AppuntamentoDipendenti;
                foreach (Configurazioni.AppuntamentoDipendenteClass AppuntamentoDipendenteElement in withBlock)
                {
                    var dr = dtDipendenti.Rows.Add();
                    dr["Dipendente"] = AppuntamentoDipendenteElement.IDDipendente;
                    dr["HasRichiamo"] = AppuntamentoDipendenteElement.HasRichiamo;
                    dr["MotivoRichiamo"] = AppuntamentoDipendenteElement.MotivoRichiamo;
                }
            }

            // The third argument keeps the columns defined in DefinizioneGrid instead of
            // regenerating them from the table.
            gridDipendenti.SetDataBinding(dtDipendenti, string.Empty, true);
            gridDipendenti.Visible = true;
        }

        /// <summary>
        /// Only the HELP tag is acted on; any other button tag does nothing.
        /// </summary>
        private void tlbStandard_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
        {
            // Gestione delle selezioni nello ToolBar
            var strButton = e.Button.Tag.ToString();
            if (Operators.CompareString(strButton, "HELP", false) == 0)
            {
                // Gestione pulsante di HELP
                if (Operators.CompareString(ConfigurazioniSoftware.CurrentOptions.LinguaUtente, "ITALIANO", false) == 0)
                    ConfigurazioniSoftware.Help_Avvia("Gestione Appuntamenti");
                else
                    ConfigurazioniSoftware.Help_Avvia("Appointment Management");
            }
        }

        /// <summary>
        /// Copies the appointment into the controls. Setting the hour and commessa SelectedValue
        /// works only because their lists were bound earlier in Form_Load.
        /// </summary>
        private void LoadAppuntamento()
        {
            txtID.Text = Conversions.ToString(Appuntamento.ID);
            cmbOreDa.SelectedValue = Appuntamento.OraDa;
            cmbOreA.SelectedValue = Appuntamento.OraA;
            txtPromemoria.Text = Appuntamento.Promemoria;

            // Caricamento del tipo di visualizzazione di provenienza.
            if ((TipoVisualizzazione ?? "") == "Commessa")
            {
                // In the "Commessa" variant the employee grid is filled. Every other variant,
                // including an unrecognized one, tries to select the commessa in the combo.
                AggiornaGrid();
            }
            else
            {
                cmbCommessaCliente.SelectedValue = this.Appuntamento.CommessaID;
            }
        }

        /// <summary>
        /// Validates the input, then saves. Any failed check shows a localized warning and returns
        /// with the form open and HasSaved unchanged.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            // Validazione dei valori ...
            {
                // Both hours are required, and start must be before end. The comparison is an
                // ordinal string compare of the Key values, e.g. "08:30" against "08:00" gives ≥ 0
                // and is rejected. This matches time order only if the keys share a fixed-width
                // format.
                if (cmbOreDa.SelectedValue == null || cmbOreA.SelectedValue == null || Operators.CompareString(cmbOreDa.SelectedValue.ToString(), cmbOreA.SelectedValue.ToString(), false) >= 0)
                {
                    MessageBox.Show(ConfigurazioniSoftware.DescrizioniInLingua[175], ConfigurazioniSoftware.DescrizioniInLingua[ConfigurazioniSoftware.Constants.Messages.Attenzione], MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // The "Dipendente" variant also requires a selected commessa.
                if ((TipoVisualizzazione ?? "") == "Dipendente" && cmbCommessaCliente.SelectedValue == null)
                {
                    MessageBox.Show(ConfigurazioniSoftware.DescrizioniInLingua[894], ConfigurazioniSoftware.DescrizioniInLingua[ConfigurazioniSoftware.Constants.Messages.Attenzione], MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }

            // Salvataggio dei dati
            {
                Cursor = Cursors.WaitCursor;
                // ID and CommessaID are read before Appuntamento is replaced. Any field of the old
                // object not set below takes the default of a new AppuntamentoClass.
                int ID = this.Appuntamento.ID;
                int CommessaID = this.Appuntamento.CommessaID;
                this.Appuntamento = new AppuntamentoClass();
                var withBlock = this.Appuntamento;
                withBlock.ID = ID;
                // Date drops any time part from the picker value.
                withBlock.Data = txtData.Value.Date;
                withBlock.OraDa = cmbOreDa.SelectedValue.ToString();
                withBlock.OraA = cmbOreA.SelectedValue.ToString();
                withBlock.Promemoria = txtPromemoria.Text;
                switch (TipoVisualizzazione ?? "")
                {
                    case "Dipendente":
                        {
                            // The unboxing cast throws unless SelectedValue holds an int.
                            this.Appuntamento.CommessaID = (int)cmbCommessaCliente.SelectedValue;
                            break;
                        }

                    case "Commessa":
                        {
                            {
                                // In the "Commessa" variant the appointment keeps its original
                                // CommessaID.
                                this.Appuntamento.CommessaID = CommessaID;
                                // UpdateData writes any cell still being edited into dtDipendenti.
                                // AcceptChanges then removes rows deleted in the grid, so the loop
                                // never reads a deleted row.
                                gridDipendenti.UpdateData();
                                dtDipendenti.AcceptChanges();
                                foreach (DataRow rowDipendenti in dtDipendenti.Rows)
                                {
                                    // Rows with no employee chosen, such as a blank new row, are
                                    // skipped.
                                    if (rowDipendenti["Dipendente"] != DBNull.Value)
                                    {
                                        var AppuntamentoDipendente = new AppuntamentoDipendenteClass();
                                        AppuntamentoDipendente.IDDipendente = Conversions.ToInteger(rowDipendenti["Dipendente"]);
                                        // Null and DBNull values both leave HasRichiamo and
                                        // MotivoRichiamo at the defaults of a new
                                        // AppuntamentoDipendenteClass.
                                        if ((rowDipendenti["HasRichiamo"] is object) & rowDipendenti["HasRichiamo"] != DBNull.Value)
                                            AppuntamentoDipendente.HasRichiamo = Conversions.ToBoolean(rowDipendenti["HasRichiamo"]);
                                        if ((rowDipendenti["MotivoRichiamo"] is object) & rowDipendenti["MotivoRichiamo"] != DBNull.Value)
                                            AppuntamentoDipendente.MotivoRichiamo = rowDipendenti["MotivoRichiamo"].ToString();
                                        this.Appuntamento.AppuntamentoDipendenti.Add(AppuntamentoDipendente);
                                    }
                                }
                            }

                            break;
                        }
                }

                // Set only after the new appointment is fully built. Close then triggers
                // Form_FormClosing, which disposes the form.
                HasSaved = true;
                Cursor = Cursors.Default;
                Close();
            }
        }
    }
}
