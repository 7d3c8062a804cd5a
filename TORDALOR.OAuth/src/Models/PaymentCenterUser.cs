/*
 * A flat record that combines gateway credentials and app with a username and name.
 */
using System.Web;

namespace TORDALOR.OAuth.Models
{
    public class PaymentCenterUser
    {
        public int GatewayUserId { get; set; }

        public string GatewayId { get; set; }

        public string GatewayKey { get; set; }

        /// <summary>
        /// Nullable, like the app id on GatewayUser.
        /// </summary>
        public int? UnoAppId { get; set; }

        public string Username { get; set; }

        public string Name { get; set; }
    }
}
