// Stand-in for the Shell32 COM interop types Shell, Folder and FolderItems (Windows Shell
// "Shell.Application"). A path ending in .zip opens as a folder over the zip archive, as the
// Windows shell does; CopyHere copies the items of one folder into another, so copying a
// directory's items into a zip folder zips them and copying a zip folder's items into a
// directory unzips them.
using System;
using System.IO;
using System.IO.Compression;

namespace Shell32
{
    public class Shell
    {
        public Folder NameSpace(object vDir)
        {
            var path = Convert.ToString(vDir);
            return new Folder(Path.GetFullPath(path));
        }
    }

    public class Folder
    {
        private readonly string _path;

        internal Folder(string path)
        {
            _path = path;
        }

        internal bool IsZip => string.Equals(Path.GetExtension(_path), ".zip", StringComparison.OrdinalIgnoreCase);

        public string Title => Path.GetFileName(_path);

        public FolderItems Items() => new FolderItems(this);

        /// <summary>
        /// Copies the given items (a FolderItems, or one file or directory path) into this folder.
        /// vOptions are the shell's copy flags and change nothing here.
        /// </summary>
        public void CopyHere(object vItem, object vOptions = null)
        {
            var source = vItem is FolderItems items ? items.Parent : new Folder(Convert.ToString(vItem));
            if (source.IsZip)
            {
                using (var archive = ZipFile.OpenRead(source._path))
                {
                    foreach (var entry in archive.Entries)
                    {
                        var target = Path.Combine(_path, entry.FullName);
                        if (entry.FullName.EndsWith("/")) { Directory.CreateDirectory(target); continue; }
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        entry.ExtractToFile(target, true);
                    }
                }
                return;
            }

            // A single file or directory is copied itself; a folder's items are its contents.
            var root = vItem is FolderItems ? source._path : Path.GetDirectoryName(source._path);
            var files = File.Exists(source._path)
                ? new[] { source._path }
                : Directory.GetFiles(source._path, "*", SearchOption.AllDirectories);

            if (IsZip)
            {
                using (var archive = ZipFile.Open(_path, ZipArchiveMode.Update))
                {
                    foreach (var file in files)
                    {
                        var name = GetRelativePath(root, file).Replace('\\', '/');
                        archive.GetEntry(name)?.Delete();
                        archive.CreateEntryFromFile(file, name);
                    }
                }
                return;
            }

            foreach (var file in files)
            {
                var target = Path.Combine(_path, GetRelativePath(root, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }

        private static string GetRelativePath(string root, string path)
        {
            return path.Substring(root.TrimEnd(Path.DirectorySeparatorChar).Length + 1);
        }
    }

    public class FolderItems
    {
        internal FolderItems(Folder parent)
        {
            Parent = parent;
        }

        public Folder Parent { get; }
    }
}
