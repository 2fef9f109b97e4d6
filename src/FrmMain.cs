/*
 * Lists the entries of an RFA archive and writes chosen entries out to a folder. Opening a file
 * through RFA.Open fills m_RFA and the list, one row per entry, with the row text used as the
 * entry's key. The extract handlers open one read stream on the archive and pass it, with each
 * row's name, to ExtractFile, which rebuilds the entry's folders under the chosen location. The
 * Select menu only changes which rows are selected, and the selected-files extraction acts on that
 * selection.
 */
#region Using Directives

using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Genghis.Windows.Forms;

#endregion

namespace RFA_Extractor
{
	/// <summary>
	/// Summary description for FrmMain.
	/// </summary>
	public class FrmMain : Form
	{
		#region GUI Components

		private MainMenu menuMain;
		private MenuItem menuFile;
		private MenuItem menuFileOpen;
		private MenuItem menuFileExit;
		private MenuItem menuExtract;
		private MenuItem menuAbout;
		private MenuItem menuSpacer1;
		private MenuItem menuExtractAll;
		private MenuItem menuExtractSel;
		private OpenFileDialog OpenDialog;
		private FolderNameDialog m_FolderDialog;
		private ColumnHeader colFileName;
		private ColumnHeader colCSize;
		private ColumnHeader colUCSize;
		private ListView listFiles;
		private StatusBar statusBar;
		private ContextMenu contextMenu;
		private MenuItem cmenuExtract;
		private MenuItem menuSelect;
		private MenuItem menuSelectType;
		private MenuItem menuSelectName;
		#endregion
		
		/// <summary>
		/// Null until an archive has been read without error; both extract handlers refuse to run
		/// while it is null.
		/// </summary>
		private RFA m_RFA;

		private System.ComponentModel.Container components = null;

		public FrmMain()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			//
			// Initalize Folder Name Window
			//
			m_FolderDialog = new FolderNameDialog();
			m_FolderDialog.Description = "Select a location for the extracted files";
			m_FolderDialog.StartLocation = Genghis.Windows.Forms.FolderNameDialog.FolderNameFolder.MyComputer;
			// The folder dialog is built here rather than in InitializeComponent and starts
			// browsing at My Computer.
			m_RFA = null;
		}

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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FrmMain));
			this.menuMain = new System.Windows.Forms.MainMenu();
			this.menuFile = new System.Windows.Forms.MenuItem();
			this.menuFileOpen = new System.Windows.Forms.MenuItem();
			this.menuSpacer1 = new System.Windows.Forms.MenuItem();
			this.menuFileExit = new System.Windows.Forms.MenuItem();
			this.menuExtract = new System.Windows.Forms.MenuItem();
			this.menuExtractAll = new System.Windows.Forms.MenuItem();
			this.menuExtractSel = new System.Windows.Forms.MenuItem();
			this.menuAbout = new System.Windows.Forms.MenuItem();
			this.OpenDialog = new System.Windows.Forms.OpenFileDialog();
			this.colFileName = new System.Windows.Forms.ColumnHeader();
			this.colCSize = new System.Windows.Forms.ColumnHeader();
			this.colUCSize = new System.Windows.Forms.ColumnHeader();
			this.listFiles = new System.Windows.Forms.ListView();
			this.contextMenu = new System.Windows.Forms.ContextMenu();
			this.cmenuExtract = new System.Windows.Forms.MenuItem();
			this.statusBar = new System.Windows.Forms.StatusBar();
			this.menuSelect = new System.Windows.Forms.MenuItem();
			this.menuSelectType = new System.Windows.Forms.MenuItem();
			this.menuSelectName = new System.Windows.Forms.MenuItem();
			this.SuspendLayout();
			// 
			// menuMain
			// 
			this.menuMain.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuFile,
																					  this.menuExtract,
																					  this.menuSelect,
																					  this.menuAbout});
			// 
			// menuFile
			// 
			this.menuFile.Index = 0;
			this.menuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.menuFileOpen,
																					 this.menuSpacer1,
																					 this.menuFileExit});
			this.menuFile.Text = "&File";
			// 
			// menuFileOpen
			// 
			this.menuFileOpen.Index = 0;
			this.menuFileOpen.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
			this.menuFileOpen.Text = "&Open...";
			this.menuFileOpen.Click += new System.EventHandler(this.menuFileOpen_Click);
			// 
			// menuSpacer1
			// 
			this.menuSpacer1.Index = 1;
			this.menuSpacer1.Text = "-";
			// 
			// menuFileExit
			// 
			this.menuFileExit.Index = 2;
			this.menuFileExit.Text = "E&xit";
			this.menuFileExit.Click += new System.EventHandler(this.menuFileExit_Click);
			// 
			// menuExtract
			// 
			this.menuExtract.Index = 1;
			this.menuExtract.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.menuExtractAll,
																						 this.menuExtractSel});
			this.menuExtract.Shortcut = System.Windows.Forms.Shortcut.CtrlA;
			this.menuExtract.Text = "&Extract";
			// 
			// menuExtractAll
			// 
			this.menuExtractAll.Index = 0;
			this.menuExtractAll.Shortcut = System.Windows.Forms.Shortcut.CtrlE;
			this.menuExtractAll.Text = "&All Files...";
			this.menuExtractAll.Click += new System.EventHandler(this.menuExtractAll_Click);
			// 
			// menuExtractSel
			// 
			this.menuExtractSel.Index = 1;
			this.menuExtractSel.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
			this.menuExtractSel.Text = "&Selected Files...";
			this.menuExtractSel.Click += new System.EventHandler(this.menuExtractSel_Click);
			// 
			// menuAbout
			// 
			this.menuAbout.Index = 3;
			this.menuAbout.Text = "&About";
			this.menuAbout.Click += new System.EventHandler(this.menuAbout_Click);
			// 
			// OpenDialog
			// 
			this.OpenDialog.DefaultExt = "rfa";
			this.OpenDialog.Filter = "RFA Files (*.rfa)|*.rfa";
			this.OpenDialog.Title = "Open RFA File";
			// 
			// colFileName
			// 
			this.colFileName.Text = "File Name";
			this.colFileName.Width = 400;
			// 
			// colCSize
			// 
			this.colCSize.Text = "Archive Size";
			this.colCSize.Width = 90;
			// 
			// colUCSize
			// 
			this.colUCSize.Text = "Uncompressed";
			this.colUCSize.Width = 90;
			// 
			// listFiles
			// 
			this.listFiles.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						this.colFileName,
																						this.colCSize,
																						this.colUCSize});
			this.listFiles.ContextMenu = this.contextMenu;
			this.listFiles.Name = "listFiles";
			this.listFiles.Size = new System.Drawing.Size(608, 480);
			this.listFiles.TabIndex = 4;
			this.listFiles.View = System.Windows.Forms.View.Details;
			// 
			// contextMenu
			// 
			this.contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						this.cmenuExtract});
			// 
			// cmenuExtract
			// 
			this.cmenuExtract.Index = 0;
			this.cmenuExtract.Text = "Extract Selected...";
			this.cmenuExtract.Click += new System.EventHandler(this.cmenuExtract_Click);
			// 
			// statusBar
			// 
			this.statusBar.Location = new System.Drawing.Point(0, 347);
			this.statusBar.Name = "statusBar";
			this.statusBar.Size = new System.Drawing.Size(600, 22);
			this.statusBar.TabIndex = 5;
			// 
			// menuSelect
			// 
			this.menuSelect.Index = 2;
			this.menuSelect.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						this.menuSelectType,
																						this.menuSelectName});
			this.menuSelect.Text = "&Select";
			// 
			// menuSelectType
			// 
			this.menuSelectType.Index = 0;
			this.menuSelectType.Text = "Files by &Type...";
			this.menuSelectType.Click += new System.EventHandler(this.menuSelectType_Click);
			// 
			// menuSelectName
			// 
			this.menuSelectName.Index = 1;
			this.menuSelectName.Text = "File &Names Containing...";
			this.menuSelectName.Click += new System.EventHandler(this.menuSelectName_Click);
			// 
			// FrmMain
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(600, 369);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.statusBar,
																		  this.listFiles});
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.menuMain;
			this.Name = "FrmMain";
			this.Text = "RFA Extractor";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new FrmMain());
		}

		private void menuAbout_Click(object sender, System.EventArgs e)
		{
			frmAbout AboutBox = new frmAbout();
			AboutBox.ShowDialog(this);
		}

		protected override void OnResize(System.EventArgs e)
		{
			// Keeps the list filling the window while leaving the bottom 22 pixels of the client
			// area to the 22-pixel-high status bar.
			listFiles.Width = Width - 8;
			listFiles.Height = ClientSize.Height - 22;
		}

		private void menuFileExit_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void menuExtractAll_Click(object sender, System.EventArgs e)
		{
			if (m_RFA == null)
			{
				MessageBox.Show(this, "No RFA to extract from", "RFA Extractor");
				return;
			}

			// Extraction needs a rooted folder, because ExtractFile makes it the current directory
			// and resolves entry paths against it.
			DialogResult result = m_FolderDialog.ShowDialog(this);
			if (result != DialogResult.OK) return;

			if (!Path.IsPathRooted(m_FolderDialog.DirectoryPath))
			{
				MessageBox.Show(this, "Invalid location");
				return;
			}
			FileStream rfaStream;
			try
			{
				// One stream is shared by every ExtractFile call and closed on both the abort and
				// the completion path.
				rfaStream = new FileStream(m_RFA.FileName, FileMode.Open, FileAccess.Read);
			}
			catch
			{
				MessageBox.Show(this, "Error opening RFA for extraction");
				return;
			}
			foreach (ListViewItem item in listFiles.Items)
			{
				statusBar.Text = "Extracting " + item.Text;
				// A false result means the user pressed Cancel after a write error; pressing OK
				// skips that entry and carries on.
				if (!ExtractFile(item.Text, rfaStream))
				{
					rfaStream.Close();
					statusBar.Text = "Extraction aborted";
					return;
				}
			}
			rfaStream.Close();
			statusBar.Text = "Extraction complete";
		}

		private void menuFileOpen_Click(object sender, System.EventArgs e)
		{
			DialogResult result = OpenDialog.ShowDialog(this);
			if (result != DialogResult.OK) return;
			// The title is reset before reading, so a failed open leaves no stale archive name in
			// the title bar.
			Text = "RFA Extractor";
			statusBar.Text = "Reading " + OpenDialog.FileName;
			try
			{
				m_RFA = RFA.Open(OpenDialog.FileName);
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message);
				m_RFA = null;
				return;
			}
			Text = "RFA Extractor - " + OpenDialog.FileName;
			listFiles.Items.Clear();
			// Clearing happens before BeginUpdate, and the rows are added and sorted inside it so
			// the list redraws only once.
			listFiles.BeginUpdate();
			
			foreach (DictionaryEntry de in m_RFA.RFAFiles)
			{
				RFAFile file = (RFAFile)de.Value;
				string[] items = {file.FileName, file.ArchiveSize.ToString(), file.FileSize.ToString()};
				listFiles.Items.Add(new ListViewItem(items));
			}
			// Ascending sort orders rows by their text, which is the entry's file name.
			listFiles.Sorting = SortOrder.Ascending;
			listFiles.Sort();
			listFiles.EndUpdate();
			// The third argument adds "s" for counts above one: 1 gives "1 file", 3 gives "3
			// files".
			statusBar.Text = String.Format("Loaded {0} file{2} in {1}", listFiles.Items.Count, OpenDialog.FileName, listFiles.Items.Count>1?"s":"");
		}

		private bool ExtractFile(string filename, Stream rfastream)
		{
			// The current directory is reset on each call because the loop below leaves it inside
			// the previous entry's subfolders.
			Directory.SetCurrentDirectory(m_FolderDialog.DirectoryPath);
			RFAFile file = (RFAFile)m_RFA.RFAFiles[filename];
			string[] path = file.FileName.Split('/');

			try
			{
				// The trailing separator stops a sibling such as C:\out2 from passing the prefix
				// test for a chosen folder of C:\out.
				string baseDir = Path.GetFullPath(m_FolderDialog.DirectoryPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
				string target = Path.GetFullPath(Path.Combine(baseDir, file.FileName.Replace('/', Path.DirectorySeparatorChar)));
				// An entry whose resolved path leaves the chosen folder is refused. For base
				// C:\out\, "a/b.dds" gives C:\out\a\b.dds and passes, while "../b.dds" gives
				// C:\b.dds and fails. The throw lands in the catch below, so the user sees the
				// same error prompt.
				if (!target.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
					throw new IOException("Entry path lies outside the extraction folder");
				// For "textures/wood/oak.dds" the loop creates and enters textures, then wood, and
				// leaves oak.dds for the file itself.
				for (int i = 0; i < path.Length - 1; i++)
				{
					if (!Directory.Exists(path[i])) Directory.CreateDirectory(path[i]);
					Directory.SetCurrentDirectory(path[i]);
				}
				using (FileStream current = new FileStream(path[path.Length - 1], FileMode.Create))
				{
					// FileMode.Create replaces an existing file of that name, and exactly FileSize
					// bytes of the returned data are written.
					current.Write(file.GetOutputData(rfastream), 0, file.FileSize);
				}
			}
			catch
			{
				// Any failure, including a directory that can't be created, ends here; Cancel
				// returns false to stop the whole run.
				DialogResult result = MessageBox.Show("Error writing " + file.FileName + "\n\nPress cancel to stop extracting", "RFA Extractor", MessageBoxButtons.OKCancel);
				if (result == DialogResult.Cancel) return false;
			}
			return true;
		}

		private void menuExtractSel_Click(object sender, System.EventArgs e)
		{
			if (m_RFA == null)
			{
				MessageBox.Show(this, "No RFA to extract from", "RFA Extractor");
				return;
			}
			// An empty selection is reported in the status bar before any folder dialog is shown.
			if (listFiles.SelectedItems.Count == 0)
			{
				statusBar.Text = "No files selected";
				return;
			}
			
			DialogResult result = m_FolderDialog.ShowDialog(this);
			if (result != DialogResult.OK) return;

			if (!Path.IsPathRooted(m_FolderDialog.DirectoryPath))
			{
				MessageBox.Show(this, "Invalid location");
				return;
			}
			FileStream rfaStream;
			try
			{
				rfaStream = new FileStream(m_RFA.FileName, FileMode.Open, FileAccess.Read);
			}
			catch
			{
				MessageBox.Show(this, "Error opening RFA for extraction");
				return;
			}
			foreach (ListViewItem item in listFiles.SelectedItems)
			{
				statusBar.Text = "Extracting " + item.Text;
				if (!ExtractFile(item.Text, rfaStream))
				{
					rfaStream.Close();
					statusBar.Text = "Extraction aborted";
					return;
				}
			}
			rfaStream.Close();
			statusBar.Text = "Extraction complete";
		}

		private void cmenuExtract_Click(object sender, System.EventArgs e)
		{
			// The context menu item reuses the menu handler, so both follow the same checks and
			// extraction path.
			menuExtractSel_Click(sender, e);
		}

		private void menuSelectType_Click(object sender, System.EventArgs e)
		{
			FrmBasicInput Input = new FrmBasicInput();
			Input.Title = "Select files by Type";
			Input.Message = "Enter file extension";
			DialogResult result = Input.ShowDialog(this);
			if (result == DialogResult.Cancel) return;
			// Matching ignores case and accepts input with or without the dot: "DDS" becomes
			// ".dds".
			string extension = Input.UserInput.ToLower();
			if (!extension.StartsWith(".")) extension = "." + extension;
			// Every row is set, either selected or deselected, so any earlier selection is
			// replaced rather than extended.
			foreach (ListViewItem item in listFiles.Items)
			{
				if (Path.GetExtension(item.Text.ToLower()) == extension) item.Selected = true;
				else item.Selected = false;
			}
			if (listFiles.SelectedItems.Count == 0) statusBar.Text = "No files of type " + extension + " found.";
			else statusBar.Text = listFiles.SelectedItems.Count.ToString()+ " file" + (listFiles.SelectedItems.Count==1?"":"s") + " selected.";
		}

		private void menuSelectName_Click(object sender, System.EventArgs e)
		{
			FrmBasicInput Input = new FrmBasicInput();
			Input.Title = "Select file names";
			Input.Message = "Search text";
			DialogResult result = Input.ShowDialog(this);
			if (result == DialogResult.Cancel) return;
			string text = Input.UserInput.ToLower();
			foreach (ListViewItem item in listFiles.Items)
			{
				// This is a case-insensitive substring test; empty search text matches every row,
				// since IndexOf of an empty string returns 0.
				if (item.Text.ToLower().IndexOf(text) >= 0) item.Selected = true;
				else item.Selected = false;
			}
			if (listFiles.SelectedItems.Count == 0) statusBar.Text = "No file names containing '" + text + "' were found.";
			else statusBar.Text = listFiles.SelectedItems.Count.ToString()+ " file" + (listFiles.SelectedItems.Count==1?"":"s") + " selected.";
		}
	}
}
