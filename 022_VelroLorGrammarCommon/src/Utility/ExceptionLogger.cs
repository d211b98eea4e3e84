/*
 * Appends a timestamped record of an exception and all of its inner exceptions to a fixed log file
 * in the temp directory.
 */
using System;
using System.IO;

namespace VelroLor.Grammar.Common.Utility
{
    public class ExceptionLogger
    {
        private static readonly string ExceptionLogPath = Path.Combine(Path.GetTempPath(), "VelroLorGrammarException.log");

        public static void LogException(Exception exception)
        {
            var stringWriter = new StringWriter();
            // The timestamp uses local time in the general date format of the current culture.
            stringWriter.WriteLine("[{0}]", DateTime.Now.ToString("G"));

            BuildExceptionStack(stringWriter, exception);

            stringWriter.WriteLine();

            File.AppendAllText(ExceptionLogPath, stringWriter.ToString());
        }

        private static void BuildExceptionStack(StringWriter stringWriter, Exception exception)
        {
            // Recursing first places the innermost exception at the top of the record, followed by
            // each outer one, each with its message, type and stack trace.
            if (exception.InnerException != null)
            {
                BuildExceptionStack(stringWriter, exception.InnerException);
            }

            stringWriter.WriteLine(exception.Message);
            stringWriter.WriteLine(exception.GetType());
            stringWriter.WriteLine();
            stringWriter.WriteLine(exception.StackTrace);
            stringWriter.WriteLine();
        }
    }
}
