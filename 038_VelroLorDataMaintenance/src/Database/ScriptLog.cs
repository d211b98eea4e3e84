/*
 * Writes generated SQL scripts to timestamped .sql files in a folder under the Temp directory of
 * the local application data folder. The static constructor works out the folder path and creates
 * the folder once, before the first write. Both Write overloads build the file name the same way.
 * One writes a plain string to the file; the other passes the path to the sectioned text so it
 * writes itself.
 */
using System;
using System.IO;
using VelroLor.DataMaintenance.Interface;
using VelroLor.Framework.Text;

namespace VelroLor.DataMaintenance.Database
{
    internal static class ScriptLog
    {
        private const string SCRIPT_LOG_FOLDER_NAME = "DMU Scripts";
        private static readonly string _scriptLogDirectoryPath;

        static ScriptLog()
        {
            // The path is computed and the folder created once per process, so later writes assume
            // the folder still exists.
            _scriptLogDirectoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Temp", SCRIPT_LOG_FOLDER_NAME);
            if (!Directory.Exists(_scriptLogDirectoryPath))
            {
                Directory.CreateDirectory(_scriptLogDirectoryPath);
            }
        }

        internal static void Write(string projectName, string script, DeploymentScript.ScriptType scriptType)
        {
            File.WriteAllText(BuildScriptLogFilePath(projectName, scriptType), script);
        }

        internal static void Write(string projectName, SectionedText script, DeploymentScript.ScriptType scriptType)
        {
            script.Write(BuildScriptLogFilePath(projectName, scriptType));
        }

        private static string BuildScriptLogFilePath(string projectName, DeploymentScript.ScriptType scriptType)
        {
            // Names take the form projectName_timestamp_scriptType.sql, with the enum member name
            // as the last part. The timestamp is local time down to milliseconds, in
            // largest-to-smallest order, so one project's files sort chronologically by name.
            return Path.Combine(_scriptLogDirectoryPath, String.Format("{0}_{1}_{2}.sql", projectName, DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fff"), scriptType));
        }
    }
}
