// Stand-in for the folder dialog of the outside Genghis library, which no package registry serves:
// only the members that FrmMain calls, handing the work on to WinForms' own FolderBrowserDialog.
using System;
using System.Windows.Forms;

namespace Genghis.Windows.Forms
{
	public class FolderNameDialog
	{
		public enum FolderNameFolder
		{
			MyComputer = Environment.SpecialFolder.MyComputer
		}

		private FolderBrowserDialog m_Dialog = new FolderBrowserDialog();

		public string Description
		{
			set { m_Dialog.Description = value; }
		}
		public FolderNameFolder StartLocation
		{
			set { m_Dialog.RootFolder = (Environment.SpecialFolder) value; }
		}
		public string DirectoryPath
		{
			get { return m_Dialog.SelectedPath; }
		}

		public DialogResult ShowDialog(IWin32Window owner)
		{
			return m_Dialog.ShowDialog(owner);
		}
	}
}
