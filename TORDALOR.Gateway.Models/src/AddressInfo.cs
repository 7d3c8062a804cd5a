/*
 * Plain postal-address fields. Each property carries a ModuleKey field name such as NAME or CITY
 * and is marked SimpleText.
 */
using TORDALOR.Gateway.DataAnnotations;
using TORDALOR.Gateway.Models.Attributes;

namespace TORDALOR.Gateway.Models
{
    public class AddressInfo
    {
        [ModuleKey("NAME")]
        [SimpleText]
        public string Name { get; set; }

        [ModuleKey("ADDRESS")]
        [SimpleText]
        public string Address { get; set; }

        [ModuleKey("CITY")]
        [SimpleText]
        public string City { get; set; }

        [ModuleKey("STATE")]
        [SimpleText]
        public string State { get; set; }

        /// <summary>
        /// PostalCode is keyed as ZIP rather than under its own name.
        /// </summary>
        [ModuleKey("ZIP")]
        [SimpleText]
        public string PostalCode { get; set; }

        [ModuleKey("COUNTRY")]
        [SimpleText]
        public string Country { get; set; }
    }
}
