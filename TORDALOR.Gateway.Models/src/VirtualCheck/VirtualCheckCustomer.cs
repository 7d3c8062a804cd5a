/*
 * Check-payment customer. It extends Customer with date of birth, SSN, EIN and an optional
 * driver's license.
 */
using System;
using TORDALOR.Gateway.DataAnnotations;
using TORDALOR.Gateway.Models.Attributes;

namespace TORDALOR.Gateway.Models.VirtualCheck
{
    public class VirtualCheckCustomer : Customer
    {
        [ModuleKey("C_DOB", "MM/dd/yyyy")]
        public DateTime? DateOfBirth { get; set; }

        [ModuleKey("C_SSN")]
        [SimpleText]
        public string SSN { get; set; }

        /// <summary>
        /// Has no ModuleKey, because it is a nested object whose own properties carry their keys.
        /// </summary>
        public DriversLicense License { get; set; }

        [ModuleKey("C_EIN")]
        [SimpleText]
        public string EIN { get; set; }
    }
}
