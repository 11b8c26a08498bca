// Stand-in for the SevenZipExtractor package, which the registry does not serve: only the members
// Lief calls, with reading and extracting archives handed on to SharpCompress.
using System;
using System.Collections.Generic;
using System.Linq;
using SharpCompress.Archives;

namespace SevenZipExtractor
{
    /// <summary>
    /// The archive formats that ArchiveFile opens. Lief offers each member's name as a file
    /// extension, so only formats whose name is also their extension are listed.
    /// </summary>
    public enum KnownSevenZipFormat
    {
        Zip,
        Rar,
        Tar
    }

    /// <summary>
    /// An archive on disk, opened by its content rather than its extension.
    /// </summary>
    public class ArchiveFile : IDisposable
    {
        private readonly IArchive archive;

        public ArchiveFile(string archiveFilePath)
        {
            archive = ArchiveFactory.OpenArchive(archiveFilePath);
            Entries = archive.Entries.Select(entry => new Entry(entry)).ToList();
        }

        public IList<Entry> Entries { get; }

        public void Dispose()
        {
            archive.Dispose();
        }
    }

    /// <summary>
    /// One file or folder inside an archive.
    /// </summary>
    public class Entry
    {
        private readonly IArchiveEntry entry;

        internal Entry(IArchiveEntry entry)
        {
            this.entry = entry;
        }

        public bool IsFolder => entry.IsDirectory;

        /// <summary>
        /// The entry's path inside the archive.
        /// </summary>
        public string FileName => entry.Key;

        /// <summary>
        /// Writes the entry's contents to the file at fileName.
        /// </summary>
        public void Extract(string fileName)
        {
            entry.WriteToFile(fileName);
        }
    }
}
