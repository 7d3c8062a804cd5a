/*
 * Customer contact details tagged with ModuleKey names. Email uses the standard EmailAddress
 * check, while telephone and fax are marked SimpleText.
 */
using System.ComponentModel.DataAnnotations;
using TORDALOR.Gateway.DataAnnotations;
using TORDALOR.Gateway.Models.Attributes;

namespace TORDALOR.Gateway.Models
{
    public class Customer
    {
        [ModuleKey("C_EMAIL")]
        [EmailAddress]
        public string Email { get; set; }

        [ModuleKey("C_TELEPHONE")]
        [SimpleText]
        public string Telephone { get; set; }

        [ModuleKey("C_FAX")]
        [SimpleText]
        public string Fax { get; set; }
    }
}
