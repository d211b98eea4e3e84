/*
 * Describes one entry of a file tree: a name, a directory flag and a list of child entries, which
 * nest to form the hierarchy. The extension and the name without the deleted-model suffix are
 * worked out from Name on each read, not stored.
 */
namespace Renravel.Dal.Interface.DataCarrier
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using Renravel.Common;
    using Renravel.Common.ServiceLocation;

    public class FileDetailDco
    {
        #region Fields

        private string name;

        private List<FileDetailDco> childItems;

        private bool isDirectory;

        #endregion

        #region Public Properties

        public string Name
        {
            get => this.name;
            set => this.name = value;
        }

        /// <summary>
        /// Looks up the settings singleton on every read and passes Name and "." plus
        /// DeletedModelFileExtension to RemoveAll.
        /// </summary>
        public string OriginalName => this.Name.RemoveAll("." + ServiceFactory.Current.GetSingleton<Common.Configuration.ISettings>().DeletedModelFileExtension);

        public List<FileDetailDco> ChildItems
        {
            get => this.childItems;
            set => this.childItems = value;
        }

        public bool IsDirectory
        {
            get => this.isDirectory;
            set => this.isDirectory = value;
        }

        public string FileExtension
        {
            // Path.GetExtension keeps the leading dot, so Substring(1) drops it: "model.tar.gz"
            // gives ".gz", then "gz". Directories, names without an extension and a null Name all
            // give an empty string.
            get
            {
                if (!this.IsDirectory)
                {
                    var fileExtension = Path.GetExtension(this.Name);
                    if (!string.IsNullOrEmpty(fileExtension))
                    {
                        return fileExtension.Substring(1);
                    }
                }

                return string.Empty;
            }
        }

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Starts ChildItems as an empty list, so children can be added straight away.
        /// </summary>
        public FileDetailDco()
        {
            this.ChildItems = new List<FileDetailDco>();
        }

        public FileDetailDco(string name)
            : this()
        {
            this.Name = name;
        }

        #endregion
    }
}
