/*
 * Declares an empty class whose only member is a parameterless constructor.
 */
namespace Galnolio.MvvmCross.TranslatePlugin
{
	public class IDeviceLanguage
	{
		public IDeviceLanguage ()
		{
		}
	}
}
