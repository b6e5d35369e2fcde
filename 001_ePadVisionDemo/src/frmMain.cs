/*
 * Copies the three texts from the form's text boxes into an ePadVisDemo when Start is clicked,
 * calls its Start, and shows its Status in the status label once Start returns. Two flags tie
 * closing to the run: while Start runs, the Closing handler signals the demo's close event and
 * cancels the close, and the click handler closes the form after Start returns.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ePad_VisionDemo
{
	/// <summary>
	/// The calling form: it hands the three texts to ePadVisDemo, runs the flow on the pad and
	/// shows whether the customer signed.
	/// </summary>
	public class frmMain : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblAgreeText;
		private System.Windows.Forms.TextBox txtAgreeText;
		private System.Windows.Forms.Label lblCompliText;
		private System.Windows.Forms.TextBox txtCompliText;
		private System.Windows.Forms.Label lblAffirmText;
		private System.Windows.Forms.TextBox txtAffirmText;
		private System.Windows.Forms.Button cmdStart;
		private System.Windows.Forms.Label lblStatus;

		private ePadVisDemo m_Demo = new ePadVisDemo();
		/// <summary>
		/// True only from the call to Start until it returns; frmMain_Closing reads it to decide
		/// whether the close must wait.
		/// </summary>
		private bool m_bRunning = false;
		/// <summary>
		/// Records a close that was cancelled during the run, so that the form still closes once
		/// Start has returned.
		/// </summary>
		private bool m_bCloseAsked = false;

		public frmMain()
		{
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblAgreeText = new System.Windows.Forms.Label();
			this.txtAgreeText = new System.Windows.Forms.TextBox();
			this.lblCompliText = new System.Windows.Forms.Label();
			this.txtCompliText = new System.Windows.Forms.TextBox();
			this.lblAffirmText = new System.Windows.Forms.Label();
			this.txtAffirmText = new System.Windows.Forms.TextBox();
			this.cmdStart = new System.Windows.Forms.Button();
			this.lblStatus = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblAgreeText
			// 
			this.lblAgreeText.Location = new System.Drawing.Point(8, 8);
			this.lblAgreeText.Name = "lblAgreeText";
			this.lblAgreeText.Size = new System.Drawing.Size(400, 17);
			this.lblAgreeText.TabIndex = 0;
			this.lblAgreeText.Text = "Agreement text";
			// 
			// txtAgreeText
			// 
			this.txtAgreeText.Location = new System.Drawing.Point(8, 28);
			this.txtAgreeText.Multiline = true;
			this.txtAgreeText.Name = "txtAgreeText";
			this.txtAgreeText.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtAgreeText.Size = new System.Drawing.Size(400, 80);
			this.txtAgreeText.TabIndex = 1;
			// 
			// lblCompliText
			// 
			this.lblCompliText.Location = new System.Drawing.Point(8, 116);
			this.lblCompliText.Name = "lblCompliText";
			this.lblCompliText.Size = new System.Drawing.Size(400, 17);
			this.lblCompliText.TabIndex = 2;
			this.lblCompliText.Text = "Compliance text";
			// 
			// txtCompliText
			// 
			this.txtCompliText.Location = new System.Drawing.Point(8, 136);
			this.txtCompliText.Multiline = true;
			this.txtCompliText.Name = "txtCompliText";
			this.txtCompliText.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtCompliText.Size = new System.Drawing.Size(400, 80);
			this.txtCompliText.TabIndex = 3;
			// 
			// lblAffirmText
			// 
			this.lblAffirmText.Location = new System.Drawing.Point(8, 224);
			this.lblAffirmText.Name = "lblAffirmText";
			this.lblAffirmText.Size = new System.Drawing.Size(400, 17);
			this.lblAffirmText.TabIndex = 4;
			this.lblAffirmText.Text = "Affirmation text";
			// 
			// txtAffirmText
			// 
			this.txtAffirmText.Location = new System.Drawing.Point(8, 244);
			this.txtAffirmText.Multiline = true;
			this.txtAffirmText.Name = "txtAffirmText";
			this.txtAffirmText.Size = new System.Drawing.Size(400, 40);
			this.txtAffirmText.TabIndex = 5;
			// 
			// cmdStart
			// 
			this.cmdStart.Location = new System.Drawing.Point(8, 296);
			this.cmdStart.Name = "cmdStart";
			this.cmdStart.Size = new System.Drawing.Size(75, 25);
			this.cmdStart.TabIndex = 6;
			this.cmdStart.Text = "Start";
			this.cmdStart.Click += new System.EventHandler(this.cmdStart_Click);
			// 
			// lblStatus
			// 
			this.lblStatus.Location = new System.Drawing.Point(96, 300);
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.Size = new System.Drawing.Size(312, 17);
			this.lblStatus.TabIndex = 7;
			// 
			// frmMain
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(416, 329);
			this.Controls.Add(this.lblStatus);
			this.Controls.Add(this.cmdStart);
			this.Controls.Add(this.txtAffirmText);
			this.Controls.Add(this.lblAffirmText);
			this.Controls.Add(this.txtCompliText);
			this.Controls.Add(this.lblCompliText);
			this.Controls.Add(this.txtAgreeText);
			this.Controls.Add(this.lblAgreeText);
			this.Name = "frmMain";
			this.Text = "Compliance Text Demo";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.frmMain_Closing);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.Run(new frmMain());
		}

		private void cmdStart_Click(object sender, System.EventArgs e)
		{
			// Stays disabled until Start has returned, so the flow cannot be started a second time
			// while it runs.
			cmdStart.Enabled = false;
			lblStatus.Text = "";
			m_Demo.AgreeText = txtAgreeText.Text;
			m_Demo.CompliText = txtCompliText.Text;
			m_Demo.AffirmText = txtAffirmText.Text;
			m_bRunning = true;
			m_Demo.Start();
			m_bRunning = false;
			lblStatus.Text = m_Demo.Status ? "The customer signed." : "The customer did not sign.";
			cmdStart.Enabled = true;
			// The earlier close was cancelled, so this Close raises Closing again; m_bRunning is
			// now false, so the form closes.
			if (m_bCloseAsked)
			{
				Close();
			}
		}

		private void frmMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Tells the screen that is waiting on the pad that the form is closing. While the flow
			// runs the form stays until Start has returned, and then closes itself.
			Win32.SetEvent(m_Demo.m_hCloseFormEvent);
			if (m_bRunning)
			{
				m_bCloseAsked = true;
				e.Cancel = true;
			}
		}
	}
}
