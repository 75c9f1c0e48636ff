/*
 * Checks the grid-to-spreadsheet export end to end, and the formatting helpers behind it. The main
 * test binds a five-column DataTable to a grid on a shown form and runs ExportToExcel, recording
 * its start, per-row and end events. It then reads the non-public Workbook field by reflection and
 * checks the first worksheet cell by cell. The other two tests call FunzioniExcel directly on a
 * fresh SpreadsheetGear workbook. Parallel runs are switched off for the assembly because these
 * tests open forms and count them in the process-wide Application.OpenForms.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using C1.Win.C1TrueDBGrid;
using Configurazioni;
using Excel;
using SpreadsheetGear;
using SpreadsheetGear.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Export.Tests
{
    public class ExportToExcelTests
    {
        /// <summary>
        /// Makes a new folder under the system temp path, named with a GUID in "N" form (32 hex
        /// digits, no hyphens), so no two runs share it. The caller deletes it, and the Word tests
        /// reuse this helper.
        /// </summary>
        internal static string CartellaTemporanea()
        {
            string cartella = Path.Combine(Path.GetTempPath(), "export-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(cartella);
            return cartella;
        }

        [Fact]
        public void Run_ExportsBoundGridToWorkbookAndShowsIt()
        {
            var tabella = new DataTable();
            tabella.Columns.Add("Testo", typeof(string));
            tabella.Columns.Add("Tipo", typeof(int));
            tabella.Columns.Add("Importo", typeof(double));
            tabella.Columns.Add("Data", typeof(DateTime));
            tabella.Columns.Add("Attivo", typeof(bool));
            // The three rows cover an ordinary case, a 150-character text with empty number and
            // date, and a two-line text with empty type and flag, so every column except Testo
            // meets DBNull at least once.
            string lungo = new string('x', 150), righe = "prima" + Environment.NewLine + "seconda";
            tabella.Rows.Add("breve", 1, 2.5, new DateTime(2026, 3, 4), true);
            tabella.Rows.Add(lungo, 2, DBNull.Value, DBNull.Value, false);
            tabella.Rows.Add(righe, DBNull.Value, 7d, DBNull.Value, DBNull.Value);

            var griglia = new MyDataGrid { Caption = "Elenco" };
            griglia.Columns.Add(new MyDataGridTextColumn { DataField = "Testo", Caption = "Testo" });
            var tipo = new MyDataGridNumericColumn { DataField = "Tipo", Caption = "Tipo" };
            // With Translate on, the export is expected to write the DisplayValue of the matching
            // Value, so 1 appears in the sheet as Uno.
            tipo.ValueItems.Translate = true;
            tipo.ValueItems.Values.Add(new ValueItem { Value = 1, DisplayValue = "Uno" });
            tipo.ValueItems.Values.Add(new ValueItem { Value = 2, DisplayValue = "Due" });
            griglia.Columns.Add(tipo);
            griglia.Columns.Add(new MyDataGridNumericColumn { DataField = "Importo", Caption = "Importo" });
            griglia.Columns.Add(new MyDataGridTextColumn { DataField = "Data", Caption = "Data" });
            griglia.Columns.Add(new MyDataGridCheckBoxColumn { DataField = "Attivo", Caption = "Attivo" });
            var finestra = new Form();
            finestra.Controls.Add(griglia);
            griglia.SetDataBinding(tabella.DefaultView, string.Empty, true);
            finestra.Show();

            var eventi = new List<string>();
            // FieldElaborazione names the field whose value is passed with each
            // ContinuaElaborazione event, as the Testo values in the expected list below show.
            var export = new ExportToExcel
            {
                ConfigurazioniSoftware = new ConfigurazioniSoftware(CartellaTemporanea()),
                GridToExport = griglia,
                FieldElaborazione = "Testo"
            };
            export.IniziaElaborazione += n => eventi.Add("inizia " + n);
            export.ContinuaElaborazione += r => eventi.Add(r);
            export.ElaborazioneTerminata += () => eventi.Add("fine");
            try
            {
                export.Run();

                // The start event carries the row count, 3, followed by one event per row in grid
                // order and then the end event.
                Assert.Equal(new[] { "inizia 3", "breve", lungo, righe, "fine" }, eventi);
                Assert.Single(Application.OpenForms.OfType<WorkbookDesigner>());

                // Workbook is a non-public instance field looked up by name, so renaming it breaks
                // this line at run time rather than at compile time.
                var workbook = (IWorkbook)typeof(ExportToExcel).GetField("Workbook", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(export);
                IRange celle = workbook.Worksheets[0].Cells;
                // Row 0 holds the grid caption in merged cells, row 1 the column captions in bold,
                // and data starts at row 2, so grid row i lands on sheet row i + 2.
                Assert.Equal("Elenco", celle[0, 0].Value);
                Assert.True(celle[0, 0].MergeCells);
                Assert.Equal(new object[] { "Testo", "Tipo", "Importo", "Data", "Attivo" }, Enumerable.Range(0, 5).Select(c => celle[1, c].Value));
                Assert.True(celle[1, 2].Font.Bold);

                // testo: breve come testo a sinistra, lungo e su più righe a capo, colonna allargata
                Assert.Equal("@", celle[2, 0].NumberFormat);
                Assert.Equal(HAlign.Left, celle[2, 0].HorizontalAlignment);
                Assert.True(celle[3, 0].WrapText);
                // Environment.NewLine in the source text is expected as a bare line feed in the
                // cell.
                Assert.Equal("prima\nseconda", celle[4, 0].Value);
                Assert.Equal(80, celle[0, 0].ColumnWidth);
                // numeri: tradotti o valore, a destra; vuoto resta vuoto
                Assert.Equal("Uno", celle[2, 1].Value);
                // DBNull in a numeric column gives an empty cell, not zero.
                Assert.Null(celle[4, 1].Value);
                Assert.Equal(2.5, celle[2, 2].Value);
                Assert.Null(celle[3, 2].Value);
                Assert.Equal(HAlign.Right, celle[3, 2].HorizontalAlignment);
                // date come testo
                Assert.Equal(new DateTime(2026, 3, 4).ToString("d"), celle[2, 3].Value);
                Assert.Equal("@", celle[2, 3].NumberFormat);
                // booleani X / -, centrati
                Assert.Equal(new object[] { "X", "-", "-" }, Enumerable.Range(2, 3).Select(r => celle[r, 4].Value));
                Assert.Equal(HAlign.Center, celle[2, 4].HorizontalAlignment);
                Assert.Equal(VAlign.Center, celle[2, 4].VerticalAlignment);
            }
            finally
            {
                // ToList takes a snapshot first, because closing a form removes it from
                // Application.OpenForms while that collection is being enumerated.
                foreach (Form f in Application.OpenForms.OfType<WorkbookDesigner>().ToList())
                    f.Close();
                finestra.Close();
                Directory.Delete(export.ConfigurazioniSoftware.CartellaDati, true);
            }
        }

        /// <summary>
        /// Each FormatCell call applies one format group and leaves earlier groups in place, so the
        /// cell in row 3 ends up with five of them at once.
        /// </summary>
        [Fact]
        public void FormatCell_AppliesEachFormatGroup()
        {
            IRange celle = Factory.GetWorkbook().Worksheets[0].Cells;
            var funzioni = new FunzioniExcel();

            funzioni.FormatCell(celle[0, 0], ExcelEnum.tFormat.Format_BordatoGrigio);
            Assert.Equal((SpreadsheetGear.Drawing.Color)System.Drawing.Color.LightGray, celle[0, 0].Interior.Color);
            Assert.Equal(Pattern.Solid, celle[0, 0].Interior.Pattern);
            foreach (BordersIndex lato in new[] { BordersIndex.EdgeLeft, BordersIndex.EdgeTop, BordersIndex.EdgeBottom, BordersIndex.EdgeRight })
                Assert.Equal(LineStyle.Continous, celle[0, 0].Borders[lato].LineStyle);

            // ColoreBordi is an ARGB integer kept on the FunzioniExcel instance and used by later
            // border formats, here the light dotted one.
            funzioni.ColoreBordi = System.Drawing.Color.Blue.ToArgb();
            funzioni.FormatCell(celle[1, 0], ExcelEnum.tFormat.Format_BordatoLeggero);
            Assert.Equal(BorderWeight.Hair, celle[1, 0].Borders[BordersIndex.EdgeLeft].Weight);
            Assert.Equal(LineStyle.Dot, celle[1, 0].Borders[BordersIndex.EdgeRight].LineStyle);
            Assert.Equal(System.Drawing.Color.Blue.ToArgb(), celle[1, 0].Borders[BordersIndex.EdgeTop].Color.ToArgb());

            funzioni.FormatCell(celle[2, 0], ExcelEnum.tFormat.Linea_Alto_Spessa);
            funzioni.FormatCell(celle[2, 0], ExcelEnum.tFormat.Linea_Sinistra);
            Assert.Equal(BorderWeight.Thick, celle[2, 0].Borders[BordersIndex.EdgeTop].Weight);
            Assert.Equal(BorderWeight.Thin, celle[2, 0].Borders[BordersIndex.EdgeLeft].Weight);
            // Each line format sets only its own edge: after the top and left lines, the bottom
            // border still has no style.
            Assert.Equal(LineStyle.None, celle[2, 0].Borders[BordersIndex.EdgeBottom].LineStyle);

            funzioni.FormatCell(celle[3, 0], ExcelEnum.tFormat.Color_Rosso);
            funzioni.FormatCell(celle[3, 0], ExcelEnum.tFormat.Font_Bold);
            funzioni.FormatCell(celle[3, 0], ExcelEnum.tFormat.AlineamentoOrizzontale_Destra);
            funzioni.FormatCell(celle[3, 0], ExcelEnum.tFormat.ACapoAutomatico);
            funzioni.FormatCell(celle[3, 0], ExcelEnum.tFormat.Format_Text);
            Assert.Equal((SpreadsheetGear.Drawing.Color)System.Drawing.Color.Red, celle[3, 0].Font.Color);
            Assert.True(celle[3, 0].Font.Bold);
            Assert.Equal(HAlign.Right, celle[3, 0].HorizontalAlignment);
            Assert.True(celle[3, 0].WrapText);
            Assert.Equal("@", celle[3, 0].NumberFormat);
        }

        [Fact]
        public void StringaColonna_NamesColumnsPastZ()
        {
            var funzioni = new FunzioniExcel();
            // StringaColonna maps a zero-based index to letters: 25 is Z, 26 starts AA, 51 is AZ,
            // and 701 is ZZ, the last two-letter name, since 26 single letters plus 26 × 26 pairs
            // make 702 names.
            Assert.Equal(new[] { "A", "Z", "AA", "AZ", "BA", "ZZ" }, new[] { 0, 25, 26, 51, 52, 701 }.Select(funzioni.StringaColonna));
        }
    }
}
