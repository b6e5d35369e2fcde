// Stand-in for the signature pad device SDK, in the two namespaces the programs import, with only
// the members they call. The pad itself is the PadWindow; EPAD_PADS says how many are attached.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using ePadStubs;
using Interlink.ePad.ePadCore;

namespace Interlink.ePad.ePadCore
{
    public enum HERROR
    {
        USER_CANCELLED = 1,
        DEVICE_NOT_FOUND,
        DEVICE_IN_USE,
        TIMEOUT,
        INVALID_PARAMETER
    }

    public class ePadException : Exception
    {
        public HERROR Error;

        public ePadException(HERROR error) : base(error.ToString())
        {
            Error = error;
        }
    }
}

namespace Interlink.ePad.ePadVision
{
    public delegate void SignatureDataDelegate(int x, int y, int pressure, int timeStamp);
    public delegate void EventDataDelegate(byte widgetID, EventType widgetType, EventCode eventCode, byte[] data);

    public enum EventCode : byte
    {
        WIDGET_EVENT_ACK = 1,
        WIDGET_EVENT_CANCELLED,
        WIDGET_EVENT_BUTTON_CLICKED,
        WIDGET_EVENT_RADIO_CHANGED,
        WIDGET_EVENT_CBOX_CHECKED,
        WIDGET_EVENT_CBOX_UNCHECKED,
        WIDGET_EVENT_SIGNATURE_LEFT_CORNER_TOUCHED,
        WIDGET_EVENT_SIGNATURE_RIGHT_CORNER_TOUCHED
    }

    public enum WidgetType
    {
        WIDGET_TEXT = 1,
        WIDGET_BUTTON,
        WIDGET_RADIOBUTTON,
        WIDGET_CHECKBOX
    }

    /// <summary>
    /// The kind of widget a notification comes from; the values are those of WidgetType.
    /// </summary>
    public enum EventType
    {
        WIDGET_TEXT = 1,
        WIDGET_BUTTON,
        WIDGET_RADIOBUTTON,
        WIDGET_CHECKBOX
    }

    public enum WidgetEffect
    {
        EFFECT_BORDER = 1,
        EFFECT_RAISE
    }

    public struct LCDColor
    {
        public byte Red;
        public byte Green;
        public byte Blue;
        public byte Alpha;
    }

    public struct LCDPixelRange
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;
    }

    public struct WidgetInfo
    {
        public string Text;
        public byte WidgetID;
        public WidgetType WidgetType;
        public int FontID;
        public LCDColor FgColor;
        public LCDColor BgColor;
        public WidgetEffect Effect;
        public int Left;
        public int Top;
        public int Width;
        public int Height;
        public int GroupID;
    }

    public struct InkRegion
    {
        public bool Enabled;
        public int Left;
        public int Top;
        public int Width;
        public int Height;
        public LCDColor PenColor;
        public int PenWidth;
        public bool Transform;
        public bool ShowInkTrails;
        public int InkTrailsTimeout;
    }

    public struct AxisRange
    {
        public int Min;
        public int Max;
    }

    public class SignatureRange
    {
        public AxisRange XRange;
        public AxisRange YRange;
    }

    public class PadInfo
    {
        public double SignAreaWidthInInch = PadWindow.LcdWidth / PadWindow.PixelsPerInch;
        public double signAreaHeightInInch = PadWindow.LcdHeight / PadWindow.PixelsPerInch;
    }

    public class ScreenSaver
    {
        /// <summary>
        /// The stand-in pad has no screen saver, so there is nothing to stop.
        /// </summary>
        public void Stop()
        {
        }
    }

    /// <summary>
    /// A bitmap kept in a pad's memory under its ID. It outlives Close and Open in one process.
    /// </summary>
    internal class PadImage
    {
        public Guid ID;
        public Image Image;
        public Rectangle Range;
    }

    public class ePadVision
    {
        private static Dictionary<int, PadImage> s_Images = new Dictionary<int, PadImage>();
        // The pads that a connection holds open; a pad takes one connection at a time.
        private static List<int> s_Opened = new List<int>();
        internal PadWindow m_Pad;
        internal int m_Index;

        public event SignatureDataDelegate SignatureDataEvent;
        public event EventDataDelegate NotificationDataEvent;

        public ScreenSaver ScreenSaver = new ScreenSaver();
        public PadInfo PadInfo = new PadInfo();
        public SignaturePad SignaturePad;
        public Widgets Widgets;

        public ePadVision()
        {
            SignaturePad = new SignaturePad(this);
            Widgets = new Widgets(this);
        }

        public int DeviceCount
        {
            get { return PadWindow.PadCount; }
        }

        public string ProviderDescription
        {
            get { return "Signature pad with screen (stand-in)"; }
        }

        public SignatureRange SignatureDataRange
        {
            get
            {
                SignatureRange range = new SignatureRange();
                range.XRange.Max = PadWindow.LcdWidth * PadWindow.DataScale;
                range.YRange.Max = PadWindow.LcdHeight * PadWindow.DataScale;
                return range;
            }
        }

        public void Open(int index)
        {
            if (index < 0 || index >= DeviceCount)
                throw new ePadException(HERROR.DEVICE_NOT_FOUND);
            if (s_Opened.Contains(index))
                throw new ePadException(HERROR.DEVICE_IN_USE);
            s_Opened.Add(index);
            m_Index = index;
            m_Pad = PadWindow.Open("Signature pad " + index);
            PadImage image;
            s_Images.TryGetValue(index, out image);
            m_Pad.m_Image = image;
            m_Pad.Notify += Send;
            m_Pad.PenData += delegate (int x, int y, bool down)
            {
                if (SignatureDataEvent != null)
                    SignatureDataEvent(x * PadWindow.DataScale, y * PadWindow.DataScale,
                                       down ? 512 : 0, Environment.TickCount);
            };
        }

        public void Close()
        {
            if (m_Pad != null)
            {
                m_Pad.Close();
                s_Opened.Remove(m_Index);
            }
            m_Pad = null;
        }

        internal void Send(byte widgetID, EventType widgetType, EventCode eventCode)
        {
            if (NotificationDataEvent != null)
                NotificationDataEvent(widgetID, widgetType, eventCode, new byte[0]);
        }

        internal void SetImage(PadImage image)
        {
            s_Images[m_Index] = image;
            m_Pad.m_Image = image;
            m_Pad.Invalidate();
        }
    }

    public class SignaturePad
    {
        private ePadVision m_Vis;

        internal SignaturePad(ePadVision vis)
        {
            m_Vis = vis;
        }

        /// <summary>
        /// The pad's own built-in background; the stand-in pad has none to show.
        /// </summary>
        public bool EnableBackgroundImage { get; set; }

        public bool EnableCustomizedBackgroundImage
        {
            set
            {
                m_Vis.m_Pad.m_ShowImage = value;
                m_Vis.m_Pad.Invalidate();
            }
        }

        public Guid CustomizedBackgroundImageID
        {
            get { return m_Vis.m_Pad.m_Image == null ? Guid.Empty : m_Vis.m_Pad.m_Image.ID; }
        }

        public void SetCustomizedBackgroundImage(Guid id, LCDPixelRange range, byte[] bitmap)
        {
            PadImage image = new PadImage();
            image.ID = id;
            image.Image = new Bitmap(new MemoryStream(bitmap));
            image.Range = new Rectangle(range.X, range.Y, range.Width, range.Height);
            m_Vis.SetImage(image);
        }

        public InkRegion InkRegion
        {
            get { return m_Vis.m_Pad.m_Ink; }
            set
            {
                m_Vis.m_Pad.m_Ink = value;
                m_Vis.m_Pad.Invalidate();
            }
        }

        public LCDColor BackgroundColor
        {
            set
            {
                m_Vis.m_Pad.m_Back = Color.FromArgb(value.Alpha, value.Red, value.Green, value.Blue);
                m_Vis.m_Pad.ClearInk();
            }
        }

        /// <summary>
        /// Redraws the screen, which wipes the ink.
        /// </summary>
        public void Refresh()
        {
            m_Vis.m_Pad.ClearInk();
        }
    }

    public class Widgets
    {
        private ePadVision m_Vis;

        internal Widgets(ePadVision vis)
        {
            m_Vis = vis;
        }

        /// <summary>
        /// Draws the widget and acknowledges it with WIDGET_EVENT_CANCELLED for its ID. A right-corner
        /// touch held by the pad is reported first, for this widget, as touched while it was drawn.
        /// </summary>
        public void CreateWidget(WidgetInfo info)
        {
            m_Vis.m_Pad.m_Widgets.Add(info);
            m_Vis.m_Pad.Invalidate();
            if (m_Vis.m_Pad.m_RightCorner)
            {
                m_Vis.m_Pad.m_RightCorner = false;
                m_Vis.Send(info.WidgetID, (EventType)info.WidgetType,
                           EventCode.WIDGET_EVENT_SIGNATURE_RIGHT_CORNER_TOUCHED);
            }
            m_Vis.Send(info.WidgetID, (EventType)info.WidgetType, EventCode.WIDGET_EVENT_CANCELLED);
        }

        public void RemoveAllWidgets()
        {
            m_Vis.m_Pad.m_Widgets.Clear();
            m_Vis.m_Pad.m_Checked.Clear();
            m_Vis.m_Pad.Invalidate();
            m_Vis.Send(0, 0, EventCode.WIDGET_EVENT_ACK);
        }

        public void DeleteWidget(byte widgetID)
        {
            m_Vis.m_Pad.m_Widgets.RemoveAll(delegate (WidgetInfo w) { return w.WidgetID == widgetID; });
            m_Vis.m_Pad.Invalidate();
            m_Vis.Send(widgetID, 0, EventCode.WIDGET_EVENT_ACK);
        }

        /// <summary>
        /// Shows the PIN pad laid out by the XML (a Key element per key, with its Text, Left, Top,
        /// Width and Height) and blocks until OK, Cancel or the time-out, pumping window messages.
        /// </summary>
        public void DisplayPinPad(string xml, int timeoutSeconds, out string pin)
        {
            PadWindow pad = m_Vis.m_Pad;
            List<WidgetInfo> keys = new List<WidgetInfo>();
            try
            {
                XmlDocument layout = new XmlDocument();
                layout.LoadXml(xml);
                foreach (XmlElement key in layout.GetElementsByTagName("Key"))
                {
                    WidgetInfo k = new WidgetInfo();
                    k.Text = key.GetAttribute("Text");
                    k.WidgetType = WidgetType.WIDGET_BUTTON;
                    k.Left = Int32.Parse(key.GetAttribute("Left"));
                    k.Top = Int32.Parse(key.GetAttribute("Top"));
                    k.Width = Int32.Parse(key.GetAttribute("Width"));
                    k.Height = Int32.Parse(key.GetAttribute("Height"));
                    k.BgColor.Red = k.BgColor.Green = k.BgColor.Blue = k.BgColor.Alpha = 220;
                    k.FgColor.Alpha = 255;
                    k.Effect = WidgetEffect.EFFECT_RAISE;
                    keys.Add(k);
                }
                if (keys.Count == 0)
                    throw new XmlException("no keys");
            }
            catch (Exception)
            {
                throw new ePadException(HERROR.INVALID_PARAMETER);
            }

            pad.m_Pin = "";
            pad.m_PinEnd = null;
            pad.m_Keys = keys;
            pad.Invalidate();
            DateTime end = DateTime.Now.AddSeconds(timeoutSeconds);
            while (pad.m_PinEnd == null && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            pad.m_Keys = null;
            pad.Invalidate();
            pin = pad.m_Pin;
            if (pad.m_PinEnd != "OK")
                throw new ePadException(pad.m_PinEnd == null ? HERROR.TIMEOUT : HERROR.USER_CANCELLED);
        }
    }
}
