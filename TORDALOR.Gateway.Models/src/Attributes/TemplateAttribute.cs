/*
 * Validates template text against Expressions.Template, which also admits the "<#" and "#>"
 * markers.
 */
using System.ComponentModel.DataAnnotations;
using TORDALOR.Gateway.DataAnnotations;

namespace TORDALOR.Gateway.Models.Attributes
{
    public class TemplateAttribute : RegularExpressionAttribute
    {
        public TemplateAttribute() : base(Expressions.Template)
        {
        }
    }
}
