using System;
using System.IO;

namespace Da.Tests
{
    /// <summary>Writes small .xer files for the tests into a fresh temporary folder.</summary>
    public sealed class XerTestFiles : IDisposable
    {
        public string Folder { get; } = Directory.CreateTempSubdirectory("da-tests-").FullName;

        public string Write(string name, params string[] lines)
        {
            var path = Path.Combine(Folder, name);
            File.WriteAllText(path, string.Join("\r\n", lines) + "\r\n");
            return path;
        }

        public void Dispose() => Directory.Delete(Folder, true);
    }
}
