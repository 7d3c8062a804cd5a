/*
 * Contract for exchanging a set of credentials for an access token string, asynchronously.
 */
using TORDALOR.CardPresent.Settings;
using System.Threading.Tasks;

namespace TORDALOR.CardPresent.Services
{
    public interface IAuthenticationService
    {
        Task<string> GetAccessTokenAsync(ICredentials credentials);
    }
}
