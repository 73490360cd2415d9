namespace testprogram
{
    /// <summary>
    /// State of a whole test program run.
    /// </summary>
    public enum tPState
    {
        StateStopped,
        StateRunning,
        StatePass,
        StateFail,
        StateIdle,
        StatePause
    }
}
