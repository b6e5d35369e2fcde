// Stand-in for the signature pad device: a plain window that plays the pad's 480 by 272 pixel
// screen. A person touches and signs on it with the mouse; a test acts as the customer through
// Tap and Pen. Both the SDK stand-in and the ActiveX control stand-in show their pad in it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Interlink.ePad.ePadVision;

namespace ePadStubs
{
    public class PadWindow : System.Windows.Forms.Form
    {
        internal const int LcdWidth = 480;
        internal const int LcdHeight = 272;
        internal const double PixelsPerInch = 100;
        /// <summary>
        /// Pen data units per screen pixel.
        /// </summary>
        internal const int DataScale = 10;

        /// <summary>
        /// The pad window that is open now, or null.
        /// </summary>
        public static PadWindow Current;

        internal event Action<int, int, bool> PenData;
        internal event Action<byte, EventType, EventCode> Notify;

        internal Color m_Back = Color.White;
        internal List<WidgetInfo> m_Widgets = new List<WidgetInfo>();
        internal List<byte> m_Checked = new List<byte>();
        internal InkRegion m_Ink;
        internal PadImage m_Image;
        internal bool m_ShowImage;
        internal List<WidgetInfo> m_Keys;
        internal string m_Pin;
        internal string m_PinEnd;
        /// <summary>
        /// A touch of the screen's right corner, held until the next widget is drawn.
        /// </summary>
        internal bool m_RightCorner;
        private List<List<Point>> m_Strokes = new List<List<Point>>();
        private List<Point> m_Stroke;
        private bool m_PenDown;

        /// <summary>
        /// The number of pads attached, from the EPAD_PADS setting (1 when it is not set).
        /// </summary>
        internal static int PadCount
        {
            get
            {
                string pads = Environment.GetEnvironmentVariable("EPAD_PADS");
                return String.IsNullOrEmpty(pads) ? 1 : Int32.Parse(pads);
            }
        }

        internal static PadWindow Open(string caption)
        {
            Current = new PadWindow();
            Current.Text = caption;
            Current.Show();
            return Current;
        }

        private PadWindow()
        {
            this.ClientSize = new System.Drawing.Size(LcdWidth, LcdHeight);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.ControlBox = false;
            this.DoubleBuffered = true;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Location = new System.Drawing.Point(Screen.PrimaryScreen.Bounds.Width - LcdWidth - 20, 0);
            // A new pad takes ink over its whole screen until the program sets an ink region.
            m_Ink.Enabled = true;
            m_Ink.Width = LcdWidth;
            m_Ink.Height = LcdHeight;
            m_Ink.PenColor.Alpha = 255;
            m_Ink.PenWidth = 1;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (Current == this)
                Current = null;
            base.OnFormClosed(e);
        }

        internal void Send(byte widgetID, EventType widgetType, EventCode eventCode)
        {
            if (Notify != null)
                Notify(widgetID, widgetType, eventCode);
        }

        /// <summary>
        /// Wipes the ink and redraws the screen.
        /// </summary>
        internal void ClearInk()
        {
            m_Strokes.Clear();
            m_Stroke = null;
            Invalidate();
        }

        #region what the customer does

        /// <summary>
        /// Touches the centre of the widget or PIN pad key that shows this text. Returns false when
        /// the screen shows no such widget.
        /// </summary>
        public bool Tap(string text)
        {
            foreach (WidgetInfo w in (m_Keys != null ? m_Keys : m_Widgets))
                if (w.Text == text && w.WidgetType != WidgetType.WIDGET_TEXT)
                {
                    Touch(w.Left + w.Width / 2, w.Top + w.Height / 2);
                    return true;
                }
            return false;
        }

        /// <summary>
        /// True when a widget or key on the screen holds this text.
        /// </summary>
        public bool Shows(string text)
        {
            foreach (WidgetInfo w in (m_Keys != null ? m_Keys : m_Widgets))
                if (w.Text != null && w.Text.Contains(text))
                    return true;
            return false;
        }

        /// <summary>
        /// One pen sample at screen pixel (x, y); down false lifts the pen. Ink is taken only inside
        /// an enabled ink region, and pen-up is reported where the stroke ended.
        /// </summary>
        public void Pen(int x, int y, bool down)
        {
            if (!m_Ink.Enabled)
                return;
            if (down)
            {
                if (!new Rectangle(m_Ink.Left, m_Ink.Top, m_Ink.Width, m_Ink.Height).Contains(x, y))
                    return;
                if (m_Stroke == null)
                {
                    m_Stroke = new List<Point>();
                    m_Strokes.Add(m_Stroke);
                }
                m_Stroke.Add(new Point(x, y));
            }
            else
            {
                if (m_Stroke == null)
                    return;
                x = m_Stroke[m_Stroke.Count - 1].X;
                y = m_Stroke[m_Stroke.Count - 1].Y;
                m_Stroke = null;
            }
            Invalidate();
            if (PenData != null)
                PenData(x, y, down);
        }

        /// <summary>
        /// Touches the screen's top right corner (its last 20 by 20 pixels). The stand-in draws a
        /// widget at once, so the touch is held and reported with the next widget the program
        /// draws, as if it landed while that widget was being drawn.
        /// </summary>
        public void TouchRightCorner()
        {
            m_RightCorner = true;
        }

        private void Touch(int x, int y)
        {
            if (x >= LcdWidth - 20 && y < 20)
            {
                TouchRightCorner();
                return;
            }
            if (m_Keys != null)
            {
                foreach (WidgetInfo k in m_Keys)
                    if (new Rectangle(k.Left, k.Top, k.Width, k.Height).Contains(x, y))
                    {
                        if (k.Text == "OK" || k.Text == "Cancel")
                            m_PinEnd = k.Text;
                        else if (k.Text == "Clear")
                            m_Pin = "";
                        else
                            m_Pin += k.Text;
                        Invalidate();
                    }
                return;
            }
            foreach (WidgetInfo w in m_Widgets.ToArray())
            {
                if (w.WidgetType == WidgetType.WIDGET_TEXT ||
                    !new Rectangle(w.Left, w.Top, w.Width, w.Height).Contains(x, y))
                    continue;
                EventCode code = EventCode.WIDGET_EVENT_BUTTON_CLICKED;
                if (w.WidgetType == WidgetType.WIDGET_RADIOBUTTON)
                {
                    foreach (WidgetInfo r in m_Widgets)
                        if (r.WidgetType == WidgetType.WIDGET_RADIOBUTTON && r.GroupID == w.GroupID)
                            m_Checked.Remove(r.WidgetID);
                    m_Checked.Add(w.WidgetID);
                    code = EventCode.WIDGET_EVENT_RADIO_CHANGED;
                }
                else if (w.WidgetType == WidgetType.WIDGET_CHECKBOX)
                {
                    code = m_Checked.Remove(w.WidgetID) ? EventCode.WIDGET_EVENT_CBOX_UNCHECKED
                                                        : EventCode.WIDGET_EVENT_CBOX_CHECKED;
                    if (code == EventCode.WIDGET_EVENT_CBOX_CHECKED)
                        m_Checked.Add(w.WidgetID);
                }
                Invalidate();
                Send(w.WidgetID, (EventType)w.WidgetType, code);
                return;
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            m_PenDown = m_Ink.Enabled && m_Keys == null &&
                new Rectangle(m_Ink.Left, m_Ink.Top, m_Ink.Width, m_Ink.Height).Contains(e.X, e.Y);
            if (m_PenDown)
                Pen(e.X, e.Y, true);
            else
                Touch(e.X, e.Y);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (m_PenDown)
                Pen(e.X, e.Y, true);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (m_PenDown)
                Pen(e.X, e.Y, false);
            m_PenDown = false;
        }
        #endregion

        #region drawing the screen

        private static Color ToColor(LCDColor c)
        {
            return Color.FromArgb(c.Alpha, c.Red, c.Green, c.Blue);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(m_Back);
            if (m_ShowImage && m_Image != null)
                g.DrawImage(m_Image.Image, m_Image.Range);
            foreach (WidgetInfo w in (m_Keys != null ? m_Keys : m_Widgets))
                DrawWidget(g, w);
            if (m_Keys != null)
                g.DrawString(new String('*', m_Pin.Length), Font, Brushes.White, 10, 10);
            using (Pen pen = new Pen(ToColor(m_Ink.PenColor), Math.Max(1, m_Ink.PenWidth)))
                foreach (List<Point> stroke in m_Strokes)
                    if (stroke.Count > 1)
                        g.DrawLines(pen, stroke.ToArray());
                    else
                        g.DrawRectangle(pen, stroke[0].X, stroke[0].Y, 1, 1);
        }

        private void DrawWidget(Graphics g, WidgetInfo w)
        {
            Rectangle r = new Rectangle(w.Left, w.Top, w.Width, w.Height);
            Rectangle t = r;
            StringFormat format = new StringFormat();
            using (Brush fg = new SolidBrush(ToColor(w.FgColor)))
            using (Pen line = new Pen(ToColor(w.FgColor)))
            {
                using (Brush bg = new SolidBrush(ToColor(w.BgColor)))
                    g.FillRectangle(bg, r);
                if (w.Effect != 0)
                    g.DrawRectangle(line, r.X, r.Y, r.Width - 1, r.Height - 1);
                if (w.WidgetType == WidgetType.WIDGET_BUTTON)
                {
                    format.Alignment = StringAlignment.Center;
                    format.LineAlignment = StringAlignment.Center;
                }
                else if (w.WidgetType != WidgetType.WIDGET_TEXT)
                {
                    Rectangle box = new Rectangle(r.X + 4, r.Y + (r.Height - 12) / 2, 12, 12);
                    bool on = m_Checked.Contains(w.WidgetID);
                    if (w.WidgetType == WidgetType.WIDGET_RADIOBUTTON)
                    {
                        g.DrawEllipse(line, box);
                        if (on)
                            g.FillEllipse(fg, Rectangle.Inflate(box, -3, -3));
                    }
                    else
                    {
                        g.DrawRectangle(line, box);
                        if (on)
                            g.FillRectangle(fg, Rectangle.Inflate(box, -3, -3));
                    }
                    t = new Rectangle(r.X + 20, r.Y, r.Width - 20, r.Height);
                    format.LineAlignment = StringAlignment.Center;
                }
                g.DrawString(w.Text, Font, fg, t, format);
            }
        }
        #endregion
    }
}
