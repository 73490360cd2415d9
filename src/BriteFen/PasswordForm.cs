/*
 * Asks for a password in a fixed dialog. The caller sets the prompt and length limit with
 * setTitle, shows the form modally and reads the typed text afterwards.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BriteFen
{
	/// <summary>
	/// Modal password entry: a masked text box with OK and Cancel.
	/// </summary>
	public class PasswordForm : Form
	{
		private Label label_title;
		private TextBox textBox_password;
		private Button button_ok;
		private Button button_cancel;

		public PasswordForm()
		{
			label_title = new Label();
			textBox_password = new TextBox();
			button_ok = new Button();
			button_cancel = new Button();

			label_title.Location = new Point(12, 12);
			label_title.Size = new Size(220, 16);
			textBox_password.Location = new Point(12, 34);
			textBox_password.Size = new Size(220, 20);
			textBox_password.PasswordChar = '*';
			button_ok.Location = new Point(40, 66);
			button_ok.Text = "OK";
			// Both buttons carry a DialogResult, so clicking either one closes a ShowDialog call
			// with that result. AcceptButton and CancelButton map Enter and Esc to them.
			button_ok.DialogResult = DialogResult.OK;
			button_cancel.Location = new Point(130, 66);
			button_cancel.Text = "Cancel";
			button_cancel.DialogResult = DialogResult.Cancel;

			ClientSize = new Size(246, 100);
			Controls.Add(label_title);
			Controls.Add(textBox_password);
			Controls.Add(button_ok);
			Controls.Add(button_cancel);
			AcceptButton = button_ok;
			CancelButton = button_cancel;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			Text = "P-Tool - Password";
		}

		public void setTitle(string p_Title, int p_MaxLength)
		{
			label_title.Text = p_Title;
			textBox_password.MaxLength = p_MaxLength;
		}

		public string getPasswordText()
		{
			// Returns the text whichever button closed the dialog, so the caller must check the
			// dialog result first.
			return textBox_password.Text;
		}
	}
}
