/*
 * Runs a multi-screen signing flow on a signature pad through the ePadVision API. Start opens the
 * first device, loads an embedded background bitmap and a pin-pad XML, walks screen1, an optional
 * pin pad, screen2, screen3a, screen3 and screen4, and finishes with screen5. Each screen builds
 * its widgets one at a time and waits after every CreateWidget for a notification from that widget
 * before adding the next. Notifications arrive through WidgetDataHandler, which queues them in
 * eventQ and signals m_hWidgetFeedback; the screens block in WaitForMultiEvents on that event and
 * m_hCloseFormEvent, pumping window messages meanwhile, and then drain the queue. A screen whose
 * wait sees the close event returns its cancel value, and a corner touch during widget creation
 * throws ePadException, which Start catches before closing the device and signalling m_DoneEvent.
 */
using Interlink.ePad.ePadCore;
using Interlink.ePad.ePadVision;
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace ePad_VisionDemo
{
    /// <summary>
    /// Holds the device object, the Win32 event handles and the widget-event queue that all screens
    /// share. Every screen reads and empties the same eventQ and waits on the same handle array, so
    /// the screen methods are written to run one after another from Start.
    /// </summary>
    public class ePadVisDemo
    {
        /// <summary>
        /// Caption of both error message boxes shown by Start.
        /// </summary>
        private const string msgCaption = "ePad-vision Compliance Text Demo";
        /// <summary>
        /// Device object created in the constructor; its two events feed SignatureDataHandler and
        /// WidgetDataHandler, and Start opens and closes the device it talks to.
        /// </summary>
        public ePadVision vis;
        /// <summary>
        /// Signalled by WidgetDataHandler when a notification is queued and m_WaitingForWidgetEvent
        /// is set. It sits at index 1 of handle, so a wait that returns 1 means eventQ has entries
        /// to read; the screens reset it after draining the queue.
        /// </summary>
        public IntPtr m_hWidgetFeedback;
        /// <summary>
        /// Index 0 of handle. Because MsgWaitForMultipleObjects reports the lowest signalled index,
        /// a wait returns 0 while this is set even if widget feedback is pending too, and the
        /// current screen gives up.
        /// </summary>
        public IntPtr m_hCloseFormEvent;
        /// <summary>
        /// Signalled at the end of a Start that opened the device, after Status is written. It is
        /// not part of handle, so no screen waits on it.
        /// </summary>
        public IntPtr m_DoneEvent;
        /// <summary>
        /// Gate for WidgetDataHandler: a queued notification also signals m_hWidgetFeedback only
        /// while this is true. The screens set it before they create or remove widgets and before
        /// each of their input loops.
        /// </summary>
        public bool m_WaitingForWidgetEvent;
        /// <summary>
        /// Outcome of the last Start, true only after screen4 accepted a signature. It is volatile
        /// so a thread woken by m_DoneEvent reads the value written just before the signal rather
        /// than a cached one.
        /// </summary>
        public volatile bool Status;
        /// <summary>
        /// FIFO of eventData filled by WidgetDataHandler and drained by the screens. It is created
        /// on the first notification, so it stays null until the device has sent one.
        /// </summary>
        private Queue eventQ;
        /// <summary>
        /// Wait set for MsgWaitForMultipleObjects, in the order its result is tested: slot 0 is the
        /// close-form event, slot 1 the widget-feedback event.
        /// </summary>
        private IntPtr[] handle;
        /// <summary>
        /// Identifier under which the signature background bitmap is stored on the device; Start
        /// compares it with the device's current image ID to decide whether to upload again.
        /// </summary>
        private Guid myguid;

        private string agreeText;
        /// <summary>
        /// Text of the agreement screen (screen3a). It must be set before Start reaches that
        /// screen, because its Length is read there, and text over 940 characters is cut in the
        /// backing field.
        /// </summary>
        public string AgreeText
        {
            set { agreeText = value; }
            get { return agreeText; }
        }
        private string compliText;
        /// <summary>
        /// Text of the yes/no screen (screen3), shown in a 460 by 180 widget.
        /// </summary>
        public string CompliText
        {
            set { compliText = value; }
            get { return compliText; }
        }
        private string affirmText;
        /// <summary>
        /// Text shown above the ink area on the signing screen (screen4), in a 460 by 50 widget
        /// that ends at y 60 where the ink area begins.
        /// </summary>
        public string AffirmText
        {
            set { affirmText = value; }
            get { return affirmText; }
        }

        private string xmlString;
        /// <summary>
        /// Pin-pad layout handed to DisplayPinPad. Start overwrites it with an embedded resource
        /// ending in WPinPad.xml when one can be read, so a value set here before Start survives
        /// only when no such resource exists.
        /// </summary>
        public string XmlString
        {
            set { xmlString = value; }
            get { return xmlString; }
        }

        // Constructor
        public ePadVisDemo()
        {
            // The device object and both handler subscriptions are set up here; no device is
            // opened until Start.
            vis = new ePadVision();

            // Event delegates for signature pad
            vis.SignatureDataEvent += new SignatureDataDelegate(SignatureDataHandler);
            // Event delegates for widget notifications
            vis.NotificationDataEvent += new EventDataDelegate(WidgetDataHandler);

            // Event handlers
            m_hWidgetFeedback = Win32.CreateEvent(System.IntPtr.Zero, false, false, null);
            // All three events are created with manual reset off and initial state off, following
            // CreateEvent's argument order, so a successful wait clears the event again; that is
            // why WaitForWidgetEvent sets m_hCloseFormEvent once more after seeing it, so the next
            // wait sees it as well.
            m_hCloseFormEvent = Win32.CreateEvent(System.IntPtr.Zero, false, false, null);
            m_DoneEvent = Win32.CreateEvent(System.IntPtr.Zero, false, false, null);
            m_WaitingForWidgetEvent = false;
            Status = false;
            // Slot order matters: WaitForMultiEvents returns the index, and every caller treats 0
            // as close and 1 as a widget notification.
            handle = new IntPtr[2];
            handle[1] = m_hWidgetFeedback;
            handle[0] = m_hCloseFormEvent;

            // Fixed ID for the uploaded signature background; with a different value the device's
            // stored ID would no longer match and Start would upload the bitmap again.
            myguid = new Guid("90EE1718-3A66-4aeb-87D4-F44885CDF7B1");

            return;
        }

        // Destructor
        ~ePadVisDemo()
        {
            // Releases the three event handles when the object is finalized, m_DoneEvent included.
            Win32.CloseHandle(m_hWidgetFeedback);
            Win32.CloseHandle(m_hCloseFormEvent);
            Win32.CloseHandle(m_DoneEvent);
        }

        #region signature and widget event handler, and MsgWaitForMultipleObjects

        /// <summary>
        /// Process signature pad data sent from ePad-vision.
        /// </summary>
        /// <param name="xAxis">X-axis of the point.</param>
        /// <param name="yAxis">Y-axis of the point.</param>
        /// <param name="pressure">Pressure value of the point.</param>
        /// <param name="timeStamp">Time stamp of the point.</param>
        private void SignatureDataHandler(int xAxis, int yAxis, int pressure, int timeStamp)
        {
        }

        /// <summary>
        /// One queued widget notification: which widget sent it (m_wid), its widget type and its
        /// event code. Being a struct, each Enqueue into the non-generic Queue boxes a copy and
        /// each Dequeue cast unboxes one.
        /// </summary>
        public struct eventData
        {
            public byte m_wid;
            public EventType m_wtype;
            public EventCode m_ecode;

            public eventData(byte wid, EventType wtype, EventCode wcode)
            {
                this.m_wid = wid;
                this.m_wtype = wtype;
                this.m_ecode = wcode;
            }
        }

        /// <summary>
        /// Process widget data sent from ePad-vision.
        /// </summary>
        /// <param name="widgetID">ID of widget which generated the event.</param>
        /// <param name="widgetType">Type of the widget.</param>
        /// <param name="eventCode">Code of the touch event.</param>
        /// <param name="data">Any data sent with the event.</param>
        private void WidgetDataHandler(byte widgetID, EventType widgetType,
                                       EventCode eventCode, byte[] data)
        {
            // Every notification is queued whatever its widget or code; filtering happens in the
            // screens' drain loops, which drop each entry they pass over without a match.
            eventData eButtonEvent = new eventData(widgetID, widgetType, eventCode);
            // The queue is created lazily here, on the first notification.
            if (null == eventQ)
            {
                eventQ = new Queue();
            }
            eventQ.Enqueue(eButtonEvent);
            // Signals only when a screen has declared it is waiting; otherwise the entry stays
            // queued and is read at the next drain.
            if (m_WaitingForWidgetEvent)
            {
                Win32.SetEvent(m_hWidgetFeedback);
            }
        }

        /// <summary>
        /// Blocks until the close event (returns 0) or the widget-feedback event (returns 1) is
        /// signalled, while keeping the Windows message loop running. Any result below 2 is passed
        /// back as it is.
        /// </summary>
        private int WaitForMultiEvents()
        {
            int nReturned = -1;
            while (true)
            {
                nReturned = Win32.MsgWaitForMultipleObjects(2,
                                                    handle,
                                                    false,
                                                    System.UInt32.MaxValue, // INFINITE,
                                                    0x04FF);                // QS_ALLINPUT
                // A result of 2, one past the last handle, means a window message arrived instead
                // of an event. DoEvents dispatches it so the form stays responsive and the wait
                // starts again; only results below 2 leave the loop.
                if (nReturned >= 2)
                {
                    System.Windows.Forms.Application.DoEvents();
                    continue;
                }
                else break;
            }

            return nReturned;
        }
        #endregion

        #region Screen Demos
        /// <summary>
        /// Runs the whole flow once and reports its outcome in Status. Without a device, or if Open
        /// throws ePadException, it shows a message box and returns without signalling m_DoneEvent;
        /// once the screen sequence has started, both a normal end and an ePadException lead to
        /// vis.Close and the m_DoneEvent signal.
        /// </summary>
        public void Start()
        {
            bool ret = false;
            bool customized_xml = false;
            // Only the first device, index 0, is used when several are present.
            if (vis.DeviceCount > 0)
            {
                try
                {
                    // An open failure is reported to the user and ends the flow, as when no
                    // device is found.
                    vis.Open(0);  // device index
                }
                catch (ePadException )
                {
                    MessageBox.Show("ePad-vision device open failed.", msgCaption,
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Status = ret;
                    return;
                }

                // The screen saver is stopped and the plain background image switched off before
                // any screen is drawn; each screen then sets its own background color.
                vis.ScreenSaver.Stop();
                vis.SignaturePad.EnableBackgroundImage = false;
                // setup and set customized signature background image
                Guid current_img = vis.SignaturePad.CustomizedBackgroundImageID;
                // The upload is skipped when the device already holds an image under myguid, for
                // example on a second run with the same device; in that case this first loop, with
                // its WPinPad.xml lookup, does not run at all.
                if (current_img != myguid)
                {
                    byte[] bmp_image;
                    Assembly assem = this.GetType().Assembly;
                    String[] resnames = assem.GetManifestResourceNames();
                    // Scans every embedded resource name: each ending in .sign.bmp is uploaded and
                    // each ending in WPinPad.xml is read into xmlString, a later match replacing
                    // an earlier one because this loop does not stop early.
                    foreach (String rname in resnames)
                        if (rname.EndsWith(".sign.bmp"))
                        {
                            Stream datas = assem.GetManifestResourceStream(rname);
                            if (datas != null)
                            {
                                BinaryReader reader = new BinaryReader(datas);
                                // The whole resource is read in one call, its length cast to int,
                                // and the bytes passed to the device unchanged as the image.
                                bmp_image = reader.ReadBytes((int)(datas.Length));
                                reader.Close();
                                // Image area on the pad: x 0 to 480 and y 60 to 210 (60 + 150).
                                // screen4 puts its ink region on exactly this rectangle, between
                                // its affirmation text above (ending at y 60) and its buttons
                                // below (starting at y 210).
                                LCDPixelRange myrange = new LCDPixelRange();
                                myrange.X = 0;
                                myrange.Y = 60;
                                myrange.Width = 480;
                                myrange.Height = 150;

                                vis.SignaturePad.SetCustomizedBackgroundImage(myguid, myrange, bmp_image);
                                datas.Close();
                            }
                        }
                        else if (rname.EndsWith("WPinPad.xml"))
                        {
                            // Pin-pad XML found in the same pass as the bitmap; customized_xml
                            // records it so the fallback scan below is skipped.
                            Stream datas = assem.GetManifestResourceStream(rname);
                            if (datas != null)
                            {
                                StreamReader reader = new StreamReader(datas);
                                xmlString = reader.ReadToEnd();
                                reader.Close();
                                customized_xml = true;
                            }
                        }
                }
                // Fallback lookup for the pin-pad XML when the first loop did not run or found
                // none. Here the first readable match wins because of the break; if no resource
                // matches, xmlString keeps whatever XmlString was set to.
                if (!customized_xml)
                {
                    Assembly assem = this.GetType().Assembly;
                    String[] resnames = assem.GetManifestResourceNames();
                    foreach (String rname in resnames)
                        if (rname.EndsWith("WPinPad.xml"))
                        {
                            Stream datas = assem.GetManifestResourceStream(rname);
                            if (datas != null)
                            {
                                StreamReader reader = new StreamReader(datas);
                                xmlString = reader.ReadToEnd();
                                reader.Close();
                                customized_xml = true;
                                break;
                            }
                        }
                }
                
                try
                {
                    // screen1's result is the ID of the radio widget reported last as changed, 2
                    // when none was changed, or 0 after a close.
                    int nextstep = screen1();
                    bool canContinue = true;

                    //if not 2(electronic signature) or 4(continue e-signature with pin)
                    //we will show screen 5 for cancellation (msg type is 0)
                    if (nextstep == 2 || nextstep == 4)
                    {
                        // mframe tells screen2 that the screen shown just before it (screen5 in
                        // pin mode) has already removed all widgets and drained the queue, so
                        // screen2 skips its own clearing.
                        bool mframe = false;
                        String pinNo;
                        if (nextstep == 4)
                        {
                            // A failed pin entry shows the pin-cancel message (screen5 mode 2)
                            // and, with canContinue false, skips the rest of the flow; a success
                            // shows the entered pin for checking (mode 3) and then continues to
                            // screen2.
                            canContinue = PinPadScreen(out pinNo);
                            if (canContinue == false)
                            {
                                screen5(2);
                            }
                            else
                            {
                                screen5(3, pinNo);
                            }
                            mframe = true;                       
                        }

                        // go to next screen: introduction screen
                        if (canContinue && screen2(mframe))
                        {
                            // screen3a is true only for an Agree click; Disagree or a close leads
                            // to the cancellation screen.
                            if (screen3a())
                            {
                                // screen3 returns 1 only for an Accept click and 0 otherwise, so
                                // the 1 and 0 branches cover every result it gives.
                                int screen3res = screen3();
                                if (screen3res == 1)
                                {
                                    // go to next screen: signing screen
                                    if (screen4())
                                    {
                                        // The only place ret becomes true: screen4 returned true,
                                        // which it does when its input loop ends without a Cancel
                                        // click.
                                        ret = true;
                                        screen5(1);
                                    }
                                    else
                                    {
                                        screen5(0);
                                    }
                                }
                                else if (screen3res == 0)
                                {
                                    screen5(0);
                                }
                            }
                            else
                            {
                                screen5(0);
                            }
                        }
                    }
                    else
                    {
                        screen5(0);
                    }
                }
                catch (ePadException )
                {
                    // A right-corner touch while a screen is being built, or a close while the
                    // reminder is deleted, cancels the flow. The device is still closed below.
                }

                // clean up
                vis.Close();

                // Stays false on every path except a completed signature. It is set before the
                // signal, so a waiter woken by m_DoneEvent reads this run's outcome, and the
                // signal comes after vis.Close so a waiter never races the device shutdown.
                Status = ret;
                Win32.SetEvent(m_DoneEvent);
            }
            else
            {
                MessageBox.Show("No ePad-vision Device found, please plug-in ePad-vision "
                    + "device and try again", msgCaption, MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                // No device was found, so the outcome stays false.
                Status = ret;
            }
            return;
        }
        // wait for the event sent from widget identified with WID
        public int WaitForWidgetEvent(byte wid, EventCode expectCode1, EventCode expectCode2)
        {
            // Waits until widget wid reports expectCode1 (returns 1) or expectCode2 (returns 2),
            // or the close event fires (returns 0). Queued entries for other widgets or other
            // codes are dequeued and dropped while searching, and entries behind the match stay
            // queued for the next reader. The screens call it right after CreateWidget and treat 2
            // as a cancel.
            int widgetEventReturn = 0;
            bool gotEvent = false;
            do
            {
                int nReturned = WaitForMultiEvents();
                if (nReturned == 0)
                {
                    // The form is closing. The signal is set again so that the screen's own wait
                    // sees it and leaves the screen.
                    Win32.SetEvent(m_hCloseFormEvent);
                    return 0;
                }
                if (nReturned == 1)
                {
                    // Drains until the first match; if the queue empties without one, gotEvent
                    // stays false and the outer loop waits for the next signal.
                    while (eventQ.Count > 0)
                    {
                        eventData eButtonEvent = (eventData)eventQ.Dequeue();
                        // Entries from other widgets are discarded here, not put back.
                        if (eButtonEvent.m_wid == wid)
                        {
                            if (eButtonEvent.m_ecode == expectCode1)
                            {
                                gotEvent = true;
                                widgetEventReturn = 1;
                                break;
                            }
                            else if (eButtonEvent.m_ecode == expectCode2)
                            {
                                gotEvent = true;
                                widgetEventReturn = 2;
                                break;
                            }
                        }
                    }
                }
                if (gotEvent)
                {
                    // Reset after a match so a signal raised by entries that were just drained
                    // does not wake the next wait early.
                    Win32.ResetEvent(m_hWidgetFeedback);
                }
            }
            while (!gotEvent);
            return widgetEventReturn;
        }

        // wait for the event sent from widget identified with WID
        public bool WaitForWidgetEvent(byte wid, EventCode expectCode)
        {
            // Single-code form of the wait: true when widget wid reports expectCode, false when
            // the close event fires. Non-matching entries are dropped as in the overload above,
            // and a corner touch is not looked for.
            bool gotEvent = false;
            do
            {
                int nReturned = WaitForMultiEvents();
                if (nReturned == 0)
                {
                    // The form is closing, as in the overload above.
                    Win32.SetEvent(m_hCloseFormEvent);
                    return false;
                }
                if (nReturned == 1)
                {
                    while (eventQ.Count > 0)
                    {
                        eventData eButtonEvent = (eventData)eventQ.Dequeue();
                        if (eButtonEvent.m_wid == wid && eButtonEvent.m_ecode == expectCode)
                        {
                            gotEvent = true;
                            break;
                        }
                    }
                }
                if (gotEvent)
                {
                    Win32.ResetEvent(m_hWidgetFeedback);
                }
            }
            while (!gotEvent);
            return gotEvent;
        }

        // agreement screen: agree or disagree
        private bool screen3a()
        {
            // Agreement screen: shows AgreeText with Disagree and Agree buttons and returns true
            // only for an Agree click. It returns false if the form closes, and throws
            // ePadException with USER_CANCELLED when a widget reports a right-corner touch while
            // being created.
            bool bAgreeSelected = false;
            m_WaitingForWidgetEvent = true;
            // clear previous widgets
            vis.Widgets.RemoveAllWidgets();
            // After RemoveAllWidgets the screen waits for a notification (or a close), then
            // discards everything queued, so no click from the previous screen is taken as one on
            // this screen; the same steps open the other screens.
            int nReturned = WaitForMultiEvents();
            if (nReturned == 0)
            {
                return false;
            }
            while (eventQ.Count > 0)
            {
                eventQ.Dequeue();
            }
            Win32.ResetEvent(m_hWidgetFeedback);

            // Ink is switched off by reading the whole InkRegion, changing Enabled and writing the
            // region back.
            InkRegion iRegion = vis.SignaturePad.InkRegion;
            iRegion.Enabled = false;
            vis.SignaturePad.InkRegion = iRegion;
            LCDColor bkColor;
            bkColor.Red = 0;
            bkColor.Green = 0;
            bkColor.Blue = 255;
            bkColor.Alpha = 255;
            vis.SignaturePad.BackgroundColor = bkColor;
            vis.SignaturePad.EnableBackgroundImage = false;

            WidgetInfo winfo = new WidgetInfo();
            winfo.BgColor.Red = 184;
            winfo.BgColor.Green = 181;
            winfo.BgColor.Blue = 187;
            winfo.BgColor.Alpha = 255;

            // Agreement text is capped at 940 characters: Remove(940) keeps indexes 0 to 939, so a
            // 1000-character text loses its last 60. The cut is stored back into agreeText, so
            // AgreeText returns the shortened text afterwards.
            if (agreeText.Length > 940)
            {
                agreeText = agreeText.Remove(940);
            }
            winfo.Text = agreeText;
            winfo.WidgetID = 1;
            winfo.WidgetType = WidgetType.WIDGET_TEXT;
            winfo.FontID = 5;
            winfo.FgColor.Red = 0;
            winfo.FgColor.Green = 0;
            winfo.FgColor.Blue = 0;
            winfo.FgColor.Alpha = 255;
            winfo.Effect = 0;

            winfo.Left = 1;
            winfo.Top = 1;
            winfo.Width = 479;
            winfo.Height = 208;

            m_WaitingForWidgetEvent = true;
            vis.Widgets.CreateWidget(winfo);
            // A result of 1 (this widget's WIDGET_EVENT_CANCELLED) or 0 (close) lets construction
            // go on, while 2 means the right corner was touched and the whole flow is cancelled.
            // After a 0 the close event has been set again, so the next WaitForMultiEvents in this
            // screen returns 0 and the screen ends.
            int fcode = WaitForWidgetEvent(winfo.WidgetID, EventCode.WIDGET_EVENT_CANCELLED,
                                           EventCode.WIDGET_EVENT_SIGNATURE_RIGHT_CORNER_TOUCHED);
            if (fcode == 2)
            {
                throw new ePadException(HERROR.USER_CANCELLED);
            }
            // The two buttons share GroupID 2, separate from the text widget, and sit below it at
            // y 210.
            WidgetInfo disAgreebtn = new WidgetInfo();

            // set agreement/disagreement button
            disAgreebtn.BgColor.Red = 0;
            disAgreebtn.BgColor.Green = 255;
            disAgreebtn.BgColor.Blue = 0;
            disAgreebtn.BgColor.Alpha = 255;
            disAgreebtn.Text = "Disagree";
            disAgreebtn.WidgetID = 3;
            disAgreebtn.WidgetType = WidgetType.WIDGET_BUTTON;
            disAgreebtn.FontID = 5;
            disAgreebtn.FgColor.Red = 0;
            disAgreebtn.FgColor.Green = 0;
            disAgreebtn.FgColor.Blue = 0;
            disAgreebtn.FgColor.Alpha = 255;
            disAgreebtn.Effect = 0;
            disAgreebtn.Left = 120;
            disAgreebtn.Top = 210;
            disAgreebtn.Width = 90;
            disAgreebtn.Height = 60;
            disAgreebtn.GroupID = 2;
            m_WaitingForWidgetEvent = true;
            vis.Widgets.CreateWidget(disAgreebtn);
            fcode = WaitForWidgetEvent(disAgreebtn.WidgetID, EventCode.WIDGET_EVENT_CANCELLED,
                                           EventCode.WIDGET_EVENT_SIGNATURE_RIGHT_CORNER_TOUCHED);
            if (fcode == 2)
            {
                throw new ePadException(HERROR.USER_CANCELLED);
            }

            // The Agree button reuses the Disagree settings with new text, ID 4 and left edge 280,
            // so the two 90-pixel buttons span x 120 to 210 and x 280 to 370.
            WidgetInfo Agreebtn = disAgreebtn;
            Agreebtn.Text = "Agree";
            Agreebtn.Left = 280;
            Agreebtn.WidgetID = 4;
            m_WaitingForWidgetEvent = true;
            vis.Widgets.CreateWidget(Agreebtn);
            fcode = WaitForWidgetEvent(Agreebtn.WidgetID, EventCode.WIDGET_EVENT_CANCELLED,
                                           EventCode.WIDGET_EVENT_SIGNATURE_RIGHT_CORNER_TOUCHED);
            if (fcode == 2)
            {
                throw new ePadException(HERROR.USER_CANCELLED);
            }

            // Waits for a click on either button; other notifications in the queue are dropped. A
            // Disagree click sets choiceDone with bAgreeSelected false.
            bool choiceDone = false;
            do
            {
                m_WaitingForWidgetEvent = true;
                nReturned = WaitForMultiEvents();
                if (nReturned == 0)
                {
                    return false;
                }
                while (eventQ.Count > 0)
                {
                    eventData button = (eventData)eventQ.Dequeue();
                    if (button.m_wid == disAgreebtn.WidgetID &&
                            button.m_ecode == EventCode.WIDGET_EVENT_BUTTON_CLICKED)
                    {
                        choiceDone = true;
                        bAgreeSelected = false;
                        break;
                    }
                    else if (button.m_wid == Agreebtn.WidgetID &&
                            button.m_ecode == EventCode.WIDGET_EVENT_BUTTON_CLICKED)
                    {
                        choiceDone = true;
                        bAgreeSelected = true;
                        break;
                    }
                }
                // Reset after each drain, whether or not a choice was found, so the next pass
                // waits for a fresh notification.
                Win32.ResetEvent(m_hWidgetFeedback);
            }
            while (!choiceDone);

            return bAgreeSelected;
        }

        // pin pad screen, return true we got pin input
        private bool PinPadScreen(out string PinString)
        {
            // Shows the device's built-in pin pad, laid out by xmlString, and returns true with
            // the entered pin in PinString when DisplayPinPad gives back a non-null string. A
            // close before the pad appears, a null result or any exception returns false with
            // PinString still null.
            bool success = false;
            PinString = null;
            // The clearing step mirrors the other screens; the black background is set before the
            // pad is displayed.
            m_WaitingForWidgetEvent = true;
            // clear previous widgets
            vis.Widgets.RemoveAllWidgets();
            int nReturned = WaitForMultiEvents();
            if (nReturned == 0)
            {
                return success;
            }
            while (eventQ.Count > 0)
            {
                eventQ.Dequeue();
            }
            Win32.ResetEvent(m_hWidgetFeedback);

            InkRegion iRegion = vis.SignaturePad.InkRegion;
            iRegion.Enabled = false;
            vis.SignaturePad.InkRegion = iRegion;
            LCDColor bkColor;
            bkColor.Red = 0;
            bkColor.Green = 0;
            bkColor.Blue = 0;
            bkColor.Alpha = 255;
            vis.SignaturePad.BackgroundColor = bkColor;
            vis.SignaturePad.EnableBackgroundImage = false;

            try
            {
                String pinString;
                int nTimeOut = 40;
                // 40 is passed as DisplayPinPad's time-out argument, and the pin comes back
                // through the out parameter.
                vis.Widgets.DisplayPinPad(xmlString, nTimeOut, out pinString);
                PinString = pinString;
                // Any exception from DisplayPinPad is absorbed by the catch below and reported as
                // false, so Start shows the pin-cancel screen instead of ending in its own catch.
                if (pinString != null)
                    success = true;
            }
            catch (Exception )
            {

            }

            return success;
        }

        // first intro screen return 2-electronic signature,
        // 3-opt-out, 4-continue with pin
        private int screen1()
        {
            // Selection screen with three radio buttons and an OK button. It returns the ID of the
            // radio widget last reported as changed before OK is clicked (2 electronic, 4 pin, 3
            // opt-out), 2 if none changed, or 0 on close; a right-corner touch during creation
            // throws.
            const String msg1 = "In this transaction, you have the option to capture "
                + "your signature electronically or opt-out. Please make your selection below.";
            const String msg1a = "Entering pin number";
            const String msg2 = "Continue with signing process electronically";
            const String msg3 = "Opt-out";
            // Default when OK is pressed without touching any radio button.
            int ret = 2;
            InkRegion iRegion = vis.SignaturePad.InkRegion;
            iRegion.Enabled = false;
            vis.SignaturePad.InkRegion = iRegion;

            LCDColor bkColor;
            bkColor.Red = 0;
            bkColor.Green = 0;
            bkColor.Blue = 255;
            bkColor.Alpha = 255;
            vis.SignaturePad.BackgroundColor = bkColor;
            vis.SignaturePad.EnableBackgroundImage = false;

            WidgetInfo winfo = new WidgetInfo();
            winfo.BgColor = bkColor;
            winfo.Text = msg1;
            winfo.WidgetID = 1;
            winfo.WidgetType = WidgetType.WIDGET_TEXT;
            winfo.FontID = 7;
            winfo.FgColor.Red = 255;
            winfo.FgColor.Green = 255;
            winfo.FgColor.Blue = 0;
            winfo.FgColor.Alpha = 255;
            winfo.Effect = WidgetEffect.EFFECT_BORDER;

            winfo.Left = 10;
            winfo.Top = 20;
            winfo.Width = 478;
            winfo.Height = 80;

            // The screen is not cleared first; it is the first screen Start shows after opening
            // the device.
            m_WaitingForWidgetEvent = true;
            vis.Widgets.CreateWidget(winfo);
            int fcode = WaitForWidgetEvent(winfo.WidgetID, EventCode.WIDGET_EVENT_CANCELLED,
                                           EventCode.WIDGET_EVENT_SIGNATURE_RIGHT_CORNER_TOUCHED);
            if (fcode == 2)
            {
                throw new ePadException(HERROR.USER_CANCELLED);
            }

            WidgetInfo winfo2 = new WidgetInfo();
            winfo2.BgColor = bkColor;
            winfo2.Text = msg2;
            winfo2.WidgetID = 2;
            winfo2.WidgetType = WidgetType.WIDGET_RADIOBUTTON;
            winfo2.FontID = 18;
            winfo2.FgColor.Red = 255;
            winfo2.FgColor.Green = 255;
            winfo2.FgColor.Blue = 0;
            winfo2.FgColor.Alpha = 255;
            winfo2.Effect = WidgetEffect.EFFECT_BORDER;

            winfo2.Left = 50;
            winfo2.Top = 120;
            winfo2.Width = 380;
            winfo2.Height = 25;
            winfo2.GroupID = 1;

            m_WaitingForWidgetEvent = true;
            vis.Widgets.CreateWidget(winfo2);
            fcode = WaitForWidgetEvent(winfo2.WidgetID, EventCode.WIDGET_EVENT_CANCELLED,
                                           EventCode.WIDGET_EVENT_SIGNATURE_RIGHT_CORNER_TOUCHED);
            if (fcode == 2)
            {
                throw new ePadException(HERROR.USER_CANCELLED);
            }

            WidgetInfo winfo5 = new WidgetInfo();
            winfo5.BgColor = bkColor;
            winfo5.Text = msg3;
            winfo5.WidgetID = 3;
            winfo5.WidgetType = WidgetType.WIDGET_RADIOBUTTON;
            winfo5.FontID = 18;
            winfo5.FgColor.Red = 255;
            winfo5.FgColor.Green = 255;
            winfo5.FgColor.Blue = 0;
            winfo5.FgColor.Alpha = 255;
            winfo5.Effect = WidgetEffect.EFFECT_BORDER;

            winfo5.Left = 50;
            winfo5.Top = 190;
            winfo5.Width = 90;
            winfo5.Height = 25;
            winfo5.GroupID = 1;

            m_WaitingForWidgetEvent = true;
            vis.Widgets.CreateWidget(winfo5);
            fcode = WaitForWidgetEvent(winfo5.WidgetID, EventCode.WIDGET_EVENT_CANCELLED,
                                           EventCode.WIDGET_EVENT_SIGNATURE_RIGHT_CORNER_TOUCHED);
            if (fcode == 2)
            {
                throw new ePadException(HERROR.USER_CANCELLED);
            }

            WidgetInfo winfo3 = new WidgetInfo();
            winfo3.BgColor = bkColor;
            winfo3.Text = msg1a;
            // The pin option has ID 4 and sits at y 155, between the electronic option (ID 2, y
            // 120) and opt-out (ID 3, y 190). The radio IDs double as screen1's return codes, so
            // they must match the values Start tests.
            winfo3.WidgetID = 4;
            winfo3.WidgetType = WidgetType.WIDGET_RADIOBUTTON;
            winfo3.FontID = 18;
            winfo3.FgColor.Red = 255;
            winfo3.FgColor.Green = 255;
            winfo3.FgColor.Blue = 0;
            winfo3.FgColor.Alpha = 255;
            winfo3.Effect = WidgetEffect.EFFECT_BORDER;

            winfo3.Left = 50;
            winfo3.Top = 155;
            winfo3.Width = 200;
            winfo3.Height = 25;
            winfo3.GroupID = 1;

            m_WaitingForWidgetEvent = true;
            vis.Widgets.CreateWidget(winfo3);
            fcode = WaitForWidgetEvent(winfo3.WidgetID, EventCode.WIDGET_EVENT_CANCELLED,
                                           EventCode.WIDGET_EVENT_SIGNATURE_RIGHT_CORNER_TOUCHED);
            if (fcode == 2)
            {
                throw new ePadException(HERROR.USER_CANCELLED);
            }

            // The OK button (ID 5) is in GroupID 2, apart from the radio group 1.
            WidgetInfo winfo4 = new WidgetInfo();
            winfo4.BgColor.Red = 0;
            winfo4.BgColor.Green = 255;
            winfo4.BgColor.Blue = 0;
            winfo4.BgColor.Alpha = 255;
            winfo4.Text = "OK";
            winfo4.WidgetID = 5;
            winfo4.WidgetType = WidgetType.WIDGET_BUTTON;
            winfo4.FontID = 5;
            winfo4.FgColor.Red = 0;
            winfo4.FgColor.Green = 0;
            winfo4.FgColor.Blue = 0;
            winfo4.FgColor.Alpha = 255;
            winfo4.Effect = WidgetEffect.EFFECT_RAISE;

            winfo4.Left = 200;
            winfo4.Top = 210;
            winfo4.Width = 80;
            winfo4.Height = 60;
            winfo4.GroupID = 2;
            m_WaitingForWidgetEvent = true;
            vis.Widgets.CreateWidget(winfo4);
            fcode = WaitForWidgetEvent(winfo4.WidgetID, EventCode.WIDGET_EVENT_CANCELLED,
                                           EventCode.WIDGET_EVENT_SIGNATURE_RIGHT_CORNER_TOUCHED);
            if (fcode == 2)
            {
                throw new ePadException(HERROR.USER_CANCELLED);
            }

            // Refresh is called once all five widgets exist, before input is read.
            vis.SignaturePad.Refresh();

            bool bRunning = false;
            do
            {
                m_WaitingForWidgetEvent = true;
                int nReturned = WaitForMultiEvents();
                if (nReturned == 0)
                {
                    return 0;
                }
                // Entries behind an OK click stay in the queue until the next screen clears it.
                while (eventQ.Count > 0)
                {
                    eventData button = (eventData)eventQ.Dequeue();
                    if (button.m_wid == winfo4.WidgetID &&
                            button.m_ecode == EventCode.WIDGET_EVENT_BUTTON_CLICKED)
                    {
                        bRunning = true;
                        break;
                    }
                    else if (button.m_ecode == EventCode.WIDGET_EVENT_RADIO_CHANGED)
                    {
                        // Any RADIO_CHANGED notification, from whichever widget, sets ret to that
                        // widget's ID; with several changes in one drain the last one wins, so 4
                        // then 3 gives 3.
                        ret = button.m_wid;
                    }
                }
                Win32.ResetEvent(m_hWidgetFeedback);
            }
            while (!bRunning);

            return ret;
        }

        // second-intro screen: challenge screen
        private bool screen2(bool bPinPad)
        {
            // Checklist screen: box 13 (reviewed) must be checked before Proceed (ID 15) is
            // accepted, while box 14 (printed copy) is optional. It returns true once Proceed is
            // clicked with box 13 last reported checked, false on close, and throws ePadException
            // for a corner touch during creation or when removing the reminder does not complete.
            const String msg2 = "   Please check all steps completed  ";
            const String msg3 = "Please review the agreement and check the appropriate box when ready.";
            const String msg4 = "I have reviewed the agreement in its entirety.";
            const String msg5 = "I requested an optional printed copy of the agreement.";

            // With bPinPad true the preceding screen5 has already removed all widgets and emptied
            // the queue, so this clearing step is skipped.
            if (!bPinPad)
            {
                m_WaitingForWidgetEvent = true;
                // clear previous widgets
                vis.Widgets.RemoveAllWidgets();
                int nReturned = WaitForMultiEvents();
                if (nReturned == 0)
                {
                    return false;
                }
                while (eventQ.Count > 0)
                {
                    eventQ.Dequeue();
                }
                Win32.ResetEvent(m_hWidgetFeedback);
            }

            // winfo3 is the reminder text, and WidgetID 0 marks it as not on screen. It is shown
            // with ID 16 after a Proceed click without box 13 checked, and removed again on the
            // next notification from box 13.
            WidgetInfo winfo3 = new WidgetInfo();
            winfo3.WidgetID = 0;

            InkRegion iRegion = vis.SignaturePad.InkRegion;
            iRegion.Enabled = false;
            // Last event code from box 13 cast to byte; it stays 0 until the box reports anything,
            // so Proceed with an untouched box shows the reminder.
            byte checkbox_state = 0;
            vis.SignaturePad.InkRegion = iRegion;
            vis.SignaturePad.EnableBackgroundImage = false;
            LCDColor bkColor;
            bkColor.Red = 0;
            bkColor.Green = 0;
            bkColor.Blue = 255;
            bkColor.Alpha = 255;
            vis.SignaturePad.BackgroundColor = bkColor;


            WidgetInfo winfo = new WidgetInfo();
            winfo.BgColor = bkColor;
            winfo.Text = msg2;
            winfo.WidgetID = 11;
            winfo.WidgetType = WidgetType.WIDGET_TEXT;
            winfo.FontID = 7;
            winfo.FgColor.Red = 255;
            winfo.FgColor.Green = 255;
            winfo.FgColor.Blue = 0;
            winfo.FgColor.Alpha = 255;
            winfo.Effect = WidgetEffect.EFFECT_BORDER;

            winfo.Left = 10;
            winfo.Top = 10;
            winfo.Width = 478;
            winfo.Height = 40;

            m_WaitingForWidgetEvent = true;
            vis.Widgets.CreateWidget(winfo);
            int fcode = WaitForWidgetEvent(winfo.WidgetID, EventCode.WIDGET_EVENT_CANCELLED,
                                           EventCode.WIDGET_EVENT_SIGNATURE_RIGHT_CORNER_TOUCHED);
            if (fcode == 2)
            {
                throw new ePadException(HERROR.USER_CANCELLED);
            }
            WidgetInfo winfo2 = new WidgetInfo();
            winfo2.BgColor = bkColor;
            winfo2.Text = msg4;
            winfo2.WidgetID = 13;
            winfo2.WidgetType = WidgetType.WIDGET_CHECKBOX;
            winfo2.FontID = 18;
            winfo2.FgColor.Red = 255;
            winfo2.FgColor.Green = 255;
            winfo2.FgColor.Blue = 0;
            winfo2.FgColor.Alpha = 255;
            winfo2.Effect = WidgetEffect.EFFECT_BORDER;

            winfo2.Left = 20;
            winfo2.Top = 60;
            winfo2.Width = 400;
            winfo2.Height = 20;
            winfo2.GroupID = 1;

            m_WaitingForWidgetEvent = true;
            vis.Widgets.CreateWidget(winfo2);
            fcode = WaitForWidgetEvent(winfo2.WidgetID, EventCode.WIDGET_EVENT_CANCELLED,
                                           EventCode.WIDGET_EVENT_SIGNATURE_RIGHT_CORNER_TOUCHED);
            if (fcode == 2)
            {
                throw new ePadException(HERROR.USER_CANCELLED);
            }

            WidgetInfo winfo5 = new WidgetInfo();
            winfo5.BgColor = bkColor;
            winfo5.Text = msg5;
            winfo5.WidgetID = 14;
            winfo5.WidgetType = WidgetType.WIDGET_CHECKBOX;
            winfo5.FontID = 18;
            winfo5.FgColor.Red = 255;
            winfo5.FgColor.Green = 255;
            winfo5.FgColor.Blue = 0;
            winfo5.FgColor.Alpha = 255;
            winfo5.Effect = WidgetEffect.EFFECT_BORDER;

            winfo5.Left = 20;
            winfo5.Top = 100;
            winfo5.Width = 455;
            winfo5.Height = 20;
            winfo5.GroupID = 1;

            m_WaitingForWidgetEvent = true;
            vis.Widgets.CreateWidget(winfo5);
            fcode = WaitForWidgetEvent(winfo5.WidgetID, EventCode.WIDGET_EVENT_CANCELLED,
                                           EventCode.WIDGET_EVENT_SIGNATURE_RIGHT_CORNER_TOUCHED);
            if (fcode == 2)
            {
                throw new ePadException(HERROR.USER_CANCELLED);
            }

            WidgetInfo winfo4 = new WidgetInfo();
            winfo4.BgColor.Red = 0;
            winfo4.BgColor.Green = 255;
            winfo4.BgColor.Blue = 0;
            winfo4.BgColor.Alpha = 255;
            winfo4.Text = "Proceed";
            winfo4.WidgetID = 15;
            winfo4.WidgetType = WidgetType.WIDGET_BUTTON;
            winfo4.FontID = 4;
            winfo4.FgColor.Red = 0;
            winfo4.FgColor.Green = 0;
            winfo4.FgColor.Blue = 0;
            winfo4.FgColor.Alpha = 255;
            winfo4.Effect = WidgetEffect.EFFECT_RAISE;

            winfo4.Left = 200;
            winfo4.Top = 210;
            winfo4.Width = 80;
            winfo4.Height = 60;
            winfo4.GroupID = 2;
            m_WaitingForWidgetEvent = true;
            vis.Widgets.CreateWidget(winfo4);
            fcode = WaitForWidgetEvent(winfo4.WidgetID, EventCode.WIDGET_EVENT_CANCELLED,
                                           EventCode.WIDGET_EVENT_SIGNATURE_RIGHT_CORNER_TOUCHED);
            if (fcode == 2)
            {
                throw new ePadException(HERROR.USER_CANCELLED);
            }
            // Outer loop: each pass reads notifications until Proceed is clicked, then either
            // leaves (box 13 checked) or shows the reminder and goes round again.
            do
            {
                bool bRunning = false;
                do
                {
                    m_WaitingForWidgetEvent = true;
                    int nReturned = WaitForMultiEvents();
                    if (nReturned == 0)
                    {
                        return false;
                    }
                    while (eventQ.Count > 0)
                    {
                        eventData button = (eventData)eventQ.Dequeue();
                        if (button.m_wid == winfo4.WidgetID &&
                                button.m_ecode == EventCode.WIDGET_EVENT_BUTTON_CLICKED)
                        {
                            bRunning = true;
                            break;
                        }

                        // Any notification from box 13, checked or not, first removes a visible
                        // reminder and then records its code. Notifications from box 14 fall
                        // through and are dropped.
                        if (button.m_wid == winfo2.WidgetID)
                        {
                            if (winfo3.WidgetID != 0)
                            {
                                m_WaitingForWidgetEvent = true;
                                vis.Widgets.DeleteWidget(winfo3.WidgetID);
                                // DeleteWidget is confirmed by WIDGET_EVENT_ACK from the
                                // reminder's ID; a false result means the form closed, and it is
                                // turned into a cancel.
                                if (WaitForWidgetEvent(winfo3.WidgetID, EventCode.WIDGET_EVENT_ACK) == false)
                                {
                                    throw new ePadException(HERROR.USER_CANCELLED);
                                }
                                winfo3.WidgetID = 0;
                            }
                            checkbox_state = (byte)button.m_ecode;
                        }
                    }
                    Win32.ResetEvent(m_hWidgetFeedback);
                }
                while (!bRunning);

                // Worked case: tick box 13, untick it, press Proceed; checkbox_state then holds
                // the code of the untick rather than CHECKED, so the reminder appears, and ticking
                // again before Proceed leaves the loop.
                if (checkbox_state == (byte)EventCode.WIDGET_EVENT_CBOX_CHECKED)
                {
                    break;
                }

                winfo3.BgColor = bkColor;
                winfo3.Text = msg3;
                winfo3.WidgetID = 16;
                winfo3.WidgetType = WidgetType.WIDGET_TEXT;
                winfo3.FontID = 13;
                winfo3.FgColor.Red = 255;
                winfo3.FgColor.Green = 255;
                winfo3.FgColor.Blue = 255;
                winfo3.FgColor.Alpha = 255;
                winfo3.Effect = WidgetEffect.EFFECT_BORDER;

                winfo3.Left = 50;
                winfo3.Top = 130;
                winfo3.Width = 400;
                winfo3.Height = 70;

                m_WaitingForWidgetEvent = true;
                vis.Widgets.CreateWidget(winfo3);
                // The reminder's creation wait takes the left-corner code as its second value;
                // either result leads back to the top of the outer loop.
                fcode = WaitForWidgetEvent(winfo3.WidgetID, EventCode.WIDGET_EVENT_CANCELLED,
                                           EventCode.WIDGET_EVENT_SIGNATURE_LEFT_CORNER_TOUCHED);
            }
            while (true);

            return true;
        }

        // third screen: yes/No
        private int screen3()
        {
            // Yes/no screen showing CompliText with Accept (ID 2) and Decline (ID 3). It returns 1
            // only if the first notification from either button is an Accept click; a Decline
            // notification, another code from Accept or a close returns 0.
            int ret = 0;
            m_WaitingForWidgetEvent = true;
            // clear previous widgets
            vis.Widgets.RemoveAllWidgets();
            int nReturned = WaitForMultiEvents();
            if (nReturned == 0)
            {
                return 0;
            }
            while (eventQ.Count > 0)
            {
                eventQ.Dequeue();
            }
            Win32.ResetEvent(m_hWidgetFeedback);

            InkRegion iRegion = vis.SignaturePad.InkRegion;
            iRegion.Enabled = false;
            // Last codes from each button cast to byte; the input loop runs while both are 0.
            byte decline_state = 0;
            byte acpt_state = 0;
            vis.SignaturePad.InkRegion = iRegion;
            vis.SignaturePad.EnableBackgroundImage = false;

            LCDColor bkColor;
            bkColor.Red = 0;
            bkColor.Green = 0;
            bkColor.Blue = 255;
            bkColor.Alpha = 255;

            LCDColor widbkColor;
            widbkColor.Red = 184;
            widbkColor.Green = 181;
            widbkColor.Blue = 187;
            widbkColor.Alpha = 255;

            vis.SignaturePad.BackgroundColor = bkColor;

            WidgetInfo winfo = new WidgetInfo();
            winfo.BgColor = widbkColor;
            winfo.Text = CompliText;
            winfo.WidgetID = 1;
            winfo.WidgetType = WidgetType.WIDGET_TEXT;
            winfo.FontID = 21;
            winfo.FgColor.Red = 0;
            winfo.FgColor.Green = 0;
            winfo.FgColor.Blue = 0;
            winfo.FgColor.Alpha = 255;
            winfo.Effect = WidgetEffect.EFFECT_RAISE;

            winfo.Left = 10;
            winfo.Top = 10;
            winfo.Width = 460;
            winfo.Height = 180;

            m_WaitingForWidgetEvent = true;
            vis.Widgets.CreateWidget(winfo);
            // The creation waits on this screen use the single-code overload, so a corner touch is
            // not looked for and only the widget's CANCELLED code or a close ends each wait.
            WaitForWidgetEvent(winfo.WidgetID, EventCode.WIDGET_EVENT_CANCELLED);

            WidgetInfo winfo5 = new WidgetInfo();
            WidgetInfo winfo4 = new WidgetInfo();

            winfo4.BgColor.Red = 0;
            winfo4.BgColor.Green = 255;
            winfo4.BgColor.Blue = 0;
            winfo4.BgColor.Alpha = 255;
            winfo4.Text = "Accept";
            winfo4.WidgetID = 2;
            winfo4.WidgetType = WidgetType.WIDGET_BUTTON;
            winfo4.FontID = 5;
            winfo4.FgColor.Red = 0;
            winfo4.FgColor.Green = 0;
            winfo4.FgColor.Blue = 0;
            winfo4.FgColor.Alpha = 255;
            winfo4.Effect = WidgetEffect.EFFECT_RAISE;

            winfo4.Left = 320;
            winfo4.Top = 210;
            winfo4.Width = 80;
            winfo4.Height = 60;
            winfo4.GroupID = 2;
            m_WaitingForWidgetEvent = true;
            vis.Widgets.CreateWidget(winfo4);
            WaitForWidgetEvent(winfo4.WidgetID, EventCode.WIDGET_EVENT_CANCELLED);

            winfo5.BgColor.Red = 0;
            winfo5.BgColor.Green = 255;
            winfo5.BgColor.Blue = 0;
            winfo5.BgColor.Alpha = 255;
            winfo5.Text = "Decline";
            winfo5.WidgetID = 3;
            winfo5.WidgetType = WidgetType.WIDGET_BUTTON;
            winfo5.FontID = 5;
            winfo5.FgColor.Red = 0;
            winfo5.FgColor.Green = 0;
            winfo5.FgColor.Blue = 0;
            winfo5.FgColor.Alpha = 255;
            winfo5.Effect = WidgetEffect.EFFECT_RAISE;

            winfo5.Left = 80;
            winfo5.Top = 210;
            winfo5.Width = 80;
            winfo5.Height = 60;
            winfo5.GroupID = 3;
            m_WaitingForWidgetEvent = true;
            vis.Widgets.CreateWidget(winfo5);
            WaitForWidgetEvent(winfo5.WidgetID, EventCode.WIDGET_EVENT_CANCELLED);

            do
            {
                m_WaitingForWidgetEvent = true;
                nReturned = WaitForMultiEvents();
                if (nReturned == 0)
                {
                    return 0;
                }
                while (eventQ.Count > 0)
                {
                    eventData button = (eventData)eventQ.Dequeue();
                    // The first notification from either button ends the drain and stores its
                    // code; notifications from other widgets are dropped. The loop condition below
                    // relies on that code being non-zero as a byte.
                    if (button.m_wid == winfo4.WidgetID)
                    {
                        acpt_state = (byte)button.m_ecode;
                        break;
                    }
                    else if (button.m_wid == winfo5.WidgetID)
                    {
                        decline_state = (byte)button.m_ecode;
                        break;
                    }

                }
                Win32.ResetEvent(m_hWidgetFeedback);
            }
            while (decline_state == 0 && acpt_state == 0);

            // Only a click on Accept yields 1; a Decline click leaves ret at 0.
            if (acpt_state == (byte)EventCode.WIDGET_EVENT_BUTTON_CLICKED)
            {
                ret = 1;
            }

            return ret;
        }

        // fourth screen: signature screen
        private bool screen4()
        {
            // Signing screen: AffirmText at the top, an ink area in the middle and Clear (45),
            // Cancel (46) and OK (47) buttons below. It returns false for a Cancel click or a
            // close and true otherwise, turning the customized background off again before a
            // normal return.
            bool ret = true;
            m_WaitingForWidgetEvent = true;
            // clear previous widgets
            vis.Widgets.RemoveAllWidgets();
            int nReturned = WaitForMultiEvents();
            if (nReturned == 0)
            {
                return false;
            }
            while (eventQ.Count > 0)
            {
                eventQ.Dequeue();
            }
            Win32.ResetEvent(m_hWidgetFeedback);

            InkRegion iRegion = vis.SignaturePad.InkRegion;
            iRegion.Enabled = false;
            byte ok_state = 0;
            byte reject_state = 0;
            vis.SignaturePad.InkRegion = iRegion;
            // A 500 ms pause after ink is disabled, before the background color and widgets are
            // set.
            System.Threading.Thread.Sleep(500);

            LCDColor widbkColor;
            widbkColor.Red = 184;
            widbkColor.Green = 181;
            widbkColor.Blue = 187;
            widbkColor.Alpha = 255;

            LCDColor bkColor;
            bkColor.Red = 0;
            bkColor.Green = 0;
            bkColor.Blue = 255;
            bkColor.Alpha = 255;
            vis.SignaturePad.BackgroundColor = bkColor;

            WidgetInfo winfo = new WidgetInfo();
            winfo.BgColor = widbkColor;
            winfo.Text = AffirmText;
            winfo.WidgetID = 41;
            winfo.WidgetType = WidgetType.WIDGET_TEXT;
            winfo.FontID = 7;
            winfo.FgColor.Red = 0;
            winfo.FgColor.Green = 0;
            winfo.FgColor.Blue = 0;
            winfo.FgColor.Alpha = 255;
            winfo.Effect = WidgetEffect.EFFECT_RAISE;

            winfo.Left = 10;
            winfo.Top = 10;
            winfo.Width = 460;
            winfo.Height = 50;

            m_WaitingForWidgetEvent = true;
            vis.Widgets.CreateWidget(winfo);
            WaitForWidgetEvent(winfo.WidgetID, EventCode.WIDGET_EVENT_CANCELLED);

            // The three buttons sit at y 210 in separate groups 2, 3 and 4, left edges 50, 210 and
            // 370.
            WidgetInfo winfo4 = new WidgetInfo();
            WidgetInfo winfo5 = new WidgetInfo();
            WidgetInfo winfo6 = new WidgetInfo();
            winfo4.BgColor.Red = 0;
            winfo4.BgColor.Green = 255;
            winfo4.BgColor.Blue = 0;
            winfo4.BgColor.Alpha = 255;
            winfo4.Text = "Clear";
            winfo4.WidgetID = 45;
            winfo4.WidgetType = WidgetType.WIDGET_BUTTON;
            winfo4.FontID = 5;
            winfo4.FgColor.Red = 0;
            winfo4.FgColor.Green = 0;
            winfo4.FgColor.Blue = 0;
            winfo4.FgColor.Alpha = 255;
            winfo4.Effect = WidgetEffect.EFFECT_RAISE;

            winfo4.Left = 50;
            winfo4.Top = 210;
            winfo4.Width = 80;
            winfo4.Height = 60;
            winfo4.GroupID = 2;
            m_WaitingForWidgetEvent = true;
            vis.Widgets.CreateWidget(winfo4);
            WaitForWidgetEvent(winfo4.WidgetID, EventCode.WIDGET_EVENT_CANCELLED);

            winfo5.BgColor.Red = 0;
            winfo5.BgColor.Green = 255;
            winfo5.BgColor.Blue = 0;
            winfo5.BgColor.Alpha = 255;
            winfo5.Text = "Cancel";
            winfo5.WidgetID = 46;
            winfo5.WidgetType = WidgetType.WIDGET_BUTTON;
            winfo5.FontID = 5;
            winfo5.FgColor.Red = 0;
            winfo5.FgColor.Green = 0;
            winfo5.FgColor.Blue = 0;
            winfo5.FgColor.Alpha = 255;
            winfo5.Effect = WidgetEffect.EFFECT_RAISE;

            winfo5.Left = 210;
            winfo5.Top = 210;
            winfo5.Width = 80;
            winfo5.Height = 60;
            winfo5.GroupID = 3;
            m_WaitingForWidgetEvent = true;
            vis.Widgets.CreateWidget(winfo5);
            WaitForWidgetEvent(winfo5.WidgetID, EventCode.WIDGET_EVENT_CANCELLED);

            winfo6.BgColor.Red = 0;
            winfo6.BgColor.Green = 255;
            winfo6.BgColor.Blue = 0;
            winfo6.BgColor.Alpha = 255;
            winfo6.Text = "OK";
            winfo6.WidgetID = 47;
            winfo6.WidgetType = WidgetType.WIDGET_BUTTON;
            winfo6.FontID = 5;
            winfo6.FgColor.Red = 0;
            winfo6.FgColor.Green = 0;
            winfo6.FgColor.Blue = 0;
            winfo6.FgColor.Alpha = 255;
            winfo6.Effect = WidgetEffect.EFFECT_RAISE;

            winfo6.Left = 370;
            winfo6.Top = 210;
            winfo6.Width = 80;
            winfo6.Height = 60;
            winfo6.GroupID = 4;
            m_WaitingForWidgetEvent = true;
            vis.Widgets.CreateWidget(winfo6);
            WaitForWidgetEvent(winfo6.WidgetID, EventCode.WIDGET_EVENT_CANCELLED);

            // Shows the background uploaded by Start under myguid; the ink region below covers the
            // same rectangle (x 0, y 60, 480 by 150) that Start gave that image.
            vis.SignaturePad.EnableCustomizedBackgroundImage = true;

            // The region read at the top of this method is reused, so fields not set here keep the
            // values the device reported.
            iRegion.Left = 0;
            iRegion.Top = 60;
            iRegion.Width = 480;
            iRegion.Height = 150;
            iRegion.Enabled = true;
            iRegion.PenColor.Red = 0;
            iRegion.PenColor.Alpha = 255;
            iRegion.PenColor.Blue = 0;
            iRegion.PenColor.Green = 0;
            iRegion.PenWidth = 3;
            iRegion.Transform = false;
            iRegion.ShowInkTrails = true;
            iRegion.InkTrailsTimeout = 0;
            vis.SignaturePad.InkRegion = iRegion;
            // Ink is enabled only after all widgets exist, so strokes start once the buttons are
            // in place.
            do
            {
                m_WaitingForWidgetEvent = true;
                nReturned = WaitForMultiEvents();
                if (nReturned == 0)
                {
                    return false;
                }
                while (eventQ.Count > 0)
                {
                    eventData button = (eventData)eventQ.Dequeue();
                    // OK counts only as a click; any notification from Clear redraws the pad
                    // through Refresh and keeps the loop going, and any notification from Cancel
                    // ends the loop.
                    if (button.m_wid == winfo6.WidgetID &&
                        button.m_ecode == EventCode.WIDGET_EVENT_BUTTON_CLICKED)
                    {
                        ok_state = (byte)button.m_ecode;
                        break;
                    }
                    else if (button.m_wid == winfo4.WidgetID)
                    {
                        vis.SignaturePad.Refresh();
                    }
                    else if (button.m_wid == winfo5.WidgetID)
                    {
                        reject_state = (byte)button.m_ecode;
                        break;
                    }
                }
                Win32.ResetEvent(m_hWidgetFeedback);
            } while (ok_state == 0 && reject_state == 0);
            // ret turns false only when Cancel's stored code is a click.
            if (reject_state == (byte)EventCode.WIDGET_EVENT_BUTTON_CLICKED)
            {
                ret = false;
            }

            vis.SignaturePad.EnableCustomizedBackgroundImage = false;

            return ret;
        }

        // final screen
        private void screen5(int useText, string extratext = "")
        {
            // Final message screen with one OK button. useText picks the text: 0 cancelled, 2 pin
            // cancelled or timed out, 3 pin check with extratext appended, any other value the
            // completion message. After OK it removes all widgets and empties the queue, leaving
            // the pad blank for whatever follows.
            const String msg3 = "Thank you for your business. Your transaction is complete.";
            const String msg4 = "Thank you for your patronage. The transaction has been cancelled. "
                + "Please see a customer service representative for further assistance.";
            const String msg5 = "Pinpad operation cancelled or timeout. Please see a customer service representative for further assistance.";
            const String msg6 = "Please verify the pin number you entered, pressed OK to continue";
            // Mode 2 follows PinPadScreen, which removed all widgets before showing the pin pad,
            // so clearing is skipped and the queue is not drained; the feedback event is still
            // reset below.
            if (useText != 2)
            {
                m_WaitingForWidgetEvent = true;
                // clear previous widgets
                vis.Widgets.RemoveAllWidgets();
                int nReturned = WaitForMultiEvents();
                if (nReturned == 0)
                {
                    return;
                }
                while (eventQ.Count > 0)
                {
                    eventQ.Dequeue();
                }
            }
            Win32.ResetEvent(m_hWidgetFeedback);

            InkRegion iRegion = vis.SignaturePad.InkRegion;
            iRegion.Enabled = false;
            vis.SignaturePad.InkRegion = iRegion;
            // A 500 ms pause after ink is disabled, as in screen4, before the message is built.
            System.Threading.Thread.Sleep(500);
            vis.SignaturePad.EnableBackgroundImage = false;
            LCDColor bkcolor;
            bkcolor.Red = 0;
            bkcolor.Green = 0;
            bkcolor.Blue = 255;
            bkcolor.Alpha = 255;
            vis.SignaturePad.BackgroundColor = bkcolor;

            WidgetInfo winfo = new WidgetInfo();
            winfo.BgColor = bkcolor;
            // Mode 3 example: extratext "1234" gives msg6, three newlines, a tab, then 1234.
            if (useText == 0)
                winfo.Text = msg4;
            else if (useText == 2)
                winfo.Text = msg5;
            else if (useText == 3)
                winfo.Text = msg6 + "\n\n\n\t" + extratext;
            else
                winfo.Text = msg3;
            winfo.WidgetID = 1;
            winfo.WidgetType = WidgetType.WIDGET_TEXT;
            winfo.FontID = 7;
            winfo.FgColor.Red = 255;
            winfo.FgColor.Green = 255;
            winfo.FgColor.Blue = 0;
            winfo.FgColor.Alpha = 255;
            winfo.Effect = WidgetEffect.EFFECT_BORDER;

            winfo.Left = 10;
            winfo.Top = 10;
            winfo.Width = 478;
            winfo.Height = 200;

            m_WaitingForWidgetEvent = true;
            vis.Widgets.CreateWidget(winfo);
            // Creation waits here use the single-code overload, as on screen3 and screen4.
            WaitForWidgetEvent(winfo.WidgetID, EventCode.WIDGET_EVENT_CANCELLED);

            WidgetInfo exitinfo = new WidgetInfo();
            exitinfo.BgColor.Red = 0;
            exitinfo.BgColor.Green = 255;
            exitinfo.BgColor.Blue = 0;
            exitinfo.BgColor.Alpha = 255;
            exitinfo.Text = "OK";
            exitinfo.WidgetID = 2;
            exitinfo.WidgetType = WidgetType.WIDGET_BUTTON;
            exitinfo.FontID = 5;
            exitinfo.FgColor.Red = 0;
            exitinfo.FgColor.Green = 0;
            exitinfo.FgColor.Blue = 0;
            exitinfo.FgColor.Alpha = 255;
            exitinfo.Effect = WidgetEffect.EFFECT_RAISE;

            exitinfo.Left = 200;
            exitinfo.Top = 210;
            exitinfo.Width = 80;
            exitinfo.Height = 60;
            exitinfo.GroupID = 2;
            m_WaitingForWidgetEvent = true;
            vis.Widgets.CreateWidget(exitinfo);
            WaitForWidgetEvent(exitinfo.WidgetID, EventCode.WIDGET_EVENT_CANCELLED);

            // Only an OK click from ID 2 leaves; all other notifications are dropped.
            bool bRunning = false;
            do
            {
                m_WaitingForWidgetEvent = true;
                int nReturned = WaitForMultiEvents();
                if (nReturned == 0)
                {
                    return;
                }
                while (eventQ.Count > 0)
                {
                    eventData button = (eventData)eventQ.Dequeue();
                    if (button.m_wid == exitinfo.WidgetID &&
                        button.m_ecode == EventCode.WIDGET_EVENT_BUTTON_CLICKED)
                    {
                        bRunning = true;
                        break;
                    }
                }
                Win32.ResetEvent(m_hWidgetFeedback);
            } while (!bRunning);

            // Final clear: the pad is left without widgets and the queue empty, which is what
            // screen2(true) relies on after mode 3.
            m_WaitingForWidgetEvent = true;
            // clear previous widgets
            vis.Widgets.RemoveAllWidgets();
            int nReturned2 = WaitForMultiEvents();
            if (nReturned2 == 0)
            {
                return;
            }
            while (eventQ.Count > 0)
            {
                eventQ.Dequeue();
            }
            Win32.ResetEvent(m_hWidgetFeedback);
        }
        #endregion
    }
}
