// Stand-in for the data types of Microsoft.TeamFoundation.VersionControl.Client (items, pending changes, requests,
// events). Only what the project calls is here.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
    public enum ItemType { Any, Folder, File }

    public enum RecursionType { None, OneLevel, Full }

    public enum DeletedState { NonDeleted, Deleted, Any }

    public enum LockLevel { None, CheckOut }

    [Flags]
    public enum GetOptions { None = 0, Overwrite = 1, GetAll = 2, Preview = 4 }

    [Flags]
    public enum ChangeType { None = 0, Add = 1, Edit = 2, Rename = 4, Delete = 8, Undelete = 16, Branch = 32, Merge = 64, Lock = 128, Rollback = 256 }

    public delegate void GetOperationsCallback(Workspace workspace, GetOperation[] operations, object userData);

    public sealed class VersionSpec
    {
        public static readonly VersionSpec Latest = new VersionSpec();
    }

    public class ItemSpec
    {
        public ItemSpec(string item, RecursionType recursionType)
        {
            Item = item;
            RecursionType = recursionType;
        }

        public string Item { get; }

        public RecursionType RecursionType { get; }
    }

    public class GetRequest
    {
        public GetRequest(ItemSpec itemSpec, VersionSpec versionSpec)
        {
            // The version spec is dropped in this stub, so a request here names no version; the
            // library's GetRequest keeps it as its VersionSpec.
            ItemSpec = itemSpec;
        }

        public GetRequest(string item, RecursionType recursionType, VersionSpec versionSpec)
            : this(new ItemSpec(item, recursionType), versionSpec)
        {
        }

        public ItemSpec ItemSpec { get; }
    }

    public class GetStatus
    {
        internal GetStatus(int numOperations)
        {
            NumOperations = numOperations;
        }

        public int NumOperations { get; }
    }

    public class GetOperation
    {
        public string ServerItem { get; internal set; }
        public string SourceLocalItem { get; internal set; }
        public string TargetLocalItem { get; internal set; }
        public int DeletionId { get; internal set; }
        public ItemType ItemType { get; internal set; }
        public bool IsDelete => DeletionId != 0;
    }

    public class TeamProject
    {
        internal TeamProject(VersionControlServer server, string name)
        {
            VersionControlServer = server;
            Name = name;
        }

        public string Name { get; }

        public string ServerItem => "$/" + Name;

        public VersionControlServer VersionControlServer { get; }
    }

    /// <summary>An item as the server holds it: a file or folder under the collection's content folder, or a deleted one.</summary>
    public class Item
    {
        private readonly string m_DiskPath;

        internal Item(VersionControlServer server, string serverItem, ItemType itemType, int changesetId, int deletionId, string diskPath)
        {
            VersionControlServer = server;
            ServerItem = serverItem;
            ItemType = itemType;
            ChangesetId = changesetId;
            DeletionId = deletionId;
            m_DiskPath = diskPath;
        }

        public VersionControlServer VersionControlServer { get; }
        public string ServerItem { get; }
        public ItemType ItemType { get; }
        public int ChangesetId { get; }
        public int DeletionId { get; }
        /// <summary>
        /// Always false in this stub, while the library reports whether the item is a branch.
        /// </summary>
        public bool IsBranch => false;
        /// <summary>
        /// The file's last write time on disk is given here, while the library gives the date of
        /// the changeset that checked the item in.
        /// </summary>
        public DateTime CheckinDate => File.GetLastWriteTime(m_DiskPath);
        public long ContentLength => ItemType == ItemType.File ? new FileInfo(m_DiskPath).Length : 0;

        public byte[] HashValue
        {
            get
            {
                if (ItemType != ItemType.File)
                    return new byte[0];
                using (var stream = File.OpenRead(m_DiskPath))
                    return MD5.Create().ComputeHash(stream);
            }
        }

        /// <summary>-1 marks a binary file (a NUL byte among its first 8000), anything else is read as UTF-8 (65001).</summary>
        public int Encoding => ItemType == ItemType.File && File.ReadAllBytes(m_DiskPath).Take(8000).Contains((byte)0) ? -1 : 65001;

        public Stream DownloadFile()
        {
            return new MemoryStream(File.ReadAllBytes(m_DiskPath));
        }

        public void DownloadFile(string localFileName)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(localFileName)));
            if (File.Exists(localFileName))
                File.SetAttributes(localFileName, FileAttributes.Normal);
            File.Copy(m_DiskPath, localFileName, true);
        }
    }

    public class ItemSet
    {
        internal ItemSet(Item[] items)
        {
            Items = items;
        }

        public Item[] Items { get; }
    }

    public class WorkingFolder
    {
        public WorkingFolder()
        {
        }

        public WorkingFolder(string serverItem, string localItem)
        {
            ServerItem = serverItem;
            LocalItem = localItem;
        }

        public string ServerItem { get; set; }

        public string LocalItem { get; set; }
    }

    public class PendingChange
    {
        public string ServerItem { get; set; }
        public string LocalItem { get; set; }
        public string SourceServerItem { get; set; }
        public ChangeType ChangeType { get; set; }
        public ItemType ItemType { get; set; }

        [XmlIgnore] public string ChangeTypeName => ChangeType.ToString();
        [XmlIgnore] public bool IsAdd => ChangeType.HasFlag(ChangeType.Add);
        [XmlIgnore] public bool IsEdit => ChangeType.HasFlag(ChangeType.Edit);
        [XmlIgnore] public bool IsRename => ChangeType.HasFlag(ChangeType.Rename);
        [XmlIgnore] public bool IsDelete => ChangeType.HasFlag(ChangeType.Delete);
        [XmlIgnore] public bool IsUndelete => ChangeType.HasFlag(ChangeType.Undelete);
        [XmlIgnore] public bool IsBranch => ChangeType.HasFlag(ChangeType.Branch);
        [XmlIgnore] public bool IsMerge => ChangeType.HasFlag(ChangeType.Merge);
        [XmlIgnore] public bool IsLock => ChangeType.HasFlag(ChangeType.Lock);
        [XmlIgnore] public bool IsRollback => ChangeType.HasFlag(ChangeType.Rollback);
        [XmlIgnore] public bool IsLocalItemDelete => IsDelete;
        // Nothing is shelved or unshelved in this stand-in.
        [XmlIgnore] public bool IsUnshelvedChange => false;
    }

    public class PendingSet
    {
        internal PendingSet(string ownerDisplayName, PendingChange[] pendingChanges)
        {
            OwnerDisplayName = ownerDisplayName;
            PendingChanges = pendingChanges;
        }

        public string OwnerDisplayName { get; }
        public PendingChange[] PendingChanges { get; }
    }

    public class Warning
    {
        public string WarningType { get; internal set; }
    }

    public class Failure
    {
        private readonly string m_Message;

        internal Failure(string code, string message)
        {
            Code = code;
            m_Message = message;
        }

        public string Code { get; }

        /// <summary>
        /// Always empty in this stub, while the library's failure can carry warnings.
        /// </summary>
        public Warning[] Warnings { get; } = new Warning[0];

        public string GetFormattedMessage() => m_Message;
    }

    public class ExceptionEventArgs : EventArgs
    {
        internal ExceptionEventArgs(Exception exception, Failure failure)
        {
            Exception = exception;
            Failure = failure;
        }

        public Exception Exception { get; }
        public Failure Failure { get; }
    }

    public class OperationEventArgs : EventArgs
    {
        internal OperationEventArgs(string type, int id)
        {
            Type = type;
            Id = id;
        }

        public string Type { get; }
        public int Id { get; }
    }

    public class WorkspaceEventArgs : EventArgs
    {
        internal WorkspaceEventArgs(Workspace workspace)
        {
            Workspace = workspace;
        }

        public Workspace Workspace { get; }
    }

    public class GettingEventArgs : EventArgs
    {
        internal GettingEventArgs(GetOperation operation)
        {
            ServerItem = operation.ServerItem;
            SourceLocalItem = operation.SourceLocalItem;
            TargetLocalItem = operation.TargetLocalItem;
            DeletionId = operation.DeletionId;
        }

        public string ServerItem { get; }
        public string SourceLocalItem { get; }
        public string TargetLocalItem { get; }
        public int DeletionId { get; }
    }
}
