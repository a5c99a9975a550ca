using System.IO;

namespace RFC
{
    /// <summary>The folder where the program keeps its temporary files.</summary>
    public static class TemporaryPersistence
    {
        /// <summary>The user's temporary folder, without a trailing separator.</summary>
        public static string getTemporaryDirectory() => Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
    }
}
