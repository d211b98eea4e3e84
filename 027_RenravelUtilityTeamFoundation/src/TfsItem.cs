using Renravel.Utility.TeamFoundation.Interface;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Renravel.Utility.TeamFoundation.Utility;

namespace Renravel.Utility.TeamFoundation
{
    /// <summary>
    /// Represents an item in source control
    /// </summary>
    public class TfsItem : ITfsItemContainer, ITfsServerProvider
    {
        /// <summary>
        /// An item whose Encoding equals this value is treated as binary by IsBinary.
        /// </summary>
        private const int BinaryEncoding = -1;

        private readonly Microsoft.TeamFoundation.VersionControl.Client.Item _item;
        private readonly TfsServer _server;
        private readonly TfsController _versionControl;

        /// <inheritdoc />
        public TfsServer Server => _server;

        /// <summary>
        /// The Changeset Id
        /// </summary>
        public int ChangesetId => _item.ChangesetId;

        /// <summary>
        /// The checkin date of the item.
        /// </summary>
        public DateTime CheckinDate => _item.CheckinDate;

        /// <summary>
        /// The server item representing this item.
        /// </summary>
        public string ServerItem => _item.ServerItem;

        /// <summary>
        /// Item hash value
        /// </summary>
        public byte[] HashValue => _item.HashValue;

        /// <summary>
        /// File Content Length (if this is a file).
        /// </summary>
        public long ContentLength => _item.ContentLength;

        /// <summary>
        /// Item is a TFS branch
        /// </summary>
        public bool IsBranch => _item.IsBranch;

        /// <summary>
        /// Item is a binary file
        /// </summary>
        public bool IsBinary => _item.Encoding == BinaryEncoding;

        /// <summary>
        /// Item is a file
        /// </summary>
        public bool IsFile => _item.ItemType == Microsoft.TeamFoundation.VersionControl.Client.ItemType.File;

        /// <summary>
        /// Item is a folder
        /// </summary>
        public bool IsFolder => _item.ItemType == Microsoft.TeamFoundation.VersionControl.Client.ItemType.Folder;

        /// <summary>
        /// The name is a path or filename (i.e. $/ProjectName/Folder/File.ext) would be "File.ext".
        /// </summary>
        public string Name => Path.GetFileName(_item.ServerItem);

        /// <summary>
        /// The children of this item.
        /// </summary>
        public IEnumerable<TfsItem> Children
        {
            get
            {
                // Files have no children, so no server query is made for them.
                if (IsFile)
                {
                    return Enumerable.Empty<TfsItem>();
                }
                // Appending "*" with OneLevel recursion lists only direct children. The Select is
                // deferred, so items are wrapped when the caller enumerates.
                return TfsUtil.Try(() => VersionControl.GetItems(TfsPathUtil.BuildAbsoluteServerPath(ServerItem, "*"), Microsoft.TeamFoundation.VersionControl.Client.RecursionType.OneLevel)
                    .Items.Select(o => new TfsItem(o, _server)), "enumerating the children of the item " + ServerItem, this);
            }
        }

        private TfsController VersionControl => _versionControl;

        /// <summary>
        /// Initializes the data of this source control item.
        /// </summary>
        public TfsItem(Microsoft.TeamFoundation.VersionControl.Client.Item item, TfsServer tfsServer)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }
            _item = item;
            _server = tfsServer;
            // Each item gets the TfsController of the server the item came from, so
            // children query that same server.
            _versionControl = TfsController.GetController(_item.VersionControlServer, _server);
        }

        /// <summary>
        /// Downloads the file as a stream.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown if this we are not a file.</exception>
        public Stream RetrieveContentStream()
        {
            // Folders are rejected before any download is attempted, so callers get an
            // InvalidOperationException rather than a server error.
            if (!IsFile)
            {
                throw new InvalidOperationException("Cannot download a folder. " + ServerItem + " is a folder.");
            }
            return TfsUtil.Try(() => _item.DownloadFile(), "downloading file " + ServerItem, this);
        }

        /// <summary>
        /// Determines if we can download this file. Checks if folder, file with same name doesn't
        /// exist, and hash values of files don't match.
        /// </summary>
        /// <param name="localPath">The local path to download to.</param>
        public bool IsDownloadRequired(string localPath)
        {
            // Folders never need a download; a missing local file always does.
            if (IsFolder)
            {
                return false;
            }
            if (!File.Exists(localPath))
            {
                return true;
            }
            byte[] sourceHashValue;
            using (var fileStream = File.OpenRead(localPath))
            {
                // The local MD5 is compared byte for byte with the server hash. If they differ in
                // length or content, the file is downloaded again.
                sourceHashValue = MD5.Create().ComputeHash(fileStream);
            }
            return !sourceHashValue.SequenceEqual(HashValue);
        }

        /// <summary>
        /// Downloads the item to the given local path.
        /// </summary>
        /// <param name="localPath">The local path.</param>
        /// <exception cref="ArgumentException">Thrown if local path is invalid.</exception>
        public void Download(string localPath)
        {
            if (string.IsNullOrWhiteSpace(localPath))
            {
                throw new ArgumentException("Invalid local path " + localPath, nameof(localPath));
            }
            TfsUtil.Try(() => _item.DownloadFile(localPath), "downloading file " + ServerItem + " to " + localPath, this);
        }

        /// <summary>
        /// Retrieves the text of this file. Should only be used for text-based files.
        /// </summary>
        public string RetrieveContents()
        {
            // Throws for folders through RetrieveContentStream. StreamReader detects a byte-order
            // mark and otherwise reads as UTF-8, so binary or other-encoded files give garbled
            // text.
            using (var stream = RetrieveContentStream())
            {
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// To string.
        /// </summary>
        public override string ToString()
        {
            return $"ServerItem: {ServerItem}, Name: {Name}, IsFile: {IsFile}, IsFolder: {IsFolder}";
        }
    }
}
