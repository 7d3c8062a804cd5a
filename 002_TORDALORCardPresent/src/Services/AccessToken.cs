using System;

namespace TORDALOR.CardPresent.Services
{
    internal class AccessToken
    {
        // Number of seconds to treat the token as expired before it actually expires, to allow for delays in transmitting requests.
        private const int BUFFER = 30;

        private DateTime expiration;

        internal string GatewayId { get; private set; }

        internal string Token { get; private set; }

        internal string RefreshToken { get; private set; }

        internal bool IsExpired { get { return expiration <= DateTime.Now; } }

        internal AccessToken(string gatewayId, string token, int expires, string refreshToken)
        {
            GatewayId = gatewayId;
            Token = token;
            RefreshToken = refreshToken;
            // The expiry is stored 30 seconds early, e.g. expires 3600 gives a token treated as
            // expired after 3570 seconds; an expires value below 30 makes it expired at once.
            expiration = DateTime.Now.AddSeconds(expires - BUFFER);
        }
    }
}
