/*
 * Shows a licence file's text read-only and records the user's answer in two static flags. Accept
 * sets bEULAResult then closes; Decline only closes; the Closed handler sets bContinue either way,
 * so bEULAResult is final once bContinue is true.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using System.IO;


namespace OneFile
{
	/// <summary>
	/// Shows the package's licence text read-only and asks the user to accept or decline it.
	/// </summary>
	public class frmEULA : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox txtEULA;
		private System.Windows.Forms.Button btnAccept;
		private System.Windows.Forms.Button btnDecline;

		public static bool bContinue;						// set once the form has closed, however it was closed
		public static bool bEULAResult;						// true only when the user accepted

		//
		public frmEULA(string strEULAFile)
		{
			InitializeComponent();
			// Static flags outlive any one form, so they are reset per instance.
			bContinue	= false;
			bEULAResult	= false;

			// strEULAFile is the licence file that ExtractFiles has just extracted
			StreamReader srEULA	= new StreamReader(strEULAFile);
			txtEULA.Text		= srEULA.ReadToEnd();
			srEULA.Close();
		}
		//


		private void InitializeComponent()
		{
			this.txtEULA = new System.Windows.Forms.TextBox();
			this.btnAccept = new System.Windows.Forms.Button();
			this.btnDecline = new System.Windows.Forms.Button();
			// 
			// txtEULA
			// 
			this.txtEULA.Location = new System.Drawing.Point(8, 8);
			this.txtEULA.Multiline = true;
			this.txtEULA.ReadOnly = true;
			this.txtEULA.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtEULA.Size = new System.Drawing.Size(424, 200);
			this.txtEULA.Text = "";
			// 
			// btnAccept
			// 
			this.btnAccept.Location = new System.Drawing.Point(16, 216);
			this.btnAccept.Size = new System.Drawing.Size(136, 48);
			this.btnAccept.Text = "Accept";
			this.btnAccept.Click += new System.EventHandler(this.btnAccept_Click);
			// 
			// btnDecline
			// 
			this.btnDecline.Location = new System.Drawing.Point(288, 216);
			this.btnDecline.Size = new System.Drawing.Size(136, 48);
			this.btnDecline.Text = "Decline";
			this.btnDecline.Click += new System.EventHandler(this.btnDecline_Click);
			// 
			// frmEULA
			// 
			this.ClientSize = new System.Drawing.Size(442, 271);
			this.Controls.Add(this.btnDecline);
			this.Controls.Add(this.btnAccept);
			this.Controls.Add(this.txtEULA);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "License Agreement";
			this.Closed += new System.EventHandler(this.frmEULA_Closed);

		}


		private void btnAccept_Click(object sender, System.EventArgs e)
		{
			// Set before Close, so the answer is in place when Closed raises bContinue.
			bEULAResult = true;
			Close();
		}


		private void btnDecline_Click(object sender, System.EventArgs e)
		{
			Close();
		}


		private void frmEULA_Closed(object sender, System.EventArgs e)
		{
			bContinue = true;
		}
	}
}
