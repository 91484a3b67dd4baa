using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Brarimex.Utilities;

namespace Brarimex.Messaging
{
    /// <summary>
    /// Excerpt: 
    ///		An invisible window that handles our windows message events
    ///		It takes raw window messages and converts them into queued events
    ///		in C#.  C# does not support window messages, only mouse and keyboard events
    /// </summary>
    internal class HiddenForm : System.Windows.Forms.Form
    {
        // Our message number from Windows
        private const int WM_EVENT = 0x0401;

        // Our encapsulation class for assigning message mappers to events
        // so we can do some parsing in our Wndproc
        public class QueuedMessage
        {
            /// <summary>
            /// Pairs each event with its subscriber's mapper, so one window serves every UI-thread
            /// subscriber.
            /// </summary>
            public MessageMapper MessageMapper;
            public object Message;
        }

        // The event queue inside this window
        private System.Collections.Generic.Queue<object> m_messages;


        // Our handle for PostMessage
        private IntPtr m_handle;

        private System.Windows.Forms.Timer u_timer;
        private System.ComponentModel.Container components;


        public HiddenForm()
        {
            // Our "empty" window
            InitializeComponent();

            // Our message queue
            m_messages = new  System.Collections.Generic.Queue<object>(16);

            // We don't want that window to be anywhere but on the screen out of view
            SizeForm();
        }

        private void SizeForm()
        {
            // Force our window off the screen and with no size
            Left = -100;
            // A negative position and zero size keep the window out of view. It still has to be
            // shown once so its handle exists.
            Top = -100;
            Width = 0;
            Height = 0;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.u_timer = new System.Windows.Forms.Timer();
            this.SuspendLayout();
            // 
            // u_timer
            // 
            this.u_timer.Tick += new System.EventHandler(this.u_timer_Tick);
            // 
            // HiddenForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.Name = "HiddenForm";
            this.Text = "HiddenForm";
            this.Load += new System.EventHandler(this.HiddenForm_Load);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// MessageManager calls Show in its constructor, so Load runs and m_handle is set before
        /// any queue can be opened.
        /// </summary>
        private void HiddenForm_Load(object sender, System.EventArgs e)
        {
            // Force the size to no screen visible
            SizeForm();

            // Grab our handle for PostMessage to be thread safe. Note that
            //		once we ask for the handle, itmax waits for it to be created
            //		so we don't have to check for it to be created.
            m_handle = Handle;
        }

        /// <summary>
        /// Called by the message queues to post events to inside their threads
        /// </summary>
        /// <param name="messageMapper">Delgates to call</param>
        /// <param name="message">Data for the event</param>
        public void EnqueueMessageFromThread(MessageMapper messageMapper, object message)
        {
            // Our wrapper so we can attach the delegate and the object
            QueuedMessage queuedMessage = new QueuedMessage();
            queuedMessage.MessageMapper = messageMapper;
            queuedMessage.Message = message;

            // Safely lock and add our message
            lock (m_messages)
            {
                // Worker threads enqueue while the UI thread drains, hence the lock. The
                // PostMessage that follows uses the handle stored at load, not the Handle
                // property, from the posting thread.
                m_messages.Enqueue(queuedMessage);
            }

            // Inform the window that we have an event to process
            ImportMethods.PostMessage(m_handle, WM_EVENT, 0, 0);
        }

        private void u_timer_Tick(object sender, System.EventArgs e)
        {
            // Extract and process our messages
            ExtractMessageFromQueue();
        }

        /// <summary>
        /// WM_EVENT sits in the WM_USER range reserved for a window's private messages.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // One WM_EVENT drains everything queued, so later WM_EVENTs for already-drained items
            // find an empty queue.
            if (m.Msg == WM_EVENT)
            {
                // Extract and process events
                ExtractMessageFromQueue();
            }
            else
            {
                // Pass everything that doesn't have anything to do with
                // us to the base class
                base.WndProc(ref m);
            }
        }

        private void ExtractMessageFromQueue()
        {
            object[] messages = null;

            // Take ownership of our events, convert to an array and empty
            // our queue
            lock (m_messages)
            {
                // Snapshot and clear under the lock, then run handlers outside it. Handlers can
                // post further events without blocking, and those wait for the next message.
                messages = m_messages.ToArray();
                m_messages.Clear();
            }

            // Send the events off to their proper handlers
            for (int x = 0; x < messages.Length; x++)
            {
                QueuedMessage queuedMessage = (QueuedMessage)messages[x];
                // Entries without a mapper are skipped.
                if (queuedMessage.MessageMapper != null)
                {
                    queuedMessage.MessageMapper.ProcessMessage(queuedMessage.Message);
                }
            }
        }
    }
}
