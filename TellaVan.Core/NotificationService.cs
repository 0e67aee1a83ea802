/*
 * Contracts for registering and unregistering a notification hub and for showing an alert.
 */
namespace TellaVan.Core
{
    public interface INotificationHub
    {
        void Register();

        void UnRegister();
    }

    public interface INotification
    {
        void Notify(string alertText);
    }
}
