/*
 * Drives a Windows Forms dialog from a test by queuing steps, each of which waits for a particular
 * window and then acts on it. Con, Rispondi, Cartella and File enqueue steps through Aspetta and
 * return the same instance, so calls chain. Esegui opens the dialog modally on a new STA thread,
 * where a 150 ms timer tries the first pending step on each tick and drops it only once its window
 * is found. Actions run later through BeginInvoke. Answered message boxes add their text to
 * Messaggi. The first failure closes every form and is rethrown by Esegui.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Configurazioni;
using Xunit;

namespace Dialoghi.Tests
{
    /// <summary>
    /// Plays a dialog on its own UI thread: a timer takes the steps in turn; each waits for its window
    /// (the dialog, a message box, a folder or file picker) and acts on it from the message loop.
    /// </summary>
    internal sealed class Copione
    {
        /// <summary>
        /// Each step returns true once it found its window and posted its action; until then it
        /// stays at the head of the queue and is tried again on the next tick.
        /// </summary>
        private readonly Queue<Func<bool>> _Passi = new Queue<Func<bool>>();
        /// <summary>
        /// Framework windows (message boxes, pickers) already handled; a closing box can still be
        /// listed in OpenForms and must not match the next step.
        /// </summary>
        private readonly HashSet<Form> _Fatti = new HashSet<Form>();
        /// <summary>
        /// Holds only the first failure; later ones are dropped through the ?? checks.
        /// </summary>
        private Exception _Errore;
        /// <summary>The texts of the message boxes answered, in order.</summary>
        public readonly List<string> Messaggi = new List<string>();

        public Copione Con<T>(Action<T> azione) where T : Form => Aspetta(f => f is T, f => azione((T)f));

        /// <summary>
        /// Message boxes are recognised by their non-public type name, and their text is read from
        /// the private msgbox_text field. The button is matched with "&amp;" removed, so "&amp;Yes"
        /// matches "Yes".
        /// </summary>
        public Copione Rispondi(string pulsante) => Aspetta(f => f.GetType().Name == "MessageBoxForm", f =>
        {
            Messaggi.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
            Tutti(f).OfType<Button>().First(b => b.Text.Replace("&", "") == pulsante).PerformClick();
        });

        /// <summary>
        /// A picker window is identified by its private owner field pointing at the
        /// FolderBrowserDialog. Setting DialogResult to OK closes it with SelectedPath already
        /// chosen.
        /// </summary>
        public Copione Cartella(string percorso) => Aspetta(f => Proprietario(f) is FolderBrowserDialog, f =>
        {
            ((FolderBrowserDialog)Proprietario(f)).SelectedPath = percorso;
            f.DialogResult = DialogResult.OK;
        });

        public Copione File(string percorso) => Aspetta(f => Proprietario(f) is FileDialog, f =>
        {
            // The file-name box is the plain ComboBox, not a subclass, in DropDown style; typing
            // the path there and pressing Open accepts it.
            Tutti(f).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = percorso;
            Tutti(f).OfType<Button>().First(b => b.Text.Replace("&", "") == "Open").PerformClick();
        });

        private Copione Aspetta(Func<Form, bool> quale, Action<Form> azione)
        {
            _Passi.Enqueue(() =>
            {
                // Only the window on top, and a message box or picker only once.
                var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && !_Fatti.Contains(f));
                if (form == null || !quale(form))
                    return false;
                // Only windows from the Forms assembly are marked done; the dialog under test
                // stays matchable, so several Con steps can act on the same form.
                if (form.GetType().Assembly == typeof(Form).Assembly)
                    _Fatti.Add(form);
                // The action is posted rather than run here. It may open a modal box, and that
                // nested message loop would keep firing ticks that retry this step before it had
                // been dequeued.
                form.BeginInvoke((Action)(() =>
                {
                    try
                    {
                        azione(form);
                    }
                    catch (Exception ex)
                    {
                        // After a failure every window is closed, so ShowDialog returns and Esegui
                        // can report the error.
                        _Errore = _Errore ?? ex;
                        Chiudi();
                    }
                }));
                return true;
            });
            return this;
        }

        private static void Chiudi()
        {
            // Windows are closed topmost first, and each close is posted to the form's own thread.
            foreach (var f in Application.OpenForms.Cast<Form>().Reverse().ToList())
                f.BeginInvoke((Action)(() => { f.DialogResult = DialogResult.Cancel; f.Close(); }));
        }

        /// <summary>
        /// Forms without an owner field give null, so the picker checks are simply false for them.
        /// </summary>
        private static object Proprietario(Form f) => f.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(f);

        /// <summary>
        /// Flattens the control tree depth-first, each control followed by all of its descendants.
        /// </summary>
        public static IEnumerable<Control> Tutti(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(Tutti(x)));

        /// <summary>Opens the dialog, plays the steps, then closes what is still open.</summary>
        public void Esegui(Func<Form> apri)
        {
            var thread = new Thread(() =>
            {
                try
                {
                    var scadenza = DateTime.Now.AddSeconds(30);
                    // A Forms timer ticks on this thread's message loop, so steps run on the UI
                    // thread without extra invoking.
                    var timer = new System.Windows.Forms.Timer { Interval = 150 };
                    timer.Tick += (s, e) =>
                    {
                        // An empty queue ends the script. The 30-second deadline also ends it,
                        // reporting how many steps were left; with two unmatched steps the message
                        // reads "Step 2 from the end".
                        if (_Passi.Count == 0 || DateTime.Now > scadenza)
                        {
                            if (_Passi.Count > 0)
                                _Errore = _Errore ?? new TimeoutException("Step " + (_Passi.Count) + " from the end never found its window");
                            timer.Stop();
                            // The last action was posted on an earlier tick, so it runs before
                            // these close requests.
                            Chiudi();
                        }
                        else if (_Passi.Peek()())
                            _Passi.Dequeue();
                    };
                    timer.Start();
                    // Blocks until the dialog closes, whether the last step closed it or Chiudi
                    // did.
                    apri().ShowDialog();
                    timer.Stop();
                }
                catch (Exception ex)
                {
                    _Errore = _Errore ?? ex;
                }
            });
            // Forms and the common dialogs need a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            // The error is raised on the calling thread; an exception on the UI thread would not
            // reach the test.
            if (_Errore != null)
                throw new Exception("Dialog script failed", _Errore);
        }

        /// <summary>
        /// Reads a private instance field by name, for example a control the designer declared on
        /// the form.
        /// </summary>
        public static T Campo<T>(object o, string nome) => (T)o.GetType().GetField(nome, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        public static void Clic(object o, string pulsante) => Campo<Button>(o, pulsante).PerformClick();

        /// <summary>A key pressed in the focused control, as the window system hands it on (WM_KEYDOWN).</summary>
        public static void Tasto(Form f, Keys tasto)
        {
            // Falls back to the form itself when no control has focus.
            Control c = f.ActiveControl ?? f;
            var m = Message.Create(c.Handle, 0x100, (IntPtr)tasto, IntPtr.Zero);
            // PreProcessMessage gives shortcut and dialog keys such as F1 their first chance. Only
            // a key left unhandled there goes to the control's protected WndProc.
            if (!c.PreProcessMessage(ref m))
                typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { m });
        }

        /// <summary>Presses the toolbar button as a click on it would.</summary>
        public static void Barra(Form f, string pulsante)
        {
            var barra = f.Controls.OfType<MyToolBar>().First();
            var bottone = Campo<ToolBarButton>(f, pulsante);
            Rectangle r = bottone.Rectangle;
            // The button's centre is computed from its rectangle; a 24×22 button at the origin
            // gives (12, 11). No child control may cover that point before the click is simulated.
            Assert.Null(barra.GetChildAtPoint(new Point(r.Left + r.Width / 2, r.Top + r.Height / 2))); // a click there reaches the button
            // Calls the protected OnButtonClick, which raises the toolbar's ButtonClick event for
            // that button.
            typeof(ToolBar).GetMethod("OnButtonClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(barra, new object[] { new ToolBarButtonClickEventArgs(bottone) });
        }

        public static string CartellaNuova()
        {
            // Uses the first 8 hex digits of a new Guid, so each call gets its own empty folder.
            string cartella = Path.Combine(Path.GetTempPath(), "dialoghi-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(cartella);
            return cartella;
        }
    }
}
