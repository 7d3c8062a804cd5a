using TORDALOR.Gateway.DataAnnotations;
using System.ComponentModel.DataAnnotations;

namespace TORDALOR.Gateway.Models.Bankcard
{
    /// <summary>
    /// Extends the shared vault request with a CVV of at most four characters that is excluded from
    /// module keys.
    /// </summary>
    public class VaultRequest : TORDALOR.Gateway.Models.VaultRequest
    {
        [ModuleIgnore]
        [MaxLength(4)]
        public string CVV { get; set; }
    }
}
