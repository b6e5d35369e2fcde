/*
 * Drives the demo's main form through its controls the way a user would, with the pad window of
 * the chosen provider taking pen input. Each test gets a fresh form from the field initializer,
 * shown in the constructor and closed in Dispose. Tests reach controls by name through Get and
 * Click. Open runs the two-click select-then-open sequence most tests need. Stroke feeds pen
 * points to the open pad window, and Inked maps a pad point into the picture box to look for ink.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ePad_VisionDemo;
using ePadStubs;
using Xunit;

namespace GenericEPadDemo
{
    /// <summary>
    /// frmMain itself, its controls found by name and clicked, with the pad stand-ins behind it.
    /// </summary>
    public class GenericDemoTests : IDisposable
    {
        /// <summary>
        /// Indexes into cmbDeviceList, where index 0 is the RS232 entry, as the first test checks.
        /// </summary>
        private const int Usb = 1;
        private const int Vision = 2;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test runs on its own form.
        /// </summary>
        private frmMain m_Form = new frmMain();

        public GenericDemoTests()
        {
            // Environment variables are process-wide, so this clears any pad count an earlier test
            // set before the form is shown.
            Environment.SetEnvironmentVariable("EPAD_PADS", null);
            m_Form.StartPosition = FormStartPosition.Manual;
            m_Form.Show();
            // Pumps the queued messages so the form's show handling has run before the test
            // touches controls.
            Application.DoEvents();
        }

        public void Dispose()
        {
            // Skipped when a test has already closed the form, since closing a form opened with
            // Show disposes it.
            if (!m_Form.IsDisposed)
                m_Form.Close();
            Application.DoEvents();
        }

        private T Get<T>(string name) where T : Control
        {
            // Searches direct children only, so a missing name yields null and a wrong type throws
            // on the cast.
            return (T)m_Form.Controls[name];
        }

        private void Click(string name)
        {
            Get<Button>(name).PerformClick();
            // Lets messages posted by the click handler run before the test checks their effects.
            Application.DoEvents();
        }

        private void Open(int provider)
        {
            Get<ComboBox>("cmbDeviceList").SelectedIndex = provider;
            // The first click selects the provider and relabels the button "Open Device". The
            // second opens the default device, which needs at least one pad to be listed.
            Click("cmdOpenDevice");
            Click("cmdOpenDevice");
        }

        private static void Stroke(int x1, int x2, int y)
        {
            // Puts the pen down every 10 units from x1, then lifts it at x2; Stroke(48, 240, 68)
            // touches 48, 58 … 238 and lifts at 240.
            for (int x = x1; x <= x2; x += 10)
                PadWindow.Current.Pen(x, y, true);
            PadWindow.Current.Pen(x2, y, false);
        }

        /// <summary>
        /// True when the picture shows ink within a pixel of where pad point (x, y) lands.
        /// </summary>
        private bool Inked(int x, int y)
        {
            PictureBox pic = Get<PictureBox>("picSignature");
            bool inked = false;
            // Checks the 3x3 block around the scaled point, where the pad's 480 by 272 maps onto
            // the picture size with truncating division; with a 400-pixel-wide picture, x = 144
            // lands on column 120. Brightness below 0.5 counts as ink.
            for (int dx = -1; dx <= 1; dx++)
                for (int dy = -1; dy <= 1; dy++)
                    inked |= Shot.Pixel(pic, pic.Width * x / 480 + dx, pic.Height * y / 272 + dy).GetBrightness() < 0.5;
            return inked;
        }

        [Fact]
        public void TheListHoldsTheControlsProvidersThenTheVisionEntry()
        {
            ComboBox list = Get<ComboBox>("cmbDeviceList");
            Assert.Equal(3, list.Items.Count);
            Assert.Matches(@"^\{[0-9A-F-]{36}\} - .*RS232", list.Items[0].ToString());
            Assert.Matches(@"^\{[0-9A-F-]{36}\} - .*USB", list.Items[1].ToString());
            Assert.StartsWith("{AC57EF90-C108-417f-A43B-E01613A93BD5} - ", list.Items[2].ToString());
        }

        [Fact]
        public void ExclusiveOpenIsHiddenOnlyForTheRS232Provider()
        {
            CheckBox exclusive = Get<CheckBox>("chkExclusive");
            foreach (int provider in new int[] { Usb, 0, Vision })
            {
                Get<ComboBox>("cmbDeviceList").SelectedIndex = provider;
                // Index 0 must hide the box, and every other provider must show it enabled.
                Assert.Equal(provider != 0, exclusive.Visible);
                Assert.True(provider == 0 || exclusive.Enabled);
            }
        }

        [Fact]
        public void SelectProviderListsItsDevicesAndClosesOneWithNone()
        {
            // With no pads, the click leaves the provider unselected and the list still usable.
            Environment.SetEnvironmentVariable("EPAD_PADS", "0");
            foreach (int provider in new int[] { Usb, Vision })
            {
                Get<ComboBox>("cmbDeviceList").SelectedIndex = provider;
                Click("cmdOpenDevice");
                Assert.Equal("Select Provider", Get<Button>("cmdOpenDevice").Text);
                Assert.True(Get<ComboBox>("cmbDeviceList").Enabled);
            }

            Environment.SetEnvironmentVariable("EPAD_PADS", "2");
            Get<ComboBox>("cmbDeviceList").SelectedIndex = Usb;
            Click("cmdOpenDevice");
            Assert.Equal("Open Device", Get<Button>("cmdOpenDevice").Text);
            Assert.Equal(new string[] { "Dev -0", "Dev -1" }, Get<ComboBox>("cmbDeviceNum").Items.Cast<string>());
        }

        [Theory]
        [InlineData(Usb)]
        [InlineData(Vision)]
        public void OpenDeviceOpensTheChosenPadShowsItsSizeAndResizesThePicture(int provider)
        {
            Environment.SetEnvironmentVariable("EPAD_PADS", "2");
            Get<ComboBox>("cmbDeviceList").SelectedIndex = provider;
            Click("cmdOpenDevice");
            // Picks the second of the two listed devices and asks for exclusive open, which only
            // the USB provider's window title reflects.
            Get<ComboBox>("cmbDeviceNum").SelectedIndex = 1;
            Get<CheckBox>("chkExclusive").Checked = true;
            Click("cmdOpenDevice");
            Assert.Contains("pad 1", PadWindow.Current.Text);
            Assert.Equal(provider == Usb, PadWindow.Current.Text.EndsWith("(exclusive)"));
            Assert.Equal("Device is 4.8 inches by 2.72 inches", Get<Label>("lblInfo").Text);
            PictureBox pic = Get<PictureBox>("picSignature");
            // The picture is half the form width and keeps the 480:272 proportion, with one pixel
            // of slack for rounding.
            Assert.Equal(m_Form.Width / 2, pic.Width);
            Assert.InRange(pic.Height, pic.Width * 272 / 480 - 1, pic.Width * 272 / 480 + 1);
        }

        [Theory]
        [InlineData(Usb)]
        [InlineData(Vision)]
        public void PadStrokesAreScaledIntoThePictureAndPenUpStartsANewStroke(int provider)
        {
            // A Customer with no steps records message boxes, so the test can check that none
            // appeared.
            using (Customer watch = new Customer())
            {
                Open(provider);
                Stroke(48, 240, 68);
                Stroke(240, 432, 204);
                // 144 and 336 are the midpoints of the two strokes. (240, 136) lies between the
                // first stroke's end (240, 68) and the second's start (240, 204), so ink there
                // would mean the pen-up did not separate them.
                Assert.True(Inked(144, 68));
                Assert.True(Inked(336, 204));
                Assert.False(Inked(240, 136));
                Assert.Empty(watch.Messages);
            }
        }

        [Fact]
        public void ClearWipesThePicture()
        {
            Open(Usb);
            Stroke(48, 240, 68);
            Click("cmdClear");
            Assert.False(Inked(144, 68));
        }

        [Fact]
        public void ResetSelectionClosesDeviceAndProvider()
        {
            Open(Usb);
            // After reset no pad window remains and the device list is empty, yet one click
            // selects the provider again.
            Click("cmdReset");
            Assert.Null(PadWindow.Current);
            Assert.Equal("Select Provider", Get<Button>("cmdOpenDevice").Text);
            Assert.Empty(Get<ComboBox>("cmbDeviceNum").Items);
            Click("cmdOpenDevice");
            Assert.Equal("Open Device", Get<Button>("cmdOpenDevice").Text);
        }

        [Theory]
        [InlineData(Usb)]
        [InlineData(Vision)]
        public void ClosingTheWindowClosesTheOpenPad(int provider)
        {
            Open(provider);
            Assert.NotNull(PadWindow.Current);
            // Dispose then finds the form disposed and skips its own Close.
            m_Form.Close();
            Assert.Null(PadWindow.Current);
        }
    }
}
