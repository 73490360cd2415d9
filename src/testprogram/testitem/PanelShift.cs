/*
 * Measures touch accuracy on a full-screen window. Execute builds a list of targets in
 * millimetres, and for each one MeasureTarget draws a cross, counts down, then averages the
 * reports of a single touch until the finger lifts. Execute converts each average back to pixels
 * and reports the shift in millimetres; sub types 0 and 1 stop at the first shift outside the
 * limits. Sub type 2 judges no shift and writes the negated mean shift to the device as DX/DY.
 * Wait pumps window messages, so Esc or closing the window cancels through Cancel during a
 * measurement.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

using ct_device;

namespace testprogram.testitem
{
    /// <summary>
    /// Measures how far the panel's touches lie from the targets drawn on the screen, in mm.
    /// Sub type 0 measures 3, 5 or 9 spots, 1 the four corners (or the targets of a TXT file),
    /// 2 the corners, then writes the inverse of their mean shift to the device as DX/DY.
    /// </summary>
    public class PanelShift : TestItem
    {
        public IntPtr m_WindowHandle;

        /// <summary>
        /// How long MeasureTarget waits for a touch to begin, 60 s in the same clock units Wait
        /// counts; once a touch has started no timeout applies.
        /// </summary>
        private const int TOUCH_TIMEOUT = 60000;
        private Graphics trackedTouchesGfx;
        /// <summary>
        /// Shared by every MeasureTarget call of a run and created anew for each run, sized to the
        /// device's maximum touch count.
        /// </summary>
        private TouchesContainer m_Touches;

        public PanelShift(uint p_SubType, int p_Position, string p_TestName)
            : base(p_SubType, p_Position, p_TestName)
        {
            SetupDesc(p_SubType);
        }

        public PanelShift(uint p_SubType)
            : base(p_SubType)
        {
            SetupDesc(p_SubType);
        }

        public void SetupDesc(uint p_SubType)
        {
            Module1.ConsoleShow("PanelShift::SetupDesc()");
            m_XML_TestType = "PanelShift";
            if (p_SubType == 0)
            {
                m_XML_TestName = "Measure Spots";
                m_Description = "Measure Spots is intended to measure the shift between the touches and 3, 5 or 9 spots on the screen";
                // Sub type 0's string is "spots;prepare seconds"; GetTargets explains the spot
                // codes.
                m_StrValue = "0;3";
            }
            else if (p_SubType == 1)
            {
                m_XML_TestName = "Measure Edge Corner";
                m_Description = "Measure Edge Corner is intended to measure the shift between the touches and the corners of the screen";
                // Sub type 1's string is "file;expansion", where "0" as file means the corners.
                m_StrValue = "0;0";
            }
            else
            {
                m_XML_TestName = "Inverse Edge Corner";
                m_Description = "Inverse Edge Corner is intended to measure the corners and set DX/DY to the inverse of their mean shift";
                m_StrValue = "0";
            }
            m_Type = "PanelShift\t: " + m_XML_TestName;
            m_SubType = p_SubType;
            m_enConsole = true;
            m_enLog = true;
            // Sub type 2 has zero limits because Execute does not judge its shifts; GetTargets
            // reads a low limit above 0 as the 2 mm edge expansion for it.
            m_LowLimit = p_SubType == 2 ? 0 : -2.00;
            m_HighLimit = p_SubType == 2 ? 0 : 2.00;
        }

        public override void Execute()
        {
            Module1.ConsoleShow("PanelShift::Execute()");
            if (!MOD_StartItem())
                return;

            string[] fields = m_StrValue.Split(';');
            int width = Module1.GetSystemMetrics(0);
            int height = Module1.GetSystemMetrics(1);
            // The full-screen window is reused between items and rebuilt only when missing or
            // closed.
            if (m_SelsatiaDevice.m_FullScreen == null || m_SelsatiaDevice.m_FullScreen.IsDisposed)
                m_SelsatiaDevice.m_FullScreen = new BriteFen.FullScreen(width, height, true, 3);
            trackedTouchesGfx = m_SelsatiaDevice.m_FullScreen.trackedTouchesGfx;
            // DPI gives pixels per inch, so 25.4 / DPI is millimetres per pixel; at 96 DPI that is
            // about 0.265 mm.
            double mmPerPixelX = 25.4 / trackedTouchesGfx.DpiX;
            double mmPerPixelY = 25.4 / trackedTouchesGfx.DpiY;

            List<PointF> targets = GetTargets(fields, width * mmPerPixelX, height * mmPerPixelY);
            m_Result = targets == null ? 999 : 100;
            int prepareTime = 0;
            // Only sub type 0 has a prepare time; a missing or non-numeric field leaves 0, so the
            // cross asks for a touch at once.
            if (m_SubType == 0 && fields.Length > 1)
                int.TryParse(fields[1], out prepareTime);

            double sumX = 0, sumY = 0;
            if (targets != null)
            {
                m_Touches = new TouchesContainer(m_SelsatiaDevice.nTouchesMax);
                MOD_EnableTouch();
                m_SelsatiaDevice.m_FullScreen.Show();
                m_SelsatiaDevice.m_FullScreen.BringToFront();
                // The loop also stops once m_Result leaves 100, so the first over-range target,
                // timeout or cancel ends the run.
                for (int i = 0; i < targets.Count && m_Result == 100; i++)
                {
                    // Targets are converted back to screen pixels, truncated toward zero.
                    Point target = new Point((int)(targets[i].X / mmPerPixelX), (int)(targets[i].Y / mmPerPixelY));
                    PointF touch = new PointF();
                    if (!MeasureTarget(i, target, prepareTime, ref touch))
                        break;
                    // The touch is a 0..1 fraction of the screen, so it is scaled to pixels before
                    // subtracting. Example at 1920 px and 0.265 mm/px: a touch at 0.5 and a target
                    // at 950 px give (960 - 950) * 0.265 = 2.65 mm, over the 2 mm limit.
                    double shiftX = (touch.X * width - target.X) * mmPerPixelX;
                    double shiftY = (touch.Y * height - target.Y) * mmPerPixelY;
                    sumX += shiftX;
                    sumY += shiftY;
                    string sMsg = "Target[" + (i + 1) + "] (" + targets[i].X.ToString("F2") + "mm, " + targets[i].Y.ToString("F2") + "mm): Shift X=" + shiftX.ToString("F2") + "mm, Y=" + shiftY.ToString("F2") + "mm" + Environment.NewLine;
                    m_Console += sMsg;
                    m_LogContent += sMsg;
                    if (m_SubType != 2 && (shiftX < m_LowLimit || shiftX > m_HighLimit || shiftY < m_LowLimit || shiftY > m_HighLimit))
                    {
                        m_Result = 999;
                        m_ErrorCode = 2902;
                        m_ErrorMsg = "Panel Shift Is Over Range";
                    }
                    SetProgress(1, 0);
                }
                // After the loop, touch is disabled and the window closed, unless the operator
                // already closed it.
                MOD_DisableTouch();
                if (!m_SelsatiaDevice.m_FullScreen.IsDisposed)
                    m_SelsatiaDevice.m_FullScreen.Close();
            }
            else
                m_SelsatiaDevice.m_FullScreen.Dispose();

            // m_Result stays 100 only when targets were found and every one was measured, so
            // targets is non-null and holds at least one point here.
            if (m_Result == 100 && m_SubType == 2)
            {
                // DX/DY are fractions of the screen size in Q15, as TouchPanel's DX/DY Manual writes them.
                short iDX = (short)(int)(-sumX / targets.Count / (width * mmPerPixelX) * 0x8000);
                // Example: a mean X shift of +1 mm on a 300 mm wide screen gives -1 / 300 * 32768
                // = -109.2, truncated to -109; Y works the same way on the height.
                short iDY = (short)(int)(-sumY / targets.Count / (height * mmPerPixelY) * 0x8000);
                // Any result other than 100 from the write fails the item.
                if (MOD_WriteDxDy(iDX, iDY, 2905) != 100)
                    m_Result = 999;
            }

            MOD_EndItem();
        }

        /// <summary>
        /// Targets in mm from the screen's top left: the spots, the TXT file's points, or the
        /// corners 5 mm in (7 mm with the 2 mm sensor edge expansion). Null when the file fails.
        /// </summary>
        private List<PointF> GetTargets(string[] p_Fields, double p_WidthMm, double p_HeightMm)
        {
            List<PointF> targets = new List<PointF>();
            // The centre always comes first. Spot code 0 keeps only the diagonal points (0.2, 0.2)
            // and (0.8, 0.8), for 3 targets; code 1 keeps all four 20/80 % points, for 5; code 2
            // uses the 3 x 3 grid at 20/50/80 % minus the repeated centre, for 9. Any other code
            // acts as 1, and a non-number as 0.
            if (m_SubType == 0)
            {
                int spots = 0;
                int.TryParse(p_Fields[0], out spots);
                double[] grid = spots == 2 ? new double[] { 0.2, 0.5, 0.8 } : new double[] { 0.2, 0.8 };
                targets.Add(new PointF((float)(p_WidthMm / 2), (float)(p_HeightMm / 2)));
                foreach (double y in grid)
                {
                    foreach (double x in grid)
                    {
                        if ((spots == 0 && x != y) || (x == 0.5 && y == 0.5))
                            continue;
                        targets.Add(new PointF((float)(p_WidthMm * x), (float)(p_HeightMm * y)));
                    }
                }
                return targets;
            }
            string file = p_Fields[0];
            // A file name other than empty or "0" replaces the corners; each non-blank line is
            // "x,y" in millimetres with '.' decimals, and a file with no target counts as a load
            // error.
            if (m_SubType == 1 && file.Length > 0 && file != "0")
            {
                try
                {
                    foreach (string line in File.ReadAllLines(file))
                    {
                        string[] xy = line.Split(',');
                        if (line.Trim().Length > 0)
                            targets.Add(new PointF(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture)));
                    }
                    if (targets.Count == 0)
                        throw new FormatException("the file holds no target");
                }
                catch (Exception e)
                {
                    m_Console += "Can't load " + file + ": " + e.Message + Environment.NewLine;
                    m_ErrorCode = 2904;
                    m_ErrorMsg = "Load TXT File Error";
                    return null;
                }
                return targets;
            }
            // Sub type 1 takes the expansion from a second field of "1"; sub type 2 has no such
            // field and uses a low limit above 0 instead.
            bool expansion = m_SubType == 1 ? (p_Fields.Length > 1 && p_Fields[1] == "1") : m_LowLimit > 0;
            float inset = expansion ? 7 : 5;
            // Corners go clockwise from the top left, each inset from both edges.
            targets.Add(new PointF(inset, inset));
            targets.Add(new PointF((float)p_WidthMm - inset, inset));
            targets.Add(new PointF((float)p_WidthMm - inset, (float)p_HeightMm - inset));
            targets.Add(new PointF(inset, (float)p_HeightMm - inset));
            return targets;
        }

        /// <summary>
        /// Draws the target, waits the prepare time, then takes the mean position (0..1 of the
        /// screen) of the next touch until the finger lifts. False, with the error set, when the
        /// window is closed (Esc) or no touch comes.
        /// </summary>
        private bool MeasureTarget(int p_Index, Point p_Target, int p_PrepareTime, ref PointF p_Touch)
        {
            Font font = new Font("Arial", 20);
            // The panel reports screen positions: the cross is drawn where that is in the window.
            Point cross = m_SelsatiaDevice.m_FullScreen.TrackedTouches.PointToClient(p_Target);
            // Counts down from the prepare time, redrawing the cross each second with the time
            // left; example: 3 draws 3, 2 and 1 with a one-second wait each, then 0 asks for the
            // touch without waiting.
            for (int second = p_PrepareTime; second >= 0; second--)
            {
                DrawTarget(p_Index, cross, second, font);
                if (second > 0 && !Wait(1000))
                    return Cancel();
            }
            // Drains reports already queued so a touch made during the countdown is not averaged.
            while (m_SelsatiaDevice.ControllerGetTouches(m_Touches))
            {
            }
            double sumX = 0, sumY = 0;
            int count = 0, pass = 0;
            int start = Module1.clock();
            while (true)
            {
                // Wait(0) pumps messages once without sleeping, so Esc or closing the window
                // cancels at any pass.
                if (!Wait(0))
                    return Cancel();
                // A paint of the window wipes the target: it is drawn again until it is touched.
                if (count == 0 && pass++ % 25 == 0)
                    DrawTarget(p_Index, cross, 0, font);
                if (m_SelsatiaDevice.ControllerGetTouches(m_Touches))
                {
                    // Only a report whose first touch has ID 1 and tipsw set is averaged; once
                    // sampling has begun, the first report without it ends the touch.
                    if (m_Touches.touches[0].ID == 1 && m_Touches.touches[0].tipsw)
                    {
                        sumX += m_Touches.touches[0].x;
                        sumY += m_Touches.touches[0].y;
                        count++;
                    }
                    else if (count > 0)
                        break;
                }
                // The timeout only covers waiting for the touch to begin; a held touch is sampled
                // until it lifts.
                if (count == 0 && Module1.clock() - start > TOUCH_TIMEOUT)
                {
                    m_Result = 999;
                    m_ErrorCode = 2903;
                    m_ErrorMsg = "Touch Timeout";
                    return false;
                }
                Module1.Sleep(10);
            }
            // count is at least 1 here, since the loop breaks only after a sample was taken.
            p_Touch = new PointF((float)(sumX / count), (float)(sumY / count));
            return true;
        }

        private void DrawTarget(int p_Index, Point p_Cross, int p_Second, Font p_Font)
        {
            // Clearing first leaves only the current cross and text on the screen.
            trackedTouchesGfx.Clear(Color.Black);
            trackedTouchesGfx.DrawLine(Pens.Yellow, p_Cross.X - 20, p_Cross.Y, p_Cross.X + 20, p_Cross.Y);
            trackedTouchesGfx.DrawLine(Pens.Yellow, p_Cross.X, p_Cross.Y - 20, p_Cross.X, p_Cross.Y + 20);
            trackedTouchesGfx.DrawString("Target " + (p_Index + 1) + (p_Second > 0 ? ": touch in " + p_Second + " s" : ": touch the cross"), p_Font, Brushes.Yellow, 20, 20);
        }

        // Pumps messages for p_Milliseconds; false when the operator closed the window or pressed Esc.
        private bool Wait(int p_Milliseconds)
        {
            int start = Module1.clock();
            // The do-while runs at least once, so even Wait(0) pumps messages and checks for Esc.
            do
            {
                Application.DoEvents();
                if (m_SelsatiaDevice.m_FullScreen.IsDisposed || m_SelsatiaDevice.m_FullScreen.m_PressEsc)
                    return false;
                if (p_Milliseconds > 0)
                    Module1.Sleep(20);
            }
            while (Module1.clock() - start < p_Milliseconds);
            return true;
        }

        /// <summary>
        /// Returns false so callers can end with return Cancel().
        /// </summary>
        private bool Cancel()
        {
            m_Console += "User cancel action, panel shift is fail." + Environment.NewLine;
            m_Result = 999;
            m_ErrorCode = 2901;
            m_ErrorMsg = "User Cancel Action";
            return false;
        }

        public IntPtr WindowHandle
        {
            get { return m_WindowHandle; }
            set { m_WindowHandle = value; }
        }
    }
}
