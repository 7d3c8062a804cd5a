namespace TORDALOR.Gateway.Models
{
    /// <summary>
    /// Returns the object to log for a request; isTestMode selects what the implementation
    /// includes.
    /// </summary>
    public interface ILoggableRequest
    {
        object GetLogObject(bool isTestMode);
    }
}
