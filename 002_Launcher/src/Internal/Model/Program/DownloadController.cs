/*
 * Downloads files over HTTP with a stall timeout, checks CRC32 hashes, unpacks archives, picks a
 * download mirror by weighted random choice and copies directory trees. CheckFilesIntegration is
 * the main path: it compares each release file of one type against what is on disk, collects a URL
 * to local path map of the files that are missing or changed, and passes it to DownloadFilesAsync.
 * DownloadFilesAsync starts one DownloadFileAsync per entry at the same time. All members are
 * static and share no state; each download creates and disposes its own web client.
 */
using Launcher.External;
using Launcher.Internal.Model.Types;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Launcher.Internal.Model.Program
{
    internal class DownloadController
    {
        /// <summary>
        /// Get file size from web server
        /// </summary>
        /// <param name="uri">address of file</param>
        /// <returns>long</returns>
        public static long GetSizeOfFileToDownload(string uri)
        {
            // A malformed address makes the Uri constructor throw UriFormatException before any
            // request is sent.
            return GetSizeOfFileToDownload(new Uri(uri));
        }

        /// <summary>
        /// Get file size from web server
        /// </summary>
        /// <param name="uri">address of file</param>
        /// <returns>long</returns>
        public static long GetSizeOfFileToDownload(Uri uri)
        {
            using (XWebClient webClient = new XWebClient())
            {
                // Opening a read stream is what fills ResponseHeaders. Convert.ToInt64 turns a
                // missing Content-Length header (null) into 0, so the caller cannot tell an
                // unknown size from an empty file.
                webClient.OpenRead(uri);
                return Convert.ToInt64(webClient.ResponseHeaders["Content-Length"]);
            }
        }
        
        /// <summary>
        /// Get available disk size
        /// </summary>
        /// <param name="path">file path</param>
        /// <returns>long</returns>
        public static long GetAvailableDiskSize(string path)
        {
            // Path.GetPathRoot returns an empty string for a relative path, and DriveInfo rejects
            // that, so the path must be rooted (for example C:\Games\file.zip gives C:\).
            DriveInfo driveInfo = new DriveInfo(Path.GetPathRoot(path));
            return driveInfo.AvailableFreeSpace;
        }
        
        /// <summary>
        /// Download file (async)
        /// </summary>
        /// <param name="url">url of file to download</param>
        /// <param name="downloadPlace">local path location and file name</param>
        /// <param name="progressNotification">notification of download progress</param>
        /// <param name="finishNotification">notification of download finish</param>
        /// <returns>async Task</returns>
        internal static Task DownloadFileAsync(string url, string downloadPlace, Action<DownloadInfo> progressNotification, Action finishNotification)
        {
            return DownloadFileAsync(new Uri(url), downloadPlace, progressNotification, finishNotification);
        }

        /// <summary>
        /// Every entry (key is the URL, value is the local path) starts downloading at once.
        /// finishNotification runs once per file, not once for the batch. The returned task faults
        /// if any single download throws.
        /// </summary>
        internal static Task DownloadFilesAsync(Dictionary<string, string> downloadFileInfo, Action<DownloadInfo> progressNotification, Action finishNotification)
        {
            return Task.WhenAll(downloadFileInfo.Select(doc => DownloadFileAsync(doc.Key, doc.Value, progressNotification, finishNotification)));
        }

        /// <summary>
        /// Download file (async)
        /// </summary>
        /// <param name="uri">file uri address</param>
        /// <param name="downloadPlace">local path location and file name</param>
        /// <param name="progressNotification">notification of download progress</param>
        /// <param name="finishNotification">notification of download finish</param>
        /// <remarks>Timeout | Exception</remarks>
        internal static async Task DownloadFileAsync(Uri uri, string downloadPlace, Action<DownloadInfo> progressNotification, Action finishNotification)
        {
            // One shared DownloadInfo is changed in place on every progress event, so
            // progressNotification receives the same object each time.
            using (var webClient = new XWebClient())
            {
                var stopwatch = new Stopwatch();
                var timeout = TimeSpan.FromSeconds(30);
                DateTime? lastReceived = null;
                var downloadInfo = new DownloadInfo();

                webClient.DownloadProgressChanged += (s, e) =>
                {
                    // lastReceived stays null until the first progress event. The stall check
                    // below only starts counting after that event.
                    lastReceived = DateTime.Now;
                    downloadInfo.BytesReceived = e.BytesReceived;
                    downloadInfo.TotalBytesToReceive = e.TotalBytesToReceive;
                    downloadInfo.Percentage = e.ProgressPercentage;
                    // TotalSecond is measured from stopwatch.Start, so it counts time since the
                    // request began and not time since the last event.
                    downloadInfo.TotalSecond = stopwatch.Elapsed.TotalSeconds;
                    progressNotification(downloadInfo);
                };
                webClient.DownloadFileCompleted += (s, e) =>
                {
                    // finishNotification runs whenever the client raises its completion event.
                    // This is separate from the exceptions this method throws further down.
                    finishNotification();
                };
                stopwatch.Start();

                Task t = webClient.DownloadFileTaskAsync(uri, downloadPlace);

                // Each pass waits at most one second, or less if the download ends first. The loop
                // exits either when the task ends or when 30 seconds have passed since the last
                // progress event. Example: last progress at 10 s and a check at 41 s gives a lag
                // of 31 s, so the loop breaks. If no progress event ever fires, the loop waits for
                // the task with no limit.
                while (!(t.IsCompleted || t.IsCanceled || (t.Exception != null)))
                {
                    await Task.WhenAny(Task.Delay(1 * 1000), t);
                    if (lastReceived is null) continue;
                    TimeSpan? receiveLag = DateTime.Now - lastReceived;
                    if (receiveLag < timeout) continue;
                    break;
                }

                var exception = t.Exception;
                // cancelled is true only when the loop left through the stall break: the task has
                // not completed and has no exception.
                var cancelled = !t.IsCompleted && exception is null;
                if (cancelled)
                {
                    webClient.CancelAsync();
                    stopwatch.Stop();
                }
                if (cancelled || exception != null)
                {
                    // Removes the partial file. Up to five attempts are made, with a one-second
                    // pause after each of the first four failures, because the file can stay
                    // locked briefly after cancellation. A file that still cannot be deleted is
                    // left in place without an error.
                    int fails = 0;
                    while (true)
                    {
                        try
                        {
                            File.Delete(downloadPlace);
                            break;
                        }
                        catch
                        {
                            if (++fails >= 5) break;
                            await Task.Delay(1 * 1000);
                        }
                    }
                }
                // An inner download exception takes precedence over the timeout message when both
                // could apply.
                if (exception != null)
                    throw new System.Exception("Failed to download file", exception);
                if (cancelled)
                    throw new System.Exception($"Failed to download file (timeout reached: {timeout})");
            }
        }

        /// <summary>
        /// Each CRC32 byte becomes two lowercase hex digits, in order (bytes 0x1A, 0x0F give
        /// "1a0f"). The comparison ignores case, so an uppercase expected hash also matches. The
        /// file is opened with FileMode.Open, so a missing file throws instead of returning false.
        /// </summary>
        public static bool CheckFileHash(string hash, string file)
        {
            using (var crc32 = new Crc32())
            {
                var zipHash = string.Empty;
                using (var fileStream = new FileStream(file, FileMode.Open))
                {
                    zipHash = crc32.ComputeHash(fileStream).Aggregate(zipHash, (current, b) => current + b.ToString("x2"));
                }

                return string.Equals(zipHash, hash, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Unzip archive (SevenZip library)
        /// </summary>
        /// <param name="sourceArchive">archive path</param>
        /// <param name="destinationDirectory">destination directory</param>
        /// <param name="progressNotification">notification of percent done</param>
        /// <param name="finishNotification">notification of operation finish</param>
        internal static void ArchiveDecompression(string sourceArchive, string destinationDirectory, Action<byte> progressNotification, Action finishNotification)
        {
            // The method returns as soon as extraction starts. The extractor disposes itself in
            // the finish handler before notifying, so callers must not dispose or reuse it.
            var extractor = new SevenZip.SevenZipExtractor(sourceArchive);

            extractor.Extracting += (sender, args) =>
            {
                progressNotification(args.PercentDone);
            };
            extractor.ExtractionFinished += (sender, args) =>
            {
                extractor.Dispose();
                finishNotification();
            };
            extractor.BeginExtractArchive(destinationDirectory);
        }

        /// <summary>
        /// Get mirror address by balance
        /// </summary>
        /// <param name="mirrors">list of mirrors</param>
        /// <returns>mirror</returns>
        public static Mirror GetMirrorAddress(List<Mirror> mirrors)
        {
            // Weighted pick: balance values are summed in list order, and the first mirror whose
            // running sum passes the random number wins. Example: balances 0.5, 0.3, 0.2 and a
            // random value of 0.6 give sums of 0.5 (no) and then 0.8 (yes), so the second mirror
            // is chosen. If the random value is at or above the total, the last mirror stays
            // selected.
            float mirrorBalanceValue = 0;
            Mirror selectedMirror = mirrors.Last();
            double randomNumber = Utility.RandomNumber();
            foreach (var mirror in mirrors)
            {
                mirrorBalanceValue += mirror.BalanceValue;
                if (randomNumber < mirrorBalanceValue)
                {
                    selectedMirror = mirror;
                    break;
                }
            }

            // Check selected random mirror accessibility
            if (!Utility.CheckForInternetConnection(new Uri(selectedMirror.Url)))
            {
                // An unreachable mirror is removed from the caller's own list, and the choice is
                // made again among the rest. The method throws only when the last remaining mirror
                // is also unreachable.
                if(mirrors.Count == 1) throw new System.Exception("No download mirror available");
                mirrors.Remove(selectedMirror);
                return GetMirrorAddress(mirrors);
            }

            return selectedMirror;
        }

        /// <summary>
        /// Nothing is awaited until every file has been checked. The method returns the URL to path
        /// map of the files it downloaded, which is empty when everything already matched.
        /// </summary>
        public static async Task<Dictionary<string, string>> CheckFilesIntegration(Simulator simulator, string fileType)
        {
            var downloadFilesInfo = new Dictionary<string, string>();

            foreach (var file in simulator.Release.Files)
            {
                if (!file.Type.Equals(fileType)) continue;
                // "gamepack" files go under the simulator user-files folder in Documents. Every
                // other type is placed next to the simulator executable, in its parent directory.
                var baseDirectory = fileType.Equals("gamepack") ? ProgramController.SimulatorUserFiles() : Directory.GetParent(simulator.Path).FullName;
                var destinationFilePath = Path.Combine(baseDirectory, file.FilePath);
                // Rejects release paths such as ..\..\x that would resolve outside the chosen base
                // directory.
                if (!IsInsideDirectory(baseDirectory, destinationFilePath))
                    throw new System.Exception($"File path is outside of the destination directory: {file.FilePath}");

                if (File.Exists(destinationFilePath))
                {
                    if (Md5Utils.FileMatched(destinationFilePath, file.FileCrc32Hash)) continue;
                    // The remote URL is the configured download address plus the version, a slash
                    // and the relative path, with double backslashes reduced to single ones.
                    // Dictionary.Add throws if two files produce the same URL. The parent
                    // directory is created before the download writes there.
                    downloadFilesInfo.Add(Properties.Settings.Default.DownloadAddress + simulator.Version + "/" + file.FilePath.Replace(@"\\", @"\"), destinationFilePath);
                    Directory.CreateDirectory(Directory.GetParent(destinationFilePath).FullName);
                }
                else
                {
                    downloadFilesInfo.Add(Properties.Settings.Default.DownloadAddress + simulator.Version + "/" + file.FilePath.Replace(@"\\", @"\"), destinationFilePath);
                    Directory.CreateDirectory(Directory.GetParent(destinationFilePath).FullName);
                }
            }

            await DownloadFilesAsync(downloadFilesInfo, delegate { }, delegate { });

            return downloadFilesInfo;
        }

        private static bool IsInsideDirectory(string baseDirectory, string path)
        {
            // A trailing separator is forced onto the base path so that C:\Game does not count as
            // containing C:\GameX. Both sides are made absolute first, so ".." segments are
            // resolved before the prefix test. An empty base means the current directory.
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Copy directory (recursive)
        /// </summary>
        /// <param name="sourcePath">source directory</param>
        /// <param name="destinationPath">destination directory</param>
        /// <param name="deleteSource">flag to delete source directory</param>
        public static async Task CopyTree(string sourcePath, string destinationPath, bool deleteSource)
        {
            Directory.CreateDirectory(destinationPath);
            DirectoryInfo sourceDirectoryInfo = new DirectoryInfo(sourcePath);

            // All subdirectories are created first, so each file copy below always has an existing
            // parent folder.
            foreach (var subDirectoryPath in Directory.GetDirectories(sourceDirectoryInfo.FullName, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(subDirectoryPath.Replace(sourceDirectoryInfo.FullName, destinationPath));

            foreach (var path in Directory.GetFiles(sourcePath, "*.*", SearchOption.AllDirectories))
            {
                // The test is a case-sensitive substring match on the whole path, not just the
                // file name. With deleteSource, skipped files are still removed later by the
                // recursive Directory.Delete.
                if (!path.Contains("Desktop.ini"))
                {
                    // The destination comes from replacing every occurrence of sourcePath in the
                    // full path string.
                    await CopyFileAsync(path, path.Replace(sourcePath, destinationPath));
                    if (deleteSource)
                    {
                        File.Delete(path);
                    }
                }
            }
            
            if (deleteSource)
            {
                Directory.Delete(sourceDirectoryInfo.FullName, true);
            }
        }
        
        public static async Task CopyFileAsync(string sourcePath, string destinationPath)
        {
            // File.Create truncates an existing destination, so copies always overwrite. A missing
            // source throws from File.Open before the destination is touched.
            using (Stream source = File.Open(sourcePath, FileMode.Open))
            {
                using (Stream destination = File.Create(destinationPath))
                {
                    await source.CopyToAsync(destination);
                }
            }
        }
        
        
        /// <summary>
        /// This is the blocking twin of CopyFileAsync, with the same overwrite and missing-source
        /// behaviour.
        /// </summary>
        public static void CopyFile(string sourcePath, string destinationPath)
        {
            using (Stream source = File.Open(sourcePath, FileMode.Open))
            {
                using (Stream destination = File.Create(destinationPath))
                {
                    source.CopyTo(destination);
                }
            }
        }
    }
}
