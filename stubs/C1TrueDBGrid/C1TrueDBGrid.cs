// Stand-in for the data grid library C1.Win.C1TrueDBGrid (not served), built on WinForms' DataGridView:
// data columns with their display columns in one split, value items (combo lists and translated
// display values), button columns and their ButtonClick, data binding and the current row/column.
// Only the members the project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace C1.Win.C1TrueDBGrid
{
    public enum PresentationEnum
    {
        Normal,
        ComboBox
    }

    public enum DataViewEnum
    {
        Normal,
        GroupBy
    }

    public enum AlignHorzEnum
    {
        General,
        Near,
        Center,
        Far
    }

    public class ValueItem
    {
        public object Value { get; set; }
        public object DisplayValue { get; set; }
    }

    public class ValueItemCollection : List<ValueItem>
    {
    }

    public class ValueItems
    {
        public ValueItemCollection Values { get; } = new ValueItemCollection();
        public PresentationEnum Presentation { get; set; }
        public bool Translate { get; set; }

        internal ValueItem Find(object value)
        {
            string key = Convert.ToString(value);
            return Values.Find(v => Convert.ToString(v.Value) == key);
        }
    }

    public class C1DataColumn
    {
        internal C1TrueDBGrid Grid;

        public string DataField { get; set; } = string.Empty;
        public string Caption { get; set; } = string.Empty;
        public string NumberFormat { get; set; } = string.Empty;
        public ValueItems ValueItems { get; } = new ValueItems();

        /// <summary>The value of this column in the current row of the grid.</summary>
        public object Value
        {
            get { return Grid == null ? DBNull.Value : Grid.GetValue(this); }
            set { Grid?.SetValue(this, value); }
        }

        /// <summary>The value of the current row as shown: translated through the value items, formatted.</summary>
        public string Text
        {
            get
            {
                object value = Value;
                if (ValueItems.Translate)
                {
                    ValueItem item = ValueItems.Find(value);
                    if (item != null) return Convert.ToString(item.DisplayValue);
                }
                if (value is IFormattable f && NumberFormat.Length > 0) return f.ToString(C1TrueDBGrid.NetFormat(NumberFormat), null);
                return Convert.ToString(value);
            }
        }
    }

    public class C1DataColumnCollection : IEnumerable
    {
        private readonly C1TrueDBGrid grid;
        private readonly List<C1DataColumn> list = new List<C1DataColumn>();

        internal C1DataColumnCollection(C1TrueDBGrid grid)
        {
            this.grid = grid;
        }

        public int Count => list.Count;
        public C1DataColumn this[int index] => list[index];
        public C1DataColumn this[string dataField] => list.Find(c => c.DataField == dataField);

        public int Add(C1DataColumn column)
        {
            column.Grid = grid;
            list.Add(column);
            var display = new C1DisplayColumn(column);
            grid.Splits[0].DisplayColumns.Add(display);
            grid.OnColumnAdded(column, display);
            return list.Count - 1;
        }

        public int IndexOf(C1DataColumn column) => list.IndexOf(column);
        public IEnumerator GetEnumerator() => list.GetEnumerator();
    }

    public class Style
    {
        public Image ForegroundImage { get; set; }
        public AlignHorzEnum HorizontalAlignment { get; set; }
    }

    public class C1DisplayColumn
    {
        internal C1DisplayColumn(C1DataColumn column)
        {
            DataColumn = column;
        }

        public C1DataColumn DataColumn { get; }
        public int Width { get; set; } = 100;
        public bool Visible { get; set; } = true;
        public bool Locked { get; set; }
        public bool Button { get; set; }
        public bool ButtonAlways { get; set; }
        public Style Style { get; } = new Style();
    }

    public class C1DisplayColumnCollection : List<C1DisplayColumn>
    {
        public C1DisplayColumn this[C1DataColumn column] => Find(d => d.DataColumn == column);
    }

    public class Split
    {
        public C1DisplayColumnCollection DisplayColumns { get; } = new C1DisplayColumnCollection();
    }

    public class SplitCollection : List<Split>
    {
    }

    public class ColEventArgs : EventArgs
    {
        public ColEventArgs(int colIndex)
        {
            ColIndex = colIndex;
        }

        public int ColIndex { get; }
    }

    public delegate void ColEventHandler(object sender, ColEventArgs e);

    /// <summary>
    /// This stub derives from WinForms' DataGridView, so inherited DataGridView members are
    /// callable here, unlike on the library's grid, which is its own control.
    /// </summary>
    public class C1TrueDBGrid : DataGridView
    {
        public C1TrueDBGrid()
        {
            Splits.Add(new Split());
            Columns = new C1DataColumnCollection(this);
            AutoGenerateColumns = false;
            RowHeadersVisible = false;
            SelectionMode = DataGridViewSelectionMode.CellSelect;
            MultiSelect = false;
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
        }

        public new C1DataColumnCollection Columns { get; }
        /// <summary>
        /// The stub creates a single split and every display column goes to Splits[0]; the library
        /// lets a grid be divided into several splits, each with its own display columns.
        /// </summary>
        public SplitCollection Splits { get; } = new SplitCollection();
        /// <summary>
        /// The caption is only stored in this stub and never drawn, whereas the library shows it in
        /// a caption bar above the grid.
        /// </summary>
        public string Caption { get; set; } = string.Empty;
        /// <summary>
        /// Setting GroupBy has no effect in this stub; in the library it shows a grouping area for
        /// grouping rows by column.
        /// </summary>
        public DataViewEnum DataView { get; set; }
        public event ColEventHandler ButtonClick;

        /// <summary>
        /// A blank row stays at the end of the data to be filled in (kept in the data itself, as Mono's
        /// DataGridView does not add the rows typed in its new row to a bound list reliably).
        /// </summary>
        public bool AllowAddNew { get; set; }

        private IBindingList bound;

        public bool AllowDelete
        {
            get { return AllowUserToDeleteRows; }
            set { AllowUserToDeleteRows = value; }
        }

        /// <summary>Index of the current column.</summary>
        public int Col
        {
            get { return CurrentCell == null ? 0 : CurrentCell.ColumnIndex; }
            set { if (CurrentCell != null) CurrentCell = this[value, CurrentCell.RowIndex]; }
        }

        /// <summary>Index of the current row.</summary>
        public int Row
        {
            get { return CurrentCell == null ? 0 : CurrentCell.RowIndex; }
            set
            {
                DataGridViewColumn column = Col < ColumnCount && base.Columns[Col].Visible ? base.Columns[Col] : base.Columns.GetFirstColumn(DataGridViewElementStates.Visible);
                if (value < RowCount && column != null) CurrentCell = this[column.Index, value];
            }
        }

        /// <summary>Called for each column added, with its display column in the first split.</summary>
        protected internal virtual void OnColumnAdded(C1DataColumn column, C1DisplayColumn display)
        {
        }

        internal static string NetFormat(string numberFormat)
        {
            switch (numberFormat)
            {
                case "Short Date": return "d";
                case "Long Date": return "D";
                case "General Date": return "g";
                case "Short Time": return "t";
                default: return numberFormat;
            }
        }

        /// <summary>
        /// holdFields is ignored: the view columns are always built from the declared Columns, and
        /// with none declared no column shows, since AutoGenerateColumns is off. In the library,
        /// holdFields false instead makes the grid build its columns from the data source fields.
        /// </summary>
        public void SetDataBinding(object dataSource, string dataMember, bool holdFields)
        {
            DataSource = null;
            base.Columns.Clear();
            object list = dataSource is IListSource source ? source.GetList() : dataSource;
            PropertyDescriptorCollection fields = (list as ITypedList)?.GetItemProperties(null) ?? new PropertyDescriptorCollection(null);
            for (int i = 0; i < Columns.Count; i++)
            {
                C1DataColumn column = Columns[i];
                C1DisplayColumn display = Splits[0].DisplayColumns[column];
                PropertyDescriptor field = column.DataField.Length > 0 ? fields.Find(column.DataField, false) : null;
                DataGridViewColumn view;
                if (column.ValueItems.Presentation == PresentationEnum.ComboBox)
                {
                    // the list shows the display values; OnCellFormatting and OnCellParsing translate them
                    var combo = new DataGridViewComboBoxColumn { DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing };
                    foreach (ValueItem item in column.ValueItems.Values)
                        combo.Items.Add(Convert.ToString(item.DisplayValue));
                    view = combo;
                }
                else if (display.Button || display.ButtonAlways)
                {
                    view = new DataGridViewButtonColumn();
                }
                else if (field != null && field.PropertyType == typeof(bool))
                {
                    view = new DataGridViewCheckBoxColumn();
                }
                else
                {
                    view = new DataGridViewTextBoxColumn();
                }
                view.DataPropertyName = field == null ? string.Empty : field.Name;
                view.HeaderText = column.Caption;
                view.Width = display.Width;
                view.Visible = display.Visible;
                view.ReadOnly = display.Locked;
                view.DefaultCellStyle.Format = NetFormat(column.NumberFormat);
                // General is mapped to left alignment for every value here, while the library's
                // General aligns text left and numbers right.
                view.DefaultCellStyle.Alignment = display.Style.HorizontalAlignment == AlignHorzEnum.Center ? DataGridViewContentAlignment.MiddleCenter
                    : display.Style.HorizontalAlignment == AlignHorzEnum.Far ? DataGridViewContentAlignment.MiddleRight : DataGridViewContentAlignment.MiddleLeft;
                view.SortMode = DataGridViewColumnSortMode.NotSortable;
                base.Columns.Add(view);
            }
            if (bound != null)
                bound.ListChanged -= RigaVuota;
            bound = AllowAddNew ? list as IBindingList : null;
            if (bound != null)
            {
                RigaVuota(bound, new ListChangedEventArgs(ListChangedType.Reset, -1));
                bound.ListChanged += RigaVuota;
            }
            DataMember = dataMember;
            DataSource = dataSource;
        }

        private void RigaVuota(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType != ListChangedType.ItemChanged && e.ListChangedType != ListChangedType.Reset && e.ListChangedType != ListChangedType.ItemDeleted)
                return;
            if (bound.Count > 0 && bound[bound.Count - 1] is DataRowView last && Array.TrueForAll(last.Row.ItemArray, v => v == DBNull.Value))
                return;
            bound.ListChanged -= RigaVuota;
            ((IEditableObject)bound.AddNew()).EndEdit();
            bound.ListChanged += RigaVuota;
            // Mono's DataGridView shows a row added to its list twice until it reads the list again
            if (DataSource != null && IsHandleCreated)
                BeginInvoke((Action)(() => ((CurrencyManager)BindingContext[DataSource, DataMember]).Refresh()));
        }

        public void MoveFirst()
        {
            Row = 0;
        }

        /// <summary>Writes the edits of the current row to the data source.</summary>
        public void UpdateData()
        {
            EndEdit();
            if (DataSource != null) BindingContext[DataSource, DataMember].EndCurrentEdit();
        }

        internal object GetValue(C1DataColumn column)
        {
            if (CurrentRow == null || column.DataField.Length == 0) return DBNull.Value;
            if (CurrentRow.DataBoundItem is DataRowView row) return row[column.DataField];
            return CurrentRow.Cells[Columns.IndexOf(column)].Value ?? DBNull.Value;
        }

        internal void SetValue(C1DataColumn column, object value)
        {
            if (CurrentRow == null || column.DataField.Length == 0) return;
            if (CurrentRow.DataBoundItem is DataRowView row)
            {
                row[column.DataField] = value;
                row.EndEdit();
            }
            else CurrentRow.Cells[Columns.IndexOf(column)].Value = value;
        }

        protected override void OnCellFormatting(DataGridViewCellFormattingEventArgs e)
        {
            base.OnCellFormatting(e);
            if (e.ColumnIndex < 0 || e.ColumnIndex >= Columns.Count || base.Columns[e.ColumnIndex] is DataGridViewCheckBoxColumn) return;
            ValueItems items = Columns[e.ColumnIndex].ValueItems;
            ValueItem item = items.Translate ? items.Find(e.Value) : null;
            if (item != null && !(item.DisplayValue is Image))
            {
                e.Value = Convert.ToString(item.DisplayValue);
                e.FormattingApplied = true;
            }
        }

        protected override void OnCellParsing(DataGridViewCellParsingEventArgs e)
        {
            base.OnCellParsing(e);
            if (e.ColumnIndex < 0 || e.ColumnIndex >= Columns.Count || !(base.Columns[e.ColumnIndex] is DataGridViewComboBoxColumn)) return;
            ValueItem item = Columns[e.ColumnIndex].ValueItems.Values.Find(v => Convert.ToString(v.DisplayValue) == Convert.ToString(e.Value));
            if (item != null)
            {
                e.Value = Convert.ChangeType(item.Value, e.DesiredType);
                e.ParsingApplied = true;
            }
        }

        protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e)
        {
            base.OnCellPainting(e);
            if (e.RowIndex < 0 || e.ColumnIndex < 0 || e.ColumnIndex >= Columns.Count) return;
            Image image = Splits[0].DisplayColumns[Columns[e.ColumnIndex]].Style.ForegroundImage;
            if (image == null) return;
            e.Paint(e.ClipBounds, DataGridViewPaintParts.All & ~DataGridViewPaintParts.ContentForeground);
            e.Graphics.DrawImage(image, e.CellBounds.Left + (e.CellBounds.Width - image.Width) / 2, e.CellBounds.Top + (e.CellBounds.Height - image.Height) / 2);
            e.Handled = true;
        }

        protected override void OnCellClick(DataGridViewCellEventArgs e)
        {
            base.OnCellClick(e);
            if (e.RowIndex < 0 || e.ColumnIndex < 0 || !(base.Columns[e.ColumnIndex] is DataGridViewButtonColumn)) return;
            CurrentCell = this[e.ColumnIndex, e.RowIndex];
            ButtonClick?.Invoke(this, new ColEventArgs(e.ColumnIndex));
        }

        protected override void OnDataError(bool displayErrorDialogIfNoHandler, DataGridViewDataErrorEventArgs e)
        {
            e.ThrowException = false;
            // Mono commits the text chosen in a combo cell as it is: the value of its value item goes in its place
            if (e.RowIndex >= 0 && e.ColumnIndex >= 0 && e.ColumnIndex < Columns.Count && EditingControl is ComboBox combo && Rows[e.RowIndex].DataBoundItem is DataRowView row)
            {
                C1DataColumn column = Columns[e.ColumnIndex];
                ValueItem item = column.ValueItems.Values.Find(v => Convert.ToString(v.DisplayValue) == combo.Text);
                if (item != null)
                {
                    row[column.DataField] = item.Value;
                    CancelEdit();
                }
            }
        }
    }
}
