/*
 * Modal dialog that asks for a DX/DY pair: the caller constructs it, sets the Min_ and Max_
 * fields, shows it, and then reads Input_Width and Input_Height, which the FormClosed handler
 * fills.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using ct_device;

namespace testprogram.modules
{
	/// <summary>
	/// Entry of the DX/DY shift: width and height between Min_ and Max_. OK gives
	/// Input_Width/Input_Height, Cancel gives 999999 in both. The device is its caller's.
	/// </summary>
	public class DxDyEntry : OwnedDialog
	{
		public double Max_Width;
		public double Max_Height;
		public double Min_Width;
		public double Min_Height;
		public double Input_Width;
		public double Input_Height;

		private NumericUpDown numericUpDown_width;
		private NumericUpDown numericUpDown_height;
		private Button button_ok;
		private Button button_cancel;

		public DxDyEntry(SelsatiaDevice p_SelsatiaDevice)
		{
			Label label_width = new Label();
			Label label_height = new Label();
			numericUpDown_width = new NumericUpDown();
			numericUpDown_height = new NumericUpDown();
			button_ok = new Button();
			button_cancel = new Button();

			label_width.Text = "DX (Width)";
			label_width.Location = new Point(12, 16);
			label_height.Text = "DY (Height)";
			label_height.Location = new Point(12, 46);
			numericUpDown_width.Location = new Point(120, 14);
			numericUpDown_height.Location = new Point(120, 44);
			numericUpDown_width.DecimalPlaces = 2;
			numericUpDown_height.DecimalPlaces = 2;
			numericUpDown_width.Increment = 0.01M;
			numericUpDown_height.Increment = 0.01M;
			button_ok.Text = "OK";
			button_ok.Location = new Point(30, 80);
			// Each button's DialogResult closes the form with that result, and AcceptButton and
			// CancelButton map Enter and Escape to the two buttons.
			button_ok.DialogResult = DialogResult.OK;
			button_cancel.Text = "Cancel";
			button_cancel.Location = new Point(130, 80);
			button_cancel.DialogResult = DialogResult.Cancel;

			ClientSize = new Size(250, 116);
			Controls.AddRange(new Control[] { label_width, label_height, numericUpDown_width, numericUpDown_height, button_ok, button_cancel });
			AcceptButton = button_ok;
			CancelButton = button_cancel;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			Text = "P-Tool - DX/DY";
			Shown += DxDyEntry_Shown;
			FormClosed += DxDyEntry_FormClosed;
		}

		private void DxDyEntry_Shown(object sender, EventArgs e)
		{
			// The ranges are applied on Shown, so values the caller writes to Min_ and Max_ after
			// construction still take effect; NumericUpDown then keeps its value inside the new
			// range.
			numericUpDown_width.Minimum = (decimal)Min_Width;
			numericUpDown_width.Maximum = (decimal)Max_Width;
			numericUpDown_height.Minimum = (decimal)Min_Height;
			numericUpDown_height.Maximum = (decimal)Max_Height;
		}

		private void DxDyEntry_FormClosed(object sender, FormClosedEventArgs e)
		{
			// Any close other than OK takes the 999999 branch, including the window's close box,
			// which leaves DialogResult as Cancel.
			if (DialogResult == DialogResult.OK)
			{
				// The decimal value converts back to double, so a width entered as 12.34 comes
				// back as 12.34, inside the Min_..Max_ range set on Shown.
				Input_Width = (double)numericUpDown_width.Value;
				Input_Height = (double)numericUpDown_height.Value;
			}
			else
			{
				Input_Width = 999999;
				Input_Height = 999999;
			}
		}
	}
}
