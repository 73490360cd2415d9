/*
 * Runs one of seven touch-panel test modes against the connected device, chosen by a subtype
 * number. Every constructor calls SetupDesc, which sets the names, description and default limits
 * for that subtype. PrepareEnv must run before Execute: it sizes the drawing surface and creates
 * the hidden full-screen, touch-data and DX/DY entry windows that the mode methods later show.
 * Execute checks the model and opens the controller debug interface, then runs the mode method; a
 * return of 100 is PASS and anything else is FAIL, and the interface is closed again only if it
 * was closed before. The mode methods read their settings from m_LowLimit, m_HighLimit and
 * m_StrValue and append their readings to m_Console and m_LogContent.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.IO.Ports;
using System.Runtime.InteropServices;

using ct_device;
using testprogram;
using testprogram.modules;

namespace testprogram.testitem
{
    public partial class TouchPanel : TestItem
    {
        /// <summary>
        /// Drawing surface for status text. PrepareEnv points it at the panel, then open_window
        /// replaces it with the full-screen window's surface; the old one is disposed before each
        /// replacement.
        /// </summary>
        public Graphics trackedTouchesGfx;
        /// <summary>
        /// Set to the stock yellow and red brushes only in open_window, so Calibration draws with
        /// them only after open_window has run.
        /// </summary>
        public Brush myColorYellow;
        public Brush myColorRed;

        /// <summary>
        /// Created hidden by PrepareEnv; the mode methods create them again if they are still null,
        /// then show them modally.
        /// </summary>
        public ShowTouchData ShowTouchData_wnd;
        public DxDyEntry DxDyEntry_wnd;

        /// <summary>
        /// Set only by the constructor that takes a window handle, or through the WindowHandle
        /// property.
        /// </summary>
        public IntPtr m_WindowHandle;
        public TouchesContainer m_Touches;       // -> used to "hold" all current touches and their respective trails
        /// <summary>
        /// Screen size from PrepareEnv, used whenever the full-screen window is created.
        /// </summary>
        public int ScreenWidth;
        public int ScreenHeight;
        /// <summary>
        /// Size of the current drawing area; status text is placed at one third of each dimension.
        /// </summary>
        public int touchWindowWidth;
        public int touchWindowHeight;
        /// <summary>
        /// Blink state for the "Don't Touch" line in the Calibration wait loop.
        /// </summary>
        public bool showmessage = false;

        /// <summary>
        /// Each constructor passes its arguments to a base constructor and then runs SetupDesc. If
        /// SetupDesc throws, the object disposes itself before rethrowing, because the caller never
        /// gets a reference and so cannot release it.
        /// </summary>
        public TouchPanel(TestItem p_TestItem)
            : base(p_TestItem)
        {
            try
            {
                SetupDesc(p_TestItem.SubType);
            }
            catch
            {
                this.Dispose(true);
                throw;
            }
        }

        public TouchPanel(uint p_SubType, TestItem p_TestItem)
            : base(p_SubType, p_TestItem)
        {
            try
            {
                SetupDesc(p_SubType);
            }
            catch
            {
                this.Dispose(true);
                throw;
            }
        }

        /// <summary>
        /// This is the only constructor that also stores a window handle.
        /// </summary>
        public TouchPanel(uint p_SubType, int p_Position, string p_TestName, SelsatiaDevice p_SelsatiaDevice, IntPtr p_WindowHandle)
            : base(p_SubType, p_Position, p_TestName, p_SelsatiaDevice)
        {
            try
            {
                SetupDesc(p_SubType);
                m_WindowHandle = p_WindowHandle;
            }
            catch
            {
                this.Dispose(true);
                throw;
            }
        }

        public TouchPanel(uint p_SubType, int p_Position, string p_TestName, SelsatiaDevice p_SelsatiaDevice)
            : base(p_SubType, p_Position, p_TestName, p_SelsatiaDevice)
        {
            try
            {
                SetupDesc(p_SubType);
            }
            catch
            {
                this.Dispose(true);
                throw;
            }
        }

        public TouchPanel(uint p_SubType, int p_Position, string p_TestName)
            : base(p_SubType, p_Position, p_TestName)
        {
            try
            {
                SetupDesc(p_SubType);
            }
            catch
            {
                this.Dispose(true);
                throw;
            }
        }

        public TouchPanel(uint p_SubType, int p_Position)
            : base(p_SubType, p_Position)
        {
            try
            {
                SetupDesc(p_SubType);
            }
            catch
            {
                this.Dispose(true);
                throw;
            }
        }

        public TouchPanel(uint p_SubType)
            : base(p_SubType)
        {
            try
            {
                SetupDesc(p_SubType);
            }
            catch
            {
                this.Dispose(true);
                throw;
            }
        }

        /// <summary>
        /// Empty; Dispose(true) calls it before disposing the base class.
        /// </summary>
        private void Cleanup()
        {
        }
        
        /// <summary>
        /// Sets the display names and limits for a subtype. Subtypes 0 to 5 each get their own
        /// mode, and any other value, such as 6 or 100, becomes Save Raw Data.
        /// </summary>
        public void SetupDesc(uint p_SubType)
        {
            Module1.ConsoleShow ("TouchPanel::SetupDesc()");

            m_XML_TestType = "TouchPanel";
            if (p_SubType == 0)
            {
                m_XML_TestName = "Calibration";
                m_Type = "TouchPanel\t: Calibration";
                m_Description = "Calibration is intended to calibration touch panel";
            }
            else if (p_SubType == 1)
            {
                m_XML_TestName = "Show Touch Data";
                m_Type = "TouchPanel\t: Show Touch Data";
                m_Description = "Show Touch Data is intended to show touch finger information"; 
            }
            else if (p_SubType == 2)
            {
                m_XML_TestName = "Get X/Y Value";
                m_Type = "TouchPanel\t: Get X/Y/Calib Value";
                m_Description = "Get X/Y/Calib Value is intended to get X0, Xn, Y0, Yn, CALIBRATION_A[n], CALIBRATION_B[n] values";
            }
            else if (p_SubType == 3)
            {
                m_XML_TestName = "Show Gaussian";
                m_Type = "TouchPanel\t: Show Gaussian";
                m_Description = "Show Gaussian is intended to show touch frame information"; 
            }
            else if (p_SubType == 4)
            {
                m_XML_TestName = "DX/DY Manual";
                m_Type = "TouchPanel\t: DX/DY Manual";
                m_Description = "DX/DY Manual is intended to set DX, DY values in Flash";
            }
            else if (p_SubType == 5)
            {
                m_XML_TestName = "Show Ref Image";
                m_Type = "TouchPanel\t: Show Ref Image";
                m_Description = "Show Ref Image is intended to show touch ref frame information";
            }
            else
            {
                m_XML_TestName = "Save Raw Data";
                m_Type = "TouchPanel\t: Save Raw Data";
                m_Description = "Save Raw Data is intended to save Raw Data of N frames to the CSV file";
            }

            m_SubType = p_SubType;
            m_enConsole = true;
            m_enLog = true;

            // m_LowLimit starts at 0 for every subtype. m_HighLimit is set only for subtypes 3, 4
            // and 5, so the other subtypes keep whatever value it already holds.
            m_LowLimit = 0;
            if (p_SubType == 0)
            {
                m_LowLimit = 0;
            }
            if (p_SubType == 1)
            {
                // 15 is passed to ShowTouchInfo as the colour setting of the touch-data window.
                m_LowLimit = 15;
            }
            if (p_SubType == 4)
            {
                // Both limits are 1 so that the divisions in DXDY_Manual leave the entered values
                // unscaled.
                m_HighLimit = 1;
                m_LowLimit = 1;
            }
            if ((p_SubType == 3) || (p_SubType == 5))
            {
              // A low limit of 15 sets all four bits, so max, min, average and standard deviation
              // are all logged. A high limit of 1 selects the lower-bound check in ShowGaussian.
              m_HighLimit = 1;
              m_LowLimit = 15;
            }
        }
        public override void Execute()
        {
            Module1.ConsoleShow ("TouchPanel::Execute()");
            ResetProgress(1, 5);
            m_ErrorCode = 0;
            m_ErrorMsg = "";
            SetProgress(1, 100);

            // A positive result means the device could not be used. No debug interface is opened
            // and no start or stop event is raised, but the progress bar is still completed.
            if (CheckModel() > 0)
            {
                m_ErrorCode = 1001;
                m_ErrorMsg = "Open Device Error";
                FullProgress();
            }
            else
            {
                bool LastDebugOpen;

                // The state an earlier step left is kept; the flag is then cleared so the start is
                // sent.
                LastDebugOpen = m_SelsatiaDevice.DebugInterfaceOpen;
                m_SelsatiaDevice.DebugInterfaceOpen = false;
                // The "S" controller type uses the _WD start and stop calls; the stop branch below
                // must choose the same variant as this start.
                if (m_SelsatiaDevice.ControllerType == "S")
                {
                    m_SelsatiaDevice.ControllerStartDebugInterface_WD();
                }
                else
                {
                    m_SelsatiaDevice.ControllerStartDebugInterface();
                }

                // Listeners are notified and given 200 ms before the mode method runs.
                raise_EventStartRun(this, EventArgs.Empty);
                Module1.Sleep(200);

                if (m_SubType == 0) //Calibration
                {
                    SetRichText("Calibration ...", true);
                    m_Result = Calibration();
                }
                else if (m_SubType == 1) //Show Touch Data
                {
                    SetRichText("Show Touch Data ...", true);
                    m_Result = ShowTouchInfo();
                }
                else if (m_SubType == 2) //Get X/Y Value
                {
                    SetRichText("Get X/Y/Calib Value ...", true);
                    m_Result = GetXYData();
                }
                else if (m_SubType == 3) //Show Gaussian
                {
                    SetRichText("Show Gaussian ...", true);
                    m_Result = ShowGaussian(); 
                }
                else if (m_SubType == 4) //DX/DY Manual
                {
                    SetRichText("DX/DY Manual ...", true);
                    m_Result = DXDY_Manual();
                }
                else if (m_SubType == 5) //Show Ref Image
                {
                    SetRichText("Show Ref Image ...", true);
                    m_Result = ShowRefImage(); 
                }
                else  //Save TouchData/RefImage/GaussianImage of N frames
                {
                    // Any subtype above 5 lands here, matching the catch-all in SetupDesc.
                    SetRichText("Save Raw Data ...", true);
                    m_Result = SaveRawData();
                }

                // Only exactly 100 passes; for example, the 999 set on a user cancel gives FAIL.
                if (m_Result == 100)
                {
                    m_TestState = t_TState.PASS;
                }
                else
                {
                    m_TestState = t_TState.FAIL;
                }
                // m_Result is cleared once its value has been turned into the test state.
                m_Result = 0;
         
                if (m_SelsatiaDevice.ControllerType == "S")
                {
                    // The interface is stopped only if this run opened it, so a caller that
                    // already had it open keeps it open.
                    if (LastDebugOpen == false)
                    {
                        m_SelsatiaDevice.ControllerStopDebugInterface_WD();
                    }
                }
                else
                {
                    if (LastDebugOpen == false)
                    {
                        m_SelsatiaDevice.ControllerStopDebugInterface();
                    }
                }

                FullProgress();
                raise_EventStopRun(this, EventArgs.Empty);
            }
        }

        public override void PrepareEnv(Panel BarTouches, Form myForm, int p_ScreenW, int p_ScreenH)
        {
          Module1.ConsoleShow ("TouchPanel::PrepareEnv()");

          ScreenWidth = p_ScreenW;
          ScreenHeight = p_ScreenH;

          touchWindowWidth = BarTouches.Width;
          touchWindowHeight = BarTouches.Height;

          // The previous Graphics is disposed before it is replaced, so repeated PrepareEnv calls
          // do not keep old surfaces alive.
          if (trackedTouchesGfx != null)
            trackedTouchesGfx.Dispose();
          trackedTouchesGfx = BarTouches.CreateGraphics();
          trackedTouchesGfx.SmoothingMode = SmoothingMode.AntiAlias;

          // The full-screen window is created hidden now, the previous one disposed, and shown only
          // by open_window; closing it disposes it, so later users check IsDisposed.
          if (m_SelsatiaDevice.m_FullScreen != null)
            m_SelsatiaDevice.m_FullScreen.Dispose();
          m_SelsatiaDevice.m_FullScreen = new BriteFen.FullScreen (ScreenWidth, ScreenHeight, true, 3);
          m_SelsatiaDevice.m_FullScreen.Owner = myForm;
          m_SelsatiaDevice.m_FullScreen.Width = ScreenWidth;
          m_SelsatiaDevice.m_FullScreen.Height = ScreenHeight;
          m_SelsatiaDevice.m_FullScreen.TrackedTouches.Width = ScreenWidth;
          m_SelsatiaDevice.m_FullScreen.TrackedTouches.Height = ScreenHeight;
          m_SelsatiaDevice.m_FullScreen.Hide();

          // Both dialogs are owned by the main form and stay hidden until a mode method shows them
          // with ShowDialog.
          ShowTouchData_wnd = new ShowTouchData(m_SelsatiaDevice);
          ShowTouchData_wnd.Owner = myForm;
          ShowTouchData_wnd.Hide();

          DxDyEntry_wnd = new DxDyEntry(m_SelsatiaDevice);
          DxDyEntry_wnd.Owner = myForm;
          DxDyEntry_wnd.Hide();
        }

        /// <summary>
        /// Three paths, chosen by the limits. If m_HighLimit is positive, only Ctrl_AutoCal(2)
        /// runs, with no window. Otherwise the full-screen window opens; a positive m_LowLimit
        /// first runs Ctrl_AutoCal(1) and stops on any result but 100. The device is then
        /// restarted, a 6-second "Don't Touch" wait follows, and touch is enabled again. With a
        /// positive m_LowLimit, Ctrl_AutoCal(0) also runs while "Save Image" is shown.
        /// </summary>
        public int Calibration()
        {
          Module1.ConsoleShow ("TouchPanel::Calibration()");

          // This path returns straight away, with no window, no wait and no device restart.
          if (m_HighLimit > 0)
          {
            m_Result = Ctrl_AutoCal (2);
            return ((int)(m_Result));
          }

          open_window ();
          Module1.Sleep (500);
          if (m_LowLimit > 0)
          {
            m_Result = Ctrl_AutoCal (1);
            if (m_Result != 100)
            {
              close_window();
              Module1.Sleep (500);
              return ((int)(m_Result));
            }
          }
          else
          {
            // Without the first step the result starts at 100, so on this path only a user cancel
            // can make it fail.
            m_Result = 100;
          }
          bool LastDebugOpen;

          // The saved state decides below whether the interface is stopped again; here the non-_WD
          // start is used for every controller type.
          LastDebugOpen = m_SelsatiaDevice.DebugInterfaceOpen;
          m_SelsatiaDevice.DebugInterfaceOpen = false;
          m_SelsatiaDevice.ControllerStartDebugInterface();

          MOD_RestartDevice();

          uint LastTime, WaitTime;
          float sx, sy;

          // The loop runs until 6000 ms have passed on the tick counter. With 400 ms sleeps that
          // is about 15 passes.
          WaitTime = 6;
          LastTime = Module1.GetTickCount();
          showmessage = false;
          Font drawFont = new Font ("Arial", 50);
          while ((Module1.GetTickCount() - LastTime) < (WaitTime * 1000))
          {
            Module1.Sleep (400);
            // Pumping messages lets the window handle a close from the user, which the next check
            // then sees as IsDisposed.
            System.Windows.Forms.Application.DoEvents();
            // A closed window or a missing surface counts as a user cancel. It sets result 999 and
            // error 2712 and leaves the loop early; touch is still enabled again below.
            if (m_SelsatiaDevice.m_FullScreen.IsDisposed || trackedTouchesGfx == null)
            {
              m_Console = m_Console + "User cancel action, calibration is fail." + Environment.NewLine;
              m_Result = 999;
              m_ErrorCode = 2712;
              m_ErrorMsg = "User Cancel Action";
              break;
            }

            // Text goes at one third of each dimension: on a 1920x1080 window that is (640, 360),
            // and the second line is 200 px lower.
            sx = (float)(touchWindowWidth / 3.0);
            sy = (float)(touchWindowHeight / 3.0);

            trackedTouchesGfx.Clear (Color.Empty);
            trackedTouchesGfx.DrawString ("Calibrating ...", drawFont, myColorYellow, sx, sy);

            // showmessage flips on each pass and every pass clears the surface first, so "Don't
            // Touch" shows on every other pass and appears to blink.
            if (!showmessage)
            {
              trackedTouchesGfx.DrawString ("Don't Touch", drawFont, myColorRed, sx, sy + 200);
              showmessage = true;
            }
            else
            {
              showmessage = false;
            }

          }

          // Without the first step the window closes right after the wait. With it, the window
          // stays open so it can show "Save Image".
          if (m_LowLimit <= 0)
          {
            close_window();
            Module1.Sleep (500);
          }
          // Touch is enabled again on every path out of the wait, including a cancel.
          MOD_EnableTouch();
          if (LastDebugOpen == false)
          {
            m_SelsatiaDevice.ControllerStopDebugInterface();
          }

          if (m_LowLimit > 0)
          {
            if (m_Result == 100)
            {
              // Cancel is checked again because the window can be closed after the loop has
              // finished.
              if (m_SelsatiaDevice.m_FullScreen.IsDisposed || trackedTouchesGfx == null)
              {
                m_Console = m_Console + "User cancel action, calibration is fail." + Environment.NewLine;
                m_Result = 999;
                m_ErrorCode = 2712;
                m_ErrorMsg = "User Cancel Action";
              }
              else
              {
                sx = (float)(touchWindowWidth / 3.0);
                sy = (float)(touchWindowHeight / 3.0);

                trackedTouchesGfx.Clear (Color.Empty);
                trackedTouchesGfx.DrawString ("Calibrating ...", drawFont, myColorYellow, sx, sy);
                trackedTouchesGfx.DrawString ("Save Image ...", drawFont, myColorRed, sx, sy + 200);

                // The debug interface is opened again around Ctrl_AutoCal(0) and stopped
                // afterwards only if it was not open before.
                LastDebugOpen = m_SelsatiaDevice.DebugInterfaceOpen;
                m_SelsatiaDevice.DebugInterfaceOpen = false;
                m_SelsatiaDevice.ControllerStartDebugInterface();

                m_Result = Ctrl_AutoCal (0);

                if (LastDebugOpen == false)
                {
                  m_SelsatiaDevice.ControllerStopDebugInterface();
                }
              }
            }

            // The window closes here whatever result Ctrl_AutoCal(0) gave.
            close_window ();
          }

          drawFont.Dispose();
          return ((int)(m_Result));
        }

        public void open_window()
        {
          Module1.ConsoleShow ("TouchPanel::open_window()");

          myColorYellow = Brushes.Yellow;
          myColorRed = Brushes.Red;

          // Closing disposes the window that PrepareEnv created, so a new one is made here. It
          // gets only the constructor arguments, not the owner or the size settings from
          // PrepareEnv.
          if (m_SelsatiaDevice.m_FullScreen.IsDisposed)
            m_SelsatiaDevice.m_FullScreen = new BriteFen.FullScreen (ScreenWidth, ScreenHeight, true, 3);

          if (trackedTouchesGfx != null)
            trackedTouchesGfx.Dispose();

          // From here on, drawing in Calibration goes to the full-screen window and no longer to
          // the panel.
          trackedTouchesGfx = m_SelsatiaDevice.m_FullScreen.trackedTouchesGfx;
          m_SelsatiaDevice.m_FullScreen.Show();
          m_SelsatiaDevice.m_FullScreen.BringToFront();
          m_SelsatiaDevice.m_FullScreen.trackedTouchesGfx.Clear(Color.Empty);
          // The size is taken from the window so that the one-third text placement matches what is
          // shown.
          touchWindowWidth = m_SelsatiaDevice.m_FullScreen.Width;
          touchWindowHeight = m_SelsatiaDevice.m_FullScreen.Height;

          trackedTouchesGfx.Clear(Color.Empty);

          float x = (float)(touchWindowWidth / 3.0);
          float y = (float)(touchWindowHeight / 3.0);
          Font drawFont = new Font ("Arial", 50);
          trackedTouchesGfx.DrawString ("Calibrating ...", drawFont, myColorYellow, x, y);
          trackedTouchesGfx.DrawString ("Don't Touch", drawFont, myColorRed, x, y + 200);
          drawFont.Dispose();

          // Records that "Don't Touch" is on screen now.
          showmessage = true;
        }

        public void close_window()
        {
          Module1.ConsoleShow ("TouchPanel::close_window()");

          // Close runs only on a live window, so calling this twice or after the user closed it
          // does nothing.
          if (m_SelsatiaDevice.m_FullScreen.IsDisposed == false)
            m_SelsatiaDevice.m_FullScreen.Close();
        }

        /// <summary>
        /// Switches the image source to 0, waits 500 ms, then shows the touch-data window modally.
        /// After it closes, the statistics, ten finger end points and three timestamps are logged.
        /// It always returns 100, so this mode passes whatever the data shows.
        /// </summary>
        public int ShowTouchInfo()
        {
            string sMsg = null;
            Module1.ConsoleShow("TouchPanel::ShowTouchInfo()");
            
            MOD_SetImageSrc (0, true);
            Module1.Sleep (500);

            if (ShowTouchData_wnd == null)
                ShowTouchData_wnd = new ShowTouchData(m_SelsatiaDevice);

            ShowTouchData_wnd.m_Display = true;
            ShowTouchData_wnd.m_JetColor = (int)m_LowLimit; //Must be set before ShowTouchData_wnd.PreSetEnv();
            ShowTouchData_wnd.m_ShowType = (int)m_HighLimit;
            // An empty or non-numeric m_StrValue gives 0, as the other modes do.
            int l_ShowRange;
            Int32.TryParse(m_StrValue, out l_ShowRange);
            ShowTouchData_wnd.m_ShowRange = l_ShowRange;
            

            ShowTouchData_wnd.PreSetEnv();
            ShowTouchData_wnd.ShowDialog();
            // l_ShowData is fixed at 15, so all four statistics are always logged in this mode,
            // whatever m_LowLimit is.
            int l_ShowData = 15;
            if ((l_ShowData & 1) == 1)
            {
                sMsg = "Processing_Max=" + ShowTouchData_wnd.m_reg_max + Environment.NewLine;
                m_Console = m_Console + sMsg;
                m_LogContent = m_LogContent + sMsg;
            }
            if ((l_ShowData & 2) == 2)
            {
                sMsg = "Processing_Min=" + ShowTouchData_wnd.m_reg_min + Environment.NewLine;
                m_Console = m_Console + sMsg;
                m_LogContent = m_LogContent + sMsg;
            }
            if ((l_ShowData & 4) == 4)
            {
                sMsg = "Processing_Avg=" + ShowTouchData_wnd.m_reg_mean + Environment.NewLine;
                m_Console = m_Console + sMsg;
                m_LogContent = m_LogContent + sMsg;
            }
            if ((l_ShowData & 8) == 8)
            {
                sMsg = "Processing_StdDev=" + ShowTouchData_wnd.m_reg_std + Environment.NewLine;
                m_Console = m_Console + sMsg;
                m_LogContent = m_LogContent + sMsg;
            }
            // Logs the end coordinates for finger slots 0 to 9, labelled 1 to 10.
            for (int cn = 0; cn < 10; cn++)
            {
                sMsg = "X_coord[" + (cn + 1) + "]=" + ShowTouchData_wnd.m_finger_X_End[cn] + ", Y_coord[" + (cn + 1) + "]=" + ShowTouchData_wnd.m_finger_Y_End[cn] + Environment.NewLine;
                m_Console = m_Console + sMsg;
                m_LogContent = m_LogContent + sMsg;
            }

            sMsg = "Timestamp(16 bits)=" + ShowTouchData_wnd.m_TimeStamp16_End + Environment.NewLine;
            m_Console = m_Console + sMsg;
            m_LogContent = m_LogContent + sMsg;
            sMsg = "Timestamp(32 bits)=" + ShowTouchData_wnd.m_TimeStamp32_End + Environment.NewLine;
            m_Console = m_Console + sMsg;
            m_LogContent = m_LogContent + sMsg;
            sMsg = "Timestamp(sec)=" + ShowTouchData_wnd.m_TimeStampSec_End + Environment.NewLine;
            m_Console = m_Console + sMsg;
            m_LogContent = m_LogContent + sMsg;

            // Here the window is cleared only after its values have been read; the other modes
            // clear it first and read afterwards.
            ShowTouchData_wnd.PreClrEnv();
            return (100);
        }

        /// <summary>
        /// m_StrValue is read as "timeout;max;min;avg;std". A missing or non-numeric field stays 0,
        /// and a limit of 0 is not checked. For example, "30;200;0;50;10" gives a timeout of 30,
        /// checks max against 200, avg against 50 and std against 10, and skips min.
        /// </summary>
        public int ShowGaussian()
        {
            string sMsg = null;
            string[] strSplit = null;
            Module1.ConsoleShow("TouchPanel::ShowGaussian()");

            MOD_SetImageSrc (0, true);
            Module1.Sleep (500);

            if (ShowTouchData_wnd == null)
              ShowTouchData_wnd = new ShowTouchData(m_SelsatiaDevice);

            ShowTouchData_wnd.m_Display = false;
            ShowTouchData_wnd.m_ShowData = (int)m_LowLimit;
            ShowTouchData_wnd.m_ShowType = (int)m_HighLimit;

            char[] splitter1 = { ';' };
            strSplit = m_StrValue.Split(splitter1);
            int i32_Timeout = 0;
            int i32_Max = 0;
            int i32_Min = 0;
            int i32_Avg = 0;
            int i32_Std = 0;
            // Each field is parsed only if the split produced it, so a short string leaves the
            // later limits at 0.
            if (strSplit.Length > 0) Int32.TryParse(strSplit[0], out i32_Timeout);
            ShowTouchData_wnd.m_TimeoutExit = i32_Timeout;
            if (strSplit.Length > 1) Int32.TryParse(strSplit[1], out i32_Max);
            ShowTouchData_wnd.m_Max_Limit = i32_Max;
            if (strSplit.Length > 2) Int32.TryParse(strSplit[2], out i32_Min);
            ShowTouchData_wnd.m_Min_Limit = i32_Min;
            if (strSplit.Length > 3) Int32.TryParse(strSplit[3], out i32_Avg);
            ShowTouchData_wnd.m_Avg_Limit = i32_Avg;
            if (strSplit.Length > 4) Int32.TryParse(strSplit[4], out i32_Std);
            ShowTouchData_wnd.m_StdDev_Limit = i32_Std;
            // Gaussian mode 1 here, while ShowRefImage uses 0 for the same window.
            ShowTouchData_wnd.m_Gaussian_Mode = 1;


            ShowTouchData_wnd.m_ShowRange = 0;
            // A small 280x150 window, since m_Display is false and only the statistics are shown.
            ShowTouchData_wnd.Width = 280;
            ShowTouchData_wnd.Height = 150;

            ShowTouchData_wnd.PreSetEnv();
            ShowTouchData_wnd.ShowDialog();
            ShowTouchData_wnd.PreClrEnv();

            // Bits 1, 2, 4 and 8 select max, min, average and standard deviation; for example, 5
            // logs max and average only.
            int l_ShowData = (int)m_LowLimit;
            if ((l_ShowData & 1) == 1)
            {
                sMsg = "Processing_Max=" + ShowTouchData_wnd.m_reg_max + Environment.NewLine;
                m_Console = m_Console + sMsg;
                m_LogContent = m_LogContent + sMsg;
            }
            if ((l_ShowData & 2) == 2)
            {
                sMsg = "Processing_Min=" + ShowTouchData_wnd.m_reg_min + Environment.NewLine;
                m_Console = m_Console + sMsg;
                m_LogContent = m_LogContent + sMsg;
            }
            if ((l_ShowData & 4) == 4)
            {
                sMsg = "Processing_Avg=" + ShowTouchData_wnd.m_reg_mean + Environment.NewLine;
                m_Console = m_Console + sMsg;
                m_LogContent = m_LogContent + sMsg;
            }
            if ((l_ShowData & 8) == 8)
            {
                sMsg = "Processing_StdDev=" + ShowTouchData_wnd.m_reg_std + Environment.NewLine;
                m_Console = m_Console + sMsg;
                m_LogContent = m_LogContent + sMsg;
            }

            int iTemp;

            // A high limit of 2 treats each limit that is set as a ceiling: any statistic above
            // its limit fails with error 2713.
            if ((m_HighLimit == 2) && ((i32_Max > 0 && ShowTouchData_wnd.m_reg_max > i32_Max) ||
                 (i32_Min > 0 && ShowTouchData_wnd.m_reg_min > i32_Min) ||
                 (i32_Avg > 0 && ShowTouchData_wnd.m_reg_mean > i32_Avg) ||
                 (i32_Std > 0 && ShowTouchData_wnd.m_reg_std > i32_Std)))
            {
                m_ErrorCode = 2713;
                m_ErrorMsg = "Noise is over range";
                iTemp = 999;
            }
            else if (((m_HighLimit == 0) || (m_HighLimit == 1)) && ((i32_Max > 0 && ShowTouchData_wnd.m_reg_max < i32_Max) ||
                (i32_Min > 0 && ShowTouchData_wnd.m_reg_min < i32_Min) ||
                (i32_Avg > 0 && ShowTouchData_wnd.m_reg_mean < i32_Avg) ||
                (i32_Std > 0 && ShowTouchData_wnd.m_reg_std < i32_Std)))
            {
                m_ErrorCode = 2713;
                m_ErrorMsg = "Noise is over range";
                iTemp = 999;
            }
            else
            {
              iTemp = 100; 
            }
            return (iTemp);
        }

        /// <summary>
        /// Same flow as ShowGaussian, but with image source 8, a fixed show type of 1, and
        /// m_StrValue read as "timeout;max;min". Both limits are floors.
        /// </summary>
        public int ShowRefImage()
        {
            string sMsg = null;
            int iTemp;
            string[] strSplit = null;
            Module1.ConsoleShow("TouchPanel::ShowRefImage()");

            MOD_SetImageSrc (8, true);
            Module1.Sleep (500);

            if (ShowTouchData_wnd == null)
                ShowTouchData_wnd = new ShowTouchData(m_SelsatiaDevice);

            ShowTouchData_wnd.m_Display = false;
            ShowTouchData_wnd.m_ShowData = (int)m_LowLimit;
            ShowTouchData_wnd.m_ShowType = 1;
            char[] splitter1 = { ';' };
            strSplit = m_StrValue.Split(splitter1);
            int i32_Timeout = 0;
            int i32_Max = 0;
            int i32_Min = 0;
            if (strSplit.Length > 0) Int32.TryParse(strSplit[0], out i32_Timeout);
            ShowTouchData_wnd.m_TimeoutExit = i32_Timeout;
            if (strSplit.Length > 1) Int32.TryParse(strSplit[1], out i32_Max);
            ShowTouchData_wnd.m_Max_Limit = i32_Max;
            if (strSplit.Length > 2) Int32.TryParse(strSplit[2], out i32_Min);
            ShowTouchData_wnd.m_Min_Limit = i32_Min;
            ShowTouchData_wnd.m_Gaussian_Mode = 0;

            ShowTouchData_wnd.m_ShowRange = 0;
            ShowTouchData_wnd.Width = 280;
            ShowTouchData_wnd.Height = 160;

            ShowTouchData_wnd.PreSetEnv();
            ShowTouchData_wnd.ShowDialog();
            ShowTouchData_wnd.PreClrEnv();


            int l_ShowData = (int)m_LowLimit;
            if ((l_ShowData & 1) == 1)
            {
                sMsg = "Processing_Max=" + ShowTouchData_wnd.m_reg_max + Environment.NewLine;
                m_Console = m_Console + sMsg;
                m_LogContent = m_LogContent + sMsg;
            }
            if ((l_ShowData & 2) == 2)
            {
                sMsg = "Processing_Min=" + ShowTouchData_wnd.m_reg_min + Environment.NewLine;
                m_Console = m_Console + sMsg;
                m_LogContent = m_LogContent + sMsg;
            }
            if ((l_ShowData & 4) == 4)
            {
                sMsg = "Processing_Avg=" + ShowTouchData_wnd.m_reg_mean + Environment.NewLine;
                m_Console = m_Console + sMsg;
                m_LogContent = m_LogContent + sMsg;
            }
            if ((l_ShowData & 8) == 8)
            {
                sMsg = "Processing_StdDev=" + ShowTouchData_wnd.m_reg_std + Environment.NewLine;
                m_Console = m_Console + sMsg;
                m_LogContent = m_LogContent + sMsg;
            }
            // The source is switched back to 0 so that later modes read the normal image.
            MOD_SetImageSrc(0, true);
            Module1.Sleep(500);

            // Max is checked before min, so when both are too low only error 2715 is reported.
            if ((i32_Max > 0 && ShowTouchData_wnd.m_reg_max < i32_Max))
            {
              m_ErrorCode = 2715;
              m_ErrorMsg = "Max Ref Image is too low";
              iTemp = 999;
            }
            else if ((i32_Min > 0 && ShowTouchData_wnd.m_reg_min < i32_Min)) {
                m_ErrorCode = 2716;
                m_ErrorMsg = "Min Ref Image is too low";
                iTemp = 999;
            }
            else
            {
              iTemp = 100; 
            }

            return (iTemp);
        }

        /// <summary>
        /// Shows the DX/DY entry dialog with bounds of -100 to 100, turns the two entered values
        /// into 16-bit values, and sends them with Ctrl_DxDy. The result of that call becomes the
        /// test result.
        /// </summary>
        public int DXDY_Manual()
        {
          Module1.ConsoleShow ("TouchPanel::DXDY_Manual()");

          double  fDX;
          double  fDY;
          short   iDX;
          short   iDY;
          int     iTemp;

          if (DxDyEntry_wnd == null)
            DxDyEntry_wnd = new DxDyEntry(m_SelsatiaDevice);

          // Creates a new full-screen window if the old one was closed, so later modes that use it
          // find a live instance.
          if (m_SelsatiaDevice.m_FullScreen.IsDisposed)
            m_SelsatiaDevice.m_FullScreen = new BriteFen.FullScreen (ScreenWidth, ScreenHeight, true, 3);

          DxDyEntry_wnd.Max_Width = 100;
          DxDyEntry_wnd.Max_Height = 100;
          DxDyEntry_wnd.Min_Width = -100;
          DxDyEntry_wnd.Min_Height = -100;
          DxDyEntry_wnd.ShowDialog();
          fDX = DxDyEntry_wnd.Input_Width;
          fDY = DxDyEntry_wnd.Input_Height;

          // 999999 in either field is treated as a cancel, giving result 999 and error 2811.
          if ((fDX == 999999) || (fDY == 999999))
          {
            m_Console = m_Console + "Warning: User cancel entry data !!" + Environment.NewLine;
            m_Result = 999;
            m_ErrorCode = 2811;
            m_ErrorMsg = "User cancel entry data";
            iTemp = 999;
          }
          else
          {
            // fDX is scaled by m_LowLimit into a signed Q15 fraction held to -0x8000..0x7FFF, so a
            // value at or beyond the limit gives the largest shift of its sign; with m_LowLimit set
            // to 1 in SetupDesc, an entry of 0.5 gives 0x4000 (16384).
            iDX = (short)(int)Math.Max(-0x8000, Math.Min(0x7FFF, (fDX / m_LowLimit) * 0x8000));
            // DY is divided by m_HighLimit where DX uses m_LowLimit; both are 1 for this subtype.
            iDY = (short)(int)Math.Max(-0x8000, Math.Min(0x7FFF, (fDY / m_HighLimit) * 0x8000));

            if (iDX < 0)
              iDX = (short)(iDX + 0x10000);

            if (iDY < 0)
              iDY = (short)(iDY + 0x10000);

            // The device call's return value decides pass or fail, through Execute's check for
            // 100.
            m_Result = Ctrl_DxDy(iDX, iDY);
            iTemp = (int)(m_Result);
          }

          return (iTemp);
        }

        /// <summary>
        /// Splits firmwareId into a model (the top four of eight hex digits) and a minor revision
        /// (the low 12 bits); bits 12 to 15 are ignored. For example, 0x053200C5 gives model 0x532
        /// and minor 0xC5, which is true; 0x05320010 is false; 0x05330000 is true because the model
        /// is higher.
        /// </summary>
        public Boolean Check_DXDY_Model()
        {
            Int32 LiModel;
            string StrTemp = null;
            Module1.ConsoleShow ("TouchPanel::Check_DXDY_Model()");

            Boolean IsNewFW;
            Int32 LiRevMinor = (int)(m_SelsatiaDevice.firmwareId & 0xFFF);

            StrTemp = m_SelsatiaDevice.firmwareId.ToString("X8").Substring(0, 4);
            if (StrTemp.Length > 0)
                LiModel = Convert.ToInt32(StrTemp, 16);
            else
                LiModel = 0;

            // && binds tighter than ||, so this reads as (minor at least 0xC2 and model equal to
            // 0x532) or any model above 0x532.
            if ((LiRevMinor >= 0xC2) && (LiModel == 0x532) || (LiModel > 0x532))
                IsNewFW = true;
            else
                IsNewFW = false;

            return IsNewFW;
        }



        #region IDisposable Support

        // Property
        public IntPtr WindowHandle
        {
            // Wraps m_WindowHandle; the only other place that sets it is the handle-taking
            // constructor.
            get { return m_WindowHandle; }
            set { m_WindowHandle = value; }
        }

        /// <summary>
        /// Managed cleanup runs through Cleanup, and the finally block makes sure the base class is
        /// disposed even if that throws.
        /// </summary>
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    Cleanup();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                // When not disposing, Cleanup is skipped and only the base class runs its part.
                base.Dispose(false);
            }
        }

        #endregion

    }
}
