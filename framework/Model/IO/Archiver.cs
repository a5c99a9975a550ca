using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace RFC.IO
{
    /// <summary>The backup of the file about to be overwritten could not be made; nothing was written.</summary>
    public class ArchiverBackupException : Exception
    {
        public ArchiverBackupException(string message, Exception inner = null) : base(message, inner) { }
    }

    /// <summary>The archive could not be written; the file is as it was.</summary>
    public class ArchiverWriteException : Exception
    {
        public ArchiverWriteException(string message, Exception inner = null) : base(message, inner) { }
    }

    public static class FileExtension
    {
        public static bool exists_and_is_readonly(string path) =>
            File.Exists(path) && (File.GetAttributes(path) & FileAttributes.ReadOnly) != 0;
    }

    /// <summary>
    /// One project file holding named entries (the project XML, the geometry, textures ...) as a zip archive.
    /// Entries are held in memory from open_at until the archive is written by a save transaction.
    /// </summary>
    public class Archiver : IDisposable
    {
        private readonly Dictionary<string, byte[]> _entries = new Dictionary<string, byte[]>();

        private Archiver()
        {
            files = new ArchiveFiles(this);
            database = new GeometryDatabase(this);
        }

        /// <summary>The entry names; <c>files -= names</c> removes those entries.</summary>
        public ArchiveFiles files { get; set; }

        /// <summary>The binary geometry (meshes) written apart from the geometry entry.</summary>
        public GeometryDatabase database { get; }

        /// <summary>Reads the archive at path; a file that does not exist gives an empty archive when create is set.</summary>
        public static Archiver open_at(string path, bool create)
        {
            var archive = new Archiver();
            if (!File.Exists(path))
            {
                if (!create)
                    throw new FileNotFoundException("No such file", path);
                return archive;
            }
            using (var zip = ZipFile.OpenRead(path))
                foreach (ZipArchiveEntry e in zip.Entries)
                    using (var s = e.Open())
                    using (var m = new MemoryStream())
                    {
                        s.CopyTo(m);
                        archive._entries[e.FullName] = m.ToArray();
                    }
            return archive;
        }

        /// <summary>
        /// Runs the transaction on the archive at path (or a new one) and writes it back. The old file is copied
        /// to path.bak first and put back when the transaction or the writing fails; the backup is deleted once
        /// the file is written or restored.
        /// </summary>
        public static void save_transaction_with_backup(string path, Action<Archiver> transaction)
        {
            string backup = path + ".bak";
            Archiver archive;
            try
            {
                archive = open_at(path, true);
                if (File.Exists(path))
                    File.Copy(path, backup, true);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is InvalidDataException)
            {
                throw new ArchiverBackupException(ex.Message, ex);
            }

            try
            {
                transaction(archive);
                archive.write(path);
            }
            catch (Exception ex)
            {
                if (File.Exists(backup))
                {
                    File.Copy(backup, path, true);
                    File.Delete(backup);
                }
                throw new ArchiverWriteException(ex.Message, ex);
            }
            finally
            {
                archive.Dispose();
            }
            File.Delete(backup);
        }

        public bool file_exists(string key) => _entries.ContainsKey(key);

        /// <summary>A stream reading the entry.</summary>
        public Stream deserialize(string key)
        {
            if (!_entries.TryGetValue(key, out byte[] data))
                throw new FileNotFoundException("No such entry in the archive", key);
            return new MemoryStream(data, false);
        }

        /// <summary>Sets the entry to what the writer writes.</summary>
        public void serialize(string key, Action<Stream> writer)
        {
            using (var m = new MemoryStream())
            {
                writer(m);
                _entries[key] = m.ToArray();
            }
        }

        public void create_file_from_file(string key, string path) => _entries[key] = File.ReadAllBytes(path);

        public void remove(string key) => _entries.Remove(key);

        internal IEnumerable<string> keys => _entries.Keys;

        private void write(string path)
        {
            string temp = path + ".tmp";
            using (var zip = ZipFile.Open(temp, ZipArchiveMode.Create))
                foreach (var kv in _entries)
                    using (var s = zip.CreateEntry(kv.Key).Open())
                        s.Write(kv.Value, 0, kv.Value.Length);
            File.Copy(temp, path, true);
            File.Delete(temp);
        }

        public void Dispose() { }
    }

    /// <summary>The names of an archive's entries.</summary>
    public class ArchiveFiles
    {
        private readonly Archiver _archive;

        public ArchiveFiles(Archiver archive)
        {
            _archive = archive;
        }

        public IEnumerable<string> Names => _archive.keys.ToList();

        public static ArchiveFiles operator -(ArchiveFiles files, IEnumerable<string> names)
        {
            foreach (string n in names)
                files._archive.remove(n);
            return files;
        }
    }

    /// <summary>Binary records by ID kept in an archive, under "database/".</summary>
    public class GeometryDatabase
    {
        private const string PREFIX = "database/";
        private readonly Archiver _archive;

        public GeometryDatabase(Archiver archive)
        {
            _archive = archive;
        }

        public bool contains(string id) => _archive.file_exists(PREFIX + id);

        public void store(string id, Action<Stream> writer) => _archive.serialize(PREFIX + id, writer);

        public Stream load(string id) => _archive.deserialize(PREFIX + id);

        /// <summary>Removes every record whose ID is not kept.</summary>
        public void keep_only(ICollection<string> ids)
        {
            foreach (string key in _archive.keys.Where(k => k.StartsWith(PREFIX) && !ids.Contains(k.Substring(PREFIX.Length))).ToList())
                _archive.remove(key);
        }
    }
}
