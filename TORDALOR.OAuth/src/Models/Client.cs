/*
 * Defines client records with their create and update payloads, plus key/description pairs for
 * scopes and user types. Client extends UpdateClient with an integer ID and a client id string, so
 * it inherits the Required attribute on Name.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace TORDALOR.OAuth.Models
{
    public class SimpleClient
    {
        [Required]
        public string ClientId { get; set; }

        [Required]
        public string Name { get; set; }

        [Required]
        public string PrivateKey { get; set; }
        public List<int> OfficeIds { get; set; }


    }

    /// <summary>
    /// Unlike SimpleClient, no member is required, so any subset of fields can be sent.
    /// </summary>
    public class SimpleUpdateClient
    {
        public string Name { get; set; }
        public string PrivateKey { get; set; }
        public List<int> OfficeIds { get; set; }

    }

    public class UpdateClient
    {
        [Required]
        public string Name { get; set; }

        /// <summary>
        /// Not required here, unlike in SimpleClient.
        /// </summary>
        public string PrivateKey { get; set; }

        public string RedirectUri { get; set; }

        public string UserType { get; set; }
        public List<string> Permissions { get; set; }
        public List<string> Scopes { get; set; }
    }



    public class Client : UpdateClient
    {

        /// <summary>
        /// Integer key, read by AccessTokenInfo.ClientID.
        /// </summary>
        public int ID { get; set; }

        public string ClientId { get; set; }
    }

    public class Scope
    {
        public string Key { get; set; }
        public string Description { get; set; }
    }

    public class UserTypeDescription
    {
        public string Key { get; set; }
        public string Description { get; set; }
    }
}
