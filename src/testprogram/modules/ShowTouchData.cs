/*
 * Samples the device's image on a 50 ms timer, turns the panel's part of each frame into a bitmap
 * with one pixel per cell, and keeps a running max, min, mean and deviation over every value it
 * draws. The calls go in this order: PreSetEnv allocates the buffers and picks the image source,
 * showing the dialog starts the timer, and PreClrEnv runs after it closes. Each tick stores the
 * frame in the history, builds the shown values in Sample, reads touch reports when m_Display is
 * set, and paints in Draw.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using ct_device;

namespace testprogram.modules
{
	/// <summary>
	/// Live view of the device's frames on the panel's channels, and with m_Display its
	/// touches. It keeps statistics over what it showed and closes by itself after
	/// m_TimeoutExit seconds when that is above 0.
	/// </summary>
	public class ShowTouchData : OwnedDialog
	{
		/// <summary>
		/// These frames feed the average and deviation modes; the slots are reused in turn, so the
		/// oldest frame is overwritten.
		/// </summary>
		private const int HISTORY = 8;

		// Set by the caller before PreSetEnv.
		public bool m_Display;
		public int m_JetColor;          // > 0: jet colours, else grey
		public int m_ShowType;          // sampling: 0 none, 1 average, 2 standard deviation
		public int m_ShowRange;         // 0 absolute, 1 relative to the frame
		public int m_ShowData;
		public int m_TimeoutExit;       // seconds, 0: until closed
		public int m_Max_Limit;
		public int m_Min_Limit;
		public int m_Avg_Limit;
		public int m_StdDev_Limit;
		public int m_Gaussian_Mode = 1; // 1 processed image (Show Touch Data leaves it), 0 reference image

		// Results over what was shown.
		public int m_reg_max;
		public int m_reg_min;
		public double m_reg_mean;
		public double m_reg_std;
		public int[] m_finger_X_End = new int[10];
		public int[] m_finger_Y_End = new int[10];
		public ushort m_TimeStamp16_End;
		public uint m_TimeStamp32_End;
		public double m_TimeStampSec_End;

		private SelsatiaDevice m_SelsatiaDevice;
		private PictureBox pictureBox_frame;
		private Label label_stats;
		private Timer timer_refresh;
		private TouchesContainer m_Touches;
		private ushort[] m_Frame;
		private ushort[][] m_History;
		private int m_Frames;
		private double m_Sum;
		private double m_SumSquares;
		private long m_Count;
		/// <summary>
		/// Counts how many times the 16-bit report time stamp has gone backwards; it extends the
		/// stamp to 32 bits.
		/// </summary>
		private uint m_Wraps;
		private int m_StartTick;

		public ShowTouchData(SelsatiaDevice p_SelsatiaDevice)
		{
			m_SelsatiaDevice = p_SelsatiaDevice;
			pictureBox_frame = new PictureBox();
			pictureBox_frame.Dock = DockStyle.Fill;
			pictureBox_frame.SizeMode = PictureBoxSizeMode.StretchImage;
			label_stats = new Label();
			label_stats.Dock = DockStyle.Bottom;
			label_stats.Height = 36;
			Button button_close = new Button();
			button_close.Text = "CLOSE";
			button_close.Dock = DockStyle.Right;
			button_close.Click += (sender, e) => Close();
			label_stats.Controls.Add(button_close);
			timer_refresh = new Timer();
			timer_refresh.Interval = 50;
			timer_refresh.Tick += timer_refresh_Tick;
			Controls.Add(pictureBox_frame);
			Controls.Add(label_stats);
			ClientSize = new Size(480, 360);
			StartPosition = FormStartPosition.CenterScreen;
			Text = "P-Tool - Touch Data";
			FormClosing += ShowTouchData_FormClosing;
			Shown += ShowTouchData_Shown;
		}

		// Clears the results and selects the image to read.
		public void PreSetEnv()
		{
			// Every tick uses these buffers, so PreSetEnv must run before the dialog is shown.
			m_Touches = new TouchesContainer(m_SelsatiaDevice.nTouchesMax);
			m_Frame = new ushort[m_SelsatiaDevice.FrameWidth * m_SelsatiaDevice.FrameHeight];
			m_History = new ushort[HISTORY][];
			m_Frames = 0;
			m_Sum = m_SumSquares = 0;
			m_Count = 0;
			m_reg_max = 0;
			m_reg_min = 0;
			m_reg_mean = m_reg_std = 0;
			Array.Clear(m_finger_X_End, 0, 10);
			Array.Clear(m_finger_Y_End, 0, 10);
			m_TimeStamp16_End = 0;
			m_TimeStamp32_End = 0;
			m_TimeStampSec_End = 0;
			m_Wraps = 0;
			// m_Gaussian_Mode 1 selects image source 1 and any other value selects source 2;
			// PreClrEnv sets it back to 0.
			m_SelsatiaDevice.currentImgSrc = (ushort)(m_Gaussian_Mode == 1 ? 1 : 2);
			if (m_Display)
				m_SelsatiaDevice.ControllerSendCommand(0x00, 0x00ff);
		}

		private void ShowTouchData_Shown(object sender, EventArgs e)
		{
			m_StartTick = Environment.TickCount;
			timer_refresh.Start();
		}

		public void PreClrEnv()
		{
			timer_refresh.Stop();
			m_SelsatiaDevice.currentImgSrc = 0;
		}

		private void ShowTouchData_FormClosing(object sender, FormClosingEventArgs e)
		{
			timer_refresh.Stop();
		}

		private void timer_refresh_Tick(object sender, EventArgs e)
		{
			// With m_TimeoutExit 5, the dialog closes on the first tick that comes at least 5000
			// ms after Shown.
			if (m_TimeoutExit > 0 && Environment.TickCount - m_StartTick >= m_TimeoutExit * 1000)
			{
				timer_refresh.Stop();
				Close();
				return;
			}
			if (!m_SelsatiaDevice.updateImageData())
				return;
			m_SelsatiaDevice.ControllerGetImg(m_Frame, false);
			// The copy is needed because m_Frame is passed again to ControllerGetImg on the next
			// tick; the ninth frame (m_Frames 8) goes to slot 0 and replaces the oldest.
			m_History[m_Frames++ % HISTORY] = (ushort[])m_Frame.Clone();
			double[] shown = Sample();
			if (m_Display)
				ReadTouches();
			Draw(shown);
		}

		// The panel's cells of the frame, or their average or deviation over the last frames.
		private double[] Sample()
		{
			int width = m_SelsatiaDevice.FrameWidth;
			int columns = m_SelsatiaDevice.LastCS - m_SelsatiaDevice.FirstCS + 1;
			int rows = m_SelsatiaDevice.LastCD - m_SelsatiaDevice.FirstCD + 1;
			// This is at least 1, since m_Frames is raised before Sample runs; until eight frames
			// have come in, only the filled slots are used.
			int frames = Math.Min(m_Frames, HISTORY);
			double[] shown = new double[columns * rows];
			for (int r = 0; r < rows; r++)
			{
				for (int c = 0; c < columns; c++)
				{
					// Frame index of panel cell (r, c): with width 20, FirstCS 2 and FirstCD 1,
					// cell (0, 0) is 1 * 20 + 2 = 22.
					int cell = (r + m_SelsatiaDevice.FirstCD) * width + c + m_SelsatiaDevice.FirstCS;
					double sum = 0, squares = 0;
					for (int f = 0; f < frames; f++)
					{
						sum += m_History[f][cell];
						squares += (double)m_History[f][cell] * m_History[f][cell];
					}
					double mean = sum / frames;
					// The deviation is the square root of the mean of squares minus the squared
					// mean, clamped at 0 so rounding cannot make it negative; samples 10 and 14
					// give mean 12 and deviation sqrt(148 - 144) = 2. Any m_ShowType other than 1
					// or 2 shows the current frame.
					double value = m_ShowType == 1 ? mean : m_ShowType == 2 ? Math.Sqrt(Math.Max(0, squares / frames - mean * mean)) : m_Frame[cell];
					shown[r * columns + c] = value;
					Accumulate((int)Math.Round(value));
				}
			}
			return shown;
		}

		private void Accumulate(int p_Value)
		{
			// The first value seeds both max and min; the statistics cover every cell of every
			// tick since PreSetEnv, each value rounded to an integer first.
			if (m_Count == 0 || p_Value > m_reg_max)
				m_reg_max = p_Value;
			if (m_Count == 0 || p_Value < m_reg_min)
				m_reg_min = p_Value;
			m_Count++;
			m_Sum += p_Value;
			m_SumSquares += (double)p_Value * p_Value;
			m_reg_mean = m_Sum / m_Count;
			m_reg_std = Math.Sqrt(Math.Max(0, m_SumSquares / m_Count - m_reg_mean * m_reg_mean));
		}

		private void ReadTouches()
		{
			for (int report = 0; report < 10 && m_SelsatiaDevice.ControllerGetTouches(m_Touches); report++)
			{
				for (int i = 0; i < m_Touches.nMax; i++)
				{
					// Only IDs 1 to 10 with the tip switch set are kept, at index ID - 1, so each
					// finger's last position remains, including after the finger is lifted.
					if (m_Touches.touches[i].ID < 1 || m_Touches.touches[i].ID > 10 || !m_Touches.touches[i].tipsw)
						continue;
					m_finger_X_End[m_Touches.touches[i].ID - 1] = m_Touches.touches[i].xu;
					m_finger_Y_End[m_Touches.touches[i].ID - 1] = m_Touches.touches[i].yu;
				}
				// A stamp smaller than the previous one counts as one wrap: 65000 followed by 200
				// gives m_Wraps 1, a 32-bit stamp of 65736, and 6.5736 s at 10000 counts per
				// second.
				if (m_Touches.TimeStamp < m_TimeStamp16_End)
					m_Wraps++;
				m_TimeStamp16_End = m_Touches.TimeStamp;
				m_TimeStamp32_End = m_Wraps << 16 | m_TimeStamp16_End;
				m_TimeStampSec_End = m_TimeStamp32_End / 10000.0;
			}
		}

		private void Draw(double[] p_Shown)
		{
			int columns = m_SelsatiaDevice.LastCS - m_SelsatiaDevice.FirstCS + 1;
			int rows = p_Shown.Length / columns;
			// Absolute mode maps the range 0..4095 onto the full scale; relative mode (m_ShowRange
			// 1) stretches this tick's lowest to highest value instead.
			double low = 0, high = 4095;
			if (m_ShowRange == 1)
			{
				low = double.MaxValue;
				high = double.MinValue;
				foreach (double value in p_Shown)
				{
					low = Math.Min(low, value);
					high = Math.Max(high, value);
				}
			}
			Bitmap image = new Bitmap(columns, rows);
			for (int r = 0; r < rows; r++)
			{
				for (int c = 0; c < columns; c++)
				{
					// The level is clamped to 0..1 and is 0 when all values are equal; in absolute
					// grey, 2048 gives 2048 / 4095 * 255, which truncates to 127.
					double level = high > low ? Math.Max(0, Math.Min(1, (p_Shown[r * columns + c] - low) / (high - low))) : 0;
					image.SetPixel(c, r, m_JetColor > 0 ? Jet(level) : Color.FromArgb((int)(level * 255), (int)(level * 255), (int)(level * 255)));
				}
			}
			if (m_Display)
			{
				for (int f = 0; f < 10; f++)
				{
					// A position of (0, 0) counts as no finger; other positions scale by columns /
					// 32768, so x 16384 on 16 columns marks column 8, clamped to the last column.
					if (m_finger_X_End[f] == 0 && m_finger_Y_End[f] == 0)
						continue;
					image.SetPixel(Math.Min(columns - 1, m_finger_X_End[f] * columns / 32768), Math.Min(rows - 1, m_finger_Y_End[f] * rows / 32768), Color.White);
				}
			}
			// The new bitmap is installed before the old one is disposed, so the box never holds a
			// disposed image.
			Image old = pictureBox_frame.Image;
			pictureBox_frame.Image = image;
			if (old != null)
				old.Dispose();
			label_stats.Text = "Max=" + m_reg_max + "  Min=" + m_reg_min + "  Avg=" + m_reg_mean.ToString("F1") + "  StdDev=" + m_reg_std.ToString("F1")
				+ (m_Display ? Environment.NewLine + "Finger 1: " + m_finger_X_End[0] + ", " + m_finger_Y_End[0] + "  Time=" + m_TimeStampSec_End.ToString("F4") + " s" : "");
		}

		// Blue -> cyan -> yellow -> red for 0..1.
		private static Color Jet(double p_Level)
		{
			// The three channels are shifted triangles: level 0 gives (0, 0, 127), 0.5 gives (127,
			// 255, 127), and 1 gives (127, 0, 0).
			double r = Math.Min(1, Math.Max(0, 1.5 - Math.Abs(4 * p_Level - 3)));
			double g = Math.Min(1, Math.Max(0, 1.5 - Math.Abs(4 * p_Level - 2)));
			double b = Math.Min(1, Math.Max(0, 1.5 - Math.Abs(4 * p_Level - 1)));
			return Color.FromArgb((int)(r * 255), (int)(g * 255), (int)(b * 255));
		}
	}
}
