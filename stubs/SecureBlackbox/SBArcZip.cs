// Stand-in for SecureBlackbox's SBArcZip.TElZipWriter: writes a zip archive of files and folders with the framework's
// System.IO.Compression.ZipArchive.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace SBArcZip
{
    /// <summary>A folder inside the archive.</summary>
    public class TElZipArchiveDirectoryEntry
    {
        internal TElZipArchiveDirectoryEntry(string path)
        {
            Path = path;
        }

        /// <summary>The folder's path inside the archive, ending with '/'; empty for the root.</summary>
        internal string Path { get; }
    }

    public class TElZipWriter : IDisposable
    {
        // Entries added and not yet written: path inside the archive, file on disk (null for a folder).
        private readonly List<KeyValuePair<string, string>> m_pending = new List<KeyValuePair<string, string>>();
        private FileStream m_stream;
        private ZipArchive m_archive;

        /// <summary>Starts a new, empty archive.</summary>
        public void CreateArchive()
        {
            m_pending.Clear();
        }

        /// <summary>Opens the archive file; entries are written to it by UpdateCompression and EndCompression.</summary>
        public void BeginCompression(string fileName)
        {
            m_stream = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite);
            m_archive = new ZipArchive(m_stream, ZipArchiveMode.Create, true);
        }

        /// <summary>Adds a folder at the archive's root.</summary>
        public TElZipArchiveDirectoryEntry MakeDir(string name)
        {
            var path = name.TrimEnd('/', '\\') + "/";
            m_pending.Add(new KeyValuePair<string, string>(path, null));
            return new TElZipArchiveDirectoryEntry(path);
        }

        /// <summary>Adds the files and folders under the folder on disk, below the archive folder.</summary>
        public void AddDirContents(TElZipArchiveDirectoryEntry dir, string path)
        {
            foreach (var sub in Directory.GetDirectories(path))
            {
                var entry = new TElZipArchiveDirectoryEntry(dir.Path + System.IO.Path.GetFileName(sub) + "/");
                m_pending.Add(new KeyValuePair<string, string>(entry.Path, null));
                AddDirContents(entry, sub);
            }
            foreach (var file in Directory.GetFiles(path))
                m_pending.Add(new KeyValuePair<string, string>(dir.Path + System.IO.Path.GetFileName(file), file));
        }

        /// <summary>Adds a file at the archive's root.</summary>
        public void Add(string fileName)
        {
            m_pending.Add(new KeyValuePair<string, string>(Path.GetFileName(fileName), fileName));
        }

        /// <summary>Writes the entries added since the last call.</summary>
        public void UpdateCompression()
        {
            foreach (var item in m_pending)
            {
                var entry = m_archive.CreateEntry(item.Key, CompressionLevel.Optimal);
                if (item.Value == null)
                    continue;
                entry.LastWriteTime = File.GetLastWriteTime(item.Value);
                using (var input = new FileStream(item.Value, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var output = entry.Open())
                {
                    input.CopyTo(output);
                }
            }
            m_pending.Clear();
        }

        /// <summary>Writes what is left and closes the archive file.</summary>
        public void EndCompression()
        {
            UpdateCompression();
            Close();
        }

        private void Close()
        {
            m_archive?.Dispose();
            m_archive = null;
            m_stream?.Dispose();
            m_stream = null;
        }

        public void Dispose()
        {
            Close();
        }
    }
}
