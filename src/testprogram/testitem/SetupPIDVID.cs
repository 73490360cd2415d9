/*
 * Test step that programs the device's USB PID/VID into flash for subtype 0, or compares the flash
 * contents for any other subtype. Each constructor forwards to the TestItem base and then calls
 * SetupDesc for the names and description. Execute checks the model and starts the debug
 * interface. It then runs UpdatePidVid or ComparePidVid, turns a returned 100 into PASS and
 * anything else into FAIL, and stops the interface only if it was closed on entry.
 */
using System;
using System.Linq;
using ct_device;
using testprogram.testitem;

namespace testprogram.testitem
{
    // ====================================================================//    
    public partial class SetupPIDVID :  TestItem
        {

    public SetupPIDVID (TestItem p_TestItem)
        : base(p_TestItem)
    {
        // A throwing SetupDesc disposes the half-built item before rethrowing; every constructor
        // here does the same.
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

    public SetupPIDVID (uint p_SubType, TestItem p_TestItem)
        : base(p_SubType,p_TestItem)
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

    public SetupPIDVID(uint p_SubType, int p_Position, String p_TestName, SelsatiaDevice p_SelsatiaDevice)
        : base(p_SubType,p_Position,p_TestName,p_SelsatiaDevice)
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

    public SetupPIDVID(uint p_SubType, int p_Position, String p_TestName)
        : base(p_SubType,p_Position,p_TestName)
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

    public SetupPIDVID(uint p_SubType, int p_Position)
        : base(p_SubType,p_Position)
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

    public SetupPIDVID(uint p_SubType)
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
        Module1.ConsoleShow("SetupPIDVID::SetupDesc()");

        // == General ==
        this.m_XML_TestType = "SetupPIDVID";
        // Only 0 selects programming; every other subtype, including 1, is treated as compare. No
        // limits are set here.
        if (p_SubType ==0)
        {
            this.m_XML_TestName = "Program PID/VID";
            this.m_Type = "SetupPIDVID\t: Program PID/VID"; 
            this.m_Description = "Program PID/VID is intended to program PID/VID in flash"; 
        }
        else
        {
            this.m_XML_TestName = "Compare PID/VID";
            this.m_Type = "SetupPIDVID\t: Compare PID/VID"; 
            this.m_Description = "Compare PID/VID is intended to compare PID/VID in flash"; 
        }

        this.m_SubType = p_SubType;
        this.m_enConsole = true;
        this.m_enLog     = true;

        }//SetupDesc

    public override void Execute()
        {
        int ii = 0;

        Module1.ConsoleShow("SetupPIDVID::Execute()");
        this.ResetProgress(1, 14);
        this.m_ErrorCode = 0;
        this.m_ErrorMsg = "";
        this.SetProgress(1, 100);

        // A positive CheckModel result becomes error 1001, and the method returns before the debug
        // interface is touched or any event is raised.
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





        // == Check Debug Interface ==
        // The state an earlier step left is kept; the flag is then cleared so the start is sent.
        bool bDebugInterfaceOpen = m_SelsatiaDevice.DebugInterfaceOpen;
        m_SelsatiaDevice.DebugInterfaceOpen = false;
        m_SelsatiaDevice.ControllerStartDebugInterface();


        this.raise_EventStartRun(this, System.EventArgs.Empty);



        Module1.Sleep(200);
        if ((this.m_SubType == 0))
        {
            SetRichText("PID/VID Update to Flash ...", true);
            // UpdatePidVid and ComparePidVid return 100 on success; that value only decides PASS
            // or FAIL below.
            this.m_Result = this.UpdatePidVid();
            }
        else
        {
            SetRichText("PID/VID Compare from Flash ...", true);
            this.m_Result = this.ComparePidVid();
        }        
        
        if (m_Result == 100) this.m_TestState = t_TState.PASS;
        else                 this.m_TestState = t_TState.FAIL;
        // The result is zeroed once the state is set, so the outcome is carried by m_TestState,
        // not m_Result.
        this.m_Result = 0;

        // == Check Debug Interface ==
        if (!bDebugInterfaceOpen)
        {
            // The interface is stopped only when it was closed on entry, so one opened by an
            // earlier step stays running for the next.
            m_SelsatiaDevice.ControllerStopDebugInterface();
        }

       
        // Once the model check has passed, this stop event pairs with the start event raised
        // before the work.
        this.FullProgress();
        this.raise_EventStopRun(this, System.EventArgs.Empty);

        }// SetPidVid

    //---------------------------------------------------------------
    protected override void Dispose(bool disposing)
        {
        // The finally block runs the base disposal even if Cleanup throws; the finalizer path
        // calls only the base.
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
