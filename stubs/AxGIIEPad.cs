// Stand-in for the pad ActiveX control (the wrapper that aximp makes of it), with only the members
// frmMain calls. It offers an RS232 and a USB provider, each with EPAD_PADS pads; an opened
// connection shows the pad in a PadWindow and raises PadData for its pen.
using System;
using System.ComponentModel;
using System.Windows.Forms;
using ePadStubs;

namespace AxGIIEPADLib
{
    public delegate void _DGIIEPadEvents_PadDataEventHandler(object sender, _DGIIEPadEvents_PadDataEvent e);

    public class _DGIIEPadEvents_PadDataEvent
    {
        public int abs_x;
        public int abs_y;
        public bool fTouch;

        public _DGIIEPadEvents_PadDataEvent(int x, int y, bool touch)
        {
            abs_x = x;
            abs_y = y;
            fTouch = touch;
        }
    }

    public class AxGIIEPad : System.Windows.Forms.Control, ISupportInitialize
    {
        // Class ID and description of each provider.
        private static readonly string[] s_Providers =
        {
            "{AC93AF1D-5CEB-4020-99D6-2B73EFB259E0}", "Signature pad RS232 provider",
            "{81F63F08-7D12-4AF4-AD76-C7C8FE4B9BE2}", "Signature pad USB provider"
        };
        private int m_Provider = -1;
        private bool m_Exclusive;
        private PadWindow m_Pad;

        public event _DGIIEPadEvents_PadDataEventHandler PadData;

        /// <summary>
        /// This stub only stores the state and never reads it, unlike an AxHost wrapper, where
        /// setting OcxState applies the saved properties to the ActiveX control.
        /// </summary>
        public AxHost.State OcxState { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public int GetNumProviders()
        {
            return s_Providers.Length / 2;
        }

        public string GetProviderClassID(short index)
        {
            return s_Providers[2 * index];
        }

        public string GetProviderDescription(ref string classID)
        {
            return s_Providers[Array.IndexOf(s_Providers, classID) + 1];
        }

        /// <summary>
        /// Opens the provider whose class ID the text starts with; one provider at a time.
        /// </summary>
        public bool OpenProvider(ref string provider)
        {
            if (m_Provider != -1)
                return false;
            for (int ii = 0; ii < s_Providers.Length; ii += 2)
                if (provider.StartsWith(s_Providers[ii]))
                    m_Provider = ii;
            return m_Provider != -1;
        }

        public int GetNumDevices()
        {
            return m_Provider == -1 ? 0 : PadWindow.PadCount;
        }

        public void SetDebugParam(ref string name, ref string value)
        {
            if (name == "exclusiveOpen")
                m_Exclusive = value == "1";
        }

        /// <summary>
        /// Returns false when the connection is open.
        /// </summary>
        public bool OpenConnection(short index)
        {
            if (m_Pad != null || index < 0 || index >= GetNumDevices())
                return true;
            m_Pad = PadWindow.Open(s_Providers[m_Provider + 1] + ", pad " + index
                                   + (m_Exclusive ? " (exclusive)" : ""));
            m_Pad.PenData += delegate (int x, int y, bool down)
            {
                if (PadData != null)
                    PadData(this, new _DGIIEPadEvents_PadDataEvent(x * PadWindow.DataScale,
                                                                   y * PadWindow.DataScale, down));
            };
            return false;
        }

        public int ConnGetDataRangeMinX()
        {
            return 0;
        }

        public int ConnGetDataRangeMaxX()
        {
            return PadWindow.LcdWidth * PadWindow.DataScale;
        }

        public int ConnGetDataRangeMinY()
        {
            return 0;
        }

        public int ConnGetDataRangeMaxY()
        {
            return PadWindow.LcdHeight * PadWindow.DataScale;
        }

        public double ConnGetPhysicalX()
        {
            return PadWindow.LcdWidth / PadWindow.PixelsPerInch;
        }

        public double ConnGetPhysicalY()
        {
            return PadWindow.LcdHeight / PadWindow.PixelsPerInch;
        }

        public void CloseConnection()
        {
            if (m_Pad != null)
                m_Pad.Close();
            m_Pad = null;
            m_Exclusive = false;
        }

        public void CloseProvider()
        {
            CloseConnection();
            m_Provider = -1;
        }
    }
}
