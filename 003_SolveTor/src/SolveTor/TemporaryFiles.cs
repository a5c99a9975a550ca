/*
 * Tracks temporary file paths so they can be deleted later. The methods take extensions, but every
 * path goes into one shared set, so deleting by extension deletes every tracked file. Delete
 * removes one path from disk if it exists and stops tracking it. The DeleteAll overloads delete
 * whatever still exists and then empty the set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;



namespace SolveTor
{
    public class TemporaryFiles
    {
        private HashSet<string> _misc = new HashSet<string>();
        public string DefaultFileDir { get; private set; }

        public TemporaryFiles(string dir)
        {
            // A null directory is stored as an empty string.
            DefaultFileDir = dir == null ? "" : dir;
        }

        public void Add(string filepath)
        {
            // Null paths are ignored. The set ignores duplicates, so a path added twice is tracked
            // once.
            if (filepath == null) return;
            string ext = Alphaleonis.Win32.Filesystem.Path.GetExtension(filepath);
            if (ext.Length > 0)
            {
                // The extension loses its dots, so ".tmp" becomes "tmp", but this has no effect on
                // where the path is stored.
                ext = ext.Replace(".", string.Empty);
            }
            var collection = GetCollection(ext);
            collection.Add(filepath);
        }

        public void Delete(string filepath)
        {
            if (filepath == null) return;
            string ext = Alphaleonis.Win32.Filesystem.Path.GetExtension(filepath);
            if (ext.Length > 0)
            {
                ext = ext.Replace(".", string.Empty);
            }
            var collection = GetCollection(ext);
            if (Alphaleonis.Win32.Filesystem.File.Exists(filepath))
            {
                Alphaleonis.Win32.Filesystem.File.Delete(filepath);
            }
            // The path stops being tracked whether or not the file was still on disk.
            collection.Remove(filepath);
        }

        public void DeleteAll(string fileextension)
        {
            if (fileextension == null) return;
            // The extension does not pick the files: all tracked paths are deleted and the set is
            // cleared.
            var collection = GetCollection(fileextension);
            foreach (var file in collection)
            {
                if (Alphaleonis.Win32.Filesystem.File.Exists(file))
                {
                    Alphaleonis.Win32.Filesystem.File.Delete(file);
                }
            }
            collection.Clear();
        }

        public void DeleteAll()
        {
            Clear(_misc);
        }

        private void Clear(HashSet<string> c)
        {
            foreach (var file in c)
            {
                if (Alphaleonis.Win32.Filesystem.File.Exists(file))
                {
                    Alphaleonis.Win32.Filesystem.File.Delete(file);
                }
            }
            c.Clear();
        }

        private HashSet<string> GetCollection(string extension)
        {
            // Every extension maps to the same set.
            return _misc;
        }
    }
}
