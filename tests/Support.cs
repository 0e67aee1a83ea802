using System;
using System.IO;
using System.Threading;
using Xunit;

// The device, Mvx and the data folder are one per process, as on a phone.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TellaVan.Tests
{
    public static class DataFolder
    {
        /// <summary>
        /// A new empty data folder (Environment.SpecialFolder.Personal) for this process.
        /// </summary>
        public static string New()
        {
            var folder = Path.Combine(Path.GetTempPath(), "tellavan-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", folder);
            return folder;
        }
    }

    public static class Until
    {
        public static void True(Func<bool> condition, int seconds = 20)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < until, "timed out");
                Thread.Sleep(50);
            }
        }
    }
}
