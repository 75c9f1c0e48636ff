/*
 * Writes the rows of a grid into a SpreadsheetGear workbook, one worksheet at a time. NuovoFoglio
 * starts each sheet: it finishes the previous sheet through FormattaFoglio, writes an optional
 * caption row and the column headers, and resets the row and column cursor. FormatText writes one
 * grid cell at the cursor, choosing the text, alignment and wrapping from the data type of the
 * bound DataTable column. The cursor fields, the list of columns to widen and the list of photo
 * rows are shared state that these steps fill in and FormattaFoglio consumes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using SpreadsheetGear;

using Microsoft.VisualBasic.CompilerServices;

using Configurazioni;
using FunzioniComuni;

using C1.Win.C1TrueDBGrid;

namespace Excel
{
    public partial class ExportToExcel
    {
        #region Elaborazione

        /// <summary>
        /// Progress notifications: the start event carries a record count, the continue event a
        /// string for the item in progress, and the last event no data; none of them is raised by
        /// the methods below.
        /// </summary>
        public delegate void IniziaElaborazioneEventHandler(int MaxRecord);
        public event IniziaElaborazioneEventHandler IniziaElaborazione;

        public delegate void ContinuaElaborazioneEventHandler(string ExecuteRecord);
        public event ContinuaElaborazioneEventHandler ContinuaElaborazione;

        public delegate void ElaborazioneTerminataEventHandler();
        public event ElaborazioneTerminataEventHandler ElaborazioneTerminata;

        #endregion


        public Configurazioni.ConfigurazioniSoftware ConfigurazioniSoftware;

        private string _FieldElaborazione = string.Empty;
        public string FieldElaborazione
        {
            get
            {
                return _FieldElaborazione;
            }
            set
            {
                _FieldElaborazione = value;
            }
        }

        /// <summary>
        /// The grid's Splits, Caption, Columns and DataView shape the sheet layout; its DataSource
        /// must be a System.Data.DataView, because FormatText casts it to one to reach the
        /// underlying DataTable.
        /// </summary>
        private MyDataGrid _GridToExport;
        public MyDataGrid GridToExport
        {
            get
            {
                return _GridToExport;
            }
            set
            {
                _GridToExport = value;
            }
        }

        /// <summary>
        /// Created once per instance, so every sheet opened by NuovoFoglio belongs to this same
        /// workbook.
        /// </summary>
        private readonly IWorkbook Workbook = Factory.GetWorkbook();

        /// <summary>
        /// Sheet currently being written; NuovoFoglio replaces it and FormatText and FormattaFoglio
        /// work on it.
        /// </summary>
        private IWorksheet Worksheet = null;

        /// <summary>
        /// nWorksheets counts the sheets started so far and also serves as the one-based index of
        /// the current sheet; nRiga and nColonna are the zero-based cell cursor.
        /// </summary>
        private int nWorksheets = 0,
                    nRiga = 0,
                    nColonna = 0;

        private readonly StringCollection ColonneDaAdattare = new StringCollection();

        /// <summary>
        /// Row indexes that FormattaFoglio merges across the used columns; it does not empty this
        /// list, so the entries stay for later sheets.
        /// </summary>
        private readonly List<int> RigheGroupingHeader = new List<int>();

        private readonly FunzioniComuni.GestioneFiles FunzioniFiles = new GestioneFiles();

        /// <summary>
        /// Rows that hold photos; FormattaFoglio raises their height and then empties the list for
        /// the next sheet.
        /// </summary>
        private readonly List<int> FotoRowsList = new List<int>();

        private readonly FunzioniExcel ExcelFunctions = new FunzioniExcel();
        
        /// <summary>
        /// DimensioneImmagine is the minimum row height given to photo rows; ColImageWidth is the
        /// width set on the first column when the sheet has any photo rows.
        /// </summary>
        private int DimensioneImmagine = 250,
                    ColImageWidth = 0;

        /// <summary>
        /// Opens the next sheet and leaves the cursor on the first data row, after the optional
        /// caption row and the header row.
        /// </summary>
        private void NuovoFoglio()
        {
            // The sheet being left is formatted only now, because its widths and heights depend on
            // all the rows already written to it.
            if (nWorksheets > 0)
            {
                FormattaFoglio();
            }

            nWorksheets += 1;

            // Reuses the sheet at this position when the workbook already has one, otherwise adds
            // a new one.
            if (nWorksheets > Workbook.Worksheets.Count)
            {
                this.Worksheet = Workbook.Worksheets.Add();
            }
            else
            {
                this.Worksheet = Workbook.Worksheets[nWorksheets - 1];
            }

            //Vado ad impostare il nome del foglio come il numero progressivo per evitare che lo stesso nome sia usato due volte
            Worksheet.Name = nWorksheets.ToString();

            // With more than one split, row 0 is left empty and writing starts on row 1.
            if (GridToExport.Splits.Count > 1)
                nRiga = 1;
            else
                nRiga = 0;

            nColonna = 0;

            ColonneDaAdattare.Clear();

            IWorksheet oSheet = Worksheet;

            // An empty caption writes no caption row, and the headers then start on the current
            // row.
            if (GridToExport.Caption.Length > 0)
            {
                this.ExcelFunctions.FormatCell(oSheet.Cells[nRiga, nColonna], ExcelEnum.tFormat.Format_Text);
                oSheet.Cells[nRiga, nColonna].Value = GridToExport.Caption;
                this.ExcelFunctions.FormatCell(oSheet.Cells[nRiga, nColonna], ExcelEnum.tFormat.AlineamentoOrizzontale_Centrato);
                this.ExcelFunctions.FormatCell(oSheet.Cells[nRiga, nColonna], ExcelEnum.tFormat.Format_BordatoGrigio);
                this.ExcelFunctions.FormatCell(oSheet.Cells[nRiga, nColonna], ExcelEnum.tFormat.Font_Bold);

                // Range strings are one-based while Cells is zero-based, hence nRiga + 1; for
                // example, with 5 grid columns, nColonna 0 and nRiga 0 the merged range is
                // "A1:D1".
                oSheet.Range[this.ExcelFunctions.StringaColonna(nColonna) + (nRiga + 1).ToString() + ":" +
                             this.ExcelFunctions.StringaColonna(nColonna + this.GridToExport.Columns.Count - 2) + (nRiga + 1).ToString()].Merge();
                //-2 perchè quello corrente non c'è ancora e poi deve partire da 0

                nRiga += 1;
            }

            // In GroupBy view no header row is written and the row cursor does not move.
            if (GridToExport.DataView != DataViewEnum.GroupBy)
            {
                foreach (C1.Win.C1TrueDBGrid.C1DataColumn GridColumn in GridToExport.Columns)
                {
                    IntestaColonna(GridColumn);
                }

                nRiga += 1;
            }

            oSheet = null;
        }

        /// <summary>
        /// Writes the value of GridColumn at the current cursor cell and formats it by the DataType
        /// of the bound DataTable column; it does not move the cursor.
        /// </summary>
        private void FormatText(C1.Win.C1TrueDBGrid.C1DataColumn GridColumn)
        {
            DataTable tabella = ((System.Data.DataView)(this.GridToExport.DataSource)).Table;
            // Columns whose DataField is not in the table leave the cell untouched, with no
            // alignment either.
            if (tabella.Columns.Contains(GridColumn.DataField))
            {
                IWorksheet oSheet = Worksheet;

                if (tabella.Columns[GridColumn.DataField].DataType == typeof(System.String))
                {
                    // Multiline text gets its CRLF pairs turned into single "\n" characters,
                    // wrapping enabled, and its column listed for widening.
                    if (GridColumn.Value.ToString().Contains(Environment.NewLine))
                    {
                        // Text is cut to 32767 characters, the most one cell can hold, then
                        // trimmed before the line breaks are replaced.
                        if (GridColumn.Value.ToString().Length > 32767)
                            oSheet.Cells[nRiga, nColonna].Value = GridColumn.Value.ToString().Substring(0, 32767).Trim().Replace(Environment.NewLine, "\n");
                        else
                            oSheet.Cells[nRiga, nColonna].Value = GridColumn.Value.ToString().Replace(Environment.NewLine, "\n");

                        this.ExcelFunctions.FormatCell(oSheet.Cells[nRiga, nColonna], ExcelEnum.tFormat.ACapoAutomatico);

                        // The check keeps one token per column even when many rows in it need
                        // wrapping.
                        if (!ColonneDaAdattare.Contains("@" + nColonna.ToString() + "@"))
                        {
                            ColonneDaAdattare.Add("@" + nColonna.ToString() + "@");
                        }
                    }
                    else if (GridColumn.Value.ToString().Length > 100)
                    {
                        // Text longer than 100 characters is treated like multiline text: it
                        // wraps, and its column gets a fixed width in FormattaFoglio.
                        if (GridColumn.Value.ToString().Length > 32767)
                            oSheet.Cells[nRiga, nColonna].Value = GridColumn.Value.ToString().Substring(0, 32767).Trim().Replace(Environment.NewLine, "\n");
                        else
                            oSheet.Cells[nRiga, nColonna].Value = GridColumn.Value.ToString();

                        this.ExcelFunctions.FormatCell(oSheet.Cells[nRiga, nColonna], ExcelEnum.tFormat.ACapoAutomatico);

                        if (!ColonneDaAdattare.Contains("@" + nColonna.ToString() + "@"))
                        {
                            ColonneDaAdattare.Add("@" + nColonna.ToString() + "@");
                        }
                    }
                    else
                    {
                        // Short strings get the text number format before the value is set, so
                        // values that look numeric stay as typed.
                        this.ExcelFunctions.FormatCell(oSheet.Cells[nRiga, nColonna], ExcelEnum.tFormat.Format_Text);
                        oSheet.Cells[nRiga, nColonna].Value = GridColumn.Value;
                    }

                    this.ExcelFunctions.FormatCell(oSheet.Cells[nRiga, nColonna], ExcelEnum.tFormat.AlineamentoOrizzontale_Sinistra);
                }
                else if (tabella.Columns[GridColumn.DataField].DataType == typeof(System.Double) ||
                         tabella.Columns[GridColumn.DataField].DataType == typeof(System.Int32))
                {
                    //Mi serve fare questa verifica altrimenti nel caso di colonna numerica null va in eccezione
                    if (GridColumn.Value != System.DBNull.Value)
                    {
                        if (GridColumn.ValueItems.Translate)
                        {
                            //vado ad esportare il testo, non il valore perchè c'è un dizionario che traduce
                            //il valore in testo e quindi scrivo quello perchè mi da più informazioni
                            oSheet.Cells[nRiga, nColonna].Value = GridColumn.Text;
                        }
                        else
                        {
                            oSheet.Cells[nRiga, nColonna].Value = GridColumn.Value;
                        }
                    }

                    this.ExcelFunctions.FormatCell(oSheet.Cells[nRiga, nColonna], ExcelEnum.tFormat.AlineamentoOrizzontale_Destra);
                }
                else if (tabella.Columns[GridColumn.DataField].DataType == typeof(System.DateTime))
                {
                    // Dates are written as text with the "d" short date pattern of the current
                    // culture, and the time part is dropped.
                    this.ExcelFunctions.FormatCell(oSheet.Cells[nRiga, nColonna], ExcelEnum.tFormat.Format_Text);

                    //Mi serve fare questa verifica altrimenti da errore nel caso di colonna null
                    if (GridColumn.Value != System.DBNull.Value)
                    {
                        if (GridColumn.ValueItems.Translate)
                        {
                            //vado ad esportare il testo, non il valore perchè c'è un dizionario che traduce
                            //il valore in testo e quindi scrivo quello perchè mi da più informazioni
                            oSheet.Cells[nRiga, nColonna].Value = GridColumn.Text;
                        }
                        else
                        {
                            oSheet.Cells[nRiga, nColonna].Value = Convert.ToDateTime(GridColumn.Value.ToString()).Date.ToString("d");
                        }
                    }

                    this.ExcelFunctions.FormatCell(oSheet.Cells[nRiga, nColonna], ExcelEnum.tFormat.AlineamentoOrizzontale_Destra);
                }
                else if (tabella.Columns[GridColumn.DataField].DataType == typeof(System.Boolean))
                {
                    // Null and false both become "-", and true becomes "X", so the column never
                    // holds a boolean value.
                    if (GridColumn.Value == System.DBNull.Value || Conversions.ToBoolean(GridColumn.Value) == false)
                    {
                        oSheet.Cells[nRiga, nColonna].Value = "-";
                    }
                    else
                    {
                        oSheet.Cells[nRiga, nColonna].Value = "X";
                    }

                    this.ExcelFunctions.FormatCell(oSheet.Cells[nRiga, nColonna], ExcelEnum.tFormat.AlineamentoOrizzontale_Centrato);
                }

                // Vertical centering is applied for every mapped column, even when its type
                // matched none of the branches above and no value was written.
                this.ExcelFunctions.FormatCell(oSheet.Cells[nRiga, nColonna], ExcelEnum.tFormat.AlineamentoVerticale_Centrato);

                oSheet = null;
            }
        }

        /// <summary>
        /// Finishes the current sheet: merges grouping header rows, sizes columns and rows, and
        /// applies the photo row layout.
        /// </summary>
        private void FormattaFoglio()
        {
            IWorksheet oSheet = Worksheet;

            // unisco le celle dei grouping header
            foreach (int i in RigheGroupingHeader)
            {
                // Each listed row is merged from column 0 to the last used column.
                oSheet.Cells[i, 0, i, oSheet.UsedRange.Columns.Count - 1].MergeCells = true;
            }

            // Autofit della dimensione delle Colonne
            oSheet.UsedRange.Columns.AutoFit();

            if (ColonneDaAdattare.Count > 0)
            {
                // The width set does not depend on nRow, so each pass gives the same listed
                // columns a width of 80.
                for (int nRow = 1; nRow <= nRiga; nRow++)
                {
                    foreach (string strColumn in ColonneDaAdattare)
                    {
                        int nCol = int.Parse(strColumn.Substring(1, strColumn.Length - 2));
                        oSheet.Cells[0, nCol].EntireColumn.ColumnWidth = 80;
                    }
                }

                // Autofit della dimensione delle Righe
                oSheet.UsedRange.Rows.AutoFit();
            }

            // formattazione delle colonne contenenti foto (sul foglio formattato)
            foreach (int i in FotoRowsList)
            {
                // Rows are only raised to DimensioneImmagine, never lowered, so a taller
                // autofitted row keeps its height.
                if (oSheet.Range[i, 0].Rows.RowHeight < DimensioneImmagine)
                    oSheet.Range[i, 0].Rows.RowHeight = DimensioneImmagine;
            }

            // The first column gets ColImageWidth only if the sheet has at least one photo row.
            if (FotoRowsList.Count > 0)
                oSheet.Cells[0, 0].ColumnWidth = ColImageWidth;

            FotoRowsList.Clear();

            oSheet = null;
        }
    }
}
