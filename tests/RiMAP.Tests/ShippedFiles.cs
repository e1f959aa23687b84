using System.IO;

namespace RiMAP.Tests
{
    /// <summary>
    /// The add-in opens the files it ships through Windows paths such as @"Resources\x.json" beside
    /// its assembly. On Linux that names a file whose name holds a backslash, so a test copies the
    /// shipped file (copied to the output from src/) to that name before the add-in reads it.
    /// </summary>
    internal static class ShippedFiles
    {
        internal static string Place(string windowsPath)
        {
            string folder = Path.GetDirectoryName(typeof(MainModule).Assembly.Location);
            string target = Path.Combine(folder, windowsPath);
            File.Copy(Path.Combine(folder, windowsPath.Replace('\\', '/')), target, true);
            return target;
        }
    }
}
