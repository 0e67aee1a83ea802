/*
 * Read-only contract for device and app details such as identifier, OS, model, language and
 * version strings, with enums for the platform and whether the device is a phone or pad.
 */
namespace Galnolio.MvvmCross.Core
{
    public interface IDeviceInformation
    {
        string ID { get; }

        string Name { get; }

        string System { get; }

        string SystemVersion { get; }

        PlatformType Platform { get; }

        IdiomType Idiom { get; }

        string Model { get; }

        string CurrentLanguage { get; }

        string ReleaseVersion { get; }

        string BuildVersion { get; }
    }

    public enum PlatformType
    {
        IOS,
        Droid,
        Windows,
        WindowsPhone
    }

    public enum IdiomType
    {
        Phone,
        Pad
    }
}
