using System;
using System.Windows.Forms;

namespace testprogram.modules
{
	/// <summary>
	/// A dialog the items show from the program's worker thread: it runs on the thread of its
	/// owner, the main window.
	/// </summary>
	public class OwnedDialog : Form
	{
		public new DialogResult ShowDialog()
		{
			if (Owner != null && Owner.InvokeRequired)
				return (DialogResult)Owner.Invoke(new Func<DialogResult>(base.ShowDialog));
			return base.ShowDialog();
		}
	}
}
