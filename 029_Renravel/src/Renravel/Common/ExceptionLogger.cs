namespace Renravel.Common
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;
    using System.Timers;
    using global::ICSharpCode.SharpZipLib.Zip;
    using Renravel.Common.Attribute;
    using Renravel.Common.Configuration;
    using Renravel.Common.ServiceLocation;
    using Renravel.Common.Utility;

    /// <summary>
    ///     Provides a static interface to a simple exception-logging system.
    /// </summary>
    public static class ExceptionLogger
    {
        /// <summary>
        /// Entries stay here until the next period starts; the flag HasBeenLogged keeps a flush
        /// from writing the same entry twice.
        /// </summary>
        private static readonly List<ExceptionDetail> Exceptions = new List<ExceptionDetail>();

        /// <summary>
        /// One fixed file in the temp folder shared by every period; TrimLog keeps it near 100 KB.
        /// </summary>
        private static readonly string LogPath = Path.Combine(Path.GetTempPath(), "VelroLorException.log");

        /// <summary>
        /// Serialises appends from the timer thread, the logging caller and background archiving,
        /// all of which may write log files.
        /// </summary>
        private static readonly object LogCriticalSection = new object();

        /// <summary>
        /// Fires every 5 seconds on a thread-pool thread and flushes pending entries, so a burst is
        /// written even if no later call arrives.
        /// </summary>
        private static readonly Timer m_callOutReset = new Timer(5000);

        /// <summary>
        /// Ticks of the local clock at the last accepted entry; zero at start, so the first call
        /// always opens a new period.
        /// </summary>
        private static long m_lastEntryTime;

        /// <summary>
        ///     Gets a read-only collection containing the <see cref="ExceptionDetail" /> objects
        ///     for any caught exceptions.
        /// </summary>
        public static ReadOnlyCollection<ExceptionDetail> ExceptionDetails
        {
            // Use MethodImplOptions.NoInlining to keep this method out of the stack trace
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new ReadOnlyCollection<ExceptionDetail>(Exceptions); }
        }

        /// <summary>
        ///     Gets or sets an <see cref="ILoggerDataProvider" /> for the surrounding
        ///     context.
        /// </summary>
        public static ILoggerDataProvider LoggerDataProvider
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        /// <summary>
        ///     Gets a value that indicates whether any exceptions are currently
        ///     available.
        /// </summary>
        public static bool HasExceptions
        {
            // Use MethodImplOptions.NoInlining to keep this method out of the stack trace
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Exceptions.Count > 0; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static ExceptionLogger()
        {
            // The timer starts before the handler is attached; an Elapsed raised in between has no
            // subscriber.
            m_callOutReset.Start();
            m_callOutReset.Elapsed += s_callOutReset_Elapsed;
        }

        #region Methods

        /// <summary>
        ///     Attempts to execute the specified action, catching and ignoring any exceptions that are thrown.
        /// </summary>
        /// <typeparam name="TResult">A type representing the result of the action.</typeparam>
        /// <param name="action">A function to attempt to execute.</param>
        /// <returns>The result of the action if the action completes successfully; <c>default(TResult)</c> if the action does not complete successfully.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TResult Try<TResult>(Func<TResult> action)
        {
            try
            {
                return action();
            }
            // Controlled exceptions: no logging required
            #pragma warning disable CC0004

            // ReSharper disable once EmptyGeneralCatchClause
            catch
                // ReSharper restore EmptyGeneralCatchClause
            {
                return default(TResult);
            }

            #pragma warning restore CC0004
        }

        /// <summary>
        ///     Logs an exception and a supplementary format string.
        /// </summary>
        /// <param name="caughtException">The <see cref="Exception" /> that was caught.</param>
        /// <param name="format">Format index for the <paramref name="formatParameters" />.</param>
        /// <param name="formatParameters">A collection of objects to be formatted, representing information about the surrounding context.</param>
        /// <returns><c>true</c>, so that a <c>catch ... when (ex.LogException(...))</c> clause runs its block.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [StringFormatMethod("format")]
        public static bool LogException(this System.Exception caughtException, string format, params object[] formatParameters)
        {
            bool isNewPeriod = false;
            // A gap of more than 500 ms ends the current period: e.g. entries at 0, 300 and 700 ms
            // share one period, one at 1300 ms starts another.
            if ((DateTime.Now - new DateTime(m_lastEntryTime)).TotalMilliseconds > 500)
            {
                // Flush out and start over if 500ms have passed since the last write time
                FlushExceptions();
                // Flush must come before Clear, otherwise entries not yet written would be lost.
                Clear();

                // 102400 KB is passed, so the byte limit is 102400 * 1024 = 104,857,600.
                lock (LogCriticalSection)
                    TrimLog(LogPath, 102400);
                isNewPeriod = true;
            }

            // Only add details if the same exception does not exist in the list already
            if (Exceptions.Any(detail => detail.CaughtException == caughtException))
                return true;

            // Populate the exception's stack trace through serialization fixups
            PopulateStackTrace(caughtException);

            // string.Format throws on a null or malformed format, and that throw reaches the
            // caller.
            ExceptionDetail currentDetail = new ExceptionDetail(caughtException, string.Format(format, formatParameters), null);

            // Only the first entry of a new writing period carries the logger data
            if (isNewPeriod && LoggerDataProvider != null)
            {
                // Second-level UTC stamp; ArchiveAndZip's ordinal sort of these names keeps the
                // oldest archives first.
                string timeStamp = DateTime.UtcNow.ToString("yyyyMMddHHmmss");
                // This sets the shared provider, so any detail still holding it sees the newest
                // archive path and timestamp.
                LoggerDataProvider.ArchiveFilePath =
                    Path.Combine(Path.GetTempPath(), "VelroLorException" + timeStamp + ".zip");
                LoggerDataProvider.Timestamp = currentDetail.Timestamp;
                currentDetail.LoggerDataProvider = LoggerDataProvider;
            }

            // The list is a plain List, so the add takes the lock the timer thread holds while
            // iterating it in a flush.
            lock (LogCriticalSection)
                Exceptions.Add(currentDetail);

            //reset Log Append Time;
            // ReSharper disable once RedundantAssignment
            m_callOutReset.Interval = m_callOutReset.Interval;
            // Recorded only for entries that were added; a duplicate that returned early does not
            // extend the period.
            m_lastEntryTime = DateTime.Now.Ticks;
            return true;
        }

        /// <summary>
        ///     Allows the caller to programmatically clear any caught exceptions.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Clear()
        {
            Exceptions.Clear();
        }

        /// <summary>
        ///     Creates and archives a zip file of exceptions for diagnostic purposes.
        /// </summary>
        /// <param name="exceptionDetails">ExceptionDetail to package and archive for currently open document.</param>
        /// <param name="loggerDataProvider">Log data provider return project details for currently open document.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ArchiveException(IEnumerable<ExceptionDetail> exceptionDetails,
            ILoggerDataProvider loggerDataProvider)
        {
            ISettings settings = ServiceFactory.Current.GetSingleton<ISettings>();

            // With the setting off nothing is archived; otherwise the work runs in the background
            // and this call returns at once.
            if (settings.ArchiveExceptions)
                BackgroundTaskUtil.ExecuteAsync(
                    () => ArchiveAndZip(exceptionDetails, loggerDataProvider)
                );
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void s_callOutReset_Elapsed(object sender, ElapsedEventArgs args)
        {
            FlushExceptions();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void FlushExceptions()
        {
            // The timer is disabled during the write and re-enabled afterwards, which also
            // restarts its 5-second count.
            m_callOutReset.Enabled = false;
            LogToFile(LogPath, Exceptions);
            m_callOutReset.Enabled = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WriteLogData(StreamWriter writer, ExceptionDetail detail)
        {
            try
            {
                writer.Write("=============================== Renravel Exception ");
                writer.Write(DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff tt zzz"));
                writer.WriteLine(" ===============================");

                if (detail.LoggerDataProvider != null)
                {
                    writer.WriteLine(detail.LoggerDataProvider.Data);
                    writer.Write(Environment.NewLine);
                }

                // Writes the formatted message, a newline, the exception's ToString, then two
                // newlines as a gap before the next entry.
                writer.Write("{0}{1}{2}{1}{1}", detail.FormattedMessage, Environment.NewLine, detail.CaughtException);
            }
            // ReSharper disable once EmptyGeneralCatchClause
            catch // cannot do logging here, becaus excption logger already uses synchronization primitives, which would cause a deadlock
            {
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void LogToFile(string path, IEnumerable<ExceptionDetail> logExceptions)
        {
            #pragma warning disable CC0004
            // ReSharper disable once EmptyGeneralCatchClause

            lock (LogCriticalSection)
                try
                {
                    // Append mode creates the file if it is missing; FileShare.Read lets readers
                    // open it while it is written.
                    using (FileStream file = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.Read))
                    using (StreamWriter log = new StreamWriter(file))
                    {
                        foreach (ExceptionDetail item in logExceptions)
                        {
                            if (item.HasBeenLogged)
                                continue;

                            WriteLogData(log, item);

                            // Set only after a successful write, so an entry whose write threw is
                            // tried again on the next flush.
                            item.HasBeenLogged = true;
                        }
                    }
                }
                catch // cannot do logging here, because excption logger already uses syncronization primitives, which would cause a deadlock
                {
                }

            #pragma warning restore CC0004
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void PopulateStackTrace(System.Exception caughtException)
        {
            // The cross-domain context matches the one the runtime uses when it marshals
            // exceptions.
            StreamingContext context = new StreamingContext(StreamingContextStates.CrossAppDomain);
            ObjectManager manager = new ObjectManager(null, context);
            SerializationInfo info = new SerializationInfo(caughtException.GetType(), new FormatterConverter());

            caughtException.GetObjectData(info, context);
            // Any nonzero id is accepted; the object manager needs one to register the object.
            manager.RegisterObject(caughtException, 1, info); // 1 is arbitrary and unimportant
            manager.DoFixups();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void TrimLog(string path, uint kiloBytes, bool snipFirstLine = true)
        {
            // Keeps the last max bytes: e.g. a 110,000,000-byte file with max 104,857,600 drops
            // the first 5,142,400 bytes.
            uint max = kiloBytes * 1024;
            if (File.Exists(path))
            {
                using (FileStream reader = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Write))
                {
                    long length = reader.Length;
                    if (length > max)
                    {
                        long offset = length - max;

                        reader.Position = offset;

                        // Advances to just past the next LF byte (10) so the kept part starts on a
                        // whole line; at end of stream the position stays at the end.
                        if (snipFirstLine)
                        {
                            // Find offset for character after the next LF
                            while ((offset = reader.ReadByte()) >= 0 && offset != 10)
                            {
                            }

                            // Update offset & position
                            offset = reader.Position;
                        }

                        // Reopens the same file to write from position 0 while the reader keeps
                        // reading further ahead, so the copy never overwrites unread bytes.
                        using (Stream writer = File.Open(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
                        {
                            reader.CopyTo(writer);
                            // Cuts off the stale tail left beyond the copied bytes.
                            writer.SetLength(length - offset);
                        }
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ArchiveAndZip(IEnumerable<ExceptionDetail> exceptionDetails,
            ILoggerDataProvider loggerdataprovider)
        {
            // Does nothing with no details, no provider or no project path.
            if (exceptionDetails.IsNotEmpty() && loggerdataprovider != null && loggerdataprovider.ProjectPath.IsNotEmpty())
            {
                // keep at most 5 archive files
                List<string> fileList = Directory.EnumerateFiles(Path.GetDirectoryName(loggerdataprovider.ArchiveFilePath))
                    .Where(path => Path.GetFileName(path).StartsWith("VelroLorException") && Path.GetExtension(path) == ".zip" )
                    .ToSortedList();

                if (fileList.Count() >= 5)
                {
                    // Deleting down to four leaves room for the archive made below, giving five in
                    // all.
                    int extraFiles = fileList.Count - 4; //Ensuring we delete ununsed file + set a max of 5 archive file
                    //Delete the oldest archives so that only 5 remain
                    if (extraFiles > 0)
                    {
                        for (int i = 0; i < extraFiles; i++)
                        {
                            string fileToDelete = fileList.FirstOrDefault();
                            if (fileToDelete.IsNotEmpty() && File.Exists(fileToDelete))
                            {
                                File.Delete(fileToDelete);
                                fileList.Remove(fileToDelete);
                            }
                        }
                    }
                }

                string path = loggerdataprovider.ProjectPath;
                FastZip compress = new FastZip();
                // Recursive zip of the whole project folder, with no file filter, written straight
                // to the archive path.
                compress.CreateZip(loggerdataprovider.ArchiveFilePath, path, true, string.Empty);

                string log = Path.GetFileNameWithoutExtension(loggerdataprovider.ArchiveFilePath);
                string tmpPath = Path.Combine(Path.GetTempPath(), log + ".log");

                // The details go to a separate log named after the archive, not the shared log,
                // including any detail already marked logged.
                lock (LogCriticalSection)
                    using (StreamWriter writer = new StreamWriter(tmpPath, true))
                        foreach (ExceptionDetail detail in exceptionDetails)
                            WriteLogData(writer, detail);

                ZipFile zipFile = new ZipFile(loggerdataprovider.ArchiveFilePath);
                zipFile.BeginUpdate();
                // The entry takes the file name only, so it sits at the archive root.
                zipFile.Add(tmpPath, Path.GetFileName(tmpPath));
                zipFile.CommitUpdate();
                zipFile.Close();

                if (File.Exists(tmpPath))
                {
                    File.Delete(tmpPath);
                }
            }
        }
        #endregion
    }
}
