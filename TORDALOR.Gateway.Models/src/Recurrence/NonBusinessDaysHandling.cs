namespace TORDALOR.Gateway.Models.Recurrence
{
    /// <summary>
    /// Whether a date on a non-business day moves after, before or stays.
    /// </summary>
    public enum NonBusinessDaysHandling
    {
        After = 0,
        Before = 1,
        ThatDay = 2
    }
}
