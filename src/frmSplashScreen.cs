using System;
using System.Drawing;
using System.Windows.Forms;

using System.IO;


namespace OneFile
{
	/// <summary>
	/// Shows the package's splash image while it extracts. It closes itself once the given
	/// time has passed and bDone is set.
	/// </summary>
	public class frmSplashScreen : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Timer timer1;

		public static bool bDone;

		//
		public frmSplashScreen(string image, int milliseconds)
		{
			InitializeComponent();
			// The image is read into memory, so the caller can delete the temp file, and copied to a
			// 32-bit bitmap, which every platform draws
			pictureBox1.Image	= new Bitmap(Image.FromStream(new MemoryStream(File.ReadAllBytes(image))));
			ClientSize			= pictureBox1.Image.Size;
			timer1.Interval		= milliseconds;
			timer1.Enabled		= true;
		}
		//


		private void InitializeComponent()
		{
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.timer1 = new System.Windows.Forms.Timer();
			// 
			// pictureBox1
			// 
			this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			// 
			// timer1
			// 
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// frmSplashScreen
			// 
			this.ControlBox = false;
			this.Controls.Add(this.pictureBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "SmartSystems Install Utility";

		}


		private void timer1_Tick(object sender, System.EventArgs e)
		{
			if (bDone)
			{
				timer1.Enabled = false;
				Close();
			}
		}
	}
}
