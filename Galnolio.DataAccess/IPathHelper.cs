namespace Galnolio.DataAccess
{
    /// <summary>
    /// The platform's folders for databases and temporary files.
    /// </summary>
    public interface IPathHelper
    {
        string DatabaseDirectory { get; }

        string TemporaryDirectory { get; }
    }
}
