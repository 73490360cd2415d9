using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using ct_classifier;

namespace BriteFen
{
	/// <summary>
	/// Borderless window over the whole screen that the touch items draw on through
	/// trackedTouchesGfx. Esc ends a free drawing, F1 and F2 mirror x and y.
	/// </summary>
	public class FullScreen : Form
	{
		public PictureBox TrackedTouches;
		public Graphics trackedTouchesGfx;
		public bool m_PressEsc;
		public bool m_PressF1;
		public bool m_PressF2;

		// p_PaintLines and p_Thickness are the drawing style of the caller, which draws itself.
		public FullScreen(int p_Width, int p_Height, bool p_PaintLines, int p_Thickness)
		{
			FormBorderStyle = FormBorderStyle.None;
			StartPosition = FormStartPosition.Manual;
			Location = new Point(0, 0);
			Size = new Size(p_Width, p_Height);
			BackColor = Color.Black;
			ShowInTaskbar = false;
			KeyPreview = true;
			Text = "P-Tool - Touch";

			TrackedTouches = new PictureBox();
			TrackedTouches.Dock = DockStyle.Fill;
			TrackedTouches.BackColor = Color.Black;
			Controls.Add(TrackedTouches);

			trackedTouchesGfx = TrackedTouches.CreateGraphics();
			trackedTouchesGfx.SmoothingMode = SmoothingMode.AntiAlias;
			KeyDown += FullScreen_KeyDown;
		}

		public FullScreen(int p_Width, int p_Height, bool p_PaintLines, ScreenSize p_Size)
			: this(p_Width, p_Height, p_PaintLines, (int)p_Size)
		{
		}

		private void FullScreen_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
				m_PressEsc = true;
			else if (e.KeyCode == Keys.F1)
				m_PressF1 = !m_PressF1;
			else if (e.KeyCode == Keys.F2)
				m_PressF2 = !m_PressF2;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && trackedTouchesGfx != null)
				trackedTouchesGfx.Dispose();
			base.Dispose(disposing);
		}
	}
}
