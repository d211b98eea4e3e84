namespace Renravel.UI.View.EntityCreator
{
    #region Using Directives

    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using Renravel.Common.Identifiers;
    using Renravel.Common.Utility;
    using Infrastructure.Navigation;
    using Prism.Regions;

    #endregion

    /// <summary>
    /// Navigation parameters used when creating a new element or enumeration.
    /// </summary>
    public class EntityCreatorNavigationParameters
        : RenravelNavigationParameters
    {
        #region Fields

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the current library id.
        /// </summary>
        public Identifier LibraryId { get; private set; }

        /// <summary>
        /// Gets or sets the name of the namespace extension.
        /// </summary>
        /// <value>
        /// The name of the namespace extension.
        /// </value>
        public string NamespaceExtension { get; private set; }

        /// <summary>
        /// Gets the category identifier.
        /// </summary>
        public string CategoryName { get; set; }

        /// <summary>
        /// Get the value that determines if the element being created is an enumeration.
        /// If false, then an element is being created.
        /// If true, then an enumeration is being created.
        /// </summary>
        public bool IsEnumeration { get; private set; }

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityCreatorNavigationParameters"/> class.
        /// </summary>
        /// <param name="navigationUriQueryParameters">The navigation URI arguments.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public EntityCreatorNavigationParameters(NavigationParameters navigationUriQueryParameters)
            : base(navigationUriQueryParameters)
        {
            //// Validate

            Guard.NullArgument(navigationUriQueryParameters, "navigationUriQueryParameters");

            //// Determine

            string categoryName = navigationUriQueryParameters.GetValue<string>("CategoryName");
            // The query constructor reads every value as a string; a missing key is treated as
            // empty and the matching property keeps its default.
            string namespaceExtension = navigationUriQueryParameters.GetValue<string>("NamespaceExtension");
            // Only a non-empty library id is parsed, so a navigation without it leaves LibraryId
            // unset rather than failing.
            string libraryIdString = navigationUriQueryParameters.GetValue<string>("LibraryId");
            // Expected to hold text that bool.Parse accepts, such as "True" or "false" in any
            // casing; other non-empty text throws.
            string isEnumerationString = navigationUriQueryParameters.GetValue<string>("IsEnumeration");

            //// Apply

            CategoryName = categoryName;
            // Both names are copied as read, so they may be null when the query omits them.
            NamespaceExtension = namespaceExtension;

            // An empty or missing id is skipped; a malformed non-empty one makes Identifier.Parse
            // fail and the constructor throw.
            if (libraryIdString.IsNotEmpty())
            {
                LibraryId = Identifier.Parse(libraryIdString);
            }

            // When absent the flag stays false, so an element rather than an enumeration is
            // created by default.
            if (isEnumerationString.IsNotEmpty())
            {
                IsEnumeration = bool.Parse(isEnumerationString);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityCreatorNavigationParameters" /> class.
        /// </summary>
        /// <param name="libraryId">The library id that will own the newly created element.</param>
        /// <param name="entityNamespaceExtension">The entity namespace extension.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SuppressMessage("ReSharper", "IntroduceOptionalParameters.Global", Justification = "Intent of code.")]
        public EntityCreatorNavigationParameters(Identifier libraryId, string entityNamespaceExtension)
        {
            // The two-argument form always asks for an element, never an enumeration.
            this.Initialize(libraryId, entityNamespaceExtension, false);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityCreatorNavigationParameters" /> class.
        /// </summary>
        /// <param name="libraryId">The library id that will own the newly created element.</param>
        /// <param name="entityNamespaceExtension">The entity namespace extension.</param>
        /// /// <param name="isEnumeration">The value that determines if an enumeration should be created. A value
        /// of false means an element should be created.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public EntityCreatorNavigationParameters(Identifier libraryId, string entityNamespaceExtension, bool isEnumeration)
        {
            // All direct constructors share Initialize so the library id check applies to each of
            // them.
            this.Initialize(libraryId, entityNamespaceExtension, isEnumeration);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Initializes the specified library id.
        /// </summary>
        /// <param name="libraryId">The library id.</param>
        /// <param name="entityNamespaceExtension">The entity namespace extension.</param>
        /// /// <param name="isEnumeration">The value that determines if an enumeration should be created. A value
        /// of false means an element should be created.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global", Justification = "Required.")]
        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Local", Justification = "Intent of code.")]
        [SuppressMessage("ReSharper", "MemberCanBeMadeStatic.Local", Justification = "Intent of code.")]
        [SuppressMessage("ReSharper", "MemberCanBePrivate.Local", Justification = "Intent of code.")]
        private void Initialize(Identifier libraryId, string entityNamespaceExtension = null, bool isEnumeration = false)
        {
            //// Validate

            Guard.NullArgument(libraryId, "libraryId");

            //// Apply

            LibraryId = libraryId;
            // The namespace extension is not validated and may be null.
            NamespaceExtension = entityNamespaceExtension;
            // CategoryName is not set on this path and stays null unless assigned afterwards.
            IsEnumeration = isEnumeration;
        }

        #endregion
    }
}
