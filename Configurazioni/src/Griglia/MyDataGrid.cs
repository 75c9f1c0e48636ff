/*
 * The My* column classes carry layout settings: width, visibility, lock, button and alignment.
 * When one of them is added, OnColumnAdded copies those settings onto the display column and
 * widens the grid by the column's width. MaxRow sets the height so that exactly that many rows
 * fit. SetDataBinding first replaces captions with language texts, taken from the form's
 * ConfigurazioniSoftware property. A click on a MyDataGridDeleteRowColumn button deletes the bound
 * row.
 */
using System;
using System.Windows.Forms;
using C1.Win.C1TrueDBGrid;

namespace Configurazioni
{
    /// <summary>A data column of MyDataGrid: its caption (DescrizioniInLingua[IndiceDescrizione]), width, alignment, and whether it is shown, locked or a button.</summary>
    public class MyDataGridTextColumn : C1DataColumn
    {
        public enum valAllineamento
        {
            Sinistra,
            Centro,
            Destra
        }

        public int IndiceDescrizione { get; set; }
        public bool Visibile { get; set; } = true;
        public valAllineamento Allineamento { get; set; }
        public bool Locked { get; set; }
        /// <summary>
        /// Default width for every column kind, added to the grid's width when the column is
        /// visible.
        /// </summary>
        public int Width { get; set; } = 100;
        public bool ButtonStyle { get; set; }
    }

    public class MyDataGridNumericColumn : MyDataGridTextColumn
    {
        public MyDataGridNumericColumn()
        {
            // Numbers are right aligned, which OnColumnAdded maps to AlignHorzEnum.Far.
            Allineamento = valAllineamento.Destra;
        }
    }

    /// <summary>A column of true/false values, shown as check boxes.</summary>
    public class MyDataGridCheckBoxColumn : MyDataGridTextColumn
    {
        public MyDataGridCheckBoxColumn()
        {
            // Check boxes are centred.
            Allineamento = valAllineamento.Centro;
        }
    }

    /// <summary>A button column that deletes its row when the grid allows deleting.</summary>
    public class MyDataGridDeleteRowColumn : MyDataGridTextColumn
    {
        public MyDataGridDeleteRowColumn()
        {
            // Makes the cell a button that triggers EliminaRiga, and locks it so its text cannot
            // be edited.
            ButtonStyle = true;
            Locked = true;
        }
    }

    /// <summary>The dialogs' data grid, placed like the other My* controls; MaxRow rows are shown.</summary>
    public class MyDataGrid : C1TrueDBGrid, IMyObject
    {
        private short _MaxRow = 10;

        public MyDataGrid()
        {
            ButtonClick += EliminaRiga;
            AllowUserToResizeRows = false;
            MaxRow = _MaxRow;
            // The starting width covers only the vertical scroll bar plus 3 pixels. Each visible
            // column then adds its own width.
            Width = 3 + SystemInformation.VerticalScrollBarWidth;
        }

        public int PosizioneRiga { get; set; }
        public int PosizioneColonna { get; set; }
        public int IndiceDescrizione { get; set; }

        public short MaxRow
        {
            get { return _MaxRow; }
            set
            {
                _MaxRow = value;
                // Header plus rows plus a 3-pixel margin: with a 20-pixel header, 22-pixel rows
                // and MaxRow 10, the height is 20 + 220 + 3 = 243.
                Height = ColumnHeadersHeight + value * RowTemplate.Height + 3;
            }
        }

        protected override void OnColumnAdded(C1DataColumn column, C1DisplayColumn display)
        {
            // Columns of other types keep the grid's defaults and do not widen it.
            if (!(column is MyDataGridTextColumn my))
                return;
            display.Width = my.Width;
            display.Visible = my.Visibile;
            display.Locked = my.Locked;
            display.Button = my.ButtonStyle;
            display.Style.HorizontalAlignment = my.Allineamento == MyDataGridTextColumn.valAllineamento.Centro ? AlignHorzEnum.Center
                : my.Allineamento == MyDataGridTextColumn.valAllineamento.Destra ? AlignHorzEnum.Far : AlignHorzEnum.Near;
            // Hidden columns take no room, so the grid widens only for visible ones.
            if (my.Visibile)
                Width += my.Width;
        }

        /// <summary>Binds the data, with the captions of the columns in the language of the dialog's ConfigurazioniSoftware.</summary>
        public new void SetDataBinding(object dataSource, string dataMember, bool holdFields)
        {
            Form form = FindForm();
            // Found by reflection, as a public property named ConfigurazioniSoftware on the form.
            // Without a form or such a property this is null, and the captions are left unchanged.
            var configurazioni = form?.GetType().GetProperty("ConfigurazioniSoftware")?.GetValue(form) as ConfigurazioniSoftware;
            foreach (C1DataColumn column in Columns)
            {
                // An IndiceDescrizione of 0 keeps the caption already set.
                if (configurazioni != null && column is MyDataGridTextColumn my && my.IndiceDescrizione > 0)
                    column.Caption = configurazioni.DescrizioniInLingua[my.IndiceDescrizione];
            }
            // Captions are set before binding, so the bound grid shows them.
            base.SetDataBinding(dataSource, dataMember, holdFields);
        }

        private void EliminaRiga(object sender, ColEventArgs e)
        {
            // Deletes only when the click is on a delete column, the grid allows deleting, and the
            // current row is bound to a DataRowView. Delete marks the row in its DataTable.
            if (Columns[e.ColIndex] is MyDataGridDeleteRowColumn && AllowDelete && CurrentRow?.DataBoundItem is System.Data.DataRowView riga)
                riga.Delete();
        }
    }
}
