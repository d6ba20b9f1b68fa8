using System;
using System.Drawing;
using System.Collections;
using System.Threading;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

namespace OvernetJoiner 
{
	/// <summary>
	/// Summary description for Form1.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{

		public const int WM_SYSCOMMAND = 0x0112;
		public const int SC_MINIMIZE = 0xF020;
		
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.StatusBar statusBar1;
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.TextBox destBox;
		private System.Windows.Forms.TextBox srcBox;
		private System.Windows.Forms.Button destButton;
		private System.Windows.Forms.Button srcButton;
		private System.Windows.Forms.Button goButton;
		private System.Windows.Forms.Button exitButton;
		private NotifyIcon m_notifyicon;
		private ContextMenu m_menu;

		private System.ComponentModel.Container components = null;

		private bool enabled = true;

		public Form1()
		{
			InitializeComponent();
			m_notifyicon = new NotifyIcon();
			m_notifyicon.Text = "";
			m_notifyicon.Visible = true;
			m_notifyicon.Icon = new Icon(GetType(), "icon.ico");
			// Double-clicking the tray icon brings back a window hidden by minimize or the Hide
			// menu item.
			m_notifyicon.DoubleClick += new EventHandler(this.Show_Click);

			// create menu
            m_menu = new ContextMenu();
			m_menu.MenuItems.Add(0, new MenuItem("Show", new EventHandler(this.Show_Click)));
			m_menu.MenuItems.Add(1, new MenuItem("Hide", new EventHandler(this.Hide_Click)));
			m_menu.MenuItems.Add(2, new MenuItem("Exit", new EventHandler(this.Exit_Click)));
			m_notifyicon.ContextMenu = m_menu;

			title("Overnet Joiner");
		}


		private void title(string str)
		{
			Text = str;
			// Keeps the tray tooltip in step with the window title, so the working state shows
			// while the window is hidden.
			m_notifyicon.Text = str;
		}

		protected void Exit_Click(Object sender, System.EventArgs e) 
		{
			// close form
			Close();
		}
		protected void Hide_Click(Object sender, System.EventArgs e) 
		{
			Hide();
		}

		protected void Show_Click(Object sender, System.EventArgs e) 
		{
			Show();
			// Under Mono a window hidden by minimize still counts as minimized once shown again.
			WindowState = FormWindowState.Normal;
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
				// Disposing the tray icon removes it from the notification area instead of leaving
				// it behind after exit.
				m_notifyicon.Dispose();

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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Form1));
			this.destBox = new System.Windows.Forms.TextBox();
			this.srcBox = new System.Windows.Forms.TextBox();
			this.destButton = new System.Windows.Forms.Button();
			this.srcButton = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.exitButton = new System.Windows.Forms.Button();
			this.goButton = new System.Windows.Forms.Button();
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// destBox
			// 
			this.destBox.Location = new System.Drawing.Point(8, 48);
			this.destBox.Name = "destBox";
			this.destBox.ReadOnly = true;
			this.destBox.Size = new System.Drawing.Size(176, 20);
			this.destBox.TabIndex = 0;
			this.destBox.Text = "";
			// 
			// srcBox
			// 
			this.srcBox.Location = new System.Drawing.Point(8, 16);
			this.srcBox.Name = "srcBox";
			this.srcBox.ReadOnly = true;
			this.srcBox.Size = new System.Drawing.Size(176, 20);
			this.srcBox.TabIndex = 1;
			this.srcBox.Text = "";
			// 
			// destButton
			// 
			this.destButton.Location = new System.Drawing.Point(192, 48);
			this.destButton.Name = "destButton";
			this.destButton.Size = new System.Drawing.Size(80, 24);
			this.destButton.TabIndex = 2;
			this.destButton.Text = "Destination";
			this.destButton.Click += new System.EventHandler(this.dest_Click);
			// 
			// srcButton
			// 
			this.srcButton.Location = new System.Drawing.Point(192, 12);
			this.srcButton.Name = "srcButton";
			this.srcButton.Size = new System.Drawing.Size(80, 24);
			this.srcButton.TabIndex = 3;
			this.srcButton.Text = "Source";
			this.srcButton.Click += new System.EventHandler(this.src_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.exitButton,
																					this.goButton,
																					this.destBox,
																					this.srcBox,
																					this.srcButton,
																					this.destButton});
			this.groupBox1.Location = new System.Drawing.Point(8, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(352, 80);
			this.groupBox1.TabIndex = 4;
			this.groupBox1.TabStop = false;
			// 
			// exitButton
			// 
			this.exitButton.Location = new System.Drawing.Point(284, 48);
			this.exitButton.Name = "exitButton";
			this.exitButton.Size = new System.Drawing.Size(56, 23);
			this.exitButton.TabIndex = 5;
			this.exitButton.Text = "Exit";
			this.exitButton.Click += new System.EventHandler(this.exitButton_Click);
			// 
			// goButton
			// 
			this.goButton.Location = new System.Drawing.Point(284, 12);
			this.goButton.Name = "goButton";
			this.goButton.Size = new System.Drawing.Size(56, 24);
			this.goButton.TabIndex = 4;
			this.goButton.Text = "Go";
			this.goButton.Click += new System.EventHandler(this.goButton_Click);
			// 
			// statusBar1
			// 
			this.statusBar1.Location = new System.Drawing.Point(0, 95);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Size = new System.Drawing.Size(368, 22);
			this.statusBar1.TabIndex = 5;
			// 
			// progressBar1
			// 
			this.progressBar1.Location = new System.Drawing.Point(232, 96);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(100, 16);
			this.progressBar1.TabIndex = 6;
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(368, 117);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.progressBar1,
																		  this.statusBar1,
																		  this.groupBox1});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "Form1";
			this.Text = "Overnet Joiner";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.OnClosing);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new Form1());
		}

		private void dest_Click(object sender, System.EventArgs e)
		{
			//Displays a SaveFile Dialog
			SaveFileDialog saveFileDialog1 = new SaveFileDialog();
			
			saveFileDialog1.Title = "Select save location";
			saveFileDialog1.Filter = "All Files (*)|*.*";
			saveFileDialog1.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

			DialogResult retval = saveFileDialog1.ShowDialog();
			
			if (retval == DialogResult.OK)
			{
				destBox.Text =  saveFileDialog1.FileName;
			}
		}

		private void src_Click(object sender, System.EventArgs e)
		{
			//Displays an OpenFile Dialog
			OpenFileDialog openFileDialog1 = new OpenFileDialog();
			
			openFileDialog1.Title = "Select the first part file (1.1.part)";
			openFileDialog1.Filter = "first part file|1.1.part";
			openFileDialog1.Multiselect = false;
			openFileDialog1.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

			DialogResult retval = openFileDialog1.ShowDialog();
			
			if (retval == DialogResult.OK)
			{
				srcBox.Text =  openFileDialog1.FileName;
			}
		}

		private void goButton_Click(object sender, System.EventArgs e)
		{
			progressBar1.Minimum = 0;
			progressBar1.Maximum = 100;
			progressBar1.Value = 0;

			// The join runs off the event-handling thread so the window keeps repainting during
			// the long copy; as a background thread it ends with the program when the window is
			// closed during a join.
			Thread t = new Thread(new ThreadStart(runner));
			t.IsBackground = true;
			t.Start();
		}

		private void setEnabled(bool enabled)
		{
			this.enabled = enabled;
			if(enabled == true)
			{
				this.Cursor = Cursors.Default;
				srcBox.Cursor = Cursors.Default; 
				destBox.Cursor = Cursors.Default;
				title("Overnet Joiner");
			}
			else
			{
				this.Cursor = Cursors.WaitCursor;
				srcBox.Cursor = Cursors.WaitCursor;
				destBox.Cursor = Cursors.WaitCursor;
				title("Overnet Joiner - Working");
			}

			srcButton.Enabled = enabled;
			destButton.Enabled = enabled;
			goButton.Enabled = enabled;
			exitButton.Enabled = enabled;
		}

		private void onWindowThread(MethodInvoker code)
		{
			// Only the thread that created the window may touch its controls, so the join thread
			// has that thread run the code; a closed window has nothing left to show.
			if (IsDisposed)
			{
				return;
			}
			if (InvokeRequired)
			{
				Invoke(code);
			}
			else
			{
				code();
			}
		}
		public void runner()
		{
			// The checks and their dialogs run on the window's thread; an early return there
			// leaves stop set, and the join ends.
			bool stop = true;
			string src = null, dest = null;
			onWindowThread(delegate
			{
				statusBar1.Text = "Working";
				// Disabling the buttons also makes OnClosing ask for confirmation while the join runs.
				setEnabled(false);

				//verify input
				if(destBox.Text == "") 
				{
					MessageBox.Show(this, "No destination file selected", "No Destination",MessageBoxButtons.OK);
					statusBar1.Text = "";
					setEnabled(true);

					return;
				}

				if(srcBox.Text == "") 
				{
					MessageBox.Show(this, "No source file selected", "No Source",MessageBoxButtons.OK);
					statusBar1.Text = "";
					setEnabled(true);

					return;
				}

				FileInfo f = new FileInfo(srcBox.Text);
				//first file has to be correct size 9.5Mb=9728000

				if(f.Length != 9728000)
				{
					// A wrong size only warns; answering Yes joins the parts anyway.
					DialogResult retval = MessageBox.Show(this, "Part 1 is not complete do you still want to continue?", "Incomplete First Part",MessageBoxButtons.YesNo);
					if (retval == DialogResult.No)
					{
						statusBar1.Text = "";
						setEnabled(true);
						return;
					}
				}

				src = srcBox.Text;
				dest = destBox.Text;
				stop = false;
			});
			if (stop)
			{
				return;
			}

			// Only the .part files beside the chosen first part that share its prefix up to the
			// first dot ("1." for 1.1.part) are joined; other downloads' parts are left out.
			string first = Path.GetFileName(src);
			string[] directoryFiles = Directory.GetFiles(Directory.GetParent(src).ToString(), first.Substring(0, first.IndexOf(".") + 1) + "*.part");
			
			ArrayList files = new ArrayList(directoryFiles);
			// Sorts the whole list; the order of the appended parts depends entirely on this
			// comparer.
			files.Sort(0,directoryFiles.Length,new PartComparer());


			//go to lengthy process!
			onWindowThread(delegate
			{
				progressBar1.Maximum = directoryFiles.Length;
			});

			FileStream output = null;
			try
			{
				// File.Create truncates an existing destination, so a previous result there is
				// overwritten.
				output = File.Create(dest);
				foreach(string file in files)
				{
					onWindowThread(delegate
					{
						statusBar1.Text = "Working " + Path.GetFileName(file);
						progressBar1.Value += 1;
					});
					appendFile(output, file);

				}

				output.Flush();
				output.Close();
			}
			catch (Exception e)
			{
				// Any error stops the remaining parts, leaving a partial output file behind.
				onWindowThread(delegate
				{
					MessageBox.Show(this, "Error occurred :" +e.ToString(), "Error Processing", MessageBoxButtons.OK);
				});
			}
			finally
			{
				if (output != null)
				{
					// Runs after the normal Close as well; closing a FileStream twice does
					// nothing, and this also closes it when an append throws.
					output.Close();
				}
			}

			onWindowThread(delegate
			{
				statusBar1.Text = "";
				setEnabled(true);
			});
		}

		public class PartComparer : IComparer
		{
			public int Compare(object file1, object file2)
			{
				try
				{
					string s1 = Path.GetFileName((string)file1);
					string s2 = Path.GetFileName((string)file2);

					// Takes the text between the first and the last dot, so "1.12.part" and
					// "12.12.part" yield "12" and parts sort by number rather than as text, where
					// "1.10" would come before "1.2".
					int i1 = Int32.Parse(s1.Substring(s1.IndexOf(".")+1,s1.LastIndexOf(".")-s1.IndexOf(".")-1));
					int i2 = Int32.Parse(s2.Substring(s2.IndexOf(".")+1,s2.LastIndexOf(".")-s2.IndexOf(".")-1));

					// Part numbers are file-name integers, so the difference cannot realistically
					// overflow.
					return (i1 - i2);
				}
				catch (Exception)
				{
				}

				// A name that does not parse compares equal to everything, so it lands wherever
				// the sort leaves it instead of stopping the join.
				return 0;
			}

		}

		private void appendFile(FileStream output, string filename)
		{
			FileStream input = File.OpenRead(filename);
			try
			{
				byte []bytes = new byte[9096];
				int count;
				// Read returns 0 only at end of file; a shorter count is written as is.
				while((count = input.Read(bytes,0,bytes.Length)) != 0)
				{
					output.Write(bytes,0,count);
				}
			}
			finally
			{
				input.Close();
			}
		}


		private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e) 
		{
			//Ask if the user wants to close even if the thread is still working
			if (enabled == false && MessageBox.Show(this, "Are you sure you want exit Overnet Joiner?", "Overnet Joiner still working", MessageBoxButtons.YesNo) == DialogResult.No)
			{
				e.Cancel = true; // Disables closing.
			} 
		}

		private void exitButton_Click(object sender, System.EventArgs e)
		{
			// Application.Exit still raises the Closing event, so the confirmation prompt applies
			// here too.
			Application.Exit();
		}

		protected override void WndProc(ref Message m) 
		{
			if (m.Msg == WM_SYSCOMMAND)
			{
				int code = m.WParam.ToInt32();

				switch(code)
				{
					// Minimizing hides the window to the tray instead, and returning skips the
					// default handling so it is never actually minimized.
					case SC_MINIMIZE:
						this.Hide();
						return;
				}
			}
			base.WndProc(ref m);
		}

		protected override void OnResize(EventArgs e)
		{
			// Mono sends no WM_SYSCOMMAND for a minimize; the window reports itself minimized
			// here instead, and is hidden to the tray the same way.
			if (WindowState == FormWindowState.Minimized)
			{
				this.Hide();
			}
			base.OnResize(e);
		}
	}
}
