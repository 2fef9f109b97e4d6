/*
 * Drives FrmMain through its menu items and reads its private controls and fields by reflection.
 * Each test gets a freshly shown form and a unique temp folder with an "out" subfolder, and
 * Dispose removes both. A modal dialog blocks the click that opened it, so Answer queues replies
 * and a WinForms timer, ticking inside that dialog's message loop, records each new dialog's text
 * in m_Shown and presses one of its buttons. Tests then compare list rows, status text and the
 * files written under m_Out. The assembly attribute turns off parallel runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RFA_Extractor.Tests
{
	public class FrmMainTests : IDisposable
	{
		/// <summary>
		/// Code page 28591 is ISO-8859-1, which maps each byte to one char, so Read sees the
		/// extracted bytes unchanged.
		/// </summary>
		private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
		/// <summary>
		/// Ten bytes in Latin-1, matching the unpacked size in the row "readme.txt 30 10".
		/// </summary>
		private static readonly string Readme = "About \u00e9t\u00e9\n";
		/// <summary>
		/// 12 chars times 50 gives 600, and Level's 45 chars times 20 gives 900, the sizes in the
		/// expected rows.
		/// </summary>
		private static readonly string Notes = Repeat("hello world\n", 50);
		private static readonly string Level = Repeat("The quick brown fox jumps over the lazy dog. ", 20);

		private FrmMain m_Form;
		private string m_StartDirectory;
		private string m_Root;
		private string m_Out;
		/// <summary>
		/// Created by the first Answer call of a test and disposed in Dispose.
		/// </summary>
		private Timer m_Timer;
		private Queue<string> m_Answers = new Queue<string>();
		/// <summary>
		/// Skipped while it stays visible, so one dialog is not answered twice.
		/// </summary>
		private Form m_Answered;
		/// <summary>
		/// Each answered dialog's text, in order: a message box's text, otherwise the window title.
		/// </summary>
		private List<string> m_Shown = new List<string>();

		public FrmMainTests()
		{
			// Saved so Dispose can put the current directory back after the test.
			m_StartDirectory = Environment.CurrentDirectory;
			m_Root = Path.Combine(Path.GetTempPath(), "rfa-tests-" + Guid.NewGuid().ToString("N"));
			m_Out = Path.Combine(m_Root, "out");
			Directory.CreateDirectory(m_Out);
			m_Form = new FrmMain();
			m_Form.Show();
		}

		public void Dispose()
		{
			if (m_Timer != null) m_Timer.Dispose();
			m_Form.Dispose();
			Environment.CurrentDirectory = m_StartDirectory;
			Directory.Delete(m_Root, true);
		}

		private static string Repeat(string text, int count)
		{
			// Insert with a count puts that many copies at index 0, so Repeat("ab", 3) gives
			// "ababab".
			return new StringBuilder().Insert(0, text, count).ToString();
		}

		private static object Field(object owner, string name)
		{
			// A misspelt name makes GetField return null, and GetValue then throws
			// NullReferenceException.
			return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
		}

		private ListView List
		{
			get { return (ListView) Field(m_Form, "listFiles"); }
		}

		private string Status
		{
			get { return ((StatusBar) Field(m_Form, "statusBar")).Text; }
		}

		/// <summary>
		/// PerformClick runs the handler synchronously, so a click that opens a modal dialog
		/// returns only after the timer closes it.
		/// </summary>
		private void Click(string menuItem)
		{
			((MenuItem) Field(m_Form, menuItem)).PerformClick();
		}

		// Answers the modal dialogs that the next click opens, in turn: null presses Cancel where
		// the dialog has it, any other answer is typed into an input box and then presses OK. A
		// dialog beyond the answers is answered with null.
		private void Answer(params string[] answers)
		{
			foreach (string answer in answers) m_Answers.Enqueue(answer);
			// Cleared so a dialog object shown again by this click is answered again.
			m_Answered = null;
			// One timer serves the whole test; later calls only add answers.
			if (m_Timer != null) return;
			m_Timer = new Timer();
			m_Timer.Interval = 100;
			m_Timer.Tick += delegate
			{
				foreach (Form dialog in Application.OpenForms)
				{
					if (dialog == m_Form || dialog == m_Answered || !dialog.Visible) continue;
					m_Answered = dialog;
					FieldInfo message = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
					m_Shown.Add(message != null ? (string) message.GetValue(dialog) : dialog.Text);
					// An empty queue yields null, which means Cancel.
					string answer = m_Answers.Count > 0 ? m_Answers.Dequeue() : null;
					foreach (Control control in dialog.Controls)
						if (dialog is FrmBasicInput && control is TextBox) control.Text = answer;
					((IButtonControl) (answer == null && dialog.CancelButton != null ? dialog.CancelButton : dialog.AcceptButton)).PerformClick();
					// One dialog per tick, so a dialog opened by this answer is handled on a later
					// tick.
					return;
				}
			};
			m_Timer.Start();
		}

		private void Open(string path, params string[] answers)
		{
			((OpenFileDialog) Field(m_Form, "OpenDialog")).FileName = path;
			// The first answer goes to the file dialog itself, so Open(path, "OK", "OK") accepts
			// the file and then the message box that follows.
			Answer(answers.Length == 0 ? new[] { "OK" } : answers);
			Click("menuFileOpen");
		}

		private static string Archive(string name)
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);
		}

		private static FileStream Reading(string name)
		{
			return new FileStream(Archive(name), FileMode.Open, FileAccess.Read, FileShare.Read);
		}

		private void Extract(string menuItem, params string[] prompts)
		{
			((FolderBrowserDialog) Field(Field(m_Form, "m_FolderDialog"), "m_Dialog")).SelectedPath = m_Out;
			Answer("OK");
			// The folder dialog takes the "OK" queued before these prompts, which answer the
			// dialogs after it.
			Answer(prompts);
			Click(menuItem);
		}

		private string Read(string entry)
		{
			return File.ReadAllText(Path.Combine(m_Out, entry), Latin1);
		}

		private List<string> Rows()
		{
			List<string> rows = new List<string>();
			foreach (ListViewItem item in List.Items)
				rows.Add(item.Text + " " + item.SubItems[1].Text + " " + item.SubItems[2].Text);
			return rows;
		}

		private List<string> Selected()
		{
			List<string> names = new List<string>();
			foreach (ListViewItem item in List.SelectedItems) names.Add(item.Text);
			names.Sort(StringComparer.Ordinal);
			return names;
		}

		private void Select(params string[] names)
		{
			// Items not named are deselected.
			foreach (ListViewItem item in List.Items) item.Selected = Array.IndexOf(names, item.Text) >= 0;
		}

		private List<string> Written(string folder)
		{
			List<string> files = new List<string>();
			foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
				files.Add(file.Substring(folder.Length + 1).Replace(Path.DirectorySeparatorChar, '/'));
			files.Sort(StringComparer.Ordinal);
			return files;
		}

		[Fact]
		public void OpenListsEveryEntrySortedWithItsSizes()
		{
			string path = Archive("packed.rfa");
			Open(path);

			Assert.Equal(new[] { "data/maps/level.con 93 900", "data/notes.TXT 55 600", "readme.txt 30 10" }, Rows());
			Assert.Equal("RFA Extractor - " + path, m_Form.Text);
			Assert.Equal("Loaded 3 files in " + path, Status);
		}

		[Fact]
		public void OpenRejectsWhatIsNoArchiveAndCancelChangesNothing()
		{
			// Cancel at the file dialog leaves no archive and the bare title.
			Open(Archive("plain.rfa"), (string) null);
			Assert.Null(Field(m_Form, "m_RFA"));
			Assert.Equal("RFA Extractor", m_Form.Text);

			Open(Archive("plain.rfa"));
			// Cancelling a second open keeps the archive already loaded.
			Open(Archive("packed.rfa"), (string) null);
			Assert.Equal("RFA Extractor - " + Archive("plain.rfa"), m_Form.Text);
			Assert.Equal(Archive("plain.rfa"), ((RFA) Field(m_Form, "m_RFA")).FileName);

			string text = Path.Combine(m_Root, "notes.rfa");
			File.WriteAllText(text, "no archive here");
			m_Shown.Clear();
			// Text that is no archive shows the load error after the file dialog, and m_RFA stays
			// null.
			Open(text, "OK", "OK");
			Assert.Equal(new[] { "Open RFA File", "Error while loading RFA" }, m_Shown);
			Assert.Null(Field(m_Form, "m_RFA"));
		}

		[Fact]
		public void ExitClosesTheWindow()
		{
			Click("menuFileExit");

			Assert.True(m_Form.IsDisposed);
		}

		[Theory]
		[InlineData("plain.rfa")]
		[InlineData("packed.rfa")]
		public void ExtractAllWritesEveryEntryIntoItsSubfolders(string archive)
		{
			// Another program reading the archive lets others only read it, as a read-only file does.
			using (Reading(archive))
			{
				Open(Archive(archive));
				Extract("menuExtractAll");
			}

			// Both archives give the same three files under their subfolders.
			Assert.Equal(new[] { "data/maps/level.con", "data/notes.TXT", "readme.txt" }, Written(m_Out));
			Assert.Equal(Level, Read("data/maps/level.con"));
			Assert.Equal(Notes, Read("data/notes.TXT"));
			Assert.Equal(Readme, Read("readme.txt"));
			Assert.Equal("Extraction complete", Status);
		}

		[Theory]
		[InlineData("menuExtractSel")]
		[InlineData("cmenuExtract")]
		public void ExtractSelectedWritesOnlyTheSelectedEntries(string menuItem)
		{
			using (Reading("packed.rfa"))
			{
				Open(Archive("packed.rfa"));
				Select("data/notes.TXT", "readme.txt");
				Extract(menuItem);
			}

			Assert.Equal(new[] { "data/notes.TXT", "readme.txt" }, Written(m_Out));
			Assert.Equal(Notes, Read("data/notes.TXT"));
			Assert.Equal("Extraction complete", Status);
		}

		[Fact]
		public void ExtractStopsWithoutArchiveOrSelectionAndAsksAboutEntriesOutsideTheFolder()
		{
			// Two OKs, one for each "No RFA" message box the two clicks open.
			Answer("OK", "OK");
			Click("menuExtractAll");
			Click("menuExtractSel");
			Assert.Equal(new[] { "No RFA to extract from", "No RFA to extract from" }, m_Shown);

			Open(Archive("escape.rfa"));
			Click("menuExtractSel");
			// With nothing selected the status bar changes and no dialog appears.
			Assert.Equal("No files selected", Status);

			m_Shown.Clear();
			// Cancel at the write error for "../escape.txt" stops the run, and m_Root, the parent
			// of m_Out, stays empty.
			Extract("menuExtractAll", (string) null);
			Assert.Equal(new[] { "Browse For Folder", "Error writing ../escape.txt\n\nPress cancel to stop extracting" }, m_Shown);
			Assert.Equal("Extraction aborted", Status);
			Assert.Empty(Written(m_Root));

			// OK skips the failing entry and extraction goes on to inside.txt.
			Extract("menuExtractAll", "OK");
			Assert.Equal("Extraction complete", Status);
			Assert.Equal(new[] { "out/inside.txt" }, Written(m_Root));
		}

		[Fact]
		public void SelectByTypeSelectsThatExtensionInAnyCase()
		{
			Open(Archive("plain.rfa"));

			// "TXT" matches both ".TXT" and ".txt".
			Answer("TXT");
			Click("menuSelectType");
			Assert.Equal(new[] { "data/notes.TXT", "readme.txt" }, Selected());
			Assert.Equal("2 files selected.", Status);

			// A leading dot is accepted, and the new selection replaces the old one.
			Answer(".con");
			Click("menuSelectType");
			Assert.Equal(new[] { "data/maps/level.con" }, Selected());
			Assert.Equal("1 file selected.", Status);

			Answer((string) null);
			Click("menuSelectType");
			Assert.Equal(new[] { "data/maps/level.con" }, Selected());

			// No match clears the selection, and the status shows the extension with its dot.
			Answer("xyz");
			Click("menuSelectType");
			Assert.Empty(Selected());
			Assert.Equal("No files of type .xyz found.", Status);
		}

		[Fact]
		public void SelectByNameSelectsNamesContainingTheText()
		{
			Open(Archive("plain.rfa"));

			// Matches case-insensitively anywhere in the name.
			Answer("NOTES");
			Click("menuSelectName");
			Assert.Equal(new[] { "data/notes.TXT" }, Selected());

			Answer((string) null);
			Click("menuSelectName");
			Assert.Equal(new[] { "data/notes.TXT" }, Selected());

			// Empty text matches every name.
			Answer("");
			Click("menuSelectName");
			Assert.Equal(3, Selected().Count);
			Assert.Equal("3 files selected.", Status);
		}

		[Fact]
		public void AboutOpensOverTheWindowAndOkClosesIt()
		{
			Answer("OK");
			Click("menuAbout");

			// Recorded by its title "About", as it is no message box.
			Assert.Equal(new[] { "About" }, m_Shown);
		}
	}
}
