/*
 * Stores string settings by key and exposes them to COM, with lookups suited to COM callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace TORDALOR.CardPresent.API
{
    [ComVisible(true)]
    [ProgId("TORDALOR.CardPresent.ApiDictionary")]
    [ComSourceInterfaces(typeof(IApiDictionaryEvents))]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("F316CDD8-0919-4D32-BE6E-B549AD5A5927")]
    public class ApiDictionary : Dictionary<string, string>, IApiDictionary, CardPresent.Terminals.ISettings
    {
        /// <summary>
        /// Returns null instead of throwing when the key is missing; a null key still throws from
        /// ContainsKey.
        /// </summary>
        public string Get(string key)
        {
            if (this.ContainsKey(key))
                return this[key];
            else
                return null;
        }

        /// <summary>
        /// Hides the base Keys with an array copied at call time.
        /// </summary>
        public string[] Keys
        {
            get
            {
                return base.Keys.ToArray();
            }
        }
    }
}
