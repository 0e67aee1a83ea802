/*
 * Opens an Android SQLite connection to a file named from the caller's name, stored in the
 * directory the path helper gives for databases.
 */
using System.IO;

namespace Galnolio.DataAccess.Droid
{
    // Defining for the droid get the connection setting
    public class DroidDatabase : IDatabase
    {
        public DroidDatabase() { }

        public SQLite.Net.SQLiteConnection GetConnection(string name)
        {
            var pathHelper = new DroidPathHelper();
            // For example, the name "main" yields "main.sqlite" inside the Personal special
            // folder.
            var path = Path.Combine(pathHelper.DatabaseDirectory, string.Format("{0}.sqlite", name));

            return new SQLite.Net.SQLiteConnection(new SQLite.Net.Platform.XamarinAndroid.SQLitePlatformAndroid(), path);
        }
    }
}
