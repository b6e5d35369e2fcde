using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using ePadStubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ePad_VisionDemo
{
    /// <summary>
    /// Plays the customer while a flow waits on the pad: on a timer, the first step left is tried
    /// on the open pad until it returns true. Message boxes are read and closed. A customer that
    /// is stuck for 30 seconds ends the test run, since the flow would wait for ever.
    /// </summary>
    internal class Customer : IDisposable
    {
        private Timer m_Timer = new Timer();
        private Queue<Func<PadWindow, bool>> m_Steps;
        private DateTime m_End = DateTime.Now.AddSeconds(30);
        public List<string> Messages = new List<string>();

        public Customer(params Func<PadWindow, bool>[] steps)
        {
            m_Steps = new Queue<Func<PadWindow, bool>>(steps);
            m_Timer.Interval = 50;
            m_Timer.Tick += Tick;
            m_Timer.Start();
        }

        public int StepsLeft
        {
            get { return m_Steps.Count; }
        }

        private void Tick(object sender, EventArgs e)
        {
            foreach (Form box in new ArrayList(Application.OpenForms))
                if (box.GetType().Name == "MessageBoxForm")
                {
                    Messages.Add(box.Text + ": " + box.GetType().GetField("msgbox_text",
                        BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                    box.Close();
                }
            if (m_Steps.Count > 0 && PadWindow.Current != null && m_Steps.Peek()(PadWindow.Current))
                m_Steps.Dequeue();
            if (DateTime.Now > m_End)
            {
                Console.Error.WriteLine("The customer got stuck with " + m_Steps.Count + " steps left.");
                Environment.FailFast("The customer got stuck.");
            }
        }

        public void Dispose()
        {
            m_Timer.Dispose();
        }
    }

    internal static class Shot
    {
        /// <summary>
        /// The colour the screen shows at (x, y) of the control, once its pending paint is done.
        /// </summary>
        public static Color Pixel(Control control, int x, int y)
        {
            control.Update();
            using (Bitmap shot = new Bitmap(1, 1))
            {
                using (Graphics g = Graphics.FromImage(shot))
                    g.CopyFromScreen(control.PointToScreen(new Point(x, y)), Point.Empty, new Size(1, 1));
                return shot.GetPixel(0, 0);
            }
        }
    }
}
