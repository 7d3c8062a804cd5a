/*
 * Holds an access token's user, owning client, expiry flag and scopes.
 */
using System;
using System.Collections.Generic;

namespace TORDALOR.OAuth.Models
{
    public class AccessTokenInfo<T>
    {
        public string UserType { get; set; }
        public T User { get; set; }

        [Obsolete]
        public int ClientID => Client.ID;
        public Client Client { get; set; }
        public bool Expired { get; set; }
        public List<string> Scopes { get; set; }
    }
}
