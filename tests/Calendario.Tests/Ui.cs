/*
 * Runs WinForms dialogs without a user and reaches into their private state. Script opens the
 * first form modally on its own STA thread. A WinForms timer on that thread ticks every 50 ms and
 * runs the queued steps in order, each only once its window is the newest visible one; answers to
 * message boxes record their captions. A failing step, or a step whose window never shows, closes
 * every form, and Run rethrows the first exception on the calling thread. Ui holds reflection
 * helpers for private fields and protected On methods, and builds a fresh data folder with fixed
 * commesse and employees.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Configurazioni;

namespace Calendario.Tests
{
    /// <summary>Drives a dialog from a timer on its thread: each step waits for its window and acts on it.</summary>
    internal sealed class Script
    {
        /// <summary>
        /// Steps run in FIFO order. Find returns the form the step acts on, or null while the step
        /// is not ready.
        /// </summary>
        private readonly Queue<(Func<Form> Find, Action<Form> Act)> steps = new Queue<(Func<Form>, Action<Form>)>();
        /// <summary>
        /// The first exception from a step or a timeout. Run rethrows it in preference to one
        /// thrown by the dialog itself.
        /// </summary>
        private Exception failure;
        /// <summary>
        /// Keeps Tick from re-entering while a Find is running.
        /// </summary>
        private bool checking;
        /// <summary>
        /// The form found on the previous tick. A step acts only when the same form is found on two
        /// ticks in a row.
        /// </summary>
        private Form seen;
        /// <summary>
        /// Reset for each step, so every step gets 15 seconds to find its window.
        /// </summary>
        private DateTime deadline;
        public readonly List<string> MessageBoxes = new List<string>();

        public Script On<T>(Action<T> act) where T : Form
        {
            // A form step waits while any message box of this thread is open. It then takes the
            // most recently opened visible form of type T.
            steps.Enqueue((() => Mine().Any(f => f.GetType().Name == "MessageBoxForm") ? null : Mine().OfType<T>().LastOrDefault(f => f.Visible), f => act((T)f)));
            return this;
        }

        /// <summary>Waits for a message box, notes its caption and presses the button.</summary>
        public Script Answer(string button)
        {
            steps.Enqueue((() => Mine().LastOrDefault(f => f.Visible && f.GetType().Name == "MessageBoxForm"), f =>
            {
                MessageBoxes.Add(f.Text);
                // Button captions are compared without their & mnemonic markers. If no button
                // matches, First throws and the step fails.
                f.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick();
            }));
            return this;
        }

        public void Run(Func<Form> open)
        {
            Exception error = null;
            // WinForms needs an STA thread. The dialog's own modal loop pumps the timer's
            // messages.
            var thread = new Thread(() =>
            {
                var timer = new System.Windows.Forms.Timer { Interval = 50 };
                deadline = DateTime.Now.AddSeconds(15);
                timer.Tick += (s, e) => Tick();
                timer.Start();
                // An exception thrown while building or showing the form is kept and rethrown
                // after the thread ends.
                try { open().ShowDialog(); } catch (Exception ex) { error = ex; }
                timer.Stop();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Gives the whole script one minute. Past that the dialog is left open, and the error
            // names the step failure or how many steps are left.
            if (!thread.Join(60000))
                throw new TimeoutException("dialog still open; " + (failure?.ToString() ?? steps.Count + " steps not run"));
            if (error != null || failure != null)
                ExceptionDispatchInfo.Capture(failure ?? error).Throw();
            // Leftover steps mean the dialog closed before they could run.
            if (steps.Count > 0)
                throw new InvalidOperationException(steps.Count + " steps not run");
        }

        private void Tick()
        {
            // After a failure, every tick closes the open forms again until the modal loop ends
            // and the timer stops.
            if (failure != null)
                CloseAll();
            if (checking || steps.Count == 0)
                return;
            checking = true;
            Form found;
            try
            {
                found = steps.Peek().Find();
            }
            finally
            {
                checking = false;
            }
            // ready when it is the top window of this thread, twice in a row (a closing window may still pump a tick)
            if (found != null && found != Mine().LastOrDefault(f => f.Visible))
                found = null;
            if (found == null || found != seen)
            {
                seen = found;
                // The deadline is checked only on ticks that find nothing ready.
                if (DateTime.Now > deadline)
                    Fail(new TimeoutException("step " + steps.Count + " from the end: its window did not open"));
                return;
            }
            seen = null;
            // The step is dequeued before its action runs, so the next ticks already look for the
            // next step's window.
            var step = steps.Dequeue();
            deadline = DateTime.Now.AddSeconds(15);
            // Posted, so that the timer keeps ticking while the action shows a modal window.
            found.BeginInvoke((Action)(() =>
            {
                try
                {
                    step.Act(found);
                }
                catch (Exception ex)
                {
                    Fail(ex);
                }
            }));
        }

        private void Fail(Exception ex)
        {
            // Only the first failure is kept, and clearing the queue stops any further step.
            failure = failure ?? ex;
            steps.Clear();
            CloseAll();
        }

        /// <summary>
        /// Forms of the current thread, in Application.OpenForms order, so the last visible one is
        /// the most recently opened.
        /// </summary>
        private static Form[] Mine() => Application.OpenForms.Cast<Form>().Where(f => !f.InvokeRequired).ToArray();

        private static void CloseAll()
        {
            // Closes the newest form first, so each modal dialog shuts before the form beneath it.
            foreach (Form f in Mine().Reverse())
                f.Close();
        }
    }

    internal static class Ui
    {
        /// <summary>
        /// Walks the base types because GetField with NonPublic does not return private fields
        /// declared on a base class. It throws MissingMemberException when no level has the field.
        /// </summary>
        public static T Get<T>(object o, string field)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic);
                if (f != null)
                    return (T)f.GetValue(o);
            }
            throw new MissingMemberException(o.GetType().Name, field);
        }

        /// <summary>Calls a protected On... method of a control, as a user's action would.</summary>
        public static object Call(object o, string method, params object[] args)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                // DeclaredOnly per level means the most derived declaration wins. Overloads are
                // told apart by parameter count only, not by types.
                MethodInfo m = t.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == method && x.GetParameters().Length == args.Length);
                if (m != null)
                    return m.Invoke(o, args);
            }
            throw new MissingMethodException(o.GetType().Name, method);
        }

        /// <summary>Chooses or types a value in a cell of the grid's first row.</summary>
        public static void Cella(DataGridView grid, int col, Action<Control> edit)
        {
            // Works on row 0 only. BeginEdit creates the editing control without selecting its
            // text. Marking the cell dirty lets EndEdit commit what the action set.
            grid.CurrentCell = grid[col, 0];
            grid.BeginEdit(false);
            edit(grid.EditingControl);
            grid.NotifyCurrentCellDirty(true);
            grid.EndEdit();
        }

        /// <summary>
        /// Raises the form's KeyDown as a pressed key would.
        /// </summary>
        public static void Key(Form form, Keys key) => Call(form, "OnKeyDown", new KeyEventArgs(key));

        public static void Toolbar(Form form, string tag)
        {
            // Uses the first MyToolBar placed directly on the form and picks the button by its
            // Tag.
            MyToolBar bar = form.Controls.OfType<MyToolBar>().First();
            Call(bar, "OnButtonClick", new ToolBarButtonClickEventArgs(bar.Buttons.Cast<ToolBarButton>().First(b => (string)b.Tag == tag)));
        }

        /// <summary>A new data folder with two commesse and three employees (Verdi left before 2026).</summary>
        public static ConfigurazioniSoftware Dati()
        {
            // Each call makes a new folder, so tests never share data files.
            string folder = Path.Combine(Path.GetTempPath(), "cal" + Guid.NewGuid().ToString("N"));
            var cfg = new ConfigurazioniSoftware(folder);
            File.WriteAllText(cfg.PercorsoFilesDB + "Commesse.xml", "<Commesse><Commessa><Codice>1</Codice><Descrizione>Cantiere Uno</Descrizione></Commessa>"
                + "<Commessa><Codice>2</Codice><Descrizione>Cantiere Due</Descrizione></Commessa></Commesse>");
            var dipendenti = new Dipendenti { ConfigurazioniSoftware = cfg };
            dipendenti.SaveOne(new DipendenteClass { Cognome = "Rossi", Nome = "Mario", DataAssunzione = new DateTime(2000, 1, 1) });
            dipendenti.SaveOne(new DipendenteClass { Cognome = "Bianchi", Nome = "Anna", DataAssunzione = new DateTime(2010, 1, 1) });
            dipendenti.SaveOne(new DipendenteClass { Cognome = "Verdi", Nome = "Luca", DataAssunzione = new DateTime(2001, 1, 1), DataLicenziamento = new DateTime(2025, 12, 31) });
            return cfg;
        }

        /// <summary>
        /// Builds an unsaved appointment whose employees are given by ID only.
        /// </summary>
        public static AppuntamentoClass Appuntamento(int commessa, DateTime data, string da, string a, params int[] dipendenti)
        {
            var app = new AppuntamentoClass { CommessaID = commessa, Data = data, OraDa = da, OraA = a };
            foreach (int d in dipendenti)
                app.AppuntamentoDipendenti.Add(new AppuntamentoDipendenteClass { IDDipendente = d });
            return app;
        }
    }
}
