/*
 * Holds an ordered list of test items for one device, lets a caller build and reorder that list,
 * runs it, and saves it as XML. Every item added through the insert methods or addUtoolItem gets
 * the shared SelsatiaDevice, and its start, stop and sometimes monitor-reset events are re-raised
 * by this program with itself as sender. Execute starts WorkerThread and pumps window messages on
 * the calling thread until the worker ends. The worker runs each item in list order, counts passes
 * and failures, appends to the console text and the datalog, and sets m_ProgramState from the
 * results. The device and window handle should be assigned before items are added, because each
 * item gets a copy at insert time; StartLot creates the datalog that StopLot and getDatalogName
 * read. SaveGoldenFile is a separate path that measures with temporary NoiseTest and OpenShort
 * items and writes their reference values to a text file.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Threading;
using testprogram.testitem;
using testprogram.datalog;
using ct_device;
using System.Drawing;
using System.Resources;
using System.Runtime.InteropServices;

namespace testprogram
{
    public partial class TestProgram : IDisposable
	{
        /// <summary>
        /// Public handle that addUtoolItem copies into each SetupConfig it builds in Mode 3; items
        /// added by other means do not get it from here.
        /// </summary>
        public IntPtr m_MainFormHandle;

                
        #region "Event Handlers"
		public event EventHandler EventTPMonitorReset;
		/// <summary>
		/// Copies the delegate to a local first, so a handler removed by another thread between the
		/// null check and the call cannot cause a NullReferenceException; with no subscribers
		/// nothing happens.
		/// </summary>
		protected void raise_EventTPMonitorReset(System.Object value0, System.EventArgs value1)
		{
			EventHandler eventTemp = EventTPMonitorReset;
			if ((eventTemp != null))
			{
				eventTemp(value0, value1);
			}
		}
        /// <summary>
        /// Subscribed to EventMonitorReset of SetupConfig and ProgFlash items; it drops the item as
        /// sender and re-raises with this program, so listeners only need to subscribe once here
        /// and not to every item.
        /// </summary>
        public void CatchMonitorReset(Object Sender, System.EventArgs e)
        {
            raise_EventTPMonitorReset(this, System.EventArgs.Empty);
        }
		/// <summary>
		/// Raised whenever any item in the list raises its own EventStartRun, because each insert
		/// method wires the item to CatchStartRun.
		/// </summary>
		public event EventHandler EventStartRun;
		protected void raise_EventStartRun(System.Object value0, System.EventArgs value1)
		{
			EventHandler eventTemp = EventStartRun;
			if ((eventTemp != null))
			{
				eventTemp(value0, value1);
			}
		}
		/// <summary>
		/// Raised whenever any item raises EventStopRun, through CatchStopRun in the same way as
		/// EventStartRun.
		/// </summary>
		public event EventHandler EventStopRun;
		protected void raise_EventStopRun(System.Object value0, System.EventArgs value1)
		{
			EventHandler eventTemp = EventStopRun;
			if ((eventTemp != null))
			{
				eventTemp(value0, value1);
			}
		}
        /// <summary>
        /// Handler wired to every inserted item's EventStartRun; each insert call adds another
        /// subscription, so an item inserted twice makes this run twice per event.
        /// </summary>
        public void CatchStartRun(Object Sender, System.EventArgs e)
        {
            raise_EventStartRun(this, System.EventArgs.Empty);
        }
        /// <summary>
        /// Handler wired to every inserted item's EventStopRun; it forwards with this program as
        /// sender and empty arguments.
        /// </summary>
        public void CatchStopRun(Object Sender, System.EventArgs e)
        {
            raise_EventStopRun(this, System.EventArgs.Empty);
        }
        #endregion
     
        #region "Fields"
        /// <summary>
        /// Overall state reported by getState; WorkerThread moves it through Stopped, Running and
        /// the per-item result, and ends it at StatePass or StateFail.
        /// </summary>
        private tPState m_ProgramState;

		private String m_ProgramName;
        private String m_ProgramPath;

		private testprogram.datalog.Datalog m_Datalog;
		private testprogram.datalog.Datalog m_Goldenlog;

		/// <summary>
		/// Execution order of the tests; after updatePositions runs, each item's Position equals
		/// its zero-based index here, and the lookups by position depend on that.
		/// </summary>
		private LinkedList<TestItem> m_TestList;
		/// <summary>
		/// Text shown to the user; WorkerThread and SaveGoldenFile rebuild it from empty and append
		/// item output and result lines.
		/// </summary>
		private String m_Console;
        private ProgressBar m_progressBar;
        private RichTextBox m_richTextBox;
        private Button m_startAlgo;
        /// <summary>
        /// Tested counts runs of WorkerThread, while Passed and Failed count individual items, so
        /// one run of five items can add up to five to Passed or Failed; StartLot sets all three to
        /// zero.
        /// </summary>
        private UInt16 m_Tested;
        private UInt16 m_Passed;
        private UInt16 m_Failed;

		/// <summary>
		/// Shared device object; the insert methods and addUtoolItem copy this reference into each
		/// item, so assigning a new device later does not change items already in the list.
		/// </summary>
		public SelsatiaDevice m_SelsatiaDevice;
        /// <summary>
        /// Given to PanelShift and DrawBar items by the insert methods and to TouchPanel items
        /// built by addUtoolItem.
        /// </summary>
        private IntPtr m_WindowHandle;
        public Boolean m_UpdateStatus;
        /// <summary>
        /// Filled by getPIDVID from the first item named "customer pid/vid"; WorkerThread passes
        /// VID and PID to every item before it executes.
        /// </summary>
        public Double m_DefinedPID;
        public Double m_DefinedVID;
        public Double m_DefinedPID_DBG;
        public Double m_DefinedBootTime;
        /// <summary>
        /// Set true by addUtoolItem; it makes WorkerThread show only the final result line, plus
        /// the last failure, in the text box instead of the full console.
        /// </summary>
        public Boolean m_IsUtoolMode;

        public String m_DefineXmlFullName;
        public String m_DefineBinFullName;

        public Int32 m_UpdateOption;
        public Int32 m_Noise_Th_Max;
        public Int32 m_Noise_Meas_Time;
        public Int32 m_RefImage_Max;
        public Int32 m_RefImage_Min;

        /// <summary>
        /// Created anew by each Execute call and started there; Execute does not return until it
        /// has finished.
        /// </summary>
        private System.Threading.Thread m_WorkerThread;
        /// <summary>
        /// These run options are set by Execute before the worker starts; WorkerThread copies the
        /// batch flags into locals at its start.
        /// </summary>
        private Boolean m_DisconnectWhenDone;
        private Boolean m_RunBatchFile;
        private Boolean m_RunBatch_NoStop;

        #endregion
        #region "Constructor"

        /// <summary>
        /// Starts with an empty list and StateStopped; m_Datalog stays null until StartLot and
        /// m_SelsatiaDevice until the property or field is set, and WorkerThread needs the device.
        /// </summary>
        public TestProgram()
        {
            m_ProgramName = "DefaultProgramName";
			m_ProgramState = tPState.StateStopped;
			m_Console = "";
            m_TestList = new LinkedList<TestItem>();
            m_UpdateStatus = false;
            m_IsUtoolMode = false;
          
        }
        #endregion
        #region "Destructor"

		/// <summary>
		/// Called only from Dispose(true); it disposes the list only when the list object
		/// implements IDisposable and otherwise does nothing.
		/// </summary>
		private void TestProgram_Destroy()
		{
		    IDisposable O = m_TestList as IDisposable;
		    if ((O != null)) {
		        O.Dispose();
		    }
		}

        #endregion

        #region "Methods"
		/// <summary>
		/// Sets up the display for items whose lower-case full type name contains drawbar,
		/// touchpanel, openshort or shortcheck; other items are left alone.
		/// </summary>
		public void PrepareEnv(Panel p_panelBar, Form p_formBar, Int32 p_ScreenW, Int32 p_ScreenH)
        {
			String l_TestType;
			TestItem l_TestItem;
			l_TestType = null;
			LinkedList<TestItem>.Enumerator itemEnum = m_TestList.GetEnumerator();
            while (itemEnum.MoveNext()) {
                l_TestItem = itemEnum.Current;
                // Matching is by substring of the full type name, so a type such as OpenShort_Adv
                // also matches "openshort" and takes the screen-metrics branch.
                l_TestType = l_TestItem.GetType().ToString().ToLower();
                if ((l_TestType.Contains("drawbar") == true || l_TestType.Contains("touchpanel") == true || l_TestType.Contains("openshort") == true || l_TestType.Contains("shortcheck") == true)) { 
					// Only touch panel items get the width and height passed by the caller; the
					// others get the values from Module1.GetSystemMetrics.
					if (l_TestType.Contains("touchpanel") == true) {
						l_TestItem.PrepareEnv(p_panelBar, p_formBar, p_ScreenW, p_ScreenH);
					}
					else {
						// Indices 0 and 1 are, for the Win32 call of that name, the primary screen
						// width and height in pixels.
						l_TestItem.PrepareEnv(p_panelBar, p_formBar, Module1.GetSystemMetrics(0), Module1.GetSystemMetrics(1));
					}
				}
            }
        }
        /// <summary>
        /// Keeps the progress bar and text box for WorkerThread and pushes them to every item now
        /// in the list; an item added later gets them only if this is called again.
        /// </summary>
        public void DefProgress(ProgressBar p_progressBar, RichTextBox p_richTextBox)
		{
			TestItem l_TestItem;
			l_TestItem = null;
            this.m_progressBar = p_progressBar;
            this.m_richTextBox = p_richTextBox;
			LinkedList<TestItem>.Enumerator itemEnum = m_TestList.GetEnumerator();
            while (itemEnum.MoveNext()) {
                l_TestItem = itemEnum.Current;
                l_TestItem.DefProgress(p_progressBar, p_richTextBox);
            }
        }
        /// <summary>
        /// Stores the button and hands it to each current item; like DefProgress it reaches only
        /// items already in the list.
        /// </summary>
        public void DefConnection(Button p_pStartAlgo)
        {
			TestItem l_TestItem;
			l_TestItem = null;
            this.m_startAlgo = p_pStartAlgo;
            LinkedList<TestItem>.Enumerator itemEnum = m_TestList.GetEnumerator();
            while (itemEnum.MoveNext()) {
                l_TestItem = itemEnum.Current;
                l_TestItem.DefConnection(p_pStartAlgo);
            }
        }
        /// <summary>
        /// The one-argument and two-argument forms pass false for the missing batch flags;
        /// MarshalAs U1 makes each Boolean cross an interop boundary as one byte.
        /// </summary>
        public void Execute([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] Boolean p_DisconnectWhenDone)
		{
			Execute(p_DisconnectWhenDone, false, false);
		}
        public void Execute([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] Boolean p_DisconnectWhenDone, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] Boolean p_RunBatchFile)
		{
			Execute(p_DisconnectWhenDone, p_RunBatchFile, false);
		}
		/// <summary>
		/// Runs the whole list synchronously from the caller's view: it blocks until the worker
		/// thread ends, but keeps the caller's message loop running meanwhile.
		/// </summary>
		public void Execute([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] Boolean p_DisconnectWhenDone, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] Boolean p_RunBatchFile, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] Boolean p_RunBatch_NoStop)
        {
            // The flags go into fields before Start because WorkerThread takes no arguments and
            // reads them from there.
            m_DisconnectWhenDone = p_DisconnectWhenDone;
            m_RunBatchFile = p_RunBatchFile;
            m_RunBatch_NoStop = p_RunBatch_NoStop;
            #region "Run the test inside a thread"
			m_WorkerThread = new System.Threading.Thread(WorkerThread);
            if ((m_WorkerThread == null)) {
                this.m_ProgramState = tPState.StateIdle;
                return;
            }
            m_WorkerThread.Start();
			// Polls every 30 ms and lets Application.DoEvents handle queued window messages, so
			// the form stays responsive and control updates the worker sends to this thread can be
			// processed; a re-entrant click can start a second Execute from inside this loop.
			while (m_WorkerThread.IsAlive) {
				Module1.Sleep(30);                 //prevent CPU from heavy loading
				Application.DoEvents();
			}
            #endregion
        }
        /// <summary>
        /// Only changes m_ProgramState to StatePause; nothing else in this class is stopped.
        /// </summary>
        public void Pause()
        {
            m_ProgramState = tPState.StatePause;
        }
        /// <summary>
        /// Puts the program back to StateStopped with an empty console and calls Reset on every
        /// item in list order; WorkerThread calls it at the start of each run.
        /// </summary>
        public void Reset()
        {
			TestItem l_TestItem;
			l_TestItem = null;
            this.m_ProgramState = tPState.StateStopped;
            this.m_Console = "";
            LinkedList<TestItem>.Enumerator itemEnum = m_TestList.GetEnumerator();
            while (itemEnum.MoveNext()) {
                l_TestItem = itemEnum.Current;
                l_TestItem.Reset();
            }
        }
        /// <summary>
        /// Finds the first item whose test name, lowered, contains "customer pid/vid" and reads its
        /// limits and string value; if none exists all four values stay 0.
        /// </summary>
        public void getPIDVID()
        {
			TestItem l_TestItem;
			String l_PIDVIDStrValue;
			String[] l_PIDVIDArray;
			l_PIDVIDStrValue = null;
			l_PIDVIDArray = null;
            this.m_DefinedPID = 0;
            this.m_DefinedVID = 0;
            this.m_DefinedPID_DBG = 0;
            this.m_DefinedBootTime = 0;
            String l_TestName;
            LinkedList<TestItem>.Enumerator itemEnum = m_TestList.GetEnumerator();
            while (itemEnum.MoveNext()) {
                l_TestItem = itemEnum.Current;
                l_TestName = l_TestItem.getTestName().ToString().ToLower();
                if (l_TestName.Contains("customer pid/vid") == true) {
                    // The low limit field holds the PID and the high limit field the VID.
                    m_DefinedPID = l_TestItem.getLowLimit();
					m_DefinedVID = l_TestItem.getHighLimit();
                    l_PIDVIDStrValue = l_TestItem.getStrValue();
                    // For a string value "1234;500" the debug PID becomes 1234 and the boot time
                    // 500; "1234" gives boot time 0, and ";500" gives debug PID 0 and boot time
                    // 500. A non-numeric or negative part makes Convert.ToUInt32 throw.
                    l_PIDVIDArray = l_PIDVIDStrValue.Split(';');
                    if (l_PIDVIDArray.Length > 0 && l_PIDVIDArray[0].Length > 0) {
						m_DefinedPID_DBG = Convert.ToUInt32(l_PIDVIDArray[0]);
                    }
                    else {
                        this.m_DefinedPID_DBG = 0;
                    }
                    if (l_PIDVIDArray.Length > 1 && l_PIDVIDArray[1].Length > 0) {
						m_DefinedBootTime = Convert.ToUInt32(l_PIDVIDArray[1]);
                    }
                    else {
                        this.m_DefinedBootTime = 0;
                    }
                    // Stops at the first match, so later items with the same name are never read.
                    break;
                }
            }
        }
		/// <summary>
		/// Reuses the existing Datalog by renaming it to ptool_testlog.txt, or creates one with
		/// that name, and then zeroes the run and item counters.
		/// </summary>
		public void StartLot(String p_LotDescription)
		{
			String filename = "ptool_testlog";
            if ((this.m_Datalog != null)) {
                this.m_Datalog.setFileName(filename + ".txt");
            }
			else {
				m_Datalog = new Datalog(filename + ".txt");
			}
            this.m_Tested = 0;
            this.m_Passed = 0;
            this.m_Failed = 0;
        }
        /// <summary>
        /// m_Datalog must already exist, so StartLot has to be called first or a
        /// NullReferenceException follows.
        /// </summary>
        public void StopLot()
        {
            m_Datalog.Close();
        }
        public tPState getState()
        {
            return m_ProgramState;
        }
        public String getProgramName()
        {
            return m_ProgramName;
        }
        /// <summary>
        /// Like StopLot, this reads m_Datalog and so needs StartLot to have run.
        /// </summary>
        public String getDatalogName()
        {
			return m_Datalog.FileName;
        }
        public String getConsole()
        {
            return m_Console;
        }
		/// <summary>
		/// Always returns true; the return attribute marshals the result as a one-byte Boolean for
		/// interop callers.
		/// </summary>
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public Boolean setProgramName(String p_ProgramName)
		{
            m_ProgramName = p_ProgramName;
            return true;
        }
		/// <summary>
		/// Renumbers every item with its zero-based index in list order, so a list A, B, C gets
		/// Positions 0, 1, 2. The insert methods call it after each successful insert;
		/// removeTestItem and the move methods do not, so Positions keep their old values until
		/// this runs again.
		/// </summary>
		public void updatePositions()
		{
			Int32 i;
			TestItem l_TestItem;
			i = 0;
			Int32 position;
            LinkedList<TestItem>.Enumerator itemEnum = m_TestList.GetEnumerator();
            while (itemEnum.MoveNext()) {
                l_TestItem = itemEnum.Current;
                position = i;
                l_TestItem.Position = position;
                i = (i + 1);
            }
        }
		/// <summary>
		/// Gives the item the shared device, wires its start and stop events to this program, and
		/// inserts it after the item whose Position equals p_Position.
		/// </summary>
		public void addAfterTestItem(Int32 p_Position, ShortCheck p_ShortCheck)
		{
			LinkedListNode<TestItem> node;
			TestItem cur_TestItem;
			node = null;
			p_ShortCheck.m_SelsatiaDevice = this.m_SelsatiaDevice;
			p_ShortCheck.EventStartRun += CatchStartRun;
			p_ShortCheck.EventStopRun += CatchStopRun;
            // A position that is negative or not below the item count appends at the end: with
            // three items, p_Position 5 or -1 appends, while p_Position 1 puts the new item after
            // the second one.
            if (p_Position < 0 || p_Position >= getItemCount()) {
                m_TestList.AddLast(p_ShortCheck);
            }
            else {
				cur_TestItem = getTestItem(p_Position);
                // Find compares by equality and returns the first match. It returns null if the
                // item is not in the list, as for the placeholder of a position nothing holds.
                node = m_TestList.Find(cur_TestItem);
                if (node != null && node.Value != null) {
                    m_TestList.AddAfter(node, p_ShortCheck);
                }
                else {
                    return;
                }
            }
            // Skipped on the early return above, so Positions are renumbered only when an item was
            // really inserted.
            this.updatePositions();
        }
		/// <summary>
		/// PanelShift is one of the item types here that also gets the stored window handle besides
		/// the device and event wiring.
		/// </summary>
		public void addAfterTestItem(Int32 p_Position, PanelShift p_PanelShift)
		{
			LinkedListNode<TestItem> node;
			TestItem cur_TestItem;
			node = null;
			p_PanelShift.m_SelsatiaDevice = this.m_SelsatiaDevice;
			p_PanelShift.WindowHandle = this.m_WindowHandle;
			p_PanelShift.EventStartRun += CatchStartRun;
			p_PanelShift.EventStopRun += CatchStopRun;
			if (p_Position < 0 || p_Position >= getItemCount()) {
                m_TestList.AddLast(p_PanelShift); 
			}
            else {
				cur_TestItem = getTestItem(p_Position);
                node = m_TestList.Find(cur_TestItem);
                if (node != null && node.Value != null) {
                    m_TestList.AddAfter(node, p_PanelShift);
                }
                else {
                    return;
                }
            }
            this.updatePositions();
        }
		/// <summary>
		/// Same insert-after rules as the ShortCheck form; a TouchPanel added here does not get the
		/// window handle.
		/// </summary>
		public void addAfterTestItem(Int32 p_Position, TouchPanel p_TouchPanel)
		{
			LinkedListNode<TestItem> node;
			TestItem cur_TestItem;
			node = null;
			p_TouchPanel.m_SelsatiaDevice = this.m_SelsatiaDevice;
			p_TouchPanel.EventStartRun += CatchStartRun;
			p_TouchPanel.EventStopRun += CatchStopRun;
			if (p_Position < 0 || p_Position >= getItemCount()) {
                m_TestList.AddLast(p_TouchPanel);
            }
			else {
				cur_TestItem = getTestItem(p_Position);
                node = m_TestList.Find(cur_TestItem);
                if (node != null && node.Value != null) {
                    m_TestList.AddAfter(node, p_TouchPanel);
                }
                else {
                    return;
                }
            }
            this.updatePositions();
        }
		/// <summary>
		/// Same insert-after rules; getPIDVID later reads PID and VID from an item of this kind
		/// only if its test name contains "customer pid/vid".
		/// </summary>
		public void addAfterTestItem(Int32 p_Position, SetupPIDVID p_SetupPIDVID)
		{
			LinkedListNode<TestItem> node;
			TestItem cur_TestItem;
			node = null;
			p_SetupPIDVID.m_SelsatiaDevice = this.m_SelsatiaDevice;
			p_SetupPIDVID.EventStartRun += CatchStartRun;
			p_SetupPIDVID.EventStopRun += CatchStopRun;
            if (p_Position < 0 || p_Position >= getItemCount()) {
                m_TestList.AddLast(p_SetupPIDVID);
			}
			else {
				cur_TestItem = getTestItem(p_Position);
                node = m_TestList.Find(cur_TestItem);
                if (node != null && node.Value != null) {
                    m_TestList.AddAfter(node, p_SetupPIDVID);
                }
                else {
                    return;
                }
            }
            this.updatePositions();
        }
		/// <summary>
		/// Same insert-after rules as the other typed overloads, with device and start and stop
		/// wiring only.
		/// </summary>
		public void addAfterTestItem(Int32 p_Position, ConnectDevice p_ConnectDevice)
		{
			LinkedListNode<TestItem> node;
			TestItem cur_TestItem;
			node = null;
			p_ConnectDevice.m_SelsatiaDevice = this.m_SelsatiaDevice;
			p_ConnectDevice.EventStartRun += CatchStartRun;
			p_ConnectDevice.EventStopRun += CatchStopRun;
            if (p_Position < 0 || p_Position >= getItemCount()) {
                m_TestList.AddLast(p_ConnectDevice);
			}
			else {
				cur_TestItem = getTestItem(p_Position);
                node = m_TestList.Find(cur_TestItem);
                if (node != null && node.Value != null) {
                    m_TestList.AddAfter(node, p_ConnectDevice);
                }
                else {
                    return;
                }
            }
            this.updatePositions();
        }
		/// <summary>
		/// DrawBar also gets the stored window handle before it is inserted.
		/// </summary>
		public void addAfterTestItem(Int32 p_Position, DrawBar p_DrawBar)
		{
			LinkedListNode<TestItem> node;
			TestItem cur_TestItem;
			node = null;
			p_DrawBar.m_SelsatiaDevice = this.m_SelsatiaDevice;
			p_DrawBar.WindowHandle = this.m_WindowHandle;
			p_DrawBar.EventStartRun += CatchStartRun;
			p_DrawBar.EventStopRun += CatchStopRun;
			if (p_Position < 0 || p_Position >= getItemCount()) {
				m_TestList.AddLast(p_DrawBar);
			}
			else {
				cur_TestItem = getTestItem(p_Position);
				node = m_TestList.Find(cur_TestItem);
                if (node != null && node.Value != null) {
                    m_TestList.AddAfter(node, p_DrawBar);
                }
                else {
                    return;
                }
            }
            this.updatePositions();
        }
		/// <summary>
		/// Same insert-after rules; the device is assigned before the events are wired and before
		/// the list is touched.
		/// </summary>
		public void addAfterTestItem(Int32 p_Position, OpenShort p_OpenShort)
		{
			LinkedListNode<TestItem> node;
			TestItem cur_TestItem;
			node = null;
            
			p_OpenShort.m_SelsatiaDevice = this.m_SelsatiaDevice;
			p_OpenShort.EventStartRun += CatchStartRun;
			p_OpenShort.EventStopRun += CatchStopRun;
            
			if (p_Position < 0 || p_Position >= getItemCount()) {
                m_TestList.AddLast(p_OpenShort);
            }
            else {
				cur_TestItem = getTestItem(p_Position);
                node = m_TestList.Find(cur_TestItem);
                if (node != null && node.Value != null) {
                    m_TestList.AddAfter(node, p_OpenShort);
                }
                else {
                    return;
                }
            }
            this.updatePositions();
        }
		/// <summary>
		/// SetupConfig is wired to CatchMonitorReset here as well as to start and stop, so its
		/// monitor-reset event reaches EventTPMonitorReset.
		/// </summary>
		public void addAfterTestItem(Int32 p_Position, SetupConfig p_SetupConfig)
		{
			LinkedListNode<TestItem> node;
			TestItem cur_TestItem;
			node = null;
			p_SetupConfig.m_SelsatiaDevice = this.m_SelsatiaDevice;
			p_SetupConfig.EventMonitorReset += CatchMonitorReset;
			p_SetupConfig.EventStartRun += CatchStartRun;
			p_SetupConfig.EventStopRun += CatchStopRun;
			if (p_Position < 0 || p_Position >= getItemCount()) {
                m_TestList.AddLast(p_SetupConfig);
			}
			else {
				cur_TestItem = getTestItem(p_Position);
                node = m_TestList.Find(cur_TestItem);
                if (node != null && node.Value != null) {
                    m_TestList.AddAfter(node, p_SetupConfig);
                }
                else {
                    return;
                }
            }
            this.updatePositions();
        }
		/// <summary>
		/// Same insert-after rules, with device and start and stop wiring.
		/// </summary>
		public void addAfterTestItem(Int32 p_Position, ProgFlash p_ProgFlash)
		{
			LinkedListNode<TestItem> node;
			TestItem cur_TestItem;
			node = null;
			p_ProgFlash.m_SelsatiaDevice = this.m_SelsatiaDevice;
			p_ProgFlash.EventStartRun += CatchStartRun;
			p_ProgFlash.EventStopRun += CatchStopRun;
            if (p_Position < 0 || p_Position >= getItemCount()) {
                m_TestList.AddLast(p_ProgFlash);
			}
			else {
				cur_TestItem = getTestItem(p_Position);
                node = m_TestList.Find(cur_TestItem);
                if (node != null && node.Value != null) {
                    m_TestList.AddAfter(node, p_ProgFlash);
                }
                else {
                    return;
                }
            }
            this.updatePositions();
        }
		/// <summary>
		/// Same insert-after rules as the other typed overloads.
		/// </summary>
		public void addAfterTestItem(Int32 p_Position, NoiseTest p_NoiseTest)
		{
			LinkedListNode<TestItem> node;
			TestItem cur_TestItem;
			node = null;
			p_NoiseTest.m_SelsatiaDevice = this.m_SelsatiaDevice;
			p_NoiseTest.EventStartRun += CatchStartRun;
			p_NoiseTest.EventStopRun += CatchStopRun;
			if (p_Position < 0 || p_Position >= getItemCount()) {
                m_TestList.AddLast(p_NoiseTest);
			}
			else {
				cur_TestItem = getTestItem(p_Position);
                node = m_TestList.Find(cur_TestItem);
                if (node != null && node.Value != null) {
                    m_TestList.AddAfter(node, p_NoiseTest);
                }
                else {
                    return;
                }
            }
            this.updatePositions();
        }
		/// <summary>
		/// Same insert-after rules as the other typed overloads.
		/// </summary>
		public void addAfterTestItem(Int32 p_Position, DeviceInfo p_DeviceInfo)
		{
			LinkedListNode<TestItem> node;
			TestItem cur_TestItem;
			node = null;
			p_DeviceInfo.m_SelsatiaDevice = this.m_SelsatiaDevice;
			p_DeviceInfo.EventStartRun += CatchStartRun;
			p_DeviceInfo.EventStopRun += CatchStopRun;
			if (p_Position < 0 || p_Position >= getItemCount()) {
                m_TestList.AddLast(p_DeviceInfo);
			}
			else {
				cur_TestItem = getTestItem(p_Position);
                node = m_TestList.Find(cur_TestItem);
                if (node != null && node.Value != null) {
                    m_TestList.AddAfter(node, p_DeviceInfo);
                }
                else {
                    return;
                }
            }
            this.updatePositions();
        }

		/// <summary>
		/// C# picks the overload from the argument's compile-time type, so a DrawBar or PanelShift
		/// passed through a TestItem variable lands here and gets no window handle.
		/// </summary>
		public void addAfterTestItem(Int32 p_Position, TestItem p_Testitem)
		{
			LinkedListNode<TestItem> node;
			TestItem cur_TestItem;
			node = null;

			p_Testitem.m_SelsatiaDevice = this.m_SelsatiaDevice;
			p_Testitem.EventStartRun += CatchStartRun;
			p_Testitem.EventStopRun += CatchStopRun;

			if (p_Position < 0 || p_Position >= getItemCount()) {
				m_TestList.AddLast(p_Testitem);
			}
			else {
				cur_TestItem = getTestItem(p_Position);
				node = m_TestList.Find(cur_TestItem);
				if (node != null && node.Value != null) {
					m_TestList.AddAfter(node, p_Testitem);
				}
				else {
					return;
				}
			}
			this.updatePositions();
		}

		/// <summary>
		/// Mirror of addAfterTestItem: the item goes before the one at p_Position, and an
		/// out-of-range position puts it at the front of the list.
		/// </summary>
		public void addBeforeTestItem(Int32 p_Position, ShortCheck p_ShortCheck)
		{
			LinkedListNode<TestItem> node;
			TestItem cur_TestItem;
			node = null;
			p_ShortCheck.m_SelsatiaDevice = this.m_SelsatiaDevice;
            p_ShortCheck.EventStartRun += CatchStartRun;
			p_ShortCheck.EventStopRun += CatchStopRun;
            // With three items, p_Position 1 puts the new item between the first and second, where
            // it becomes Position 1; p_Position -1 or 3 makes it Position 0.
            if (p_Position < 0 || p_Position >= getItemCount()) {
                m_TestList.AddFirst(p_ShortCheck);
			}
			else {
				cur_TestItem = getTestItem(p_Position);
                node = m_TestList.Find(cur_TestItem);
                if (node != null && node.Value != null) {
                    m_TestList.AddBefore(node, p_ShortCheck);
                }
                else {
                    return;
                }
            }
            this.updatePositions();
        }
		/// <summary>
		/// Like the after form, PanelShift gets the window handle before insertion.
		/// </summary>
		public void addBeforeTestItem(Int32 p_Position, PanelShift p_PanelShift)
		{
			LinkedListNode<TestItem> node;
			TestItem cur_TestItem;
			node = null;
			p_PanelShift.m_SelsatiaDevice = this.m_SelsatiaDevice;
			p_PanelShift.WindowHandle = this.m_WindowHandle;
			p_PanelShift.EventStartRun += CatchStartRun;
			p_PanelShift.EventStopRun += CatchStopRun;
            if (p_Position < 0 || p_Position >= getItemCount()) {
                m_TestList.AddFirst(p_PanelShift);
			}
			else {
				cur_TestItem = getTestItem(p_Position);
                node = m_TestList.Find(cur_TestItem);
                if (node != null && node.Value != null) {
                    m_TestList.AddBefore(node, p_PanelShift);
                }
                else {
                    return;
                }
            }
            this.updatePositions();
        }
		/// <summary>
		/// Same insert-before rules; no window handle for TouchPanel here.
		/// </summary>
		public void addBeforeTestItem(Int32 p_Position, TouchPanel p_TouchPanel)
		{
			LinkedListNode<TestItem> node;
			TestItem cur_TestItem;
			node = null;
			p_TouchPanel.m_SelsatiaDevice = this.m_SelsatiaDevice;
			p_TouchPanel.EventStartRun += CatchStartRun;
			p_TouchPanel.EventStopRun += CatchStopRun;
            if (p_Position < 0 || p_Position >= getItemCount()) {
                m_TestList.AddFirst(p_TouchPanel);
            }
			else {
				cur_TestItem = getTestItem(p_Position);
                node = m_TestList.Find(cur_TestItem);
                if (node != null && node.Value != null) {
                    m_TestList.AddBefore(node, p_TouchPanel);
                }
                else {
                    return;
                }
            }
            this.updatePositions();
        }
		/// <summary>
		/// Same insert-before rules as the ShortCheck form.
		/// </summary>
		public void addBeforeTestItem(Int32 p_Position, SetupPIDVID p_SetupPIDVID)
		{
			LinkedListNode<TestItem> node;
			TestItem cur_TestItem;
			node = null;
			p_SetupPIDVID.m_SelsatiaDevice = this.m_SelsatiaDevice;
			p_SetupPIDVID.EventStartRun += CatchStartRun;
			p_SetupPIDVID.EventStopRun += CatchStopRun;
            if (p_Position < 0 || p_Position >= getItemCount()) {
                m_TestList.AddFirst(p_SetupPIDVID);
			}
			else {
				cur_TestItem = getTestItem(p_Position);
                node = m_TestList.Find(cur_TestItem);
                if (node != null && node.Value != null) {
                    m_TestList.AddBefore(node, p_SetupPIDVID);
                }
                else {
                    return;
                }
            }
            this.updatePositions();
        }
		/// <summary>
		/// Same insert-before rules as the ShortCheck form.
		/// </summary>
		public void addBeforeTestItem(Int32 p_Position, ConnectDevice p_ConnectDevice)
		{
			LinkedListNode<TestItem> node;
			TestItem cur_TestItem;
			node = null;
			p_ConnectDevice.m_SelsatiaDevice = this.m_SelsatiaDevice;
			p_ConnectDevice.EventStartRun += CatchStartRun;
			p_ConnectDevice.EventStopRun += CatchStopRun;
			if (p_Position < 0 || p_Position >= getItemCount()) {
                m_TestList.AddFirst(p_ConnectDevice);
			}
			else {
				cur_TestItem = getTestItem(p_Position);
                node = m_TestList.Find(cur_TestItem);
                if (node != null && node.Value != null) {
                    m_TestList.AddBefore(node, p_ConnectDevice);
                }
                else {
                    return;
                }
            }
            this.updatePositions();
        }
		/// <summary>
		/// DrawBar gets the window handle before insertion.
		/// </summary>
		public void addBeforeTestItem(Int32 p_Position, DrawBar p_DrawBar)
		{
			LinkedListNode<TestItem> node;
			TestItem cur_TestItem;
			node = null;
			p_DrawBar.m_SelsatiaDevice = this.m_SelsatiaDevice;
			p_DrawBar.WindowHandle = this.m_WindowHandle;
			p_DrawBar.EventStartRun += CatchStartRun;
			p_DrawBar.EventStopRun += CatchStopRun;
            if (p_Position < 0 || p_Position >= getItemCount()) {
                m_TestList.AddFirst(p_DrawBar);
			}
			else {
				cur_TestItem = getTestItem(p_Position);
                node = m_TestList.Find(cur_TestItem);
                if (node != null && node.Value != null) {
                    m_TestList.AddBefore(node, p_DrawBar);
                }
                else {
                    return;
                }
            }
            this.updatePositions();
        }
		/// <summary>
		/// Same insert-before rules as the ShortCheck form.
		/// </summary>
		public void addBeforeTestItem(Int32 p_Position, OpenShort p_OpenShort)
		{
			LinkedListNode<TestItem> node;
			TestItem cur_TestItem;
			node = null;
			p_OpenShort.m_SelsatiaDevice = this.m_SelsatiaDevice;
            p_OpenShort.EventStartRun += CatchStartRun;
			p_OpenShort.EventStopRun += CatchStopRun;
            if (p_Position < 0 || p_Position >= getItemCount()) {
                m_TestList.AddFirst(p_OpenShort);
			}
			else {
				cur_TestItem = getTestItem(p_Position);
                node = m_TestList.Find(cur_TestItem);
                if (node != null && node.Value != null) {
                    m_TestList.AddBefore(node, p_OpenShort);
                }
                else {
                    return;
                }
            }
            this.updatePositions();
        }
		/// <summary>
		/// Same insert-before rules, wired to start and stop only.
		/// </summary>
		public void addBeforeTestItem(Int32 p_Position, SetupConfig p_SetupConfig)
		{
			LinkedListNode<TestItem> node;
			TestItem cur_TestItem;
			node = null;
			p_SetupConfig.m_SelsatiaDevice = this.m_SelsatiaDevice;
			p_SetupConfig.EventStartRun += CatchStartRun;
			p_SetupConfig.EventStopRun += CatchStopRun;
			if (p_Position < 0 || p_Position >= getItemCount()) {
                m_TestList.AddFirst(p_SetupConfig);
			}
			else {
				cur_TestItem = getTestItem(p_Position);
                node = m_TestList.Find(cur_TestItem);
                if (node != null && node.Value != null) {
                    m_TestList.AddBefore(node, p_SetupConfig);
                }
                else {
                    return;
                }
            }
            this.updatePositions();
        }
		/// <summary>
		/// Besides start and stop, ProgFlash is wired to CatchMonitorReset here.
		/// </summary>
		public void addBeforeTestItem(Int32 p_Position, ProgFlash p_ProgFlash)
		{
			LinkedListNode<TestItem> node;
			TestItem cur_TestItem;
			node = null;
			p_ProgFlash.m_SelsatiaDevice = this.m_SelsatiaDevice;
			p_ProgFlash.EventMonitorReset += CatchMonitorReset;
			p_ProgFlash.EventStartRun += CatchStartRun;
			p_ProgFlash.EventStopRun += CatchStopRun;
            if (p_Position < 0 || p_Position >= getItemCount()) {
                m_TestList.AddFirst(p_ProgFlash);
			}
			else {
				cur_TestItem = getTestItem(p_Position);
                node = m_TestList.Find(cur_TestItem);
                if (node != null && node.Value != null) {
                    m_TestList.AddBefore(node, p_ProgFlash);
                }
                else {
                    return;
                }
            }
            this.updatePositions();
        }
		/// <summary>
		/// Same insert-before rules as the other typed overloads.
		/// </summary>
		public void addBeforeTestItem(Int32 p_Position, NoiseTest p_NoiseTest)
		{
			LinkedListNode<TestItem> node;
			TestItem cur_TestItem;
			node = null;
			p_NoiseTest.m_SelsatiaDevice = this.m_SelsatiaDevice;
			p_NoiseTest.EventStartRun += CatchStartRun;
			p_NoiseTest.EventStopRun += CatchStopRun;
			if (p_Position < 0 || p_Position >= getItemCount()) {
                m_TestList.AddFirst(p_NoiseTest);
			}
			else {
				cur_TestItem = getTestItem(p_Position);
                node = m_TestList.Find(cur_TestItem);
                if (node != null && node.Value != null) {
                    m_TestList.AddBefore(node, p_NoiseTest);
                }
                else {
                    return;
                }
            }
            this.updatePositions();
        }
		/// <summary>
		/// Same insert-before rules as the other typed overloads.
		/// </summary>
		public void addBeforeTestItem(Int32 p_Position, DeviceInfo p_DeviceInfo)
		{
			LinkedListNode<TestItem> node;
			TestItem cur_TestItem;
			node = null;
			p_DeviceInfo.m_SelsatiaDevice = this.m_SelsatiaDevice;
			p_DeviceInfo.EventStartRun += CatchStartRun;
			p_DeviceInfo.EventStopRun += CatchStopRun;
			if (p_Position < 0 || p_Position >= getItemCount()) {
                m_TestList.AddFirst(p_DeviceInfo);
			}
			else {
				cur_TestItem = getTestItem(p_Position);
                node = m_TestList.Find(cur_TestItem);
                if (node != null && node.Value != null) {
                    m_TestList.AddBefore(node, p_DeviceInfo);
                }
                else {
                    return;
                }
            }
            this.updatePositions();
        }
		/// <summary>
		/// Base-type fallback for inserting before; as with addAfterTestItem, this overload gives
		/// no window handle and no monitor-reset wiring.
		/// </summary>
		public void addBeforeTestItem(Int32 p_Position, TestItem p_Testitem)
		{
			LinkedListNode<TestItem> node;
			TestItem cur_TestItem;
			node = null;

			p_Testitem.m_SelsatiaDevice = this.m_SelsatiaDevice;
			p_Testitem.EventStartRun += CatchStartRun;
			p_Testitem.EventStopRun += CatchStopRun;
			if (p_Position < 0 || p_Position >= getItemCount()) {
				m_TestList.AddFirst(p_Testitem);
			}
			else {
				cur_TestItem = getTestItem(p_Position);
				node = m_TestList.Find(cur_TestItem);
				if (node != null && node.Value != null) {
					m_TestList.AddBefore(node, p_Testitem);
				}
				else {
					return;
				}
			}
			this.updatePositions();
		}

		/// <summary>
		/// Removes the first item whose Position matches; if none matches the list is unchanged.
		/// </summary>
		public void removeTestItem(Int32 p_Position) 
		{
			TestItem l_TestItem;
			LinkedList<TestItem>.Enumerator itemEnum = m_TestList.GetEnumerator();
            while (itemEnum.MoveNext()) {
                l_TestItem = itemEnum.Current;
                if (l_TestItem.Position == p_Position) {
                    // The loop breaks right after the removal, because advancing an enumerator
                    // after its list has changed throws InvalidOperationException.
                    m_TestList.Remove(l_TestItem);
					break;
                }
            }
        }
		/// <summary>
		/// The node must belong to m_TestList; LinkedList.Remove throws for a null node or a node
		/// of another list.
		/// </summary>
		public void removeTestItem(LinkedListNode<TestItem> p_Position)
		{
			m_TestList.Remove(p_Position);
		}
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public Boolean moveUpTestItem(TestItem p_TestItem)
        {
			LinkedListNode<TestItem> node = null;
			Boolean moved;
			LinkedListNode<TestItem> node2 = null;

            node = m_TestList.Find(p_TestItem);
            if (node == null || node.Value == null) {
				moved = false;          // can't find the specify TestItem
            }
            else if (node.Previous == null) {
				moved = false;          // this TestItem has been place on the first place
            }
            else {
                node2 = node.Previous;
                // The value is removed and re-added before the old previous node, which puts it in
                // a new node, so node references held by a caller go stale.
                m_TestList.Remove(node.Value);
                m_TestList.AddBefore(node2, node.Value);
				moved = true;
            }
            return moved;
        }
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public Boolean moveDownTestItem(TestItem p_TestItem)
        {
			LinkedListNode<TestItem> node = null;
			Boolean moved;
			LinkedListNode<TestItem> node2 = null;
            node = m_TestList.Find(p_TestItem);

            if (node == null || node.Value == null) {
				moved = false;        // can't find the specify TestItem
            }
            else if (node.Next == null) {
				moved = false;        // this TestItem has been place on the last place
            }
            else {
                node2 = node.Next;
                m_TestList.Remove(node.Value);
                // Adding after the old next node is the reverse of moveUpTestItem; Positions are
                // not renumbered by either.
                m_TestList.AddAfter(node2, node.Value);
				moved = true;
            }
            return moved;
        }

		/// <summary>
		/// Empties the list; event subscriptions made when the items were added stay on those item
		/// objects.
		/// </summary>
		public void clearTestList()
		{
            if ((this.getItemCount() > 0)) {
                this.m_TestList.Clear();
            }
		}

		/// <summary>
		/// Returns a new list holding the same item objects, so adding to or removing from it
		/// leaves m_TestList alone, but changes to an item are seen by both.
		/// </summary>
		public LinkedList<TestItem> getTestList()
		{
			LinkedList<TestItem> l_TestList = new LinkedList<TestItem>();
			TestItem l_TestItem;
			LinkedList<TestItem>.Enumerator itemEnum = m_TestList.GetEnumerator();
            while (itemEnum.MoveNext()) {
                l_TestItem = itemEnum.Current;
                l_TestList.AddLast(l_TestItem);
            }
            return l_TestList;
        }
		/// <summary>
		/// Takes the caller's list object itself; its items get no device, handle or event wiring
		/// from this method, and Positions are not renumbered.
		/// </summary>
		public void setTestList(LinkedList<TestItem> p_TestList)
        {
			m_TestList = p_TestList;
        }
		/// <summary>
		/// Linear search by Position that returns the first match; it never returns null.
		/// </summary>
		public TestItem getTestItem(Int32 p_Position)
		{
			TestItem cur_TestItem;
			if (m_TestList.Count > 0) {
				LinkedList<TestItem>.Enumerator itemEnum = m_TestList.GetEnumerator();
				while( itemEnum.MoveNext())
				{
					cur_TestItem = itemEnum.Current;
					if (cur_TestItem.Position == p_Position) {
						return cur_TestItem;
					}
				}
			}
			// When no item matches, or the list is empty, a new TestItem built with 0 is returned,
			// and the insert methods then fail to find it in the list and return without
			// inserting.
			return new TestItem(0);
        }
		/// <summary>
		/// Builds one item from utool parameters and appends it: Mode 0 makes a ProgFlash, 2 a
		/// TouchPanel, 3 a SetupConfig, and any other mode a DrawBar. FileName carries a path or a
		/// parameter string depending on the mode.
		/// </summary>
		public void addUtoolItem(Int32 Mode, Int32 SubType, String FileName, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] Boolean keepList)
		{
			TouchPanel l_TouchPanel;
			Int32 l_Limit;
			String l_TestName;
			Int32 SubSubType;
			String[] NoiseTestParameterArray;
			String[] ShowRawParameterArray;
			ProgFlash l_ProgFlash;
			l_TouchPanel = null;
			ShowRawParameterArray = null;
			NoiseTestParameterArray = null;
			SetupConfig l_SetupConfig;
			Int32 NoiseTest_FrameCount;
			Int32 NoiseTest_ScanCount;
			DrawBar l_DrawBar;
            // Without keepList the list is cleared first, so the new item is the only one.
            if (!keepList) {
                clearTestList();
            }
			if(Mode == 0) // For Flash only
            {
				// The original SubType is kept as SubSubType for choosing limits, while SubType is
				// cut to 0 or 1: SubType 12 gives "Compare Firmware", SubType 1, low 0 and high 1.
				SubSubType = SubType;
                if (SubType < 10) {
                    l_TestName = "Program Firmware";
                    SubType = 0;
                }
                else {
                    l_TestName = "Compare Firmware";
                    SubType = 1;
                }
				l_ProgFlash = new ProgFlash(Convert.ToUInt32(SubType), 0, l_TestName, m_SelsatiaDevice);
                l_ProgFlash.EventMonitorReset += CatchMonitorReset;
				l_ProgFlash.setEnConsole(false);
                l_ProgFlash.setEnLog(false);
                // Limits follow SubSubType modulo 10 for 0, 1 and 2; any other value such as 5 or
                // 13 sets both limits to 1.
                if (SubSubType == 0 || SubSubType == 10) {
                    l_ProgFlash.setLowLimit(0);
                    l_ProgFlash.setHighLimit(0);
                }
                else if (SubSubType == 1 || SubSubType == 11) {
                    l_ProgFlash.setLowLimit(1);
                    l_ProgFlash.setHighLimit(0);
                }
                else if (SubSubType == 2 || SubSubType == 12) {
                    l_ProgFlash.setLowLimit(0);
                    l_ProgFlash.setHighLimit(1);
                }
                else {
                    l_ProgFlash.setLowLimit(1);
                    l_ProgFlash.setHighLimit(1);
                }
                l_ProgFlash.setStrValue(FileName);
                m_TestList.AddLast(l_ProgFlash);
			}
			else if(Mode == 2)
			{
				// Sub types 0 to 3 have their own names and every other value, including 4 and 5,
				// is named "Show Ref Image".
				if (SubType == 0) {
					l_TestName = "Calibration";
				}
				else if (SubType == 1) {
					l_TestName = "Show Touch Data";
				}
				else if (SubType == 2) {
					l_TestName = "Get X/Y Value";
				}
                else if (SubType == 3) {
                    l_TestName = "Show Gaussian";
                }
                else {
                    l_TestName = "Show Ref Image";
                }
				// The TouchPanel gets the window handle and starts with logging and console off
				// and both limits 0; the sub types below change these.
				l_TouchPanel = new TouchPanel((UInt32)SubType, 0, l_TestName, m_SelsatiaDevice, m_WindowHandle);
				l_TouchPanel.setEnConsole(false);
				l_TouchPanel.setLowLimit(0);
				l_TouchPanel.setHighLimit(0);
				l_TouchPanel.setEnLog(false);
				if (SubType == 0) {
					// For calibration FileName is a fixed pair of a low limit and a log flag; a
					// string that is none of the four keeps logging off and low limit 0.
					if (FileName == "1,True") {
						l_TouchPanel.setEnLog(true);
						l_TouchPanel.setLowLimit(1);
					}
					else if (FileName == "1,False") {
						l_TouchPanel.setEnLog(false);
						l_TouchPanel.setLowLimit(1);
					}
					else if (FileName == "0,True") {
						l_TouchPanel.setEnLog(true);
						l_TouchPanel.setLowLimit(0);
					}
					else if (FileName == "0,False") {
						l_TouchPanel.setEnLog(false);
						l_TouchPanel.setLowLimit(0);
					}
					l_TouchPanel.setStrValue("");
				}
                else if (SubType == 3) 
                {                
                    l_TouchPanel.setEnLog(true);
                    // Comma-separated parameters: log flag, low limit, high limit, frame count and
                    // scan count. An empty log field turns logging off and sets the defaults 9, 2
                    // and "10,100".
                    NoiseTestParameterArray = FileName.Split(',');

                    if (NoiseTestParameterArray.Length > 0 && NoiseTestParameterArray[0].Length > 0)
                    {
                        if (NoiseTestParameterArray[0] == "True")
                        {
                            l_TouchPanel.setEnLog(true);
                        }
                        else
                        {
                            l_TouchPanel.setEnLog(false);
                        }
                    }
                    else
                    {
                        l_TouchPanel.setEnLog(false);
                        l_TouchPanel.setLowLimit(9);
                        l_TouchPanel.setHighLimit(2);
                        l_TouchPanel.setStrValue("10,100");
                    }

                    if (NoiseTestParameterArray.Length > 1 && NoiseTestParameterArray[1].Length > 0)
                    {
                        // Low limit must be 1 to 15, else 9 is used; a negative or non-numeric
                        // field makes Convert.ToUInt32 throw before the check.
                        l_Limit = (Int32)Convert.ToUInt32(NoiseTestParameterArray[1]);
                        if (l_Limit < 1 || l_Limit > 15)
                        {
                            l_Limit = 9;
                        }
                        l_TouchPanel.setLowLimit(l_Limit);
                    }
                    else
                    {
                        l_TouchPanel.setLowLimit(9);
                        l_TouchPanel.setHighLimit(2);
                        l_TouchPanel.setStrValue("10,100");
                    }

                    if (NoiseTestParameterArray.Length > 2 && NoiseTestParameterArray[2].Length > 0)
                    {
                        // High limit must be 0 to 2, else 0 is used, while a missing field gives
                        // 2.
                        l_Limit = (Int32)Convert.ToUInt32(NoiseTestParameterArray[2]);
                        if (l_Limit < 0 || l_Limit > 2)
                        {
                            l_Limit = 0;
                        }
                        l_TouchPanel.setHighLimit(l_Limit);
                    }
                    else
                    {
                        l_TouchPanel.setHighLimit(2);
                        l_TouchPanel.setStrValue("10,100");
                    }

                    // Frame count defaults to 10 with a floor of 3, scan count to 100 with a floor
                    // of 10. "True,20,1,2,5" gives logging on, low 9, high 1 and string "3,10".
                    NoiseTest_FrameCount = 10;
                    NoiseTest_ScanCount = 100;
                    if (NoiseTestParameterArray.Length > 3 && NoiseTestParameterArray[3].Length > 0)
                    {
                        NoiseTest_FrameCount = (Int32)Convert.ToUInt32(NoiseTestParameterArray[3]);
                        if (NoiseTest_FrameCount < 3)
                        {
                            NoiseTest_FrameCount = 3;
                        }
                    }

                    if (NoiseTestParameterArray.Length > 4 && NoiseTestParameterArray[4].Length > 0)
                    {
                        NoiseTest_ScanCount = (Int32)Convert.ToUInt32(NoiseTestParameterArray[4]);
                        if (NoiseTest_ScanCount < 10)
                        {
                            NoiseTest_ScanCount = 10;
                        }
                    }
                    // l_TestName is reused here only to build the string value; the item's name
                    // was already passed to the constructor.
                    l_TestName = NoiseTest_FrameCount + "," + NoiseTest_ScanCount;
                    l_TouchPanel.setStrValue(l_TestName);
                }
                else if (SubType == 5)
                {
                    l_TouchPanel.setEnLog(true);
                    // Same five-field layout as the noise case, with low limit defaults and
                    // fallback of 3 and a high limit default of 2.
                    ShowRawParameterArray = FileName.Split(',');

                    if (ShowRawParameterArray.Length > 0 && ShowRawParameterArray[0].Length > 0)
                    {
                        if (ShowRawParameterArray[0] == "True")
                        {
                            l_TouchPanel.setEnLog(true);
                        }
                        else
                        {
                            l_TouchPanel.setEnLog(false);
                        }
                    }
                    else
                    {
                        l_TouchPanel.setEnLog(false);
                        l_TouchPanel.setLowLimit(3);
                        l_TouchPanel.setHighLimit(2);
                        l_TouchPanel.setStrValue("50000,30000");
                    }

                    if (ShowRawParameterArray.Length > 1 && ShowRawParameterArray[1].Length > 0)
                    {
                        l_Limit = (Int32)Convert.ToUInt32(ShowRawParameterArray[1]);
                        if (l_Limit < 1 || l_Limit > 15)
                        {
                            l_Limit = 3;
                        }
                        l_TouchPanel.setLowLimit(l_Limit);
                    }
                    else
                    {
                        l_TouchPanel.setLowLimit(3);
                        l_TouchPanel.setHighLimit(2);
                        l_TouchPanel.setStrValue("50000,30000");
                    }

                    if (ShowRawParameterArray.Length > 2 && ShowRawParameterArray[2].Length > 0)
                    {
                        l_Limit = (Int32)Convert.ToUInt32(ShowRawParameterArray[2]);
                        if (l_Limit < 0 || l_Limit > 2)
                        {
                            l_Limit = 0;
                        }
                        l_TouchPanel.setHighLimit(l_Limit);
                    }
                    else
                    {
                        l_TouchPanel.setHighLimit(2);
                        l_TouchPanel.setStrValue("50000,30000");
                    }

                    // Both counts default to 50000 and 30000 and are raised to at least 10000, so
                    // "False,4,1,5000,20000" gives low 4, high 1 and "10000,20000".
                    NoiseTest_FrameCount = 50000;
                    NoiseTest_ScanCount = 30000;
                    if (ShowRawParameterArray.Length > 3 && ShowRawParameterArray[3].Length > 0)
                    {
                        NoiseTest_FrameCount = (Int32)Convert.ToUInt32(ShowRawParameterArray[3]);
                        if (NoiseTest_FrameCount < 10000)
                        {
                            NoiseTest_FrameCount = 10000;
                        }
                    }

                    if (ShowRawParameterArray.Length > 4 && ShowRawParameterArray[4].Length > 0)
                    {
                        NoiseTest_ScanCount = (Int32)Convert.ToUInt32(ShowRawParameterArray[4]);
                        if (NoiseTest_ScanCount < 10000)
                        {
                            NoiseTest_ScanCount = 10000;
                        }
                    }
                    l_TestName = NoiseTest_FrameCount + "," + NoiseTest_ScanCount;
                    l_TouchPanel.setStrValue(l_TestName);
                }
                else {
                    // Other sub types carry no parameters, so the string value is emptied.
                    l_TouchPanel.setStrValue("");
                }
                this.m_TestList.AddLast(l_TouchPanel);
			}
			else if(Mode == 3)
			{
                // Same cut as Mode 0, SubType below 10 programs and 10 or more compares, except
                // that any SubSubType above 30 switches to "Program Flash New (XML)" with SubType
                // 3.
                SubSubType = SubType;
                if (SubType < 10) {
                    l_TestName = "Program Flash (XML)";
                    SubType = 0;
                }
                else {
                    l_TestName = "Compare Flash (XML)";
                    SubType = 1;
                }

                if (SubSubType > 30)
				{
					l_TestName = "Program Flash New (XML)";
					SubType = 3;
				}
				l_SetupConfig = new SetupConfig(Convert.ToUInt32(SubType), 0, 
				l_TestName, m_SelsatiaDevice);
                l_SetupConfig.EventMonitorReset += CatchMonitorReset;
				(l_SetupConfig.m_MainFormHandle) = m_MainFormHandle;

				l_SetupConfig.setEnConsole(false);
				l_SetupConfig.setEnLog(false);
                // Low limit is 0 for SubSubType 0, 10, 20 and 30, 1 for 1, 11, 21 and 31, and 2
                // for anything else: 22 gives 2, and 35 gives SubType 3 with low 2.
                switch (SubSubType)
				{
						case 0:
						case 10:
						case 20:
						case 30:
							l_SetupConfig.setLowLimit(0);
							break;
						case 1:
						case 11:
						case 21:
						case 31:
							l_SetupConfig.setLowLimit(1);
							break;
						default:
							l_SetupConfig.setLowLimit(2);
							break;
				}
                l_SetupConfig.setHighLimit(0);

				// Only 20 and 21 set the high limit to 1; every other value leaves it 0.
				if (SubSubType == 20 || SubSubType == 21)
				{
					l_SetupConfig.setHighLimit(1);
				}
                
                l_SetupConfig.setStrValue(FileName);
                m_TestList.AddLast(l_SetupConfig);
			}
			else
			{
				// DrawBar gets fixed limits of low 10 and high 300 and takes FileName as its
				// string value; it gets no window handle here.
				l_TestName = "Draw Test";
				l_DrawBar = new DrawBar(0, 0, l_TestName, m_SelsatiaDevice);
				l_DrawBar.setEnConsole(false);
				l_DrawBar.setEnLog(false);
				l_DrawBar.setHighLimit(300);
				l_DrawBar.setLowLimit(10);
				l_DrawBar.setStrValue(FileName);
                m_TestList.AddLast(l_DrawBar);
			}

			// Set even when keepList appends to an earlier list, which switches WorkerThread to
			// the short result output.
			m_IsUtoolMode = true;
		}

        /// <summary>
        /// Writes a TestProgram element with a name attribute and one TestItem child per item in
        /// list order; the caller owns the stream, which is not closed here.
        /// </summary>
        public void saveProgram(FileStream p_File)
		{
			XmlElement l_XmlElement;
			TestItem l_TestItem;
			XmlDocument l_Document = null;
			XmlElement root = null;
			String[] l_Types;
			XmlTextWriter xmlWriter;
			char[] l_charArray;
			String l_TestItemType;
			XmlElement l_Title = null;
			l_TestItem = null;
			l_XmlElement = null;
			l_TestItemType = null;
			l_Types = null;
			xmlWriter = null;
			l_Document = new XmlDocument();
			// The program name is set as an attribute value, so a quote or '<' in it is escaped.
			l_Document.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + "<TestProgram></TestProgram>");
			root = l_Document.DocumentElement;
			root.SetAttribute("name", getProgramName());

            l_Title = l_Document.CreateElement("Title");

			Boolean enConsoleValue;
			Double limitValue;
			UInt32 subTypeValue;
			Boolean enLogValue;
			LinkedList<TestItem>.Enumerator itemEnum = m_TestList.GetEnumerator();
            while (itemEnum.MoveNext()) {
                l_TestItem = itemEnum.Current;
                l_XmlElement = l_Document.CreateElement("TestItem");
                root = l_Document.DocumentElement;
                root.AppendChild(l_XmlElement);
                root = l_Document.DocumentElement;

                // The full type name is split on dots and element 2 is used, so a name with three
                // parts such as testprogram.testitem.DrawBar gives "DrawBar"; a name with fewer
                // parts throws IndexOutOfRangeException.
                l_TestItemType = l_TestItem.GetType().ToString();
                // Hardcoded l_Types for OpenShort, NoiseTest
                l_charArray = new char[] { '.' };
                l_Types = l_TestItemType.Split(l_charArray);
                // For these three types the stored type string comes from the item's
                // getXmlTestType.
                if (l_Types[2] == "OpenShort" || l_Types[2] == "NoiseTest" || l_Types[2] == "ShortCheck") {
                    l_Types[2] = l_TestItem.getXmlTestType();
                }

                l_XmlElement = l_Document.CreateElement("TestType");
                l_XmlElement.InnerText = l_Types[2];
                // LastChild is the TestItem element appended at the top of this pass, so every
                // field lands in the current item.
                root.LastChild.AppendChild(l_XmlElement);

                l_XmlElement = l_Document.CreateElement("TestName");
                l_XmlElement.InnerText = l_TestItem.getTestName();
                root.LastChild.AppendChild(l_XmlElement);

                l_XmlElement = l_Document.CreateElement("EnableConsole");
				enConsoleValue = l_TestItem.enConsole;
				// Boolean.ToString writes "True" or "False".
				l_XmlElement.InnerText = enConsoleValue.ToString();
                root.LastChild.AppendChild(l_XmlElement);

                l_XmlElement = l_Document.CreateElement("EnableLog");
				enLogValue = l_TestItem.enLog;
				l_XmlElement.InnerText = enLogValue.ToString();
                root.LastChild.AppendChild(l_XmlElement);

                // SubType, LowLimit, HighLimit and StrValue are written only for these exact class
                // names; an item of any other class gets just the first four fields.
                if (String.Compare(l_TestItem.GetType().Name, "ConnectDevice") == 0 || String.Compare(l_TestItem.GetType().Name, "DeviceInfo") == 0 || String.Compare(l_TestItem.GetType().Name, "OpenShort") == 0 || String.Compare(l_TestItem.GetType().Name, "OpenShort_Adv") == 0 || String.Compare(l_TestItem.GetType().Name, "OpenShort_Cell") == 0 || String.Compare(l_TestItem.GetType().Name, "NoiseTest") == 0 || String.Compare(l_TestItem.GetType().Name, "NoiseTest_Adv") == 0 || String.Compare(l_TestItem.GetType().Name, "ProgFlash") == 0 || String.Compare(l_TestItem.GetType().Name, "SetupConfig") == 0 || String.Compare(l_TestItem.GetType().Name, "DrawBar") == 0 || String.Compare(l_TestItem.GetType().Name, "SetupPIDVID") == 0 || String.Compare(l_TestItem.GetType().Name, "TouchPanel") == 0 || String.Compare(l_TestItem.GetType().Name, "PanelShift") == 0 || String.Compare(l_TestItem.GetType().Name, "ShortCheck") == 0) {
                    l_XmlElement = l_Document.CreateElement("SubType");
					subTypeValue = l_TestItem.SubType;
					l_XmlElement.InnerText = subTypeValue.ToString();
                    root.LastChild.AppendChild(l_XmlElement);

                    l_XmlElement = l_Document.CreateElement("LowLimit");
					limitValue = l_TestItem.LowLimit;
					// Double.ToString uses the current culture, so the decimal separator of a
					// fractional limit depends on machine settings.
					l_XmlElement.InnerText = limitValue.ToString();
                    root.LastChild.AppendChild(l_XmlElement);

                    l_XmlElement = l_Document.CreateElement("HighLimit");
					limitValue = l_TestItem.HighLimit;
					l_XmlElement.InnerText = limitValue.ToString();
                    root.LastChild.AppendChild(l_XmlElement);

                    l_XmlElement = l_Document.CreateElement("StrValue");
                    l_XmlElement.InnerText = l_TestItem.StrValue;
                    root.LastChild.AppendChild(l_XmlElement);


                }

            }
            // With a null encoding XmlTextWriter writes UTF-8; Indented puts each element on its
            // own line.
            xmlWriter = new XmlTextWriter(p_File, null);
            xmlWriter.Formatting = System.Xml.Formatting.Indented;
            l_Document.Save( xmlWriter);
        }
        #endregion
        #region "General Properties Methods"
        /// <summary>
        /// Reads and writes the same field the insert methods copy into new items.
        /// </summary>
        public SelsatiaDevice SelsatiaDevice
        {
            get { return m_SelsatiaDevice; }
            set { m_SelsatiaDevice = value; }
        }
        public ProgressBar progressBar
        {
            get { return m_progressBar; }
            set { m_progressBar = value; }
        }
        public RichTextBox richTextBox
        {
            get { return m_richTextBox; }
            set { m_richTextBox = value; }
        }
        public Button startAlgo
        {
            get { return m_startAlgo; }
            set { m_startAlgo = value; }
        }
        /// <summary>
        /// These setters let a caller change the counters that StartLot zeroes and WorkerThread
        /// increments.
        /// </summary>
        public UInt16 Tested
        {
            get { return m_Tested; }
            set { m_Tested = value; }
        }
        public UInt16 Passed
        {
            get { return m_Passed; }
            set { m_Passed = value; }
        }
        public UInt16 Failed
        {
            get { return m_Failed; }
            set { m_Failed = value; }
        }
        public IntPtr WindowHandle
        {
            get { return m_WindowHandle; }
            set { m_WindowHandle = value; }
        }

		/// <summary>
		/// Measures noise and open/short reference values with two temporary items, writes them to
		/// the golden file, and returns true with StatePass when the file was written.
		/// </summary>
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public Boolean SaveGoldenFile()
		{
			Int32 j;
			Int32 k;
			String my_string;
			Int32 i;
			String value_string;
			StreamWriter wFile;
			OpenShort l_OpenShort;
			NoiseTest l_NoiseTest;
			l_OpenShort = null;
			Boolean result;
			String my_open_string;
			StreamWriter wOpenFile;
			String golden_folder_and_file_name = null;
			UInt16 golden_value;
			wOpenFile = null;
			wFile = null;
			my_string = null;
			my_open_string = null;
			value_string = null;
			result = false;
            // The state is set to running first; the early false returns below leave it at that
            // value.
            m_ProgramState = tPState.StateRunning;
            if ((this.m_Console.Length > 0)) {
                m_Console = "";
            }
            // Temporary items used only here and disposed on every return path; they are not added
            // to the list.
            l_NoiseTest = new NoiseTest(0, 0, "", m_SelsatiaDevice);
            l_OpenShort = new OpenShort(0, 1, "", m_SelsatiaDevice);
			// A CheckModel result above 0 ends the method with false before any measurement.
			if (l_NoiseTest.CheckModel() > 0) {
				l_NoiseTest.Dispose();
				l_OpenShort.Dispose();
				return false;
			}
			// The noise measurement runs first and the open/short one only if it succeeded; each
			// adds its console text only on success.
			result = l_NoiseTest.NoiseGolden();
			if (result != true) {
				if ((l_NoiseTest != null)) {
					 l_NoiseTest.Dispose();
				}
				if ((l_OpenShort != null)) {
					 l_OpenShort.Dispose();
				}
				return false;
			}
			m_Console += l_NoiseTest.getConsole();
			result = l_OpenShort.OpenShortGolden();
			if (result != true) {
				if ((l_NoiseTest != null)) {
					 l_NoiseTest.Dispose();
				}
				if ((l_OpenShort != null)) {
					 l_OpenShort.Dispose();
				}
				return false;
			}
			m_Console += l_OpenShort.getConsole();
			golden_folder_and_file_name = Module1.AppendCurrentPath(OpenShort.GOLDEN_FILE);
			// Creating and disposing a text writer creates the file or empties an existing one
			// before the real writer opens it.
			wOpenFile = File.CreateText(golden_folder_and_file_name);
			if ((wOpenFile != null)) {
				 wOpenFile.Dispose();
			}
			// This StreamWriter form overwrites rather than appends, so the file holds only this
			// run's values.
			wFile = new StreamWriter(golden_folder_and_file_name);
			Int32 csCount = 127;
			Int32 cdCount = 79;
			if (wFile != null) {
				my_string = "[OPEN_SHORT]";
				wFile.WriteLine(my_string);
				// Pass 0 writes the average lines and pass 1 the standard deviation lines, each a
				// CS line followed by a CD line.
				for (i = 0; i < 2; i++) {
					if (i == 0) {
						my_string = "CS_AVG=";
						my_open_string = "CD_AVG=";
					}
					else {
						my_string = "CS_STD=";
						my_open_string = "CD_STD=";
					}
					for (j = 0; j < csCount; j++) {
						golden_value = l_OpenShort.get_CS_Golden(i, j);
						value_string = golden_value.ToString("d");
						// A comma follows every value but the last, so three values 4, 5, 6 would
						// give "4,5,6".
						if (j < csCount - 1) {
							value_string += ",";
						}
						my_string += value_string;
					}
					wFile.WriteLine(my_string);
					for (j = 0; j < cdCount; j++) {
						golden_value = l_OpenShort.get_CD_Golden(i, j);
						value_string = golden_value.ToString("d");
						if (j < cdCount - 1) {
							value_string += ",";
						}
						my_open_string += value_string;
					}
					wFile.WriteLine(my_open_string);
				}
				my_string = "[NOISE]";
				wFile.WriteLine(my_string);
				// The noise section has a CS_MIN line and a CS_MAX line from the noise item's
				// table 0 and 1.
				for (i = 0; i < 2; i++) {
					if (i == 0) {
						my_string = "CS_MIN=";
					}
					else {
						my_string = "CS_MAX=";
					}
					for (j = 0; j < csCount; j++) {
						golden_value = l_NoiseTest.get_CS_Golden(i, j);
						value_string = golden_value.ToString("d");
						if (j < csCount - 1) {
							value_string += ",";
						}
						my_string += value_string;
					}
					wFile.WriteLine(my_string);
				}
				// Table 0 gives the RAW_AVG section and table 1 RAW_STD; in each, one line per CD
				// index from CD_0 to CD_78.
				for (j = 0; j < 2; j++) {
					if (j == 0) {
						my_string = "[RAW_AVG]";
					}
					else {
						my_string = "[RAW_STD]";
					}
					wFile.WriteLine(my_string);
					for (i = 0; i < cdCount; i++) {
						my_string = "CD_" + i.ToString("d") + "=";
						for (k = 0; k < csCount; k++) {
							// The getter takes the table, the CS index and the CD index, in that
							// order.
							golden_value = l_OpenShort.get_Raw_Golden(j, k, i);
							value_string = golden_value.ToString("d");
							if (k < csCount - 1) {
								value_string += ",";
							}
							my_string += value_string;
						}
						wFile.WriteLine(my_string);
					}
				}
				// Closing flushes the buffered text to disk before the result is reported as a
				// pass.
				wFile.Close();
                result = true;
                m_ProgramState = tPState.StatePass;
                m_Console += ">> PASS <<";
			}
			else {
                result = false;
                m_ProgramState = tPState.StateFail;
                m_Console += ">> FAIL <<";
            }
			// Both temporary items are disposed on the success path as well.
			if ((l_OpenShort != null)) {
				 l_OpenShort.Dispose();
			}
			if ((l_NoiseTest != null)) {
				 l_NoiseTest.Dispose();
			}
			return result;
        }
        #endregion
        #region "Thread Methods"
        /// <summary>
        /// Body of the thread started by Execute: runs every item in list order, records each
        /// result, and ends with a PASS or FAIL line in the console, text box and datalog.
        /// </summary>
        private void WorkerThread()
        {
			Boolean RunBatchFile;
			Boolean BatchFile_NoStop;
			Boolean abortFlag;
			Boolean allPass;
			Boolean BatchFile_Prt;
			String stateStr;
			String detail_info;
			String err_value;
			String err_msg;
			String fail_info = null;
			String timenow;
			TestItem l_TestItem;
			String my_string;
			abortFlag = false;
			l_TestItem = null;
			my_string = null;
			timenow = null;
			err_msg = null;
			err_value = null;
			stateStr = null;
			// Batch flags are copied once, so the run uses the values Execute set before starting.
			RunBatchFile = m_RunBatchFile;
			BatchFile_NoStop = this.m_RunBatch_NoStop;
			abortFlag = false;
			allPass = true;
			// Records whether anything reached the datalog during this run; the closing result
			// line is written only if it did.
			BatchFile_Prt = false;
			// Reset sets the state back to StateStopped and calls Reset on every item, so the
			// state is set to running after it. The Tested counter is increased only after the
			// reset.
			this.Reset();
			this.m_ProgramState = tPState.StateRunning;
            // The cast keeps the counter in UInt16, so in the default unchecked context it wraps
            // from 65535 to 0; the same holds for the pass and fail counters.
            m_Tested = (ushort)(m_Tested + 1);
			this.m_Console = "";
			// The rich text box is written on the UI thread that owns the control.
			Module1.SetBoxText(m_richTextBox, "");
            // In batch mode a start marker goes to the datalog, which is opened and closed around
            // each write; if m_Datalog is null or Open fails nothing is logged.
            if ((RunBatchFile == true)) {
				if ((this.m_Datalog != null)) {
					if (this.m_Datalog.Open()) {
                        BatchFile_Prt = true; 
						this.m_Datalog.Write("##Batch File Start##");
						m_Datalog.Close();
					}
				}
            }
            UInt32 errorCode;
            LinkedList<TestItem>.Enumerator itemEnum = this.m_TestList.GetEnumerator();
            while (itemEnum.MoveNext()) {
                l_TestItem = itemEnum.Current;
                // m_SelsatiaDevice must be set before a run, as the device is woken before every
                // item.
                this.m_SelsatiaDevice.m_HidTouch.WakeUp_Device();
                // VID is passed before PID, the order GetVidPid takes them in here.
                l_TestItem.GetVidPid(m_DefinedVID, m_DefinedPID);
                l_TestItem.Execute();
                timenow = Module1.GetTimeNow(true, 1);
                // Any state other than TestPass counts as a failure and clears allPass for the
                // rest of the run.
                if (l_TestItem.getState() != t_TState.TestPass) {
					allPass = false;
                    stateStr = "FAIL";
					errorCode = l_TestItem.Errorcode;
					// D4 pads the code to four digits, so error 7 becomes "0007"; fail_info keeps
					// only the latest failure.
					err_value = errorCode.ToString("D4");
					err_msg = l_TestItem.ErrorMsg;
					fail_info = err_value + ", " + err_msg;
                    m_Failed = (ushort)(m_Failed + 1);
                    // Without the no-stop option the first failure ends the loop, after that
                    // item's log and console output.
                    if (BatchFile_NoStop == false) {
						abortFlag = true;
                    }
                }
                else {
                    stateStr = "PASS";
                    err_value = "0000"; err_msg = "(null)";
                    m_Passed = (ushort)(m_Passed + 1);
                }
                // Example line: ">>TYPE, NAME, FAIL, 0007, message, time", with the parts taken
                // from the item and the stamp from Module1.GetTimeNow.
                detail_info = ">>" + l_TestItem.XML_TestType + ", " + l_TestItem.XML_TestName + ", " + stateStr + ", " + err_value + ", " + err_msg + ", " + timenow;
                // Only items with logging on reach the datalog, each entry being the item's log
                // content followed by the detail line.
                if (l_TestItem.enLog) {
                    if ((m_Datalog != null)) {
						if (m_Datalog.Open()) {
							BatchFile_Prt = true;
							m_Datalog.Write(l_TestItem.getLogContent() + detail_info);
							m_Datalog.Close();
						}
                    }
                }
                if (l_TestItem.enConsole) {
					m_Console += l_TestItem.getConsole();
					m_Console += detail_info;
					m_Console += System.Environment.NewLine;
				}
                // The program state follows the latest item; states not listed leave it as it was,
                // and the result after the loop replaces it.
                switch (l_TestItem.getState()) {
                    case t_TState.TestInitial:
                        this.m_ProgramState = tPState.StateStopped;
                        break;
					case t_TState.TestPass:
						this.m_ProgramState = tPState.StatePass;
						break;
					case t_TState.TestFail:
						this.m_ProgramState = tPState.StateFail;
						break;
					case t_TState.TestIdle:
						this.m_ProgramState = tPState.StateIdle;
						break;
                }
                // The text box is refreshed with the whole console after each item that has
                // console output on.
                if (l_TestItem.enConsole) {
                    Module1.SetBoxText(m_richTextBox, m_Console);
                }
                if (abortFlag == true) {
                    break;
                }
            }

            // The final state depends only on allPass, so a run stopped early after a failure ends
            // as StateFail.
            if (allPass == true) {
				my_string = ">> PASS <<";
				this.m_ProgramState = tPState.StatePass;
			}
			else {
				my_string = ">> FAIL <<";
				this.m_ProgramState = tPState.StateFail;
			}
            // In batch mode the end marker is added to the result line and so also shows in the
            // console.
            if (RunBatchFile == true) {
				my_string += "\r\n##Batch File End##";
            }

			// The result line is logged only if something was logged during the run, so a run with
			// logging off everywhere leaves the datalog alone.
			if ((BatchFile_Prt == true)) {
				if ((m_Datalog != null)) {
					if (m_Datalog.Open()){
						m_Datalog.Write(my_string);
						m_Datalog.Close();
					}
				}
			}
			this.m_Console += System.Environment.NewLine;
			this.m_Console += my_string;
			this.m_Console += System.Environment.NewLine;
			// Normal mode shows the whole console; utool mode shows just ">> PASS <<", or ">> FAIL
			// <<" plus the last failure's code and message, as in ">> FAIL <<, 0007, message".
			if (m_IsUtoolMode == false) {
				Module1.SetBoxText(m_richTextBox, this.m_Console);
			} 
			else {
				if (allPass == true) {
					Module1.SetBoxText(m_richTextBox, my_string);
				}
				else {
					Module1.SetBoxText(m_richTextBox, my_string + ", " + fail_info);
				}
			}
        }
        #endregion

        #region Dispose
		/// <summary>
		/// Standard dispose pattern: the item list is handled only when disposing is true, meaning
		/// when called from Dispose().
		/// </summary>
		protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] Boolean disposing)
		{
			if (disposing) {
						TestProgram_Destroy();
			}
		}
		/// <summary>
		/// Calls Dispose(true) and then tells the garbage collector it need not call a finalizer
		/// for this object.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
    }
}
