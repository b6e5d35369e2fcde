/*
 * Runs a Windows Forms test window that lists signature pad providers, opens one of their devices
 * and draws pen strokes into a picture box. Providers come from the ActiveX pad control. An
 * ePadVision object is added as a last entry when it reports a non-empty description. A single
 * button drives a three-step cycle kept in g_fConnected and g_fOpened: first open the chosen
 * provider and list its devices, then open the chosen device and read its coordinate range, then
 * close both and reset the controls. Samples from either source reach their own handler, which
 * scales raw coordinates by that range and draws through a Graphics made from the picture box.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Interlink.ePad.ePadVision;
using Interlink.ePad.ePadCore;

namespace GenericEPadDemo
{
	public class frmMain : System.Windows.Forms.Form
	{
		/// <summary>
		/// Small ActiveX pad control; its PadData event, wired in InitializeComponent, feeds
		/// axGIIEPad1_PadData, and every non-vision provider and connection call goes through it.
		/// </summary>
		private AxGIIEPADLib.AxGIIEPad axGIIEPad1;
		private System.Windows.Forms.Button cmdOpenDevice;
		private System.Windows.Forms.Button cmdClear;
		private System.Windows.Forms.Button cmdReset;
		private System.Windows.Forms.ComboBox cmbDeviceList;
		private System.Windows.Forms.ComboBox cmbDeviceNum;
		private System.Windows.Forms.Label lblInfo;
		private System.Windows.Forms.PictureBox picSignature;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// True once a provider, or the vision object, is open and reports at least one device;
		/// together with g_fOpened it picks the step ClickFor_cmdOpenDevice takes next.
		/// </summary>
		private bool g_fConnected = false;
		/// <summary>
		/// True once a device connection is open; ResizePictureBox and the close step in
		/// ClickFor_cmdOpenDevice act only when both flags are set.
		/// </summary>
		private bool g_fOpened = false;
		private System.Windows.Forms.CheckBox chkExclusive;
        /// <summary>
        /// Every stroke is drawn through this Graphics straight to the screen and is not stored;
        /// ResizePictureBox replaces it after changing the box size.
        /// </summary>
        private System.Drawing.Graphics g_PicGraphics;
        private ePadVision vis;

        /// <summary>
        /// Raw coordinate range of the open device, used as divisors in both data handlers; all
        /// four stay 0 until a device opens.
        /// </summary>
        private long g_xMin = 0;
        private long g_xMax = 0;
        private long g_yMin = 0;
        private long g_yMax = 0;
        /// <summary>
        /// True when the next touched sample starts a stroke, so it is drawn as a dot instead of
        /// joined to the last point of the previous stroke.
        /// </summary>
        private bool g_fFirstTouch = false;
        /// <summary>
        /// Pixel position of the previous sample, updated on every sample, pen-up ones included.
        /// </summary>
        private long g_lastX = 0;
        private long g_lastY = 0;


		/// <summary>
		/// Name and value passed to SetDebugParam before a device opens; g_sOpenVal is "0" at
		/// start, "1" for exclusive and "2" for non-exclusive, and only "1" is sent.
		/// </summary>
		private string g_sExclusiveCmd = "";
		private string g_sOpenVal = "";

		private string g_strGUID = "";
        /// <summary>
        /// Transport names filled in frmMain_Load; only the first is read, in
        /// cmbDeviceList_SelectedIndexChanged.
        /// </summary>
        private string[] g_EpadNames = new string[4];
        /// <summary>
        /// Index of the vision entry in cmbDeviceList, or -1 when none was added; g_useVision marks
        /// that the vision object, not the ActiveX control, is the source in use.
        /// </summary>
        private int g_visIndx = -1;
        private bool g_useVision = false;

		public frmMain()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
			this.axGIIEPad1 = new AxGIIEPADLib.AxGIIEPad();
			this.cmdOpenDevice = new System.Windows.Forms.Button();
			this.cmdClear = new System.Windows.Forms.Button();
			this.cmdReset = new System.Windows.Forms.Button();
			this.cmbDeviceList = new System.Windows.Forms.ComboBox();
			this.cmbDeviceNum = new System.Windows.Forms.ComboBox();
			this.chkExclusive = new System.Windows.Forms.CheckBox();
			this.lblInfo = new System.Windows.Forms.Label();
			this.picSignature = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.axGIIEPad1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.picSignature)).BeginInit();
			this.SuspendLayout();
			// 
			// axGIIEPad1
			// 
			this.axGIIEPad1.Enabled = true;
			this.axGIIEPad1.Location = new System.Drawing.Point(64, 336);
			this.axGIIEPad1.Name = "axGIIEPad1";
			this.axGIIEPad1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axGIIEPad1.OcxState")));
			this.axGIIEPad1.Size = new System.Drawing.Size(16, 15);
			this.axGIIEPad1.TabIndex = 0;
			this.axGIIEPad1.PadData += new AxGIIEPADLib._DGIIEPadEvents_PadDataEventHandler(this.axGIIEPad1_PadData);
			// 
			// cmdOpenDevice
			// 
			this.cmdOpenDevice.Location = new System.Drawing.Point(424, 120);
			this.cmdOpenDevice.Name = "cmdOpenDevice";
			this.cmdOpenDevice.Size = new System.Drawing.Size(153, 25);
			this.cmdOpenDevice.TabIndex = 1;
			this.cmdOpenDevice.Text = "Select Provider";
			this.cmdOpenDevice.Click += new System.EventHandler(this.cmdOpenDevice_Click);
			// 
			// cmdClear
			// 
			this.cmdClear.Location = new System.Drawing.Point(40, 120);
			this.cmdClear.Name = "cmdClear";
			this.cmdClear.Size = new System.Drawing.Size(65, 25);
			this.cmdClear.TabIndex = 2;
			this.cmdClear.Text = "Clear";
			this.cmdClear.Click += new System.EventHandler(this.cmdClear_Click);
			// 
			// cmdReset
			// 
			this.cmdReset.Enabled = false;
			this.cmdReset.Location = new System.Drawing.Point(256, 120);
			this.cmdReset.Name = "cmdReset";
			this.cmdReset.Size = new System.Drawing.Size(153, 25);
			this.cmdReset.TabIndex = 3;
			this.cmdReset.Text = "Reset Selection";
			this.cmdReset.Click += new System.EventHandler(this.cmdReset_Click);
			// 
			// cmbDeviceList
			// 
			this.cmbDeviceList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbDeviceList.Location = new System.Drawing.Point(8, 40);
			this.cmbDeviceList.Name = "cmbDeviceList";
			this.cmbDeviceList.Size = new System.Drawing.Size(569, 21);
			this.cmbDeviceList.TabIndex = 4;
			this.cmbDeviceList.SelectedIndexChanged += new System.EventHandler(this.cmbDeviceList_SelectedIndexChanged);
			// 
			// cmbDeviceNum
			// 
			this.cmbDeviceNum.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbDeviceNum.Enabled = false;
			this.cmbDeviceNum.Location = new System.Drawing.Point(496, 72);
			this.cmbDeviceNum.Name = "cmbDeviceNum";
			this.cmbDeviceNum.Size = new System.Drawing.Size(81, 21);
			this.cmbDeviceNum.TabIndex = 5;
			// 
			// chkExclusive
			// 
			this.chkExclusive.Enabled = false;
			this.chkExclusive.Location = new System.Drawing.Point(336, 64);
			this.chkExclusive.Name = "chkExclusive";
			this.chkExclusive.Size = new System.Drawing.Size(118, 33);
			this.chkExclusive.TabIndex = 6;
			this.chkExclusive.Text = "Exclusive Open";
			this.chkExclusive.CheckedChanged += new System.EventHandler(this.chkExclusive_CheckedChanged);
			// 
			// lblInfo
			// 
			this.lblInfo.Location = new System.Drawing.Point(8, 72);
			this.lblInfo.Name = "lblInfo";
			this.lblInfo.Size = new System.Drawing.Size(233, 17);
			this.lblInfo.TabIndex = 7;
			this.lblInfo.Text = "Info area";
			// 
			// picSignature
			// 
			this.picSignature.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.picSignature.Location = new System.Drawing.Point(40, 160);
			this.picSignature.Name = "picSignature";
			this.picSignature.Size = new System.Drawing.Size(201, 145);
			this.picSignature.TabIndex = 8;
			this.picSignature.TabStop = false;
			// 
			// frmMain
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(591, 373);
			this.Controls.Add(this.picSignature);
			this.Controls.Add(this.lblInfo);
			this.Controls.Add(this.chkExclusive);
			this.Controls.Add(this.cmbDeviceNum);
			this.Controls.Add(this.cmbDeviceList);
			this.Controls.Add(this.cmdReset);
			this.Controls.Add(this.cmdClear);
			this.Controls.Add(this.cmdOpenDevice);
			this.Controls.Add(this.axGIIEPad1);
			this.Name = "frmMain";
			this.Text = "Generic EPad Test Utility";
			this.Load += new System.EventHandler(this.frmMain_Load);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.frmMain_Closing);
			this.Resize += new System.EventHandler(this.frmMain_Resize);
			((System.ComponentModel.ISupportInitialize)(this.axGIIEPad1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.picSignature)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// Main is marked STAThread because a form hosting an ActiveX control needs a
			// single-threaded apartment.
			Application.Run(new frmMain());
		}


		private void cmdClear_Click(object sender, System.EventArgs e)
		{
			// Enabled only while a provider is connected; nothing redraws the wiped strokes
			// because they are not kept.
			g_PicGraphics.Clear(picSignature.BackColor);
        }

        private void chkExclusive_CheckedChanged(object sender, System.EventArgs e)
		{
			// Checked maps to "1", the only value that makes ClickFor_cmdOpenDevice send the
			// exclusive-open parameter.
			if(true == chkExclusive.Checked)
				g_sOpenVal = "1";
			else
				g_sOpenVal = "2";
        }

        private void cmbDeviceList_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (cmbDeviceList.SelectedIndex != -1)
            {
                // The whole entry text, class ID plus " - " and description, is kept.
                g_strGUID = cmbDeviceList.Items[cmbDeviceList.SelectedIndex].ToString();
                // IndexOf gives -1 when the first transport name is absent and its position when
                // present, so only entries naming it after position 0 hide the exclusive box.
                if (g_strGUID.IndexOf(g_EpadNames[0]) > 0)
                {
                    chkExclusive.Visible = false;
                }
                else
                {
                    chkExclusive.Visible = true;
                    chkExclusive.Enabled = true;
                }
                // CheckedChanged fires only if the box was checked, which sets g_sOpenVal to "2";
                // on a fresh start the value stays "0".
                chkExclusive.Checked = false;
            }
        }

		private void cmdOpenDevice_Click(object sender, System.EventArgs e)
		{
			ClickFor_cmdOpenDevice();
        }


        private void cmdReset_Click(object sender, System.EventArgs e)
        {
            // With both flags forced true, ClickFor_cmdOpenDevice takes its close branch, so Reset
            // closes what is open and returns the form to provider selection.
            g_fConnected = true;
            g_fOpened = true;
            chkExclusive.Enabled = true;
            chkExclusive.Checked = false;
            g_sOpenVal = "2";
            ClickFor_cmdOpenDevice();
        }

		private void frmMain_Load(object sender, System.EventArgs e)
		{
			g_fConnected = false;	//not Epad object has been created
			g_fOpened = false;		//not connected to any device
			g_fFirstTouch = true;	//touch first time

			g_sExclusiveCmd = "exclusiveOpen";
			g_sOpenVal = "0";	//set if non exclusive open

			g_EpadNames[0] = "RS232";
			g_EpadNames[1] = "USB";
			g_EpadNames[2] = "Wedge";
			g_EpadNames[3] = "ePadID";

			g_PicGraphics = picSignature.CreateGraphics();

			cmbDeviceList.SelectedIndex = -1;
			cmbDeviceNum.SelectedIndex = -1;
			cmdClear.Enabled = false;
            // Count of ActiveX providers; it grows by one if the vision entry is added, so the
            // first entry is selected when either source has any.
            int nums = this.axGIIEPad1.GetNumProviders();

            // add vision as a provider into the device list
            vis = new ePadVision();
            // Vision samples arrive through this delegate instead of the ActiveX PadData event.
            vis.SignatureDataEvent += new SignatureDataDelegate(SignatureDataHandler);
            g_visIndx = -1;
            g_useVision = false;
            for (int ii = 0; ii < nums; ii++)
            {
                // Providers are enumerated by a short index; each entry reads "classID -
                // description".
                string GUID = this.axGIIEPad1.GetProviderClassID(Convert.ToInt16(ii));
                string desc = this.axGIIEPad1.GetProviderDescription(ref GUID);
                cmbDeviceList.Items.Add(GUID + " - " + desc);
            }
            // check for vision
            string visDesc = vis.ProviderDescription;
            if (visDesc.Length > 0)
            {
                // Items.Add returns the new entry's index; after three ActiveX providers it is 3,
                // and ClickFor_cmdOpenDevice compares the selection to it.
                g_visIndx = cmbDeviceList.Items.Add("{AC57EF90-C108-417f-A43B-E01613A93BD5} - " + visDesc);
                nums += 1;
            }

			if(nums > 0)
			{
				// Selecting entry 0 raises SelectedIndexChanged, which records g_strGUID and sets
				// up the exclusive box.
				cmbDeviceList.SelectedIndex = 0;
			}
		}

		private void frmMain_Resize(object sender, System.EventArgs e)
		{
            // Does nothing until a device is open.
            ResizePictureBox();
        }

        private void frmMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The device connection is closed through whichever source opened it, and only then is
            // the provider closed.
            if (g_fOpened == true)
            {
                if (g_useVision)
                {
                    vis.Close();
                    g_useVision = false;
                }
                else
                {
                    axGIIEPad1.CloseConnection();
                }
            }
            if (g_fConnected == true)
                axGIIEPad1.CloseProvider();
        }

		private void SignatureDataHandler(int xAxis, int yAxis, int pressure, int timeStamp)
		{
			long newX; 
			long newY; 

			//Be ready to draw the first point
			Pen blackPen = new Pen(Color.Black, 1);

			// Maps a raw pad coordinate into picture-box pixels. With a data range of 0..2000 and
			// a width of 200, a raw x of 1500 gives 200*1500/2000 = 150. The ranges are long, so
			// the multiply happens in long before the divide without overflowing int. If max equals min,
			// this throws a divide-by-zero.
			newX = picSignature.Width*(xAxis - g_xMin)/(g_xMax - g_xMin);
			// The y value uses the same mapping as x, but only x is range-checked below.
			newY = picSignature.Height*(yAxis - g_yMin)/(g_yMax - g_yMin);

			// An x outside 0..Width only shows a message box; the point is still drawn.
			if((newX > picSignature.Width) || (newX < 0))
			{
				MessageBox.Show("problem");
			}
			if(0 != pressure)
			{
				//Avoid drawing a line from the last point in the signature to this new initial point
				if(false != g_fFirstTouch)
				{
					// A zero-length line marks the first point of the stroke as a dot.
					g_PicGraphics.DrawLine(blackPen, (int) newX, (int) newY, (int) newX, (int) newY);

					//Now try to keep UI from doing this again for the rest of the
					//signature
                    g_fFirstTouch = false;
				}
				else
				{
                    // Joins the previous sample to this one.
                    g_PicGraphics.DrawLine(blackPen, (int)g_lastX, (int)g_lastY, (int)newX, (int)newY);
                    g_fFirstTouch = false;
                }
			}
			else
			{
				//We finished drawing a continuous line, so the next will
				//be the first point in the line.
				g_fFirstTouch = true;
			}
			blackPen.Dispose();

			//Let the form or control know the last point drawn in a continuous
			//line, so that we can avoid drawing it again.
			g_lastX = newX;
			g_lastY = newY;
        }


		
		/// <summary>
		/// Works like SignatureDataHandler for ActiveX samples, but tests the sample's fTouch flag
		/// instead of pressure.
		/// </summary>
		private void axGIIEPad1_PadData(object sender, AxGIIEPADLib._DGIIEPadEvents_PadDataEvent e)
		{
			long newX; 
			long newY; 
			
			//Be ready to draw the first point
			Pen blackPen = new Pen(Color.Black, 1);

            // Width is int and the range is long, so the product is long; with a range of 0..1000
            // and a 250-pixel box, abs_x 400 gives 250*400/1000 = 100.
            newX = picSignature.Width * (e.abs_x - g_xMin) / (g_xMax - g_xMin);
			newY = picSignature.Height*(e.abs_y - g_yMin)/(g_yMax - g_yMin);

			if((newX > picSignature.Width) || (newX < 0))
			{
                MessageBox.Show("problem");
            }
            if (false != e.fTouch)
			{
				//Avoid drawing a line from the last point in the signature to this new initial point
				if(false != g_fFirstTouch)
				{
                    g_PicGraphics.DrawLine(blackPen, (int)newX, (int)newY, (int)newX, (int)newY);

					//Now try to keep UI from doing this again for the rest of the
					//signature
					g_fFirstTouch = false;
				}
				else
				{
                    g_PicGraphics.DrawLine(blackPen, (int)g_lastX, (int)g_lastY, (int)newX, (int)newY);
					g_fFirstTouch = false;
				}
            }
			else
			{
				//We finished drawing a continuous line, so the next will
				//be the first point in the line.
                g_fFirstTouch = true;
			}
			blackPen.Dispose();

			//Let the form or control know the last point drawn in a continuous
			//line, so that we can avoid drawing it again.
			g_lastX = newX;
            g_lastY = newY;
        }
        /// <summary>
        /// Sets the picture box to half the form's width and keeps the pad's aspect ratio, reading
        /// inches from whichever source is open.
        /// </summary>
        private void ResizePictureBox()
        {
            double nX, nY;
            if (g_fConnected == true && g_fOpened == true)
            {
                if (g_useVision)
                {
                    nX = vis.PadInfo.SignAreaWidthInInch;
                    nY = vis.PadInfo.signAreaHeightInInch;
                }
                else
                {
                    nX = this.axGIIEPad1.ConnGetPhysicalX();
                   nY = this.axGIIEPad1.ConnGetPhysicalY();
                }
                // A zero width or height skips resizing, which also keeps the division by nX from
                // seeing zero.
                if (nX * nY != 0)
                {
                    picSignature.Width = this.Width / 2;
                    // The height keeps the pad's aspect ratio. For a 5 by 3 inch pad on a
                    // 600-pixel form, the width is 300 and the height is 300*3/5 = 180. The
                    // result goes through Convert.ToInt16 once, so a height above 32767 throws.
                    picSignature.Height = Convert.ToInt16(picSignature.Width * nY / nX);
                    // The old Graphics is disposed and a new one is made so later strokes land on
                    // the resized box.
                    g_PicGraphics.Dispose();
                    g_PicGraphics = picSignature.CreateGraphics();
                }
            }
        }

        /// <summary>
        /// With both flags set it closes and resets; with only g_fConnected set it opens the
        /// selected device; with neither it opens the selected provider and lists its devices.
        /// </summary>
        private void ClickFor_cmdOpenDevice()
        {
            if (g_fConnected == true && g_fOpened == true)
            {
                if (g_useVision)
                {
                    vis.Close();
                    g_useVision = false;
                }
                else
                {
                    axGIIEPad1.CloseConnection();
                    axGIIEPad1.CloseProvider();
                }

                g_PicGraphics.Clear(picSignature.BackColor);
                g_fConnected = false;
                g_fOpened = false;


                cmbDeviceList.Enabled = true;
                cmbDeviceNum.Items.Clear();

                cmdOpenDevice.Text = "Select Provider";
                cmbDeviceList.Enabled = true;
                cmbDeviceNum.Enabled = false;
                cmdOpenDevice.Enabled = true;
                cmdClear.Enabled = false;
                cmdReset.Enabled = false;

                lblInfo.Text = "";

            }
            else
            {
                if (true == g_fConnected)
                {
                    // After any open attempt, successful or not, the button stays disabled; only
                    // an empty device selection or the close step enables it again.
                    cmdOpenDevice.Enabled = false;
                    if(g_sOpenVal == "1")
                        this.axGIIEPad1.SetDebugParam(ref g_sExclusiveCmd, ref g_sOpenVal);

                    // The device index is the position in cmbDeviceNum, whose entries were added
                    // in order from 0.
                    int deviceIndx = cmbDeviceNum.SelectedIndex;
                    if (deviceIndx != -1)
                    {
                        if (g_useVision)
                        {
                            try
                            {
                                // An ePadException from Open or the range reads goes to the catch
                                // before g_fOpened is set, so the flags stay unchanged.
                                vis.Open(deviceIndx);
                                g_xMin = vis.SignatureDataRange.XRange.Min;
                                g_xMax = vis.SignatureDataRange.XRange.Max;
                                g_yMin = vis.SignatureDataRange.YRange.Min;
                                g_yMax = vis.SignatureDataRange.YRange.Max;
                                g_fOpened = true;

                                cmbDeviceList.Enabled = false;
                                cmdOpenDevice.Text = "---";
                                // Sizes are rounded to two decimals, so 4.567 shows as 4.57.
                                string info = "Device is " + Convert.ToString(Math.Round(vis.PadInfo.SignAreaWidthInInch, 2)) + " inches by ";
                                info += Convert.ToString(Math.Round(vis.PadInfo.signAreaHeightInInch, 2)) + " inches";
                                lblInfo.Text = info;
                                // Called after g_fOpened is set, since it does nothing before
                                // that.
                                ResizePictureBox();
                                cmbDeviceNum.Enabled = false;
                                chkExclusive.Enabled = false;
                            }
                            catch (Interlink.ePad.ePadCore.ePadException)
                            {
                                cmdOpenDevice.Enabled = false;
                                MessageBox.Show("Open failed");
                            }
                        }
                        else
                        {
                            // The branch that reads the range runs when OpenConnection returns
                            // false.
                            if (false == this.axGIIEPad1.OpenConnection(Convert.ToInt16(deviceIndx)))
                            {
                                g_xMin = this.axGIIEPad1.ConnGetDataRangeMinX();
                                g_xMax = this.axGIIEPad1.ConnGetDataRangeMaxX();
                                g_yMin = this.axGIIEPad1.ConnGetDataRangeMinY();
                                g_yMax = this.axGIIEPad1.ConnGetDataRangeMaxY();
                                g_fOpened = true;

                                cmbDeviceList.Enabled = false;
                                cmdOpenDevice.Text = "---";
                                string info = "Device is " + Convert.ToString(Math.Round(this.axGIIEPad1.ConnGetPhysicalX(), 2)) + " inches by ";
                                info += Convert.ToString(Math.Round(this.axGIIEPad1.ConnGetPhysicalY(), 2)) + " inches";
                                lblInfo.Text = info;
                                ResizePictureBox();
                                cmbDeviceNum.Enabled = false;
                                chkExclusive.Enabled = false;
                            }
                            else
                            {
                                cmdOpenDevice.Enabled = false;
                            }
                        }
                    }
                    else
                    {
                        cmdOpenDevice.Enabled = true;
                    }
                }
                else
                {
                    // The vision entry is served by the vision object; other entries go to the
                    // ActiveX control.
                    if (cmbDeviceList.SelectedIndex == g_visIndx)
                    {
                        int nums = vis.DeviceCount;
                        cmbDeviceNum.Items.Clear();
                        // Adds one entry per device, so 2 devices give "Dev -0" and "Dev -1".
                        for (long ii = 0; ii <= nums - 1; ii++)
                        {
                            cmbDeviceNum.Items.Add("Dev -" + ii.ToString());
                        }
                        if (nums > 0)
                        {
                            g_fConnected = true;
                            cmbDeviceList.Enabled = false;
                            cmdClear.Enabled = true;
                            cmdReset.Enabled = true;
                            cmbDeviceNum.SelectedIndex = 0;
                            cmbDeviceNum.Enabled = true;
                            cmdOpenDevice.Text = "Open Device";
                            // Set only when the vision source has devices; later open, close and
                            // resize steps check it.
                            g_useVision = true;
                        }
                    }
                    else
                    {
                        if (cmbDeviceList.SelectedIndex != -1)
                        {
                            // The full entry text is passed as the provider ID.
                            g_strGUID = cmbDeviceList.Items[cmbDeviceList.SelectedIndex].ToString();

                            if (true == (axGIIEPad1.OpenProvider(ref g_strGUID)))
                            {
				                int nums = this.axGIIEPad1.GetNumDevices();
                                cmbDeviceNum.Items.Clear();
                                for (long ii = 0; ii <= nums - 1; ii++)
                                {
                                    cmbDeviceNum.Items.Add("Dev -" + ii.ToString());
                                }
                                if (nums > 0)
				                {
                                    g_fConnected = true;
                                    cmbDeviceList.Enabled = false;
                                    cmdClear.Enabled = true;
                                    cmdReset.Enabled = true;
                                    cmbDeviceNum.SelectedIndex = 0;
                                    cmbDeviceNum.Enabled = true;
                                    cmdOpenDevice.Text = "Open Device";
                                }
				                else
				                {
					                // A provider with no devices is closed again, and g_fConnected
					                // stays false.
					                axGIIEPad1.CloseProvider();
                                }
                            }
                        }
                    }
                }
            }
        }
	}
}
