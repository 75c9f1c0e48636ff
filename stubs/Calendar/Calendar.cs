// Stand-in for the calendar control library System.Windows.Forms.Calendar (not served): a calendar
// control that shows the days of its view range (a month grid past a week, day columns with the hours
// up to a week), draws the items of the view, keeps the day clicked last as the selection and raises
// ItemDoubleClick on a double-click over an item. Only the members the project calls.
using System.Collections.Generic;
using System.Drawing;

namespace System.Windows.Forms.Calendar
{
    public class MonthView
    {
        public enum MonthViewSelection
        {
            Manual,
            Day,
            WorkWeek,
            Week,
            Month
        }
    }

    /// <summary>A day (or an hour of a day) of the view that can be selected.</summary>
    public class CalendarSelectableElement
    {
        public CalendarSelectableElement(DateTime date)
        {
            Date = date;
        }

        public DateTime Date { get; }
    }

    public class CalendarItem
    {
        public CalendarItem(Calendar calendar, DateTime startDate, DateTime endDate, string text)
        {
            Calendar = calendar;
            StartDate = startDate;
            EndDate = endDate;
            Text = text;
        }

        public Calendar Calendar { get; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string Text { get; set; }
        public DateTime Date => StartDate.Date;
        internal Rectangle Bounds;
    }

    public class CalendarItemEventArgs : EventArgs
    {
        public CalendarItemEventArgs(CalendarItem item)
        {
            Item = item;
        }

        public CalendarItem Item { get; }
    }

    public delegate void CalendarItemEventHandler(object sender, CalendarItemEventArgs e);

    public class CalendarItemCollection : List<CalendarItem>
    {
        private readonly Calendar calendar;

        internal CalendarItemCollection(Calendar calendar)
        {
            this.calendar = calendar;
        }

        public new void Add(CalendarItem item)
        {
            base.Add(item);
            calendar.Invalidate();
        }

        public new void Clear()
        {
            base.Clear();
            calendar.Invalidate();
        }
    }

    public class Calendar : Control
    {
        private DateTime viewStart = DateTime.Today;
        private DateTime viewEnd = DateTime.Today.AddHours(23).AddMinutes(59).AddSeconds(59);
        private const int HeaderHeight = 20;

        public Calendar()
        {
            Items = new CalendarItemCollection(this);
            FirstDayOfWeek = DayOfWeek.Monday;
            BackColor = Color.White;
            DoubleBuffered = true;
        }

        public CalendarItemCollection Items { get; }
        public DayOfWeek FirstDayOfWeek { get; set; }
        /// <summary>
        /// Here the selection is only the single day pressed last with the mouse, and it is cleared
        /// whenever the view range changes; the library also selects a range of days or hours by
        /// dragging.
        /// </summary>
        public CalendarSelectableElement SelectedElementStart { get; private set; }
        public event CalendarItemEventHandler ItemDoubleClick;

        /// <summary>First day of the view, from midnight.</summary>
        public DateTime ViewStart
        {
            get { return viewStart; }
            set { viewStart = value.Date; SelectedElementStart = null; Invalidate(); }
        }

        /// <summary>Last day of the view, up to its last second.</summary>
        public DateTime ViewEnd
        {
            get { return viewEnd; }
            set { viewEnd = value.Date.Add(new TimeSpan(23, 59, 59)); SelectedElementStart = null; Invalidate(); }
        }

        public void SetViewRange(DateTime dateStart, DateTime dateEnd)
        {
            ViewStart = dateStart;
            ViewEnd = dateEnd;
        }

        private int DaysInView => Math.Max(1, (viewEnd.Date - viewStart.Date).Days + 1);

        private bool IsMonthLayout => DaysInView > 7;

        private DateTime GridStart
        {
            get
            {
                if (!IsMonthLayout) return viewStart.Date;
                DateTime d = viewStart.Date;
                while (d.DayOfWeek != FirstDayOfWeek) d = d.AddDays(-1);
                return d;
            }
        }

        private int Columns => IsMonthLayout ? 7 : DaysInView;

        private int Rows => IsMonthLayout ? ((viewEnd.Date - GridStart).Days / 7) + 1 : 1;

        private Rectangle DayBounds(DateTime day)
        {
            int index = (day.Date - GridStart).Days;
            int width = Math.Max(1, (ClientSize.Width - 1) / Columns);
            int height = Math.Max(1, (ClientSize.Height - HeaderHeight - 1) / Rows);
            return new Rectangle((index % Columns) * width, HeaderHeight + (index / Columns) * height, width, height);
        }

        private DateTime? DayAt(Point p)
        {
            for (DateTime d = GridStart; d <= viewEnd.Date; d = d.AddDays(1))
            {
                if (DayBounds(d).Contains(p)) return d;
            }
            return null;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            int width = Math.Max(1, (ClientSize.Width - 1) / Columns);
            for (int c = 0; c < Columns; c++)
            {
                DateTime d = GridStart.AddDays(c);
                string title = IsMonthLayout ? d.ToString("dddd") : d.ToString("ddd dd/MM");
                TextRenderer.DrawText(g, title, Font, new Rectangle(c * width, 0, width, HeaderHeight), ForeColor);
            }

            for (DateTime d = GridStart; d <= viewEnd.Date; d = d.AddDays(1))
            {
                Rectangle cell = DayBounds(d);
                bool inView = d >= viewStart.Date;
                if (SelectedElementStart != null && SelectedElementStart.Date.Date == d)
                    g.FillRectangle(Brushes.LightSteelBlue, cell);
                g.DrawRectangle(Pens.Gray, cell);
                if (IsMonthLayout && inView)
                    TextRenderer.DrawText(g, d.Day.ToString(), Font, new Point(cell.Left + 2, cell.Top + 2), ForeColor);
            }

            int line = Font.Height + 2;
            var perDay = new Dictionary<DateTime, int>();
            foreach (CalendarItem item in Items)
            {
                item.Bounds = Rectangle.Empty;
                // Each item is drawn only in the cell of its start day, so an item lasting several
                // days does not extend across the following days as it does in the library.
                if (item.StartDate.Date < GridStart || item.StartDate.Date > viewEnd.Date) continue;
                Rectangle cell = DayBounds(item.StartDate);
                Rectangle r;
                if (IsMonthLayout)
                {
                    perDay.TryGetValue(item.Date, out int n);
                    perDay[item.Date] = n + 1;
                    r = new Rectangle(cell.Left + 2, cell.Top + line * (n + 1), cell.Width - 4, line);
                }
                else
                {
                    double perMinute = cell.Height / 1440d;
                    int top = cell.Top + (int)(item.StartDate.TimeOfDay.TotalMinutes * perMinute);
                    int bottom = cell.Top + (int)(item.EndDate.TimeOfDay.TotalMinutes * perMinute);
                    r = new Rectangle(cell.Left + 2, top, cell.Width - 4, Math.Max(line, bottom - top));
                }
                r.Intersect(cell);
                item.Bounds = r;
                g.FillRectangle(Brushes.LightYellow, r);
                g.DrawRectangle(Pens.Goldenrod, r);
                TextRenderer.DrawText(g, item.StartDate.ToString("HH:mm") + "-" + item.EndDate.ToString("HH:mm") + " " + item.Text, Font, r, ForeColor, TextFormatFlags.Left | TextFormatFlags.EndEllipsis);
            }
        }

        /// <summary>
        /// A mouse press only selects a day here: items cannot be dragged, resized or edited in
        /// place as they can in the library.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            DateTime? day = DayAt(e.Location);
            SelectedElementStart = day.HasValue && day.Value >= viewStart.Date ? new CalendarSelectableElement(day.Value) : null;
            Invalidate();
            base.OnMouseDown(e);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            foreach (CalendarItem item in Items.ToArray())
            {
                if (item.Bounds.Contains(e.Location))
                {
                    ItemDoubleClick?.Invoke(this, new CalendarItemEventArgs(item));
                    break;
                }
            }
        }
    }
}
