namespace TORDALOR.Gateway.Client
{
    /// <summary>
    /// Values are explicit so each code keeps a fixed number; reordering or inserting members would
    /// not change them, but renumbering would break clients that store or compare the numeric
    /// codes.
    /// </summary>
    public enum GatewayErrorCode
    {
        /// <summary>
        /// Zero is the default for an unassigned field, so a result that never set a code reads as
        /// None.
        /// </summary>
        None = 0,
        /// <summary>
        /// The request did not include an access token
        /// </summary>
        AccessTokenNotSupplied = 1,
        /// <summary>
        /// The request contains an invalid access token
        /// </summary>
        AccessTokenInvalid = 2,
        /// <summary>
        /// The access token is expired
        /// </summary>
        AccessTokenExpired = 3,
        /// <summary>
        /// An invalid vault token was supplied
        /// </summary>
        InvalidVaultToken = 4,
        /// <summary>
        /// The system encountered an unexpected error when attempting to process the request
        /// </summary>
        MagensaError = 5,
        /// <summary>
        /// The request was not in the proper format and was rejected
        /// </summary>
        BadRequest = 6,
        /// <summary>
        /// The supplied merchant credentials were invalid and the request was rejected.
        /// </summary>
        InvalidCredentials = 7,
        /// <summary>
        /// The transaction was denied by the processor.
        /// </summary>
        TransactionRejected = 8,
        /// <summary>
        /// The request hash failed authentication.
        /// </summary>
        InvalidHMAC = 9
    }
}
