/*
 * Holds the shared state and helpers for one test item in a test run: its position, names, limits,
 * result, state, error data, and the console and log text it builds up. Every constructor either
 * sets defaults or copies another item, and each one calls SetupDesc, which rewrites the
 * description fields and turns console and log output on. Derived items override Execute and the
 * UI hooks. The helpers here check the attached device, send mode commands to the controller and
 * wait for mode changes, write parameter values, keep a table of tab-page names, and decrypt or
 * encrypt .xmls files. The progress and console helpers draw on the ProgressBar and RichTextBox
 * stored by DefProgress, so DefProgress must run before any of them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace testprogram.testitem
{
    #region TestItem

    public partial class TestItem : IDisposable
    {

        public DataGridView[] m_arrayDGV;
        public DataGridView[] m_arrayRandom;
        /// <summary>
        /// AddPage treats this as a fixed table. It reads indices 0 to 29 and treats the text "NA"
        /// as a free slot. It must therefore hold at least 30 entries, with unused ones set to
        /// "NA", before AddPage is called. A null entry is neither a match nor free.
        /// </summary>
        public string[] m_TabPages;
        public string m_HeaderInnerText;

        public bool m_Chk_XMLSID;
        public bool m_Save_DisplayName;
        /// <summary>
        /// Execute in this base class sets the flag back to false, so each run starts without the
        /// bypass unless a derived Execute sets it after calling base.
        /// </summary>
        public bool m_BypassRefImg; //don't use reference image generation inside PID change process
        public IntPtr m_MainFormHandle;

        /// <summary>
        /// Backing delegates for the three public events. The custom accessors combine and remove
        /// handlers here, and each raise method reads its field once into a local before invoking
        /// it.
        /// </summary>
        private EventHandler m_EventMonitorReset;
        private EventHandler m_EventStartRun;
        private EventHandler m_EventStopRun;


        /// <summary>
        /// Constructors and Reset set this to TS_Idle, and CheckDevice sets it to TS_Error on
        /// failure. The sState property maps it to display text.
        /// </summary>
        protected t_TState m_TestState;
        protected int m_Position;
        protected string m_Description;
        protected string m_Type;
        protected string m_TestName;
        protected string m_LogContent;
        protected bool m_enLog;
        /// <summary>
        /// Console text that grows over a run. SetRichText and CheckDevice append to it, and
        /// SetRichText pushes the whole accumulated text into the rich text box on every call.
        /// </summary>
        protected string m_Console;
        protected bool m_enConsole;

        /// <summary>
        /// Written by SetupDesc, setSubType and the SubType property. The first copy constructor
        /// assigns it twice: first from its own argument through SetupDesc, then from the source
        /// item.
        /// </summary>
        protected uint m_SubType;
        protected double m_LowLimit;
        protected double m_HighLimit;
        /// <summary>
        /// Reset sets this to 0. The public Result property has only a getter, so derived items
        /// write this field directly.
        /// </summary>
        protected double m_Result;
        protected string m_StrValue;

        /// <summary>
        /// These stay null until DefProgress and DefConnection run. SetProgress, ResetProgress,
        /// FullProgress and SetRichText dereference them.
        /// </summary>
        protected ProgressBar m_progressBar;
        protected RichTextBox m_richTextBox;
        protected Button m_startAlgo;

        protected uint m_TestSequence;
        protected uint m_ErrorCode;
        protected string m_ErrorMsg;
        protected string m_XML_TestType;
        protected string m_XML_TestName;
        protected string m_HashFromXML;
        /// <summary>
        /// The copy constructors clear the hash fields rather than copying them.
        /// </summary>
        protected string m_AuthenticationHash;
        protected string m_MoreInfo;

        // ProductId and VendorId of subclass. Determine by each items.
        protected double m_DefinedPID;
        protected double m_DefinedVID;

        /// <summary>
        /// Every device helper below (CheckDevice, CheckModel and the MOD_ methods) dereferences
        /// this field. It must be set by the four-argument constructor, a copy constructor or a
        /// direct assignment before those helpers are used.
        /// </summary>
        public ct_device.SelsatiaDevice m_SelsatiaDevice;

        #region constructors
        // Copy
        public TestItem(TestItem p_TestItem)
        {
            // The descriptions come first, so the copied flags are not set back to true.
            SetupDesc(p_TestItem.m_SubType);

            // TestItem common paramters
            m_TestState = p_TestItem.m_TestState;
            // Position, name and the output flags come from the source item. The log and console
            // text start empty, so the copy begins with no output.
            m_Position = p_TestItem.m_Position;
            m_TestName = p_TestItem.m_TestName;
            m_LogContent = "";
            m_enLog = p_TestItem.m_enLog;
            m_Console = "";
            m_enConsole = p_TestItem.m_enConsole;

            // Subclass constants
            m_SubType = p_TestItem.m_SubType;
            // Limits, result, string value, sequence and error data are copied as values.
            // m_Description, m_Type and the XML names are not copied; SetupDesc has already reset
            // them, so a setTestType on the source does not carry over.
            m_LowLimit = p_TestItem.m_LowLimit;
            m_HighLimit = p_TestItem.m_HighLimit;
            m_Result = p_TestItem.m_Result;
            m_StrValue = p_TestItem.m_StrValue;

            m_TestSequence = p_TestItem.m_TestSequence;
            m_ErrorCode = p_TestItem.m_ErrorCode;
            m_ErrorMsg = p_TestItem.m_ErrorMsg;
            // The hash and extra-info fields are cleared rather than taken from the source item.
            m_HashFromXML = "";
            m_AuthenticationHash = "";
            m_MoreInfo = "";

            // Device
            m_SelsatiaDevice = p_TestItem.m_SelsatiaDevice;
        }

        // Copy (only can change subtype)
        public TestItem(uint p_SubType, TestItem p_TestItem)
        {
            // The descriptions come first, so the copied flags are not set back to true.
            SetupDesc(p_SubType);

            // TestItem common paramters
            m_TestState = p_TestItem.m_TestState;
            m_Position = p_TestItem.m_Position;
            m_TestName = p_TestItem.m_TestName;
            m_LogContent = "";
            m_enLog = p_TestItem.m_enLog;
            m_Console = "";
            m_enConsole = p_TestItem.m_enConsole;

            // Subclass constants
            m_LowLimit = p_TestItem.m_LowLimit;
            // This constructor keeps the subtype passed to SetupDesc instead of copying the
            // source's. Unlike the other copy constructor, it does not assign m_AuthenticationHash
            // or m_MoreInfo, so those keep their default null.
            m_HighLimit = p_TestItem.m_HighLimit;
            m_Result = p_TestItem.m_Result;
            m_StrValue = p_TestItem.m_StrValue;

            m_TestSequence = p_TestItem.m_TestSequence;
            m_ErrorCode = p_TestItem.m_ErrorCode;
            m_ErrorMsg = p_TestItem.m_ErrorMsg;
            m_HashFromXML = "";

            // Device
            m_SelsatiaDevice = p_TestItem.m_SelsatiaDevice;
        }

        /// <summary>
        /// SetupDesc runs last here, after the XML type and name were set to empty, so they end up
        /// as "TestItem" and "New Item". Limits, result and error code keep their default 0, and
        /// m_ErrorMsg stays null until Reset or a setter assigns it.
        /// </summary>
        public TestItem(uint p_SubType, int p_Position, string p_TestName, ct_device.SelsatiaDevice p_SelsatiaDevice)
        {
            m_TestState = t_TState.TS_Idle;
            m_Position = p_Position;
            m_TestName = p_TestName;
            m_LogContent = "";
            m_Console = "";
            m_StrValue = "";
            m_TestSequence = 0;
            m_XML_TestType = "";
            m_XML_TestName = "";

            // Device
            m_SelsatiaDevice = p_SelsatiaDevice;
            SetupDesc(p_SubType);
        }

        /// <summary>
        /// Same as the device constructor except that m_SelsatiaDevice stays null. The device
        /// helpers cannot be used until the public field is assigned.
        /// </summary>
        public TestItem(uint p_SubType, int p_Position, string p_TestName)
        {
            m_TestState = t_TState.TS_Idle;
            m_Position = p_Position;
            m_TestName = p_TestName;
            m_LogContent = "";
            m_Console = "";
            m_StrValue = "";
            m_TestSequence = 0;
            m_XML_TestType = "";
            m_XML_TestName = "";
            SetupDesc(p_SubType);
        }

        public TestItem(uint p_SubType, int p_Position)
        {
            m_TestState = t_TState.TS_Idle;
            m_Position = p_Position;
            // With no name given, the item is named "Default".
            m_TestName = "Default";
            m_LogContent = "";
            m_Console = "";
            m_StrValue = "";
            m_TestSequence = 0;
            m_XML_TestType = "";
            m_XML_TestName = "";
            SetupDesc(p_SubType);
        }

        public TestItem(uint p_SubType)
        {
            m_TestState = t_TState.TS_Idle;
            // With neither position nor name given, the item starts at position 0 with the name
            // "Default".
            m_Position = 0;
            m_TestName = "Default";
            m_LogContent = "";
            m_Console = "";
            m_StrValue = "";
            m_TestSequence = 0;
            m_XML_TestType = "";
            m_XML_TestName = "";
            SetupDesc(p_SubType);
        }
        #endregion

        
        #region Destructor
        /// <summary>
        /// Part of the usual dispose pattern. The base releases nothing, so a derived item
        /// overrides this and releases its own managed resources when disposing is true.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing == true)
            {
                // Dispose managed resources.
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Stops the runtime from finalizing an object that has already been disposed.
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Method
        public void SetupDesc(uint p_SubType)
        {
            // SetupDesc overwrites all of these on every call, including any value set earlier
            // through setTestType or the XML_ properties. m_Type is built as "TestItem\t: New
            // Item". Because this method is not virtual, the text is the same for every item type.
            m_Description = "TestItem is a basic test. It is intended to run basic operation.";
            m_XML_TestType = "TestItem";
            m_XML_TestName = "New Item";
            m_Type = "TestItem\t: " + m_XML_TestName;
            m_SubType = p_SubType;
            // Console and log output are always re-enabled here. This is why the copy constructors
            // call SetupDesc before copying the source's flags.
            m_enConsole = true;
            m_enLog = true;
        }

        /// <summary>
        /// Clears only run output and outcome: text, state, result and error data. Name, position,
        /// limits, subtype and the device are kept, so the item can be run again with the same
        /// setup.
        /// </summary>
        public virtual void Reset()
        {
            m_LogContent = "";
            m_Console = "";
            m_TestState = t_TState.TS_Idle;
            m_Result = 0;
            m_ErrorCode = 0;
            m_ErrorMsg = "";
        }

        public virtual void Execute()
        {
            // This function should not be used directly by the test space
            // User should overwrite this function in the subclass
            // This will be called only by Dispatcher function
            m_BypassRefImg = false;
        }
        #endregion

        #region Setup Hardware and environment
        // Check the device if it avalilble or not
        [return: MarshalAs(UnmanagedType.U1)]
        public bool CheckDevice()
        {
            // Controller types T and R need both HID interfaces attached plus the boot-ready flag;
            // S and U need only the touch interface and boot-ready. Any other type, and any failed
            // check, falls through to the error path.
            if (m_SelsatiaDevice.ControllerType == "T" || m_SelsatiaDevice.ControllerType == "R")
            {
                if (m_SelsatiaDevice.m_HidCustom.isDeviceAttached() && m_SelsatiaDevice.m_HidTouch.isDeviceAttached() && m_SelsatiaDevice.DeviceBootReady)
                    return true;
            }
            else if (m_SelsatiaDevice.ControllerType == "S" || m_SelsatiaDevice.ControllerType == "U")
            {
                if (m_SelsatiaDevice.m_HidTouch.isDeviceAttached() && m_SelsatiaDevice.DeviceBootReady)
                    return true;
            }
            // On failure the method appends a message to the console text and moves the item to
            // TS_Error, so a caller only needs to test the return value.
            m_Console += "No SelsaTia device connected" + Environment.NewLine;
            m_TestState = t_TState.TS_Error;
            return false;
        }

        public int CheckModel()
        {
            // When the device reports this exact vendor id, product id and firmware id, the method
            // returns 0 without calling CheckDevice. In that case the console text and state stay
            // untouched even if the device is not ready.
            if (m_SelsatiaDevice.m_Parameters.getMyUsbVid() == 0xFFFF && m_SelsatiaDevice.m_Parameters.getMyUsbPid() == 0x0001 && m_SelsatiaDevice.firmwareId == 0x132ff7ff)
            {
                return 0;
            }
            else if (CheckDevice() == false)
            {    // 1 for Device init fail
                return 1;
            }
            else if (m_SelsatiaDevice.ControllerType == "R" || m_SelsatiaDevice.ControllerType == "X")
            {  // and X=XMEGA, R=Galdenia, S=XMEGA_UART, T=Galdenia_UART, U=Symera_UART
                return 5; 
            }
            else if (m_SelsatiaDevice.ControllerType == "U")
            {
                return 3; // Symera UART
            }
            else if (m_SelsatiaDevice.ControllerType == "T")
            {
                return 4; // this is Galdenia UART
            }
            else
            {  // Default, it's xmega platform
                return 0;
            }
        }

        // Virtual function for setup the env
        public virtual void PrepareEnv(Panel p_panelBar, System.Windows.Forms.Form p_formBar, int p_ScreenW, int p_ScreenH)
        {
        }
     
        // Define and Update Progress
        public virtual void DefProgress(ProgressBar p_progressBar, RichTextBox p_richTextBox)
        {
            // Stores the controls that the progress and console helpers write to. Call this before
            // SetProgress, ResetProgress, FullProgress or SetRichText.
            m_progressBar = p_progressBar;
            m_richTextBox = p_richTextBox;
        }
        
        public virtual void DefConnection(Button p_pStartAlgo)
        {
            m_startAlgo = p_pStartAlgo;
        }

        /// <summary>
        /// Advances the bar count times by its Step. It refreshes after each step and pauses
        /// waittime between steps only when waittime is positive. For example, with Step 5 starting
        /// from 0, count 4 leaves Value at 20. A count of zero or less performs no steps but still
        /// pumps the message loop.
        /// </summary>
        public virtual void SetProgress(int count, int waittime)
        {
            for (int i = 0; i < count; i++)
            {
                m_progressBar.PerformStep();
                m_progressBar.Refresh();
                if (waittime > 0)
                    Module1.Sleep((uint)waittime);
            }
            // Pumping the message loop lets the form repaint and handle input while the test
            // blocks the UI thread.
            System.Windows.Forms.Application.DoEvents();
        }

        public virtual void ResetProgress(int step, int max)
        {
            // Sets the step size, then the maximum, then resets the value to 0. For example, step
            // 5 and max 100 reach a full bar after 20 PerformStep calls, such as SetProgress(20,
            // 0).
            m_progressBar.Step = step;
            m_progressBar.Maximum = max;
            m_progressBar.Value = 0;
        }

        public virtual void FullProgress()
        {
            // Jumps the bar straight to its maximum, whatever its current value or step.
            m_progressBar.Value = m_progressBar.Maximum;
        }

        /// <summary>
        /// Set content to m_Console
        /// </summary>
        /// <param name="value"></param>
        /// <param name="newline">true : print newline</param>
        public virtual void SetRichText(string value, [MarshalAs(UnmanagedType.U1)] bool newline)
        {
            // Appends to the accumulated console text and then replaces the box content with all
            // of it, so the box always shows the full text since the last Reset.
            m_Console += value;
            if (newline)
                m_Console += Environment.NewLine;
            Module1.SetBoxText(m_richTextBox, m_Console);
            System.Windows.Forms.Application.DoEvents();
        }

        /// <summary>
        /// Despite the name, this stores the two given values as the item's defined vendor id and
        /// product id; it does not read them from the device.
        /// </summary>
        public void GetVidPid(double pDefVid, double pDefPid)
        {
            m_DefinedVID = pDefVid;
            m_DefinedPID = pDefPid;
        }
        #endregion

        #region Basic Accessor
        // Normal Accessor
        public void setTestName(string p_TestName)
        {
            // Building the name as empty plus the argument means a null argument gives an empty
            // name rather than null.
            m_TestName = "";
            m_TestName += p_TestName;
        }

        public t_TState getState()
        {
            return m_TestState;
        }

        public string getTestType()
        {
            return m_Type;
        }

        public string getTestName()
        {
            return m_TestName;
        }

        public string getLogContent()
        {
            return m_LogContent;
        }

        public string getConsole()
        {
            return m_Console;
        }

        /// <summary>
        /// new string(sbyte*) reads bytes up to the first zero byte, so the pointer must point to
        /// valid memory that ends with a zero byte.
        /// </summary>
        public unsafe string cppStr2NetStr(sbyte* s)
        {
            return new string(s);
        }

        public string getXmlTestType()
        {
            return m_XML_TestType;
        }

        public string getXmlTestName()
        {
            return m_XML_TestName;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool getEnConsole()
        {
            return m_enConsole;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool getEnLog()
        {
            return m_enLog;
        }

        public double getLowLimit()
        {
            return m_LowLimit;
        }

        public double getHighLimit()
        {
            return m_HighLimit;
        }

        public string getStrValue()
        {
            return m_StrValue;
        }

        public void setEnConsole([MarshalAs(UnmanagedType.U1)]bool value)
        {
            m_enConsole = value;
        }

        public void setEnLog([MarshalAs(UnmanagedType.U1)]bool value)
        {
            m_enLog = value;
        }

        public void setLowLimit(double value)
        {
            m_LowLimit = value;
        }

        public void setHighLimit(double value)
        {
            m_HighLimit = value;
        }

        public void setStrValue(string value)
        {
            m_StrValue = value;
        }
        public void setTestType(string value)
        {
            m_Type = value;
        }
        public void setSubType(int value)
        {
            // The int is cast to uint without a check, so negative values wrap around; for
            // example, -1 becomes 4294967295.
            m_SubType = (uint)value;
        }
        #endregion

        #region MOD function
        // Munctional Module Function here ----------------------
        // Enable Flash Mode
        public int MOD_EnableFlash()
        {
            Module1.ConsoleShow("ExecItem::MOD_EnableFlash()");
            // The result stays -1 unless a branch below sets it. For T and R it becomes 0 as soon
            // as the command is sent, with no reply checked. For S it is whatever UnlockFlash
            // returns. Every other type gets -1 and no command is sent.
            int ret = -1;

            // Adjust execution mode in flash mode
            if (m_SelsatiaDevice.ControllerType == "T" || m_SelsatiaDevice.ControllerType == "R")
            {
                m_SelsatiaDevice.ControllerSendCommand(m_SelsatiaDevice.m_HidTouch, 0x06, 0x01);
                ret = 0;
            }
            else if (m_SelsatiaDevice.ControllerType == "S")
            {
                ret = m_SelsatiaDevice.m_Flash.UnlockFlash(m_SelsatiaDevice.m_HidTouch);
            }
            else
            {  // For BDTTest
                ret = -1;
            }

            // Delay in order to wait mode change finish
            if (m_SelsatiaDevice.IsInFlashMode() == -1)
            {
                Module1.Sleep(100);
                System.Windows.Forms.Application.DoEvents();
                Module1.Sleep(100);
                System.Windows.Forms.Application.DoEvents();
            }
            else
            {
                while (m_SelsatiaDevice.IsInFlashMode() == 0)
                {
                    Module1.Sleep(40);
                    System.Windows.Forms.Application.DoEvents();
                }
            }
            return ret;
        }

        // Return firmware 
        public int MOD_DisableFlash()
        {
            Module1.ConsoleShow("ExecItem::MOD_DisableFlash()");
            // Mirrors MOD_EnableFlash. T and R get the same command with the second value cleared,
            // S uses LockFlash, and the other types return -1.
            int ret = -1;

            if (m_SelsatiaDevice.ControllerType == "T" || m_SelsatiaDevice.ControllerType == "R")
            {
                m_SelsatiaDevice.ControllerSendCommand(m_SelsatiaDevice.m_HidTouch, 0x06, 0x00);
                ret = 0;
            }
            else if (m_SelsatiaDevice.ControllerType == "S")
            {
                ret = m_SelsatiaDevice.m_Flash.LockFlash(m_SelsatiaDevice.m_HidTouch);
            }
            else
            {  // For BDTTest
                ret = -1;
            }

            // Delay in order to wait mode change finish
            if (m_SelsatiaDevice.IsInFlashMode() == -1)
            {
                Module1.Sleep(100);
                System.Windows.Forms.Application.DoEvents();
                Module1.Sleep(100);
                System.Windows.Forms.Application.DoEvents();
            }
            else
            {
                // Polls until IsInFlashMode reports 0, the opposite condition from the enable
                // path. The method returns only after that reading appears.
                while (m_SelsatiaDevice.IsInFlashMode() != 0)
                {
                    Module1.Sleep(40);
                    System.Windows.Forms.Application.DoEvents();
                }
            }
            return ret;
        }

        //when in Test Mode disable touch report
        public int MOD_EnableTouch()
        {
            Module1.ConsoleShow("ExecItem::MOD_EnableTouch()");
            int ret = -1;

            // Gated on the protocol version, not the controller type. Version 1 gets the command
            // and a pause and returns 0; every other version returns -1 and sends nothing.
            if (m_SelsatiaDevice.ProtocolVersion == 1)
            {    // For Galdenia
                m_SelsatiaDevice.ControllerSendCommand(m_SelsatiaDevice.m_HidTouch, 0x00, 0x00ff);
                Module1.Sleep(100);
                ret = 0;
            }
            else
            {    // For xmega
                ret = -1;
            }
            return ret;
        }

        public int MOD_DisableTouch()
        {
            Module1.ConsoleShow("ExecItem::MOD_DisableTouch()");
            int ret = -1;

            // Differs from MOD_EnableTouch only in the first command value; the second value, the
            // pause and the version gate are the same.
            if (m_SelsatiaDevice.ProtocolVersion == 1)
            {   // Galdenia
                m_SelsatiaDevice.ControllerSendCommand(m_SelsatiaDevice.m_HidTouch, 0x01, 0x00ff);
                Module1.Sleep(100);
                ret = 0;
            }
            else
            {    // XMega
                ret = -1;
            }
            return ret;
        }

        //when exit production test enable touch report
        public int MOD_EnableReport()
        {
            Module1.ConsoleShow("ExecItem::MOD_EnableReport()");
            int ret = -1;

            if (m_SelsatiaDevice.ProtocolVersion == 1)
            {   //Galdenia
                // Same version gate and pause as the touch commands, with its own command values.
                m_SelsatiaDevice.ControllerSendCommand(m_SelsatiaDevice.m_HidTouch, 0x05, 0x0001);
                Module1.Sleep(100);
                ret = 0;
            }
            else
            {    // XMega
                ret = -1;
            }
            
            return ret;
        }

        public int MOD_SetImageSrc(int Index, [MarshalAs(UnmanagedType.U1)]bool Updated)
        {
            Module1.ConsoleShow("ExecItem::MOD_SetImageSrc()");
            int ret = -1;

            // Only types T and U are handled. S and every other type return -1 and send nothing.
            if (m_SelsatiaDevice.ControllerType == "T" || m_SelsatiaDevice.ControllerType == "U")
            {
                if (Updated)
                {
                    // When Updated is true, the full index is recorded as the device's current
                    // image source before the command is sent.
                    m_SelsatiaDevice.currentImgSrc = (ushort)Index;
                }
                // Only the low byte of Index is sent. For example, Index 258 sends 2, while
                // currentImgSrc stores 258 when Updated is true.
                m_SelsatiaDevice.ControllerSendCommand(m_SelsatiaDevice.m_HidTouch, 0x10, (ushort)(byte)Index);
                Module1.Sleep(150);
                ret = 0;
            }
            else if ( m_SelsatiaDevice.ControllerType == "S" )
            {
                ret = -1;
            }
            else
            {    // Galdenia
                ret = -1;
            }
            return ret;
        }

        // Software Reset controller only for test date
        public int MOD_SoftReset()
        {
            Module1.ConsoleShow("ExecItem::MOD_SoftReset()");
            int ret = -1;

            // Unlike MOD_RestartDevice, no pause follows this command, so a caller that needs the
            // controller back must wait on its own.
            if (m_SelsatiaDevice.ProtocolVersion == 1)
            {   // for Galdenia
                m_SelsatiaDevice.ControllerSendCommand(m_SelsatiaDevice.m_HidTouch, 0x09, 0x15ea);
                ret = 0;
            }
            else
            {    // xmega
                ret = -1;
            }
            return ret;
        }

        // Soft Reset
        public int MOD_RestartDevice()
        {
            Module1.ConsoleShow("ExecItem::MOD_RestartDevice()");
            int ret = -1;

            // For protocol version 1, sends a restart command and then pauses before returning 0;
            // other versions return -1 with nothing sent.
            if (m_SelsatiaDevice.ProtocolVersion == 1)
            {    // for galdenia
                m_SelsatiaDevice.ControllerSendCommand(m_SelsatiaDevice.m_HidTouch, 0x02, 0x00ff);
                Module1.Sleep(100);
                
                ret = 0;
            }
            else
            {    // xmega
                ret = -1;
            }

            return ret;
        }

        public void MOD_SetUInt32(int Index, uint Value)
        {
            // Stores the value as hex text with at least eight digits; for example, 255 becomes
            // "0x000000FF". The index is cast to ushort first, so -1 looks up 65535.
            m_SelsatiaDevice.m_HeadedParameters.m_Parameters[(ushort)Index].Value = "0x" + Value.ToString("X8");
        }

        public void MOD_SetUInt16(int Index, uint Value)
        {
            // X4 sets a minimum of four digits, not a maximum. So 255 becomes "0x00FF", but
            // 0x12345 becomes "0x12345".
            m_SelsatiaDevice.m_HeadedParameters.m_Parameters[(ushort)Index].Value = "0x" + Value.ToString("X4");
        }

        public void MOD_SetInt16(int Index, int Value)
        {
            // Stores plain decimal text; for example, -5 becomes "-5".
            m_SelsatiaDevice.m_HeadedParameters.m_Parameters[(ushort)Index].Value = Value.ToString();
        }

        public int AddPage(string p_PageName)
        {
            // if exist same pagename or empty pagename.
            const int MAX_PAGE = 30;
            int emptyslot = -1;
            // The whole table is scanned for a match before any free slot is used, so a name
            // stored after a free slot is still found. For example, with slots 0 "Main", 1 "NA"
            // and 2 "Log", AddPage("Log") returns 2, and AddPage("Cfg") writes slot 1 and returns
            // 1.
            for (int i = 0; i < MAX_PAGE; i++)
            {
                if (m_TabPages[i] == p_PageName)
                {
                    return i;
                }
                // Finding empty string.
                else if ((m_TabPages[i] == "NA") && (emptyslot == -1))
                {
                    emptyslot = i;
                }
            }

            // can't find existing pagename and not enough empty slot
            if (emptyslot == -1)
            {
                // Returns -1 when the name is not present and none of the 30 slots holds "NA"; the
                // table is left unchanged.
                return -1;
            }

            // empty string.
            if (emptyslot == -1)
            {
                emptyslot = 0;
            }
            m_TabPages[emptyslot] = p_PageName;
            return emptyslot;
        }

        public unsafe void MarshalString(string s, NativeStream* os)
        {
            // Copies the string into an unmanaged ANSI buffer, passes it to AppendCString, and
            // frees the buffer right afterwards. The native stream must not keep that pointer
            // after the call returns.
            IntPtr p = Marshal.StringToHGlobalAnsi(s);
            sbyte* sbyte_p = (sbyte*)p.ToPointer();
            Module1.AppendCString(os, sbyte_p);
            IntPtr p2 = new IntPtr(sbyte_p);
            Marshal.FreeHGlobal(p2);
        }

        // Internal decrypt function
        public string decrypt_XMLSFile(string p_EncryptedFilePath)
        {
            byte[] rgbIV;
            byte[] rgbKey;
            System.IO.FileStream fsInput;
            System.IO.FileStream fsOutput = null;
            string tempfile = null;
            fsInput = null;
            rgbIV = null;
            System.Security.Cryptography.CryptoStream csDecrypt;
            int iBufferLength;
            Module1.ConsoleShow("ExecItem::decrypt_XMLSFile()");

            // The extension check ignores case, so ".XMLS" counts too. Any other path is returned
            // unchanged and no file is opened.
            if (System.IO.Path.GetExtension(p_EncryptedFilePath).ToLower() != ".xmls")
            {// if not encript file. Do nothing. return original path.
                return p_EncryptedFilePath;
            }


            // Open encrypted file.
            fsInput = new System.IO.FileStream(p_EncryptedFilePath, System.IO.FileMode.Open,
                System.IO.FileAccess.Read);

            // Open temporatory file.
            tempfile = @"C:\temp\" + System.IO.Path.GetFileName(p_EncryptedFilePath) + ".tmp";
            fsOutput = new System.IO.FileStream(tempfile, System.IO.FileMode.Create,
                System.IO.FileAccess.Write);

            // Key and IV.
            rgbIV = new byte[16] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c, 0x0d, 0x0e, 0x0f, 0x10 };
            rgbKey = new byte[10] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

            System.Security.Cryptography.TripleDESCryptoServiceProvider provider;

            provider = new System.Security.Cryptography.TripleDESCryptoServiceProvider();
            // The CryptoStream decrypts as it reads from the input file, so the loop below sees
            // plain bytes.
            csDecrypt = new System.Security.Cryptography.CryptoStream(fsInput, provider.CreateDecryptor(rgbIV, rgbKey), System.Security.Cryptography.CryptoStreamMode.Read);

            byte[] bin;
            bin = new byte[1];
            System.IO.BinaryWriter w = new System.IO.BinaryWriter(fsOutput);
            // Copies one byte per read. A read that returns 0 marks the end of the decrypted data
            // and stops the loop.
            while (true)
            {
                try
                {
                    iBufferLength = csDecrypt.Read(bin, 0, bin.Length);
                    if (iBufferLength > 0) { w.Write(bin, 0, bin.Length); };
                }
                catch (System.Exception e)
                {
                    w.Close();
                    fsInput.Close();
                    fsOutput.Close();
                    // On a read failure, the writer and both file streams are closed before an
                    // exception with the original message is thrown.
                    throw new Exception("Read failed with error: " + e.Message);
                }
                if (iBufferLength == 0) { break; }
            }

            w.Close();
            csDecrypt.Close();
            fsInput.Close();
            fsOutput.Close();
            
            return tempfile;
        }


        // Internal decrypt function - crypto
        public string decrypt_XMLSFile_Crypto(string p_EncryptedFilePath)
        {
            byte[] rgbIV = new byte[] { 0x01, 0x23, 0x45, 0x67, 0x89, 0xab, 0xcd, 0xef };
            byte[] rgbKey = new byte[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 };
            string compressedFileName = p_EncryptedFilePath;
            // The decrypted output goes next to the input with ".dec" appended; for example,
            // "cfg.xmls" becomes "cfg.xmls.dec".
            string fileToDecompress = p_EncryptedFilePath + ".dec";
            System.Security.Cryptography.CryptoStream decStream = null;

            Module1.ConsoleShow("ExecItem::decrypt_XMLSFile_Crypto()");

            if (System.IO.Path.GetExtension(p_EncryptedFilePath).ToLower() != ".xmls")
            {// if not encript file. Do nothing. return original path.
                return p_EncryptedFilePath;
            }

            try
            {
				System.IO.FileStream inFile=null;
                //Create the decompressed file.
                try
                {
					// Each setup step wraps its own failure in an exception with a specific
					// message. If creating the crypto stream fails, the open input file is closed
					// first.
					inFile = new System.IO.FileStream(compressedFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);

                }
                catch (Exception ex)
                {
                    throw new Exception("Failed to create/open filestream with error: " + ex.Message);
                }
                try
                {
                    System.Security.Cryptography.DESCryptoServiceProvider dep = new System.Security.Cryptography.DESCryptoServiceProvider();
                    decStream = new System.Security.Cryptography.CryptoStream(inFile, dep.CreateDecryptor(rgbIV, rgbKey), System.Security.Cryptography.CryptoStreamMode.Read);
                }
                catch (Exception ex)
                {
                    inFile.Close();
                    throw new Exception("Failed to create DES Symmetric CryptoStream with error: " + ex.Message);
                }
                
                System.IO.FileStream outFile = new System.IO.FileStream(fileToDecompress, System.IO.FileMode.Create);
                System.IO.BinaryWriter w = new System.IO.BinaryWriter(outFile);

                //Decompress the file.
                byte[] bin = new byte[1];
                int iBufferLength = 0;
                // Same byte-by-byte copy as decrypt_XMLSFile. A read that returns 0 ends the loop;
                // the writer, the output file and then the crypto stream are closed after it.
                while (true)
                {
                    try
                    {
                        iBufferLength = decStream.Read(bin, 0, bin.Length);
                        if (iBufferLength > 0)
                        {
                            w.Write(bin, 0, bin.Length);
                        }

                    }
                    catch (Exception ex)
                    {
                        w.Close();
                        throw new Exception("Read failed with error: " + ex.Message);
                    }
                    if (iBufferLength == 0)
                    {
                        break;
                    }
                }
                // Close the output file.
                w.Close();
                outFile.Close();
                decStream.Close();
            }
            catch (Exception)
            {
            }
            return fileToDecompress;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool encrypt_XMLSFile_Crypto(string p_DecryptedFilePath, string p_OutputFilePath)
        {
            byte[] rgbIV = new byte[] { 0x01, 0x23, 0x45, 0x67, 0x89, 0xab, 0xcd, 0xef };
            byte[] rgbKey = new byte[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 };
            string originalFilePath = p_DecryptedFilePath;
            string outputFilePath = p_OutputFilePath;
            System.Security.Cryptography.CryptoStream encStream = null;

            Module1.ConsoleShow("ExecItem::encrypt_XMLSFile_Crypto()");
            try
            {
				System.IO.FileStream inFile=null;
                //Create the decompressed file.
                try
                {
					// Here inFile is the encrypted destination opened at p_OutputFilePath, and
					// outFile below is the plain source. FileMode.Create replaces an existing
					// output file.
					inFile = new System.IO.FileStream(outputFilePath, System.IO.FileMode.Create, System.IO.FileAccess.Write);

                }
                catch (Exception ex)
                {
                    throw new Exception("Failed to create/open filestream with error: " + ex.Message);
                }
                try
                {
                    System.Security.Cryptography.DESCryptoServiceProvider dep = new System.Security.Cryptography.DESCryptoServiceProvider();
                    // In write mode, each byte written to encStream is encrypted into the output
                    // file as it passes through.
                    encStream = new System.Security.Cryptography.CryptoStream(inFile, dep.CreateEncryptor(rgbIV, rgbKey), System.Security.Cryptography.CryptoStreamMode.Write);
                }
                catch (Exception ex)
                {
                    inFile.Close();
                    throw new Exception("Failed to create DES Symmetric CryptoStream with error: " + ex.Message);
                }

                System.IO.FileStream outFile = new System.IO.FileStream(p_DecryptedFilePath, System.IO.FileMode.Open);
                System.IO.BinaryReader r = new System.IO.BinaryReader(outFile);

                //encryption the file.
                byte[] bin = new byte[1];
                int iBufferLength = 0;
                // Reads the plain file one byte at a time and writes each byte to the crypto
                // stream. A read that returns 0 ends the loop.
                while (true)
                {
                    try
                    {
                        iBufferLength = r.Read(bin, 0, bin.Length);
                        if (iBufferLength > 0)
                        {
                            encStream.Write(bin, 0, bin.Length);
                        }

                    }
                    catch (System.IO.EndOfStreamException)
                    {
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Write failed with error: " + ex.Message);
                    }
                    if (iBufferLength == 0)
                    {
                        break;
                    }
                }
                // Close files.
                r.Close();
                outFile.Close();
            }
            catch (Exception e)
            {
                // On any failure in the block, the message is written to the console, the plain
                // input file is deleted, and false is returned.
                Console.WriteLine(e.Message);

                System.IO.File.Delete(p_DecryptedFilePath);
                return false;
            }
            // Closing the crypto stream writes the final padded block and closes the output file.
            // After that, the plain input file is deleted, so on success only the encrypted copy
            // remains.
            encStream.Close();
            System.IO.File.Delete(p_DecryptedFilePath);

            return true;
        }
        #endregion

        #region Module Helper
        /// <summary>
        /// Meant to be attached as a handler elsewhere. It re-raises EventMonitorReset with this
        /// item as sender and empty arguments, so subscribers see the item rather than the original
        /// sender.
        /// </summary>
        public void CatchMonitorReset(object Sender, EventArgs e)
        {
            raise_EventMonitorReset(this, EventArgs.Empty);
        }

        protected void raise_EventMonitorReset(object value0, EventArgs value1)
        {
            // Copying the field to a local means a handler removed by another thread between the
            // null check and the call cannot cause a null invocation.
            EventHandler temp = m_EventMonitorReset;
            if (temp != null)
            {
                temp(value0, value1);
            }
        }

        public event EventHandler EventMonitorReset
        {
            // Synchronized accessors lock on the instance, so concurrent add and remove calls do
            // not lose handlers when the delegate is rebuilt.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_EventMonitorReset = (EventHandler)System.Delegate.Combine(m_EventMonitorReset, value);
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_EventMonitorReset = (EventHandler)System.Delegate.Remove(m_EventMonitorReset, value);
            }
        }
        #endregion

        #region Module Helper
        protected void raise_EventStartRun(object value0, EventArgs value1)
        {
            // Same snapshot-then-invoke pattern as raise_EventMonitorReset. Only derived items can
            // raise this event.
            EventHandler temp = m_EventStartRun;
            if (temp != null)
            {
                temp(value0, value1);
            }
        }

        public event EventHandler EventStartRun
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_EventStartRun = (EventHandler)System.Delegate.Combine(m_EventStartRun, value);
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_EventStartRun = (EventHandler)System.Delegate.Remove(m_EventStartRun, value);
            }
        }
        #endregion

        #region Module Helper
        protected void raise_EventStopRun(object value0, EventArgs value1)
        {
            // Same snapshot-then-invoke pattern, used to tell subscribers that a run has stopped.
            EventHandler temp = m_EventStopRun;
            if (temp != null)
            {
                temp(value0, value1);
            }
        }

        public event EventHandler EventStopRun
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_EventStopRun = (EventHandler)System.Delegate.Combine(m_EventStopRun, value);
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_EventStopRun = (EventHandler)System.Delegate.Remove(m_EventStopRun, value);
            }
        }
        #endregion

        #region MethodProperty
        public int Position
        {
            get
            {
                return m_Position;
            }
            set
            {
                m_Position = value;
            }
        }

        public string Description
        {
            get
            {
                return m_Description;
            }
        }

        public string Type
        {
            get
            {
                return m_Type;
            }
        }

        public string sState
        {
            get
            {
                // Maps the four known states to text; any other value yields "Unkown", spelled
                // exactly as here.
                switch (m_TestState)
                {
                    case t_TState.TS_Idle:
                        return "Idle";
                    case t_TState.TS_Pass:
                        return "Pass";
                    case t_TState.TS_Fail:
                        return "Fail";
                    case t_TState.TS_Error:
                        return "Error";
                    default:
                        return "Unkown";
                }
            }
        }

        public t_TState State
        {
            get
            {
                return m_TestState;
            }
            set
            {
                m_TestState = value;
            }
        }

        /// <summary>
        /// Reads and writes the same field as getEnLog and setEnLog.
        /// </summary>
        public bool enLog
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_enLog;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_enLog = value;
            }

        }

        public bool enConsole
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_enConsole;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_enConsole = value;
            }

        }

        /// <summary>
        /// Same field as setSubType, but this setter takes a uint, so no sign conversion happens.
        /// </summary>
        public uint SubType
        {
            get
            {
                return m_SubType;
            }
            set
            {
                m_SubType = value;
            }
        }

        public double LowLimit
        {
            get
            {
                return m_LowLimit;
            }
            set
            {
                m_LowLimit = value;
            }
        }

        public double HighLimit
        {
            get
            {
                return m_HighLimit;
            }
            set
            {
                m_HighLimit = value;
            }
        }

        public string StrValue
        {
            get
            {
                return m_StrValue;
            }
            set
            {
                m_StrValue = value;
            }
        }

        /// <summary>
        /// Read-only from outside. The value comes from derived items writing m_Result, and Reset
        /// sets it to 0.
        /// </summary>
        public double Result
        {
            get
            {
                return m_Result;
            }
        }

        public uint TestSequence
        {
            get
            {
                return m_TestSequence;
            }
            set
            {
                m_TestSequence = value;
            }
        }

        public uint Errorcode
        {
            get
            {
                return m_ErrorCode;
            }
            set
            {
                m_ErrorCode = value;
            }
        }

        public string ErrorMsg
        {
            get
            {
                return m_ErrorMsg;
            }
            set
            {
                m_ErrorMsg = value;
            }
        }

        /// <summary>
        /// SetupDesc overwrites this and XML_TestName, so values set here last only until the next
        /// SetupDesc call.
        /// </summary>
        public string XML_TestType
        {
            get
            {
                return m_XML_TestType;
            }
            set
            {
                m_XML_TestType = value;
            }
        }

        public string XML_TestName
        {
            get
            {
                return m_XML_TestName;
            }
            set
            {
                m_XML_TestName = value;
            }
        }

        #endregion
    }

    #endregion TestItem
}
