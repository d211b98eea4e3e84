/*
 * Declares version-control style operations keyed by file path: checking files in and out, getting
 * the latest version, undoing, deleting and locating the data and script folders.
 */
using System.Collections.Generic;

namespace VelroLor.DataMaintenance.Interface
{
    public interface IFileControl
    {
        bool IsLatestVersion(string path);
        bool GetLatestVersion(string path);
        bool IsCheckOutAllowed(string path);
        bool CheckIn(string path);
        bool CheckIn(IEnumerable<string> filePaths, string comment = "");
        bool CheckOut(string path);
        bool Delete(string path);
        void Undo(string path);
        void Undo(IEnumerable<string> filePaths);
        string GetDataFolderPath();
        string GetScriptFolderPath();
    }
}
