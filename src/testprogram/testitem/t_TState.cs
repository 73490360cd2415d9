namespace testprogram.testitem
{
    /// <summary>
    /// State of a test item. The items set PASS/Pass/TS_Pass and the program reads TestPass:
    /// those names are one value, likewise the fail and idle names.
    /// </summary>
    public enum t_TState
    {
        TestInitial,
        TS_Idle,
        TestIdle = TS_Idle,
        TS_Pass,
        PASS = TS_Pass,
        Pass = TS_Pass,
        TestPass = TS_Pass,
        TS_Fail,
        FAIL = TS_Fail,
        Fail = TS_Fail,
        TestFail = TS_Fail,
        TS_Error
    }
}
