using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Garvaren.Management;

namespace SplashScreen
{
    /// <summary>
    /// The status window shown while a long transfer runs. It lives on its own thread, so it keeps
    /// painting while the caller's thread is busy. SetStatus may come before ShowSplashScreen, and
    /// CloseForm is safe when no window is shown. An OEM's own splash image
    /// (GarvarenEnvironment.FoundNewUISplashScreenFile) is shown above the status text.
    /// </summary>
    public static class SplashScreen
    {
        private static readonly object m_lock = new object();
        private static Thread m_thread;
        private static Form m_form;
        private static Label m_status;
        private static string m_statusText = "";

        public static void ShowSplashScreen()
        {
            ManualResetEvent shown = new ManualResetEvent(false);
            Bitmap image = GarvarenEnvironment.Current.FoundNewUISplashScreenFile;
            string title = GarvarenEnvironment.Current.ProductName;
            lock (m_lock)
            {
                if (m_thread != null)
                {
                    return;
                }
                m_thread = new Thread(() => RunForm(image, title, shown));
                m_thread.IsBackground = true;
                m_thread.SetApartmentState(ApartmentState.STA);
                m_thread.Start();
            }
            shown.WaitOne(5000);
        }

        public static void SetStatus(string status)
        {
            lock (m_lock)
            {
                m_statusText = status;
                if (m_form != null && m_form.IsHandleCreated)
                {
                    m_form.BeginInvoke(new MethodInvoker(() => m_status.Text = status));
                }
            }
        }

        public static void CloseForm()
        {
            Thread thread;
            lock (m_lock)
            {
                thread = m_thread;
                m_thread = null;
                if (m_form != null && m_form.IsHandleCreated)
                {
                    m_form.BeginInvoke(new MethodInvoker(m_form.Close));
                }
                m_form = null;
            }
            if (thread != null && thread != Thread.CurrentThread)
            {
                thread.Join(5000);
            }
        }

        private static void RunForm(Bitmap image, string title, ManualResetEvent shown)
        {
            Form form = new Form();
            form.Text = title;
            form.FormBorderStyle = FormBorderStyle.FixedSingle;
            form.ControlBox = false;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.ShowInTaskbar = false;
            form.TopMost = true;
            form.ClientSize = new Size(image != null ? image.Width : 400, (image != null ? image.Height : 0) + 60);

            Label status = new Label();
            status.Dock = DockStyle.Bottom;
            status.Height = 60;
            status.TextAlign = ContentAlignment.MiddleCenter;
            form.Controls.Add(status);
            if (image != null)
            {
                PictureBox picture = new PictureBox();
                picture.Image = image;
                picture.Dock = DockStyle.Fill;
                form.Controls.Add(picture);
            }

            // A CloseForm that came before the window was up closes it as soon as it shows.
            form.Shown += delegate
            {
                lock (m_lock)
                {
                    status.Text = m_statusText;
                    if (m_form != form)
                    {
                        form.Close();
                    }
                }
                shown.Set();
            };

            lock (m_lock)
            {
                if (m_thread != Thread.CurrentThread)
                {
                    shown.Set();
                    return;
                }
                m_form = form;
                m_status = status;
            }
            Application.Run(form);
            shown.Set();
        }
    }
}
