/*
 * Shows one production line as a picture. It draws a rising row of print-controller panels, a
 * conveyor-direction arrow with short left/right labels, and sensor and encoder icons for the
 * first controller. OnSelectedLineChanged stores the chosen line in m_line and calls PopulateUI.
 * PopulateUI throws away every child control and builds the whole layout again from that line's
 * configuration. The two Get*Info helpers read the first controller's sensor and encoder settings
 * and turn them into embedded bitmap resource names. An empty name means no icon is added.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Brarimex.Resources;
using LorneZo.Configuration;
using Garvaren.Interface;
using Garvaren.Management.Properties;

namespace Garvaren.Management.UI.Controls
{
    /// <summary>
    /// Stays blank apart from the designer's arrow until OnSelectedLineChanged supplies a line. It
    /// lays itself out only when the selected line changes, not when it is resized.
    /// </summary>
    public class LineStatus : System.Windows.Forms.UserControl
	{
        /// <summary>
        /// The line being shown. While it is null, PopulateUI only clears the control, and the
        /// Get*Info helpers must not be called.
        /// </summary>
        private LorneZo.Configuration.LineConfig m_line;

        /// <summary>
        /// Arrow picture box created by the designer. The first PopulateUI removes and disposes it
        /// along with every other child control.
        /// </summary>
        private System.Windows.Forms.PictureBox u_conveyorDirection;

        private System.ComponentModel.IContainer components = null;

        

        /// <summary>
        /// Control constructor
        /// </summary>
        public LineStatus()
        {
            // Starts with no line, so nothing is built until a selection event arrives.
            m_line = null;
            InitializeComponent();
        }
       
        /// <summary>
        /// Populate the UI with controls based on the selected line.
        /// </summary>
		private void PopulateUI()
        {
            // Clear the UI of all old controls and release them with their images.
            while (Controls.Count > 0)
            {
                // Always takes index 0, because RemoveAt shifts the remaining children down. The
                // loop ends when the collection is empty.
                Control oldControl = Controls[0];
                Controls.RemoveAt(0);
                // The image is detached before it is disposed, so the picture box never paints a
                // disposed bitmap. Only PictureBox children own images this way.
                PictureBox oldPicture = oldControl as PictureBox;
                if (oldPicture != null && oldPicture.Image != null)
                {
                    Image oldImage = oldPicture.Image;
                    oldPicture.Image = null;
                    oldImage.Dispose();
                }
                oldControl.Dispose();
            }

            if (m_line != null)
            {
                // Get relative to the client area of the control...
                Rectangle clientRect = this.ClientRectangle;
                // Shrinks the area by 1 pixel on the left and right and 3 on the top and bottom.
                // For the designer size 243x190 this gives X=1, Y=3, Width=241, Height=184.
                clientRect.Inflate(-1, -3);

                // Based on the size of the control...
                // Size of each controller control is based on:
                //      1/4 of client width
                //      1/4 of client height + 60% of that + size of the name control.
                Graphics g = this.CreateGraphics();
                Font nameFont = new Font("Arial", 8, FontStyle.Regular);
                // Only the height of this sample text is used. It reserves room for a name line in
                // each controller panel.
                SizeF textSize = g.MeasureString("jet Engine 1", nameFont);
                nameFont.Dispose();
                g.Dispose();

                int controllerControlHeight = clientRect.Height / 4;
                // Adds 0.15*4 = 0.6 of the quarter height. With Height 184: 184/4=46, 46*0.6=27.6
                // truncates to 27, giving 73 before the text height is added.
                controllerControlHeight += (int)(controllerControlHeight * 0.15 * 4);
                controllerControlHeight += (int)textSize.Height;
                    
                // With Width 241 this is 60, so four controllers take 240 pixels and fit across
                // the area.
                int controllerControlWidth = clientRect.Width / 4;

                int controllerControlLeft = clientRect.Left;
                // The first panel rests on the bottom edge of the inset area. Later panels step
                // upward from there.
                int controllerControlTop = clientRect.Bottom - controllerControlHeight;
                // Each panel sits 30% of a panel height higher than the one before. For a panel
                // height of 90 the step is 27, so the row climbs from left to right.
                int controllerControlOffset = (int)(0.3 * controllerControlHeight);


                foreach (PrintControllerConfig controllerConfig in m_line.PrintControllerConfigs)
                {
                    // Create a controller control
                    PrintControllerStatus controllerStatus = new PrintControllerStatus();
                    controllerStatus.Location = new Point(controllerControlLeft, controllerControlTop);
                    controllerStatus.Size = new Size(controllerControlWidth, controllerControlHeight);
                    // Location and size are set before Initialize, so the panel already has its
                    // final bounds when it takes its configuration.
                    controllerStatus.Initialize(controllerConfig);

                    Controls.Add(controllerStatus);

                    // Adjust the position of the next control
                    controllerControlLeft += controllerControlWidth;
                    controllerControlTop -= controllerControlOffset;
                }

                // Create the control for the conveyor direction 
                string resourceName = String.Format("Garvaren.Management.Resources.{0}.bmp", m_line.ConveyorDirection.ToString());
                PictureBox conveyorDirection = new PictureBox();
                conveyorDirection.Image = ResourceLoader.LoadBitmap(resourceName);
                conveyorDirection.Size = conveyorDirection.Image.Size;
                // Centres the arrow horizontally and sits it on the bottom edge of the inset area.
                conveyorDirection.Location = new Point(
                    clientRect.X + (clientRect.Width / 2) - (conveyorDirection.Width / 2),
                    clientRect.Bottom - conveyorDirection.Height);

                Controls.Add(conveyorDirection);

                Font directionFont = new Font("Arial", 9, FontStyle.Regular);
                System.Windows.Forms.Label directionLeft = new Label();
                // The left label is 15 pixels wide and ends exactly at the arrow's left edge,
                // raised 2 pixels above the arrow's top.
                directionLeft.Location = new Point(conveyorDirection.Left - 15, conveyorDirection.Top - 2);
                directionLeft.Width = 15;
                directionLeft.Font = directionFont;
                // The zh-CHS resource name selects the _CHS label strings. Every other value uses
                // the default strings.
                if (GarvarenEnvironment.Current.ResourceName == "zh-CHS")
                {
                    directionLeft.Text = Resources.LeftShortLabel_CHS;
                }
                else
                {
                    directionLeft.Text = Resources.LeftShortLabel;
                }

                Controls.Add(directionLeft);

                System.Windows.Forms.Label directionRight = new Label();
                directionRight.Location = new Point(conveyorDirection.Right + 2, conveyorDirection.Top - 2);
                directionRight.Font = directionFont;
                directionRight.TextAlign = ContentAlignment.TopLeft;
                directionRight.Width = 15;
                if (GarvarenEnvironment.Current.ResourceName == "zh-CHS")
                {
                    directionRight.Text = Resources.RightShortLabel_CHS;
                }
                else
                {
                    directionRight.Text = Resources.RightShortLabel;
                }

                Controls.Add(directionRight);
                // In WinForms, controls added later sit lower in the z-order. This lifts the right
                // label above any controller panel that overlaps it.
                directionRight.BringToFront();

                // Create the sensor and encoder icons for the first print controller 
                int iconLeft = 0;
                int iconTop = 0;

                string sensorIcon;
                string sensorPageTrackingIcon;
                // Only controller 0 gets sensor and encoder icons. A line with no controllers
                // returns empty names, so no icons are added.
                GetSensorInfo(0, out sensorIcon, out sensorPageTrackingIcon);
                if (sensorIcon.Length > 0)
                {
                    PictureBox sensor = new PictureBox();
                    sensor.Image = ResourceLoader.LoadBitmap(sensorIcon);
                    sensor.Size = sensor.Image.Size;
                    sensor.Location = new Point(iconLeft, iconTop);

                    Controls.Add(sensor);

                    // Uses the sensor's own size because its location is (0,0). The page-tracking
                    // icon goes below it and the encoder to its right.
                    iconTop = sensor.ClientRectangle.Bottom + 1;
                    iconLeft = sensor.ClientRectangle.Right + 1;
                }

                if (sensorPageTrackingIcon.Length > 0)
                {
                    PictureBox pageTracking = new PictureBox();
                    pageTracking.Image = ResourceLoader.LoadBitmap(sensorPageTrackingIcon);
                    pageTracking.Size = pageTracking.Image.Size;
                    // Stays at the left edge, under the sensor icon when one exists, otherwise at
                    // the top.
                    pageTracking.Location = new Point(0, iconTop);

                    Controls.Add(pageTracking);
                }

                string encoderIcon;
                string encoderLabel;
                GetEncoderInfo(0, out encoderIcon, out encoderLabel);
                if (encoderIcon.Length > 0)
                {
                    PictureBox encoder = new PictureBox();
                    encoder.Image = ResourceLoader.LoadBitmap(encoderIcon);
                    encoder.Size = encoder.Image.Size;
                    encoder.Location = new Point(iconLeft, 0);

                    Controls.Add(encoder);

                    // Moves the label row to just below the encoder. If there is no encoder,
                    // iconTop keeps the value set by the sensor step.
                    iconTop = encoder.ClientRectangle.Bottom + 1;
                }

                if (encoderLabel.Length > 0)
                {
                    System.Windows.Forms.Label label = new Label();
                    label.Text = encoderLabel;
                    label.Location = new Point(iconLeft, iconTop);
                    label.Font = new Font("Arial", 8, FontStyle.Regular);

                    Controls.Add(label);
                }
            }
        }

        /// <summary>
        /// Respond to the currently selected line changing.  Refresh the display.
        /// </summary>
        /// <param name="eventData"></param>
        public void OnSelectedLineChanged(object eventData)
        {
            // Any other payload type throws InvalidCastException. A null SelectedLine leaves
            // m_line null, and the control ends up empty.
            SelectedLineChangedEvent selectedLineEvent = (SelectedLineChangedEvent)eventData;
            m_line = (LorneZo.Configuration.LineConfig)selectedLineEvent.SelectedLine;
            // Rebuilds right away on the calling thread, which has to be the control's UI thread.
            PopulateUI();
        }

        /// <summary>
        /// Leaves both outputs as empty strings when the index is past the last controller or the
        /// mode gets no image. For example, TwoChannel with reversed inputs and resampling at 300
        /// gives "Garvaren.Management.Resources.EncoderTwoChannelReverseInput.bmp" and "300 dpi".
        /// </summary>
        private void GetEncoderInfo(int printControllerIndex, out string bitmapResourceName, out string encoderLabel)
        {
            bitmapResourceName = "";
            encoderLabel = "";

            string bitmapName = "";
            if (printControllerIndex < m_line.PrintControllerConfigs.Count) 
            {
                EncoderConfig encoderConfig = m_line.PrintControllerConfigs[printControllerIndex].Encoder;

                // Choose an encoder image...
                switch (encoderConfig.ModeSelect)
                {
                    case EncoderConfig.Mode.OneChannel:
                        bitmapName = "EncoderSingleChannel";
                        // Only the one- and two-channel modes produce a dpi label. The sensor and
                        // auto modes never do.
                        if (encoderConfig.EnableResample)
                        {
                            encoderLabel = String.Format("{0} dpi", encoderConfig.ResampleDpi);
                        }
                        break;

                    case EncoderConfig.Mode.TwoChannel:
                        // Reversed inputs only change which two-channel image is used. The
                        // resample label is decided the same way either way.
                        if (encoderConfig.EnableIputsReversed)
                        {
                            bitmapName = "EncoderTwoChannelReverseInput";
                        }
                        else
                        {
                            bitmapName = "EncoderTwoChannel";
                        }

                        if (encoderConfig.EnableResample)
                        {
                            encoderLabel = String.Format("{0} dpi", encoderConfig.ResampleDpi);
                        }
                        break;

                    case EncoderConfig.Mode.SensorSensor:
                        {
                            bitmapName = "EncoderSensorInput";
                            break;
                        }

                    case EncoderConfig.Mode.AutoEncoder:
                        {
                            bitmapName = "EncoderAuto";
                            break;
                        }
                }

                // A mode with no case above leaves bitmapName empty, so no resource name is
                // formed.
                if (bitmapName.Length > 0)
                {
                    bitmapResourceName = String.Format("Garvaren.Management.Resources.{0}.bmp", bitmapName);
                }
            }
        }

        /// <summary>
        /// Leaves both outputs empty when the index is past the last controller. Only
        /// the five sensor inputs and fixed repeat produce a sensor icon. The page-tracking icon
        /// depends on TrackPageSize alone, so it can appear without a sensor icon.
        /// </summary>
        private void GetSensorInfo(int printControllerIndex, out string bitmapResourceName, out string pageTrackingBitmap)
        {
            bitmapResourceName = "";
            pageTrackingBitmap = "";
            
            if (printControllerIndex < m_line.PrintControllerConfigs.Count)
            {
                SensorConfig sensorConfig = m_line.PrintControllerConfigs[printControllerIndex].Sensor;
                string bitmapName = "";
                switch (sensorConfig.InputSelect)
                {
                    case SensorConfig.SensorInput.Input0:
                    case SensorConfig.SensorInput.Input1:
                    case SensorConfig.SensorInput.Input2:
                    case SensorConfig.SensorInput.Input3:
                    case SensorConfig.SensorInput.Input4:
                        // DarkON picks the DarkOn image family. TriggerOnTrailingEdge then swaps
                        // rising for falling, giving four possible images for inputs 0 to 4.
                        if (sensorConfig.DarkON)
                        {
                            bitmapName = "SensorRisingEdgeDarkOn";
                            if (sensorConfig.TriggerOnTrailingEdge)
                            {
                                bitmapName = "SensorFallingEdgeDarkOn";
                            }
                        }
                        else
                        {
                            bitmapName = "SensorRisingEdge";
                            if (sensorConfig.TriggerOnTrailingEdge)
                            {
                                bitmapName = "SensorFallingEdge";
                            }
                        }
                        break;

                    case SensorConfig.SensorInput.FixedRepeat:
                        bitmapName = "SensorAuto";
                        break;
                }

                if (bitmapName.Length > 0)
                {
                    // Same naming scheme as the conveyor and encoder images: the namespace prefix,
                    // the image name and ".bmp".
                    bitmapResourceName = String.Format("Garvaren.Management.Resources.{0}.bmp", bitmapName);
                }

                if (sensorConfig.TrackPageSize)
                {
                    pageTrackingBitmap = "Garvaren.Management.Resources.SensorPageTracking.bmp";
                }
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Child controls are released by base.Dispose. Only the designer's component container
            // is disposed here, and only on an explicit dispose.
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LineStatus));
            this.u_conveyorDirection = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.u_conveyorDirection)).BeginInit();
            this.SuspendLayout();
            // 
            // u_conveyorDirection
            // 
            this.u_conveyorDirection.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.u_conveyorDirection.Image = ((System.Drawing.Image)(resources.GetObject("u_conveyorDirection.Image")));
            this.u_conveyorDirection.Location = new System.Drawing.Point(100, 160);
            this.u_conveyorDirection.Name = "u_conveyorDirection";
            this.u_conveyorDirection.Size = new System.Drawing.Size(48, 22);
            this.u_conveyorDirection.TabIndex = 0;
            this.u_conveyorDirection.TabStop = false;
            // 
            // LineStatus
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.u_conveyorDirection);
            this.Name = "LineStatus";
            this.Size = new System.Drawing.Size(243, 190);
            ((System.ComponentModel.ISupportInitialize)(this.u_conveyorDirection)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
