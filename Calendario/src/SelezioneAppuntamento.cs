/*
 * Shows, in a dialog, the appointments in a DataTable supplied by the caller that fall inside a
 * fixed date range and match a caller-supplied filter. The user can open a row, create an
 * appointment or mark one as deleted. The caller sets ConfigurazioniSoftware, the two dates,
 * dtAppuntamentiComplete, TipoVisualizzazione, Filter and CommessaID before the form loads.
 * Form_Load then builds the controls, the grid columns and the first binding, and ConfiguraOggetti
 * sizes the form. Saves from the editing dialog and deletions are written straight into the
 * caller's table, and bModifica is set. A deletion only flags the row's Elimina field, and
 * AggiornaGrid's filter then hides the row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.Drawing;
using System.Windows.Forms;

namespace Calendario
{
    /// <summary>
    /// Dialog that lists one date range of appointments and edits them in place in a table it
    /// receives from its caller.
    /// </summary>
    [global::Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
    public class SelezioneAppuntamento : Configurazioni.MyForm
    {
        /// <summary>
        /// Only the event handlers and the control objects are set up here; the controls are
        /// positioned and added to the form later, in Form_Load.
        /// </summary>
        public SelezioneAppuntamento()
        {
            Load += Form_Load;
            KeyPress += Form_KeyPress;
            KeyDown += Form_KeyDown;
            panelGiorno = new Configurazioni.MyPanel();
            panelGiorno_lblDataDa = new Configurazioni.MyLabel(1d);
            panelGiorno_lblDataA = new Configurazioni.MyLabel(1d);
            panelGiorno_txtDataDa = new Configurazioni.MyDateBox();
            panelGiorno_txtDataA = new Configurazioni.MyDateBox();
            gridAppuntamenti = new Configurazioni.MyDataGrid();
            gridAppuntamenti_colID = new Configurazioni.MyDataGridNumericColumn();
            gridAppuntamenti_colData = new Configurazioni.MyDataGridTextColumn();
            gridAppuntamenti_colOraDa = new Configurazioni.MyDataGridTextColumn();
            gridAppuntamenti_colOraA = new Configurazioni.MyDataGridTextColumn();
            gridAppuntamenti_colCommessaCliente = new Configurazioni.MyDataGridTextColumn();
            gridAppuntamenti_colDipendenti = new Configurazioni.MyDataGridTextColumn();
            gridAppuntamenti_colOpenRow = new Configurazioni.MyDataGridTextColumn();
            gridAppuntamenti_colDeleteRow = new Configurazioni.MyDataGridTextColumn();
            gridAppuntamenti_colElimina = new Configurazioni.MyDataGridCheckBoxColumn();
            tlbStandard = new Configurazioni.MyToolBar();
            tlbBtnHelp = new Configurazioni.MyToolBarButton();
            btnVisitaNew = new Configurazioni.MyButton(1d);
            btnAnnulla = new Configurazioni.MyButton(1d);
            GestioneAppuntamenti = new Configurazioni.Appuntamenti();
            GestioneDipendenti = new Configurazioni.Dipendenti();
            _bModifica = false;
            InitializeComponent();
        }

        // Form overrides dispose to clean up the component list.
        [System.Diagnostics.DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            // The try/finally makes base.Dispose run even when disposing the component container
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
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            AutoScaleMode = AutoScaleMode.Font;
            Text = "SelezioneAppuntamento";
        }

        /// <summary>
        /// Must be set before the form loads, because Form_Load and every later handler dereference
        /// it without checking for null.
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
        /// <summary>
        /// Container created by InitializeComponent and disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Set to true after every saved edit and every confirmed deletion; nothing in this class
        /// sets it back to false, so it tells whether the table changed while the form was open.
        /// </summary>
        private bool _bModifica;
        private readonly Configurazioni.MyPanel panelGiorno;
        private readonly Configurazioni.MyLabel panelGiorno_lblDataDa;
        private readonly Configurazioni.MyLabel panelGiorno_lblDataA;
        private readonly Configurazioni.MyDateBox panelGiorno_txtDataDa;
        private readonly Configurazioni.MyDateBox panelGiorno_txtDataA;
        private readonly Configurazioni.MyDataGrid gridAppuntamenti;
        private readonly Configurazioni.MyDataGridNumericColumn gridAppuntamenti_colID;
        private readonly Configurazioni.MyDataGridTextColumn gridAppuntamenti_colData;
        private readonly Configurazioni.MyDataGridTextColumn gridAppuntamenti_colOraDa;
        private readonly Configurazioni.MyDataGridTextColumn gridAppuntamenti_colOraA;
        private readonly Configurazioni.MyDataGridTextColumn gridAppuntamenti_colCommessaCliente;
        private readonly Configurazioni.MyDataGridTextColumn gridAppuntamenti_colDipendenti;
        private readonly Configurazioni.MyDataGridTextColumn gridAppuntamenti_colOpenRow;
        private readonly Configurazioni.MyDataGridTextColumn gridAppuntamenti_colDeleteRow;
        private readonly Configurazioni.MyDataGridCheckBoxColumn gridAppuntamenti_colElimina;
        private readonly Configurazioni.MyToolBar tlbStandard;
        private readonly Configurazioni.MyToolBarButton tlbBtnHelp;
        private readonly Configurazioni.MyButton btnVisitaNew;
        private readonly Configurazioni.MyButton btnAnnulla;
        /// <summary>
        /// First day of the range; it is also the date given to a new appointment in VisitaOpen.
        /// </summary>
        private DateTime _DataConsiderataDa;
        /// <summary>
        /// Last day of the range, included by the filter in AggiornaGrid.
        /// </summary>
        private DateTime _DataConsiderataA;
        /// <summary>
        /// The caller's table, held by reference and changed in place. The code reads the columns
        /// ID, Data, CommessaID, OraDa, OraA, Promemoria, Dipendenti, Descrizione and Elimina;
        /// Dipendenti holds a List object rather than a scalar value.
        /// </summary>
        private DataTable _dtAppuntamentiComplete;
        /// <summary>
        /// "Commessa" selects the header of the description column, "Dipendente" changes how the
        /// description is rebuilt after a save, and the value is passed on to the editing dialog.
        /// </summary>
        private string _TipoVisualizzazione;
        /// <summary>
        /// Start of the DataView row filter; AggiornaGrid appends " AND ..." straight after it, so
        /// it must hold a complete, non-empty filter expression.
        /// </summary>
        private string _Filter;
        private readonly Configurazioni.Appuntamenti GestioneAppuntamenti;
        /// <summary>
        /// Used only to turn employee IDs into surnames when a saved appointment's description is
        /// rebuilt.
        /// </summary>
        private readonly Configurazioni.Dipendenti GestioneDipendenti;

        public bool bModifica
        {
            get
            {
                return _bModifica;
            }

            set
            {
                _bModifica = value;
            }
        }

        public DateTime DataConsiderataDa
        {
            get
            {
                return _DataConsiderataDa;
            }

            set
            {
                _DataConsiderataDa = value;
            }
        }

        public DateTime DataConsiderataA
        {
            get
            {
                return _DataConsiderataA;
            }

            set
            {
                _DataConsiderataA = value;
            }
        }

        /// <summary>
        /// The setter stores the reference, so the form works on the caller's own table.
        /// </summary>
        public DataTable dtAppuntamentiComplete
        {
            get
            {
                return _dtAppuntamentiComplete;
            }

            set
            {
                _dtAppuntamentiComplete = value;
            }
        }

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

        /// <summary>The commessa of the view by commessa, given to the new appointments.</summary>
        public int CommessaID { get; set; }

        public string Filter
        {
            get
            {
                return _Filter;
            }

            set
            {
                _Filter = value;
            }
        }

        /// <summary>
        /// Layout works by row positions: the panel is row 1, the grid is the panel's row plus one,
        /// and the new-appointment button is the grid's row plus one. The steps must therefore run
        /// in this order, and ConfiguraOggetti comes last because it measures controls that are
        /// already placed.
        /// </summary>
        private void Form_Load(object sender, EventArgs e)
        {
            // The remaining handlers are attached on load rather than in the constructor, so they
            // cannot run before the controls are configured.
            tlbStandard.ButtonClick += tlbStandard_ButtonClick;
            btnVisitaNew.Click += btnVisitaNew_Click;
            gridAppuntamenti.ButtonClick += gridAppuntamenti_ButtonClick;
            btnAnnulla.Click += btnAnnulla_Click;
            // STD
            Visible = false;

            // CONFIGURAZIONE STANDARD
            {
                var withBlock = ConfigurazioniSoftware;
                withBlock.DefinizioneObjStd(this, "");
                // The caption combines localized description 880 with the application version
                // text.
                Text = withBlock.DescrizioniInLingua[880] + " (" + withBlock.DescrizioniInLingua[withBlock.Constants.StandardDescriptions.Versione] + " " + withBlock.Constants.Application.Versione + ")";
            }

            GestioneAppuntamenti.ConfigurazioniSoftware = ConfigurazioniSoftware;
            GestioneDipendenti.ConfigurazioniSoftware = ConfigurazioniSoftware;

            {
                var withBlock = tlbStandard;
                withBlock.Buttons.Add(tlbBtnHelp);
                // The image list must contain the "HELP" key; the Tag "HELP" is the value
                // tlbStandard_ButtonClick switches on.
                withBlock.ImageList = ConfigurazioniSoftware.imlStandard;
                {
                    var withBlock1 = tlbBtnHelp;
                    withBlock1.ImageKey = "HELP";
                    withBlock1.IndiceDescrizione = 3;
                    withBlock1.Tag = "HELP";
                }
                Controls.Add(tlbStandard);
            }

            panelGiorno.PosizioneRiga = 1;
            Controls.Add(panelGiorno);
            {
                var withBlock = panelGiorno_lblDataDa;
                withBlock.PosizioneRiga = 1;
                withBlock.PosizioneColonna = 1;
                withBlock.IndiceDescrizione = 881;
                panelGiorno.Controls.Add(panelGiorno_lblDataDa);
            }

            {
                var withBlock = panelGiorno_txtDataDa;
                withBlock.PosizioneRiga = panelGiorno_lblDataDa.PosizioneRiga;
                withBlock.PosizioneColonna = 2;
                // The date boxes only show the range and are disabled, because the range is fixed
                // by the caller and AggiornaGrid reads the properties, not these boxes.
                withBlock.Value = DataConsiderataDa;
                withBlock.Enabled = false;
                panelGiorno.Controls.Add(panelGiorno_txtDataDa);
            }

            {
                var withBlock = panelGiorno_lblDataA;
                withBlock.PosizioneRiga = 1;
                withBlock.PosizioneColonna = 3;
                withBlock.IndiceDescrizione = 882;
                panelGiorno.Controls.Add(panelGiorno_lblDataA);
            }

            {
                var withBlock = panelGiorno_txtDataA;
                withBlock.PosizioneRiga = panelGiorno_lblDataA.PosizioneRiga;
                withBlock.PosizioneColonna = 4;
                withBlock.Value = DataConsiderataA;
                withBlock.Enabled = false;
                panelGiorno.Controls.Add(panelGiorno_txtDataA);
            }

            // DefinizioneGrid must run before AggiornaGrid, which binds data to the columns, and
            // before the next block, which reads the grid's row position.
            DefinizioneGrid();
            AggiornaGrid();
            {
                var withBlock = btnVisitaNew;
                withBlock.IndiceDescrizione = 883;
                // Puts the new-appointment button on the row after the grid, with overflow
                // checked.
                withBlock.PosizioneRiga = checked(gridAppuntamenti.PosizioneRiga + 1);
                withBlock.PosizioneColonna = 1;
                withBlock.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                withBlock.AutoSize = true;
                Controls.Add(btnVisitaNew);
            }

            {
                var withBlock = btnAnnulla;
                withBlock.IndiceDescrizione = ConfigurazioniSoftware.Constants.StandardDescriptions.Annulla;
                Controls.Add(btnAnnulla);
            }

            // Runs after every control has been added, because it computes sizes from the
            // positions of the buttons and the grid.
            ConfiguraOggetti();
            Visible = true;
        }

        private void Form_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter moves the focus to the next control, just as Tab does.
            if (e.KeyChar == (char)Keys.Return)
                SendKeys.Send("\t");
        }

        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            // The language test is a binary, case-sensitive comparison, so only the exact text
            // "ITALIANO" opens the Italian help topic; any other value opens the English one.
            if (e.KeyCode == ConfigurazioniSoftware.Constants.Key.Help)
            {
                if (Operators.CompareString(ConfigurazioniSoftware.CurrentOptions.LinguaUtente, "ITALIANO", false) == 0)
                {
                    ConfigurazioniSoftware.Help_Avvia("Gestione Appuntamenti");
                }
                else
                {
                    ConfigurazioniSoftware.Help_Avvia("Appointment Management");
                }
            }
        }

        /// <summary>
        /// Places the cancel button and then sizes the form around it. With a scale factor of 1, a
        /// new-appointment button at Top 400 and Height 30 puts Annulla at Top 450. The form
        /// becomes 20 pixels wider than Annulla's right edge and 45 pixels taller than its bottom
        /// edge.
        /// </summary>
        private void ConfiguraOggetti()
        {
            // STANDARD
            ConfigurazioniSoftware.ConfigurazioneStandardOggetti(this, null);

            // TOOLBAR
            tlbBtnHelp.ToolTipText = tlbBtnHelp.ToolTipText + " (" + ConfigurazioniSoftware.Constants.Key.Help.ToString() + ")";

            // FORM
            btnAnnulla.Top =  checked((int)Math.Round(btnVisitaNew.Top + btnVisitaNew.Height + 20d * ConfigurazioniSoftware.Constants.Screen.Height_FattoreMoltiplicativo));
            // Aligns Annulla's right edge with the grid's right edge.
            btnAnnulla.Left = checked(gridAppuntamenti.Left + gridAppuntamenti.Width - btnAnnulla.Width);
            Width = checked((int)Math.Round(btnAnnulla.Left + btnAnnulla.Width + 20d * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo));
            Height = checked((int)Math.Round(btnAnnulla.Top + btnAnnulla.Height + 45d * ConfigurazioniSoftware.Constants.Screen.Height_FattoreMoltiplicativo));
            // Centers the date panel horizontally. A form 800 wide with a panel 500 wide gives
            // Left = 150.
            panelGiorno.Left = Convert.ToInt32(Math.Round((Width - panelGiorno.Width) / 2d));
            tlbStandard.ToolTip.Left = checked(Width - tlbStandard.ToolTip.Width);
            tlbStandard.ToolTip.Height = tlbStandard.Height;
            CenterToScreen();
        }

        private void btnAnnulla_Click(object sender, EventArgs e)
        {
            // Closing does not undo anything: edits and deletion flags are already in the caller's
            // table.
            Close();
        }

        /// <summary>
        /// Column widths are fractions of the primary screen width. On a screen 1920 wide, 0.07
        /// gives 134, 0.3 gives 576 and 0.03 gives 57.6, which rounds to 58.
        /// </summary>
        private void DefinizioneGrid()
        {
            {
                var withBlock = gridAppuntamenti_colID;
                withBlock.DataField = "ID";
                // Hidden, but its value for the current row is what the open button passes to
                // VisitaOpen.
                withBlock.Visibile = false;
            }

            {
                var withBlock = gridAppuntamenti_colData;
                withBlock.IndiceDescrizione = 884;
                withBlock.DataField = "Data";
                withBlock.NumberFormat = "Short Date";
                withBlock.Allineamento = Configurazioni.MyDataGridTextColumn.valAllineamento.Centro;
                withBlock.Locked = true;
                withBlock.Width = checked((int)Math.Round(Screen.PrimaryScreen.Bounds.Width * 0.07d));
            }

            {
                var ogridAppuntamenti_colOraDa = gridAppuntamenti_colOraDa;
                ogridAppuntamenti_colOraDa.IndiceDescrizione = 885;
                ogridAppuntamenti_colOraDa.DataField = "OraDa";
                ogridAppuntamenti_colOraDa.Allineamento = Configurazioni.MyDataGridTextColumn.valAllineamento.Centro;
                ogridAppuntamenti_colOraDa.Locked = true;
                ogridAppuntamenti_colOraDa.Width = checked((int)Math.Round(Screen.PrimaryScreen.Bounds.Width * 0.07d));

                var ogridAppuntamenti_colOraA = gridAppuntamenti_colOraA;
                ogridAppuntamenti_colOraA.IndiceDescrizione = 886;
                ogridAppuntamenti_colOraA.DataField = "OraA";
                ogridAppuntamenti_colOraA.Allineamento = Configurazioni.MyDataGridTextColumn.valAllineamento.Centro;
                ogridAppuntamenti_colOraA.Locked = true;
                ogridAppuntamenti_colOraA.Width = checked((int)Math.Round(Screen.PrimaryScreen.Bounds.Width * 0.07d));
            }

            {
                var ogridAppuntamenti_colCommessaCliente = gridAppuntamenti_colCommessaCliente;
                // The header text depends on the view type, but the column is bound to Descrizione
                // in both cases.
                if (Operators.CompareString(TipoVisualizzazione, "Commessa", false) == 0)
                {
                    ogridAppuntamenti_colCommessaCliente.IndiceDescrizione = 889;
                }
                else
                {
                    ogridAppuntamenti_colCommessaCliente.IndiceDescrizione = 322;
                }

                ogridAppuntamenti_colCommessaCliente.DataField = "Descrizione";
                ogridAppuntamenti_colCommessaCliente.Locked = true;
                ogridAppuntamenti_colCommessaCliente.Width = checked((int)Math.Round(Screen.PrimaryScreen.Bounds.Width * 0.3d));
            }

            {
                var withBlock = gridAppuntamenti_colDipendenti;
                withBlock.DataField = "Dipendenti";
                // Hidden column bound to the list of employees assigned to the appointment.
                withBlock.Visibile = false;
            }

            {
                // The open and delete button columns have no DataField;
                // gridAppuntamenti_ButtonClick recognizes them by object identity.
                var withBlock = gridAppuntamenti_colOpenRow;
                withBlock.Allineamento = Configurazioni.MyDataGridTextColumn.valAllineamento.Centro;
                withBlock.ButtonStyle = true;
                withBlock.Locked = true;
                withBlock.Width = checked((int)Math.Round(Screen.PrimaryScreen.Bounds.Width * 0.03d));
            }

            {
                var withBlock = gridAppuntamenti_colDeleteRow;
                withBlock.Allineamento = Configurazioni.MyDataGridTextColumn.valAllineamento.Centro;
                withBlock.ButtonStyle = true;
                withBlock.Locked = true;
                withBlock.Width = checked((int)Math.Round(Screen.PrimaryScreen.Bounds.Width * 0.03d));
            }

            {
                // Hidden flag column; the delete button writes true into it, and AggiornaGrid's
                // filter then hides the row.
                var withBlock = gridAppuntamenti_colElimina;
                withBlock.DataField = "Elimina";
                withBlock.Visibile = false;
            }

            {
                var withBlock = gridAppuntamenti;
                withBlock.PosizioneRiga = checked(panelGiorno.PosizioneRiga + 1);
                withBlock.PosizioneColonna = 1;
                withBlock.MaxRow = 15;
                // Direct adding and deleting in the grid are turned off, so rows can change only
                // through the buttons and the editing dialog.
                withBlock.AllowDelete = false;
                withBlock.AllowAddNew = false;
                withBlock.Columns.Add(gridAppuntamenti_colID);
                withBlock.Columns.Add(gridAppuntamenti_colData);
                withBlock.Columns.Add(gridAppuntamenti_colOraDa);
                withBlock.Columns.Add(gridAppuntamenti_colOraA);
                withBlock.Columns.Add(gridAppuntamenti_colCommessaCliente);
                withBlock.Columns.Add(gridAppuntamenti_colDipendenti);
                withBlock.Columns.Add(gridAppuntamenti_colOpenRow);
                withBlock.Columns.Add(gridAppuntamenti_colDeleteRow);
                withBlock.Columns.Add(gridAppuntamenti_colElimina);
                // ButtonAlways makes the open and delete icons visible on every row, not only on
                // the current one; the images come from the "APRI" and "ELIMINA" keys.
                withBlock.Splits[0].DisplayColumns[gridAppuntamenti_colOpenRow].ButtonAlways = true;
                withBlock.Splits[0].DisplayColumns[gridAppuntamenti_colOpenRow].Style.ForegroundImage = ConfigurazioniSoftware.imlStandard.Images["APRI"];
                withBlock.Splits[0].DisplayColumns[gridAppuntamenti_colDeleteRow].ButtonAlways = true;
                withBlock.Splits[0].DisplayColumns[gridAppuntamenti_colDeleteRow].Style.ForegroundImage = ConfigurazioniSoftware.imlStandard.Images["ELIMINA"];
                Controls.Add(gridAppuntamenti);
            }
        }

        /// <summary>
        /// Rebinds the grid to a new view built from the caller's filter, the excluded deleted rows
        /// and the date bounds. The dates are written in the month/day/year form inside # signs
        /// that DataView filter expressions use for date literals, and rows are sorted by start
        /// time, end time and description.
        /// </summary>
        private void AggiornaGrid()
        {
            // The grid is hidden during rebinding and shown again after it is moved to the first
            // row.
            gridAppuntamenti.Visible = false;
            string RowFilter = Filter + " AND NOT Elimina AND Data >= #" + DataConsiderataDa.ToString("MM/dd/yyyy") + "# AND Data <= #" + DataConsiderataA.ToString("MM/dd/yyyy") + "#";
            var objView = new DataView(dtAppuntamentiComplete, RowFilter, "OraDa, OraA, Descrizione", DataViewRowState.CurrentRows);
            gridAppuntamenti.SetDataBinding(objView, string.Empty, true);
            gridAppuntamenti.MoveFirst();
            gridAppuntamenti.Visible = true;
        }

        private void gridAppuntamenti_ButtonClick(object sender, C1.Win.C1TrueDBGrid.ColEventArgs e)
        {
            // The clicked column is found by comparing the current column object with the button
            // columns, and the row used is the grid's current row.
            if (ReferenceEquals(gridAppuntamenti.Columns[gridAppuntamenti.Col], gridAppuntamenti_colOpenRow))
            {
                VisitaOpen(Convert.ToInt32(gridAppuntamenti_colID.Value));
            }
            else if (ReferenceEquals(gridAppuntamenti.Columns[gridAppuntamenti.Col], gridAppuntamenti_colDeleteRow))
            {
                // The confirmation defaults to No (Button2), so pressing Enter does not delete.
                if (MessageBox.Show(ConfigurazioniSoftware.DescrizioniInLingua[ConfigurazioniSoftware.Constants.Messages.EliminaRigaGrid], ConfigurazioniSoftware.DescrizioniInLingua[ConfigurazioniSoftware.Constants.Messages.Attenzione], MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                {
                    // The row stays in the table with its Elimina field set to true, and the
                    // rebinding that follows hides it.
                    gridAppuntamenti_colElimina.Value = true;
                    AggiornaGrid();
                    bModifica = true;
                }
            }
        }

        private void btnVisitaNew_Click(object sender, EventArgs e)
        {
            // A new appointment gets an ID one below the smallest ID in the table, or -1 when the
            // table is empty. With IDs -2, 7 and 9 the new ID is -3. Rows flagged as deleted are
            // counted too, because this view has no filter.
            int ID = -1;
            var objView = new DataView(dtAppuntamentiComplete, string.Empty, "ID", DataViewRowState.CurrentRows);
            if (objView.Count > 0)
            {
                ID = Convert.ToInt32(objView[0]["ID"]) - 1; // Nuovo ID sequenziale decrescente
            }

            VisitaOpen(ID);
        }

        private void tlbStandard_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
        {
            // Only the "HELP" tag is handled; other tags fall through and do nothing.
            string CodiceFunzione = e.Button.Tag.ToString();
            switch (CodiceFunzione ?? "")
            {
                case "HELP":
                    {
                        if (Operators.CompareString(ConfigurazioniSoftware.CurrentOptions.LinguaUtente, "ITALIANO", false) == 0)
                        {
                            ConfigurazioniSoftware.Help_Avvia("Gestione Appuntamenti");
                        }
                        else
                        {
                            ConfigurazioniSoftware.Help_Avvia("Appointment Management");
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Opens the editing dialog for the row with the given ID. When the table has no such row,
        /// it starts a new appointment with that ID, the range's first day and CommessaID. Only if
        /// the dialog reports a save are its values written back into the row, or into a new row,
        /// before the grid is refreshed.
        /// </summary>
        private void VisitaOpen(int ID)
        {
            var objGestioneAppuntamento = new GestioneAppuntamento();
            objGestioneAppuntamento.ConfigurazioniSoftware = ConfigurazioniSoftware;
            objGestioneAppuntamento.TipoVisualizzazione = TipoVisualizzazione;
            // An equality filter on ID, which also works for negative IDs such as "ID = -3".
            var objView = new DataView(dtAppuntamentiComplete, "ID = " + ID.ToString(), string.Empty, DataViewRowState.CurrentRows);
            var objAppuntamento = new Configurazioni.AppuntamentoClass();
            DataRowView objRow;
            if (objView.Count > 0)
            {
                objRow = objView[0];
                objAppuntamento.ID = (int)objRow["ID"];
                objAppuntamento.Data = (DateTime)objRow["Data"];
                // Fields that are DBNull are skipped, so the appointment object keeps its own
                // default values for them.
                if (objRow["CommessaID"] != DBNull.Value)
                    objAppuntamento.CommessaID = (int)objRow["CommessaID"];
                if (objRow["OraDa"] != DBNull.Value)
                    objAppuntamento.OraDa = objRow["OraDa"].ToString();
                if (objRow["OraA"] != DBNull.Value)
                    objAppuntamento.OraA = objRow["OraA"].ToString();
                if (objRow["Promemoria"] != DBNull.Value)
                    objAppuntamento.Promemoria = objRow["Promemoria"].ToString();
                if (objRow["Dipendenti"] != DBNull.Value)
                    objAppuntamento.AppuntamentoDipendenti = (List<Configurazioni.AppuntamentoDipendenteClass>)objRow["Dipendenti"];
                objRow = null;
            }
            else
            {
                // This branch handles an ID that is not in the table, which is the normal case for
                // btnVisitaNew_Click.
                objAppuntamento.Data = DataConsiderataDa;
                objAppuntamento.ID = ID;
                objAppuntamento.CommessaID = CommessaID;
            }

            objGestioneAppuntamento.Appuntamento = objAppuntamento;
            objGestioneAppuntamento.ShowDialog();
            // When the dialog is closed without saving, neither the table nor bModifica changes.
            if (objGestioneAppuntamento.HasSaved)
            {
                DataRow objDataRow;
                if (objView.Count > 0)
                {
                    objDataRow = objView[0].Row;
                }
                else
                {
                    // Adds an empty row to the caller's table; every field the code needs is
                    // filled in below.
                    objDataRow = dtAppuntamentiComplete.Rows.Add();
                }

                // The editor's ID is written back, replacing the ID that was passed in.
                objDataRow["ID"] = objGestioneAppuntamento.Appuntamento.ID;
                objDataRow["Data"] = objGestioneAppuntamento.Appuntamento.Data;
                objDataRow["CommessaID"] = objGestioneAppuntamento.Appuntamento.CommessaID;
                string Descrizione = string.Empty;
                // Builds a comma-separated list of employee surnames: surnames A and B give "A,
                // B". The editor's AppuntamentoDipendenti must not be null here, or the loop
                // throws.
                foreach (var appDipendente in objGestioneAppuntamento.Appuntamento.AppuntamentoDipendenti)
                {
                    if (Descrizione.Length > 0)
                        Descrizione += ", ";
                    Descrizione += GestioneDipendenti.GetDipendente_ByID(appDipendente.IDDipendente).Cognome;
                }

                // in the view by employee the column shows the commessa, as Visualizza fills it
                if ((TipoVisualizzazione ?? "") == "Dipendente")
                    Descrizione = new Configurazioni.Commesse { ConfigurazioniSoftware = ConfigurazioniSoftware }.GetCommessa_ByCodice(objGestioneAppuntamento.Appuntamento.CommessaID).Descrizione;
                // In any view other than "Dipendente", the description is the surname list built
                // above.
                objDataRow["Descrizione"] = Descrizione;
                objDataRow["OraDa"] = objGestioneAppuntamento.Appuntamento.OraDa;
                objDataRow["OraA"] = objGestioneAppuntamento.Appuntamento.OraA;
                objDataRow["Promemoria"] = objGestioneAppuntamento.Appuntamento.Promemoria;
                objDataRow["Dipendenti"] = objGestioneAppuntamento.Appuntamento.AppuntamentoDipendenti;
                // Setting Elimina to false lets the NOT Elimina clause in AggiornaGrid keep the
                // row visible, for new rows as well as existing ones.
                objDataRow["Elimina"] = false;
                bModifica = true;
                AggiornaGrid();
            }

            objGestioneAppuntamento = null;
        }
    }
}
