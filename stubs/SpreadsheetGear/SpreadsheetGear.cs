// Stand-in for SpreadsheetGear (spreadsheet component, not served): the workbook, worksheet, range, format,
// border, font and colour members that the Excel export calls, handing the workbook itself on to ClosedXML.
// Rows and columns are counted from 0, as the callers do.
using System;
using System.Collections.Generic;
using ClosedXML.Excel;

namespace SpreadsheetGear.Drawing
{
    public struct Color
    {
        private readonly int argb;

        private Color(int argb)
        {
            this.argb = argb;
        }

        public int ToArgb()
        {
            return argb;
        }

        public static explicit operator Color(System.Drawing.Color color)
        {
            return new Color(color.ToArgb());
        }

        public override string ToString()
        {
            return argb.ToString("X8");
        }
    }
}

namespace SpreadsheetGear
{
    public enum HAlign { General, Left, Center, Right }
    public enum VAlign { Top, Center, Bottom }
    public enum Pattern { None, Solid }
    public enum BordersIndex { EdgeLeft, EdgeTop, EdgeBottom, EdgeRight, InsideVertical }
    public enum LineStyle { None, Continous, Dot }
    public enum BorderWeight { Hair, Thin, Medium, Thick }

    public interface IWorkbookSet { }

    public interface IWorkbook
    {
        IWorksheets Worksheets { get; }
        IWorkbookSet WorkbookSet { get; }
        void SaveAs(string fileName);
    }

    public interface IWorksheets
    {
        int Count { get; }
        IWorksheet this[int index] { get; }
        IWorksheet Add();
    }

    public interface IWorksheet
    {
        string Name { get; set; }
        IRange Cells { get; }
        IRange Range { get; }
        IRange UsedRange { get; }
    }

    public interface IRange
    {
        IRange this[int row, int column] { get; }
        IRange this[int row1, int column1, int row2, int column2] { get; }
        IRange this[string address] { get; }
        object Value { get; set; }
        string Text { get; }
        string NumberFormat { get; set; }
        HAlign HorizontalAlignment { get; set; }
        VAlign VerticalAlignment { get; set; }
        bool WrapText { get; set; }
        bool MergeCells { get; set; }
        IFont Font { get; }
        IInterior Interior { get; }
        IBorders Borders { get; }
        IRange Rows { get; }
        IRange Columns { get; }
        IRange EntireColumn { get; }
        int Count { get; }
        double ColumnWidth { get; set; }
        double RowHeight { get; set; }
        void Merge();
        void AutoFit();
    }

    public interface IFont
    {
        bool Bold { get; set; }
        Drawing.Color Color { get; set; }
    }

    public interface IInterior
    {
        Drawing.Color Color { get; set; }
        Pattern Pattern { get; set; }
    }

    public interface IBorders
    {
        IBorder this[BordersIndex index] { get; }
    }

    public interface IBorder
    {
        LineStyle LineStyle { get; set; }
        BorderWeight Weight { get; set; }
        Drawing.Color Color { get; set; }
    }

    public static class Factory
    {
        public static IWorkbook GetWorkbook()
        {
            WorkbookSet set = new WorkbookSet();
            Workbook workbook = new Workbook(set);
            set.Workbooks.Add(workbook);
            workbook.Worksheets.Add();
            return workbook;
        }
    }

    internal class WorkbookSet : IWorkbookSet
    {
        internal readonly List<Workbook> Workbooks = new List<Workbook>();
    }

    internal class Workbook : IWorkbook, IWorksheets
    {
        internal readonly XLWorkbook Xl = new XLWorkbook();
        private readonly WorkbookSet set;

        internal Workbook(WorkbookSet set)
        {
            this.set = set;
        }

        public IWorksheets Worksheets => this;
        public IWorkbookSet WorkbookSet => set;
        public int Count => Xl.Worksheets.Count;
        public IWorksheet this[int index] => new Worksheet(Xl.Worksheet(index + 1));

        public IWorksheet Add()
        {
            int n = Count + 1;
            while (Xl.Worksheets.Contains("Sheet" + n))
                n++;
            return new Worksheet(Xl.Worksheets.Add("Sheet" + n));
        }

        /// <summary>
        /// Saving goes through ClosedXML, which writes only Open XML workbooks whatever the file
        /// name says, whereas SpreadsheetGear's SaveAs also takes a file format argument and can
        /// write other formats.
        /// </summary>
        public void SaveAs(string fileName)
        {
            Xl.SaveAs(fileName);
        }
    }

    internal class Worksheet : IWorksheet
    {
        internal readonly IXLWorksheet Xl;

        internal Worksheet(IXLWorksheet xl)
        {
            Xl = xl;
        }

        public string Name { get => Xl.Name; set => Xl.Name = value; }
        public IRange Cells => new Range(Xl, 0, 0, XLHelper.MaxRowNumber - 1, XLHelper.MaxColumnNumber - 1, 0);
        public IRange Range => Cells;

        public IRange UsedRange
        {
            get
            {
                IXLRange used = Xl.RangeUsed(XLCellsUsedOptions.All);
                if (used == null)
                    return new Range(Xl, 0, 0, 0, 0, 0);
                return new Range(Xl, used.FirstRow().RowNumber() - 1, used.FirstColumn().ColumnNumber() - 1,
                                 used.LastRow().RowNumber() - 1, used.LastColumn().ColumnNumber() - 1, 0);
            }
        }
    }

    /// <summary>A block of cells; kind 0 = cells, 1 = its rows, 2 = its columns (for Count and AutoFit).</summary>
    internal class Range : IRange, IFont, IInterior, IBorders
    {
        private readonly IXLWorksheet ws;
        private readonly int r1, c1, r2, c2, kind;

        internal Range(IXLWorksheet ws, int r1, int c1, int r2, int c2, int kind)
        {
            this.ws = ws;
            this.r1 = r1; this.c1 = c1; this.r2 = r2; this.c2 = c2; this.kind = kind;
        }

        private IXLRange Xl => ws.Range(r1 + 1, c1 + 1, r2 + 1, c2 + 1);
        private IXLCell First => ws.Cell(r1 + 1, c1 + 1);

        public IRange this[int row, int column] => new Range(ws, r1 + row, c1 + column, r1 + row, c1 + column, 0);

        public IRange this[int row1, int column1, int row2, int column2] =>
            new Range(ws, r1 + row1, c1 + column1, r1 + row2, c1 + column2, 0);

        public IRange this[string address]
        {
            get
            {
                IXLRangeAddress a = ws.Range(address).RangeAddress;
                return new Range(ws, r1 + a.FirstAddress.RowNumber - 1, c1 + a.FirstAddress.ColumnNumber - 1,
                                 r1 + a.LastAddress.RowNumber - 1, c1 + a.LastAddress.ColumnNumber - 1, 0);
            }
        }

        public object Value
        {
            // Date cells come back here as DateTime and error cells as null, unlike
            // SpreadsheetGear, which gives dates as double serial numbers and errors as a
            // ValueError value.
            get
            {
                XLCellValue v = First.Value;
                if (v.IsText) return v.GetText();
                if (v.IsNumber) return v.GetNumber();
                if (v.IsBoolean) return v.GetBoolean();
                if (v.IsDateTime) return v.GetDateTime();
                return null;
            }
            set
            {
                XLCellValue v;
                if (value == null || value is DBNull) v = Blank.Value;
                else if (value is string s) v = s;
                else if (value is bool b) v = b;
                else if (value is DateTime d) v = d;
                else if (value is IConvertible && !(value is char)) v = Convert.ToDouble(value);
                else v = value.ToString();
                Xl.Value = v;
            }
        }

        public string Text => First.GetFormattedString();
        public string NumberFormat { get => First.Style.NumberFormat.Format; set => Xl.Style.NumberFormat.Format = value; }

        public HAlign HorizontalAlignment
        {
            get
            {
                // Any ClosedXML alignment other than left, center or right, such as justify or
                // fill, reads back as General here, while SpreadsheetGear's HAlign has its own
                // members for those.
                switch (First.Style.Alignment.Horizontal)
                {
                    case XLAlignmentHorizontalValues.Left: return HAlign.Left;
                    case XLAlignmentHorizontalValues.Center: return HAlign.Center;
                    case XLAlignmentHorizontalValues.Right: return HAlign.Right;
                    default: return HAlign.General;
                }
            }
            set
            {
                Xl.Style.Alignment.Horizontal = value == HAlign.Left ? XLAlignmentHorizontalValues.Left
                    : value == HAlign.Center ? XLAlignmentHorizontalValues.Center
                    : value == HAlign.Right ? XLAlignmentHorizontalValues.Right : XLAlignmentHorizontalValues.General;
            }
        }

        public VAlign VerticalAlignment
        {
            get
            {
                // Only top and center are told apart, so justify and distributed read back as
                // Bottom here, while SpreadsheetGear's VAlign has members for them.
                XLAlignmentVerticalValues v = First.Style.Alignment.Vertical;
                return v == XLAlignmentVerticalValues.Top ? VAlign.Top : v == XLAlignmentVerticalValues.Center ? VAlign.Center : VAlign.Bottom;
            }
            set
            {
                Xl.Style.Alignment.Vertical = value == VAlign.Top ? XLAlignmentVerticalValues.Top
                    : value == VAlign.Center ? XLAlignmentVerticalValues.Center : XLAlignmentVerticalValues.Bottom;
            }
        }

        public bool WrapText { get => First.Style.Alignment.WrapText; set => Xl.Style.Alignment.WrapText = value; }

        public bool MergeCells
        {
            get => First.IsMerged();
            set
            {
                if (value) Xl.Merge(); else Xl.Unmerge();
            }
        }

        public void Merge()
        {
            Xl.Merge();
        }

        public IFont Font => this;
        public IInterior Interior => this;
        public IBorders Borders => this;

        bool IFont.Bold { get => First.Style.Font.Bold; set => Xl.Style.Font.Bold = value; }
        Drawing.Color IFont.Color { get => ToColor(First.Style.Font.FontColor); set => Xl.Style.Font.FontColor = ToXl(value); }
        Drawing.Color IInterior.Color { get => ToColor(First.Style.Fill.BackgroundColor); set => Xl.Style.Fill.BackgroundColor = ToXl(value); }

        Pattern IInterior.Pattern
        {
            // Every fill pattern other than none reads back as Solid, and only Solid or None can
            // be set here, while SpreadsheetGear's Pattern has many more patterns.
            get => First.Style.Fill.PatternType == XLFillPatternValues.None ? Pattern.None : Pattern.Solid;
            set => Xl.Style.Fill.PatternType = value == Pattern.Solid ? XLFillPatternValues.Solid : XLFillPatternValues.None;
        }

        IBorder IBorders.this[BordersIndex index] => new Border(this, index);

        public IRange Rows => new Range(ws, r1, c1, r2, c2, 1);
        public IRange Columns => new Range(ws, r1, c1, r2, c2, 2);
        public IRange EntireColumn => new Range(ws, 0, c1, XLHelper.MaxRowNumber - 1, c2, 2);
        public int Count => kind == 1 ? r2 - r1 + 1 : kind == 2 ? c2 - c1 + 1 : (r2 - r1 + 1) * (c2 - c1 + 1);

        public double ColumnWidth { get => ws.Column(c1 + 1).Width; set => ws.Columns(c1 + 1, c2 + 1).Width = value; }
        public double RowHeight { get => ws.Row(r1 + 1).Height; set => ws.Rows(r1 + 1, r2 + 1).Height = value; }

        public void AutoFit()
        {
            if (kind == 1)
                ws.Rows(r1 + 1, r2 + 1).AdjustToContents();
            else
                ws.Columns(c1 + 1, c2 + 1).AdjustToContents();
        }

        private static Drawing.Color ToColor(XLColor color)
        {
            // Theme, indexed and automatic colors read back here as an empty color, where
            // SpreadsheetGear gives the color itself.
            return (Drawing.Color)(color.ColorType == XLColorType.Color ? color.Color : System.Drawing.Color.Empty);
        }

        private static XLColor ToXl(Drawing.Color color)
        {
            return XLColor.FromArgb(color.ToArgb());
        }

        /// <summary>The cells one border index stands for, and their own side that draws it.</summary>
        internal IXLRange Side(BordersIndex index, out BordersIndex side)
        {
            switch (index)
            {
                case BordersIndex.EdgeLeft: side = BordersIndex.EdgeLeft; return ws.Range(r1 + 1, c1 + 1, r2 + 1, c1 + 1);
                case BordersIndex.EdgeTop: side = BordersIndex.EdgeTop; return ws.Range(r1 + 1, c1 + 1, r1 + 1, c2 + 1);
                case BordersIndex.EdgeBottom: side = BordersIndex.EdgeBottom; return ws.Range(r2 + 1, c1 + 1, r2 + 1, c2 + 1);
                case BordersIndex.EdgeRight: side = BordersIndex.EdgeRight; return ws.Range(r1 + 1, c2 + 1, r2 + 1, c2 + 1);
                default: side = BordersIndex.EdgeRight; return c2 > c1 ? ws.Range(r1 + 1, c1 + 1, r2 + 1, c2) : null;
            }
        }
    }

    internal class Border : IBorder
    {
        private readonly IXLRange cells;
        private readonly BordersIndex side;

        internal Border(Range range, BordersIndex index)
        {
            cells = range.Side(index, out side);
        }

        private XLBorderStyleValues Style
        {
            get
            {
                if (cells == null) return XLBorderStyleValues.None;
                IXLBorder b = cells.FirstCell().Style.Border;
                return side == BordersIndex.EdgeLeft ? b.LeftBorder : side == BordersIndex.EdgeTop ? b.TopBorder
                    : side == BordersIndex.EdgeBottom ? b.BottomBorder : b.RightBorder;
            }
            set
            {
                if (cells == null) return;
                IXLBorder b = cells.Style.Border;
                if (side == BordersIndex.EdgeLeft) b.LeftBorder = value;
                else if (side == BordersIndex.EdgeTop) b.TopBorder = value;
                else if (side == BordersIndex.EdgeBottom) b.BottomBorder = value;
                else b.RightBorder = value;
            }
        }

        private static XLBorderStyleValues Combine(LineStyle line, BorderWeight weight)
        {
            if (line == LineStyle.None) return XLBorderStyleValues.None;
            if (weight == BorderWeight.Hair) return XLBorderStyleValues.Hair;
            if (line == LineStyle.Dot) return XLBorderStyleValues.Dotted;
            return weight == BorderWeight.Thick ? XLBorderStyleValues.Thick
                : weight == BorderWeight.Medium ? XLBorderStyleValues.Medium : XLBorderStyleValues.Thin;
        }

        public LineStyle LineStyle
        {
            get
            {
                XLBorderStyleValues s = Style;
                // A hair line reads back as Dot, and every other drawn style reads back as
                // Continous, so dashed or double borders lose their kind here, while
                // SpreadsheetGear's LineStyle has Dash, Double and other members.
                return s == XLBorderStyleValues.None ? LineStyle.None
                    : s == XLBorderStyleValues.Dotted || s == XLBorderStyleValues.Hair ? LineStyle.Dot : LineStyle.Continous;
            }
            set => Style = Combine(value, Weight);
        }

        public BorderWeight Weight
        {
            get
            {
                XLBorderStyleValues s = Style;
                return s == XLBorderStyleValues.Hair ? BorderWeight.Hair : s == XLBorderStyleValues.Thick ? BorderWeight.Thick
                    : s == XLBorderStyleValues.Medium ? BorderWeight.Medium : BorderWeight.Thin;
            }
            // a weight given to a border without a line draws a continuous one
            set => Style = Combine(LineStyle == LineStyle.None ? LineStyle.Continous : LineStyle, value);
        }

        public Drawing.Color Color
        {
            get
            {
                if (cells == null) return default;
                IXLBorder b = cells.FirstCell().Style.Border;
                XLColor c = side == BordersIndex.EdgeLeft ? b.LeftBorderColor : side == BordersIndex.EdgeTop ? b.TopBorderColor
                    : side == BordersIndex.EdgeBottom ? b.BottomBorderColor : b.RightBorderColor;
                return (Drawing.Color)(c.ColorType == XLColorType.Color ? c.Color : System.Drawing.Color.Empty);
            }
            set
            {
                if (cells == null) return;
                XLColor c = XLColor.FromArgb(value.ToArgb());
                IXLBorder b = cells.Style.Border;
                if (side == BordersIndex.EdgeLeft) b.LeftBorderColor = c;
                else if (side == BordersIndex.EdgeTop) b.TopBorderColor = c;
                else if (side == BordersIndex.EdgeBottom) b.BottomBorderColor = c;
                else b.RightBorderColor = c;
            }
        }
    }
}
