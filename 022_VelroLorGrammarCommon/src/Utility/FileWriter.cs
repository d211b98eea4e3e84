/*
 * Writes text to a file, first creating its directory when the path names one, and overwrites any
 * existing file.
 */
using System.IO;

namespace VelroLor.Grammar.Common.Utility
{
    public class FileWriter
    {
        public static void Write(string outputFilePath, string outputContent)
        {
            var directory = Path.GetDirectoryName(outputFilePath);
            if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
            File.WriteAllText(outputFilePath, outputContent);
        }
    }
}
