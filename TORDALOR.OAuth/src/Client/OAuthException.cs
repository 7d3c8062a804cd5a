/*
 * Carries the HTTP status, an optional OAuth error code and description, and the server session id
 * of a failed request. HttpHelper builds it either with a raw message, as for 500 bodies, or with
 * a parsed OAuthError. ToString prefers the code and description, shows only the status for HTML
 * pages, and otherwise prints the status and message.
 */
using System;
using System.Net;

namespace TORDALOR.OAuth.Client
{
    public class OAuthException : Exception
    {
        public HttpStatusCode StatusCode { get; private set; }
        public OAuthError Error { get; private set; }
        public string SessionId { get; private set; }
        
        internal OAuthException(HttpStatusCode statusCode)
        {
            StatusCode = statusCode;
        }

        internal OAuthException(HttpStatusCode statusCode, string message, string sessionId)
            : base(message)
        {
            StatusCode = statusCode;
            SessionId = sessionId;
        }

        internal OAuthException(HttpStatusCode statusCode, string errorCode, string description, string sessionId) : this(statusCode)
        {
            Error = new OAuthError(errorCode, description);
            SessionId = sessionId;
        }

        public override string ToString()
        {
            if (Error != null)
                return string.Format("{0}: {1}", Error.Code, Error.Description);

            if (Message.StartsWith("<!DOCTYPE html"))
                return StatusCode.ToString();

            return string.Format("{0}: {1}", StatusCode.ToString(), Message);
        }
    }
}
