namespace Galnolio.DataAccess
{
    /// <summary>
    /// Opens a named database of the platform.
    /// </summary>
    public interface IDatabase
    {
        SQLite.Net.SQLiteConnection GetConnection(string name);
    }
}
