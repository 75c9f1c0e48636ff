/*
 * Waiting shows a progress window while the caller works. WaitingStart blocks its thread in its
 * own message loop, so it is run on a separate thread. The caller advances ActiveOperation, and a
 * 100 ms timer polls that volatile field to show each operation and fill the bar over its expected
 * seconds. The window closes once ActiveOperation reaches the number of operations. The two lists
 * are read from the window's thread, so they are filled before starting. IsAlive stays true until
 * the loop ends.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Configurazioni
{
    /// <summary>
    /// The "please wait" window, run on its own thread (WaitingStart) while the caller works:
    /// it shows the operation OperationsInProgress[ActiveOperation] with a bar that fills in the seconds
    /// LastExecutionProgress gives for it, and closes when the caller has moved ActiveOperation past the last one.
    /// </summary>
    public class Waiting
    {
        private volatile bool _IsAlive;
        private volatile int _ActiveOperation;

        public ConfigurazioniSoftware ConfigurazioniSoftware { get; set; }
        /// <summary>
        /// Expected seconds of each operation, by the same index as OperationsInProgress.
        /// </summary>
        public List<int> LastExecutionProgress { get; } = new List<int>();
        public List<string> OperationsInProgress { get; } = new List<string>();

        public int ActiveOperation
        {
            get => _ActiveOperation;
            set => _ActiveOperation = value;
        }

        public bool IsAlive => _IsAlive;

        public void WaitingStart()
        {
            _IsAlive = true;
            try
            {
                var form = new Form { FormBorderStyle = FormBorderStyle.FixedToolWindow, StartPosition = FormStartPosition.CenterScreen, ControlBox = false, ShowInTaskbar = false, TopMost = true, Size = new Size(420, 110) };
                var etichetta = new Label { Dock = DockStyle.Top, Height = 40, TextAlign = ContentAlignment.MiddleCenter };
                var barra = new ProgressBar { Dock = DockStyle.Bottom, Height = 24, Maximum = 1000 };
                form.Controls.Add(etichetta);
                form.Controls.Add(barra);
                DateTime inizio = DateTime.Now;
                int operazione = -1;
                var timer = new Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    // Reaching or passing the count is the signal to close. A value that skips
                    // ahead closes the window at once.
                    if (_ActiveOperation >= OperationsInProgress.Count)
                    {
                        timer.Stop();
                        form.Close();
                        return;
                    }
                    // On each change of operation the label is updated and the bar restarts from
                    // zero.
                    if (operazione != _ActiveOperation)
                    {
                        operazione = _ActiveOperation;
                        inizio = DateTime.Now;
                        etichetta.Text = OperationsInProgress[operazione];
                    }
                    // A missing entry counts as 60 seconds, and 0 or a negative one as 1. For
                    // example, 5 seconds into a 20-second operation gives 5 / 20 × 1000 = 250.
                    double secondi = operazione < LastExecutionProgress.Count ? Math.Max(1, LastExecutionProgress[operazione]) : 60;
                    // Capped at the maximum, so an operation that overruns its estimate shows a
                    // full bar.
                    barra.Value = (int)Math.Min(barra.Maximum, (DateTime.Now - inizio).TotalSeconds / secondi * barra.Maximum);
                };
                form.Text = ConfigurazioniSoftware?.Constants.Application.NomeSoftware;
                form.Load += (s, e) => timer.Start();
                // Blocks until the timer closes the form.
                Application.Run(form);
                timer.Dispose();
            }
            finally
            {
                // Cleared even if building or running the window throws, so IsAlive never stays
                // true.
                _IsAlive = false;
            }
        }
    }
}
