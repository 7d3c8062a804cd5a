namespace TORDALOR.Gateway.Models.Bankcard
{
    /// <summary>
    /// Reasons a chip transaction fell back to another entry method.
    /// </summary>
    public enum FallbackReason
    {
        EmptyCandidateList,
        TechnicalError
    }
}
