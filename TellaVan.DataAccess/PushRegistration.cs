/*
 * Holds the registrationId field parsed from the JSON reply to RegisterId.
 */
namespace TellaVan.DataAccess
{
    public class PushRegistration
    {
        public string registrationId { get; set; }
    }
}
