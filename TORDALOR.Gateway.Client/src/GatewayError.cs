/*
 * Holds the error code and description parsed from a gateway error reply, exposed through
 * GatewayException.Error.
 */
namespace TORDALOR.Gateway.Client
{
    public class GatewayError
    {
        public string Code { get; private set; }
        public string Description { get; private set; }

        internal GatewayError(string errorCode, string description)
        {
            Code = errorCode;
            Description = description;
        }
    }
}
