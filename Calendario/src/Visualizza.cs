/*
 * Shows appointments on a calendar control, filtered by the key chosen in cmbTipoVisualizzazione2
 * (a job) and the job picked in cmbCommesse. It opens a day's appointments in a
 * SelezioneAppuntamento dialog and writes changes back through Appuntamenti. Form_Load builds the
 * controls, then loads data through txtData_TextChanged. PopulateTable fills the shared DataTable
 * dtAppuntamentiComplete for the visible range plus a month on each side. CalendarRegenerate sets
 * that range from the date box and view combo, and PopulateCalendar draws the matching rows. When
 * the dialog hands back an edited table, bModifica makes month changes and closing ask for
 * confirmation until a save or abandon reloads the table.
 */
using Calendario.My;
using Configurazioni;
using C1.Win.C1TrueDBGrid;
using DevComponents.DotNetBar;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;
using System.Windows.Forms;
using System.Windows.Forms.Calendar;
using Microsoft.VisualBasic;


namespace Calendario
{
	[DesignerGenerated()]
	public partial class Visualizza : Configurazioni.MyForm
	{
		/// <summary>
		/// Backing field for ConfigurazioniSoftware. It must be set before the form loads, because
		/// Form_Load calls into it at once and the key, close and help handlers read descriptions,
		/// keys and scaling factors from it.
		/// </summary>
		private ConfigurazioniSoftware _ConfigurazioniSoftware;

		#region Controls

		/// <summary>
		/// Only form-level events are wired here; the controls' handlers are attached at the start
		/// of Form_Load.
		/// </summary>
		public Visualizza()
		{
			this.Load += this.Form_Load;
			this.KeyPress += this.Form_KeyPress;
			this.KeyDown += this.Form_KeyDown;
			this.FormClosing += this.Form_FormClosing;

			// Questa chiamata è richiesta dalla finestra di progettazione.
			InitializeComponent();
		}

		[System.Diagnostics.DebuggerNonUserCode()]
		protected override void Dispose(bool disposing)
		{
			// components is null if InitializeComponent never ran; the finally makes base.Dispose
			// run even if disposing the container throws.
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

		// Richiesto da Progettazione Windows Form
		private System.ComponentModel.IContainer components;

		// NOTA: la procedura che segue è richiesta da Progettazione Windows Form
		// Può essere modificata in Progettazione Windows Form.  
		// Non modificarla nell'editor del codice.
		[System.Diagnostics.DebuggerStepThrough()]
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Text = "Visualizza";
		}

		/// <summary>
		/// The controls are created with the fields but are only set up and added to Controls in
		/// Form_Load.
		/// </summary>
		private readonly MyLabel lblTipoVisualizzazione = new MyLabel(1d);
		private readonly MyLabel lblData = new MyLabel(1d);
		private readonly MyComboBox cmbTipoVisualizzazione = new MyComboBox(1d);
		private readonly MyComboBox cmbTipoVisualizzazione2 = new MyComboBox(1d);
		/// <summary>
		/// cmbDipendenti and cmbCommesse get the same grid column in Form_Load and are shown one at
		/// a time, according to the key chosen in cmbTipoVisualizzazione2.
		/// </summary>
		private readonly MyComboBox cmbDipendenti = new MyComboBox(1d);
		private readonly MyComboBox cmbCommesse = new MyComboBox(1d);
		private readonly MyDateBox txtData = new MyDateBox();
		private readonly MyLabel lblLegenda = new MyLabel(1d);
		private readonly MyCalendar calendarVisite = new MyCalendar();
		private readonly MyButton btnAnnulla = new MyButton(1d);

		/// <summary>
		/// Toolbar buttons are told apart by the Tag string set in Form_Load, which
		/// tlbStandard_ButtonClick switches on.
		/// </summary>
		private readonly MyToolBar tlbStandard = new MyToolBar();
		private readonly MyToolBarButton tlbBtnSalva = new MyToolBarButton();
		private readonly MyToolBarButton tlbBtnAbbandona = new MyToolBarButton();
		private readonly MyToolBarButton tlbSep1 = new MyToolBarButton();
		private readonly MyToolBarButton tlbBtnStampa = new MyToolBarButton();
		private readonly MyToolBarButton tlbBtnVideo = new MyToolBarButton();
		private readonly MyToolBarButton tlbBtnHelp = new MyToolBarButton();

		#endregion

		/// <summary>
		/// Each of these receives the form's ConfigurazioniSoftware in Form_Load before any load
		/// call.
		/// </summary>
		private readonly Appuntamenti GestioneAppuntamenti = new Appuntamenti();
		private readonly Dipendenti GestioneDipendenti = new Dipendenti();
		private readonly Commesse GestioneCommesse = new Commesse();

		/// <summary>
		/// True after the selection dialog reports changes that are not yet saved; cleared by a
		/// save, an abandon or a confirmed month change.
		/// </summary>
		private bool bModifica = false;
		/// <summary>
		/// Cache of appointments for the visible range plus one month on each side. PopulateTable
		/// creates its columns once; it is handed to the selection dialog, replaced by the dialog's
		/// table after edits, drawn by PopulateCalendar and turned back into AppuntamentoClass
		/// objects on save.
		/// </summary>
		private DataTable dtAppuntamentiComplete = new DataTable();
		/// <summary>
		/// Set to false when the form closes, so code holding the form can read it to see that it
		/// has closed.
		/// </summary>
		public bool IsOpen
		{
			get
			{
				return _IsOpen;
			}

			set
			{
				_IsOpen = value;
			}
		}
		/// <summary>
		/// Year * 12 + Month of the period whose data is in dtAppuntamentiComplete. It starts at 0,
		/// which no real date produces, so the first call of txtData_TextChanged always loads.
		/// </summary>
		int OldMonth = 0;

		#region GESTIONE OGGETTO DI CONFIGURAZIONE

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
		#endregion

		#region Gestione Finestra
		/// <summary>
		/// Wires the control events, then builds and places the controls while the form is hidden.
		/// It binds the combo boxes, lays out the form with ConfiguraOggetti and finally loads data
		/// by calling txtData_TextChanged directly.
		/// </summary>
		private void Form_Load(object sender, EventArgs e)
		{
			this.tlbStandard.ButtonClick += this.tlbStandard_ButtonClick;
			this.cmbTipoVisualizzazione.SelectedValueChanged += this.cmbTipoVisualizzazione_SelectedValueChanged;
			this.cmbTipoVisualizzazione2.SelectedValueChanged += this.cmbTipoVisualizzazione2_SelectedValueChanged;
			this.cmbCommesse.SelectedValueChanged += this.cmbTipoVisualizzazione2_SelectedValueChanged;
			this.cmbDipendenti.SelectedValueChanged += this.cmbTipoVisualizzazione2_SelectedValueChanged;
			this.txtData.TextChanged += this.txtData_TextChanged;
			this.calendarVisite.DoubleClick += this.calendarVisite_DoubleClick;
			this.calendarVisite.ItemDoubleClick += this.calendarVisite_ItemDoubleClick;
			this.btnAnnulla.Click += this.btnAnnulla_Click;
			// Hidden while the controls are built; shown again at the end of this method.
			this.Visible = false;
			#region ConfiguraCaption&Items
			ConfigurazioniSoftware ConfigSoftware;
			ConfigSoftware = ConfigurazioniSoftware;
			ConfigSoftware.DefinizioneObjStd(this, "");
			// Caption is description 870 followed by the version label and the application version
			// in brackets.
			this.Text = ConfigSoftware.DescrizioniInLingua[870] + " (" + ConfigSoftware.DescrizioniInLingua[ConfigSoftware.Constants.StandardDescriptions.Versione] + " " + ConfigSoftware.Constants.Application.Versione + ")";
			ConfigSoftware = null;
			#endregion

			GestioneAppuntamenti.ConfigurazioniSoftware = ConfigurazioniSoftware;
			GestioneCommesse.ConfigurazioniSoftware = ConfigurazioniSoftware;
			GestioneDipendenti.ConfigurazioniSoftware = ConfigurazioniSoftware;

			ToolBar TlbObj;
			ToolBar.ToolBarButtonCollection TlbCollectionItems;

			TlbObj = tlbStandard;
			TlbCollectionItems = TlbObj.Buttons;
			// Buttons appear in the order they are added: help, save, abandon, separator, video,
			// print.
			TlbCollectionItems.Add(tlbBtnHelp);
			TlbCollectionItems.Add(tlbBtnSalva);
			TlbCollectionItems.Add(tlbBtnAbbandona);
			TlbCollectionItems.Add(tlbSep1);
			TlbCollectionItems.Add(tlbBtnVideo);
			TlbCollectionItems.Add(tlbBtnStampa);

			TlbObj.ImageList = ConfigurazioniSoftware.imlStandard;
			MyToolBarButton TlbItem;
			TlbItem = tlbBtnHelp;
			TlbItem.ImageKey = "HELP";
			TlbItem.IndiceDescrizione = 3;
			TlbItem.Tag = "HELP";
			TlbItem = tlbBtnSalva;
			TlbItem.ImageKey = "SALVA";
			TlbItem.IndiceDescrizione = 40;
			TlbItem.Tag = "SALVA";
			TlbItem = tlbBtnAbbandona;
			TlbItem.ImageKey = "ABBANDONA";
			TlbItem.IndiceDescrizione = 41;
			TlbItem.Tag = "ABBANDONA";
			tlbSep1.Style = ToolBarButtonStyle.Separator;
			TlbItem = tlbBtnVideo;
			TlbItem.ImageKey = "VIDEO";
			TlbItem.IndiceDescrizione = 48;
			TlbItem.Tag = "VIDEO";
			TlbItem = tlbBtnStampa;
			TlbItem.ImageKey = "STAMPA";
			TlbItem.IndiceDescrizione = 49;
			TlbItem.Tag = "STAMPA";
			this.Controls.Add(tlbStandard);

			MyLabel LblObj;
			LblObj = lblTipoVisualizzazione;
			LblObj.IndiceDescrizione = 871;
			LblObj.PosizioneRiga = 1;
			LblObj.PosizioneColonna = 1;
			this.Controls.Add(lblTipoVisualizzazione);
			MyComboBox CmbObj;
			CmbObj = cmbTipoVisualizzazione;
			CmbObj.PosizioneRiga = lblTipoVisualizzazione.PosizioneRiga;
			CmbObj.PosizioneColonna = 2;
			CmbObj.DropDownStyle = ComboBoxStyle.DropDownList;
			// Combo widths are fractions of the screen width: 15% here, 20% for
			// cmbTipoVisualizzazione2 and 25% for cmbDipendenti, whose width cmbCommesse copies.
			CmbObj.Width = (int)(Math.Round(MyProject.Computer.Screen.Bounds.Width * 0.15));
			this.Controls.Add(cmbTipoVisualizzazione);

			// The IDs are MonthViewSelection values; CalendarRegenerate casts SelectedValue back
			// to that enum, so every entry must carry one.
			List<TipoVisualizzazioneClass> TipoVisualizzazione = new List<TipoVisualizzazioneClass>();

			TipoVisualizzazioneClass TipoVisualizzazioneItem = new TipoVisualizzazioneClass();
			TipoVisualizzazioneItem.ID = System.Windows.Forms.Calendar.MonthView.MonthViewSelection.Month;
			TipoVisualizzazioneItem.Descrizione = ConfigurazioniSoftware.DescrizioniInLingua[872];
			TipoVisualizzazione.Add(TipoVisualizzazioneItem);
			TipoVisualizzazioneItem = new TipoVisualizzazioneClass();
			TipoVisualizzazioneItem.ID = System.Windows.Forms.Calendar.MonthView.MonthViewSelection.Week;
			TipoVisualizzazioneItem.Descrizione = ConfigurazioniSoftware.DescrizioniInLingua[873];
			TipoVisualizzazione.Add(TipoVisualizzazioneItem);
			TipoVisualizzazioneItem = new TipoVisualizzazioneClass();
			TipoVisualizzazioneItem.ID = System.Windows.Forms.Calendar.MonthView.MonthViewSelection.Day;
			TipoVisualizzazioneItem.Descrizione = ConfigurazioniSoftware.DescrizioniInLingua[874];
			TipoVisualizzazione.Add(TipoVisualizzazioneItem);

			// Handlers are already attached while these combos are bound. Any SelectedValueChanged
			// raised here reaches txtData_TextChanged or
			// cmbTipoVisualizzazione2_SelectedValueChanged, and both do nothing until
			// cmbTipoVisualizzazione2 has a value.
			CmbObj = cmbTipoVisualizzazione;
			CmbObj.ValueMember = "ID";
			CmbObj.DisplayMember = "Descrizione";
			CmbObj.DataSource = TipoVisualizzazione;
			CmbObj.Definisci_MaxLenght(10);
			CmbObj.SelectedValue = System.Windows.Forms.Calendar.MonthView.MonthViewSelection.Month;

			CmbObj = cmbTipoVisualizzazione2;
			CmbObj.PosizioneRiga = lblTipoVisualizzazione.PosizioneRiga;
			CmbObj.PosizioneColonna = cmbTipoVisualizzazione.PosizioneColonna + 1;
			CmbObj.DropDownStyle = ComboBoxStyle.DropDownList;
			CmbObj.Width = (int)(Math.Round(MyProject.Computer.Screen.Bounds.Width * 0.2));
			this.Controls.Add(cmbTipoVisualizzazione2);

			CmbObj = cmbDipendenti;
			CmbObj.PosizioneRiga = lblTipoVisualizzazione.PosizioneRiga;
			CmbObj.PosizioneColonna = cmbTipoVisualizzazione2.PosizioneColonna + 1;
			CmbObj.DropDownStyle = ComboBoxStyle.DropDownList;
			CmbObj.Definisci_MaxLenght(30);
			CmbObj.Width = (int)(Math.Round(MyProject.Computer.Screen.Bounds.Width * 0.25));
			CmbObj.Visible = false;
			this.Controls.Add(cmbDipendenti);

			CmbObj = cmbCommesse;
			CmbObj.PosizioneRiga = lblTipoVisualizzazione.PosizioneRiga;
			CmbObj.PosizioneColonna = cmbTipoVisualizzazione2.PosizioneColonna + 1;
			CmbObj.DropDownStyle = ComboBoxStyle.DropDownList;
			CmbObj.Definisci_MaxLenght(30);
			CmbObj.Width = cmbDipendenti.Width;
			CmbObj.Visible = false;
			this.Controls.Add(cmbCommesse);



			LblObj = lblData;
			LblObj.IndiceDescrizione = 877;
			LblObj.PosizioneRiga = lblTipoVisualizzazione.PosizioneRiga;
			// lblData is placed after the column shared by cmbDipendenti and cmbCommesse.
			LblObj.PosizioneColonna = cmbDipendenti.PosizioneColonna + 1;
			this.Controls.Add(lblData);
			MyDateBox TxtObj;
			TxtObj = txtData;
			TxtObj.PosizioneRiga = lblData.PosizioneRiga;
			TxtObj.PosizioneColonna = lblData.PosizioneColonna + 1;
			TxtObj.Value = DateTime.Now;
			this.Controls.Add(txtData);

			LblObj = lblLegenda;
			LblObj.AutoSize = false;
			LblObj.BackgroundStyle.TextAlignment = eStyleTextAlignment.Center;
			// Legend font size is 14 points times the screen height factor.
			LblObj.Font = new Font("Trebuchet MS", (float)(14 * ConfigurazioniSoftware.Constants.Screen.Height_FattoreMoltiplicativo), FontStyle.Regular, GraphicsUnit.Point);
			LblObj.ForeColor = Color.Red;
			LblObj.Text = ConfigurazioniSoftware.DescrizioniInLingua[878];
			LblObj.PosizioneRiga = lblData.PosizioneRiga + 1;
			LblObj.Height = (int)(Math.Round(LblObj.Height * 1.5));
			this.Controls.Add(lblLegenda);
			this.Controls.Add(calendarVisite);



			// The job and employee combos route their selection changes to
			// cmbTipoVisualizzazione2_SelectedValueChanged, which returns at once while
			// cmbTipoVisualizzazione2 is still unbound.
			CmbObj = cmbDipendenti;
			CmbObj.DisplayMember = "NomeCompleto";
			CmbObj.ValueMember = "Codice";
			CmbObj.DataSource = GestioneDipendenti.Load("");
			CmbObj.SelectedIndex = CmbObj.Items.Count > 0 ? 0 : -1;

			CmbObj = cmbCommesse;
			CmbObj.DisplayMember = "Descrizione";
			CmbObj.ValueMember = "Codice";
			CmbObj.DataSource = GestioneCommesse.Load(string.Empty, true, false, DateTime.MinValue, false);
			// Selects the first job, or none when the list is empty; with none selected,
			// cmbCommesse.SelectedValue stays null and calendarVisite_DoubleClick opens no dialog.
			CmbObj.SelectedIndex = CmbObj.Items.Count > 0 ? 0 : -1;

			// Only the "Commessa" key is offered; the "Dipendente" branches in the handlers run
			// only for a selection with that key.
			List<GenericListClass> Visualizzazioni = new List<GenericListClass>();

			GenericListClass Visualizzazione = new GenericListClass();
			Visualizzazione.Key = "Commessa";
			Visualizzazione.Descrizione = ConfigurazioniSoftware.DescrizioniInLingua[876];
			Visualizzazioni.Add(Visualizzazione);

			CmbObj = cmbTipoVisualizzazione2;
			CmbObj.ValueMember = "Key";
			CmbObj.DisplayMember = "Descrizione";
			CmbObj.DataSource = Visualizzazioni;
			CmbObj.Definisci_MaxLenght(12);
			// Once cmbTipoVisualizzazione2 has a value, its handler shows cmbCommesse and calls
			// PopulateCalendar. Before the load below, the table has no rows, so that call only
			// clears the calendar.
			CmbObj.SelectedValue = "Commessa";

			btnAnnulla.IndiceDescrizione = ConfigurazioniSoftware.Constants.StandardDescriptions.Annulla;
			this.Controls.Add(btnAnnulla);

			// Runs after all controls are added, since it sizes the calendar, the cancel button
			// and the form from the labels' positions.
			ConfiguraOggetti();

			TxtObj = null;
			LblObj = null;
			CmbObj = null;
			TlbItem = null;
			TlbCollectionItems = null;
			TlbObj = null;

			#region Carica Dati
			// Called with nulls because the handler ignores its arguments. OldMonth is still 0, so
			// this builds the view range, loads the table and draws it.
			txtData_TextChanged(null, null);
			#endregion

			this.Visible = true;
		}

		private void Form_KeyPress(object sender, KeyPressEventArgs e)
		{
			switch (e.KeyChar)
			{
				// Enter moves focus forward, as Tab would.
				case ((char)Keys.Return):
					SendKeys.Send("\t");
					break;
			}
		}

		/// <summary>
		/// Help, save and abandon keys come from the configuration constants; save and abandon
		/// share FunzioniToolbar with the toolbar buttons.
		/// </summary>
		private void Form_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == ConfigurazioniSoftware.Constants.Key.Help)
			{
				// The comparison is case-sensitive, so only exactly "ITALIANO" opens the Italian
				// help topic; any other language gets the English one.
				if (Operators.CompareString(ConfigurazioniSoftware.CurrentOptions.LinguaUtente, "ITALIANO", false) == 0)
				{
					ConfigurazioniSoftware.Help_Avvia("Gestione Appuntamenti");
				}
				else
				{
					ConfigurazioniSoftware.Help_Avvia("Appointment Management");
				}
			}
			else if (e.KeyCode == ConfigurazioniSoftware.Constants.Key.Salva)
			{
				FunzioniToolbar("SALVA");
			}
			else if (e.KeyCode == ConfigurazioniSoftware.Constants.Key.Abbandona)
			{
				FunzioniToolbar("ABBANDONA");
			}
		}

		/// <summary>
		/// With unsaved changes the user is asked to confirm. No is the default button and cancels
		/// the close, leaving the form open with its changes.
		/// </summary>
		private void Form_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (bModifica)
			{
				if (MessageBox.Show(ConfigurazioniSoftware.DescrizioniInLingua[107] + Constants.vbCrLf + ConfigurazioniSoftware.DescrizioniInLingua[108], ConfigurazioniSoftware.DescrizioniInLingua[109], MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No)
				{
					e.Cancel = true;
					return;
				}
			}
			// Only reached when closing goes ahead; the form then disposes itself.
			IsOpen = false;
			this.Dispose();
		}

		private bool _IsOpen = true;

		/// <summary>
		/// Applies the standard configuration to the controls and appends shortcut key names to the
		/// toolbar tooltips. It then derives the calendar, button and form sizes from scaled
		/// constants.
		/// </summary>
		private void ConfiguraOggetti()
		{
			ConfigurazioniSoftware.ConfigurazioneStandardOggetti(this, null);

			// Appends the key's enum name in brackets to each tooltip text.
			tlbBtnHelp.ToolTipText = tlbBtnHelp.ToolTipText + " (" + ConfigurazioniSoftware.Constants.Key.Help.ToString() + ")";
			tlbBtnSalva.ToolTipText = tlbBtnSalva.ToolTipText + " (" + ConfigurazioniSoftware.Constants.Key.Salva.ToString() + ")";
			tlbBtnAbbandona.ToolTipText = tlbBtnAbbandona.ToolTipText + " (" + ConfigurazioniSoftware.Constants.Key.Abbandona.ToString() + ")";

			#region Calendario

			// The calendar starts 15 scaled pixels below the legend and measures 950 by 550 scaled
			// by the screen factors; with both factors at 1 it is exactly 950 by 550.
			calendarVisite.Left = lblTipoVisualizzazione.Left;
			calendarVisite.Top = (int)(Math.Round(lblLegenda.Top + lblLegenda.Height + (15 * ConfigurazioniSoftware.Constants.Screen.Height_FattoreMoltiplicativo)));
			calendarVisite.Height = (int)(Math.Round(550 * ConfigurazioniSoftware.Constants.Screen.Height_FattoreMoltiplicativo));
			calendarVisite.Width = (int)(Math.Round(950 * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo));

			// The cancel button sits 20 scaled pixels below the calendar, right-aligned with it.
			btnAnnulla.Top = (int)(Math.Round(calendarVisite.Top + calendarVisite.Height + (20 * ConfigurazioniSoftware.Constants.Screen.Height_FattoreMoltiplicativo)));
			btnAnnulla.Left = calendarVisite.Left + calendarVisite.Width - btnAnnulla.Width;

			// The form's width ends 20 scaled pixels right of the button and its height 45 below
			// it. The legend is then stretched to leave equal margins, e.g. Left 10 on a 1000-wide
			// form gives width 980.
			this.Width = (int)(Math.Round(btnAnnulla.Left + btnAnnulla.Width + (20 * ConfigurazioniSoftware.Constants.Screen.Width_FattoreMoltiplicativo)));
			lblLegenda.Width = this.Width - (lblLegenda.Left * 2);
			this.Height = (int)(Math.Round(btnAnnulla.Top + btnAnnulla.Height + (45 * ConfigurazioniSoftware.Constants.Screen.Height_FattoreMoltiplicativo)));
			tlbStandard.ToolTip.Left = this.Width - tlbStandard.ToolTip.Width;
			tlbStandard.ToolTip.Height = tlbStandard.Height;

			#endregion

			// Centred only once its final size is known.
			this.CenterToScreen();
		}

		private void btnAnnulla_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Switching between month, week and day reuses txtData_TextChanged; within the loaded
		/// month that only resets the range and redraws from the cached table.
		/// </summary>
		private void cmbTipoVisualizzazione_SelectedValueChanged(object sender, EventArgs e)
		{
			if (cmbTipoVisualizzazione.SelectedValue != null)
			{
				txtData_TextChanged(null, null);
			}
		}

		/// <summary>
		/// cmbCommesse and cmbDipendenti are wired here too. Picking another job only redraws from
		/// the cached table, which already holds every job's appointments for the loaded months.
		/// </summary>
		private void cmbTipoVisualizzazione2_SelectedValueChanged(object sender, EventArgs e)
		{
			if (cmbTipoVisualizzazione2.SelectedValue != null)
			{
				string Filter = cmbTipoVisualizzazione2.SelectedValue.ToString();

				switch (Filter)
				{
					case "Dipendente":
						cmbCommesse.Visible = false;
						cmbDipendenti.Visible = true;
						break;
					case "Commessa":
						cmbDipendenti.Visible = false;
						cmbCommesse.Visible = true;
						break;
				}

				PopulateCalendar();
			}
		}

		/// <summary>
		/// Central reload point. Moving to another month asks about unsaved changes, rebuilds the
		/// range and reloads the table; a change inside the loaded month only rebuilds the range.
		/// Both paths end by redrawing.
		/// </summary>
		private void txtData_TextChanged(object sender, EventArgs e)
		{
			if (cmbTipoVisualizzazione2.SelectedValue != null)
			{
				// Example: month 12 of year Y (key Y*12+12) to month 1 of Y+1 (key Y*12+13) counts
				// as a month change, while moving between days of one month keeps the key.
				if (txtData.Value.Year * 12 + txtData.Value.Month != OldMonth)
				{
					if (bModifica)
					{
						// Answering No keeps the old table, range and OldMonth, though txtData
						// already shows the new date.
						if (MessageBox.Show(ConfigurazioniSoftware.DescrizioniInLingua[107] + Constants.vbCrLf + ConfigurazioniSoftware.DescrizioniInLingua[108], ConfigurazioniSoftware.DescrizioniInLingua[109], MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No)
						{
							return;
						}
					}

					// Cleared before reloading, since PopulateTable discards the unsaved rows.
					bModifica = false;
					// Must come before PopulateTable, which reads calendarVisite.ViewStart and
					// ViewEnd to choose the months to load.
					CalendarRegenerate();
					PopulateTable();
					// Recorded only after loading, so after a declined prompt the next date change
					// still counts as a month change.
					OldMonth = txtData.Value.Year * 12 + txtData.Value.Month;
				}
				else
				{
					CalendarRegenerate();
				}

				PopulateCalendar();
			}
		}

		/// <summary>
		/// Sets calendarVisite's visible range from txtData and the view type; SelectedValue must
		/// hold a MonthViewSelection or the cast throws.
		/// </summary>
		private void CalendarRegenerate()
		{
			MyCalendar CalendariObj = calendarVisite;
			MonthView.MonthViewSelection selection;
			selection = (MonthView.MonthViewSelection)cmbTipoVisualizzazione.SelectedValue;

			switch (selection)
			{
				case MonthView.MonthViewSelection.Month:
					// Month view runs from 00:00:01 on day 1 to 23:59:59 on the last day, e.g. day
					// 30 in a 30-day month.
					CalendariObj.SetViewRange(new DateTime(txtData.Value.Year, txtData.Value.Month, 1, 0, 0, 1, new GregorianCalendar()), new DateTime(txtData.Value.Year, txtData.Value.Month, DateTime.DaysInMonth(txtData.Value.Year, txtData.Value.Month), 23, 59, 59, new GregorianCalendar()));
					break;

				case MonthView.MonthViewSelection.Week:
					DateTime StartDate = txtData.Value;
					// Steps back one day at a time, at most six times, to the calendar's first day
					// of week. With Monday first, a Thursday goes back three days, and the week
					// ends six days later on Sunday.
					for (; StartDate.DayOfWeek != calendarVisite.FirstDayOfWeek; StartDate = DateAndTime.DateAdd(DateInterval.Day, -1, StartDate)) {}

					// When the new week lies after the current range, ViewEnd moves first,
					// otherwise ViewStart does. Either way the start is never set after the end in
					// force at that moment.
					if (DateTime.Compare(StartDate, CalendariObj.ViewEnd) > 0)
					{
						CalendariObj.ViewEnd = DateAndTime.DateAdd(DateInterval.Day, 6, StartDate);
						CalendariObj.ViewStart = StartDate;
					}
					else
					{
						CalendariObj.ViewStart = StartDate;
						CalendariObj.ViewEnd = DateAndTime.DateAdd(DateInterval.Day, 6, StartDate);
					}

					break;

				// Day view uses the date without time for both ends, with the same ordering rule
				// as the week view.
				case MonthView.MonthViewSelection.Day:
					if (DateTime.Compare(txtData.Value, CalendariObj.ViewEnd) > 0)
					{
						CalendariObj.ViewEnd = txtData.Value.Date;
						CalendariObj.ViewStart = CalendariObj.ViewEnd;
					}
					else
					{
						CalendariObj.ViewStart = txtData.Value.Date;
						CalendariObj.ViewEnd = CalendariObj.ViewStart;
					}

					break;
			}

			CalendariObj = null;
		}

		/// <summary>
		/// Opens the day's appointments only when a cell is selected and a job is chosen, and sets
		/// HasOpenAppuntamento.
		/// </summary>
		private void calendarVisite_DoubleClick(object sender, EventArgs e)
		{
			if (calendarVisite.SelectedElementStart != null && cmbCommesse.SelectedValue != null)
			{
				SelezionaAppuntamenti(calendarVisite.SelectedElementStart.Date);
				HasOpenAppuntamento = true;
			}
		}

		/// <summary>
		/// Set by calendarVisite_DoubleClick so that a following calendarVisite_ItemDoubleClick
		/// skips its dialog once.
		/// </summary>
		private bool HasOpenAppuntamento = false;

		/// <summary>
		/// Opens the item's day unless calendarVisite_DoubleClick already did; the flag is reset
		/// either way, so at most one item double click is skipped.
		/// </summary>
		private void calendarVisite_ItemDoubleClick(object sender, System.Windows.Forms.Calendar.CalendarItemEventArgs e)
		{
			if (!HasOpenAppuntamento)
			{
				SelezionaAppuntamenti(e.Item.Date);
			}
			HasOpenAppuntamento = false;
		}

		/// <summary>
		/// Opens SelezioneAppuntamento modally for one day, passing the cached table and, in job
		/// mode, a filter and the job ID. If the dialog reports changes, its table replaces the
		/// cache, bModifica is set and the calendar is redrawn.
		/// </summary>
		private void SelezionaAppuntamenti(DateTime DataSelezionata)
		{
			SelezioneAppuntamento SelezioneForm = new SelezioneAppuntamento();
			SelezioneForm.ConfigurazioniSoftware = ConfigurazioniSoftware;
			SelezioneForm.TipoVisualizzazione = cmbTipoVisualizzazione2.SelectedValue.ToString();
			SelezioneForm.dtAppuntamentiComplete = dtAppuntamentiComplete;

			string Filter = cmbTipoVisualizzazione2.SelectedValue.ToString();

			switch (Filter)
			{
				case "Commessa":
					// The filter uses DataTable expression syntax, e.g. "CommessaID = 15" for job
					// code 15; the cast below needs SelectedValue to be a boxed int.
					SelezioneForm.Filter = "CommessaID = " + cmbCommesse.SelectedValue.ToString();
					SelezioneForm.CommessaID = (int)cmbCommesse.SelectedValue;
					break;
			}

			SelezioneForm.DataConsiderataDa = DataSelezionata;
			// The range is a single day: both ends are the selected date.
			SelezioneForm.DataConsiderataA = SelezioneForm.DataConsiderataDa;
			SelezioneForm.ShowDialog();

			if (SelezioneForm.bModifica)
			{
				dtAppuntamentiComplete = SelezioneForm.dtAppuntamentiComplete;
				SelezioneForm.Dispose();

				bModifica = true;
				PopulateCalendar();
			}
			SelezioneForm = null;
		}

		/// <summary>
		/// Rebuilds dtAppuntamentiComplete from storage for the current view range widened by a
		/// month on each side. Each loaded appointment becomes one row with Elimina false, and its
		/// Descrizione depends on the key in cmbTipoVisualizzazione2.
		/// </summary>
		private void PopulateTable()
		{
			dtAppuntamentiComplete.Rows.Clear();

			#region Costruisce ColonneDatatable
			// Columns are added on the first call only; PopulateCalendar and the save step read
			// them by name.
			if (dtAppuntamentiComplete.Columns.Count == 0)
			{
				dtAppuntamentiComplete.Columns.Add("ID", typeof(int));
				dtAppuntamentiComplete.Columns.Add("CommessaID", typeof(int));
				dtAppuntamentiComplete.Columns.Add("Descrizione", typeof(string));
				dtAppuntamentiComplete.Columns.Add("Data", typeof(DateTime));
				dtAppuntamentiComplete.Columns.Add("OraDa", typeof(string));
				dtAppuntamentiComplete.Columns.Add("OraA", typeof(string));
				dtAppuntamentiComplete.Columns.Add("Promemoria", typeof(string));
				dtAppuntamentiComplete.Columns.Add("Dipendenti", typeof(List<AppuntamentoDipendenteClass>));
				dtAppuntamentiComplete.Columns.Add("Elimina", typeof(bool));
			}
			#endregion

			// also the months before and after: a week of the month shown later may start or end in them, and the data is reloaded only when the month changes
			List<AppuntamentoClass> AppuntamentoTbl = GestioneAppuntamenti.Load(calendarVisite.ViewStart.AddMonths(-1).Month, calendarVisite.ViewStart.AddMonths(-1).Year, calendarVisite.ViewEnd.AddMonths(1).Month, calendarVisite.ViewEnd.AddMonths(1).Year);

			if (AppuntamentoTbl.Count > 0)
			{
				foreach (AppuntamentoClass AppuntamentoItem in AppuntamentoTbl)
				{
					string OraDa = AppuntamentoItem.OraDa.Replace(".", ":");
					if (!OraDa.Contains(":"))
					{
						OraDa = OraDa + ":00";
					}

					string OraA = AppuntamentoItem.OraA.Replace(".", ":");
					if (!OraA.Contains(":"))
					{
						OraA = OraA + ":00";
					}

					DataRow NewRow = dtAppuntamentiComplete.Rows.Add();
					NewRow["ID"] = AppuntamentoItem.ID;

					string Filter = cmbTipoVisualizzazione2.SelectedValue.ToString();

					switch (Filter)
					{
						case "Dipendente":
							// In employee mode the description is the job's description.
							NewRow["Descrizione"] = GestioneCommesse.GetCommessa_ByCodice(AppuntamentoItem.CommessaID).Descrizione;
							break;
						case "Commessa":
							string Nomi = string.Empty;

							// In job mode the description lists the employees' surnames separated
							// by ", ", e.g. "A, B" for two; an appointment with no employees gets
							// an empty string.
							foreach (AppuntamentoDipendenteClass AppuntamentoDipendenteItem in AppuntamentoItem.AppuntamentoDipendenti)
							{
								if (Nomi.Length > 0)
								{
									Nomi += ", ";
								}
								Nomi += GestioneDipendenti.GetDipendente_ByID(AppuntamentoDipendenteItem.IDDipendente).Cognome;
							}
							NewRow["Descrizione"] = Nomi;
							break;
					}

					NewRow["Data"] = AppuntamentoItem.Data;
					NewRow["CommessaID"] = AppuntamentoItem.CommessaID;
					// The raw OraDa and OraA strings are stored; PopulateCalendar normalises them
					// when drawing.
					NewRow["OraDa"] = AppuntamentoItem.OraDa;
					NewRow["OraA"] = AppuntamentoItem.OraA;
					NewRow["Promemoria"] = AppuntamentoItem.Promemoria;
					// The stored list is cast back to List<AppuntamentoDipendenteClass> by
					// PopulateCalendar and the save step.
					NewRow["Dipendenti"] = AppuntamentoItem.AppuntamentoDipendenti;
					NewRow["Elimina"] = false;
					NewRow = null;

				}
			}
			else
			{
				// With no appointments, one placeholder row is added: ID 0, job 0, the date in
				// txtData, 00:00 to 23:30, with Promemoria and Dipendenti left as DBNull. The save
				// step treats ID 0 as a new appointment.
				DataRow NewRow = dtAppuntamentiComplete.Rows.Add();
				NewRow["ID"] = 0;
				NewRow["CommessaID"] = 0;
				NewRow["Descrizione"] = string.Empty;
				NewRow["Data"] = txtData.Value;
				NewRow["OraDa"] = "00:00";
				NewRow["OraA"] = "23:30";
				NewRow["Elimina"] = false;
			}
		}

		/// <summary>
		/// Clears the calendar, then adds one item for each row that matches the current filter, is
		/// not flagged Elimina and falls entirely inside ViewStart to ViewEnd.
		/// </summary>
		private void PopulateCalendar()
		{
			MyCalendar CalendariObj = calendarVisite;
			CalendariObj.Items.Clear();

			foreach (DataRow Row in dtAppuntamentiComplete.Rows)
			{
				bool ShowAppuntamento = false;
				string Filter = cmbTipoVisualizzazione2.SelectedValue.ToString();

				switch (Filter)
				{
					case "Dipendente":
						foreach (AppuntamentoDipendenteClass AppuntamentoDipendenteItem in (List<AppuntamentoDipendenteClass>)Row["Dipendenti"])
						{
							if (AppuntamentoDipendenteItem.IDDipendente == (int)cmbDipendenti.SelectedValue)
							{
								ShowAppuntamento = true;
								break;
							}
						}
						break;
					case "Commessa":
						// Equals on the two boxed values is true only for equal values of the same
						// type, so the row's job code and SelectedValue must both be int.
						if (Equals(Row["CommessaID"], cmbCommesse.SelectedValue))
						{
							ShowAppuntamento = true;
						}
						break;
				}

				if (ShowAppuntamento)
				{
					// Rows flagged Elimina stay in the table so the save step passes them on, but
					// they are not drawn.
					if (Row["Elimina"] == DBNull.Value || !(bool)Row["Elimina"])
					{

						DateTime Data = (DateTime)Row["Data"];
						// Times accept "." or ":" and a bare hour: "9.30" becomes 9:30 and "14"
						// becomes 14:00. Non-numeric parts make int.Parse throw.
						string OraDa = Row["OraDa"].ToString().Replace(".", ":");
						if (!OraDa.Contains(":"))
						{
							OraDa = OraDa + ":00";
						}

						string OraA = Row["OraA"].ToString().Replace(".", ":");
						if (!OraA.Contains(":"))
						{
							OraA = OraA + ":00";
						}

						DateTime DataOraDa = new DateTime(Data.Year, Data.Month, Data.Day, int.Parse(OraDa.Split(":".ToCharArray())[0]), int.Parse(OraDa.Split(":".ToCharArray())[1]), 0, 0);
						DateTime DataOraA = new DateTime(Data.Year, Data.Month, Data.Day, int.Parse(OraA.Split(":".ToCharArray())[0]), int.Parse(OraA.Split(":".ToCharArray())[1]), 0, 0);
						CalendarItem MyItem = new CalendarItem(calendarVisite, DataOraDa, DataOraA, Row["Descrizione"].ToString());

						// The item must start at or after ViewStart and end at or before ViewEnd;
						// in month view, an appointment ending 23:30 on the last day fits, because
						// the range ends at 23:59:59.
						if (DateTime.Compare(DataOraA, CalendariObj.ViewEnd) <= 0 && DateTime.Compare(DataOraDa, CalendariObj.ViewStart) >= 0)
						{
							CalendariObj.Items.Add(MyItem);
						}

					}
				}
			}
			CalendariObj.Update();

			CalendariObj = null;
		}

		/// <summary>
		/// Dispatches on the Tag set in Form_Load; print and video only switch the cursor to wait
		/// and straight back.
		/// </summary>
		private void tlbStandard_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
		{
			string CodiceFunzione = e.Button.Tag.ToString();

			switch (CodiceFunzione)
			{
				case "SALVA":
					FunzioniToolbar("SALVA");
					break;
				case "ABBANDONA":
					FunzioniToolbar("ABBANDONA");
					break;
				case "STAMPA":
				case "VIDEO":
					this.Cursor = Cursors.WaitCursor;
					this.Cursor = Cursors.Default;
					break;
				case "HELP":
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

		/// <summary>
		/// SALVA turns every table row, deleted ones included, into an AppuntamentoClass, saves the
		/// list, clears bModifica and reloads. ABBANDONA skips the save and reloads, discarding the
		/// cached changes.
		/// </summary>
		private void FunzioniToolbar(string CodiceFunzione)
		{
			switch (CodiceFunzione)
			{
				case "SALVA":
					this.Cursor = Cursors.WaitCursor;
					List<AppuntamentoClass> AppuntamentoList = new List<AppuntamentoClass>();
					AppuntamentoClass AppuntamentoTBL;

					foreach (DataRow AppuntamentoItem in dtAppuntamentiComplete.Rows)
					{
						AppuntamentoTBL = new AppuntamentoClass();

						DataRow CurrentRow = AppuntamentoItem;
						// Rows with an ID above 0 keep it; 0 or negative IDs are sent as 0. The
						// cast needs the column to hold an int.
						if ((int)CurrentRow["ID"] > 0)
						{
							AppuntamentoTBL.ID = Conversions.ToInteger(CurrentRow["ID"]);
						}
						else
						{
							AppuntamentoTBL.ID = 0;
						}
						AppuntamentoTBL.Data = (DateTime)CurrentRow["Data"];

						// DBNull columns are skipped, so those properties keep the values a new
						// AppuntamentoClass starts with; this covers the placeholder row's
						// Promemoria and Dipendenti.
						if (CurrentRow["CommessaID"] != DBNull.Value)
						{
							AppuntamentoTBL.CommessaID = (int)CurrentRow["CommessaID"];
						}
						if (CurrentRow["OraDa"] != DBNull.Value)
						{
							AppuntamentoTBL.OraDa = CurrentRow["OraDa"].ToString();
						}
						if (CurrentRow["OraA"] != DBNull.Value)
						{
							AppuntamentoTBL.OraA = CurrentRow["OraA"].ToString();
						}
						if (CurrentRow["Promemoria"] != DBNull.Value)
						{
							AppuntamentoTBL.Promemoria = CurrentRow["Promemoria"].ToString();
						}
						if (CurrentRow["Dipendenti"] != DBNull.Value)
						{
							AppuntamentoTBL.AppuntamentoDipendenti = (List<AppuntamentoDipendenteClass>)CurrentRow["Dipendenti"];
						}
						if (CurrentRow["Elimina"] != DBNull.Value)
						{
							AppuntamentoTBL.Elimina = (bool)CurrentRow["Elimina"];
						}
						CurrentRow = null;

						AppuntamentoList.Add(AppuntamentoTBL);
					}

					// The list includes the rows loaded for the adjacent months, not only those on
					// screen.
					GestioneAppuntamenti.Save(AppuntamentoList);
					bModifica = false;
					// Reloads what storage now holds for the same range, since the view has not
					// changed.
					PopulateTable();
					PopulateCalendar();
					this.Cursor = Cursors.Default;
					break;
				case "ABBANDONA":
					this.Cursor = Cursors.WaitCursor;
					// Abandon needs no prompt: it clears the flag and reloads from storage.
					bModifica = false;
					PopulateTable();
					PopulateCalendar();
					this.Cursor = Cursors.Default;
					break;
			}
		}
		#endregion
	}
}
