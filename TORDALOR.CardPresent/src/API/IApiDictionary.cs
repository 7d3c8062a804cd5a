using System.Runtime.InteropServices;
using TORDALOR.CardPresent.Terminals;

namespace TORDALOR.CardPresent.API
{
    /// <summary>
    /// Defines the IApiDictionary interface
    /// </summary>
    [ComVisible(true)]
    [Guid("9C94F765-D24B-4A26-A9CF-D95D77830755")]
    public interface IApiDictionary : ISettings
    {
        /// <summary>
        /// Adds the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        void Add(string key, string value);

        /// <summary>
        /// Gets the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        string Get(string key);
        
        /// <summary>
        /// Determines whether the specified key contains key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>
        ///   <c>true</c> if the specified key contains key; otherwise, <c>false</c>.
        /// </returns>
        bool ContainsKey(string key);
        
        /// <summary>
        /// Gets the keys.
        /// </summary>
        /// <value>
        /// The keys.
        /// </value>
        string[] Keys { get; }
    }
}
