/*
 * Holds the code and description of an OAuth error; only this assembly creates one.
 */
using Newtonsoft.Json;

namespace TORDALOR.OAuth.Client
{
    public class OAuthError
    {
        public string Code { get; private set; }
        public string Description { get; private set; }

        internal OAuthError(string errorCode, string description)
        {
            Code = errorCode;
            Description = description;
        }
    }

}
