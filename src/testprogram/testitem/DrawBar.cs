/*
 * Runs an on-screen draw test for a touch controller and grades it by the most fingers held down
 * at once. PrepareEnv must run first: it sets sizes, builds the four 10-brush palettes and the
 * history array, and creates the hidden full-screen form. Execute reads
 * "drawType;freeFlag;thickness" from StrValue, then calls open_touches to show the form. It then
 * calls update_touches_tab repeatedly until a time limit runs out or Esc is pressed, calls
 * close_touches and sets Pass or Fail. update_touches_tab draws pressed touches onto
 * trackedTouchesGfx and, in paint mode, joins each one to where the same touch ID was in the
 * previous poll. It keeps that previous frame in m_prevTouches and raises m_FingerCount, which
 * Execute compares with m_LowLimit.
 */
namespace testprogram.testitem
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    public class DrawBar : TestItem
    {
        /// <summary>
        /// Screen size given to PrepareEnv; it sizes the full-screen form built there and any form
        /// open_touches has to rebuild.
        /// </summary>
        public int ScreenWidth;
        public int ScreenHeight;

        /// <summary>
        /// Set from the second field of StrValue. When true, the polling loop ignores the time
        /// limit and the run passes without checking the finger count.
        /// </summary>
        public bool m_FreeTest = false;

        /// <summary>
        /// First field of StrValue. Only 1 sets PaintLines, but any value above 0 makes
        /// update_touches_tab join each touch to its previous position.
        /// </summary>
        public int m_DrawType;
        /// <summary>
        /// Highest number of touches pressed at the same moment during the current run. Execute
        /// resets it to 0 and only update_touches_tab raises it. While it is 0, each pressed touch
        /// clears the canvas first.
        /// </summary>
        public int m_FingerCount;
        /// <summary>
        /// Pressed touches counted in the latest poll.
        /// </summary>
        public int realcount;
        
        /// <summary>
        /// Exposed through the BarTouches property and passed to update_touches_tab by Execute.
        /// </summary>
        public Panel m_BarTouches = null;

        /// <summary>
        /// Pixel size used to turn the controller's fractional coordinates into positions. It
        /// starts as the panel size and open_touches replaces it with the full-screen form's size.
        /// </summary>
        public int touchWindowWidth;
        public int touchWindowHeight;
        public int touchPanelWidth;
        public int touchPanelHeight;

        public int marginTouchWindow;
        public int marginExtWindow;

        /// <summary>
        /// Handed to RegisterIF0 before polling. Only the constructor that takes a handle, or the
        /// WindowHandle property, sets it.
        /// </summary>
        public IntPtr m_WindowHandle;

        public int PaintColor;
        /// <summary>
        /// Third field of StrValue, 3 when missing or unparsable. 1 gives single-pixel dots and
        /// 1-pixel lines without antialiasing, 2 gives a 2-pixel pen, and larger values give filled
        /// strips.
        /// </summary>
        public int PaintThickness;
        public bool PaintLines;

        /// <summary>
        /// Column count of prevCoords, set to 6 in PrepareEnv.
        /// </summary>
        public int NPOINTS_HISTORY;

        /// <summary>
        /// 10 rows by NPOINTS_HISTORY columns. update_touches_tab zeroes it whenever the controller
        /// reports no touches.
        /// </summary>
        public PointF[,] prevCoords;

        public int PaintScale;

        public Image trackedTouchesImg;
        /// <summary>
        /// Surface that update_touches_tab draws on. PrepareEnv points it at the panel;
        /// open_touches swaps it for the full-screen form's graphics.
        /// </summary>
        public Graphics trackedTouchesGfx;
        public Graphics trackedTouchesGfxCopy;

        public SolidBrush myBrush;
        /// <summary>
        /// Active palette, indexed by touch ID minus 1, so IDs 1 to 10 use entries 0 to 9.
        /// open_touches sets it to myBasicColors.
        /// </summary>
        public Brush[] myColors;

        /// <summary>
        /// Each palette holds 10 brushes. The basic set uses stock brushes; the other three are new
        /// SolidBrushes, and the fluo and vivacious sets repeat their first five colours.
        /// </summary>
        public Brush[] myBasicColors;
        public Brush[] myLum75Colors;
        public Brush[] myFluoColors;
        public Brush[] myVivaciousColors;

        /// <summary>
        /// Loop indices kept as fields, so every loop in update_touches_tab writes to the same
        /// shared members.
        /// </summary>
        public int HistoryRow, HistoryColumn, idx;
        public int radius;
        /// <summary>
        /// ximage and yimage are the pixel position of the touch being drawn. zimage is the dot
        /// diameter, and 0 when PaintThickness is 1.
        /// </summary>
        public int ximage;
        public int yimage;
        public int zimage;

        /// <summary>
        /// Current frame of touches. Execute creates it for each run with nTouchesMax slots and
        /// disposes it at the end.
        /// </summary>
        public ct_device.TouchesContainer m_Touches = null;
        /// <summary>
        /// Copy of the previous poll's frame, used to find where each touch ID was so a segment can
        /// join the two positions.
        /// </summary>
        public ct_device.TouchesContainer m_prevTouches = null;

        /// <summary>
        /// Called from Dispose(true) before the base disposal runs. It does no work.
        /// </summary>
        private void Cleanup()
        {

        }

        /// <summary>
        /// Each constructor passes its arguments to the matching TestItem constructor and then
        /// calls SetupDesc, so names and limits are the same for every overload. This one takes the
        /// subtype from p_TestItem.
        /// </summary>
        public DrawBar(testprogram.testitem.TestItem p_TestItem)
            :
            base(p_TestItem)
        {
            SetupDesc(p_TestItem.SubType);
        }


        public DrawBar(uint p_SubType, testprogram.testitem.TestItem p_TestItem)
            :
            base(p_SubType, p_TestItem)
        {
            SetupDesc(p_SubType);
        }

        /// <summary>
        /// Only overload that stores a window handle; the others leave m_WindowHandle at
        /// IntPtr.Zero until WindowHandle is set.
        /// </summary>
        public DrawBar(uint p_SubType, int p_Position, string p_TestName, ct_device.SelsatiaDevice p_SelsatiaDevice, IntPtr p_WindowHandle)
            :
            base(p_SubType, p_Position, p_TestName, p_SelsatiaDevice)
        {
            SetupDesc(p_SubType);
            m_WindowHandle = p_WindowHandle;
        }

        public DrawBar(uint p_SubType, int p_Position, string p_TestName, ct_device.SelsatiaDevice p_SelsatiaDevice)
            :
            base(p_SubType, p_Position, p_TestName, p_SelsatiaDevice)
        {
            SetupDesc(p_SubType);
        }

        public DrawBar(uint p_SubType, int p_Position, string p_TestName)
            :
            base(p_SubType, p_Position, p_TestName)
        {
            SetupDesc(p_SubType);
        }

        public DrawBar(uint p_SubType, int p_Position)
            :
            base(p_SubType, p_Position)
        {
            SetupDesc(p_SubType);
        }

        public DrawBar(uint p_SubType)
            :
            base(p_SubType)
        {
            SetupDesc(p_SubType);
        }

        /// <summary>
        /// Sets fixed names, description, logging flags and limits; it runs from every constructor.
        /// </summary>
        public void SetupDesc(uint p_SubType)
        {
            Module1.ConsoleShow("DrawBar::SetupDesc()");

	        m_XML_TestType       = "DrawBar";
	        m_XML_TestName       = "Draw Test";

	        m_Description        = "Draw Test is intended to verify that the touches on screen are well acquired.";

	        m_Type               = "DrawBar\t\t: Draw Test";

	        m_SubType            = p_SubType;
	        m_enConsole          = true;
	        m_enLog              = true;
	        // m_LowLimit is the exact peak finger count required (5). m_HighLimit is the polling
	        // time in seconds, so 5.00 gives a 5000 ms window.
	        m_LowLimit           = 5.00;
	        m_HighLimit          = 5.00;	
        }

        /// <summary>
        /// Must run before Execute, which relies on the form, palettes and prevCoords created here.
        /// BarTouches supplies the initial canvas size.
        /// </summary>
        public override void PrepareEnv(
            Panel BarTouches,
            Form myForm,            // SelsaTia GUI (Main Windows)
            int p_ScreenW,
            int p_ScreenH
            )
        {
            Module1.ConsoleShow("DrawBar::PrepareEnv()");
            // These defaults feed the FullScreen constructor below; Execute later overwrites
            // PaintLines and PaintThickness from StrValue.
            NPOINTS_HISTORY = 6;
            PaintScale = 1;

            PaintColor = 1;
            PaintThickness = 3;
            PaintLines = true;

            ScreenWidth = p_ScreenW;
            ScreenHeight = p_ScreenH;

            marginTouchWindow = 15;
            marginExtWindow = 20;

            // Initial canvas size; open_touches replaces it with the full-screen form's size
            // before any touch is drawn.
            touchWindowWidth = BarTouches.Width;
            touchWindowHeight = BarTouches.Height;

            // What an earlier call made is released before it is made again.
            MOD_ReleaseDrawing(trackedTouchesGfx, trackedTouchesImg, null);
            trackedTouchesImg = new Bitmap(BarTouches.Width, BarTouches.Height);
            // Panel graphics; the first open_touches call disposes them.
            trackedTouchesGfx = BarTouches.CreateGraphics();
            // makes it use faster and better antialias
           
            trackedTouchesGfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            // Basic color set
            myBasicColors = new Brush[10];

            myLum75Colors = new Brush[10];
            myFluoColors = new Brush[10];
            myVivaciousColors = new Brush[10];

            myBasicColors[0] = Brushes.Red;
            myBasicColors[1] = Brushes.Lime;
            myBasicColors[2] = Brushes.SteelBlue;
            myBasicColors[3] = Brushes.HotPink;
            myBasicColors[4] = Brushes.Orange;
            myBasicColors[5] = Brushes.White;
            myBasicColors[6] = Brushes.LightGreen;
            myBasicColors[7] = Brushes.Cyan;
            myBasicColors[8] = Brushes.Yellow;
            myBasicColors[9] = Brushes.Gray;

            Color lum75Color_1 = Color.FromArgb(30, 214, 27);
            myLum75Colors[0] = new SolidBrush(lum75Color_1);
            Color lum75Color_2 = Color.FromArgb(178, 193, 13);
            myLum75Colors[1] = new SolidBrush(lum75Color_2);
            Color lum75Color_3 = Color.FromArgb(223, 178, 14);
            myLum75Colors[2] = new SolidBrush(lum75Color_3);
            Color lum75Color_4 = Color.FromArgb(253, 159, 145);
            myLum75Colors[3] = new SolidBrush(lum75Color_4);
            Color lum75Color_5 = Color.FromArgb(253, 154, 193);
            myLum75Colors[4] = new SolidBrush(lum75Color_5);
            Color lum75Color_6 = Color.FromArgb(216, 165, 254);
            myLum75Colors[5] = new SolidBrush(lum75Color_6);
            Color lum75Color_7 = Color.FromArgb(181, 178, 255);
            myLum75Colors[6] = new SolidBrush(lum75Color_7);
            Color lum75Color_8 = Color.FromArgb(25, 202, 253);
            myLum75Colors[7] = new SolidBrush(lum75Color_8);
            Color lum75Color_9 = Color.FromArgb(27, 206, 208);
            myLum75Colors[8] = new SolidBrush(lum75Color_9);
            Color lum75Color_10 = Color.FromArgb(22, 212, 101);
            myLum75Colors[9] = new SolidBrush(lum75Color_10);

            Color fluoColor_1 = Color.FromArgb(223, 255, 0);
            myFluoColors[0] = new SolidBrush(fluoColor_1);
            Color fluoColor_2 = Color.FromArgb(255, 0, 131);
            myFluoColors[1] = new SolidBrush(fluoColor_2);
            Color fluoColor_3 = Color.FromArgb(255, 149, 0);
            myFluoColors[2] = new SolidBrush(fluoColor_3);
            Color fluoColor_4 = Color.FromArgb(0, 255, 58);
            myFluoColors[3] = new SolidBrush(fluoColor_4);
            Color fluoColor_5 = Color.FromArgb(12, 208, 247);
            myFluoColors[4] = new SolidBrush(fluoColor_5);
            Color fluoColor_6 = Color.FromArgb(223, 255, 0);
            myFluoColors[5] = new SolidBrush(fluoColor_6);
            Color fluoColor_7 = Color.FromArgb(255, 0, 131);
            myFluoColors[6] = new SolidBrush(fluoColor_7);
            Color fluoColor_8 = Color.FromArgb(255, 149, 0);
            myFluoColors[7] = new SolidBrush(fluoColor_8);
            Color fluoColor_9 = Color.FromArgb(0, 255, 58);
            myFluoColors[8] = new SolidBrush(fluoColor_9);
            Color fluoColor_10 = Color.FromArgb(12, 208, 247);
            myFluoColors[9] = new SolidBrush(fluoColor_10);

            Color vivacousColor_1 = Color.FromArgb(204, 12, 57);
            myVivaciousColors[0] = new SolidBrush(vivacousColor_1);
            Color vivacousColor_2 = Color.FromArgb(230, 120, 30);
            myVivaciousColors[1] = new SolidBrush(vivacousColor_2);
            Color vivacousColor_3 = Color.FromArgb(200, 207, 2);
            myVivaciousColors[2] = new SolidBrush(vivacousColor_3);
            Color vivacousColor_4 = Color.FromArgb(248, 252, 193);
            myVivaciousColors[3] = new SolidBrush(vivacousColor_4);
            Color vivacousColor_5 = Color.FromArgb(22, 147, 167);
            myVivaciousColors[4] = new SolidBrush(vivacousColor_5);
            Color vivacousColor_6 = Color.FromArgb(204, 12, 57);
            myVivaciousColors[5] = new SolidBrush(vivacousColor_6);
            Color vivacousColor_7 = Color.FromArgb(230, 120, 30);
            myVivaciousColors[6] = new SolidBrush(vivacousColor_7);
            Color vivacousColor_8 = Color.FromArgb(200, 207, 2);
            myVivaciousColors[7] = new SolidBrush(vivacousColor_8);
            Color vivacousColor_9 = Color.FromArgb(248, 252, 193);
            myVivaciousColors[8] = new SolidBrush(vivacousColor_9);
            Color vivacousColor_10 = Color.FromArgb(22, 147, 167);
            myVivaciousColors[9] = new SolidBrush(vivacousColor_10);

            // Ten rows, one for each touch ID that update_touches_tab accepts.
            prevCoords = new PointF[10, NPOINTS_HISTORY];

            
            // The full-screen form is built once here, replacing and disposing the previous one, and
            // hidden. open_touches shows it when the run starts.
            if (m_SelsatiaDevice.m_FullScreen != null)
                m_SelsatiaDevice.m_FullScreen.Dispose();
            // Built with PaintLines true and thickness 3; open_touches builds a new one with
            // Execute's values only if this one has been disposed.
            m_SelsatiaDevice.m_FullScreen = new BriteFen.FullScreen(ScreenWidth, ScreenHeight, PaintLines, PaintThickness);
            trackedTouchesGfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            m_SelsatiaDevice.m_FullScreen.Owner = myForm;

            // Form and its TrackedTouches area are sized to the full screen given to PrepareEnv.
            m_SelsatiaDevice.m_FullScreen.Width = ScreenWidth;
            m_SelsatiaDevice.m_FullScreen.Height = ScreenHeight;
            m_SelsatiaDevice.m_FullScreen.TrackedTouches.Width = ScreenWidth;
            m_SelsatiaDevice.m_FullScreen.TrackedTouches.Height = ScreenHeight;
            m_SelsatiaDevice.m_FullScreen.Hide();
        }

        /// <summary>
        /// Runs one graded pass. The result ends up in m_TestState and m_ErrorCode, not in
        /// m_Result, which is reset to 0 at the end.
        /// </summary>
        public override void Execute() 
        {
  	        string[] xstring=null;

            bool testAgain;
            Module1.ConsoleShow("DrawBar::Execute()");
            
            ResetProgress(1, 5);
            m_ErrorCode = 0;
            m_ErrorMsg = "";
            SetProgress(1, 100);
            
            // A CheckModel failure ends the test with code 1001 before touch is enabled or any
            // container is created.
            if( CheckModel() > 0 )
            {
                m_ErrorCode = 1001;
                m_ErrorMsg = "Open Device Error";
                FullProgress();
                return;     // Return Directly
            }
            
            // Starts at the failing value, so any path that does not set 100 ends as Fail.
            m_Result = 999.0;

            m_Touches = new ct_device.TouchesContainer(m_SelsatiaDevice.nTouchesMax);
            m_prevTouches = new ct_device.TouchesContainer(m_SelsatiaDevice.nTouchesMax);

			// StrValue format is "drawType;freeFlag;thickness". For example, "1;0;5" is paint
			// mode, timed, thickness 5. Missing or unparsable fields fall back to 0, false and 3.
			xstring = StrValue.Split(';');
			if( xstring.Length > 0 )
			{
				if( !int.TryParse(xstring[0], out m_DrawType) )
				{
					m_DrawType = 0;
				}  
			}
			else
			{
				m_DrawType = 0;
			}

			if( xstring.Length > 1 )
			{
                int x_FreeFlag = 0;
				// Any positive integer turns on free mode.
				if( !int.TryParse(xstring[1], out x_FreeFlag) )
				{
                    x_FreeFlag = 0;
				}  
                m_FreeTest = false;
                if (x_FreeFlag > 0) m_FreeTest = true;
			}
			else
			{
                m_FreeTest = false;
			}
            if (xstring.Length > 2)
            {
                // A failed TryParse leaves PaintThickness at 0, so the fallback below restores 3.
                if (!int.TryParse(xstring[2], out PaintThickness))
                {
                    PaintThickness = 3;
                }
            }
            else
            {
                PaintThickness = 3;
            }

            // Only type 1 is reported as paint mode and sets PaintLines.
            if (m_DrawType == 1)
            {
                SetRichText("Paint Mode to Drawing...", true);
                PaintLines = true;
            }
            else
            {
                SetRichText("Dot Mode to Drawing...", true);
                PaintLines = false;
            }

            // Touch stays enabled for the whole loop and is disabled only after grading.
            MOD_EnableTouch();

            testAgain = true;
	        // Both branches below set testAgain to false, so the body runs once.
	        while(testAgain==true)
	        {

                // TrackedTouches Full Screen
	    	    open_touches(m_FreeTest);
	    	    // Half-second pause after showing the form, before the timing window starts.
	    	    Module1.Sleep(500);
		        uint x_timetick;
                // Test Finger(s) Numbers begin
                m_FingerCount = 0;
                m_SelsatiaDevice.m_HidTouch.RegisterIF0(m_WindowHandle);
                x_timetick = Module1.GetTickCount();
                // In timed mode the loop ends after m_HighLimit × 1000 ms (5000 ms with
                // SetupDesc's values) or on Esc. In free mode only Esc ends it.
                while( ((Module1.GetTickCount() - x_timetick) < m_HighLimit * 1000) || (m_FreeTest == true) )
		        {
                    // While the form is minimised, neither touches nor Esc are checked; messages
                    // are still pumped.
                    if (m_SelsatiaDevice.m_FullScreen.WindowState != FormWindowState.Minimized)
                    {
                        if (m_SelsatiaDevice.m_FullScreen.m_PressEsc == true)
                        {
                            break;
                        }

                        update_touches_tab(
                                m_BarTouches
                        );
                    }
                    // Pumping messages inside this busy loop lets the form set its Esc, F1 and F2
                    // flags while polling continues.
                    System.Windows.Forms.Application.DoEvents();
                }
		        // Test Finger(s) Numbers end
                
                close_touches();
    	        if(m_FreeTest == true)
    	        {
                    m_Result = 100.0;
                    testAgain = false;
		        }else
		        {
                    // Exact comparison against m_LowLimit. With limit 5, a peak of 4 or 6 fails
                    // with 1703, and a peak of 5 asks the operator to judge the drawing.
                    if (m_FingerCount == m_LowLimit)
			        {
	                    DialogResult result = MessageBox.Show("Do you consider this test as PASS? (Yes=PASS / No=FAIL)", "SelsaTia GUI - Message", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                        if (result == DialogResult.Yes )
                        {
                            m_Result = 100.0;
                        }
                        else
                        {
                            m_Console = m_Console + "Draw Line Is Error" + Environment.NewLine;
                            m_Result = 999.0;
                            m_ErrorCode = 1702;
                            m_ErrorMsg = "Draw Line Is Error";
                        }
		            }else
		            {
                        m_Console = m_Console + "Test Fingers Is Error" + Environment.NewLine;
                        m_Result = 999.0;
                        m_ErrorCode = 1703;
                        m_ErrorMsg = "Test Fingers Is Error";
		            }
                    testAgain = false;
		        }   
	        }
            
            MOD_DisableTouch();

	        // Only 100 counts as Pass: free mode, or an operator Yes.
	        if(m_Result == 100.00)
	        {
    	        m_TestState = t_TState.Pass;
	        }
	        else
	        {
    	        m_TestState = t_TState.Fail;
	        }

            m_Result = 0.00;        // Neutral

            // The containers belong to this run and are released after grading.
            if (m_Touches != null) m_Touches.Dispose();
            if (m_prevTouches != null) m_prevTouches.Dispose();
            FullProgress();
        }


        public Panel BarTouches
        {
            get { return m_BarTouches; }
            set { m_BarTouches = value; }
        }

        /// <summary>
        /// One poll of the controller. It draws this frame's pressed touches, stores the frame for
        /// the next poll and raises m_FingerCount. The panel argument is not read.
        /// </summary>
        public void update_touches_tab(
            Panel BarTouches
            )
        {
	        double llength,theta;
            PointF[] p1 = null;
            int pidx, px, py;
	        

            // If the read fails, nothing is drawn and neither m_prevTouches nor m_FingerCount
            // changes.
            if( m_SelsatiaDevice.ControllerGetTouches(m_Touches) == false)
	        {
                // OOPS !
	        }else
	        {
                // An empty frame resets the whole coordinate history to zeros.
                if (m_Touches.nTotal == 0)
                {
                    for (HistoryRow = 0; HistoryRow < 10; HistoryRow++)
			        {
				        for (HistoryColumn = 0; HistoryColumn < NPOINTS_HISTORY; HistoryColumn++)
                        {
				            prevCoords[HistoryRow,HistoryColumn] = new PointF(0, 0);
                        }
                    }
                }
                else
                {   // The ID of circle for srceen 
                    // Scans every slot up to nMax. IDs outside 1 to 10 are skipped because each
                    // palette has 10 entries, indexed by ID minus 1.
                    for (idx = 0; idx < m_Touches.nMax; idx++)
                    {
                        if (m_Touches.touches[idx].ID == 0 || m_Touches.touches[idx].ID > 10) continue;
                        if (PaintThickness == 1)
                        {
                            zimage = 0;
                        }
                        else
                        {
                            zimage = PaintThickness;
                        }
                        // F1 mirrors horizontally and F2 mirrors vertically. For example, x = 0.25
                        // on a 1920-pixel width gives 480, or 1440 when mirrored.
                        if (m_SelsatiaDevice.m_FullScreen.m_PressF1 == true)
                        {
                            ximage = touchWindowWidth - (int)((double)(m_Touches.touches[idx].x) * touchWindowWidth);
                        }
                        else
                        {
                            ximage = (int)((double)(m_Touches.touches[idx].x) * touchWindowWidth);
                        }
                        if (m_SelsatiaDevice.m_FullScreen.m_PressF2 == true)
                        {
                            yimage = touchWindowHeight - (int)((double)(m_Touches.touches[idx].y) * touchWindowHeight);
                        }
                        else
                        {
                            yimage = (int)((double)(m_Touches.touches[idx].y) * touchWindowHeight);
                        }
                        // Only touches with the tip switch down are drawn and joined.
                        if (m_Touches.touches[idx].tipsw == true)
                        {
                            // The first press of a run wipes the prompt text. In that first frame
                            // the clear runs for each pressed touch, so only the last touch drawn
                            // in it remains.
                            if (m_FingerCount == 0)
                            {
                                if (m_SelsatiaDevice.m_FullScreen.IsDisposed == true || trackedTouchesGfx == null)
                                {
                                    return;
                                }
                                trackedTouchesGfx.Clear(Color.Empty);
                            }

                            // Leaving here skips the count and the m_prevTouches copy for this
                            // poll.
                            if (m_SelsatiaDevice.m_FullScreen.IsDisposed == true || trackedTouchesGfx == null)
                            {
                                return;
                            }

                            // Thickness 1 draws a single pixel; otherwise a circle of diameter
                            // zimage is drawn.
                            if (zimage == 0)
                            {
                                trackedTouchesGfx.FillRectangle(
                                    myColors[m_Touches.touches[idx].ID - 1],
                                    ximage, yimage, 1, 1);
                            }
                            else
                            {
                                try
                                {
                                    // Centred on the touch using integer halves; zimage 5 at (100,
                                    // 200) gives the rectangle (98, 198, 5, 5).
                                    Rectangle circleRect = new Rectangle(ximage - zimage / 2, yimage - zimage / 2, zimage, zimage);
                                    trackedTouchesGfx.FillEllipse(myColors[m_Touches.touches[idx].ID - 1], circleRect);
                                }
                                catch (Exception)
                                {
                                    // A drawing failure skips the rest of this touch, including
                                    // its joining segment.
                                    continue;
                                }
                            }
                            // Joins only to the same ID's position in the previous poll, and only
                            // if that touch was pressed then.
                            if (m_DrawType > 0)
                            {
                                for (pidx = 0; pidx < m_Touches.nMax; pidx++)
                                {
                                    if (m_prevTouches.touches[pidx].ID == m_Touches.touches[idx].ID &&
                                        m_prevTouches.touches[pidx].tipsw == true)
                                    {
                                        if (m_SelsatiaDevice.m_FullScreen.m_PressF1 == true)
                                        {
                                            px = touchWindowWidth - (int)((double)(m_prevTouches.touches[pidx].x) * touchWindowWidth);
                                        }
                                        else
                                        {
                                            px = (int)((double)(m_prevTouches.touches[pidx].x) * touchWindowWidth);
                                        }
                                        if (m_SelsatiaDevice.m_FullScreen.m_PressF2 == true)
                                        {
                                            py = touchWindowHeight - (int)((double)(m_prevTouches.touches[pidx].y) * touchWindowHeight);
                                        }
                                        else
                                        {
                                            py = (int)((double)(m_prevTouches.touches[pidx].y) * touchWindowHeight);
                                        }
                                        // theta is the direction from the previous point to the
                                        // current one. dx 0 becomes 1 to avoid dividing by zero,
                                        // and adding π when dx is negative restores leftward
                                        // directions that Atan cannot tell apart.
                                        llength = zimage;
                                        double dy, dx;
                                        dy = yimage - py;
                                        dx = ximage - px;
                                        if (dx == 0) dx = 1;
                                        theta = Math.Atan(dy / dx);
                                        if (dx < 0) theta += Math.PI;
                                        // a, b, c2 and d sit half the width either side of the
                                        // line, forming a strip zimage wide. Previous (0,0),
                                        // current (10,0) and zimage 4 give theta 0 and corners
                                        // (0,-2), (10,-2), (10,2), (0,2).
                                        PointF a = new PointF(
                                                    (float)(Convert.ToSingle(px) + Convert.ToSingle(llength) / 2.0 * Convert.ToSingle(Math.Sin(theta))),
                                                    (float)(Convert.ToSingle(py) - Convert.ToSingle(llength) / 2.0 * Convert.ToSingle(Math.Cos(theta))));
                                        PointF b = new PointF(
                                                    (float)(Convert.ToSingle(ximage) + Convert.ToSingle(zimage) / 2.0 * Convert.ToSingle(Math.Sin(theta))),
                                                    (float)(Convert.ToSingle(yimage) - Convert.ToSingle(zimage) / 2.0 * Convert.ToSingle(Math.Cos(theta))));
                                        PointF c2 = new PointF(
                                                    (float)(Convert.ToSingle(ximage) - Convert.ToSingle(zimage) / 2.0 * Convert.ToSingle(Math.Sin(theta))),
                                                    (float)(Convert.ToSingle(yimage) + Convert.ToSingle(zimage) / 2.0 * Convert.ToSingle(Math.Cos(theta))));
                                        PointF d = new PointF(
                                                    (float)(Convert.ToSingle(px) - Convert.ToSingle(llength) / 2.0 * Convert.ToSingle(Math.Sin(theta))),
                                                    (float)(Convert.ToSingle(py) + Convert.ToSingle(llength) / 2.0 * Convert.ToSingle(Math.Cos(theta))));

                                        p1 = new PointF[4];
                                        p1[0] = a;
                                        p1[1] = b;
                                        p1[2] = c2;
                                        p1[3] = d;

                                        if (m_SelsatiaDevice.m_FullScreen.IsDisposed == true || trackedTouchesGfx == null)
                                        {
                                            return;
                                        }

                                        // Each branch sets SmoothingMode, and the setting stays on
                                        // trackedTouchesGfx for the dots drawn later. The 0.5
                                        // offsets centre a 1-pixel line on pixel centres.
                                        if (PaintThickness == 1)
                                        {
                                            trackedTouchesGfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                                            using (Pen l_Pen = new Pen(myColors[m_Touches.touches[idx].ID - 1], Convert.ToSingle(PaintThickness)))
                                                trackedTouchesGfx.DrawLine(l_Pen,
                                                Convert.ToSingle(px) + 0.5f, Convert.ToSingle(py) + 0.5f,
                                                Convert.ToSingle(ximage) + 0.5f, Convert.ToSingle(yimage) + 0.5f);
                                        }
                                        else if (PaintThickness == 2)
                                        {
                                            trackedTouchesGfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                                            using (Pen l_Pen = new Pen(myColors[m_Touches.touches[idx].ID - 1], Convert.ToSingle(PaintThickness)))
                                                trackedTouchesGfx.DrawLine(l_Pen, px, py, ximage, yimage);
                                        }
                                        else
                                        {
                                            // Thicker strokes fill the strip and outline it with a
                                            // 1-pixel pen of the same colour.
                                            trackedTouchesGfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                                            trackedTouchesGfx.FillPolygon(myColors[m_Touches.touches[idx].ID - 1], p1);
                                            using (Pen l_Pen = new Pen(myColors[m_Touches.touches[idx].ID - 1], 1))
                                                trackedTouchesGfx.DrawPolygon(l_Pen, p1);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
		        // Counts pressed touches among the first nTotal slots, never going past nMax.
		        realcount = 0;
		        for (idx = 0; idx < m_Touches.nTotal; idx++)
		        {
                    if (idx >= m_Touches.nMax) break;
                    if (m_Touches.touches[idx].tipsw==true)
                    {
                        realcount++;
                    }
		        }
                // Saves this frame so the next poll can join each touch to it.
                m_prevTouches.Assign(m_Touches);
                
                // Keeps the largest simultaneous count seen in this run.
                if( realcount > m_FingerCount )
                {
                    m_FingerCount = realcount;  
                }
            }
        }

        /// <summary>
        /// Hides the test surface after polling; a form that is already disposed is left alone.
        /// </summary>
        public void close_touches()
        {
            Module1.ConsoleShow("DrawBar::close_touches()");
            if (m_SelsatiaDevice.m_FullScreen.IsDisposed == false)
            {
                m_SelsatiaDevice.m_FullScreen.Close();
            }
        }

        /// <summary>
        /// Prepares the full-screen form for a run: it resets the palette, rebuilds the form if
        /// disposed, and draws the prompt.
        /// </summary>
        public void open_touches([MarshalAs(UnmanagedType.U1)] bool FreeTest)
        {
	        Font tmpFont;
            Font tmpFontFree = null;
            
            Module1.ConsoleShow("DrawBar::open_touches()");

            myColors = myBasicColors;
            PaintColor = 1;

            if (m_SelsatiaDevice.m_FullScreen.IsDisposed == true)
            {
                // A rebuilt form uses the PaintLines and PaintThickness that Execute has just set.
                m_SelsatiaDevice.m_FullScreen = new BriteFen.FullScreen(ScreenWidth, ScreenHeight, PaintLines, PaintThickness);
            }
            if (trackedTouchesGfx != null) trackedTouchesGfx.Dispose();      
            
            // From here on, every drawing call goes to the full-screen form's own graphics.
            trackedTouchesGfx = m_SelsatiaDevice.m_FullScreen.trackedTouchesGfx;

	        m_SelsatiaDevice.m_FullScreen.Show();
            m_SelsatiaDevice.m_FullScreen.BringToFront();
	        m_SelsatiaDevice.m_FullScreen.trackedTouchesGfx.Clear(Color.Empty);

	        // Touch coordinates are now scaled to the full-screen form's size.
	        touchWindowWidth = m_SelsatiaDevice.m_FullScreen.Width;
	        touchWindowHeight = m_SelsatiaDevice.m_FullScreen.Height;

	        trackedTouchesGfx.Clear(Color.Empty);

	        // Prompt drawn with palette entry 8 at a third of the width and height; the first
	        // press clears it.
	        if(FreeTest==true)
	        {
		        tmpFontFree = new Font("Arial", 20);
		        trackedTouchesGfx.DrawString("   Free  Drawing ....",tmpFontFree , myColors[8], (float)(touchWindowWidth/3.0), (float)(touchWindowHeight/3.0));
		        tmpFontFree.Dispose();
	        }
	        else
	        {
		        tmpFont = new Font("Arial", 20);
                // Prompt shows the required finger count from LowLimit.
                double nFingers = LowLimit;
		        trackedTouchesGfx.DrawString(nFingers.ToString() + "  Finger(s) Drawing ....", tmpFont , myColors[8], (float)(touchWindowWidth/3.0), (float)(touchWindowHeight/3.0));
		        tmpFont.Dispose();
	        }
        }

        /// <summary>
        /// Handle registered with the HID interface when Execute starts polling.
        /// </summary>
        public IntPtr WindowHandle
        {
            get { return m_WindowHandle; }
            set { m_WindowHandle = value; }
        }

        /// <summary>
        /// When disposing, base disposal runs even if Cleanup throws.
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
                base.Dispose(false);
            }
        }


    }
}
