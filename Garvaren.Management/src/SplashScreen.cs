using System.Drawing;
using System.Windows.Forms;
using Garvaren.Management;

namespace SplashScreen
{
    /// <summary>
    /// The status window shown while a long transfer runs. It is created, shown, updated and closed
    /// on the thread that calls it, and painted at once on each change, since that thread then goes
    /// on with the transfer. SetStatus may come before ShowSplashScreen, and CloseForm is safe when
    /// no window is shown. An OEM's own splash image
    /// (GarvarenEnvironment.FoundNewUISplashScreenFile) is shown above the status text.
    /// </summary>
    public static class SplashScreen
    {
        private static Form m_form;
        private static Label m_status;
        private static string m_statusText = "";

        public static void ShowSplashScreen()
        {
            if (m_form != null)
            {
                return;
            }
            Bitmap image = GarvarenEnvironment.Current.FoundNewUISplashScreenFile;
            m_form = new Form();
            m_form.Text = GarvarenEnvironment.Current.ProductName;
            m_form.FormBorderStyle = FormBorderStyle.FixedSingle;
            m_form.ControlBox = false;
            m_form.StartPosition = FormStartPosition.CenterScreen;
            m_form.ShowInTaskbar = false;
            m_form.TopMost = true;
            m_form.ClientSize = new Size(image != null ? image.Width : 400, (image != null ? image.Height : 0) + 60);

            m_status = new Label();
            m_status.Dock = DockStyle.Bottom;
            m_status.Height = 60;
            m_status.TextAlign = ContentAlignment.MiddleCenter;
            m_status.Text = m_statusText;
            m_form.Controls.Add(m_status);
            if (image != null)
            {
                PictureBox picture = new PictureBox();
                picture.Image = image;
                picture.Dock = DockStyle.Fill;
                m_form.Controls.Add(picture);
            }
            m_form.Show();
            m_form.Refresh();
            foreach (Control control in m_form.Controls)
            {
                control.Refresh();
            }
        }

        public static void SetStatus(string status)
        {
            m_statusText = status;
            if (m_form != null)
            {
                m_status.Text = status;
                m_status.Refresh();
            }
        }

        public static void CloseForm()
        {
            if (m_form != null)
            {
                m_form.Close();
                m_form = null;
            }
        }
    }
}
