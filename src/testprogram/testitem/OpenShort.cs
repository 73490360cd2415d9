/*
 * Describes an open/short contact test whose variant (plain, Adv or Cell, each as average or
 * standard deviation) is chosen by a sub-type code. It holds golden reference tables per CS
 * channel, per CD channel and per CS/CD cell, and manages drawing resources and a full-screen
 * window kept on the device object. Each constructor runs a base TestItem constructor, then
 * SetupDesc. CreateGolden must run before the golden accessors hold data; until then getters
 * return 0 and setters do nothing. PrepareEnv must precede show_matrix and close_matrix, which
 * read the window without a null check, and Dispose(true) releases drawing resources through
 * Cleanup.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using BriteFen;
using ct_classifier;
using ct_device;

namespace testprogram.testitem
{
    public partial class OpenShort : TestItem
    {
        /// <summary>
        /// Each PrepareEnv call replaces this with a new empty Panel, and Cleanup passes it to the
        /// release helper with the Graphics and image fields.
        /// </summary>
        public Panel m_BarTouches;

        /// <summary>
        /// Per-CS-channel golden averages, 128 entries after CreateGolden; while this or its Std
        /// partner is null, the CS accessors return 0 or ignore writes.
        /// </summary>
        private ushort[]   m_CS_Golden_Avg;
        /// <summary>
        /// Per-CD-channel golden averages, 80 entries after CreateGolden, guarded the same way
        /// together with the CD Std table.
        /// </summary>
        private ushort[]   m_CD_Golden_Avg;
        private ushort[]   m_CS_Golden_Std;
        private ushort[]   m_CD_Golden_Std;
        /// <summary>
        /// Per-cell golden tables indexed [CS, CD], 128 by 80 after CreateGolden; this one and the
        /// Std table below are checked together by the Raw accessors.
        /// </summary>
        private ushort[,]  m_Raw_Golden_Avg;
        private ushort[,]  m_Raw_Golden_Std;
        /// <summary>
        /// SetupDesc sets this back to false on every call.
        /// </summary>
        private bool       m_LoadGoldenFile;
        /// <summary>
        /// Backing field for GoldenFilePath; it stays null until the property is set, and nothing
        /// here checks the path.
        /// </summary>
        private string     m_GoldenFilePath;

        private int m_ChannelMode;
        private int m_ShowMatrix;

        //FOR TRACKING FINGERS ON SCREEN.
        private Image trackedTouchesImg;
        /// <summary>
        /// Holds a Graphics for the panel passed to PrepareEnv until show_matrix points it at the
        /// full-screen window's Graphics; Cleanup passes whichever one it holds at that moment.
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
        /// The sub-type is read from the source item, so the copy gets the same variant text as
        /// p_TestItem.
        /// </summary>
        public OpenShort(TestItem p_TestItem)
            : base(p_TestItem)
        {
            SetupDesc(p_TestItem.SubType);

        }

        /// <summary>
        /// The base constructor runs first, so SetupDesc's values replace any descriptive fields it
        /// set.
        /// </summary>
        public OpenShort(uint p_SubType, TestItem p_TestItem)
            : base(p_SubType, p_TestItem)
        {
            SetupDesc(p_SubType);
        }

        //constructor
        public OpenShort(uint p_SubType, int p_Position, string p_TestName, SelsatiaDevice p_SelsatiaDevice)
            : base(p_SubType, p_Position, p_TestName, p_SelsatiaDevice)
        {
            SetupDesc(p_SubType);
        }

        //constructor
        public OpenShort(
             uint p_SubType,
             int p_Position,
             string p_TestName
        )
            : base(p_SubType, p_Position, p_TestName)
        {
            SetupDesc(p_SubType);
        }

        public OpenShort(
            uint p_SubType,
            int p_Position
        )
            : base(p_SubType, p_Position)
        {
            SetupDesc(p_SubType);
        }

        public OpenShort(
            uint p_SubType
        )
            : base(p_SubType)
        {
            SetupDesc(p_SubType);

        }
        /// <summary>
        /// Shared by PrepareEnv, before it builds new resources, and by Dispose(true); it hands the
        /// current Graphics, image and panel fields to the release helper.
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
            Module1.ConsoleShow("OpenShort::SetupDesc()");
            // Sub-type mapping: 0 and 1 give the plain average and Std variants, 10 and 11 the Adv
            // ones, and 20 the Cell average. Every other value falls to the Cell Std branch, so a
            // sub-type of 5 is described as "OpenShort_Cell : Open Short - Std".
            if (p_SubType == 0)
            {
                m_XML_TestType = "OpenShort";
                m_XML_TestName = "Open Short - Avg";
                m_Type = "OpenShort\t: Open Short - Avg";
                m_Description = "Open Short test is intended to check bad contact on the CS and CD pins. It reads many raw data frames, and compute the average of the data per row and per column.";
            }
            else if (p_SubType == 1)
            {
                m_XML_TestType = "OpenShort";
                m_XML_TestName = "Open Short - Std";
                m_Type = "OpenShort\t: Open Short - Std";
                m_Description = "Open Short test is intended to check bad contact on the CS and CD pins. It reads many raw data frames, and compute the standard deviation of the data per row and per column.";
            }
            else if (p_SubType == 10)
            {
                m_XML_TestType = "OpenShort_Adv";
                m_XML_TestName = "Open Short - Avg";
                m_Type = "OpenShort_Adv\t: Open Short - Avg";
                m_Description = "Open Short Adv test is intended to check bad contact on the CS and CD pins. It reads many raw data frames, and compute the average of the data per row and per column.";
            }
            else if (p_SubType == 11)
            {
                m_XML_TestType = "OpenShort_Adv";
                m_XML_TestName = "Open Short - Std";
                m_Type = "OpenShort_Adv\t: Open Short - Std";
                m_Description = "Open Short Adv test is intended to check bad contact on the CS and CD pins. It reads many raw data frames, and compute the standard deviation of the data per row and per column.";
            }
            else if (p_SubType == 20)
            {
                m_XML_TestType = "OpenShort_Cell";
                m_XML_TestName = "Open Short - Avg";
                m_Type = "OpenShort_Cell\t: Open Short - Avg";
                m_Description = "Open Short Cell test is intended to check bad contact on the CS and CD pins. It reads many raw data frames, and compute the average of the data per row and per column.";
            }
            else
            {
                m_XML_TestType = "OpenShort_Cell";
                m_XML_TestName = "Open Short - Std";
                m_Type = "OpenShort_Cell\t: Open Short - Std";
                m_Description = "Open Short Cell test is intended to check bad contact on the CS and CD pins. It reads many raw data frames, and compute the standard deviation of the data per row and per column.";
            }

            // The raw argument is stored, so an unlisted value such as 5 stays 5 here even though
            // the text describes the Cell Std variant.
            m_SubType = p_SubType;

            m_enConsole = true;
            m_enLog = true;
            m_LoadGoldenFile = false;

            // Default parameter string in semicolon-separated form; every SetupDesc call
            // overwrites any value string set before.
            m_StrValue = "8;0";
        }

        //create golden files
        public void CreateGolden()
        {
            Module1.ConsoleShow("OpenShort::CreateGolden()");

            // These are the highest channel indices, so each array gets one more slot: 128 CS
            // entries, 80 CD entries, and 128 x 80 = 10240 cells in each raw table.
            const byte MaxCSChannel = 127;
            const byte MaxCDChannel = 79;

            // Each call discards the previous tables and allocates new ones, so values stored
            // earlier through the setters are lost.
            m_CS_Golden_Avg = null;
            m_CS_Golden_Avg = new ushort[MaxCSChannel + 1];

            m_CD_Golden_Avg = null;
            m_CD_Golden_Avg = new ushort[MaxCDChannel + 1];

            m_CS_Golden_Std = null;
            m_CS_Golden_Std = new ushort[MaxCSChannel + 1];
            m_CD_Golden_Std = null;
            m_CD_Golden_Std = new ushort[MaxCDChannel + 1];

            m_Raw_Golden_Avg = null;
            m_Raw_Golden_Avg = new ushort[MaxCSChannel + 1, MaxCDChannel + 1];

            m_Raw_Golden_Std = null;
            m_Raw_Golden_Std = new ushort[MaxCSChannel + 1, MaxCDChannel + 1];
            // After these loops every entry of all six tables is 0.
            for (int i = 0; i < MaxCSChannel + 1; i++)
            {
                m_CS_Golden_Avg[i] = 0;
                m_CS_Golden_Std[i] = 0;
            }

            for (int j = 0; j < MaxCDChannel + 1; j++)
            {
                m_CD_Golden_Avg[j] = 0;
                m_CD_Golden_Std[j] = 0;
            }

            for (int i = 0; i < MaxCSChannel + 1; i++)
            {
                for (int j = 0; j < MaxCDChannel + 1; j++)
                {
                    m_Raw_Golden_Avg[i, j] = 0;
                    m_Raw_Golden_Std[i, j] = 0;
                }
            }

        }

        //setup environment before the execution to be done.
        ///<summary>
        /// prepare env
        /// </summary>
        /// <param name="BarTouches">bar touches</param>
        /// <param name="myForm">my form</param>
        /// <param name="p_ScreenW">screen width</param>
        /// <param name="p_ScreenH">screen height</param>
        public override void PrepareEnv(Panel BarTouches, Form myForm, int p_ScreenW, int p_ScreenH)
        {
            Module1.ConsoleShow("OpenShort::PrepareEnv()");
            // Cleanup runs before the fields are reassigned, so the resources from an earlier
            // PrepareEnv call reach the release helper first.
            Cleanup();
            ScreenWidth = p_ScreenW;
            ScreenHeight = p_ScreenH;
            // BarTouches must not be null; its size becomes the touch window size until
            // show_matrix replaces it with the full-screen window's size.
            touchWindowWidth = BarTouches.Width;
            touchWindowHeight = BarTouches.Height;

            m_BarTouches = new Panel();
            trackedTouchesImg = new Bitmap(BarTouches.Width, BarTouches.Height);
            // CreateGraphics returns a Graphics that the caller must dispose; show_matrix disposes
            // this one when it switches to the window's Graphics.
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

            // Each call disposes and replaces the device's shared full-screen window. It is created
            // hidden and only becomes visible through show_matrix.
            if (m_SelsatiaDevice.m_FullScreen != null)
                m_SelsatiaDevice.m_FullScreen.Dispose();
            // The window is created at the passed screen size, then sized again below, and its
            // TrackedTouches area is made to match.
            m_SelsatiaDevice.m_FullScreen = new FullScreen(ScreenWidth, ScreenHeight, true, ScreenSize.ScreenType_3);
            trackedTouchesGfx.SmoothingMode = SmoothingMode.AntiAlias;
            // A WinForms owned form is minimized and closed with its owner and is kept in front of
            // it.
            m_SelsatiaDevice.m_FullScreen.Owner = myForm;
            m_SelsatiaDevice.m_FullScreen.Width = ScreenWidth;
            m_SelsatiaDevice.m_FullScreen.Height = ScreenHeight;
            m_SelsatiaDevice.m_FullScreen.TrackedTouches.Width = ScreenWidth;	//the same width as Screeen size.
            m_SelsatiaDevice.m_FullScreen.TrackedTouches.Height = ScreenHeight;	//the same height as Screeen size.
            m_SelsatiaDevice.m_FullScreen.Hide();
        }

        public void show_matrix()
        {
            Module1.ConsoleShow("OpenShort::show_matrix()");
            // m_FullScreen must already exist, as PrepareEnv ensures. A modeless form is disposed
            // when closed, so after close_matrix this creates a new window that has only the
            // constructor's settings, not the Owner and TrackedTouches sizes that PrepareEnv
            // applies.
            if (m_SelsatiaDevice.m_FullScreen.IsDisposed)
                m_SelsatiaDevice.m_FullScreen = new FullScreen(ScreenWidth, ScreenHeight, true, ScreenSize.ScreenType_3);

            // Releases the panel Graphics created in PrepareEnv before this field switches to the
            // full-screen window's Graphics, unless an earlier call already switched it. After this,
            // the field points to a Graphics owned by the window.
            if (trackedTouchesGfx != null && trackedTouchesGfx != m_SelsatiaDevice.m_FullScreen.trackedTouchesGfx)
                trackedTouchesGfx.Dispose();

            trackedTouchesGfx = m_SelsatiaDevice.m_FullScreen.trackedTouchesGfx;
            m_SelsatiaDevice.m_FullScreen.Show();
            m_SelsatiaDevice.m_FullScreen.BringToFront();
            m_SelsatiaDevice.m_FullScreen.trackedTouchesGfx.Clear(Color.Empty);

            // From here on, the touch window size is the full-screen window's size, not the
            // panel's.
            touchWindowWidth = m_SelsatiaDevice.m_FullScreen.Width;
            touchWindowHeight = m_SelsatiaDevice.m_FullScreen.Height;
            trackedTouchesGfx.Clear(Color.Empty);
        }

        public void close_matrix()
        {
            Module1.ConsoleShow("OpenShort::close_matrix()");
            // The disposed check skips a window that is already gone. Closing also disposes it, so
            // the next show_matrix builds a new one.
            if (m_SelsatiaDevice.m_FullScreen.IsDisposed == false)
                m_SelsatiaDevice.m_FullScreen.Close();
        }

        /// <summary>
        /// Type 0 reads the average table and any other Type reads the Std table, so Type 1 and
        /// Type 5 read the same data. Before CreateGolden, 0 is returned; after it, Index must be
        /// 0–127, or the array access throws.
        /// </summary>
        public ushort get_CS_Golden(int Type, int Index)  //0 : Avg. 1 : Std.
        {
            if (m_CS_Golden_Avg == null || m_CS_Golden_Std == null)
                return 0;

            if (Type == 0)
                return m_CS_Golden_Avg[Index];
            else
                return m_CS_Golden_Std[Index];

        }

        /// <summary>
        /// Same rules as get_CS_Golden, but Index must be 0–79 because the CD tables have 80
        /// entries.
        /// </summary>
        public ushort get_CD_Golden(int Type, int Index)
        {
            if (m_CD_Golden_Avg == null || m_CD_Golden_Std == null)
                return 0;

            if (Type == 0)
                return m_CD_Golden_Avg[Index];
            else
                return m_CD_Golden_Std[Index];

        }

        /// <summary>
        /// Before CreateGolden the write is dropped without notice. Any non-zero Type writes the
        /// Std table, so set_CS_Golden(3, 10, 500) stores 500 as the Std value of CS channel 10.
        /// </summary>
        public void set_CS_Golden(int Type, int Index, ushort Value)
        {
            if (m_CS_Golden_Avg == null || m_CS_Golden_Std == null)
                return;

            if (Type == 0)
                m_CS_Golden_Avg[Index] = Value;
            else
                m_CS_Golden_Std[Index] = Value;
        }

        /// <summary>
        /// Mirrors set_CS_Golden for the 80-entry CD tables, where Index must be 0–79.
        /// </summary>
        public void set_CD_Golden(int Type, int Index, ushort Value)
        {
            if (m_CD_Golden_Avg == null || m_CD_Golden_Std == null)
                return;

            if (Type == 0)
                m_CD_Golden_Avg[Index] = Value;
            else
                m_CD_Golden_Std[Index] = Value;
        }

        /// <summary>
        /// IndexCS must be 0–127 and IndexCD 0–79. For example, get_Raw_Golden(0, 5, 3) returns the
        /// golden average of the cell at CS 5, CD 3, or 0 before CreateGolden.
        /// </summary>
        public ushort get_Raw_Golden(int Type, int IndexCS, int IndexCD)
        {
            if (m_Raw_Golden_Avg == null || m_Raw_Golden_Std == null)
                return 0;

            if (Type == 0)
                return m_Raw_Golden_Avg[IndexCS, IndexCD];
            else
                return m_Raw_Golden_Std[IndexCS, IndexCD];
        }

        /// <summary>
        /// Like the other setters, this drops the write before CreateGolden and treats any non-zero
        /// Type as Std.
        /// </summary>
        public void set_Raw_Golden(int Type, int IndexCS, int IndexCD, ushort Value)
        {
            if (m_Raw_Golden_Avg == null || m_Raw_Golden_Std == null)
                return;

            if (Type == 0)
                m_Raw_Golden_Avg[IndexCS, IndexCD] = Value;
            else
                m_Raw_Golden_Std[IndexCS, IndexCD] = Value;
        }

        public string GoldenFilePath
        {
            get { return m_GoldenFilePath; }
            set { m_GoldenFilePath = value; }
        }
        /// <summary>
        /// A false argument goes straight to the base class. A true argument runs Cleanup first, and
        /// the finally block makes sure base cleanup still runs if Cleanup throws.
        /// </summary>
        protected override void Dispose(bool p_bDisposeAll)
        {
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
