/*
 * Models one category icon, either the normal or the hover variant, as an editable component tied
 * to a tag and a library. The constructor copies the tag's name into Name and wraps the library
 * data in a lazy library definition, from which the namespace is built. Identity and storage
 * location are then computed on each read from that library, the name and the hover flag.
 */
namespace MiriRa.Taxonomy
{
    #region Using Directives

    using System;
    using System.ComponentModel;

    using Common;

    using Renravel.Dal.Interface.DataCarrier;
    using Renravel.Dal.Interface.DataCarrier.Project;

    using Renravel.Common;
    using Renravel.Common.Configuration;
    using Renravel.Common.Identifiers;

    using PropertyChanged;

    using Project;

    using TypeDefinition;

    #endregion

    public class CategoryIcon : IdentifierProvider, IEditableComponent, INotifyPropertyChanged
    {
        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Rebuilt on every read, so it follows changes to Name, IsHover or the library. For
        /// example, a hover icon named Alerts combines the library id with parts parsed from
        /// "Alerts" and "True", which keeps a category's normal and hover icons distinct.
        /// </summary>
        public override Identifier Id => new CompoundIdentifier(LibraryDefinition.Id, Identifier.Parse(this.Name), Identifier.Parse(Convert.ToString(this.IsHover)));

        public Tag Category { get; set; }

        public string LocalizedQualifiedName => this.Namespace == null ? this.Name : this.Namespace.QualifyName(this.Name, true);

        public string QualifiedName => this.Namespace == null ? this.Name : this.Namespace.QualifyName(this.Name);

        public string Name { get; set; }

        public string DisplayName => this.Name;

        public NamespaceInfo Namespace { get; set; }

        public ComponentType ComponentType => ComponentType.CategoryIcon;

        public ILibraryDefinition LibraryDefinition { get; private set; }

        public ModelType ModelType => ModelType.Common;

        /// <summary>
        /// Built on every read from the current project at that moment, and uses Category.TagName
        /// rather than Name.
        /// </summary>
        public PersistencePathDetailsDco PersistencePathDetails => new CategoryIconPersistencePathDetailsDco(ProjectDefinition.Current.ProjectDco, this.LibraryDefinition.LibraryDco, this.ComponentType, this.ModelType, null, this.Category.TagName, this.IsHover);

        public bool IsHover { get; private set; }

        #endregion

        #region Construction

        public CategoryIcon(Tag category, LibraryDco libraryDco) : this (category, libraryDco, false)
        {
        }

        public CategoryIcon(Tag category, LibraryDco libraryDco, bool isHover)
        {
            this.Category = category;
            IsHover = isHover;
            this.Name = category.TagName;
            // Must be set before the next line, which passes it to the namespace.
            this.LibraryDefinition = new LazyLibraryDefinition(libraryDco);
            this.Namespace = new NamespaceInfo(this.LibraryDefinition, this.ModelType);
        }

        #endregion

        #region Methods

        public void UpdateLibrary(ILibraryDefinition targetLibraryDefinition)
        {
            try
            {
                // Id and PersistencePathDetails read this property, so they follow the new library
                // from then on.
                this.LibraryDefinition = targetLibraryDefinition;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "updating the target library to [{0}]", targetLibraryDefinition);
                throw;
            }
        }

        public override string ToString()
        {
            return $"Name: {Name}, IsHover: {IsHover}";
        }

        #endregion
    }
}
