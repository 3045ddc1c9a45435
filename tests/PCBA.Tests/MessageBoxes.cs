// Closes the WinForms message boxes a job opens (under Xvfb) and keeps their titles; a form the given
// answer handles (a dialog it fills in) is left to it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace PCBA.Tests
{
    public sealed class MessageBoxes : IDisposable
    {
        /// <summary>
        /// The closer thread adds titles and the test thread reads them. Adds are taken under a
        /// lock on the list itself.
        /// </summary>
        public readonly List<string> Titles = new List<string>();
        /// <summary>
        /// The field is volatile so the polling loop sees the false that Dispose writes from
        /// another thread.
        /// </summary>
        private volatile bool running = true;
        private readonly Thread closer;

        public MessageBoxes(Func<Form, bool> answer = null)
        {
            closer = new Thread(() =>
            {
                while (running)
                {
                    // ToList takes a snapshot, because closing a form changes OpenForms while it
                    // is being enumerated.
                    foreach (Form box in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
                    {
                        try
                        {
                            // Invoke runs the check and the close on the form's own UI thread. If
                            // a form closes between the snapshot and the Invoke, the call throws;
                            // the empty catch swallows that, and polling goes on.
                            box.Invoke((Action)(() =>
                            {
                                // If answer returns true, it has handled the form, so the form is
                                // neither recorded nor closed here.
                                if (answer == null || !answer(box))
                                {
                                    lock (Titles) Titles.Add(box.Text);
                                    box.Close();
                                }
                            }));
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // The loop polls every 100 ms, so a box stays open for at most about that
                    // long.
                    Thread.Sleep(100);
                }
            }) { IsBackground = true };
            closer.Start();
        }

        public void Dispose()
        {
            running = false;
            // Join returns once the loop next checks running, which takes at most one pass plus
            // its sleep.
            closer.Join();
        }
    }
}
