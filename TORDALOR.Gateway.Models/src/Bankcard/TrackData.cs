/*
 * Magnetic track payload with its required format and a contactless flag; Value and Format report
 * their own required-field messages.
 */
using TORDALOR.Gateway.DataAnnotations;
using System.ComponentModel.DataAnnotations;

namespace TORDALOR.Gateway.Models.Bankcard
{
    public class TrackData
    {
        [ModuleKey("T_TRACKDATA")]
        [Required(ErrorMessage = "The TrackData.Value field is required")]
        public string Value { get; set; }

        [Required(ErrorMessage = "The TrackData.Format field is required")]
        [ModuleIgnore]
        public TrackDataFormat? Format { get; set; }

        [ModuleKey("T_TRACKDATA_CONTACTLESS")]
        public bool IsContactless { get; set; }
    }
}
