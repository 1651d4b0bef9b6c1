namespace Plugin.SEM.Interfaces.Enums
{
    /// <summary>
    /// How an autofunction ended when an energy level was aligned.
    /// </summary>
    public enum AutofunctionResult
    {
        ResultStatusUnknown,
        ResultStatusOk,
        ResultStatusWarning,
        ResultStatusError,
        ResultStatusUpdate,
        ResultStatusManual,
        manual = ResultStatusManual,
    }
}
