namespace MiriRa.TypeDefinition
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Common;
    using Expression;
    using Renravel.Common;
    using Renravel.Dal.Interface.DataCarrier;
    using Renravel.Dal.Interface.DataCarrier.Project;
    using Renravel.Common.Identifiers;
    using MiriRa.Common;
    using MiriRa.Project;
    using MiriRa.View;

    /// <summary>
    /// Definition of ImageResourceEnum.
    /// </summary>
    public class ImageResourceEnumTypeDefinition : StaticNameTypeDefinition, IComplexTypeDefinition
    {
        public ImageResourceEnumTypeDefinition()
            : base("ImageResourceEnum", "Resources", TypeId, NamespaceInfo.Global)
        {
        }

        /// <summary>
        /// The type id.
        /// </summary>
        private static readonly Identifier TypeId = new GuidIdentifier(Guid.Parse("9c11a856-1681-488d-9239-556b4c0e7ea9"));

        /// <summary>
        /// The monitor lock.
        /// </summary>
        private readonly object monitorLock = new object();

        /// <summary>
        /// The real complex type definition
        /// </summary>
        private ComplexTypeDefinition realComplexTypeDefinition;

        /// <summary>
        /// The last update timestamp
        /// </summary>
        private long lastUpdateTimestamp;

        /// <summary>
        /// Gets a value indicating whether this instance has members.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has members, <c>false</c> otherwise.
        /// </value>
        public override bool HasMembers => this.RealComplexTypeDefinition.HasMembers;

        /// <summary>
        /// Gets the type initializer mode used to determine how to initialize this type.
        /// </summary>
        /// <value>The type initializer mode.</value>
        public override TypeInitializationMode TypeInitializationMode => TypeInitializationMode.NotInitializable;

        /// <summary>
        /// Gets the classification of the type definition.
        /// </summary>
        /// <value>The classification of the type definition.</value>
        public override TypeDefinitionClassification Classification =>
            TypeDefinitionClassification.BuiltIn | TypeDefinitionClassification.Enum |
            TypeDefinitionClassification.DynamicViewRelatedEnumeration;

        /// <summary>
        /// Gets a value indicating whether the type definition shall be declarable.
        /// </summary>
        /// <value>
        /// <c>True</c>, if this instance is declarable, <c>false</c> otherwise.
        /// </value>
        public override bool IsDeclarable => false;

        /// <summary>
        /// Gets the model definition the type is declared into. Null, if the type is not declared at the project level.
        /// </summary>
        /// <value>The model definition.</value>
        public override IModelDefinition ModelDefinition { get => null; set { } }

        /// <summary>
        /// Gets a collection of members directly declared by this type.
        /// </summary>
        /// <value>A collection of directly declared members.</value>
        public IEnumerable<IBasicVariableDefinition> Members => ((ITypeMemberContainer)this.RealComplexTypeDefinition).Members;

        /// <summary>
        /// Gets the collection of all directly declared methods.
        /// </summary>
        /// <value>The collection of methods.</value>
        public IEnumerable<IMethodDefinition> Methods => this.RealComplexTypeDefinition.Methods;

        /// <summary>
        /// Gets a collection of all variables declared by this type.
        /// </summary>
        /// <value>The collection of variables.</value>
        public IEnumerable<IVariableDefinition> Variables => this.RealComplexTypeDefinition.Variables;

        /// <summary>
        /// Gets the library this type belongs to or null if the type is not registered to a library.
        /// </summary>
        /// <value>The library or null.</value>
        public ILibraryDefinition LibraryDefinition => this.RealComplexTypeDefinition.LibraryDefinition;

        /// <summary>
        /// Gets the container item type definition.
        /// </summary>
        /// <value>The container item type definition.</value>
        public ITypeDefinition ListItemTypeDefinition => this.RealComplexTypeDefinition.ListItemTypeDefinition;

        /// <summary>
        /// Gets the <see cref="TypeDefinition.SimpleTypeMembers"/> defined by this type.
        /// </summary>
        /// <value>The available simple type members.</value>
        public IEnumerable<IBasicVariableDefinition> SimpleTypeMembers =>
            this.RealComplexTypeDefinition.SimpleTypeMembers;

        /// <summary>
        /// Gets the real complex type definition.
        /// </summary>
        /// <value>The real complex type definition.</value>
        private ComplexTypeDefinition RealComplexTypeDefinition
        {
            // Built lazily and rebuilt whenever the theme service reports a newer timestamp than
            // the one recorded at the last build, so image members follow theme edits.
            get
            {
                // Unlocked fast path: when nothing changed, readers return the cached definition
                // without taking the lock.
                if (this.realComplexTypeDefinition == null || ThemeResourceService.Current.LastUpdateTimestamp > this.lastUpdateTimestamp)
                    lock (this.monitorLock)
                    {
                        // Checked again under the lock so that two threads seeing a stale state
                        // rebuild only once; the second finds the timestamp already updated.
                        if (this.realComplexTypeDefinition == null || ThemeResourceService.Current.LastUpdateTimestamp > this.lastUpdateTimestamp)
                        {
                            // Remove all types in case a member is removed in the themes.
                            this.RemoveMemberTypes();

                            // The wrapped definition is created once and reused on later rebuilds;
                            // only its members are replaced, so references held to it stay valid.
                            if (this.realComplexTypeDefinition == null)
                            {
                                this.realComplexTypeDefinition = new ComplexTypeDefinition(this.Name, this.Namespace, ImageResourceEnumTypeDefinition.TypeId);
                                // The wrapper's classification (BuiltIn, Enum,
                                // DynamicViewRelatedEnumeration) is copied so the wrapped
                                // definition reports the same kind as this type.
                                this.realComplexTypeDefinition.UpdateClassification(this.Classification);
                            }

                            // Only application projects contribute image entries; for other
                            // project types the enumeration is left empty after the removal above.
                            var projectDefinition = ProjectDefinition.Current;
                            if (projectDefinition.ProjectType == ProjectType.Application)
                            {
                                // Only resources of the default theme that are images become
                                // entries; an empty result leaves the enumeration with no members.
                                var resources = ThemeResourceService.Current.RetrieveThemeResources(projectDefinition.ImplementationLibrary, projectDefinition.DisplaySettings.DefaultTheme, true)
                                    .Where(resource => resource.ThemeResourceType == ThemeResourceType.Image).ToList();
                                if (resources.IsNotEmpty())
                                    foreach (var resource in resources)
                                    {
                                        // Each entry gets its own type, registered with the type
                                        // service, so it can be unregistered again by
                                        // RemoveMemberTypes on the next rebuild.
                                        var imageResourceEnumEntryTypeDefinition = new ImageResourceEnumEntryTypeDefinition(resource);
                                        TypeDefinitionService.Current.RegisterType(imageResourceEnumEntryTypeDefinition);
                                        this.realComplexTypeDefinition.AddReadOnlyMember(resource.Name, imageResourceEnumEntryTypeDefinition);
                                    }
                            }

                            // The timestamp is recorded last, so if any step above throws, the
                            // next access sees a stale state and tries the rebuild again.
                            this.lastUpdateTimestamp = ThemeResourceService.Current.LastUpdateTimestamp;
                        }
                    }

                // Returned outside the lock; a reader may get the instance while another thread is
                // rebuilding its members.
                return this.realComplexTypeDefinition;
            }
        }

        /// <summary>
        /// Creates a deep clone of this instance.
        /// </summary>
        /// <returns>A deep clone.</returns>
        public override object Clone()
        {
            try
            {
                // MemberwiseClone shares the lock object and copies the timestamp, so the clone
                // does not rebuild until the themes change again.
                var clone = (ImageResourceEnumTypeDefinition)this.MemberwiseClone();

                // Uses the field, not the property, so no rebuild happens; if the definition was
                // never built the clone keeps a null field and builds it on first access.
                clone.realComplexTypeDefinition = (ComplexTypeDefinition)this.realComplexTypeDefinition?.Clone();

                return clone;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating clone of [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Adds a variable-arguments method to this container.
        /// </summary>
        /// <param name="methodName">The method name.</param>
        /// <param name="determineArguments">The function used to determine the arguments.</param>
        /// <param name="returnTypeDefinition">The return type.</param>
        public void AddDynamicArgumentsMethod(string methodName, Func<IEnumerable<IArgumentDefinition>> determineArguments, ITypeDefinition returnTypeDefinition)
        {
            try
            {
                // Goes through the property, so a stale or unbuilt definition is rebuilt before
                // the method is added.
                this.RealComplexTypeDefinition.AddDynamicArgumentsMethod(methodName, determineArguments, returnTypeDefinition);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "adding dynamic type method [{0}] to type [{1}]", methodName, this);
                throw;
            }
        }

        /// <summary>
        /// Adds a new method to the container.
        /// </summary>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="returnType">The return type.</param>
        public void AddMethod(string methodName, ITypeDefinition returnType)
        {
            try
            {
                this.RealComplexTypeDefinition.AddMethod(methodName, returnType);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "adding method [{0}] of type [{1}] to type [{2}]", methodName, returnType, this);
                throw;
            }
        }

        /// <summary>
        /// Adds a dynamic type method.
        /// </summary>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="determineDataTypeFunction">The function determining the data type.</param>
        public void AddDynamicTypeMethod(string methodName, Func<IEnumerable<IExpression>, ITypeDefinition> determineDataTypeFunction)
        {
            try
            {
                this.RealComplexTypeDefinition.AddDynamicTypeMethod(methodName, determineDataTypeFunction);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "adding dynamic type method [{0}] to type [{1}]", methodName, this);
                throw;
            }
        }

        /// <summary>
        /// Adds a dynamic type method.
        /// </summary>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="arguments">The arguments.</param>
        /// <param name="determineDataTypeFunction">The function determining the data type.</param>
        public void AddDynamicTypeMethod(string methodName, IEnumerable<IArgumentDefinition> arguments, Func<IEnumerable<IExpression>, ITypeDefinition> determineDataTypeFunction)
        {
            try
            {
                this.RealComplexTypeDefinition.AddDynamicTypeMethod(methodName, arguments, determineDataTypeFunction);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "adding dynamic type method [{0}] to type [{1}]", methodName, this);
                throw;
            }
        }

        /// <summary>
        /// Gets the initialization members used to create a staging type for this built-in type.
        /// </summary>
        /// <returns>A collection of members used to initialize this type</returns>
        protected override IEnumerable<IBasicVariableDefinition> GetInitializationMembers()
        {
            // Members come from the theme resources at run time, not from a fixed staging list.
            return Enumerable.Empty<IBasicVariableDefinition>();
        }

        /// <summary>
        /// Removes the member types.
        /// </summary>
        private void RemoveMemberTypes()
        {
            // Nothing to remove before the first build.
            if (this.realComplexTypeDefinition != null)
            {
                // Entry types are unregistered before the variables are removed, while the members
                // can still be enumerated to reach them.
                foreach (var member in this.realComplexTypeDefinition.Variables)
                    TypeDefinitionService.Current.UnregisterType(member.DataType);

                this.realComplexTypeDefinition.RemoveVariables(this.realComplexTypeDefinition.Variables);
            }
        }
    }
}
