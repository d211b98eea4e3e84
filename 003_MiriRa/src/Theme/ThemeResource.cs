using System.Linq;
using Renravel.Common;
using Renravel.Dal.Interface.DataCarrier;
using MiriRa.Configuration;
using MiriRa.Project;

namespace MiriRa.View
{
    #region Using Directives

    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;

    using Renravel.Common.Configuration;
    using Renravel.Common.Identifiers;
    using MiriRa.Common;

    #endregion
    #region Main Type

    /// <summary>
    /// Models a renravel theme resource.
    /// </summary>
    public class ThemeResource
    :
        IdentifierProvider,
        IEditableComponent,
        INotifyPropertyChanged
    {
        /// <summary>
        /// A theme resource of a project library, as its DCO describes it.
        /// </summary>
        public ThemeResource(ThemeResourceDco themeResourceDco, IProjectDefinition projectDefinition)
            : base(themeResourceDco.Id)
        {
            name = themeResourceDco.Name;
            themeName = themeResourceDco.ThemeName?.ToLower();
            themeResourceType = themeResourceDco.ThemeResourceType;
            extension = themeResourceDco.Extension;
            componentType = themeResourceDco.ComponentType;
            modelType = themeResourceDco.ModelType;
            libraryDefinition = projectDefinition?.Libraries.FirstOrDefault(library => library.Id == themeResourceDco.Library?.Id);
        }

        private string themeName;

        private string name;

        private ComponentType componentType;

        private ILibraryDefinition libraryDefinition;

        private ModelType modelType;

        private ThemeResourceType themeResourceType;

        /// <summary>
        /// This event is raised whenever the value of a property changes.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the localized qualified name for this component.
        /// This is the fully qualified name, minus the project namespace, to support claims checking within the current scope.
        /// </summary>
        public string LocalizedQualifiedName => Namespace != null ? Namespace.QualifyName(Name, true) : Name;

        /// <summary>
        /// Gets the qualified name for this component.
        /// This is the fully qualified name to support indexing and search capabilities.
        /// </summary>
        public string QualifiedName => Namespace != null ? Namespace.QualifyName(Name) : Name;

        /// <summary>
        /// Gets or sets the localized name for this component.
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                // The ordinal comparison means a change of letter case alone still counts as a
                // change and raises the events.
                if (string.Equals(name, value, StringComparison.Ordinal)) return;
                name = value;
                // Every property derived from Name is announced as well as Name itself, so
                // bindings on the qualified names, the display name, the persistence details and
                // the minified flag all refresh.
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(LocalizedQualifiedName)));
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(QualifiedName)));
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(DisplayName)));
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(PersistencePathDetails)));
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsMinifiedResource)));
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Name)));
            }
        }

        /// <summary>
        /// Gets the display name associated with this component for the current language setting.
        /// </summary>
        public string DisplayName => Name;

        /// <summary>
        /// Gets or sets the namespace definition for this project component.
        /// </summary>
        public MiriRa.TypeDefinition.NamespaceInfo Namespace
        {
            get { return namespaceInfo; }
            set
            {
                // This is a reference comparison of the namespace objects; only the two qualified
                // names depend on the namespace, so only they are announced.
                if (namespaceInfo == value) return;
                namespaceInfo = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(LocalizedQualifiedName)));
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(QualifiedName)));
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Namespace)));
            }

        }

        /// <summary>
        /// Gets the user selectable component type for the entity being wrapped.
        /// </summary>
        public ComponentType ComponentType
        {
            get { return componentType; }
            private set
            {
                if (componentType == value) return;
                componentType = value;
                // The persistence details include the component type, so they are announced as
                // changed too.
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(PersistencePathDetails)));
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(ComponentType)));
            }
        }

        /// <summary>
        /// Gets or sets the library definition that this component is associated with.
        /// </summary>
        public ILibraryDefinition LibraryDefinition
        {
            get { return libraryDefinition; }
            private set
            {
                // The object's Equals is used here, so two distinct library objects that compare
                // equal do not raise the events.
                if (Equals(libraryDefinition, value)) return;
                libraryDefinition = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(PersistencePathDetails)));
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(LibraryDefinition)));
            }
        }

        /// <summary>
        /// Gets the model type for the entity being wrapped.
        /// </summary>
        public ModelType ModelType
        {
            get { return modelType; }
            private set
            {
                if (modelType == value) return;
                modelType = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(ModelType)));
            }
        }

        /// <summary>
        /// Gets the details (name and type) for a component required for persistence (save/load).
        /// </summary>
        public PersistencePathDetailsDco PersistencePathDetails
        {
            get
            {
                // This builds a new object on every read and needs both LibraryDefinition and
                // ProjectDefinition.Current to be set; it throws if either is null.
                var themeResourcePersistencePathDetailsDco = new ThemeResourceDco(
                    this.LibraryDefinition.LibraryDco, 
                    ProjectDefinition.Current.ProjectDco, 
                    this.ThemeName,
                    this.ThemeResourceType,
                    this.Name,
                    this.Extension);

                return new ThemeResourcePersistencePathDetailsDco(
                    ProjectDefinition.Current.ProjectDco,
                    this.LibraryDefinition.LibraryDco,
                    this.ComponentType,
                    themeResourcePersistencePathDetailsDco);
            }
        }

        private MiriRa.TypeDefinition.NamespaceInfo namespaceInfo;

        /// <summary>
        /// Gets the theme name.
        /// </summary>
        public string ThemeName
        {
            get { return themeName; }
            private set
            {
                // The comparison is made against the incoming value before it is lowercased, so
                // setting "Dark" when "dark" is stored still writes and raises the events again.
                if (string.Equals(themeName, value, StringComparison.Ordinal)) return;
                // A null value throws at this point.
                themeName = value.ToLower();
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(PersistencePathDetails)));
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(ThemeName)));
            }
        }

        /// <summary>
        /// Gets or sets the theme resource type.
        /// </summary>
        public ThemeResourceType ThemeResourceType
        {
            get { return themeResourceType; }
            set
            {
                if (themeResourceType == value) return;
                themeResourceType = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(PersistencePathDetails)));
                // IsMinifiedResource depends on the resource type, so it is refreshed whenever the
                // type changes.
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsMinifiedResource)));
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(ThemeResourceType)));
            }
        }

        /// <summary>
        /// Should this resource be displayed as a minified version of itself?
        /// For instance, should theme-all.css be displayed at theme.css
        /// </summary>
        public bool IsMinifiedResource => ThemeResourceType == ThemeResourceType.Style &&
                                          Name.EndsWith(Settings.Current.MinifiedResourceSuffix);

        private string extension;

        /// <summary>
        /// Gets the extension for this theme resource.
        /// </summary>
        public string Extension
        {
            get { return extension; }
            set
            {
                if (string.Equals(extension, value, StringComparison.Ordinal)) return;
                extension = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(PersistencePathDetails)));
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Extension)));
            }
        }

        /// <summary>
        /// Update the library that this theme resource is targeted to.
        /// </summary>
        /// <param name="targetLibraryDefinition"> The new target library for this theme resource. </param>
        public void UpdateLibrary(ILibraryDefinition targetLibraryDefinition)
        {
            try
            {
                LibraryDefinition = targetLibraryDefinition;
            }
            catch (Exception exception)
            {
                // The failing target library is logged by its string form before the exception is
                // rethrown unchanged.
                ExceptionLogger.LogException(exception, "updating the target library to [{0}]", targetLibraryDefinition);
                throw;
            }
        }

        /// <summary>
        /// Returns a string representation of this instance.
        /// </summary>
        /// <returns>
        /// Contextually relevant display information.
        /// </returns>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "System.String.Format(System.String,System.Object[])", Justification = "Debugging display value.")]
        public override string ToString()
        {
            var message = String.Format(CultureInfo.CurrentCulture,
                "ThemeResourceType: {0}, ThemeName: {1}, Name: {2}",
                this.ThemeResourceType,
                this.ThemeName,
                this.Name);

            return message;
        }

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="eventArgs"> The event arguments. </param>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // The handler is copied to a local before the null check, so a subscriber that
            // detaches between the check and the call cannot cause a null invocation.
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler.Invoke(this, eventArgs);
            }
        }
    }

    #endregion
}
