using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using System.Threading;
using System.Text;
using System.IO;
using System.Reflection;

using System.Runtime.InteropServices;


namespace OneFile
{
	/// <summary>
	/// Summary description for Form1.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		[StructLayout(LayoutKind.Sequential)]
		protected class SecurityAttributes
		{
			public uint nLen;
			public IntPtr lpSecDesc = IntPtr.Zero;
			public int bInheritHandle = 1 ;
		}


		[StructLayout(LayoutKind.Sequential)]
		internal class PROCESS_INFORMATION
		{
			public IntPtr hProcess = IntPtr.Zero;
			public IntPtr hThread = IntPtr.Zero;
			public int dwProcessID;
			public int dwThreadID;
		}

		[StructLayout(LayoutKind.Sequential)]
		protected class StartupInfo
		{
			public int cb;
			public string lpReserved;
			public string lpDesktop;
			public string lpTitle;
			public int dwX;
			public int dwY;
			public int dwXSize;
			public int dwYSize;
			public int dwXCountChars;
			public int dwYCountChars;
			public int dwFillAttribute;
			public int dwFlags;
			public short wShowWindow;
			public short cbReserved2;
			public IntPtr lpReserved2 = IntPtr.Zero;
			public IntPtr hStdInput = IntPtr.Zero;
			public IntPtr hStdOutput = IntPtr.Zero;
			public IntPtr hStdError = IntPtr.Zero;
		};


		[StructLayout(LayoutKind.Sequential)]
		protected class ProcessInfo
		{
			public IntPtr hProcess;
			public IntPtr hThread;
			public int dwProcessId;
			public int dwThreadId;
		}


		[Flags]
		public enum CreationFlags : int 
		{
			CREATE_NEW_CONSOLE = 0x00000010,
			CREATE_SUSPENDED = 0x00000004,
			CREATE_NEW_PROCESS_GROUP = 0x00000200,
			CREATE_UNICODE_ENVIRONMENT = 0x00000400,
			CREATE_SEPARATE_WOW_VDM = 0x00000800,
			CREATE_SHARED_WOW_VDM = 0x00001000,
			CREATE_FORCEDOS = 0x00002000,
			CREATE_DEFAULT_ERROR_MODE = 0x04000000,
			CREATE_NO_WINDOW = 0x08000000,
			DEBUG_PROCESS = 0x00000001,
			DEBUG_ONLY_THIS_PROCESS = 0x00000002,
			DETACHED_PROCESS = 0x00000008,
			NORMAL_PRIORITY_CLASS = 0x00000020,
			IDLE_PRIORITY_CLASS = 0x0000040,
			HIGH_PRIORITY_CLASS = 0x00000080,
			REALTIME_PRIORITY_CLASS = 0x00000100
		}


		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.Label lblDone;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.TextBox txtErrorList;

		
		// **************************************************************************
		// APIS
		// **************************************************************************

		// run either desktop or ce version depending on m_bRunningOnCE
		[DllImport("CoreDll.DLL", SetLastError=true, EntryPoint="CreateProcess")]
		internal extern static int  CreateProcessCE(
			string  pszImageName,
			string  pszCmdLine,
			IntPtr  psaProcess,
			IntPtr  psaThread,
			int     fInheritHandles,
			int     fdwCreate,
			IntPtr  pvEnvironment,
			IntPtr  pszCurDir,
			IntPtr  psiStartInfo,
			PROCESS_INFORMATION pi);

		//run the XP version
		[DllImport("kernel32.DLL", CharSet=CharSet.Unicode, SetLastError=true, EntryPoint="CreateProcessW")]
		static extern  int CreateProcessXP
			(
			StringBuilder lpApplicationName, 
			[In] [Out] StringBuilder lpCommandLine, 
			IntPtr lpProcessAttributes,
			IntPtr lpThreadAttributes, 
			int bInheritHandles, 
			CreationFlags dwCreateFlags, 
			IntPtr lpEnvironment,
			string lpCurrentDirectory, 
			StartupInfo lpStartupInfo,  
			[Out] PROCESS_INFORMATION pi
			);

		//
		[DllImport("ADVAPI32.dll", CharSet=CharSet.Unicode, SetLastError=true, EntryPoint="RegQueryValueExW")]
		public static extern int RegQueryValueEx(
			IntPtr hKey, 
			string lpValueName, 
			int lpReserved, 
			out int lpType, 
			[Out] [In] StringBuilder lpData, 
			ref int lpcbData);

		
		//
		[DllImport("ADVAPI32.dll", CharSet=CharSet.Unicode, SetLastError=true, EntryPoint="RegSetValueExW")]
		public static extern int RegSetValueEx(
			IntPtr hKey, 
			string lpValueName, 
			int lpReserved, 
			int dwType, 
			StringBuilder lpData, 
			int cbData);

		
		//
		[DllImport("ADVAPI32.dll", CharSet=CharSet.Unicode, SetLastError=true, EntryPoint="RegOpenKeyExW")]
		public static extern int RegOpenKeyEx(
			uint hKey, 
			string lpSubKey, 
			int ulOptions, 
			int samDesired, 
			out IntPtr phkResult);

		
		//
		[DllImport("ADVAPI32.dll", CharSet=CharSet.Unicode, SetLastError=true, EntryPoint="RegCloseKey")]
		public static extern int RegCloseKey
			(
			IntPtr hKey);

		//
		[DllImport("kernel32.dll", CharSet=CharSet.Unicode, SetLastError=true)]
		public static extern int GetWindowsDirectory
			(
			[Out] StringBuilder lpBuffer, 
			int uSize);

		// **************************************************************************

		// CONSTANTS

		private byte[] NET_EXTRACT_STRING = Encoding.ASCII.GetBytes("XIntermecOneFileInstallX");
		
		// Registry values related to determining Smart Systems Directory
		public enum HKEYValues : uint
		{   
			HKEY_CLASSES_ROOT = 0x80000000,     
			HKEY_CURRENT_USER = 0x80000001,   
			HKEY_LOCAL_MACHINE = 0x80000002,   
			HKEY_USERS =  0x80000003,

			HKEY_PERFORMANCE_DATA = 0x80000004,  // Windows NT/2000/XP: HKEY_PERFORMANCE_DATA   
			HKEY_CURRENT_CONFIG = 0x80000005 // Windows NT/2000/XP: HKEY_CURRENT_CONFIG  
		}

		// Rights		
		public enum RegistryRightsParameters : int
		{
			KEY_QUERY_VALUE = 0x1,
			KEY_SET_VALUE = 0x2,
			KEY_CREATE_SUB_KEY = 0x4,
			KEY_ENUMERATE_SUB_KEYS = 0x8,
			KEY_NOTIFY = 0x10,
			KEY_CREATE_LINK = 0x20,
			KEY_WOW64_32KEY = 0x0200,
			KEY_WOW64_64KEY = 0x0100,
			KEY_WOW64_RES = 0x0300,

			DELETE = 0x00010000,
			READ_CONTROL = 0x00020000,
			WRITE_DAC = 0x00040000,
			WRITE_OWNER = 0x00080000,
			SYNCHRONIZE = 0x00100000,

			STANDARD_RIGHTS_READ = 0x00020000,
			STANDARD_RIGHTS_WRITE = 0x00020000,
			STANDARD_RIGHTS_EXECUTE = 0x00020000,

			STANDARD_RIGHTS_ALL = 0x001F0000,
			SPECIFIC_RIGHTS_ALL = 0x0000FFFF,
			KEY_READ = 0x20019,
			KEY_WRITE = 0x20006,
			KEY_EXECUTE = 0x20019,
			KEY_ALL_ACCESS = 0xF003F
			}

		// Registry Value Types
		public enum RegistryValueTypes : uint
		{
			REG_NONE = 0, //( no type )
			REG_SZ = 1, //( string )
			REG_EXPAND_SZ = 2, //( string )
			REG_BINARY = 3, //( Binary )
			REG_DWORD = 4, //( DWORD )
			REG_DWORD_LITTLE_ENDIAN = 4, //( DWORD ) 
			REG_DWORD_BIG_ENDIAN = 5, //( DWORD ) 
			REG_LINK = 6 ,//( string) 
			REG_MULTI_SZ = 7 ,//( string )
			REG_QWORD = 11 ,//( QWORD )
			REG_QWORD_LITTLE_ENDIAN = 11, // ( QWORD )
		}
		// **************************************************************************

		// GLOBALS

		// bExtractMode is true if the file being run IS the OneFile Install (self-extracting) app.  
		// False if the OneFile install app reads a .ofd file to create a new self-extracting app

		private System.Text.StringBuilder sbNewFileName			= new System.Text.StringBuilder();
		private System.Text.StringBuilder sbDesktopRoot			= new System.Text.StringBuilder();
		private System.Text.StringBuilder sbCERoot				= new System.Text.StringBuilder();
		private System.Text.StringBuilder sbAutoRunExe			= new System.Text.StringBuilder();
		private System.Text.StringBuilder sbAutoRunParameters	= new System.Text.StringBuilder();
		private System.Text.StringBuilder sbErrorReport			= new System.Text.StringBuilder();
		private System.Text.StringBuilder sbInstallEULA			= new System.Text.StringBuilder();
		private System.Text.StringBuilder sbInstallSplashScreen	= new System.Text.StringBuilder();
		

		private	long	lExtractInfoLength;						// length of the beginning portion of the app that contains the files and lengths to install
		private	long	lThisEXEFileLength;						// This is the length of the file that is executing
		private	long	lOriginalEXEFileLength;					// if a file is being parsed this is just this value - lExtractInfoLength - Pocketstart
																// if OFD file, it is the length of the onefile install desktop or CE EXE used to create
																// the new EXE

		private long	lInstallEULALength;						// length of the InstallEULA file - at beginning of SFX file after file list.
		private long	lInstallSplashScreenLength;				// length of the SplashScreen file.
		
		
		private bool	m_bExtractMode;							// true - OneFile is being run inside a slef-extract app with a list
																// of files at the start
		private bool	m_bRunningOnCE;							// true only if we're running on WinCE
		private static bool m_bQuietMode;

		private string	[,] strFilesArray;						// Files to be copied (will be read either from
																// either a .ofd file, or from strings after OneFile.exe

		private string	strThisAppPathAndName;					// path and file name of this app	
		private string	strSmartSystemsDir = null;				// path to root Smart Systems install directory

		private static string	strOFDFile;						// pass in the command line open a specific OFD file
		
		private string		DYNAMIC_ROOT = "*DYNAMIC_ROOT*";
		// **************************************************************************

		//
		public Form1()
		{
			InitializeComponent();
			sbErrorReport.Remove(0, sbErrorReport.Length);
			m_bExtractMode = DetermineMode();
		}
		//

		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}




		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Form1));
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.button1 = new System.Windows.Forms.Button();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.button2 = new System.Windows.Forms.Button();
			this.lblDone = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.txtErrorList = new System.Windows.Forms.TextBox();
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(16, 216);
			this.button1.Size = new System.Drawing.Size(136, 48);
			this.button1.Text = "Import File List";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(80, 0);
			this.pictureBox1.Size = new System.Drawing.Size(288, 72);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			// 
			// button2
			// 
			this.button2.Location = new System.Drawing.Point(288, 216);
			this.button2.Size = new System.Drawing.Size(136, 48);
			this.button2.Text = "Finish";
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// lblDone
			// 
			this.lblDone.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold);
			this.lblDone.Location = new System.Drawing.Point(8, 152);
			this.lblDone.Size = new System.Drawing.Size(424, 56);
			this.lblDone.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(0, 72);
			this.label2.Size = new System.Drawing.Size(440, 16);
			this.label2.Text = "line1";
			this.label2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(0, 88);
			this.label3.Size = new System.Drawing.Size(440, 16);
			this.label3.Text = "line2";
			this.label3.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(0, 104);
			this.label4.Size = new System.Drawing.Size(440, 40);
			this.label4.Text = "line3";
			this.label4.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// progressBar1
			// 
			this.progressBar1.Location = new System.Drawing.Point(8, 152);
			this.progressBar1.Size = new System.Drawing.Size(424, 24);
			// 
			// txtErrorList
			// 
			this.txtErrorList.AcceptsReturn = true;
			this.txtErrorList.Location = new System.Drawing.Point(8, 80);
			this.txtErrorList.Multiline = true;
			this.txtErrorList.ReadOnly = true;
			this.txtErrorList.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtErrorList.Size = new System.Drawing.Size(424, 128);
			this.txtErrorList.Text = "";
			this.txtErrorList.Visible = false;
			// 
			// Form1
			// 
			this.ClientSize = new System.Drawing.Size(442, 271);
			this.ControlBox = false;
			this.Controls.Add(this.txtErrorList);
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.lblDone);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.button1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Text = "SmartSystems Install Utility";
			this.GotFocus += new System.EventHandler(this.Form1_GotFocus);
			this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Form1_KeyPress);
			this.Load += new System.EventHandler(this.Form1_Load);
			this.Activated += new System.EventHandler(this.Form1_GotFocus);
			

		}

	

		private static void Main(string[] args)
		{
			bool bDoRun = true;
			m_bQuietMode = false;
			strOFDFile = "";
			
			foreach (string strArg in args)
			{
				// OFD File specified.
				if (strArg.StartsWith("-f:")
					|| strArg.StartsWith("\\f:")
					|| strArg.StartsWith("/f:")
					|| strArg.StartsWith("-F:")
					|| strArg.StartsWith("\\F:")
					|| strArg.StartsWith("/F:"))
				{
					// get the file name and extract it from the arg
					strOFDFile = strArg.Remove(0, 3).TrimStart(new char [] {' '});
				}
				// help
				if (strArg.StartsWith("-h")
					|| strArg.StartsWith("\\h")
					|| strArg.StartsWith("/h")
					|| strArg.StartsWith("-H")
					|| strArg.StartsWith("\\H")
					|| strArg.StartsWith("/H")
					|| strArg.StartsWith("-?")
					|| strArg.StartsWith("\\?")
					|| strArg.StartsWith("/?"))
				{
					MessageBox.Show("Usage:\r\n\t-f:Filename.ofd\tspecifies the OFD data file to use.  A UI will not prompt for the OFD file\r\n\t-h\t\tDisplays this help message\r\n\t-q\t\tQuiet install or uninstall\r\n\t-v\t\tDisplays the version of this file", "Help");
					bDoRun = false;
					Application.Exit();
				}
				// quiet
				if (strArg.StartsWith("-q")
					|| strArg.StartsWith("\\q")
					|| strArg.StartsWith("/q")
					|| strArg.StartsWith("-Q")
					|| strArg.StartsWith("\\Q")
					|| strArg.StartsWith("/Q"))
				{
					m_bQuietMode = true;
				}
				// version
				if (strArg.StartsWith("-v")
					|| strArg.StartsWith("\\v")
					|| strArg.StartsWith("/v")
					|| strArg.StartsWith("-V")
					|| strArg.StartsWith("\\V")
					|| strArg.StartsWith("/V"))
				{
					string strTmpName = Assembly.GetExecutingAssembly().ToString();
					strTmpName = strTmpName.Substring(0, strTmpName.IndexOf(","));
					MessageBox.Show(strTmpName + " Version " + Assembly.GetExecutingAssembly().GetName().Version.ToString(), "Application Version");
					bDoRun = false;
				}
			}

			if (bDoRun)
				Application.Run(new Form1());
		}

		private void Form1_Load(object sender, System.EventArgs e)
		{

			Cursor.Current = Cursors.WaitCursor;

			progressBar1.Visible	= false;
			lblDone.Visible			= false;
			label2.Visible			= false;
			label3.Visible			= false;
			label4.Visible			= false;
			button1.Visible			= false;
			button2.Visible			= false;
	
			FormBorderStyle = FormBorderStyle.FixedSingle;

			GetSmartSystemsDir();
					
			if (m_bExtractMode)
			{
				// SET THE WINCE SPECIFIC CHARACTERISTICS HERE
				if (m_bRunningOnCE)
				{
					FormBorderStyle = FormBorderStyle.FixedSingle;
					WindowState		= FormWindowState.Maximized;
					MaximizeBox		= false;
					MinimizeBox		= false;
					button2.Text	= "X to Exit";

					// resize images and boxes
					pictureBox1.Width	= this.Width - 10;
					progressBar1.Width	= this.Width - 10;
					lblDone.Width		= this.Width - 10;
					label2.Width		= this.Width - 10;
					label3.Width		= this.Width - 10;
					label4.Width		= this.Width - 10;
					txtErrorList.Width	= this.Width - 10;
					txtErrorList.Left	= 5;
					pictureBox1.Left	= 5;
					progressBar1.Left	= 5;
					lblDone.Left		= 5;
					label2.Left			= 5;
					label3.Left			= 5;
					label4.Left			= 5;
				

					// if Window is a thin, reduce size of text boxes
					if (this.Height < 220)
					{
						txtErrorList.Top		= 5;
						txtErrorList.Height		= 85;

						pictureBox1.Top			= 0;
						pictureBox1.Height		= 30;

						progressBar1.Top		= 35;
						progressBar1.Height		= 20;

						label3.Top				= 55;
						label4.Top				= 75;
						
						lblDone.Top				= 35;

						button2.Top				= 95;
						button2.Height			= 20;
						button2.Width			= 70;

					}

					// if really wide, shorten progress bar and pic
					if (this.Width > 500)
					{
						pictureBox1.Width	= 250;
						pictureBox1.Left	= (this.Width - pictureBox1.Width) / 2;

						progressBar1.Width	= 250;
						progressBar1.Left	= (this.Width - pictureBox1.Width) / 2;
					}
				}

				button2.Left = (this.Width - button2.Width) / 2;

				pictureBox1.Visible = true;
				// the EXE contains files to be extracted, read file list and extract files
				if (!m_bQuietMode)
					this.Visible = true;
				else
					this.Visible = false;
				ExtractFiles();
	
				if (!m_bQuietMode)
				{
					button2.Visible = true;
					button2.Focus();
					this.Focus();
				}
				else
				{
					Application.Exit();
				}
				
			}
			else
			{
				if (strOFDFile == null || strOFDFile.Length == 0)
				{
					button2.Visible = true;
					button1.Visible = true;
					button1.Focus();
				}
				else
				{
					button1_Click(this, null);
					button2.Visible = true;
					if (!m_bQuietMode)
						this.Visible = true;
					else
					{
						this.Visible = false;
						Application.Exit();
					}
				}
			}

			Cursor.Current = Cursors.Default;

		}


		private void Form1_GotFocus(object sender, System.EventArgs e)
		{
			if (button1.Visible && button1.Enabled)
				button1.Focus();
			else if (button2.Visible && button2.Enabled)
			{
				if (m_bRunningOnCE)
					this.Focus();
				else
					button2.Focus();
			}
		}


		///<summary>
		///
		/// Pressing X exits the application
		///
		///</summary>
		private void Form1_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if (e.KeyChar == 'x' || e.KeyChar == 'X')
				button2_Click(null, null);
		}



		///<summary>
		///
		/// This function calls ParseOneFileDatFile()
		/// It then writes out the OneFile SelfExtractor data into the
		/// EXE designated by the strOFDFile
		///
		///</summary>
		private void button1_Click(object sender, System.EventArgs e)
		{
			sbErrorReport.Remove(0, sbErrorReport.Length);
			string strPathAndFileToParse;

			if (strOFDFile.Length == 0)
			{
				openFileDialog1.InitialDirectory = StripFileName(strThisAppPathAndName);
				openFileDialog1.Filter = "Intermec OneFile Dat Files (*.ofd)|*.ofd|All Files (*.*)|*.*" ;
				openFileDialog1.FilterIndex = 1 ;
				openFileDialog1.FileName = "" ;
				
				DialogResult dr;
				dr = openFileDialog1.ShowDialog();
				
				if (dr != DialogResult.OK)
					return;	// user cancelled out of file open dialog box
				else
					strPathAndFileToParse = openFileDialog1.FileName;
			}
			else
				strPathAndFileToParse = strOFDFile;

			// Read file and strip out needed parameters
			if (ParseOneFileDatFile(strPathAndFileToParse) == false)
			{
				HandleError("Invalid OneFile Dat file", true);
				return;
			}
			
			Application.DoEvents();

			// Get my file size
			FileInfo	aFile	= new FileInfo(strThisAppPathAndName);
			lThisEXEFileLength	= aFile.Length;
			
			progressBar1.Value		= 0;
			progressBar1.Minimum	= 0;
			progressBar1.Maximum	= strFilesArray.GetLength(0);
			progressBar1.Visible	= true;
			label3.Visible			= true;
			label4.Visible			= true;
			label3.Text				= "Now Importing File(s)";
			label4.Text				= "";

			// Create the file list for appending to our EXE;
			StringBuilder sbExtractInfo = new StringBuilder();
			// Header order is CE root, desktop root, autorun exe, autorun parameters, splash name,
			// EULA name. Each field ends with a comma. ExtractFiles reads the fields back by
			// position, so this order must match there. No field may contain a comma, because the
			// reader splits on commas.
			sbExtractInfo.Append(sbCERoot);
			sbExtractInfo.Append(",");
			sbExtractInfo.Append(sbDesktopRoot);
			sbExtractInfo.Append(",");
			sbExtractInfo.Append(sbAutoRunExe);
			sbExtractInfo.Append(",");
			sbExtractInfo.Append(sbAutoRunParameters);
			sbExtractInfo.Append(",");
			sbExtractInfo.Append(sbInstallSplashScreen);
			sbExtractInfo.Append(",");
			sbExtractInfo.Append(sbInstallEULA);
			sbExtractInfo.Append(",");

			int iIndx;

			// get the lengths for all the files and append to the 
			// string sbExtractInfo
			for (iIndx = 0; iIndx < strFilesArray.GetLength(0); iIndx++)
			{
				try
				{
					FileInfo aSizeFile = new FileInfo(strFilesArray[iIndx,0]);
					// The length is read first, because it throws for a missing file
					string strLength = aSizeFile.Length.ToString();
					sbExtractInfo.Append(strFilesArray[iIndx,1]);
					sbExtractInfo.Append(",");
					sbExtractInfo.Append(strLength);
					sbExtractInfo.Append(",");
				}
				catch (Exception e1)
				{
					// The entry is left out of the info block, but the copy loop below still
					// visits this row of strFilesArray.
					HandleError("Error while querying file size for  " + strFilesArray[iIndx,0].ToString() + " * " + e1.Message + " (" + e1.InnerException + ")");
					// skip copying this file to SFX 
				}

			}

			// This is taken after all entries are appended, so it covers the whole header and file
			// list, including the trailing comma.
			lExtractInfoLength = sbExtractInfo.Length;


			// Create directories if necessary
			FileInfo aNewFile;
			try
			{
				// create new directory if necessary
				// remove file name and leading \ from path to extract
				string strPath = StripFileName(sbNewFileName.ToString());				
				if (Directory.Exists(strPath) == false) Directory.CreateDirectory(strPath);
				// create/overwrite file
				aNewFile = aFile.CopyTo(sbNewFileName.ToString(), true);
				aNewFile.Attributes	= FileAttributes.Normal;
			}
			catch (Exception e1)
			{
				HandleError("Error creating extraction file " + sbNewFileName.ToString() + " * " + e1.Message + " (" + e1.InnerException + ")", true);
				return;
			}

			// Write needed stuff onto end of file
			try
			{
				// Append mode places the info block directly after the copied EXE bytes. Its
				// offset is therefore lThisEXEFileLength.
				FileStream	fsTargetFile	= new FileStream(sbNewFileName.ToString(), FileMode.Append, FileAccess.Write, FileShare.Write, 1000, false);
				BinaryWriter bwTargetFile	= new BinaryWriter(fsTargetFile);
				bwTargetFile.Seek(0, SeekOrigin.End);

				// Write all the file lengths to the end of the file
				bwTargetFile.Write(Encoding.ASCII.GetBytes(sbExtractInfo.ToString()), 0, sbExtractInfo.Length);

				byte[]		aByte = new byte[1000];
				int			nByteCount = 0;
				
				
				for (int jj = 0; jj < strFilesArray.GetLength(0); jj++)
				{
					// set the file name
					int kk = strFilesArray[jj, 0].LastIndexOf("\\");
					if (kk < 0) kk = 0; else kk++;
					label4.Text = strFilesArray[jj, 0].Substring(kk, strFilesArray[jj, 0].Length - kk);
					Application.DoEvents();
					Thread.Sleep(100);

					// append file
					try
					{
						FileInfo	inputFile	= new FileInfo(strFilesArray[jj, 0]);
						FileStream	fsInputFile	= inputFile.OpenRead();

						// The last Read returns 0, and writing 0 bytes is harmless, so the loop
						// ends after one empty pass.
						do
						{
							nByteCount	= fsInputFile.Read(aByte, 0, 1000);
							bwTargetFile.Write(aByte, 0, nByteCount);
						} while (nByteCount != 0);

						fsInputFile.Close();
						progressBar1.Value += 1;
					}
					catch (Exception e1)
					{
						// The bar still advances on failure so it reaches Maximum, which is one
						// step per row of strFilesArray.
						progressBar1.Value += 1;
						HandleError("Error importing file " + strFilesArray[jj, 0].ToString() + " * " + e1.Message + " (" + e1.InnerException + ")");
					}
				}
			
				// Write out the marker and the lengths needed for extraction
				bwTargetFile.Write(NET_EXTRACT_STRING);
				// Trailer layout: marker bytes, then this EXE's own length, then the info length,
				// both as 8-byte Int64. DetermineMode reads them back from the end of the file.
				// lThisEXEFileLength here is the builder's own size, which becomes the offset of
				// the info block in the new package.
				bwTargetFile.Write(lThisEXEFileLength);
				bwTargetFile.Write(lExtractInfoLength);

				bwTargetFile.Close();
				fsTargetFile.Close();
			}
			catch (Exception e1)
			{
				HandleError("Error writing critical information to extraction file " + sbNewFileName.ToString() + " * " + e1.Message + " (" + e1.InnerException + ")", true);
				return;
			}

					
			button1.Enabled					= false;

			progressBar1.Visible			= false;
			label3.Visible					= false;
			label4.Visible					= false;
			lblDone.Visible					= true;
			lblDone.Text					= "FILE BUILD COMPLETE     " + GetFileName(sbNewFileName.ToString());

			ReportNonCriticalErrors();

			button2.Focus();
		}

		
		///<summary>
		///
		/// button2 is always the exit button in either mode
		///
		///</summary>		
		private void button2_Click(object sender, System.EventArgs e)
		{
			Application.Exit();
		}



		///<summary>
		///
		/// DetermineMode checks to see if OneFile is being run as a 
		/// self-extracting EXE, or if it is a SelfExtractor builder desktop utility 
		///
		/// Returns True if we're being run from a SFE
		///
		///</summary>
		private bool DetermineMode()
		{
			bool bFromSFE = false; // set to true below when the trailer holds both lengths

			try
			{
				if (String.Compare("wince", Environment.OSVersion.Platform.ToString(), true) == 0)
					m_bRunningOnCE = true;
				else
					m_bRunningOnCE = false;

				strThisAppPathAndName = GetExecutingPathAndFileName();

				FileInfo myFile = new FileInfo(strThisAppPathAndName);
				if (myFile.Exists)
				{
					FileStream	fsInputFile	= new FileStream(strThisAppPathAndName, FileMode.Open, FileAccess.Read, FileShare.Read, 1000, false);
					BinaryReader brInputFile	= new BinaryReader(fsInputFile);

					// The package ends with the marker followed by two Int64 values (original EXE
					// length, then extract info length), so the marker starts 16 bytes plus its
					// own length before the end of the file.
					fsInputFile.Seek((-1 * (16 + NET_EXTRACT_STRING.Length)), SeekOrigin.End);
					byte [] aStringArray = brInputFile.ReadBytes(NET_EXTRACT_STRING.Length);

					// A plain EXE has no marker here, so the method returns false and the form
					// runs as the package builder. A matching marker with either length at zero is
					// also treated as builder mode.
					if (String.Compare(Encoding.ASCII.GetString(NET_EXTRACT_STRING), Encoding.ASCII.GetString(aStringArray), false) == 0)
					{
						// These two reads must stay in the same order as the writes in
						// button1_Click, which writes the original length first and the info
						// length second.
						lOriginalEXEFileLength = brInputFile.ReadInt64();
						lExtractInfoLength = brInputFile.ReadInt64();
						lThisEXEFileLength = myFile.Length;

						if (lOriginalEXEFileLength != 0 && lExtractInfoLength != 0)
							bFromSFE = true;
					}
					
					brInputFile.Close();
					fsInputFile.Close();
				}

			}
			catch (Exception e1)
			{
				HandleError("Error determining OneFile Install Mode  * " + e1.Message + " (" + e1.InnerException + ")", true);
			}

			return bFromSFE;
		}

		
		///<summary>
		///
		/// This function only makes sense when running self-extracting OneFile.exe
		///
		/// First the file list at the end of the SFE .exe is read (lExtractInfoLength)
		/// number of bytes starting at lOriginalEXEFileLength.
		///
		///</summary>
		private void ExtractFiles()
		{

			bool bSplashScreen = false;
			bool bEULAScreen = false;
			int nIndx = 0;
		
			try
			{
				// Set up progress bar, must calc remaining size of EOF data to extract
				progressBar1.Minimum	= 0;
				// Everything after the info block is counted here: the file data plus the marker
				// and the 16-byte trailer. Example: a 100000-byte EXE with a 200-byte info block
				// and 8000 bytes of files gives 8000 bytes plus the trailer, so the bar never
				// overruns. The cast assumes the payload fits in an int.
				progressBar1.Maximum	= (int)(lThisEXEFileLength - (lOriginalEXEFileLength + lExtractInfoLength ));
				label3.Visible			= true;
				label3.Text				= "Reading File Information";

				// The buffer size equals the info length, so the first read fetches the whole
				// header in one go.
				FileStream fsInputFile = new FileStream(strThisAppPathAndName, FileMode.Open, FileAccess.Read, FileShare.Read, (int)(lExtractInfoLength), false);
				BinaryReader brInputFile = new BinaryReader(fsInputFile);
				// The reader is positioned at the info block. After ReadBytes it sits exactly at
				// the first file's data, and every later ExtractFileToDest call continues from
				// there in order.
				fsInputFile.Seek(lOriginalEXEFileLength, SeekOrigin.Begin);
				byte[] ExtractStringData = brInputFile.ReadBytes((int)(lExtractInfoLength));

				string strRawInfoFromFile = Encoding.ASCII.GetString(ExtractStringData, 0, (int)(lExtractInfoLength));

				// Because the header ends with a comma, the last element is empty. The extraction
				// loop skips empty names.
				string [] strFiles = strRawInfoFromFile.Split(new char[] {','});

				if (strFiles.Length == 0)
				{
					HandleError("Error No Files Found for extraction ", true);
					return;
				}

				sbCERoot.Remove(0, sbCERoot.Length);
				// Header fields are taken strictly by position. There must be at least six, or
				// indexing throws and the outer catch reports a critical error.
				sbCERoot.Append(strFiles[nIndx++]);

				sbDesktopRoot.Remove(0, sbDesktopRoot.Length);
				sbDesktopRoot.Append(strFiles[nIndx++]);

				sbAutoRunExe.Remove(0, sbAutoRunExe.Length);
				sbAutoRunExe.Append(strFiles[nIndx++]);

				sbAutoRunParameters.Remove(0, sbAutoRunParameters.Length);
				sbAutoRunParameters.Append(strFiles[nIndx++]);


				sbInstallSplashScreen.Remove(0, sbInstallSplashScreen.Length);
				sbInstallSplashScreen.Append(strFiles[nIndx++]);
				if (String.Compare(sbInstallSplashScreen.ToString(), "") != 0)
					bSplashScreen = true;

				sbInstallEULA.Remove(0, sbInstallEULA.Length);
				sbInstallEULA.Append(strFiles[nIndx++]);
				if (String.Compare(sbInstallEULA.ToString(), "") != 0)
					bEULAScreen = true;

	
				// Ensure that we have \ at end of our CERoot
				if (!sbCERoot.ToString().EndsWith(@"\"))
					sbCERoot.Append(@"\"); 
				if (!sbDesktopRoot.ToString().EndsWith(@"\"))
					sbDesktopRoot.Append(@"\"); 


				// DISPLAY SPLASHSCREEN
				if (bSplashScreen)
				{
					// When present, the splash image is always the first name/length pair, because
					// ParseOneFileDatFile puts it first in strFilesArray.
					string pathname = Path.GetTempPath() + strFiles[nIndx];
					// The splash data must be read even in quiet mode, so the stream moves past
					// its bytes before the next file.
					ExtractFileToDest(brInputFile, pathname, (int)Convert.ToInt64(strFiles[nIndx + 1]));
					
					if (!m_bQuietMode)
						DisplaySplashScreen(pathname);
					
					nIndx = nIndx + 2;
					try
					{
						File.Delete(pathname);
					}
					catch
					{
					}



		
				}
				
				// PROMPT WITH EULA
				if (bEULAScreen)
				{
					// The EULA pair comes after the splash pair and before the ordinary files.
					string pathname = Path.GetTempPath() + strFiles[nIndx];
					ExtractFileToDest(brInputFile, pathname, (int)Convert.ToInt64(strFiles[nIndx + 1]));
					bool bEULAAccepted = true;

					if (!m_bQuietMode)
						bEULAAccepted = EULAPrompt(pathname);
	

					try
					{
						File.Delete(pathname);
					}
					catch
					{
					}

					// On decline the stream is closed and nothing further is extracted. The
					// nIndx advance below is skipped because the method returns here.
					if (bEULAAccepted == false)
					{
						brInputFile.Close();
						fsInputFile.Close();
						label3.Text = "Extraction Cancelled";
						label4.Text = " ";
						label4.Visible = true;
						progressBar1.Visible = false;
						return;
					}

		
					nIndx = nIndx + 2;
				}


				// The yes/no prompt is only shown when neither a splash screen nor a EULA was
				// packaged. In quiet mode it defaults to Yes.
				if (!bSplashScreen && !bEULAScreen)
				{
					DialogResult drMsg = DialogResult.Yes;

					if (!m_bQuietMode)
						drMsg = MessageBox.Show("Are you sure you want to install files from " + GetFileName() + " now?", "Install Files?", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
		

					if (drMsg == DialogResult.No)
					{
						Application.Exit();
						return;
					}
				}


				progressBar1.Visible	= true;
				label3.Text				= "Now Extracting";

				label4.Text			= " ";
				label4.Visible		= true;


				// PROCESS FILE EXTRACTIONS
				for (; nIndx < strFiles.Length; nIndx += 2)
				{
					// Blank names are skipped without reading their data. This is used only for
					// the trailing empty element that the final comma produces.
					if (String.Compare(strFiles[nIndx], " ") != 0 && 
						String.Compare(strFiles[nIndx], "") != 0 && 
						strFiles[nIndx] != null)
					{
						string strPathAndFile;

						if (m_bRunningOnCE)
						{
							// The root placeholder is replaced with the platform's root, and the
							// SmartSystems token with the directory found at load. Doubled
							// backslashes created by joining a root that ends in a backslash are
							// then collapsed.
							strPathAndFile = strFiles[nIndx].Replace(DYNAMIC_ROOT, this.sbCERoot.ToString());
							strPathAndFile = strPathAndFile.Replace("%%SmartSystemsDirectory%%", strSmartSystemsDir);
							strPathAndFile = strPathAndFile.Replace(@"\\", @"\");
						}
						else
						{
							strPathAndFile = strFiles[nIndx].Replace(DYNAMIC_ROOT, this.sbDesktopRoot.ToString());
							strPathAndFile = strPathAndFile.Replace("%%SmartSystemsDirectory%%", strSmartSystemsDir);
							strPathAndFile = strPathAndFile.Replace(@"\\", @"\");
						}

						strPathAndFile = strPathAndFile.Trim();

						int k = strPathAndFile.LastIndexOf("\\");
						if (k < 0) k = 0; else k++;
						label4.Text = strPathAndFile.Substring(k, strPathAndFile.Length - k);
						Application.DoEvents();
						// Files must be extracted in header order, because each call consumes
						// exactly its own length from the shared stream.
						ExtractFileToDest(brInputFile, strPathAndFile, (int)Convert.ToInt64(strFiles[nIndx + 1]));
					}
				}

				brInputFile.Close();
				fsInputFile.Close();

				// AutoRun exits the application when the process starts. In that case the
				// completion text below is not shown.
				if (sbAutoRunExe.Length > 0)
					AutoRun();

				lblDone.Text					= "Extraction Complete";
				
				ReportNonCriticalErrors();

				label3.Visible				= false;
				label4.Visible				= false;

				progressBar1.Visible		= false;
				button2.Enabled				= true;
				button2.Visible				= true;
				button2.Focus();
			}
			catch (Exception e2)
			{
				HandleError("An unknown error occurred while trying to extract files  * " + e2.Message + " (" + e2.InnerException + ")", true);
			}
		}


		///<summary>
		///
		/// Support extracting files without overwritting
		///
		///</summary>
		private bool ExtractFileToDest(BinaryReader brThis, string strPathAndFilename, int iFileSize)
		{
			string strFlags = "";
			bool bFileExisted = false;
			bool bOverwrite = true;

			// look for (flags) in strPathAndFilename 
			// can only return leading "(" if more flags are added later
			if (strPathAndFilename.StartsWith("("))
			{
				// get the flags
				int nEndFlags = strPathAndFilename.IndexOf(")") + 1;
				// nEndFlags is one past ')', so subtracting 2 drops both parentheses. For
				// "(No_Overwrite)x" the flags are characters 1 through 12.
				strFlags = strPathAndFilename.Substring(1, nEndFlags - 2);

				//remove flags from filename
				strPathAndFilename = strPathAndFilename.Substring(nEndFlags);

				// parse flags to set bools
				if (String.Compare("No_Overwrite", strFlags, true) == 0)
					bOverwrite = false;
							
			}





			// CREATE DIRECTORIES IF NECESSARY
			try
			{
				// remove file name and leading \ from path to extract
				string strPath = StripFileName(strPathAndFilename);				
				if (Directory.Exists(strPath) == false) Directory.CreateDirectory(strPath);
			}
			catch (Exception e1)
			{
				HandleError("Error Creating file " + strPathAndFilename + " * " + e1.Message + " (" + e1.InnerException + ")", true);
				brThis.ReadBytes(iFileSize);
				return false;
			}

			// DELETE EXISTING FILE
			try
			{
				// REMOVE ANY EXISTING FILE
				FileInfo	fiTest			= new FileInfo(strPathAndFilename);
				if (fiTest.Exists)
				{
					bFileExisted		= true;	// don't have to create a new file
					if (bOverwrite)
					{
						// Attributes are reset first so that read-only files can be deleted.
						fiTest.Attributes	= FileAttributes.Normal; 
						fiTest.Delete();  // create a new file, OR closeandcreatenew
					}
				}

			}
			catch (Exception e1)
			{
				HandleError("Error Creating file " + strPathAndFilename + " * " + e1.Message + " (" + e1.InnerException + ")", true);
				brThis.ReadBytes(iFileSize);
				return false;
			}

			// SET UP TO SAVE DATA
			try
			{
				if (iFileSize > 0)
				{
					byte[] aFileData = new byte[iFileSize];
					int nByteCount = 0;
	
					// The data is always read, even when the existing file is kept. Skipping the
					// read would misalign every following file in the stream.
					nByteCount = brThis.Read(aFileData, 0, iFileSize); 
				
					if(bOverwrite || !bFileExisted)
					{
						// CreateNew is safe here because any existing file was deleted above when
						// overwriting.
						FileStream	fsOutputFile	= new FileStream(strPathAndFilename, FileMode.CreateNew, FileAccess.Write, FileShare.Write, iFileSize, false);
						BinaryWriter bwOutputFile	= new BinaryWriter(fsOutputFile);

						bwOutputFile.Seek(0, SeekOrigin.Begin);
						bwOutputFile.Write(aFileData, 0, nByteCount);
				
						bwOutputFile.Close();
						fsOutputFile.Close();
					}

					// The bar advances by bytes, matching the byte-based Maximum set in
					// ExtractFiles.
					progressBar1.Value += iFileSize;
					Application.DoEvents();
				}
				else
				{
					if(bOverwrite || !bFileExisted)
					{
						// A zero-length entry still creates an empty file, and no bytes are
						// consumed from the stream.
						File.Create(strPathAndFilename).Close();
					}
				}
			}
			catch (Exception e2)
			{
				HandleError("Error writing extracted file " + strPathAndFilename + " * " + e2.Message + " (" + e2.InnerException + ")", true);
				return false;
			}

			return true;

		}




		///<summary>
		///
		/// This function parses the .ofd file used to create new SFE .exe
		///
		///</summary>
		private bool ParseOneFileDatFile(string strDatFilePathAndName)
		{

			bool	bResult				= false;
			bool	bEverythingSet		= false;
			bool	bFileName			= false;
			int		nNumOfScreenFiles	= 0;
			int		nNumOfFiles			= 0;

			// Set up holders of data that will temporarily track important info
			StringBuilder sbSection = new StringBuilder();
			string strLineData = "";
			
			// The Files section holds at most 500 entries. Any beyond that throw and the parse
			// fails.
			string [,] strTemporaryHoldingArray = new string [500, 2];
			strTemporaryHoldingArray.Initialize();
			
			StreamReader	fsTargetFile = null;

			// First open the file, check to see if it exists
			try
			{
				FileInfo		aFile				= new FileInfo(strDatFilePathAndName);

				if (!File.Exists(strDatFilePathAndName))
				{
					HandleError("Invalid OneFile data file (" + strDatFilePathAndName + ") was specified", true);
				}
			}
			catch (Exception e1)
			{
				HandleError("Error opening OneFile data file " + strDatFilePathAndName + " * " + e1.Message + " (" + e1.InnerException + ")", true);
				return false;
			}
			

				
			// Now Start parsing
			// pull out the different sections of the file into different things
			try
			{
				fsTargetFile = new StreamReader(File.OpenRead(strDatFilePathAndName), Encoding.ASCII); //throws Exception
				fsTargetFile.BaseStream.Seek(0,SeekOrigin.Begin);

				// initial values for file lengths
				this.lInstallSplashScreenLength = 0;
				this.lInstallEULALength = 0;

				// Now get through the file... figure out which "Section" line is and
				// accordingly parse other lines
				while (fsTargetFile.Peek() > -1)
				{
					// Lines starting with ';' are comments. A line starting with '[' switches the
					// current section, and section names are case-sensitive.
					strLineData = fsTargetFile.ReadLine();
					strLineData = strLineData.Trim();
					if (strLineData.Length == 0 || strLineData[0] == ';')
						continue;

					//[Section Marker]
					if (strLineData[0] == '[')
					{
						strLineData = strLineData.TrimStart(new char [] {'['});
						strLineData = strLineData.TrimEnd(new char [] {']'});

						sbSection.Remove(0, sbSection.Length);
						sbSection.Append(strLineData);
						continue;
					}

					if (String.Compare(sbSection.ToString(), "OneFileInstall", false) == 0)
					{
						// Go Through OneFileInstall Section
						int iPos = strLineData.IndexOf("=");
						int iPosAfterEqual = iPos + 1;

						// Keys need at least one character before '='. Lines without '=' are
						// ignored in this section.
						if (iPos < 1) continue;

						switch (strLineData.Substring(0, iPos))
						{

							case "FileName":
								this.sbNewFileName.Remove(0, this.sbNewFileName.Length);
								this.sbNewFileName.Append(strLineData.Substring(iPosAfterEqual, strLineData.Length - iPosAfterEqual));
								bFileName = true;
								break;

							case "DesktopRootDirectory":
								this.sbDesktopRoot.Remove(0, this.sbDesktopRoot.Length);
								this.sbDesktopRoot.Append(strLineData.Substring(iPosAfterEqual, strLineData.Length - iPosAfterEqual));
								break;

							case "CERootDirectory":
								this.sbCERoot.Remove(0, this.sbCERoot.Length);
								this.sbCERoot.Append(strLineData.Substring(iPosAfterEqual, strLineData.Length - iPosAfterEqual));
								break;

							case "AutoRunExe":
								this.sbAutoRunExe.Remove(0, this.sbAutoRunExe.Length);
								this.sbAutoRunExe.Append(strLineData.Substring(iPosAfterEqual, strLineData.Length - iPosAfterEqual));
								break;

							case "AutoRunParameters":
								this.sbAutoRunParameters.Remove(0, this.sbAutoRunParameters.Length);
								this.sbAutoRunParameters.Append(strLineData.Substring(iPosAfterEqual, strLineData.Length - iPosAfterEqual));
								break;

							case "InstallSplashScreen":
								this.sbInstallSplashScreen.Remove(0, this.sbInstallSplashScreen.Length);
								FileInfo aFile = new FileInfo(strLineData.Substring(iPosAfterEqual, strLineData.Length - iPosAfterEqual));
								// The splash and EULA files must exist when the .ofd file is
								// parsed. If they don't, FileInfo.Length throws and the whole
								// parse fails.
								this.lInstallSplashScreenLength = aFile.Length;
								this.sbInstallSplashScreen.Append(strLineData.Substring(iPosAfterEqual, strLineData.Length - iPosAfterEqual));
								// Each splash or EULA entry adds one extra row for the array built
								// below.
								nNumOfScreenFiles++;
								break;

							case "InstallEULA":
								this.sbInstallEULA.Remove(0, this.sbInstallEULA.Length);
								FileInfo otherFile = new FileInfo(strLineData.Substring(iPosAfterEqual, strLineData.Length - iPosAfterEqual));
								this.lInstallEULALength = otherFile.Length;
								this.sbInstallEULA.Append(strLineData.Substring(iPosAfterEqual, strLineData.Length - iPosAfterEqual));
								nNumOfScreenFiles++;
								break;

							default:
								break;
						}
					}

					if (String.Compare(sbSection.ToString(), "Files", false) == 0)
					{
						// Go Through Files Section
						int iPosAfterEqual = strLineData.IndexOf("=") + 1;

						// Each Files line is source=destination. A line without '=' makes
						// Substring throw and fails the parse.
						strTemporaryHoldingArray[nNumOfFiles, 0] = strLineData.Substring(0, strLineData.IndexOf("="));
						strTemporaryHoldingArray[nNumOfFiles, 1] = strLineData.Substring(iPosAfterEqual, strLineData.Length - iPosAfterEqual);
						strTemporaryHoldingArray[nNumOfFiles, 0] = strTemporaryHoldingArray[nNumOfFiles, 0].Trim();
						strTemporaryHoldingArray[nNumOfFiles, 1] = strTemporaryHoldingArray[nNumOfFiles, 1].Trim();
				
						nNumOfFiles++;
					}
				} // end while
			}
			catch (Exception e1)
			{
				HandleError("Error parsing OneFile data file " + strDatFilePathAndName + " * " + e1.Message + " (" + e1.InnerException + ")", true);
				if (fsTargetFile != null) fsTargetFile.Close();
				return false;
			}


			// close the .ofd file
			
			try { fsTargetFile.Close();	}
			catch{}


			
			
			// Now Create the FilesArray
			
			try
			{
				// At least one Files entry is required. Together with a FileName key, this is what
				// makes the parse succeed.
				if (nNumOfFiles > 0)
				{
					bEverythingSet		= true;
					this.strFilesArray	= new string [nNumOfFiles + nNumOfScreenFiles, 2];
					strFilesArray.Initialize();
					int nIndexLabel = 0;

					// IF the splash screen image exists, it becomes the first element in the list
					if (lInstallSplashScreenLength > 0)
					{
						strFilesArray[nIndexLabel, 0] = this.sbInstallSplashScreen.ToString();
						strFilesArray[nIndexLabel, 1] = GetFileName(this.sbInstallSplashScreen.ToString());
						nIndexLabel++;
					}

					// now set up the InstallEULA
					if (lInstallEULALength > 0)
					{
						// EULA always goes after the splash screen image
						strFilesArray[nIndexLabel, 0] = this.sbInstallEULA.ToString();
						strFilesArray[nIndexLabel, 1] = GetFileName(this.sbInstallEULA.ToString());
						nIndexLabel++;
					}

					// Now add all the other files that user selected... copying from the very temporary array
					for (int i = 0; strTemporaryHoldingArray[i, 0] != null; i++)
					{
						strFilesArray[i + nIndexLabel, 0] = strTemporaryHoldingArray[i, 0];
						strFilesArray[i + nIndexLabel, 1] = strTemporaryHoldingArray[i, 1];
					}
				}
			}
			catch (Exception e1)
			{
				HandleError("Error copying internal file list  * " + e1.Message + " (" + e1.InnerException + ")");
			}

			// final check before returning TRUE
			if (bFileName)	
				if (bEverythingSet)
					bResult	= true;

			return bResult;
		}
		

		private string StripFileName(string strFullPathAndFileName)
		{
			int		nPos			= 0;
			string	strRetVal		= "";

			try
			{
				// OS uses \
				if (m_bRunningOnCE)
				{
					nPos = strFullPathAndFileName.LastIndexOf('\\');
					
					// no slash, or file is in root, return root
					if (nPos < 1) 
						strRetVal = @"\";
					else
						strRetVal = strFullPathAndFileName.Substring(0, nPos);
				}
				else // desktop, also uses \		" C:\myfile.txt"
				{
					// The result is the text before the last backslash, or the root "\" when there is
					// no backslash or the file is in the root.
					nPos = strFullPathAndFileName.LastIndexOf('\\');
					
					// no slash, return root
					if (nPos < 0) 
						strRetVal = @"\";	// return default if string bad
					
					// file is in root, return root
					else if (nPos == 0)		// "\myfile.txt"
						strRetVal = strFullPathAndFileName.Substring(0, 1);
					
					// file is in a drive's root, return the drive
					else if(strFullPathAndFileName.IndexOf(@":\") == nPos - 1) // "c:\myfile.txt"
						strRetVal = strFullPathAndFileName.Substring(0, nPos);

					// file is sub-folder
					else
						strRetVal = strFullPathAndFileName.Substring(0, nPos);
				}
			}
			catch (Exception e1)
			{
				HandleError("Error Removing the file name from path  * " + e1.Message + " (" + e1.InnerException + ")");
			}
			return strRetVal;
		}


		private void HandleError(string strErrorMessage, bool bCritical)
		{
			// In quiet mode critical errors are dropped silently, and nothing is shown in a message
			// box or in the UI.
			if (m_bQuietMode)
				return;
			if (bCritical == true)
			{
				MessageBox.Show(strErrorMessage, "OneFile Critical Error");
				lblDone.Visible	= true;
				lblDone.Text	= "Critical error occurred";
				label2.Visible	= false;
				label3.Visible	= false;
				label4.Visible	= false;
				progressBar1.Visible = false;
			}
			else
			{
				sbErrorReport.Append("** ");
				sbErrorReport.Append(strErrorMessage);
				sbErrorReport.Append("\r\n\r\n");
			}
		}


		/// <summary>
		/// Non-critical errors are queued even in quiet mode. They are shown only by
		/// ReportNonCriticalErrors.
		/// </summary>
		private void HandleError(string strErrorMessage)
		{
			sbErrorReport.Append("** ");
			sbErrorReport.Append(strErrorMessage);
			sbErrorReport.Append("\r\n\r\n");
		}


		private void ReportNonCriticalErrors()
		{
			if (m_bQuietMode)
				return;
			if (sbErrorReport.Length > 0)
			{
				Cursor aSavedCursor = Cursor.Current;
				Cursor.Current = Cursors.Default;

				lblDone.Text = "Errors were found while processing files";

				if (MessageBox.Show("Errors were encountered while processing the files.  Do you want to see the error report?", "Errors Encountered", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
				{
					this.txtErrorList.Text = sbErrorReport.ToString();
					this.txtErrorList.Visible = true;
					this.txtErrorList.Enabled = true;
				}

				Cursor.Current = aSavedCursor;
			}
		}


		/*********************************************************************
		 * Shell to windows explorer and directly see the file that we outputted
		 * 
		 ********************************************************************/
		private void ShowExplorer()
		{
			PROCESS_INFORMATION pi = new PROCESS_INFORMATION();
			StartupInfo si = new StartupInfo();
			si.cb = Marshal.SizeOf(si);
			int nResult = 0;
				
			//Here we will demonstrate the use of the native CreateProcess call and how to 
			//make use of multiple command line arguments
			string exePath = GetOSDriveLetter() + @"\windows\explorer.exe";
			// The argument string repeats the exe path, following the CreateProcess convention
			// that the first token of the command line is the program name.
			string exeArguments = exePath + " \"" + this.StripFileName(sbNewFileName.ToString()) + "\"";
			StringBuilder exeName = new StringBuilder(exePath);
			StringBuilder arguments = new StringBuilder(exeArguments);
			try
			{
				nResult = CreateProcessXP(exeName, arguments,
				IntPtr.Zero, IntPtr.Zero, 0, (CreationFlags) 0x0, IntPtr.Zero,
				null, si, pi);
			}
			catch (Exception e1)
			{
				HandleError("Exception while trying to show Explorer View " + exePath + " * " + e1.Message + " (" + e1.InnerException + ")");
			}

			if (nResult == 0)
			{
				 //report any errors encountered
				int nErrorCode = Marshal.GetLastWin32Error();
				HandleError("An error was encountered while trying to start the application " + exePath + 
								" Error # " + nErrorCode.ToString() + " && " + this.sbAutoRunParameters.ToString());
			}

			Thread.Sleep(500);

			this.Focus();

		}


		/*********************************************************************
		 * Run the autorun exe...
		 * 
		 ********************************************************************/
		private void AutoRun()
		{
			PROCESS_INFORMATION pi = new PROCESS_INFORMATION();
			StartupInfo si = new StartupInfo();
			si.cb = Marshal.SizeOf(si);
			int nResult = 0;

			string strPath = this.sbAutoRunExe.ToString();
			string strArgs = this.sbAutoRunParameters.ToString();

			if (m_bQuietMode)
				strArgs += " -Q";

			if (this.m_bRunningOnCE)
			{
				strPath = strPath.Replace(DYNAMIC_ROOT, this.sbCERoot.ToString());
				strArgs = strArgs.Replace(DYNAMIC_ROOT, this.sbCERoot.ToString());
			}
			else
			{
				strPath = strPath.Replace(DYNAMIC_ROOT, this.sbDesktopRoot.ToString());
				strArgs = strArgs.Replace(DYNAMIC_ROOT, this.sbDesktopRoot.ToString());
			}
			strPath = strPath.Replace("%%SmartSystemsDirectory%%", strSmartSystemsDir);
			strArgs = strArgs.Replace("%%SmartSystemsDirectory%%", strSmartSystemsDir);

			strPath = strPath.Replace(@"\\", @"\");
			strPath = strPath.Trim();

			// The StringBuilder is passed as the writable command-line buffer to CreateProcessW,
			// so it is given spare capacity. It starts with the quoted program path, which a Windows
			// program reads as its own name; the CE call takes strArgs alone.
			sbAutoRunExe.Capacity = 512;
			sbAutoRunExe.Remove(0, sbAutoRunExe.Length);
			sbAutoRunExe.Append(strPath);

			sbAutoRunParameters.Capacity = 256;
			sbAutoRunParameters.Remove(0, sbAutoRunParameters.Length);
			sbAutoRunParameters.Append("\"" + strPath + "\" " + strArgs);

			try
			{
				if (m_bRunningOnCE)
				{
					CreationFlags c = new CreationFlags();
					nResult = CreateProcessCE(strPath, strArgs,
						IntPtr.Zero, IntPtr.Zero, 0, (int)c, IntPtr.Zero,
						IntPtr.Zero, IntPtr.Zero, pi);
				}
				else
				{
					// On the desktop the result is non-zero on success. On failure
					// GetLastWin32Error is valid because SetLastError is true on the import.
					nResult = CreateProcessXP(sbAutoRunExe, sbAutoRunParameters,
						IntPtr.Zero, IntPtr.Zero, 0, (CreationFlags) 0x0, IntPtr.Zero,
						null, si, pi);
				}
			}
			catch (Exception e1)
			{
				HandleError("Exception while trying to start Autorun file " + strPath + " * " + e1.Message + " (" + e1.InnerException + ")");
			}

			if (nResult == 0)
			{
				//report any errors encountered
				int nErrorCode = Marshal.GetLastWin32Error();
				HandleError( "An error was encountered while trying to start the application " + strPath + 
							" Error # " + nErrorCode.ToString() + " && " + strArgs);
			}
			else
			{
				Cursor.Current = Cursors.Default;
				// The installer exits once the autorun program has started. It does not wait for
				// that program to finish.
				Application.Exit();
			}
		}
		



		/*********************************************************************
		 * Get the Smart Systems Install Directory: the Root directory for Desktop
		 * and Maybe a Good guess at the root directory for CE
		 * 
		 ********************************************************************/
		private void GetSmartSystemsDir()
		{
			// On CE there is no registry lookup, and the SmartSystems token becomes the root "\".
			if (m_bRunningOnCE)
			{
				strSmartSystemsDir = @"\";
				return;
			}

			IntPtr Key = new IntPtr(0);
			StringBuilder sbSmartSystemPath = new System.Text.StringBuilder(128);
			int nSmartSystemPathSize = sbSmartSystemPath.Capacity;
			int valType = 0;
			long check = 0;

			// The key is opened under HKEY_LOCAL_MACHINE with read and enumerate access.
			check = Form1.RegOpenKeyEx((uint) HKEYValues.HKEY_LOCAL_MACHINE, "Software\\Intermec\\SmartSystem", 0, (int) RegistryRightsParameters.KEY_READ, out Key);
			if (check == 0)
			{
				check = Form1.RegQueryValueEx(Key, "SmartSystemPath", 0,
					out valType, sbSmartSystemPath, ref nSmartSystemPathSize);
				// If the 128-character buffer is too small, nSmartSystemPathSize receives the needed
				// size in bytes and the query is retried. Because the size is in bytes, the new length
				// is at least twice what the Unicode string needs.
				if (check == 234) //234 = MORE_DATA
				{
					sbSmartSystemPath.Length = nSmartSystemPathSize;
					check = Form1.RegQueryValueEx(Key, "SmartSystemPath", 0,
					out valType, sbSmartSystemPath, ref nSmartSystemPathSize);
				}
				if (check == 0)
					strSmartSystemsDir = sbSmartSystemPath.ToString();
				check = Form1.RegCloseKey(Key);
			}

			// fall back to the default directory if the registry value is not set
			if (strSmartSystemsDir == null || strSmartSystemsDir.Length == 0)
				strSmartSystemsDir = GetOSDriveLetter() + "\\Program Files\\Intermec\\SmartSystem";

			// Registry strings may carry a terminating NUL, and the retry buffer may be padded
			// with NULs. These are trimmed, and a trailing backslash is removed so that paths
			// joined after the token don't double it.
			strSmartSystemsDir = strSmartSystemsDir.TrimEnd(new char [] {'\0'});
			strSmartSystemsDir = strSmartSystemsDir.TrimEnd(new char[] {'\\'});
			strSmartSystemsDir = strSmartSystemsDir.Replace('\0', ' ');
		}



		private void NotifySmartSystems()
		{
		
		}

	
		///<summary>
		///
		/// This function will return the file name and path of *this*
		/// executing application
		///
		///</summary>
		private string GetExecutingPathAndFileName()
		{
			// Location is the plain path of this EXE. The slashes are flipped to backslashes, and any
			// file URI scheme prefix is stripped, the longest first.
			string strResponse = Assembly.GetExecutingAssembly().Location;
			strResponse = strResponse.Replace(@"/", @"\");
			strResponse = strResponse.Replace(@"file:\\\", @"");
			strResponse = strResponse.Replace(@"file:\\", @"");
			strResponse = strResponse.Replace(@"file:\", @"");

			return strResponse;
		}



		///<summary>
		/// Gets the file name of the *this* app
		///</summary>
		private string GetFileName()
		{
			string strTemp = GetExecutingPathAndFileName();
			int iPosAfterSlash = strTemp.LastIndexOf(@"\") + 1;
			strTemp = strTemp.Substring(iPosAfterSlash);
			strTemp = strTemp.Replace(".exe", "");
			
			return strTemp;
		}

		///<summary>
		/// Gets the file name of the file at sbNewFileName
		///</summary>
		///
		private string GetFileName(string FullPathAndName)
		{
			int iPosAfterSlash = FullPathAndName.LastIndexOf(@"\") + 1;
			// LastIndexOf returns -1 when there is no slash, so the +1 makes this check never
			// true. With no slash, Substring(0) returns the whole name anyway.
			if (iPosAfterSlash == -1)
				return FullPathAndName;

			return FullPathAndName.Substring(iPosAfterSlash);
		}


		///<summary>
		/// Pop up Splash Screen while we extract *stuff*
		///</summary>
		private void DisplaySplashScreen(string image)
		{
			// The splash form is modal and closes itself after 5000 ms.
			frmSplashScreen.bDone = true;
			frmSplashScreen aSplash = new frmSplashScreen(image, 5000);
			aSplash.ShowDialog();
		}


		///<summary>
		/// Pop up a EULA.. sends the licence file in, returns true when accepted
		///</summary>
		private bool EULAPrompt(string strEULAFile)
		{
			frmEULA aEULA = new frmEULA(strEULAFile);
			aEULA.ShowDialog(); 

			// sit and wait for the user to click accept or decline
			do
			{	}
			while (frmEULA.bContinue == false);

			return frmEULA.bEULAResult;
		}


		public string GetOSDriveLetter()
		{
			int sbCapacity = 255;
			StringBuilder sb = new StringBuilder(sbCapacity);
			Form1.GetWindowsDirectory(sb, sbCapacity);
			// The Windows directory begins with the drive, so the text before the first backslash
			// is, for example, "C:".
			return sb.ToString().Substring(0, sb.ToString().IndexOf(@"\") );
		}


	}
}
