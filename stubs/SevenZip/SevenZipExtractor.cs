// Stand-in for SevenZipSharp's SevenZipExtractor (not served here): only the members that
// DownloadController calls; the extraction itself is handed to SharpCompress (7z and zip).
using System;
using System.Linq;
using System.Threading.Tasks;
using SharpCompress.Archives;
using SharpCompress.Common;

namespace SevenZip
{
    /// <summary>
    /// Progress of an extraction
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(byte percentDone)
        {
            this.PercentDone = percentDone;
        }

        public byte PercentDone { get; }
    }

    /// <summary>
    /// Extracts an archive in the background
    /// </summary>
    public sealed class SevenZipExtractor : IDisposable
    {
        private readonly IArchive archive;

        public SevenZipExtractor(string archiveFullName)
        {
            this.archive = ArchiveFactory.Open(archiveFullName);
        }

        public event EventHandler<ProgressEventArgs> Extracting;

        public event EventHandler<EventArgs> ExtractionFinished;

        /// <summary>
        /// Extract every entry into the directory (full paths, overwrite) on a background thread
        /// </summary>
        public void BeginExtractArchive(string directory)
        {
            Task.Run(() =>
            {
                try
                {
                    var entries = this.archive.Entries.Where(entry => !entry.IsDirectory).ToList();
                    for (var i = 0; i < entries.Count; i++)
                    {
                        entries[i].WriteToDirectory(directory, new ExtractionOptions { ExtractFullPath = true, Overwrite = true });
                        this.Extracting?.Invoke(this, new ProgressEventArgs((byte)((i + 1) * 100 / entries.Count)));
                    }
                }
                finally
                {
                    this.ExtractionFinished?.Invoke(this, EventArgs.Empty);
                }
            });
        }

        public void Dispose()
        {
            this.archive.Dispose();
        }
    }
}
