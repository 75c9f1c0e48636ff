// Stand-in for SpreadsheetGear.Windows.Forms (spreadsheet controls, not served): WorkbookView holds the workbook
// the export shows, WorkbookDesigner is a window that shows each worksheet in a grid and saves the workbook (.xlsx).
using System;
using System.Threading;
using System.Windows.Forms;

namespace SpreadsheetGear.Windows.Forms
{
    public class WorkbookView : Control
    {
        public IWorkbook ActiveWorkbook { get; set; }

        public IWorkbookSet ActiveWorkbookSet => ActiveWorkbook?.WorkbookSet;

        public void GetLock()
        {
            Monitor.Enter(ActiveWorkbookSet);
        }

        public void ReleaseLock()
        {
            Monitor.Exit(ActiveWorkbookSet);
        }
    }

    /// <summary>
    /// Each sheet is shown only as read-only formatted text in a grid, and Save As writes only the
    /// first workbook of the set, while SpreadsheetGear's WorkbookDesigner is an editable
    /// spreadsheet window.
    /// </summary>
    public class WorkbookDesigner : Form
    {
        private readonly WorkbookSet workbookSet;
        private readonly TabControl tabs = new TabControl { Dock = DockStyle.Fill };

        public WorkbookDesigner(IWorkbookSet workbookSet)
        {
            this.workbookSet = (WorkbookSet)workbookSet;
            Text = "Workbook";
            Width = 800;
            Height = 600;

            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem file = new ToolStripMenuItem("File");
            file.DropDownItems.Add("Save As...", null, (s, e) => SaveAs());
            file.DropDownItems.Add("Close", null, (s, e) => Close());
            menu.Items.Add(file);
            Controls.Add(tabs);
            Controls.Add(menu);
            MainMenuStrip = menu;

            foreach (Workbook workbook in this.workbookSet.Workbooks)
                for (int i = 0; i < workbook.Worksheets.Count; i++)
                    tabs.TabPages.Add(SheetPage(workbook.Worksheets[i]));
        }

        private static TabPage SheetPage(IWorksheet sheet)
        {
            TabPage page = new TabPage(sheet.Name);
            DataGridView grid = new DataGridView
            {
                Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, RowHeadersWidth = 50
            };
            ClosedXML.Excel.IXLWorksheet xl = ((Worksheet)sheet).Xl;
            int columns = xl.LastColumnUsed()?.ColumnNumber() ?? 0, rows = xl.LastRowUsed()?.RowNumber() ?? 0;
            for (int c = 1; c <= columns; c++)
                grid.Columns.Add("C" + c, ClosedXML.Excel.XLHelper.GetColumnLetterFromNumber(c));
            for (int r = 0; r < rows; r++)
            {
                object[] values = new object[columns];
                for (int c = 0; c < columns; c++)
                    values[c] = sheet.Cells[r, c].Text;
                grid.Rows.Add(values);
                grid.Rows[r].HeaderCell.Value = (r + 1).ToString();
            }
            page.Controls.Add(grid);
            return page;
        }

        private void SaveAs()
        {
            using (SaveFileDialog dialog = new SaveFileDialog { Filter = "Excel (*.xlsx)|*.xlsx", DefaultExt = "xlsx" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    workbookSet.Workbooks[0].SaveAs(dialog.FileName);
            }
        }
    }
}
