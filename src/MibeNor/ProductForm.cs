/*
 * Main window of the tool. A 250 ms timer polls the device monitor and keeps the connection label
 * current. The buttons open a program file, edit it in PTool_Params, run it, save the golden file
 * or open the utool window, all on the one SelsatiaDevice created here. Running decrypts
 * m_ProgramFile to a side file, loads that into a fresh TestProgram and deletes it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using BriteFen;
using ct_device;
using testprogram;

namespace MibeNor
{
	/// <summary>
	/// The main window: connects the controller, opens, edits and runs a test program, saves the
	/// golden file and opens the utool window.
	/// </summary>
	partial class ProductForm
	{
		public const string SETTINGS_FILE = "ptool_settings.ini";

		private SelsatiaDevice m_SelsatiaDevice;
		private string m_ProgramFile;
		private Label label_device;
		private Label label_program;
		private Label label_result;
		private Button button_open;
		private Button button_edit;
		private Button button_run;
		private Button button_golden;
		private Button button_utool;
		private ProgressBar progressBar1;
		private RichTextBox richTextBox_console;
		private Panel panel_touches;
		private Timer timer_monitor;

		public ProductForm()
		{
			InitializeComponent();
			m_SelsatiaDevice = new SelsatiaDevice();
			// The password is read once at start, so later edits to the settings file take effect
			// only on the next start.
			m_SelsatiaDevice.m_DefinedPSW = ReadPassword();
			timer_monitor.Start();
		}

		/// <summary>
		/// The three arrays are matched by index, so each button, its caption and its handler must
		/// sit at the same position. Buttons are 112 px apart, e.g. index 3 (GOLDEN) lands at x =
		/// 348.
		/// </summary>
		private void InitializeComponent()
		{
			label_device = new Label();
			label_program = new Label();
			label_result = new Label();
			button_open = new Button();
			button_edit = new Button();
			button_run = new Button();
			button_golden = new Button();
			button_utool = new Button();
			progressBar1 = new ProgressBar();
			richTextBox_console = new RichTextBox();
			panel_touches = new Panel();
			timer_monitor = new Timer();

			label_device.Location = new Point(12, 12);
			label_device.Size = new Size(420, 18);
			label_device.Text = "Device: not connected";
			label_program.Location = new Point(12, 34);
			label_program.Size = new Size(560, 18);
			label_program.Text = "Program: (none)";
			Button[] buttons = { button_open, button_edit, button_run, button_golden, button_utool };
			string[] texts = { "OPEN", "EDIT", "RUN", "GOLDEN", "UTOOL" };
			EventHandler[] handlers = { button_open_Click, button_edit_Click, button_run_Click, button_golden_Click, button_utool_Click };
			for (int i = 0; i < buttons.Length; i++)
			{
				buttons[i].Location = new Point(12 + i * 112, 60);
				buttons[i].Size = new Size(100, 32);
				buttons[i].Name = "button_" + texts[i].ToLower();
				buttons[i].Text = texts[i];
				buttons[i].Click += handlers[i];
			}
			progressBar1.Location = new Point(12, 102);
			progressBar1.Size = new Size(548, 18);
			label_result.Location = new Point(12, 126);
			label_result.Size = new Size(548, 18);
			label_result.Text = "Tested: 0   Passed: 0   Failed: 0";
			richTextBox_console.Location = new Point(12, 150);
			richTextBox_console.Size = new Size(548, 300);
			richTextBox_console.ReadOnly = true;
			panel_touches.Location = new Point(12, 456);
			panel_touches.Size = new Size(548, 60);
			panel_touches.BorderStyle = BorderStyle.FixedSingle;
			timer_monitor.Interval = 250;
			timer_monitor.Tick += timer_monitor_Tick;

			ClientSize = new Size(572, 528);
			Controls.AddRange(new Control[] { label_device, label_program, label_result, progressBar1, richTextBox_console, panel_touches });
			Controls.AddRange(buttons);
			FormBorderStyle = FormBorderStyle.FixedSingle;
			MaximizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			Text = "P-Tool";
			FormClosed += ProductForm_FormClosed;
		}

		// The editor's insert password: "Password=" in the settings file beside the program, 8 characters.
		private static byte[] ReadPassword()
		{
			string password = "";
			string file = Module1.AppendCurrentPath(SETTINGS_FILE);
			if (File.Exists(file))
			{
				foreach (string line in File.ReadAllLines(file))
				{
					// If several "Password=" lines exist, the last one wins, with surrounding
					// spaces trimmed.
					if (line.StartsWith("Password="))
						password = line.Substring("Password=".Length).Trim();
				}
			}
			// The result is always 8 bytes: short passwords are space padded and long ones cut.
			// For example, "abc" gives "abc" plus five spaces, and a missing file or line gives
			// eight spaces.
			return System.Text.Encoding.ASCII.GetBytes(password.PadRight(8).Substring(0, 8));
		}

		// The device monitor: connects the controller when it comes and answers the reboot handshake.
		private void timer_monitor_Tick(object sender, EventArgs e)
		{
			m_SelsatiaDevice.MonitorDevice();
			// The firmware id is shown only while DeviceBootReady is set; otherwise the label says
			// not connected.
			label_device.Text = m_SelsatiaDevice.DeviceBootReady ? "Device: " + m_SelsatiaDevice.get_fwIdString() : "Device: not connected";
		}

		private void CatchMonitorReset(object sender, EventArgs e)
		{
			label_device.Text = "Device: rebooting ...";
		}

		private void EnableButtons(bool p_Enabled)
		{
			button_open.Enabled = button_edit.Enabled = button_run.Enabled = button_golden.Enabled = button_utool.Enabled = p_Enabled;
		}

		private void SetProgramFile(string p_FileName)
		{
			m_ProgramFile = p_FileName;
			label_program.Text = "Program: " + p_FileName;
		}

		private void button_open_Click(object sender, EventArgs e)
		{
			OpenFileDialog openFileDlg = new OpenFileDialog();
			openFileDlg.InitialDirectory = Module1.GetCurrentPath();
			openFileDlg.Title = "Open Test Program";
			openFileDlg.Filter = PTool_Params.PROGRAM_FILTER;
			if (openFileDlg.ShowDialog() == DialogResult.OK)
				SetProgramFile(openFileDlg.FileName);
			openFileDlg.Dispose();
			// Without a window manager nothing gives the focus back, and the console can't be selected.
			Focus();
		}

		private void button_edit_Click(object sender, EventArgs e)
		{
			PTool_Params editor = new PTool_Params(m_SelsatiaDevice, richTextBox_console, progressBar1);
			// With no program opened, the editor is preset with an empty name. After the editor
			// closes, a name saved through Save As becomes this window's program.
			editor.Preset(m_ProgramFile ?? "");
			editor.ShowDialog();
			if (!String.IsNullOrEmpty(editor.getNewFileName()))
				SetProgramFile(editor.getNewFileName());
			editor.Dispose();
		}

		/// <summary>
		/// Loads the program file into a new TestProgram on this device, runs it once and shows
		/// the counts; the datalog gets the logged items and the result.
		/// </summary>
		private void button_run_Click(object sender, EventArgs e)
		{
			TestProgram program = new TestProgram();
			program.m_SelsatiaDevice = m_SelsatiaDevice;
			program.WindowHandle = Handle;
			program.m_MainFormHandle = Handle;
			// A file that is missing or fails to decrypt stops the run with the same warning as
			// having no file at all.
			if (m_ProgramFile == null || !Module1.Decrypt_file(m_ProgramFile))
			{
				MessageBox.Show("Warning: Open a test program first !!", "P-Tool", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return;
			}
			using (FileStream fs = new FileStream(Module1.Dec_fileName(m_ProgramFile), FileMode.Open))
				program.loadProgram(fs);
			// The decrypted copy is removed right after loadProgram reads it.
			File.Delete(Module1.Dec_fileName(m_ProgramFile));
			program.EventTPMonitorReset += CatchMonitorReset;

			// All five buttons stay disabled from setup until Execute and StopLot return; then the
			// counts are shown.
			EnableButtons(false);
			program.PrepareEnv(panel_touches, this, Module1.GetSystemMetrics(0), Module1.GetSystemMetrics(1));
			program.DefProgress(progressBar1, richTextBox_console);
			program.DefConnection(button_run);
			program.getPIDVID();
			program.StartLot("");
			program.Execute(false);
			program.StopLot();
			label_result.Text = "Tested: " + program.Tested + "   Passed: " + program.Passed + "   Failed: " + program.Failed;
			EnableButtons(true);
		}

		private void button_golden_Click(object sender, EventArgs e)
		{
			TestProgram program = new TestProgram();
			program.m_SelsatiaDevice = m_SelsatiaDevice;
			EnableButtons(false);
			bool saved = program.SaveGoldenFile();
			richTextBox_console.Text = program.getConsole() + Environment.NewLine + (saved ? "Golden file saved: " + Module1.AppendCurrentPath(testprogram.testitem.OpenShort.GOLDEN_FILE) : "Golden file not saved.");
			EnableButtons(true);
		}

		private void button_utool_Click(object sender, EventArgs e)
		{
			toolForm utool = new toolForm(m_SelsatiaDevice);
			utool.ShowDialog(this);
			utool.Dispose();
		}

		private void ProductForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			// The timer stops before the device is disposed, so no later tick polls it.
			timer_monitor.Stop();
			m_SelsatiaDevice.Dispose();
		}
	}
}
