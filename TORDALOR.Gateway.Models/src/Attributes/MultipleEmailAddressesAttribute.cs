/*
 * Validates that a string is one or more email addresses separated by semicolons, using
 * Expressions.MultipleEmailAddresses.
 */
using System.ComponentModel.DataAnnotations;
using TORDALOR.Gateway.DataAnnotations;

namespace TORDALOR.Gateway.Models.Attributes
{
    public class MultipleEmailAddressesAttribute : RegularExpressionAttribute
    {
        public MultipleEmailAddressesAttribute() : base(Expressions.MultipleEmailAddresses)
        {
        }
    }
}
