/*
 * Lets tests run code that shows message boxes: wrap the code in a using block and read Messages
 * afterwards. Each timer tick snapshots the open forms, picks the visible boxes not already being
 * closed, and posts a close to each through BeginInvoke. The posted delegate reads the text,
 * records it and cancels the box. m_closing keeps a box from being posted twice across ticks. Both
 * collections are locked because ticks run on thread-pool threads.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Garvaren.Management.UI;

namespace Garvaren.Management.Tests.UI
{
    /// <summary>
    /// Closes every modal message box (the standard MessageBox and GARVARENMessageBox) that opens
    /// while it lives, so a test never blocks on one, and records each box's message text. A
    /// background timer looks at the open forms every 50 ms and closes each box on its own thread.
    /// </summary>
    public sealed class ModalBoxCloser : IDisposable
    {
        /// <summary>
        /// Reflection reaches the standard box's private text field. Where that nested type or
        /// field is absent, this is null and only GARVARENMessageBox boxes are recognised.
        /// </summary>
        private static readonly FieldInfo m_messageField = typeof(MessageBox)
            .GetNestedType("MessageBoxForm", BindingFlags.NonPublic)
            ?.GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);

        private readonly List<string> m_messages = new List<string>();
        private readonly HashSet<Form> m_closing = new HashSet<Form>();
        private readonly System.Threading.Timer m_timer;

        public ModalBoxCloser()
        {
            m_timer = new System.Threading.Timer(Tick, null, 50, 50);
        }

        public List<string> Messages
        {
            // Returns a copy, so callers can enumerate it while later ticks keep adding.
            get { lock (m_messages) { return new List<string>(m_messages); } }
        }

        public void Dispose()
        {
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                // Dispose with a wait handle signals done once the timer is gone and any running
                // callback has finished; the wait is capped at 1 s.
                m_timer.Dispose(done);
                done.WaitOne(1000);
            }
        }

        private void Tick(object state)
        {
            List<Form> forms = new List<Form>();
            try
            {
                // Enumerating throws InvalidOperationException if a form opens or closes
                // meanwhile; the tick then gives up and the next one tries again.
                foreach (Form form in Application.OpenForms)
                    forms.Add(form);
            }
            catch (InvalidOperationException)
            {
                return;
            }

            foreach (Form form in forms)
            {
                bool isBox = form is GARVARENMessageBox || (m_messageField != null && m_messageField.DeclaringType.IsInstanceOfType(form));
                if (!isBox || !form.IsHandleCreated || !form.Visible)
                    continue;
                lock (m_closing)
                {
                    // Add returns false for a box already posted for closing on an earlier tick.
                    if (!m_closing.Add(form))
                        continue;
                }
                Form box = form;
                try
                {
                    box.BeginInvoke((MethodInvoker)delegate
                    {
                        // Runs on the box's own thread, where its controls and fields can be read.
                        string text = box is GARVARENMessageBox ? box.Controls.Find("u_messageText", true)[0].Text
                                                                : (string)m_messageField.GetValue(box);
                        lock (m_messages) { m_messages.Add(text); }
                        box.DialogResult = DialogResult.Cancel;
                        box.Close();
                    });
                }
                catch (InvalidOperationException)
                {
                    // BeginInvoke failed, for example because the handle is gone, so the box is
                    // forgotten and a later tick may try it again.
                    lock (m_closing) { m_closing.Remove(box); }
                }
            }
        }
    }
}
