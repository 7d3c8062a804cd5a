using System;

namespace TORDALOR.CardPresent.DataAnnotations
{
    /// <summary>
    /// Maps a property to a dictionary key. IsRequired defaults to false; a required property
    /// without a value or default fails deserialization.
    /// </summary>
    public class DictionaryKeyAttribute : Attribute
    {
        public string Key { get; private set; }
        public bool IsRequired { get; private set; }
        public string DefaultValue { get; private set; }
        public bool AllUpperCase { get; private set; }

        public DictionaryKeyAttribute(string key, string defaultValue = null, bool required = false, bool allUpperCase = false)
        {
            this.Key = key;
            this.IsRequired = required;
            this.DefaultValue = defaultValue;
            this.AllUpperCase = allUpperCase;
        }
    }
}
