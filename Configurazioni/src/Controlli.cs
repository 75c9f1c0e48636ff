/*
 * Provides the WinForms controls the dialogs are built from; most of them implement IMyObject,
 * which ConfigurazioneStandardOggetti reads to place each control in its row and column and to
 * give it its text. Constructors that take a double pass it to Dimensioni.Scala to resize the
 * control's font, and the Definisci_* methods set a field's width from a character count measured
 * on that font. Two controls add behaviour under Mono so that a changed value raises the same
 * events as under .NET. The toolbar shows the tooltip text of the button under the mouse in a
 * label at its right edge.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace Configurazioni
{
    /// <summary>
    /// What ConfigurazioneStandardOggetti reads to place a control (row, column) and to give it its text.
    /// </summary>
    public interface IMyObject
    {
        /// <summary>
        /// Rows are ordered by value and need not be contiguous: with rows 1 and 5 and nothing in
        /// between, Disponi places row 5 directly after row 1, and it centres each control
        /// vertically on the tallest control of its row.
        /// </summary>
        int PosizioneRiga { get; set; }
        int PosizioneColonna { get; set; }
        int IndiceDescrizione { get; set; }
    }

    internal static class Dimensioni
    {
        // The double given to the controls' constructors scales their font.
        public static void Scala(Control c, double fattore)
        {
            // A factor of 1 changes nothing, and a zero or negative factor is ignored so that the
            // font keeps its size instead of getting an invalid one.
            if (fattore != 1d && fattore > 0d)
                c.Font = new Font(c.Font.FontFamily, (float)(c.Font.Size * fattore), c.Font.Style);
        }

        public static int LarghezzaCaratteri(Control c, int caratteri)
        {
            // Width per character is the width of one digit, taken as ten zeros divided by 10
            // (integer division), plus 2 px, with 8 px added once; e.g. if the zeros measure 70 px
            // and caratteri is 5, the result is 5 * (7 + 2) + 8 = 53.
            return caratteri * (TextRenderer.MeasureText("0000000000", c.Font).Width / 10 + 2) + 8;
        }
    }

    public class MyForm : Form
    {
        public MyForm()
        {
            KeyPreview = true;
        }
    }

    public class MyLabel : DevComponents.DotNetBar.LabelX, IMyObject
    {
        public MyLabel(double fattore)
        {
            AutoSize = true;
            BackColor = Color.Transparent;
            Dimensioni.Scala(this, fattore);
        }
        public int PosizioneRiga { get; set; }
        public int PosizioneColonna { get; set; }
        public int IndiceDescrizione { get; set; }
    }

    public class MyTextBox : TextBox, IMyObject
    {
        public MyTextBox(double fattore)
        {
            Dimensioni.Scala(this, fattore);
        }
        public int PosizioneRiga { get; set; }
        public int PosizioneColonna { get; set; }
        public int IndiceDescrizione { get; set; }
        /// <summary>Index of the warning shown when the field is required and left empty (0: not required).</summary>
        public int IndiceMsg { get; set; }

        /// <summary>
        /// MaxLength and width follow the same count, so the box shows about as many characters as
        /// it accepts.
        /// </summary>
        public void Definisci_MaxLenght(int caratteri)
        {
            MaxLength = caratteri;
            Width = Dimensioni.LarghezzaCaratteri(this, caratteri);
        }
    }

    public class MyNumericBox : TextBox, IMyObject
    {
        /// <summary>
        /// Until Definisci_Limiti is called, there is no range, a minus sign is accepted
        /// (double.MinValue is negative) and the decimal separator is refused, since the number of
        /// decimals is 0.
        /// </summary>
        private double _Massimo = double.MaxValue, _Minimo = double.MinValue;
        private int _Decimali;

        public MyNumericBox()
        {
            TextAlign = HorizontalAlignment.Right;
        }
        public int PosizioneRiga { get; set; }
        public int PosizioneColonna { get; set; }
        public int IndiceDescrizione { get; set; }

        public void Definisci_Limiti(double massimo, double minimo, int decimali)
        {
            _Massimo = massimo;
            _Minimo = minimo;
            _Decimali = decimali;
            // Digits of massimo's integer part, plus the separator and the decimals, plus one for
            // a sign when negatives are allowed; e.g. massimo 999.99, minimo -10, decimali 2 gives
            // 3 + 3 + 1 = 7, and the width allows one character more.
            MaxLength = ((long)Math.Abs(massimo)).ToString().Length + (decimali > 0 ? decimali + 1 : 0) + (minimo < 0 ? 1 : 0);
            Width = Dimensioni.LarghezzaCaratteri(this, MaxLength + 1);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            string sep = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            // A key is dropped unless it is a control key such as Backspace, a digit, a minus when
            // negatives are allowed, or a character of the culture's decimal separator when
            // decimals are allowed.
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) && !(e.KeyChar == '-' && _Minimo < 0) && !(_Decimali > 0 && sep.IndexOf(e.KeyChar) >= 0))
                e.Handled = true;
            base.OnKeyPress(e);
        }

        protected override void OnValidating(System.ComponentModel.CancelEventArgs e)
        {
            // On leaving the field, a value that parses but lies outside the range is set to the
            // nearest bound, e.g. 1500 with range -10..999.99 becomes 999.99; empty or unparsable
            // text stays as typed.
            if (Text.Trim().Length > 0 && double.TryParse(Text, out double valore) && (valore > _Massimo || valore < _Minimo))
                Text = Math.Min(Math.Max(valore, _Minimo), _Massimo).ToString();
            base.OnValidating(e);
        }
    }

    public class MyComboBox : ComboBox, IMyObject
    {
        public MyComboBox(double fattore)
        {
            Dimensioni.Scala(this, fattore);
        }
        public int PosizioneRiga { get; set; }
        public int PosizioneColonna { get; set; }
        public int IndiceDescrizione { get; set; }

        public void Definisci_MaxLenght(int caratteri)
        {
            MaxLength = caratteri;
            // 20 px wider than a MyTextBox with the same count.
            Width = Dimensioni.LarghezzaCaratteri(this, caratteri) + 20;
        }
    }

    public class MyDateBox : DateTimePicker, IMyObject
    {
        public MyDateBox()
        {
            Format = DateTimePickerFormat.Short;
            // Ten characters, as in a short date with a two-digit day, a two-digit month and a
            // four-digit year.
            Width = Dimensioni.LarghezzaCaratteri(this, 10) + 20;
        }

        /// <summary>A new date raises TextChanged under Mono too (as under .NET).</summary>
        protected override void OnValueChanged(EventArgs eventargs)
        {
            base.OnValueChanged(eventargs);
            // The type Mono.Runtime exists only under Mono, so under .NET TextChanged is not
            // raised a second time.
            if (Type.GetType("Mono.Runtime") != null)
                OnTextChanged(eventargs);
        }
        public int PosizioneRiga { get; set; }
        public int PosizioneColonna { get; set; }
        public int IndiceDescrizione { get; set; }
    }

    public class MyCheckBox : CheckBox, IMyObject
    {
        public MyCheckBox()
        {
            AutoSize = true;
            BackColor = Color.Transparent;
        }

        /// <summary>Set through CheckState, so that CheckStateChanged follows under Mono too (as under .NET).</summary>
        public new bool Checked
        {
            get => base.Checked;
            // The property hides CheckBox.Checked with new: a value set through a reference typed
            // as CheckBox goes to the base setter, not to this one.
            set => CheckState = value ? CheckState.Checked : CheckState.Unchecked;
        }
        public int PosizioneRiga { get; set; }
        public int PosizioneColonna { get; set; }
        public int IndiceDescrizione { get; set; }
    }

    public class MyButton : Button, IMyObject
    {
        public MyButton(double fattore)
        {
            Dimensioni.Scala(this, fattore);
        }
        public int PosizioneRiga { get; set; }
        public int PosizioneColonna { get; set; }
        public int IndiceDescrizione { get; set; }
    }

    public class MyPanel : Panel, IMyObject
    {
        public MyPanel()
        {
            // The panel grows and shrinks to fit its children; Disponi also sets its size from
            // GetPreferredSize after placing them.
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            BackColor = Color.Transparent;
        }
        public int PosizioneRiga { get; set; }
        public int PosizioneColonna { get; set; }
        public int IndiceDescrizione { get; set; }
    }

    /// <summary>A link that opens its LinkData; without a connection it shows MsgConnessione.</summary>
    public class MyLinkLabel : LinkLabel, IMyObject
    {
        public MyLinkLabel()
        {
            AutoSize = true;
            BackColor = Color.Transparent;
        }
        public int PosizioneRiga { get; set; }
        public int PosizioneColonna { get; set; }
        public int IndiceDescrizione { get; set; }
        /// <summary>
        /// If it is never set, a failed link shows a message box with empty text.
        /// </summary>
        public string MsgConnessione { get; set; } = string.Empty;

        protected override void OnLinkClicked(LinkLabelLinkClickedEventArgs e)
        {
            base.OnLinkClicked(e);
            try
            {
                // Opens the clicked link's LinkData, or the label's own Text when the link has
                // none; any exception from Process.Start, not only a missing connection, leads to
                // the message.
                Process.Start(Convert.ToString(e.Link.LinkData ?? Text));
            }
            catch (Exception)
            {
                MessageBox.Show(MsgConnessione, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }

    /// <summary>The dialogs' toolbar; its ToolTip label shows the description of the button under the mouse.</summary>
    public class MyToolBar : ToolBar
    {
        private readonly Label _ToolTip = new Label();

        public MyToolBar()
        {
            Dock = DockStyle.Top;
            Appearance = ToolBarAppearance.Flat;
            ShowToolTips = true;
            _ToolTip.TextAlign = ContentAlignment.MiddleRight;
            _ToolTip.Width = 250;
            // Left is computed from the toolbar's width at construction; the right anchor keeps
            // the label at the right edge when the docked toolbar is resized.
            _ToolTip.Left = Width - _ToolTip.Width;
            _ToolTip.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            Controls.Add(_ToolTip);
        }

        public Label ToolTip => _ToolTip;

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            string testo = string.Empty;
            // If several button rectangles contain the pointer, the last one wins; outside every
            // button the text stays empty, which clears the label.
            foreach (ToolBarButton b in Buttons)
                if (b.Rectangle.Contains(e.Location))
                    testo = b.ToolTipText;
            _ToolTip.Text = testo;
        }
    }

    public class MyToolBarButton : ToolBarButton
    {
        /// <summary>
        /// Disponi uses it to set the button's ToolTipText from DescrizioniInLingua; 0 keeps the
        /// tooltip the dialog gave.
        /// </summary>
        public int IndiceDescrizione { get; set; }
    }
}
