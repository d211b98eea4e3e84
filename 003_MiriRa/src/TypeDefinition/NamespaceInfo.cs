namespace MiriRa.TypeDefinition
{
    using Renravel.Common;
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using Common;
    using Renravel.Common.Utility;
    using MiriRa.Project;

    /// <summary>
    /// Defines the namespace information.
    /// </summary>
    public class NamespaceInfo : IComparable<NamespaceInfo>, IComparable
    {
        /// <summary>
        /// Global namespace.
        /// </summary>
        private static NamespaceInfo _global;

        /// <summary>
        /// The name extension part of the namespace.
        /// </summary>
        [Description("The name extension part of the namespace")]
        private readonly string _namespaceNameExtension;

        /// <summary>
        /// The lock object.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// The library definition.
        /// </summary>
        [Description("The library definition for this namespace.")]
        private ILibraryDefinition _libraryDefinition;

        /// <summary>
        /// The local cached namespace name.
        /// </summary>
        [Description("The local cached namespace name.")]
        private string _cachedName;

        /// <summary>
        /// The model type for the namespace.
        /// </summary>
        [Description("The model type for the namespace")]
        private ModelType _modelType;

        /// <summary>
        /// Gets the global namespace.
        /// </summary>
        /// <value>The global namespace.</value>
        public static NamespaceInfo Global
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Created lazily without the lock. It has no library, so its name is just
                // "Global".
                return _global ?? (_global = new NamespaceInfo("Global", ModelType.None));
            }
        }

        /// <summary>
        /// Gets the namespace parts.
        /// </summary>
        /// <value>The namespace parts.</value>
        public string[] Components
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => Name.Split('.');
        }

        /// <summary>
        /// Gets the name of the normalized.
        /// </summary>
        /// <value>The name of the normalized.</value>
        public virtual string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // we need to build the name if it doesn't exist
                // since we are doing it, we need to obtain a lock
                if (_cachedName.IsEmpty())
                {
                    // Double-checked lock: the outer test skips locking once the name is built,
                    // and the inner test stops a second thread from appending the parts again.
                    lock (_lock)
                    {
                        if (_cachedName.IsEmpty())
                        {
                            // The name is built only once. Later changes to the library or model
                            // type are not reflected in it, and Equals, GetHashCode and CompareTo
                            // all depend on it. Example: library "Lib", ViewModel, extension
                            // "Orders", country code "CC" gives "Lib.View.Orders.CC".
                            var name = NamespaceRoot;

                            // A dot is added only between non-empty parts, so an empty root or
                            // extension never leaves a leading or doubled dot.
                            if (NamespaceExtensionRoot.IsNotEmpty())
                            {
                                if (name.IsNotEmpty())
                                {
                                    name += ".";
                                }
                                name += NamespaceExtensionRoot;
                            }

                            // The country code is added here. The constructors strip a trailing
                            // code from the extension so it does not appear twice.
                            if (LocalizationCountryCode.IsNotEmpty())
                            {
                                if (name.IsNotEmpty())
                                {
                                    name += ".";
                                }
                                name += LocalizationCountryCode;
                            }

                            _cachedName = name;
                        }
                    }
                }

                return _cachedName;
            }
        }

        /// <summary>
        /// Gets the namespace root.
        /// </summary>
        /// <value>The normalized namespace root.</value>
        public string NamespaceRoot
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Only the view model types add a fixed segment. Every other model type adds
                // nothing.
                var extensionRoot = GetNameExtensionForModelType();

                if (LibraryDefinition != null)
                {
                    if (extensionRoot.IsNotEmpty())
                    {
                        extensionRoot = "." + extensionRoot;
                    }
                    // Example: library "Lib" with ViewAssembler gives "Lib.View.Element".
                    return LibraryDefinition.Name + extensionRoot;
                }

                // Without a library the root is only the model-type segment, e.g. "View", or
                // empty.
                return extensionRoot;
            }
        }

        /// <summary>
        /// Gets the namespace extension part.
        /// </summary>
        /// <value>The namespace extension part.</value>
        public string NamespaceExtension
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get 
            {
                // A null or empty extension is returned as is, without the country code.
                if (_namespaceNameExtension.IsNotEmpty())
                {
                    // Rebuilds the extension with the country code that the constructors stripped.
                    return LocalizationCountryCode.IsNotEmpty()
                               ? $"{_namespaceNameExtension}.{LocalizationCountryCode}"
                               : _namespaceNameExtension;
                }

                return _namespaceNameExtension;
            }
        }

        /// <summary>
        /// Gets the normalized namespace extension.
        /// </summary>
        /// <value>The namespace extension.</value>
        public string NamespaceExtensionRoot
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _namespaceNameExtension;
        }

        /// <summary>
        /// Gets the localized name.
        /// </summary>
        /// <value>The localized name.</value>
        public string LocalizedName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (LibraryDefinition != null && LibraryDefinition.ProvidesLocalizedModels)
                {
                    // Every occurrence of the library name is replaced, not only the leading one.
                    // Example: "Lib.View" with code "CC" becomes "Lib_CC.View".
                    return Name.Replace(LibraryDefinition.Name, LibraryDefinition.Name + "_" + LibraryDefinition.LocalizationCountryCode);
                }

                return Name;
            }
        }

        /// <summary>
        /// Gets the library definition.
        /// </summary>
        /// <value>The library definition.</value>
        [Browsable(false)]
        public virtual ILibraryDefinition LibraryDefinition
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _libraryDefinition;
            }
        }

        /// <summary>
        /// Gets the type of the model.
        /// </summary>
        /// <value>The type of the model.</value>
        public ModelType ModelType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _modelType;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                _modelType = value;
            }
        }

        /// <summary>
        /// Gets the localization country code if one exists.
        /// </summary>
        public string LocalizationCountryCode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // There is no country code without a library. Null makes the checks in Name skip
                // it.
                return LibraryDefinition != null ? LibraryDefinition.LocalizationCountryCode : null;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NamespaceInfo"/> class.
        /// </summary>
        /// <param name="namespaceNameExtension">The namespace extension part.</param>
        /// <param name="libraryDefinition">The library definition.</param>
        /// <param name="modelType">Type of the model.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public NamespaceInfo(string namespaceNameExtension, ILibraryDefinition libraryDefinition, ModelType modelType)
        {
            _libraryDefinition = libraryDefinition;
            _namespaceNameExtension = getNamespaceNameExtensionWithoutLocalizationCountryCode(namespaceNameExtension);
            ModelType = modelType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NamespaceInfo"/> class.
        /// </summary>
        /// <param name="libraryDefinition">The library definition.</param>
        /// <param name="modelType">Type of the model.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public NamespaceInfo(ILibraryDefinition libraryDefinition, ModelType modelType)
        {
            // No extension is set here, so the name is the library root plus the country code.
            _libraryDefinition = libraryDefinition;
            ModelType = modelType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NamespaceInfo"/> class.
        /// </summary>
        /// <param name="namespaceNameExtension">The namespace extension part.</param>
        /// <param name="modelType">Type of the model.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public NamespaceInfo(string namespaceNameExtension, ModelType modelType)
        {
            // Without a library there is no root and no country code, so the name is the extension
            // alone.
            _namespaceNameExtension = getNamespaceNameExtensionWithoutLocalizationCountryCode(namespaceNameExtension);
            ModelType = modelType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NamespaceInfo"/> class.
        /// </summary>
        /// <param name="namespaceName">Name of the namespace.</param>
        /// <param name="libraryDefinition">The library definition.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public NamespaceInfo(string namespaceName, ILibraryDefinition libraryDefinition)
        {
            _libraryDefinition = libraryDefinition;
            // The model type is set before NamespaceRoot is read below. With None, the root is
            // only the library name.
            ModelType = ModelType.None;

            // NamespaceRoot depends on the library and the model type, so both must be assigned
            // before this line. It removes the root text wherever it occurs, and any leading dot
            // is stripped afterwards. Example: "Lib.Orders" with library "Lib" becomes ".Orders"
            // and then "Orders".
            var ns = namespaceName.RemoveAll(NamespaceRoot);

            _namespaceNameExtension = getNamespaceNameExtensionWithoutLocalizationCountryCode(ns);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NamespaceInfo"/> class protected.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected NamespaceInfo()
        {
        }

        /// <summary>
        /// Are two namespaces equal?
        /// </summary>
        /// <param name="left">The left namespace.</param>
        /// <param name="right">The right namespace.</param>
        /// <returns><c>true</c> if the namespaces are logically equal, <c>false</c> otherwise.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator ==(NamespaceInfo left, NamespaceInfo right)
        {
            // Goes through object.Equals, which handles null on either side before calling the
            // override.
            return Equals(left, right);
        }

        /// <summary>
        /// Are two namespaces not equal?
        /// </summary>
        /// <param name="left">The left namespace.</param>
        /// <param name="right">The right namespace.</param>
        /// <returns><c>true</c> if the namespaces are not logically equal, <c>false</c> otherwise.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator !=(NamespaceInfo left, NamespaceInfo right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// Compares the specified other.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int CompareTo(NamespaceInfo other)
        {
            // A null other returns -1, so a non-null namespace sorts before null.
            if (other == null) { return -1; }
            return Name.CompareTo(other.Name);
        }

        /// <summary>
        /// Compares to.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns>System.Int32.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int CompareTo(object other)
        {
            // Compares string forms, so any object is accepted. Convert.ToString turns null into
            // an empty string rather than throwing.
            return ToString().CompareTo(Convert.ToString(other));
        }

        /// <summary>
        /// Qualifies the name of a type with this namespace.
        /// </summary>
        /// <param name="typeName">Name of the type.</param>
        /// <returns>The qualified type name.</returns>
        /// <exception cref="ArgumentException">Type name is not valid</exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string QualifyName(string typeName)
        {
            try
            {
                return QualifyName(typeName, false);
            }
            catch (Exception exception)
            {
                // The exception is logged with the type name and this namespace, then rethrown
                // unchanged to the caller.
                exception.LogException("qualifying type name [{0}] with namespace [{1}]", typeName, this);
                throw;
            }
        }

        /// <summary>
        /// Qualifies the name of a type with this namespace.
        /// </summary>
        /// <param name="typeName">Name of the type.</param>
        /// <param name="includeLocalization">Include localization if library is localized</param>
        /// <returns>The qualified type name.</returns>
        /// <exception cref="ArgumentException">Type name is not valid</exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string QualifyName(string typeName, bool includeLocalization)
        {
            try
            {
                // An empty type name is rejected here before any qualifying.
                Guard.EmptyArgument(typeName, "typeName");

                // The check is by name, so any namespace whose name is "Global" also returns the
                // bare type name.
                if (Equals(Global))
                {
                    return typeName;
                }

                // The localized form is used only when the caller asks for it and the library
                // provides localized models. Otherwise the plain name is used.
                if (includeLocalization && LibraryDefinition != null && LibraryDefinition.ProvidesLocalizedModels)
                {
                    return $"{LocalizedName}.{typeName}";
                }

                return $"{Name}.{typeName}";
            }
            catch (Exception exception)
            {
                exception.LogException("qualifying type name [{0}] with namespace [{1}] [includeLocalization: [{2}]]", typeName, this, includeLocalization);
                throw;
            }
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" /> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object other)
        {
            // Null is never equal. The same instance short-circuits before the names are built.
            if (other == null) { return false; }

            if (ReferenceEquals(this, other)) { return true; }

            var ns = other as NamespaceInfo;
            // Objects of other types are never equal.
            return ns != null && Equals(ns);
        }
        
        /// <summary>
        /// Serves as a hash function for this type.
        /// </summary>
        /// <returns>A hash code for the current <see cref="T:System.Object" />.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            // Hashing by name keeps hash codes consistent with name-based equality.
            return Name.GetHashCode();
        }

        /// <summary>
        /// Represents the namespace as string.
        /// </summary>
        /// <returns>The namespace name.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Gets the name extension for model type.
        /// </summary>
        /// <returns>System.String.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetNameExtensionForModelType()
        {
            // Model types without a case keep this empty string.
            var extensionRoot = string.Empty;

            switch (ModelType)
            {
                case ModelType.View: 
                    extensionRoot = "View";
                    break;
                case ModelType.ViewAssembler:
                case ModelType.ViewProvider:
                    extensionRoot = "View.Element";
                    break;
            }

            return extensionRoot;
        }

        /// <summary>
        /// Gets the name of the namespace extension without localization country code.
        /// </summary>
        /// <param name="namespaceNameExtension"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string getNamespaceNameExtensionWithoutLocalizationCountryCode(string namespaceNameExtension)
        {
            if (namespaceNameExtension.IsNotEmpty())
            {
                // strip starting dot if it exists
                if (namespaceNameExtension.StartsWith("."))
                {
                    // Only one leading dot is removed.
                    namespaceNameExtension = namespaceNameExtension.Substring(1);
                }

                // make sure localization country code is removed from parts if we have it
                var parts = namespaceNameExtension.Split('.');
                // Only the last part is checked against the known country codes. Example:
                // "Orders.CC" becomes "Orders". An extension that is only a code ("CC") becomes an
                // empty string.
                if (Localization.CountryCodes.Contains(parts.Last()))
                {
                    namespaceNameExtension = parts.Take(parts.Count() - 1).JoinString(".");
                }
            }

            return namespaceNameExtension;
        }

        /// <summary>
        /// Equalses the specified other.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool Equals(NamespaceInfo other)
        {
            // Equality is by name alone, so namespaces with different libraries or model types but
            // the same built name are equal. GetHashCode follows the same rule.
            return string.Equals(Name, other.Name);
        }
    }
}
