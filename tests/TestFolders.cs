using System;
using System.IO;

// Throw-away folders for the tests, under the system temp folder.
static class TestFolders
{
    public static string New()
    {
        string dir = Path.Combine(Path.GetTempPath(), "brinerio-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }
}
