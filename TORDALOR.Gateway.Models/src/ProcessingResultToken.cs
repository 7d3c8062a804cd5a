/*
 * Pairs a data identifier with its value.
 */
using System;

namespace TORDALOR.Gateway.Models
{
    public class ProcessingResultToken
    {
        public String DataId { get; set; }
        public String Value { get; set; }
    }
}
