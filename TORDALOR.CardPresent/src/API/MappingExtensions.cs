/*
 * Converts objects to and from string dictionaries by reflecting over public instance properties.
 * Each property maps to the key given by its DictionaryKeyAttribute, or to its own name when there
 * is no attribute. Serialize flattens Dictionary<string,string> properties into the result and
 * writes other non-null values as strings. Deserialize reads each key back, falls back to the
 * attribute default, converts the string to the property type through GetValue, and enforces
 * required fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Globalization;

namespace TORDALOR.CardPresent.API
{
    public static class MappingExtensions
    {
        public static IApiDictionary Serialize<T>(this T item)
        {
            var dictionary = new ApiDictionary();

            BindingFlags flags = BindingFlags.Instance | BindingFlags.Public;
            foreach(var property in typeof(T).GetProperties(flags))
            {
                var value = property.GetValue(item);

                // Only a property declared exactly as Dictionary<string,string> is flattened, and
                // its entries go in under their own keys rather than the property's key.
                if (property.PropertyType == typeof(Dictionary<string, string>))
                {
                    var propertyValue = value as Dictionary<string, string>;
                    if (propertyValue != null)
                    {
                        foreach(var key in propertyValue.Keys)
                        {
                            // Add throws on a key that is already present, so an entry whose key
                            // equals another property's mapping key makes Serialize fail.
                            dictionary.Add(key, propertyValue[key]);
                        }
                    }
                }
                else
                {
                    // Null values add no entry, so Deserialize later treats them as missing and
                    // applies the default or the required check.
                    if (value != null)
                    {
                        var key = property.GetMappingKey();
                        var valueString = value.ToString();

                        var attribute = property.GetCustomAttribute<DataAnnotations.DictionaryKeyAttribute>();
                        if(attribute != null && attribute.AllUpperCase)
                            valueString = valueString.ToUpper();

                        dictionary.Add(key, valueString);
                    }
                }
            }

            return dictionary;
        }

        public static T Deserialize<T>(this IApiDictionary dictionary, params string[] requiredFields)
        {
            // T needs a public parameterless constructor, and any property left unset keeps the
            // value that constructor gave it.
            T item = (T)Activator.CreateInstance(typeof(T));

            BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase;
            var properties = typeof(T).GetProperties(flags);
            foreach (var property in properties)
            {
                var key = property.GetMappingKey();
                var attribute = property.GetCustomAttribute<DataAnnotations.DictionaryKeyAttribute>();
                var value = dictionary.Get(key);
                // The default applies only when the key is absent. A key that is present with an
                // empty string keeps that empty string.
                if(value == null && attribute != null)
                    value = attribute.DefaultValue; // This can return null, but the next step handles that

                object newValue;
                // Any conversion failure comes back as an ArgumentException that names the
                // dictionary key, not the property.
                try 
                {
                    newValue = GetValue(property.PropertyType, value);
                }
                catch (Exception)
                {
                    throw new ArgumentException(string.Format("An invalid value has been supplied for {0}", key));
                }

                // A null result leaves the property untouched. It throws only if the attribute
                // marks it required or if requiredFields contains the property name;
                // requiredFields is matched against the property name, not the key.
                if(newValue != null)
                {
                    property.SetValue(item, newValue);
                }
                else if((attribute != null && attribute.IsRequired) || requiredFields.Contains(property.Name))
                {
                    throw new ArgumentException(string.Format("{0} is required", key));
                }

            }

            return item;
        }

        private static string GetMappingKey(this PropertyInfo propertyInfo)
        {
            var key = propertyInfo.Name;

            var attribute = propertyInfo.GetCustomAttribute<DataAnnotations.DictionaryKeyAttribute>();
            if(attribute != null)
                key = attribute.Key;
            
            return key;
        }

        /// <summary>
        /// Returns null for null input, parses decimal, int, double, bool, DateTime and their
        /// nullable forms as well as enums, and returns the raw string for any other type.
        /// </summary>
        private static object GetValue(Type propertyType, string value)
        {
            if (value == null)
                return null;

            if (propertyType == typeof(decimal) || propertyType == typeof(decimal?))
            {
                // Commas become dots before en-US parsing, so "12,50" gives 12.50; "1,234.50"
                // becomes "1.234.50", which fails and surfaces as the ArgumentException in
                // Deserialize.
                return Convert.ToDecimal(value.Replace(",", "."), new CultureInfo("en-US"));
            }
            else if (propertyType == typeof(int) || propertyType == typeof(int?))
            {
                // Int32.Parse and DateTime.Parse use the current culture, unlike the fixed en-US
                // decimal and double parsing.
                return Int32.Parse(value);
            }
            else if (propertyType == typeof(double) || propertyType == typeof(double?))
            {
                return Convert.ToDouble(value.Replace(",", "."), new CultureInfo("en-US"));
            }
            else if (propertyType == typeof(bool) || propertyType == typeof(bool?))
            {
                return Boolean.Parse(value);
            }
            else if (propertyType == typeof(DateTime) || propertyType == typeof(DateTime?))
            {
                return DateTime.Parse(value);
            }
            else if (propertyType.BaseType == typeof(Enum))
            {
                return Enum.Parse(propertyType, value);
            }

            return value;
        }
    }
}
