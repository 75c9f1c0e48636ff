using System;
using System.Data;
using SpreadsheetGear;

using C1.Win.C1TrueDBGrid;

namespace Excel
{
    public partial class ExportToExcel
    {
        //Righe di un foglio: oltre si continua su un foglio nuovo
        private const int MaxRigheFoglio = 1048576;

        /// <summary>
        /// Esporta le righe di GridToExport (intestazione e una riga per record) in una cartella di lavoro e la mostra.
        /// ContinuaElaborazione riceve per ogni riga il valore del campo FieldElaborazione (vuoto se non indicato).
        /// </summary>
        public void Run()
        {
            DataView righe = (DataView)GridToExport.DataSource;

            IniziaElaborazione?.Invoke(righe.Count);

            NuovoFoglio();

            for (int i = 0; i < righe.Count; i++)
            {
                if (nRiga >= MaxRigheFoglio)
                    NuovoFoglio();

                GridToExport.Row = i;
                nColonna = 0;
                foreach (C1DataColumn GridColumn in GridToExport.Columns)
                {
                    FormatText(GridColumn);
                    nColonna += 1;
                }
                nRiga += 1;

                ContinuaElaborazione?.Invoke(FieldElaborazione.Length > 0 ? Convert.ToString(righe[i][FieldElaborazione]) : string.Empty);
            }

            FormattaFoglio();

            IWorkbook objWorkbook = Workbook;
            ExcelFunctions.ShowWorkbook(ref objWorkbook, ConfigurazioniSoftware);

            ElaborazioneTerminata?.Invoke();
        }

        private void IntestaColonna(C1DataColumn GridColumn)
        {
            IRange objCella = Worksheet.Cells[nRiga, nColonna];

            this.ExcelFunctions.FormatCell(objCella, ExcelEnum.tFormat.Format_Text);
            objCella.Value = GridColumn.Caption.Replace(Environment.NewLine, "\n");

            if (GridColumn.Caption.Contains(Environment.NewLine))
            {
                this.ExcelFunctions.FormatCell(objCella, ExcelEnum.tFormat.ACapoAutomatico);

                if (!ColonneDaAdattare.Contains("@" + nColonna.ToString() + "@"))
                {
                    ColonneDaAdattare.Add("@" + nColonna.ToString() + "@");
                }
            }

            this.ExcelFunctions.FormatCell(objCella, ExcelEnum.tFormat.AlineamentoOrizzontale_Centrato);
            this.ExcelFunctions.FormatCell(objCella, ExcelEnum.tFormat.Format_BordatoGrigio);
            this.ExcelFunctions.FormatCell(objCella, ExcelEnum.tFormat.Font_Bold);

            nColonna += 1;
        }
    }
}
