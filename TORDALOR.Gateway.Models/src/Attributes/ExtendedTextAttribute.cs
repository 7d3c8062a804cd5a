/*
 * Validates a string property against Expressions.ExtendedText; like any
 * RegularExpressionAttribute, null or empty values pass.
 */
using System.ComponentModel.DataAnnotations;
using TORDALOR.Gateway.DataAnnotations;

namespace TORDALOR.Gateway.Models.Attributes
{
    public class ExtendedTextAttribute : RegularExpressionAttribute
    {
        public ExtendedTextAttribute() : base(Expressions.ExtendedText)
        {
        }
    }
}
