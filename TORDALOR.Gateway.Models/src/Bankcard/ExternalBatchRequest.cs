/*
 * Request that names a batch by a required date; logging returns the request itself.
 */
namespace TORDALOR.Gateway.Models.Bankcard
{
    using System;
    using System.ComponentModel.DataAnnotations;

    public class ExternalBatchRequest : ILoggableRequest
    {
        [Required]
        public DateTime? Date { get; set; }

        object ILoggableRequest.GetLogObject(bool isTestMode)
        {
            return this;
        }
    }
}
