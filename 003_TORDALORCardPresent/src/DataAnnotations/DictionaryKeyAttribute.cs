using System;

namespace TORDALOR.CardPresent.DataAnnotations
{
    /// <summary>
    /// Maps a property to a dictionary key. IsRequired defaults to true, so any attributed property
    /// without a value or default fails deserialization.
    /// </summary>
    public class DictionaryKeyAttribute : Attribute
    {
        public string Key { get; private set; }
        public bool IsRequired { get; private set; }
        public string DefaultValue { get; private set; }
        public bool AllUpperCase { get; private set; }

        public DictionaryKeyAttribute(string key, string defaultValue = null, bool isRequired = true, bool allUpperCase = false)
        {
            this.Key = key;
            this.IsRequired = isRequired;
            this.DefaultValue = defaultValue;
            this.AllUpperCase = allUpperCase;
        }
    }
}
