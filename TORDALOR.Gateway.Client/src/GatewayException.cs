/*
 * Carries a failed gateway reply to callers: the HTTP status, the session id header when present,
 * and either a parsed GatewayError or the raw reply as the message. ToString uses the structured
 * error first. Otherwise it cuts an HTML body down to the status name, and in all other cases it
 * shows the status and the message.
 */
using Newtonsoft.Json;
using System;
using System.Net;

namespace TORDALOR.Gateway.Client
{
    public class GatewayException : Exception
    {
        public HttpStatusCode StatusCode { get; private set; }
        public GatewayError Error { get; private set; }
        public string SessionId { get; private set; }

        internal GatewayException(HttpStatusCode statusCode)
        {
            StatusCode = statusCode;
        }

        internal GatewayException(HttpStatusCode statusCode, string message, string sessionId)
              : base(message)
        {
            StatusCode = statusCode;
            SessionId = sessionId;
        }

        /// <summary>
        /// Chains to the status-only constructor, so Message keeps the default exception text and
        /// the details are held only in Error.
        /// </summary>
        internal GatewayException(HttpStatusCode statusCode, string errorCode, string description, string sessionId)
            : this(statusCode)
        {
            Error = new GatewayError(errorCode, description);
            SessionId = sessionId;
        }

        public override string ToString()
        {
            if(Error != null)
            {
                return $"{Error.Code}: {Error.Description}";
            }

            //For backwards compatibility, check that message starts with the html document prefix
            if (Message.StartsWith("<!DOCTYPE html"))
            {
                return StatusCode.ToString();
            }

            return $"{StatusCode.ToString()}: {Message}";
        }
    }
}
