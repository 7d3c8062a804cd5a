using System;

namespace TORDALOR.CardPresent.DataAnnotations
{
    /// <summary>
    /// Attribute class used to define mapping between dictionary key and class properties
    /// </summary>
    public class DictionaryKeyAttribute : Attribute
    {
        public string Key { get; private set; }

        public bool IsRequired { get; private set; }

        public string DefaultValue { get; private set; }

        public bool AllUpperCase { get; private set; }

        /// <summary>
        /// Only the key is mandatory; a property is treated as required unless isRequired is passed
        /// as false, and DefaultValue stays null when none is given.
        /// </summary>
        public DictionaryKeyAttribute(string key, string defaultValue = null, bool isRequired = true, bool allUpperCase = false)
        {
            Key = key;
            IsRequired = isRequired;
            DefaultValue = defaultValue;
            AllUpperCase = allUpperCase;
        }
    }
}
