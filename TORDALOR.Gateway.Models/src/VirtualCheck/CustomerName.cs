/*
 * Customer name parts for a check payment. First and Last are required, while Middle and Suffix
 * are optional; all are marked SimpleText.
 */
using TORDALOR.Gateway.DataAnnotations;
using System;
using System.ComponentModel.DataAnnotations;
using TORDALOR.Gateway.Models.Attributes;

namespace TORDALOR.Gateway.Models.VirtualCheck
{
    public class CustomerName
    {
        /// <summary>
        /// The FIRST_NAME and LAST_NAME keys carry no prefix here; a prefix may be added by whoever
        /// embeds this object.
        /// </summary>
        [Required]
        [ModuleKey("FIRST_NAME")]
        [SimpleText]
        public String First { get; set; }

        [ModuleKey("MIDDLE_INITIAL")]
        [SimpleText]
        public String Middle { get; set; }

        [Required]
        [ModuleKey("LAST_NAME")]
        [SimpleText]
        public String Last { get; set; }

        [ModuleKey("SUFFIX")]
        [SimpleText]
        public String Suffix { get; set; }
    }
}
