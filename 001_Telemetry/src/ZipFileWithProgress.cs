using System;
using System.IO;
using System.Linq;
using System.IO.Compression;
namespace Telemetry
{
    internal static class ZipFileWithProgress
    {
        /// <summary>
        /// Zips every file under sourceDirectoryName, subfolders included, into a new archive.
        /// Create mode fails if the destination already exists, so callers must remove it first. If
        /// the folder holds no files, totalBytes is 0 and no progress is ever reported.
        /// </summary>
        public static void CreateFromDirectory(string sourceDirectoryName, string destinationArchiveFileName, IProgress<double> progress)
        {

            //Get the full target path
            sourceDirectoryName = Path.GetFullPath(sourceDirectoryName);

            //Get all of the files in the directory
            var files = new DirectoryInfo(sourceDirectoryName).GetFiles("*", SearchOption.AllDirectories);

            //Tally up the total size of the files to be written to the archive
            double totalBytes = files.Sum(f => f.Length);
            // Shared by every entry's progress callback. Dividing by totalBytes, which is a
            // double, keeps the ratio fractional; with 3 files of 100 bytes, finishing the second
            // reports 200/300 = 0.667.
            long currentBytes = 0;

            //Open a Zip archive for writing
            using (ZipArchive archive = ZipFile.Open(destinationArchiveFileName, System.IO.Compression.ZipArchiveMode.Create))
            {

                //Iterate through all of the files in the selected directory
                foreach (FileInfo file in files)
                {

                    //Make sure we are using the entry names are set to be proper relative paths in case we are working with sub directories
                    string entryName = file.FullName.Substring(sourceDirectoryName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Length + 1);

                    //Create our new entry in the archive
                    ZipArchiveEntry archiveEntry = archive.CreateEntry(entryName);

                    //Set the date of our new entry to match the source file
                    archiveEntry.LastWriteTime = file.LastWriteTime;

                    //Open the source file for reading
                    using (Stream sourceFileStream = File.OpenRead(file.FullName))
                    {

                        //Open the file in the archive for writing
                        using (Stream entryStream = archiveEntry.Open())
                        {


                            //Create a stream that will report progress when we pass a new BasicProgress which holds our delegate code
                            using (Stream sourceFileStreamWithProgress = new StreamWithProgress(sourceFileStream, new BasicProgress<int>((int i) =>
                            {
                                //We need to keep track of how many bytes we have written to the archive so that we can report progress for the entire set of files
                                currentBytes += i;

                                //Report progress as a total of all bytes in the selected files this will mean our progress will cotinue to increase with each new file we work with
                                progress.Report(currentBytes / totalBytes);
                            }), null))
                            {
                                // Each callback adds only the bytes of this read, so the running
                                // total carries across files and the reported fraction climbs from
                                // 0 toward 1 over the whole archive.
                                sourceFileStreamWithProgress.CopyTo(entryStream);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Calls the handler synchronously on the reporting thread. Unlike Progress&lt;T&gt;, it does
    /// not post to a captured context, so the shared byte counter is updated in read order.
    /// </summary>
    internal class BasicProgress<T> : IProgress<T>
    {
        private readonly Action<T> _handler;
        public BasicProgress(Action<T> handler)
        {
            _handler = handler;
        }

        void IProgress<T>.Report(T value)
        {
            _handler(value);
        }
    }

    /// <summary>
    /// Read-through wrapper that reports the byte count of each Read and Write call. The caller
    /// disposes the inner stream.
    /// </summary>
    internal class StreamWithProgress : Stream
    {
        private readonly Stream _innerStream;
        private readonly IProgress<int> _readProgress;
        private readonly IProgress<int> _writeProgress;

        public StreamWithProgress(Stream innerStream, IProgress<int> readProgress, IProgress<int> writeProgress)
        {
            _innerStream = innerStream;
            _readProgress = readProgress;
            _writeProgress = writeProgress;
        }

        public override bool CanRead { get { return _innerStream.CanRead; } }
        public override bool CanSeek { get { return _innerStream.CanSeek; } }
        public override bool CanWrite { get { return _innerStream.CanWrite; } }
        public override long Length { get { return _innerStream.Length; } }
        public override long Position
        {
            get { return _innerStream.Position; }
            set { _innerStream.Position = value; }
        }

        public override void Flush()
        {
            _innerStream.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int bytesRead = _innerStream.Read(buffer, offset, count);
            _readProgress?.Report(bytesRead);
            return bytesRead;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return _innerStream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            _innerStream.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _innerStream.Write(buffer, offset, count);
            _writeProgress?.Report(count);
        }
    }
}
