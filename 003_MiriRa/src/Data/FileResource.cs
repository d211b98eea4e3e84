namespace MiriRa.Data
{
    using Renravel.Common.Utility;
    using System.Linq.Expressions;
    using System;
    using System.ComponentModel;
    using System.IO;

    using Renravel.Common;
    using Renravel.Common.Identifiers;
    using Common;
    using Renravel.Common.Configuration;
    using Renravel.Dal.Interface;
    using Renravel.Dal.Interface.DataCarrier;
    using Project;
    using TypeDefinition;

    /// <summary>
    /// A file based component.
    /// </summary>
    public class FileResource : IdentifierProvider, IEditableComponent
    {
        /// <summary>
        /// The backed field for <see cref="FileName" />.
        /// </summary>
        private string fileName;

        /// <summary>
        /// The backed field for <see cref="FolderPath" />.
        /// </summary>
        private string folderPath;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileResource" /> class.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <param name="folderPath">The folder path.</param>
        public FileResource(string fileName, string folderPath)
        {
            // The setters run here, so property-changed events fire during construction, before
            // anyone can subscribe.
            this.FileName = fileName;
            this.FolderPath = folderPath;
        }

        /// <summary>
        /// Fires when a property on this instance is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(Expression<Func<object>> propertyExpression)
        {
            var body = propertyExpression.Body is UnaryExpression unary ? unary.Operand : propertyExpression.Body;
            var name = ((MemberExpression)body).Member.Name;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private void RaisePropertyChanged(Expression<Func<FileResource, object>> propertyExpression)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyUtil.GetNameFor(propertyExpression)));
        }

        /// <summary>
        /// Gets or sets the file name.
        /// </summary>
        public string FileName
        {
            get
            {
                return this.fileName;
            }

            set
            {
                // Ordinal comparison means a change of case alone counts as a rename.
                if (string.Equals(this.fileName, value))
                    return;

                this.fileName = value;
                // Every value derived from the file name is announced as changed, because none of
                // them is stored.
                this.RaisePropertyChanged(x => x.FilePath);
                this.RaisePropertyChanged(x => x.LocalizedQualifiedName);
                this.RaisePropertyChanged(x => x.QualifiedName);
                this.RaisePropertyChanged(x => x.PersistencePathDetails);
                this.RaisePropertyChanged(x => x.DisplayName);
                this.RaisePropertyChanged(() => this.Name); 
                // FileName is announced last, after the derived values.
                this.RaisePropertyChanged(x => x.FileName);
            }
        }

        /// <summary>
        /// Gets or sets the folder path.
        /// </summary>
        public string FolderPath
        {
            get
            {
                return this.folderPath;
            }

            set
            {
                if (string.Equals(this.folderPath, value))
                    return;

                this.folderPath = value;
                // The folder affects the path-based values but not DisplayName or Name.
                this.RaisePropertyChanged(x => x.FilePath);
                this.RaisePropertyChanged(x => x.LocalizedQualifiedName);
                this.RaisePropertyChanged(x => x.QualifiedName);
                this.RaisePropertyChanged(x => x.PersistencePathDetails);
                this.RaisePropertyChanged(x => x.FolderPath);
            }
        }

        /// <summary>
        /// Gets a value representing the display name of the component.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return this.FileName;
            }
        }

        /// <summary>
        /// Gets the file path of this instance.
        /// </summary>
        public string FilePath => Path.Combine(this.FolderPath, this.FileName);

        /// <summary>
        /// Gets the (localized) qualified name of the component.  This includes the file
        /// extension in most cases.
        /// </summary>
        public string LocalizedQualifiedName
        {
            get
            {
                return this.FilePath;
            }
        }

        /// <summary>
        /// Gets or sets the name of the component.
        /// </summary>
        public string Name
        {
            get
            {
                return this.FileName;
            }

            set
            {
                // This compares through the FileName getter, so renaming by Name or by FileName
                // behaves the same.
                if (string.Equals(this.Name, value))
                    return;

                this.FileName = value;
                // The FileName setter has already raised Name, so this raises it a second time.
                this.RaisePropertyChanged(() => this.Name);
            }
        }

        /// <summary>
        /// Gets or sets the namespace associated with this model.
        /// </summary>
        public NamespaceInfo Namespace
        {
            get
            {
                // Always null, so the setter's equality check passes only for null.
                return null;
            }

            set
            {
                if (this.Namespace == value)
                    return;

                this.RaisePropertyChanged(() => this.Namespace);
            }
        }

        /// <summary>
        /// Gets a qualified name (unique string) representing this <see cref="IEditableComponent" />.
        /// </summary>
        public string QualifiedName
        {
            // The full path serves as the unique name, so two resources with the same path count
            // as the same component.
            get { return this.FilePath; }
        }

        /// <summary>
        /// Gets the component type.
        /// </summary>
        public ComponentType ComponentType
        {
            get { return ComponentType.Data; }
        }

        /// <summary>
        /// Gets the <see cref="ILibraryDefinition" /> associated with this instance.
        /// </summary>
        public ILibraryDefinition LibraryDefinition
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the <see cref="ModelType" /> associated with this instance.
        /// </summary>
        public ModelType ModelType
        {
            get { return ModelType.ExcelApplication; }
        }

        /// <summary>
        /// Gets the persistence path details for the given <see cref="IEditableComponent" />.
        /// </summary>
        public PersistencePathDetailsDco PersistencePathDetails
        {
            // A new object is built on each read from the current project, so it tracks the
            // current project and needs one loaded.
            get { return new FileResourcePersistencePathDetailsDco(this.FilePath, this.ComponentType, this.ModelType, ProjectDefinition.Current.ProjectDco, ProjectDefinition.Current.ImplementationLibrary.LibraryDco); }
        }

        /// <summary>
        /// Updates the library the instance is defined in.
        /// </summary>
        /// <param name="targetLibraryDefinition">
        /// The defining library definition.
        /// </param>
        public void UpdateLibrary(ILibraryDefinition targetLibraryDefinition)
        {
        }

        /// <summary>
        /// Converts the instance to a string representation.
        /// </summary>
        public override string ToString()
        {
            return string.Format("FolderPath: {0}, FileName: {1}", this.FolderPath, this.FileName);
        }
    }
}
