/*
 * Contract for push-notification registration and removal, with each call authenticated by a
 * cookie string the caller supplies.
 */
using System.Threading.Tasks;

namespace TellaVan.DataAccess
{
    public interface IAccountRepository
    {
        Task<string> RegisterId(string auth, string pmcId);

        Task RegisterDevice(string handle, string pmcId, string platform, string registrationId, string auth, string deviceId);

        Task UnregisterDevice(string deviceId, string auth, string pmcId);
    }
}
