/*
 * Appends timestamped log entries to a text file and renames the file aside once it reaches a size
 * limit. The public Write overloads all lead to the private Write. That method takes a spin lock
 * held in a static flag, resolves the file path once from FolderPath and FileName, and archives
 * the file if needed. It then builds the entry in a StringWriter and appends it. FileName must be
 * set before the first write, and FolderPath falls back to a Temp folder under application data.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace VelroLor.Framework.Application
{
    [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
    public class SimpleFileLog
    {
        /// <summary>
        /// Static, so every instance in the process shares one flag; 0 means free, 1 means held.
        /// </summary>
        private static int _lock;
        private string _folderPath;

        /// <summary>
        /// Resolved on the first write and kept, so later changes to FolderPath or FileName don't
        /// move it.
        /// </summary>
        private string _filePath;

        [SuppressMessage("ReSharper", "AutoPropertyCanBeMadeGetOnly.Global")]
        public string FileName { get; protected set; }

        public string FolderPath
        {
            get => _folderPath ?? (_folderPath = BuildDefaultFolderPath());
            set => _folderPath = value;
        }

        /// <summary>
        /// Zero or negative disables archiving; otherwise it is a byte limit checked before each
        /// write.
        /// </summary>
        public int MaxFileSize { get; set; }
        public bool HighlightError { get; set; }
        public bool ThreadSafe { get; set; }

        public SimpleFileLog()
        {
            _folderPath = null;
            MaxFileSize = 0;
            HighlightError = false;
            ThreadSafe = false;
        }

        public void Write(string message) => Write(message, EntryType.Information);

        public void Write(string message, EntryType entryType) => Write(message, null, entryType);

        public void Write(string message, Exception exception) => Write(message, exception, EntryType.Error);

        private void Write(string message, Exception exception, EntryType entryType)
        {
            try
            {
                // Acquired inside try so that finally releases it even when the write throws.
                SimpleLock.Acquire(ref _lock);

                if (_filePath == null)
                {
                    if (FileName == null)
                    {
                        throw new ApplicationException("Property FileName has not been set.");
                    }

                    _filePath = Path.Combine(FolderPath, FileName);
                }

                // With MaxFileSize 1000 and a 1000-byte file, the file is archived first and this
                // entry starts a new one.
                if (MaxFileSize > 0 && File.Exists(_filePath) && new FileInfo(_filePath).Length >= MaxFileSize)
                {
                    ArchiveFile();
                }

                using (var stringWriter = new StringWriter())
                {
                    // With HighlightError set, an Error entry reads "*** ERROR ***"; otherwise the
                    // plain enum name is used.
                    var displayEntryType = HighlightError && (entryType == EntryType.Error)
                        ? "*** " + entryType.ToString().ToUpper() + " ***"
                        : entryType.ToString();

                    stringWriter.WriteLine();
                    stringWriter.WriteLine("{0}  {1}:", DateTime.Now, displayEntryType);
                    stringWriter.WriteLine("{0}", message);
                    stringWriter.WriteLine();

                    if (exception != null)
                    {
                        WriteException(stringWriter, exception);
                    }

                    stringWriter.WriteLine();

                    File.AppendAllText(_filePath, stringWriter.ToString());
                }
            }
            catch (Exception e)
            {
                // Every failure, including the missing FileName check above, reaches callers
                // wrapped in one ApplicationException.
                throw new ApplicationException("Error writing to log file.", e);
            }
            finally
            {
                SimpleLock.Release(out _lock);
            }
        }

        private static string BuildDefaultFolderPath()
        {
            // A process running as SYSTEM uses the machine-wide data folder instead of a per-user
            // one.
            var specialFolder = Environment.UserName == "SYSTEM"
                ? Environment.SpecialFolder.CommonApplicationData
                : Environment.SpecialFolder.LocalApplicationData;

            var folderPath = Path.Combine(Environment.GetFolderPath(specialFolder), "Temp");

            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }

            return folderPath;
        }

        private static void WriteException(TextWriter writer, Exception exception)
        {
            // Writes the outer exception first, then each inner exception in turn until the chain
            // ends.
            do
            {
                writer.WriteLine(exception.Message);
                writer.WriteLine(exception.StackTrace);

                exception = exception.InnerException;
            }
            while (exception != null);
        }

        private void ArchiveFile()
        {
            // For a FileName of app.log, this gives app_ followed by the current date and 12-hour
            // time, then .log.
            const string format = "{0}_{1:yyyy-MM-dd_hh-mm-ss}{2}";

            var fileName = string.Format(format,
                Path.GetFileNameWithoutExtension(FileName),
                DateTime.Now,
                Path.GetExtension(FileName));

            // After the move, the next append creates a fresh file under the original name.
            File.Move(_filePath, _filePath.Replace(FileName, fileName));
        }

        public enum EntryType
        {
            Information,
            Warning,
            Error
        }
    }
}
