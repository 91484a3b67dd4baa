/*
 * Custom WinForms control that draws a schematic of one print controller. It shows a top strip
 * with stack-light and bulk-ink images, the controller's name, a jet-engine status bar, and each
 * pen as a rectangle stepped up and to the right by its pen number. Until Initialize receives a
 * PrintControllerConfig, only a white fill is drawn. That call computes the layout fields from the
 * current client size and enlarges the control upward by STACK_LIGHT_HEIGHT. OnPaint renders into
 * an off-screen bitmap and copies it to the screen in one step, and status colors are fixed at
 * dark gray.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

using Garvaren.Interface;

using Brarimex;
using Brarimex.Resources;

using LorneZo;
using LorneZo.Configuration;

namespace Garvaren.Management.UI.Controls
{
    public class PrintControllerStatus : Control, IBrarimexControl
    {
        /// <summary>
        /// Fraction of the jet-engine area height by which each next pen is raised.
        /// </summary>
        private const double PEN_HEIGHT_DIFF = 0.08;
        private const double PEN_WIDTH = 0.25;
        /// <summary>
        /// Height in pixels of the top strip holding the stack-light and bulk-ink images;
        /// InitializeDrawingVariables adds it to the control's height.
        /// </summary>
        private const int STACK_LIGHT_HEIGHT = 34;

        /// <summary>
        /// Set only through Initialize; while it is null, OnPaint draws a blank white control.
        /// </summary>
        private PrintControllerConfig m_printController;

        private Point m_mouseLocation;

        /// <summary>
        /// These layout rectangles and pen metrics are computed in InitializeDrawingVariables and
        /// only read while painting.
        /// </summary>
        private Rectangle m_jetEngineRect;
        private Rectangle m_nameRect;
        private Rectangle m_topStatusRect;
        private int m_fontHeight;
        private int m_firstPenTop;
        /// <summary>
        /// Vertical step between adjacent pens, in pixels.
        /// </summary>
        private int m_penHeightDiff;
        private int m_penWidth;
        private int m_penHeight;
        /// <summary>
        /// Insets applied to each pen cell so that neighboring pens don't touch.
        /// </summary>
        private int m_penXMargin;
        private int m_penYMargin;
        
        System.ComponentModel.IContainer components = null;

        public PrintControllerStatus()
        {
            m_printController = null;
            m_mouseLocation = new Point();

            InitializeComponent();
        }

        /// <summary>
        /// Left empty because OnPaint covers the whole client area with its bitmap, so erasing
        /// first would only add flicker.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            // The bitmap matches the current client size; drawing into it and copying once keeps
            // partly drawn frames off the screen.
            Bitmap bufferBitmap = new Bitmap(this.ClientRectangle.Width, this.ClientRectangle.Height);
            Graphics bufferGraphics = Graphics.FromImage(bufferBitmap);
            SolidBrush whiteBrush = new SolidBrush(Color.White);
            bufferGraphics.FillRectangle(whiteBrush, 0, 0, bufferBitmap.Width, bufferBitmap.Height);
            whiteBrush.Dispose();

            if (m_printController != null) 
            {
                Font font = new Font("Arial", 8, FontStyle.Regular);
                SolidBrush blackBrush = new SolidBrush(Color.Black);

                if (m_printController.EnableStackLight)
                {
                    DrawStackLight(bufferGraphics);
                }

                if (m_printController.EnableBulkInkEmptyAlarm)
                {
                    DrawBulkInkStatus(bufferGraphics);
                }

                string name = m_printController.Name;
                // An empty Name falls back to ShortName.
                if (name.Length == 0)
                {
                    name = m_printController.ShortName;
                }
                StringFormat nameFormat = new StringFormat();
                nameFormat.Alignment = StringAlignment.Center;
                bufferGraphics.DrawString(name, font, blackBrush, m_nameRect, nameFormat);
                nameFormat.Dispose();

                // The engine bar and pens are drawn after the top-strip images and the name.
                DrawJetEngineStatus(bufferGraphics);
                DrawPens(bufferGraphics, font, blackBrush);

                font.Dispose();
                blackBrush.Dispose();
            }

            pe.Graphics.DrawImage(bufferBitmap, 0, 0, this.ClientRectangle, GraphicsUnit.Pixel);
            bufferGraphics.Dispose();
            bufferBitmap.Dispose();
        }

        /// <summary>
        /// Draws the bulk-ink image in the top strip's right corner, bottom-aligned; nothing is
        /// drawn if the resource doesn't load.
        /// </summary>
        private void DrawBulkInkStatus(Graphics gOff)
        {
            Image image = ResourceLoader.LoadBitmap("Garvaren.Management.Resources.BulkInkStatusGreen.bmp");
            if (image != null)
            {
                int x = m_topStatusRect.Right - image.Width - 1;
                int y = m_topStatusRect.Bottom - image.Height + 1;

                gOff.DrawImage(image, x, y);

                image.Dispose();
            }
        }

        /// <summary>
        /// Draws the stack-light image at the top strip's left edge, bottom-aligned with the strip.
        /// </summary>
        private void DrawStackLight(Graphics gOff)
        {
            Image image = ResourceLoader.LoadBitmap("Garvaren.Management.Resources.StackLight.bmp");
            if (image != null)
            {
                int x = m_topStatusRect.X + 1;
                int y = m_topStatusRect.Bottom - image.Height + 1;

                gOff.DrawImage(image, x, y);

                image.Dispose();
            }
        }

        /// <summary>
        /// The engine bar spans the top tenth of m_jetEngineRect. It is outlined first and then
        /// filled, so the fill covers the inner half of the 2-pixel outline.
        /// </summary>
        private void DrawJetEngineStatus(Graphics gOff)
        {
            // Only engines that are not print-controller derivatives get the black stepped
            // backdrop behind the pens.
            if (!m_printController.JetEngineType.IsPrintControllerDerivative())
            {
                DrawImagerBackground(gOff);
            }

            Rectangle engineRect = new Rectangle(
                m_jetEngineRect.X,
                m_jetEngineRect.Y,
                m_jetEngineRect.Width,
                (int)(m_jetEngineRect.Height * 0.1));

            Pen blackPen = new Pen(Color.Black, 2.0f);
            gOff.DrawRectangle(blackPen, engineRect);

            SolidBrush brush = new SolidBrush(GetJetEngineStatusColor());
            gOff.FillRectangle(brush, engineRect);
            brush.Dispose();
            blackPen.Dispose();
        }

        /// <summary>
        /// Fills a black three-step polygon behind the first three pen positions. Each step is
        /// m_penWidth wide and m_penHeightDiff higher than the last, and the bottom edge sits
        /// m_penHeight below the first pen's top.
        /// </summary>
        private void DrawImagerBackground(Graphics gOff)
        {
            int imagingX = m_jetEngineRect.Left + m_penXMargin;
            int imagingY = m_firstPenTop + m_penYMargin;

            int steppedX = imagingX + m_penWidth;
            int steppedY = imagingY - m_penHeightDiff;

            int leadingX = steppedX + m_penWidth;
            int leadingY = steppedY - m_penHeightDiff;

            // Subtracting the margin puts the right edge at the outer edge of the third pen cell,
            // m_jetEngineRect.Left plus three times m_penWidth.
            int leadTopX = leadingX + m_penWidth - m_penXMargin;
            int leadBottomY = imagingY + m_penHeight;

            Point[] points = new Point[9];
            points[0] = new Point(imagingX, imagingY);

            points[1] = new Point(steppedX, imagingY);
            points[2] = new Point(steppedX, steppedY);

            points[3] = new Point(leadingX, steppedY);
            points[4] = new Point(leadingX, leadingY);

            points[5] = new Point(leadTopX, leadingY);
            points[6] = new Point(leadTopX, leadBottomY);

            points[7] = new Point(imagingX, leadBottomY);
            points[8] = new Point(imagingX, imagingY);

            Pen blackPen = new Pen(Color.Black, 2.0f);
            SolidBrush blackBrush = new SolidBrush(Color.Black);
            gOff.FillPolygon(blackBrush, points);

            blackBrush.Dispose();
            blackPen.Dispose();
        }

        /// <summary>
        /// Walks the pens of each pen group in group order and places each pen by its pen number,
        /// not by its loop position.
        /// </summary>
        private void DrawPens(Graphics gOff, Font font, SolidBrush blackBrush)
        {
            Pen blackPen = new Pen(Color.Black);
            Rectangle lastPenRect = new Rectangle();

            PenLetter[] printOrder = m_printController.GetPenOrder();

            foreach (PenGroupConfig groupConfig in m_printController.PenGroupConfigs)
            {
                foreach (PenConfig penConfig in m_printController.GetPens(groupConfig.FirstPen, groupConfig.NumberOfPens))
                {
                    // GetPenNumber is 1-based, so index 0 is the leftmost, lowest pen.
                    int index = m_printController.GetPenNumber(penConfig.PenLetter) - 1;

                    Rectangle maxPenRect = new Rectangle();

                    maxPenRect.X = m_jetEngineRect.X + index * m_penWidth;
                    // Each higher index moves the pen right by m_penWidth and up by
                    // m_penHeightDiff. Example: with m_penWidth 24 and m_penHeightDiff 15, the pen
                    // at index 2 sits 48 px right of and 30 px above index 0.
                    maxPenRect.Y = m_firstPenTop - index * m_penHeightDiff;
                    maxPenRect.Width = m_penWidth;
                    maxPenRect.Height = m_penHeight;
                    // A negative inflate shrinks the cell by the margins on each side, e.g. a 24 x
                    // 105 cell becomes 22 x 101.
                    maxPenRect.Inflate(-m_penXMargin, -m_penYMargin);

                    Rectangle penRect = new Rectangle(
                        maxPenRect.X,
                        maxPenRect.Y,
                        maxPenRect.Width,
                        maxPenRect.Height);

                    // Turns the letter at this pen's position in the print order into 0 for A, 1
                    // for B and so on; DrawPen receives it as statusIndex.
                    int widthIndex = (int)printOrder[index] - (int)'A';
                    DrawPen(gOff, blackPen, font, blackBrush, penRect, penConfig, widthIndex);
                    
                    // Stitching joins this pen to the one drawn just before it; lastPenRect
                    // carries that pen across group boundaries.
                    if (m_printController.JetEngineType.IsPrintControllerDerivative() && 
                        m_printController.IsStitchedToPreviousPen(penConfig))
                    {
                        DrawStitching(gOff, lastPenRect, penRect);
                    }

                    lastPenRect = penRect;
                }
            }

            blackPen.Dispose();
        }

        /// <summary>
        /// Splits the pen cell into a stack part (65%) and an out part (the rest), ordered by the
        /// line's default pen mounting. It then draws the fills, the sensors, the outline, an
        /// optional letter label and a double-tank marker.
        /// </summary>
        private void DrawPen(
            Graphics gOff,
            Pen blackPen,
            Font font,
            SolidBrush blackBrush,
            Rectangle penRect,
            PenConfig penConfig,
            int statusIndex)
        {
            PenDirection direction = m_printController.LineConfig.DefaultPenMounting;

            // Example: a 101-pixel cell gives a 65-pixel stack and a 36-pixel out part.
            int penStackHeight = (int)(penRect.Height * 0.65);
            int penOutHeight = penRect.Height - penStackHeight;

            int penStackTop = penRect.Top;

            Rectangle penStackRect = new Rectangle(penRect.X, penRect.Y, penRect.Width, penStackHeight);
            Rectangle penOutRect = new Rectangle(penRect.X, penRect.Y, penRect.Width, penOutHeight);
            
            // Down puts the stack on top and the out part below, and Up reverses this; either way
            // penStackTop ends as the y of the dividing line.
            if (direction == PenDirection.Down)
            {
                penStackTop += penStackHeight;
                penOutRect.Y = penStackTop;
            }
            else // direction == PenDirection.Up
            {
                penStackTop += penOutHeight;
                penStackRect.Y = penStackTop;
            }

            Color color;
            // Pens with power disabled are filled gray instead of white.
            if (!penConfig.PowerEnable)
            {
                color = Color.Gray;
            }
            else 
            {
                color = Color.White;
            }

            // Pen stack
            if (penConfig.PrintDirection)
            {
                // When PrintDirection is set, the stack is hatched over the power color.
                HatchBrush hatchBrush = new HatchBrush(HatchStyle.BackwardDiagonal, Color.Black, color);
                gOff.FillRectangle(hatchBrush, penStackRect);
                hatchBrush.Dispose();
            }
            else
            {
                SolidBrush whiteBrush = new SolidBrush(color);
                gOff.FillRectangle(whiteBrush, penStackRect);
                whiteBrush.Dispose();
            }
            
            // Pen out rect
            SolidBrush brush = new SolidBrush(GetPenStatusColor(penConfig, statusIndex));
            // GetPenStatusColor returns DarkGray whatever its arguments, so every out part has the
            // same fill.
            gOff.FillRectangle(brush, penOutRect);
            brush.Dispose();

            // Hline dividing pen stack and out
            gOff.DrawLine(blackPen, penRect.X, penStackTop, penRect.X + penRect.Width, penStackTop);

            // Draw the start senseor
            int startX = penOutRect.Left + penOutRect.Width / 2 - 1;
            int startTop = penOutRect.Bottom - penOutHeight + 3;
            int startX2 = startX + 3;
            int startBottom = penOutRect.Bottom - 3;
            gOff.DrawLine(blackPen, startX, startTop, startX, startBottom);
            gOff.DrawLine(blackPen, startX2, startTop, startX2, startBottom);

            // Draw the printing sensor
            if (direction == PenDirection.Down)
            {
                // The printing sensor is a quarter-height tick on the side of the out part that
                // touches the stack. Its horizontal quarter is mirrored between mountings, so the
                // same PrintDirection puts it on opposite sides for Down and Up.
                startTop        = penOutRect.Top + 2;
                startBottom    = startTop + penOutHeight / 4;
            
                if (penConfig.PrintDirection)
                {
                    startX = penOutRect.Right - penOutRect.Width / 4 + 1;
                }
                else
                {
                    startX = penOutRect.Left + penOutRect.Width / 4;
                }
            }
            else // direction == PenDirection.Up
            {
                startBottom    = penOutRect.Bottom - 2;
                startTop        = startBottom - penOutHeight / 4;

                if (penConfig.PrintDirection == false)
                {
                    startX = penOutRect.Right - penOutRect.Width / 4 + 1;
                }
                else
                {
                    startX = penOutRect.Left + penOutRect.Width / 4;
                }
            }

            gOff.DrawLine(blackPen, startX, startTop, startX, startBottom);

            // Print rectangle for the pen
            gOff.DrawRectangle(blackPen, penRect);
            
            // Letter labels appear only for print-controller derivative engines, aligned to the
            // stack part's outer end: the top for Down, the bottom for Up.
            if (m_printController.JetEngineType.IsPrintControllerDerivative())
            {
                StringFormat nameFormat = new StringFormat();
                nameFormat.Alignment = StringAlignment.Center;

                if (direction == PenDirection.Down)
                {
                    nameFormat.LineAlignment = StringAlignment.Near;
                }
                else 
                {
                    nameFormat.LineAlignment = StringAlignment.Far;
                }

                // NoClip lets a label larger than the stack part draw past its edges.
                nameFormat.FormatFlags = StringFormatFlags.NoClip;
                gOff.DrawString(penConfig.PenLetter.ToString(), font, blackBrush, penStackRect,nameFormat);
                nameFormat.Dispose();

            }

            // Double-tank pens get a filled square half the pen width across, centered above the
            // pen cell.
            if (penConfig.InkSupplyType == InkSupplyType.DoubleTank)
            {
                Rectangle lineRect = new Rectangle();
                int lineWidth = penRect.Width / 2;
                int lineHeight = lineWidth;

                lineRect.X = penRect.X + (lineWidth/2);
                lineRect.Width = lineWidth;
                lineRect.Y = penRect.Y - lineHeight;
                lineRect.Height = lineHeight;

                gOff.FillRectangle(blackBrush, lineRect);
            }
        }

        private Color GetPenStatusColor(PenConfig penConfig, int statusIndex)
        {
            return Color.DarkGray;
        }

        /// <summary>
        /// Fills the gap between two adjacent pens with one vertical line as wide as the gap plus
        /// one. The line runs from just inside the previous pen's top to just inside the current
        /// pen's bottom.
        /// </summary>
        private void DrawStitching(Graphics gOff, Rectangle previousPenRect, Rectangle currentPenRect)
        {
            int penWidth = currentPenRect.Left - previousPenRect.Right + 1;
            int x = previousPenRect.Right + 1;
            int top = previousPenRect.Top + 3;
            int bottom = currentPenRect.Bottom - 4;
            Pen stitchingPen = new Pen(Color.Black, penWidth);
            gOff.DrawLine(stitchingPen, x, top, x, bottom);
            stitchingPen.Dispose();
        }

        private Color GetJetEngineStatusColor()
        {
            return Color.DarkGray;
        }

        #region IBrarimexControl Members

        /// <summary>
        /// Any other kind of data provider is ignored and leaves the control unchanged.
        /// </summary>
        public void Initialize(object dataProvider)
        {
            if (dataProvider is PrintControllerConfig)
            {
                m_printController = (PrintControllerConfig)dataProvider;
                // The layout has to be computed before Invalidate, because painting reads those
                // fields.
                InitializeDrawingVariables();
                Invalidate();
            }
        }

        /// <summary>
        /// The control edits nothing, so there is nothing to validate or save.
        /// </summary>
        public bool ValidateAndSave()
        {
            return true;
        }

        #endregion

        /// <summary>
        /// Measures the font height and derives all rectangles and pen metrics from the client
        /// size. It then grows the control by STACK_LIGHT_HEIGHT and moves it up by the same
        /// amount, so its bottom edge stays put and the name, engine and pen areas shift below the
        /// new top strip. Each call grows the control again.
        /// </summary>
        private void InitializeDrawingVariables()
        {
            Graphics this_graphics = this.CreateGraphics();
            Font font = new Font("Arial", 8, FontStyle.Regular);
            SizeF fontSize = this_graphics.MeasureString("jet Engine 1", font);
            m_fontHeight = (int)fontSize.Height;
            font.Dispose();
            this_graphics.Dispose();

            m_nameRect = this.ClientRectangle;
            // ClientRectangle's Top is 0, so the name band is one font height tall.
            m_nameRect.Height = m_nameRect.Top + m_fontHeight;

            m_jetEngineRect = this.ClientRectangle;
            m_jetEngineRect.Inflate(-1, -1);
            m_jetEngineRect.Y += m_fontHeight;

            // Pens start 40% down the engine area. Example: an engine area at y 14 with height 198
            // gives a first pen top of 14 + 79 = 93, a height step of (int)(198 × 0.08) = 15 and a
            // pen height of 198 − 93 = 105.
            m_firstPenTop = m_jetEngineRect.Top + (int)(m_jetEngineRect.Height * 0.4);

            m_penHeightDiff = (int)(m_jetEngineRect.Height * PEN_HEIGHT_DIFF);
            // Four pen widths span the engine area.
            m_penWidth = m_jetEngineRect.Width / 4;
            m_penHeight = m_jetEngineRect.Height - m_firstPenTop;

            m_penXMargin = 1;
            m_penYMargin = 2;

            Size = new Size(Size.Width, Size.Height + STACK_LIGHT_HEIGHT);
            Location = new Point(Location.X, Location.Y - STACK_LIGHT_HEIGHT);

            // Taken after the resize, so the strip covers the top STACK_LIGHT_HEIGHT pixels of the
            // enlarged control.
            m_topStatusRect = this.ClientRectangle;
            m_topStatusRect.Height = STACK_LIGHT_HEIGHT;

            m_jetEngineRect.Y += STACK_LIGHT_HEIGHT;
            m_nameRect.Y += STACK_LIGHT_HEIGHT;
            m_firstPenTop += STACK_LIGHT_HEIGHT;
        }

        /// <summary>
        /// Repaints the control whenever it is called; the event data itself is not read.
        /// </summary>
        private void OnUpdateStatus(object eventData)
        {
            this.Invalidate();
        }

        /// <summary>
        /// Keeps the position of the last mouse press in client coordinates; InitializeComponent
        /// wires it to MouseDown.
        /// </summary>
        private void PrintControllerStatus_MouseDown(object sender, MouseEventArgs e)
        {
            m_mouseLocation.X = e.X;
            m_mouseLocation.Y = e.Y;
        }

        #region Component Designer generated code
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

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() 
        { 
            this.SuspendLayout();

            this.MouseDown +=new MouseEventHandler(PrintControllerStatus_MouseDown);

            this.ResumeLayout(false);
        }

        #endregion

        #endregion
    }
}
