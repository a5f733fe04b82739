/*
 * Makes a uniquely named folder under the temp path for the settings code to use, and on Dispose
 * deletes it with all its contents, ignoring any failure.
 */
using System;
using System.IO;
using ClassLib.Core;

namespace ClassLib.Tests
{
    // points CAppSettings.AppDataFolder at a fresh folder for one test
    public sealed class TempAppData : IDisposable
    {
        public readonly string Folder;

        public TempAppData()
        {
            // The trailing separator lets callers append file names by plain concatenation.
            Folder = Path.Combine(Path.GetTempPath(), "mt4em-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(Folder);
            CAppSettings.AppDataFolder = Folder;
        }

        public void Dispose()
        {
            try { Directory.Delete(Folder, true); } catch { }
        }
    }
}
