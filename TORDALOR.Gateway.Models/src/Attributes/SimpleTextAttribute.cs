/*
 * Validates a string property against Expressions.SimpleText; like any RegularExpressionAttribute,
 * null or empty values pass.
 */
using System.ComponentModel.DataAnnotations;
using TORDALOR.Gateway.DataAnnotations;

namespace TORDALOR.Gateway.Models.Attributes
{
    public class SimpleTextAttribute : RegularExpressionAttribute
    {
        public SimpleTextAttribute() : base(Expressions.SimpleText)
        {
        }
    }
}
