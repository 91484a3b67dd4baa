using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using FenleZo.UI.CE;

namespace LorneZo.Tests
{
    /// <summary>
    /// Closes every modal CustomMessageBox that opens while it lives, on whatever thread shows it,
    /// so a test never blocks on one. A background timer looks at the open forms every period (50 ms
    /// by default) and closes each box it has seen twice through its own thread (BeginInvoke),
    /// recording the message text of those shown on the thread that made it (the Director's own
    /// threads show boxes at any time); a slower closer so leaves a box to a faster one first.
    /// Use: <c>var texts = ModalBoxes.Run(() => ...);</c> or
    /// <c>using (var boxes = new ModalBoxes()) { ...; boxes.Messages ... }</c>.
    /// </summary>
    public sealed class ModalBoxes : IDisposable
    {
        private readonly List<string> m_messages = new List<string>();
        private readonly HashSet<Form> m_closing = new HashSet<Form>();
        private readonly HashSet<Form> m_seen = new HashSet<Form>();
        private readonly Thread m_thread = Thread.CurrentThread;
        private readonly System.Threading.Timer m_timer;

        public ModalBoxes(int period = 50)
        {
            m_timer = new System.Threading.Timer(Tick, null, period, period);
        }

        /// <summary>
        /// Message texts of the boxes closed so far, in the order they were closed.
        /// </summary>
        public List<string> Messages
        {
            get { lock (m_messages) { return new List<string>(m_messages); } }
        }

        /// <summary>
        /// Runs the action on the calling thread and returns the texts of the boxes it showed.
        /// </summary>
        public static List<string> Run(Action action)
        {
            using (ModalBoxes boxes = new ModalBoxes())
            {
                action();
                return boxes.Messages;
            }
        }

        public void Dispose()
        {
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                m_timer.Dispose(done);
                done.WaitOne(1000);
            }
        }

        private void Tick(object state)
        {
            List<Form> forms = new List<Form>();
            try
            {
                foreach (Form form in Application.OpenForms)
                    forms.Add(form);
            }
            catch (InvalidOperationException)
            {
                return; // the list changed under us: look again at the next tick
            }

            foreach (Form form in forms)
            {
                if (!(form is CustomMessageBox) || !form.IsHandleCreated || !form.Visible)
                    continue;
                lock (m_closing)
                {
                    if (m_seen.Add(form) || !m_closing.Add(form))
                        continue;
                }
                Form box = form;
                try
                {
                    box.BeginInvoke((MethodInvoker)delegate
                    {
                        foreach (Control control in box.Controls)
                        {
                            if (control is TextBox && Thread.CurrentThread == m_thread)
                                lock (m_messages) { m_messages.Add(control.Text); }
                        }
                        box.Close();
                    });
                }
                catch (InvalidOperationException)
                {
                    lock (m_closing) { m_closing.Remove(box); }
                }
            }
        }
    }
}
