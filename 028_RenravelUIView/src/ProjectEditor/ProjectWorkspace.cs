using System;
using System.Collections.Generic;
using System.IO;

namespace Renravel.UI.View.ProjectEditor
{
    /// <summary>
    /// Watches the project's files for changes made outside the studio, one watcher per filter
    /// (a folder and file pattern, e.g. C:\Project\*.rrl).
    /// </summary>
    public static class ProjectWorkspace
    {
        private static readonly List<string> fileWatchFilters = new List<string>();
        private static readonly List<FileSystemWatcher> watchers = new List<FileSystemWatcher>();

        public static event FileSystemEventHandler FileChanged;

        public static void AddFileWatchFilter(string filter) => fileWatchFilters.Add(filter);

        public static void ClearFileWatchFilters() => fileWatchFilters.Clear();

        /// <summary>
        /// Stops the current watchers and starts one for each filter now set.
        /// </summary>
        public static void ResetFileWatching()
        {
            watchers.ForEach(watcher => watcher.Dispose());
            watchers.Clear();
            foreach (var filter in fileWatchFilters)
            {
                var watcher = new FileSystemWatcher(Path.GetDirectoryName(filter), Path.GetFileName(filter));
                watcher.Changed += (o, e) => FileChanged?.Invoke(o, e);
                watcher.Created += (o, e) => FileChanged?.Invoke(o, e);
                watcher.Deleted += (o, e) => FileChanged?.Invoke(o, e);
                watcher.EnableRaisingEvents = true;
                watchers.Add(watcher);
            }
        }
    }
}
