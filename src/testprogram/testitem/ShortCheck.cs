/*
 * Describes a short-check contact test whose sub-type selects a CS standard-deviation variant or a
 * CD averaging variant, and manages drawing resources plus a full-screen window kept on the device
 * object. Each constructor runs a base TestItem constructor, then SetupDesc. PrepareEnv builds a
 * Graphics on the given panel and replaces the window. show_matrix then moves drawing onto the
 * window's Graphics, and close_matrix closes the window; both expect PrepareEnv to have run.
 * Dispose(true) passes the drawing resources to the release helper through Cleanup before base
 * disposal.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using ct_device;
using ct_classifier;
using BriteFen;

namespace testprogram.testitem
{
    public partial class ShortCheck : TestItem
    {
        /// <summary>
        /// PrepareEnv replaces this with a new empty Panel on every call, and Cleanup passes it on
        /// for release.
        /// </summary>
        public Panel m_BarTouches;

        private int m_ChannelMode;
        private int m_ShowMatrix;

        private int m_GEN_CONF;

        private int m_TEST0;
        private int m_DAQ_CONF10;
        private int m_DAQ_CONF14;
        private int m_DAQ_CONF15;

        private int m_DAQ_CONF13;

        private int m_CD_CHNSEL0;
        private int m_CD_CHNSEL1;
        private int m_CD_CHNSEL2;
        private int m_CD_CHNSEL3;
        private int m_CD_CHNSEL4;
        private int m_CD_CHNSEL5;

        /// <summary>
        /// The register fields above have no assignment in this class.
        /// </summary>
        private int m_SampleChannel;
        private int m_SaveData2Log;

        //FOR TRACKING FINGERS ON SCREEN.
        private Image trackedTouchesImg;
        /// <summary>
        /// Starts as the Graphics of the panel passed to PrepareEnv and is switched to the
        /// full-screen window's Graphics by show_matrix.
        /// </summary>
        private Graphics trackedTouchesGfx;
        private SolidBrush myBrush;
        private Brush[] myColors;
        private Brush[] myBasicColors;
        private Brush[] myLum75Colors;
        private Brush[] myFluoColors;
        private Brush[] myVivaciousColors;

        private int touchWindowWidth;
        private int touchWindowHeight;
        private int touchPanelWidth;
        private int touchPanelHeight;
        private int ScreenWidth;
        private int ScreenHeight;
        private int m_TP_Width;
        private int m_TP_Height;

        /// <summary>
        /// The variant text follows the source item's SubType.
        /// </summary>
        public ShortCheck(TestItem p_TestItem)
            : base(p_TestItem)
        {
            SetupDesc(p_TestItem.SubType);

        }

        public ShortCheck(uint p_SubType, TestItem p_TestItem)
            : base(p_SubType, p_TestItem)
        {
            SetupDesc(p_SubType);
        }

        //constructor
        public ShortCheck(uint p_SubType, int p_Position, string p_TestName, SelsatiaDevice p_SelsatiaDevice)
            : base(p_SubType, p_Position, p_TestName, p_SelsatiaDevice)
        {
            SetupDesc(p_SubType);
        }

        //constructor
        public ShortCheck(
             uint p_SubType,
             int p_Position,
             string p_TestName
        )
            : base(p_SubType, p_Position, p_TestName)
        {
            SetupDesc(p_SubType);
        }

        public ShortCheck(
            uint p_SubType,
            int p_Position
        )
            : base(p_SubType, p_Position)
        {
            SetupDesc(p_SubType);
        }

        public ShortCheck(
            uint p_SubType
        )
            : base(p_SubType)
        {
            SetupDesc(p_SubType);

        }
        /// <summary>
        /// Called at the start of PrepareEnv and from Dispose(true); it passes the current
        /// Graphics, image and panel to the release helper.
        /// </summary>
        private void Cleanup()
        {
            MOD_ReleaseDrawing(trackedTouchesGfx, trackedTouchesImg, m_BarTouches);
        }
        //setup id and description for this test.
        //to be display in the setting grid also the description for the
        //testing status.
        public void SetupDesc(uint p_SubType)
        {
            Module1.ConsoleShow("ShortCheck::SetupDesc()");
            // Only sub-type 0 gives the CS Std variant; 1, 2 or any other non-zero value gives the
            // CD variant. Both share the "ShortCheck" XML test type, so only the name and
            // description tell them apart.
            if (p_SubType == 0)
            {
                m_XML_TestType = "ShortCheck";
                m_XML_TestName = "Short Check - Std";
                m_Type = "ShortCheck\t: Short Check - Std";
                m_Description = "Short Check test is intended to check bad contact on the CS pins. It reads many raw data frames, and compute the standard deviation of the data per column.";
            }
            else
            {
                m_XML_TestType = "ShortCheck";
                m_XML_TestName = "Short Check - CD";
                m_Type = "ShortCheck\t: Short Check - CD";
                m_Description = "Short Check test is intended to check bad contact on the CD pins. It reads many raw data frames, and compute the averaged of the data per column.";

            }

            // The raw argument is kept, so a sub-type of 7 stays 7 while the text describes the CD
            // variant.
            m_SubType = p_SubType;

            m_enConsole = true;
            m_enLog = true;

            // Default parameter string with five semicolon-separated fields; it overwrites any
            // earlier value on every call.
            m_StrValue = "1;0;0;90;0";
        }

        //setup environment before the execution to be done.
        public override void PrepareEnv(Panel BarTouches, Form myForm, int p_ScreenW, int p_ScreenH)
        {
            Module1.ConsoleShow("ShortCheck::PrepareEnv()");
            // Runs before the fields are reassigned, so resources from an earlier call are
            // released first.
            Cleanup();
            ScreenWidth = p_ScreenW;
            ScreenHeight = p_ScreenH;
            // BarTouches must not be null; its size serves as the touch window size until
            // show_matrix switches to the window's size.
            touchWindowWidth = BarTouches.Width;
            touchWindowHeight = BarTouches.Height;

            m_BarTouches = new Panel();
            trackedTouchesImg = new Bitmap(BarTouches.Width, BarTouches.Height);
            // The caller must dispose this Graphics; show_matrix disposes it when it redirects the
            // field.
            trackedTouchesGfx = BarTouches.CreateGraphics();
            trackedTouchesGfx.SmoothingMode = SmoothingMode.AntiAlias;

            //Colors is an ordered color pallete.  
            myBasicColors = new Brush[10];
            myColors = new Brush[10];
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

            myColors[0] = Brushes.Blue;
            myColors[1] = Brushes.Teal;
            myColors[2] = Brushes.HotPink;
            myColors[3] = Brushes.Red;
            myColors[4] = Brushes.White;
            myColors[5] = Brushes.Lime;
            myColors[8] = Brushes.Yellow;

            // Each call disposes and replaces the device's shared full-screen window, which stays
            // hidden until show_matrix.
            if (m_SelsatiaDevice.m_FullScreen != null)
                m_SelsatiaDevice.m_FullScreen.Dispose();
            // The window gets the passed screen size here and again through Width and Height, with
            // TrackedTouches matched to it.
            m_SelsatiaDevice.m_FullScreen = new FullScreen(ScreenWidth, ScreenHeight, true, ScreenSize.ScreenType_3);
            trackedTouchesGfx.SmoothingMode = SmoothingMode.AntiAlias;
            // As an owned form, the window is minimized and closed with myForm and stays in front
            // of it.
            m_SelsatiaDevice.m_FullScreen.Owner = myForm;
            m_SelsatiaDevice.m_FullScreen.Width = ScreenWidth;
            m_SelsatiaDevice.m_FullScreen.Height = ScreenHeight;
            m_SelsatiaDevice.m_FullScreen.TrackedTouches.Width = ScreenWidth;	//the same width as Screeen size.
            m_SelsatiaDevice.m_FullScreen.TrackedTouches.Height = ScreenHeight;	//the same height as Screeen size.
            m_SelsatiaDevice.m_FullScreen.Hide();
        }


        //show fullscreen window to show finger positons.
        public void show_matrix()
        {
            Module1.ConsoleShow("ShortCheck::show_matrix()");
            // m_FullScreen must already exist. A closed modeless form is disposed, so after
            // close_matrix a new window is made, without the Owner and TrackedTouches sizes set in
            // PrepareEnv.
            if (m_SelsatiaDevice.m_FullScreen.IsDisposed)
                m_SelsatiaDevice.m_FullScreen = new FullScreen(ScreenWidth, ScreenHeight, true, ScreenSize.ScreenType_3);

            // Disposes the panel Graphics from PrepareEnv, unless an earlier call already switched
            // the field. After this, the field holds the Graphics owned by the full-screen window.
            if (trackedTouchesGfx != null && trackedTouchesGfx != m_SelsatiaDevice.m_FullScreen.trackedTouchesGfx)
                trackedTouchesGfx.Dispose();

            trackedTouchesGfx = m_SelsatiaDevice.m_FullScreen.trackedTouchesGfx;
            m_SelsatiaDevice.m_FullScreen.Show();
            m_SelsatiaDevice.m_FullScreen.BringToFront();
            m_SelsatiaDevice.m_FullScreen.trackedTouchesGfx.Clear(Color.Empty);

            // From here on, the touch window size is the full-screen window's size.
            touchWindowWidth = m_SelsatiaDevice.m_FullScreen.Width;
            touchWindowHeight = m_SelsatiaDevice.m_FullScreen.Height;
            trackedTouchesGfx.Clear(Color.Empty);
        }

        //close full-screen matrix
        public void close_matrix()
        {
            Module1.ConsoleShow("ShortCheck::close_matrix()");
            // A disposed window is skipped. Closing disposes it, which makes the next show_matrix
            // build a new one.
            if (m_SelsatiaDevice.m_FullScreen.IsDisposed == false)
                m_SelsatiaDevice.m_FullScreen.Close();
        }

        //destructor;
        protected override void Dispose(bool p_bDisposeAll)
        {
            // A false argument goes straight to the base class. With true, base.Dispose(true)
            // still runs even if Cleanup throws.
            if (!p_bDisposeAll)
            {
                base.Dispose(false);
                return;
            }
            try
            {
                Cleanup();
            }
            finally
            {
                base.Dispose(true);
            }
        }
    }
}
