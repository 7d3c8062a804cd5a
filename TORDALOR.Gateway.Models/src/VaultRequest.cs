/*
 * Vault instruction carried inside a request. Both fields are marked ModuleIgnore, and Operation
 * is required.
 */
using System;
using System.ComponentModel.DataAnnotations;
using TORDALOR.Gateway.DataAnnotations;
using TORDALOR.Gateway.Models.Attributes;

namespace TORDALOR.Gateway.Models
{
    public class VaultRequest
    {
        [SimpleText]
        [ModuleIgnore]
        public String Token { get; set; }

        [ModuleIgnore]
        [Required]
        public VaultOperation? Operation { get; set; }
    }
}
