// Stand-in for SQLite.Net-PCL and its Xamarin.Android platform: the connection hands on to
// sqlite-net-pcl, which opens (and creates) the database file at the given path.
namespace SQLite.Net
{
    public interface ISQLitePlatform
    {
    }

    public class SQLiteConnection : SQLite.SQLiteConnection
    {
        public SQLiteConnection(ISQLitePlatform platform, string databasePath) : base(databasePath)
        {
        }
    }
}

namespace SQLite.Net.Platform.XamarinAndroid
{
    public class SQLitePlatformAndroid : ISQLitePlatform
    {
    }
}
