/*
 * Attribute that names the module field a property maps to, plus its formatting options. The
 * positional constructor sets the key, format and two flags. Named arguments can set TagName,
 * Required and DefaultValue.
 */
using System;

namespace TORDALOR.Gateway.DataAnnotations
{
    public class ModuleKeyAttribute : Attribute
    {
        /// <summary>
        /// For the named form, [ModuleKey(TagName = ...)]; TagName is the same key as fieldName.
        /// </summary>
        public ModuleKeyAttribute()
        {
        }

        public ModuleKeyAttribute(String fieldName, String format = null, Boolean ignoreIfZero = false, Boolean reverseBoolean = false)
        {
            FieldName = fieldName;
            Format = format;
            IgnoreIfZero = ignoreIfZero;
            ReverseBoolean = reverseBoolean;
        }

        public String FieldName { get; private set; }
        public String Format { get; private set; }
        public Boolean IgnoreIfZero { get; private set; }
        public Boolean ReverseBoolean { get; private set; }
        /// <summary>
        /// Alias backed by FieldName, so setting TagName changes FieldName as well.
        /// </summary>
        public String TagName { get { return FieldName; } set { FieldName = value; } }
        /// <summary>
        /// Required and DefaultValue have public setters, so they are only set through named
        /// arguments.
        /// </summary>
        public Boolean Required { get; set; }
        public String DefaultValue { get; set; }
    }
}
