using System.Threading.Tasks;
using TORDALOR.CardPresent.Settings;

namespace TORDALOR.CardPresent.Services
{
    /// <summary>
    /// This service returns an access token for the given credentials.
    /// </summary>
    public interface IAuthenticationService
    {
        /// <summary>
        /// Gets the access token.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        /// <returns></returns>
        Task<string> GetAccessTokenAsync(ICredentials credentials);
    }
}
