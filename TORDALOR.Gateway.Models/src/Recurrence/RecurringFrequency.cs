namespace TORDALOR.Gateway.Models.Recurrence
{
    /// <summary>
    /// Recurrence frequency with explicit values Monthly 1 and Daily 2.
    /// </summary>
    public enum RecurringFrequency
    {
        Monthly = 1,
        Daily = 2
    }
}
