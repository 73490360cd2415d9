/*
 * Test step with three variants chosen by subtype. Subtype 0 compares the device's USB VID and PID
 * with values held in the high and low limits. Subtype 1 passes at once. Any other subtype
 * disables flash, soft-resets the device and then waits through a two-phase reboot handshake on
 * the device's RebootDevice flag. Each constructor passes its arguments to the TestItem base and
 * then calls SetupDesc for the names and description. Execute checks the model first, then wraps
 * the chosen variant in start and stop events and records PASS or FAIL with an error code and
 * message.
 */
using System;
using System.Windows.Forms;
using ct_device;
using BriteFen;
using testprogram.testitem;

namespace testprogram.testitem
{
// ====================================================================//    
    public class ConnectDevice :  TestItem
    {
    public DeviceParameters m_DeviceParameters_wnd;

    public ConnectDevice(TestItem p_TestItem)
        : base(p_TestItem)
    {
        // If SetupDesc throws, the half-built item is disposed before the exception is rethrown,
        // so the base still releases what it set up; every constructor here repeats this pattern.
        try
        {
            this.SetupDesc(p_TestItem.SubType);
        }
        catch
        {
            this.Dispose();
            throw;
        }
    }

    public ConnectDevice(uint p_SubType, TestItem p_TestItem)
        : base(p_SubType, p_TestItem)
    {
        try
        {
            this.SetupDesc(p_SubType);
        }
        catch
        {
            this.Dispose();
            throw;
        }
    }

    public ConnectDevice(uint p_SubType, int p_Position, String p_TestName, SelsatiaDevice p_SelsatiaDevice)
        : base(p_SubType, p_Position, p_TestName, p_SelsatiaDevice)
    {
        try
        {
            this.SetupDesc(p_SubType);
        }
        catch
        {
            this.Dispose();
            throw;
        }
    }

    public ConnectDevice(uint p_SubType, int p_Position, String p_TestName)
        : base(p_SubType, p_Position, p_TestName)
    {
        try
        {
            this.SetupDesc(p_SubType);
        }
        catch
        {
            this.Dispose();
            throw;
        }
    }

    public ConnectDevice(uint p_SubType, int p_Position)
        : base(p_SubType, p_Position)
        {
            try
            {
                this.SetupDesc(p_SubType);
            }
            catch
            {
                this.Dispose();
                throw;
            }
        }

        public ConnectDevice(uint p_SubType)
        : base(p_SubType)
        {
            try
            {
                this.SetupDesc(p_SubType);
            }
            catch
            {
                this.Dispose();
                throw;
            }
        }


    public void SetupDesc(uint p_SubType)
        {
        Module1.ConsoleShow("ConnectDevice::SetupDesc()");

        // == General ==
        this.m_XML_TestType = "ConnectDevice";
        // The names are chosen from the m_SubType field: 0 gives Connect, 1 gives Customer
        // PID/VID, and any other value gives Reset Device.
        if (this.m_SubType == 0)
            {
            this.m_XML_TestName = "Connect";
            this.m_Description = "Connect is intended to specify the USB PID and VID of the connected device."; 
            this.m_Type = "ConnectDevice\t: Connect"; 
            }
        else if (this.m_SubType == 1)
            {
            this.m_XML_TestName = "Customer PID/VID";
            this.m_Description = "Connect is needed to specify the customer PID and VID before test program start."; 
            this.m_Type = "ConnectDevice\t: Customer PID/VID"; 
            }
		else
		    {
		    this.m_XML_TestName = "Reset Device";
		    this.m_Description = "Reset Device is intended to send reboot command to device"; 
		    this.m_Type = "ConnectDevice\t: Reset Device"; 
		    }

        this.m_SubType = p_SubType;
        this.m_enConsole = true;
        this.m_enLog = true;

        // These are default limits. In subtype 0, Execute reads the high limit as the expected VID
        // and the low limit as the expected PID.
        this.m_HighLimit = 1;
        this.m_LowLimit = 0;

        }//SetupDesc

    public override void Execute()
        {
        String       desc_string = null;
        String       pid_string = null;
        String       vid_string  = null;
        ushort       pid_chk     = 0;
        ushort       vid_chk     = 0;
        ushort       pid     = 0;
        ushort       vid     = 0;
        int          cnt = 0;
        int          ii = 0;
    
        Module1.ConsoleShow("ConnectDevice::Execute()");

        this.ResetProgress(1, 14);
        this.m_ErrorCode = 0;
        this.m_ErrorMsg  = "";
        this.SetProgress( 1, 100);
        // Any positive CheckModel result is reported as error 1001. The method then fills the
        // progress and returns before the start event, so no stop event is raised and m_TestState
        // is left unchanged.
        if ((this.CheckModel() > 0)) ii = 1;


        // == check model connect ==
        switch (ii)
            {
            case 0:
                break;

            case 1:
                {
                this.m_ErrorCode = 1001;
                this.m_ErrorMsg  = "Open Device Error";
                break;
                }

            default:
                {
                this.m_ErrorCode = 1008;
                this.m_ErrorMsg  = "Not support this model";
                break;
                }
            }


        if (this.m_ErrorCode > 0)
            {
            this.FullProgress();
            return;
            }



       
        this.raise_EventStartRun(this, System.EventArgs.Empty);

        // 100 marks success. Each failure in the reset path replaces it with 999, and the PASS or
        // FAIL there is decided only from this value.
        this.m_Result     = 100;

        // Each limit is cut to its low 16 bits, so a high limit of 0x12345 expects a VID of
        // 0x2345.
        if ((this.m_SubType == 0))
            {
            // == PID/VID ==
            vid_chk = (ushort)(((uint)(this.m_HighLimit)) & 0xffff);
            pid_chk = (ushort)(((uint)(this.m_LowLimit)) & 0xffff);
            vid            = (ushort)(this.m_SelsatiaDevice.m_Parameters.getMyUsbVid());
            pid            = (ushort)(this.m_SelsatiaDevice.m_Parameters.getMyUsbPid());
        
            // The value read from the device comes first and the expected value is in brackets,
            // both as four hex digits, for example PID(H)=00AB (00AB).
            pid_string = "PID(H)=" + pid.ToString("X04") + " (" + pid_chk.ToString("X04") + ")";
		    vid_string = "VID(H)=" + vid.ToString("X04") + " (" + vid_chk.ToString("X04") + ")";
		    desc_string = (pid_string + Environment.NewLine) + vid_string;
            this.m_LogContent = (this.m_LogContent + (desc_string + Environment.NewLine));
            this.m_Console = (this.m_Console + (desc_string + Environment.NewLine));

            // Both IDs must match; a mismatch in either one is reported as error 1004.
            if ((vid_chk == vid) && (pid_chk == pid))
                {
                this.m_TestState = t_TState.PASS;
                }
            else
                {
                this.m_ErrorCode = 1004;
                this.m_ErrorMsg  = "Unknown Device";
                this.m_TestState = t_TState.FAIL;
                }
			}
		else if (m_SubType == 1)
		{
            this.m_TestState = t_TState.PASS;
		}
		else
			{
			// == Check Debug Interface ==
			// The state an earlier step left is kept; the flag is then cleared so the start is sent.
			bool bDebugInterfaceOpen = m_SelsatiaDevice.DebugInterfaceOpen ;
			m_SelsatiaDevice.DebugInterfaceOpen = false;
			m_SelsatiaDevice.ControllerStartDebugInterface();
			Module1.Sleep(1000);
            
			// == Disable Flash ==
			MOD_DisableFlash();

			// The interface is stopped again only if it was closed on entry, so an interface
			// opened by a prior step stays open.
			if (!bDebugInterfaceOpen){
				m_SelsatiaDevice.ControllerStopDebugInterface();
				}

			// == Reset Device ==
            SetRichText("Please wait while watchdog counter expires ...", true);
			MOD_SoftReset();

			m_SelsatiaDevice.DebugInterfaceOpen = false;

            // == Reboot Flag ==
			this.m_SelsatiaDevice.RebootDevice = 1;

			// == Avoid dead lock ==
            cnt = 0;
			// Nothing in this loop sets RebootDevice to 12, so the wait ends only when it is
			// changed elsewhere or after 21 half-second sleeps, about 10.5 seconds. DoEvents keeps
			// window messages flowing meanwhile.
			while (this.m_SelsatiaDevice.RebootDevice != 12)
				{
				Module1.Sleep(500);
                Application.DoEvents();
                cnt++;
                if (cnt > 20) break;
				}

            if (this.m_SelsatiaDevice.RebootDevice != 12)
            {
                this.m_Result = 999;
                this.m_ErrorCode  = 1005;
                this.m_ErrorMsg   = "Timeout to Reset Device";
            }
            this.SetProgress( 1, 100);
	
		    // The second phase runs only if the first reached 12. Writing 2 starts it, and the
		    // loop below waits for 22 for up to 61 sleeps of 500 ms, about 30.5 seconds.
		    if (m_Result == 100) 
			    {
			    // == Reboot Flag ==
			    m_SelsatiaDevice.RebootDevice = 2;
				SetRichText("Please wait while device reset ...", true);
   			    Module1.Sleep(1000);

			    // == Avoid dead lock ==
                cnt = 0;
			    while (m_SelsatiaDevice.RebootDevice != 22)
				    {
				    // A value of 23 is put back to 2, so the wait continues in phase 2 instead of
				    // ending at 23.
				    if (m_SelsatiaDevice.RebootDevice == 23)
					    {
					    m_SelsatiaDevice.RebootDevice = 2;// cause can't found last driver		
					    }

				    Module1.Sleep(500);
                    Application.DoEvents();
                    cnt++;
                    if (cnt > 60) break;
				    }
    
			    if (m_SelsatiaDevice.RebootDevice!=22)
				    {
				    m_Result = 999;
				    m_ErrorCode  = 1006;
				    m_ErrorMsg   = "Timeout to Reboot Device";
    				}
			    else
				    {
				    // == Feedback final version ==
                    Module1.Sleep(2000);
				    }
                this.SetProgress( 1, 100);
			    }

		    // The flag is cleared on every outcome of the reset path, so a timed-out handshake
		    // leaves no value for the next step.
		    m_SelsatiaDevice.RebootDevice = 0;
            // The hash check runs only when both phases reached their target; any return other
            // than 1 becomes error 1007.
            if ((m_Result == 100) && (m_SelsatiaDevice.Vnd_Check_HashCode() != 1))
		    {
               m_Result = 999;
		       m_ErrorCode = 1007;
		       m_ErrorMsg  = "Security Key Feedback Error";
		    }
           
            if (m_Result == 100) m_TestState = t_TState.PASS;
	        else                 m_TestState = t_TState.FAIL;
        
			}
        // Every subtype reaches this point once the model check has passed, so this stop event
        // pairs with the start event raised earlier.
        this.FullProgress();
        this.raise_EventStopRun(this, System.EventArgs.Empty);
        }//Execute
    //---------------------------------------------------------------
        protected override void Dispose(bool disposing)
        {
            // The finally block makes the base disposal run even if Cleanup throws. The finalizer
            // path skips Cleanup.
            if (disposing)
            {
                try
                {
                    this.Cleanup();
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

        private void Cleanup()
        {
        }

} // class
} // namespace
