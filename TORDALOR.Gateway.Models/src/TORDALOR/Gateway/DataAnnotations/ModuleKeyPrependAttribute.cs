using System;

namespace TORDALOR.Gateway.DataAnnotations
{
    /// <summary>
    /// Gives a key prefix for the properties of a nested object, as with "C_" or "C_SHIP_".
    /// </summary>
    public class ModuleKeyPrependAttribute : Attribute
    {
        /// <summary>
        /// For the named form, [ModuleKeyPrepend(ModuleName = ...)]; ModuleName is the same prefix as text.
        /// </summary>
        public ModuleKeyPrependAttribute()
        {
        }

        public ModuleKeyPrependAttribute(String text)
        {
            Text = text;
        }

        public String Text { get; private set; }
        public String ModuleName { get { return Text; } set { Text = value; } }
    }
}
