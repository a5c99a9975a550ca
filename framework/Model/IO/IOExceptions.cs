using System;

namespace RFC.IOCore
{
    /// <summary>A project file could not be read; the message tells the user why.</summary>
    public class LoadException : Exception
    {
        public LoadException(string message) : base(message) { }
    }

    /// <summary>A project file could not be written; the message tells the user why.</summary>
    public class SaveException : Exception
    {
        public SaveException(string message) : base(message) { }
    }
}
