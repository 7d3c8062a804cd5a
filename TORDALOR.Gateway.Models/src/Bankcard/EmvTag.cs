/*
 * Holds one EMV tag and its value, both set by the constructor.
 */
namespace TORDALOR.Gateway.Models.Bankcard
{
    public class EmvTag
    {
        public string Tag { get; set; }
        public string Value { get; set; }
        public EmvTag(string tag, string value)
        {
            Tag = tag;
            Value = value;
        }
    }
}
