/*
 * A gateway account record whose string lengths are bounded by data-annotation attributes.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace TORDALOR.OAuth.Models
{
    public class GatewayUser
    {
        public int ID { get; set; }

        [MinLength(5)]
        [MaxLength(100)]
        public string GatewayId { get; set; }

        [MinLength(5)]
        [MaxLength(255)]
        public string GatewayKey { get; set; }

        /// <summary>
        /// Nullable, so a gateway user may exist with no app.
        /// </summary>
        public int? AppId { get; set; }
    }
}
