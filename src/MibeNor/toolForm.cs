/*
 * Runs a single utool item on the controller that the main window passes in. The user picks a
 * mode, a sub type and a file. Each EXECUTE builds a fresh TestProgram holding only that item,
 * sets it up with this window's touch panel, progress bar and result box, and runs it once. The
 * device is shared with the caller and is not disposed here.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using ct_device;
using testprogram;

namespace MibeNor
{
	/// <summary>
	/// The utool window: one item from mode, sub type and file name (see
	/// TestProgram.addUtoolItem), run on the connected controller.
	/// </summary>
	partial class toolForm
	{
		private SelsatiaDevice m_SelsatiaDevice;
		private ComboBox comboBox_mode;
		private NumericUpDown numericUpDown_subType;
		private TextBox textBox_fileName;
		private Button button_browse;
		private Button button_execute;
		private ProgressBar progressBar1;
		private RichTextBox richTextBox_result;
		private Panel panel_touches;

		public toolForm(SelsatiaDevice p_SelsatiaDevice)
		{
			m_SelsatiaDevice = p_SelsatiaDevice;
			comboBox_mode = new ComboBox();
			numericUpDown_subType = new NumericUpDown();
			textBox_fileName = new TextBox();
			button_browse = new Button();
			button_execute = new Button();
			progressBar1 = new ProgressBar();
			richTextBox_result = new RichTextBox();
			panel_touches = new Panel();
			Label label_mode = new Label();
			Label label_subType = new Label();
			Label label_fileName = new Label();

			label_mode.Text = "Mode";
			label_mode.Location = new Point(12, 15);
			comboBox_mode.DropDownStyle = ComboBoxStyle.DropDownList;
			// Each item's first character is the mode number that execute parses, so it must stay
			// a single digit. The listed modes are 0, 2, 3 and 4.
			comboBox_mode.Items.AddRange(new object[] { "0: Firmware", "2: Touch Panel", "3: Flash (XML)", "4: Draw Test" });
			// DropDownList with an index set means Text is always one of the items, so execute
			// always has a leading digit to read.
			comboBox_mode.SelectedIndex = 0;
			comboBox_mode.Location = new Point(110, 12);
			comboBox_mode.Size = new Size(160, 21);
			label_subType.Text = "Sub Type";
			label_subType.Location = new Point(12, 45);
			numericUpDown_subType.Location = new Point(110, 42);
			// Sub types run from the default minimum of 0 to 99.
			numericUpDown_subType.Maximum = 99;
			label_fileName.Text = "File Name";
			label_fileName.Location = new Point(12, 75);
			textBox_fileName.Location = new Point(110, 72);
			textBox_fileName.Size = new Size(250, 20);
			button_browse.Text = "...";
			button_browse.Location = new Point(366, 71);
			button_browse.Size = new Size(30, 22);
			button_browse.Click += button_browse_Click;
			button_execute.Text = "EXECUTE";
			button_execute.Location = new Point(12, 104);
			button_execute.Size = new Size(100, 30);
			button_execute.Click += button_execute_Click;
			progressBar1.Location = new Point(120, 108);
			progressBar1.Size = new Size(276, 20);
			richTextBox_result.Location = new Point(12, 142);
			richTextBox_result.Size = new Size(384, 60);
			richTextBox_result.ReadOnly = true;
			panel_touches.Location = new Point(12, 208);
			panel_touches.Size = new Size(384, 30);

			ClientSize = new Size(408, 248);
			Controls.AddRange(new Control[] { label_mode, comboBox_mode, label_subType, numericUpDown_subType, label_fileName, textBox_fileName, button_browse, button_execute, progressBar1, richTextBox_result, panel_touches });
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			// CenterParent centers the window over the main window, which opens it with
			// ShowDialog(this).
			StartPosition = FormStartPosition.CenterParent;
			Text = "P-Tool - UTool";
		}

		private void button_browse_Click(object sender, EventArgs e)
		{
			OpenFileDialog openFileDlg = new OpenFileDialog();
			openFileDlg.InitialDirectory = Module1.GetCurrentPath();
			// No filter is set, so any file can be chosen; the path is only copied into the box.
			if (openFileDlg.ShowDialog() == DialogResult.OK)
				textBox_fileName.Text = openFileDlg.FileName;
			openFileDlg.Dispose();
		}

		private void button_execute_Click(object sender, EventArgs e)
		{
			TestProgram program = new TestProgram();
			program.m_SelsatiaDevice = m_SelsatiaDevice;
			program.WindowHandle = Handle;
			program.m_MainFormHandle = Handle;
			int subType;
			// The box's text is parsed first, so a number typed but not yet committed is used.
			// Value serves only when the text does not parse.
			if (!int.TryParse(numericUpDown_subType.Text, out subType))
				subType = (int)numericUpDown_subType.Value;
			// The mode is the first character of the selected item, e.g. "3: Flash (XML)" gives 3.
			program.addUtoolItem(int.Parse(comboBox_mode.Text.Substring(0, 1)), subType, textBox_fileName.Text, false);
			// EXECUTE stays disabled while Execute(false) runs and is enabled again once it
			// returns.
			button_execute.Enabled = false;
			program.PrepareEnv(panel_touches, this, Module1.GetSystemMetrics(0), Module1.GetSystemMetrics(1));
			program.DefProgress(progressBar1, richTextBox_result);
			program.Execute(false);
			button_execute.Enabled = true;
		}
	}
}
