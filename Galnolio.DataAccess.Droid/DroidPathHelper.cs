using System;
using System.IO;

namespace Galnolio.DataAccess.Droid
{
    // Setting methods for the paths, Android uses the database path and Cache path
    public class DroidPathHelper : IPathHelper {
        public DroidPathHelper () { }

        public string DatabaseDirectory
        {
            get {
                return Environment.GetFolderPath (Environment.SpecialFolder.Personal);
            }
        }

        public string TemporaryDirectory
        {
            get {
                // The cache folder is a child of the database folder and is only named here, never
                // created, so callers must create it before writing.
                return Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.Personal), "cache");
            }
        }
    }
}
