/*
 * Plays the customer against the compliance flow of ePadVisDemo. Each test lists steps, which are
 * functions that inspect the pad window and then tap, draw or signal. A Customer created before
 * Start plays them while the flow runs. Run starts the flow, asserts that every step was consumed
 * and the pad window is gone, and returns the Customer so message boxes can be checked. Steps join
 * screen checks and actions with &&, so a step whose expected text is not shown does not act.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using ePadStubs;
using Interlink.ePad.ePadVision;
using Xunit;

namespace ePad_VisionDemo
{
    /// <summary>
    /// The compliance flow of ePadVisDemo, run on the pad stand-in with a test playing the customer.
    /// </summary>
    public class VisionDemoTests
    {
        /// <summary>
        /// Texts the flow puts on pad screens, matched by Shows and Tap.
        /// </summary>
        private const string Compli = "Compliance text for the test.";
        private const string Affirm = "I affirm for the test.";
        private const string Cancelled = "The transaction has been cancelled.";
        private const string Reviewed = "I have reviewed the agreement in its entirety.";
        private const string Reminder = "Please review the agreement and check the appropriate box";
        /// <summary>
        /// The ID the flow leaves on the pad for its signature background, checked at the end of
        /// the background test.
        /// </summary>
        private static readonly Guid SignGuid = new Guid("90EE1718-3A66-4aeb-87D4-F44885CDF7B1");

        public VisionDemoTests()
        {
            // Clears a pad count an earlier test may have set, since environment variables are
            // process-wide.
            Environment.SetEnvironmentVariable("EPAD_PADS", null);
        }

        private static Func<PadWindow, bool> Tap(string text)
        {
            return p => p.Tap(text);
        }

        private static Func<PadWindow, bool> When(string shown, string tap)
        {
            // Taps only when the expected text is on screen.
            return p => p.Shows(shown) && p.Tap(tap);
        }

        private static Func<PadWindow, bool> CloseForm(ePadVisDemo demo, string shown)
        {
            // Once the given text is shown, signals the demo's close-form event so the flow ends
            // as if the form were closed.
            return p => p.Shows(shown) && Win32.SetEvent(demo.m_hCloseFormEvent);
        }

        private static Func<PadWindow, bool> Stroke(int x1, int x2, int y)
        {
            return p =>
            {
                for (int x = x1; x <= x2; x += 10)
                    p.Pen(x, y, true);
                // The final pen-up at x2 ends the stroke, so a later stroke is not joined to it.
                p.Pen(x2, y, false);
                return true;
            };
        }

        private static ePadVisDemo NewDemo(string agree = "Agreement text for the test.")
        {
            ePadVisDemo demo = new ePadVisDemo();
            demo.AgreeText = agree;
            demo.CompliText = Compli;
            demo.AffirmText = Affirm;
            return demo;
        }

        private static Customer Run(ePadVisDemo demo, params Func<PadWindow, bool>[] steps)
        {
            using (Customer customer = new Customer(steps))
            {
                // Start returns only once the flow has ended, so the assertions below see its
                // final state.
                demo.Start();
                Assert.Equal(0, customer.StepsLeft);
                Assert.Null(PadWindow.Current);
                // Messages stays readable after the Customer is disposed, which the no-pad test
                // relies on.
                return customer;
            }
        }

        private static Func<PadWindow, bool>[] Signing(params Func<PadWindow, bool>[] then)
        {
            // Taps OK, checks the reviewed box, taps Proceed and Agree, then taps Accept once the
            // compliance text shows, which reaches the signature screen.
            Func<PadWindow, bool>[] steps = new Func<PadWindow, bool>[]
            {
                Tap("OK"), Tap(Reviewed), Tap("Proceed"), Tap("Agree"), When(Compli, "Accept")
            };
            // Grows the array to hold the extra steps after the fixed five, so Signing(a, b) gives
            // seven steps with a at index 5.
            Array.Resize(ref steps, 5 + then.Length);
            then.CopyTo(steps, 5);
            return steps;
        }

        [Fact]
        public void StartOnTheFormRunsTheFlowWithItsTexts()
        {
            using (frmMain form = new frmMain())
            {
                form.Show();
                form.Controls["txtAgreeText"].Text = "Agreement typed on the form.";
                form.Controls["txtCompliText"].Text = Compli;
                form.Controls["txtAffirmText"].Text = Affirm;
                using (Customer customer = new Customer(Tap("OK"), Tap(Reviewed), Tap("Proceed"),
                    When("Agreement typed on the form.", "Agree"), When(Compli, "Accept"),
                    p => p.Shows(Affirm), Stroke(100, 300, 120), Tap("OK"), When("Thank you", "OK")))
                {
                    ((Button)form.Controls["cmdStart"]).PerformClick();
                    Assert.Equal(0, customer.StepsLeft);
                }
                // The status label is read after Start has returned and the Customer is disposed.
                Assert.Equal("The customer signed.", form.Controls["lblStatus"].Text);
            }
        }

        [Fact]
        public void TheLastScreenOneChoiceDecidesWhereTheFlowGoes()
        {
            ePadVisDemo demo = NewDemo();
            Run(demo, Tap("Opt-out"), Tap("OK"), When(Cancelled, "OK"));
            Assert.False(demo.Status);

            demo = NewDemo();
            // Here Opt-out follows Entering pin number, and the run goes on to the
            // continue-electronically choice instead of the cancel message.
            Run(demo, Tap("Entering pin number"), Tap("Opt-out"),
                Tap("Continue with signing process electronically"), Tap("OK"),
                CloseForm(demo, "Please check all steps completed"));
        }

        [Fact]
        public void AnEnteredPinIsEchoedAndTheFlowGoesOn()
        {
            ePadVisDemo demo = NewDemo();
            // Tapping 7, 0 and 4 enters the pin, and the verify screen must echo "704".
            Run(demo, Tap("Entering pin number"), Tap("OK"), Tap("7"), Tap("0"), Tap("4"), Tap("OK"),
                p => p.Shows("Please verify the pin number") && p.Shows("704") && p.Tap("OK"),
                CloseForm(demo, "Please check all steps completed"));
        }

        [Fact]
        public void CancelledPinShowsTheMessageAndEndsTheFlow()
        {
            ePadVisDemo demo = NewDemo();
            Run(demo, Tap("Entering pin number"), Tap("OK"), Tap("5"), Tap("Cancel"),
                When("Pinpad operation cancelled", "OK"));
            Assert.False(demo.Status);
        }

        [Fact]
        public void TheReminderShowsOnlyWhileBox13IsUnchecked()
        {
            ePadVisDemo demo = NewDemo();
            // Proceed with box 13 unchecked shows the reminder. The next tap checks the box and
            // the reminder goes; the tap after unchecks it, so the second Proceed shows the
            // reminder again until the box is checked once more.
            Run(demo, Tap("OK"), Tap("Proceed"), p => p.Shows(Reminder) && p.Tap(Reviewed),
                p => !p.Shows(Reminder) && p.Tap(Reviewed), Tap("Proceed"),
                p => p.Shows(Reminder) && p.Tap(Reviewed), p => !p.Shows(Reminder) && p.Tap("Proceed"),
                CloseForm(demo, "Disagree"), When(Cancelled, "OK"));
        }

        [Fact]
        public void AgreementIsCutAt940AndDisagreeCancels()
        {
            string agree = "";
            // Appends "0 1 2 …" until the string reaches at least 941 characters, then cuts it to
            // exactly 941.
            for (int ii = 0; agree.Length < 941; ii++)
                agree += ii + " ";
            agree = agree.Substring(0, 941);
            ePadVisDemo demo = NewDemo(agree);
            // The screen must hold the first 940 characters but not all 941, and the stored text
            // ends up trimmed to 940.
            Run(demo, Tap("OK"), Tap(Reviewed), Tap("Proceed"),
                p => p.Shows(agree.Substring(0, 940)) && !p.Shows(agree.Substring(0, 941)) && p.Tap("Disagree"),
                When(Cancelled, "OK"));
            Assert.Equal(940, demo.AgreeText.Length);
            Assert.False(demo.Status);
        }

        [Fact]
        public void DecliningTheComplianceTextCancels()
        {
            ePadVisDemo demo = NewDemo();
            Run(demo, Tap("OK"), Tap(Reviewed), Tap("Proceed"), Tap("Agree"), When(Compli, "Decline"),
                When(Cancelled, "OK"));
            Assert.False(demo.Status);
        }

        [Fact]
        public void SigningShowsTheBackgroundInksClearsAndCancels()
        {
            Color background = Color.Empty, inked = Color.Empty, cleared = Color.Empty;
            ePadVisDemo demo = NewDemo();
            // Pixel (240, 120) is sampled before any ink. Pixel (200, 120) lies on the stroke from
            // 100 to 300 at y 120 and is sampled again after Clear.
            Run(demo, Signing(p => { background = Shot.Pixel(p, 240, 120); return p.Shows(Affirm); },
                Stroke(100, 300, 120), p => { inked = Shot.Pixel(p, 200, 120); return p.Tap("Clear"); },
                p => { cleared = Shot.Pixel(p, 200, 120); return p.Tap("Cancel"); }, When(Cancelled, "OK")));
            // Compared through ToArgb because Color equality also compares whether a color is
            // named, so a named and an unnamed color with the same ARGB are unequal.
            Assert.Equal(Color.White.ToArgb(), background.ToArgb());
            Assert.Equal(Color.Black.ToArgb(), inked.ToArgb());
            Assert.Equal(Color.White.ToArgb(), cleared.ToArgb());
            Assert.False(demo.Status);
        }

        [Fact]
        public void TheBackgroundIsUploadedOnlyWhenThePadHoldsAnotherID()
        {
            foreach (Guid held in new Guid[] { SignGuid, Guid.NewGuid() })
            {
                ePadVision pad = new ePadVision();
                pad.Open(0);
                // Stores a red image under the held ID across the full width of pad rows 60 to
                // 209, covering sample point (240, 120).
                LCDPixelRange range = new LCDPixelRange();
                range.Y = 60;
                range.Width = 480;
                range.Height = 150;
                using (Bitmap red = new Bitmap(480, 150))
                using (MemoryStream bmp = new MemoryStream())
                {
                    Graphics.FromImage(red).Clear(Color.Red);
                    red.Save(bmp, ImageFormat.Bmp);
                    pad.SignaturePad.SetCustomizedBackgroundImage(held, range, bmp.ToArray());
                }
                // Closed so the demo can open the pad itself.
                pad.Close();

                Color background = Color.Empty;
                ePadVisDemo demo = NewDemo();
                Run(demo, Signing(p => { background = Shot.Pixel(p, 240, 120); return p.Tap("Cancel"); },
                                  When(Cancelled, "OK")));
                // Red survives only when the pad already held the flow's ID; otherwise the flow
                // puts up its own white background.
                Assert.Equal(held == SignGuid ? Color.Red.ToArgb() : Color.White.ToArgb(), background.ToArgb());
            }
            ePadVision after = new ePadVision();
            after.Open(0);
            // Whatever ID was held before, the pad holds the flow's ID afterwards.
            Assert.Equal(SignGuid, after.SignaturePad.CustomizedBackgroundImageID);
            after.Close();
        }

        [Fact]
        public void SigningSetsStatusAndSignalsDoneAfterTheDeviceIsClosed()
        {
            ePadVisDemo demo = NewDemo();
            int doneWhileRunning = -1;
            Run(demo, Signing(Stroke(100, 300, 120), Tap("OK"), p =>
                {
                    // A return of 0 means m_DoneEvent is signalled. On the thank-you screen the
                    // call returns 1, so done is not yet set while the pad is still open.
                    doneWhileRunning = Win32.MsgWaitForMultipleObjects(1, new IntPtr[] { demo.m_DoneEvent }, false, 0, 0);
                    return p.Shows("Thank you") && p.Tap("OK");
                }));
            Assert.Equal(1, doneWhileRunning);
            Assert.Equal(0, Win32.MsgWaitForMultipleObjects(1, new IntPtr[] { demo.m_DoneEvent }, false, 0, 0));
            Assert.True(demo.Status);
        }

        [Fact]
        public void ARightCornerTouchWhileAScreenIsBuiltClosesThePadAndSignalsDone()
        {
            ePadVisDemo demo = NewDemo();
            // Touching the right corner before the tap ends the flow with the pad closed.
            Run(demo, p => { p.TouchRightCorner(); return p.Tap("OK"); });
            Assert.Equal(0, Win32.MsgWaitForMultipleObjects(1, new IntPtr[] { demo.m_DoneEvent }, false, 0, 0));
            Assert.False(demo.Status);
        }

        [Fact]
        public void NoPadOrAFailedOpenShowsTheMessageAndStatusStaysFalse()
        {
            Environment.SetEnvironmentVariable("EPAD_PADS", "0");
            ePadVisDemo demo = NewDemo();
            Customer customer = Run(demo);
            // With no pads the flow shows a single message and opens no pad window.
            Assert.Single(customer.Messages);
            Assert.StartsWith("ePad-vision Compliance Text Demo: No ePad-vision Device found", customer.Messages[0]);
            Assert.False(demo.Status);

            Environment.SetEnvironmentVariable("EPAD_PADS", null);
            ePadVision other = new ePadVision();
            // Holding the pad open here makes the demo's own open fail.
            other.Open(0);
            try
            {
                demo = NewDemo();
                using (customer = new Customer())
                {
                    // Start is called directly here rather than through Run, with a Customer that
                    // has no steps.
                    demo.Start();
                    Assert.Equal(new string[] { "ePad-vision Compliance Text Demo: ePad-vision device open failed." },
                                 customer.Messages);
                }
            }
            finally
            {
                // Releases the pad even when an assertion above fails.
                other.Close();
            }
            Assert.False(demo.Status);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ClosingTheFormEndsTheFlowAndTheFormClosesOnceStartReturns(bool atChoice)
        {
            using (frmMain form = new frmMain())
            {
                form.Show();
                bool stayed = false;
                Func<PadWindow, bool> close = p =>
                {
                    // Acts only on the choice screen when atChoice is set, or on the screen
                    // showing the reviewed box otherwise.
                    if (!p.Shows(atChoice ? "Opt-out" : Reviewed))
                        return false;
                    form.Close();
                    // True when Close left the form undisposed while the flow was still running.
                    stayed = !form.IsDisposed;
                    return true;
                };
                // From the choice screen the flow still shows the cancel message, which must be
                // dismissed. From the reviewed screen it ends with no further step.
                using (Customer customer = atChoice
                    ? new Customer(Tap("Entering pin number"), close, When(Cancelled, "OK"))
                    : new Customer(Tap("OK"), close))
                {
                    ((Button)form.Controls["cmdStart"]).PerformClick();
                    Assert.Equal(0, customer.StepsLeft);
                }
                Assert.True(stayed);
                // After Start returns, the form is disposed and the pad window is gone.
                Assert.True(form.IsDisposed);
                Assert.Null(PadWindow.Current);
            }
        }
    }
}
