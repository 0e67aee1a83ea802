/*
 * Contract to query the current connection kind: Non, Wifi or Mobile.
 */
namespace Galnolio.MvvmCross.Core
{
    public interface INetworkConnection
    {
        NetworkConnectionType CheckNetworkConnection();
    }

	public enum NetworkConnectionType
	{
		Non,
		Wifi,
		Mobile
	}
}
