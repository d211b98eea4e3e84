using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.Expression;
using MiriRa.Project;
using MiriRa.VariableDefinition;

namespace MiriRa.TypeDefinition
{
    /// <summary>
    ///     Represents a structured collection of members with defined names, where each member is associated with a type.
    /// </summary>
    public class ComplexTypeDefinition : TypeDefinitionBase, IComplexTypeDefinition, ITypeMemberContainer
    {
        /// <summary>
        ///     The friendly name of the type.
        /// </summary>
        private readonly string friendlyName;

        /// <summary>
        ///     The classification of the type.
        /// </summary>
        private TypeDefinitionClassification classification;

        /// <summary>
        ///     The effective name.
        /// </summary>
        private string effectiveName;

        /// <summary>
        ///     A value indicating whether this instance is immutable.
        /// </summary>
        private bool isImmutable;

        /// <summary>
        ///     The methods
        /// </summary>
        private IList<IMethodDefinition> methods;

        /// <summary>
        ///     The model definition.
        /// </summary>
        private IModelDefinition modelDefinition;

        /// <summary>
        ///     The name of the type.
        /// </summary>
        private string name;

        /// <summary>
        ///     The namespace of the type.
        /// </summary>
        private NamespaceInfo @namespace;

        /// <summary>
        ///     The namespace that was provided in the constructor
        /// </summary>
        private NamespaceInfo namespaceProvidedInConstructor;

        /// <summary>
        /// The source of the complex type.
        /// </summary>
        private object source;
        /// <summary>
        /// The variable definitions collection.
        /// </summary>
        private VariableDefinitionCollection variableDefinitions;

        /// <summary>
        /// Initializes a new instance of the <see cref="ComplexTypeDefinition"/> class.
        /// </summary>
        /// <param name="name">The type name.</param>
        /// <param name="namespaceInfo">The namespace.</param>
        /// <param name="identifier">The id for the type definition.</param>
        /// <summary>
        /// The type of a model: it takes the model's name, namespace and id.
        /// </summary>
        public ComplexTypeDefinition(IModelDefinition modelDefinition)
            : this(modelDefinition.Name, modelDefinition.Namespace, modelDefinition.Id)
        {
            ModelDefinition = modelDefinition;
        }

        public ComplexTypeDefinition(string name, NamespaceInfo namespaceInfo, Identifier identifier)
            : this(name, name, namespaceInfo, identifier)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ComplexTypeDefinition" /> class.
        /// </summary>
        /// <param name="name">The type name.</param>
        /// <param name="friendlyName">The type friendly name.</param>
        /// <param name="typeNamespace">The type namespace.</param>
        /// <param name="identifier">The id for the type definition.</param>
        public ComplexTypeDefinition(string name, string friendlyName, NamespaceInfo typeNamespace, Identifier identifier)
            : base(identifier)
        {
            Guard.EmptyArgument(name, nameof(name));
            Guard.EmptyArgument(friendlyName, nameof(friendlyName));
            this.name = name;
            // The namespace stored here is only a fallback. An owning model's namespace or an
            // effective namespace hides it, as the Namespace getter shows.
            @namespace = typeNamespace;
            this.friendlyName = friendlyName;
            // This goes through the property rather than the field so that the change
            // notifications fire. Later code relies on the collection never being null.
            VariableDefinitions = new VariableDefinitionCollection();
            methods = new List<IMethodDefinition>();
        }

        /// <summary>
        ///     Gets the methods of the type .
        /// </summary>
        /// <value>The methods.</value>
        public virtual IEnumerable<IMethodDefinition> Methods
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return methods; }
        }

        /// <summary>
        /// Gets the variables.
        /// </summary>
        /// <value>The variables.</value>
        public virtual IEnumerable<IVariableDefinition> Variables
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return VariableDefinitions; }
        }

        /// <summary>
        /// Gets the list item type definition.
        /// </summary>
        /// <value>The list item type definition.</value>
        public virtual ITypeDefinition ListItemTypeDefinition
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return null; }
        }

        /// <summary>
        /// Gets the members that satisfy the simple type interface.
        /// </summary>
        /// <value>The simple type members.</value>
        public virtual IEnumerable<IBasicVariableDefinition> SimpleTypeMembers
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                VariableDefinitionCollection list = new VariableDefinitionCollection();
                foreach (IVariableDefinition variable in Variables)
                {
                    // A member counts only when its type is a SimpleTypeDefinition that is built
                    // in or an enum. Simple types that are neither are left out.
                    if (variable.DataType is SimpleTypeDefinition && (variable.DataType.IsBuiltIn() || variable.DataType.IsEnum()))
                    {
                        list.AddVariableDefinition(variable);
                    }
                }

                // A fresh list is built on every read, so callers get a snapshot that does not
                // track later member changes.
                return list.Cast<IBasicVariableDefinition>().ToList();
            }
        }

        /// <summary>
        ///     Gets the name of the model.
        /// </summary>
        /// <value>The name of the model.</value>
        public override string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (effectiveName.IsNotEmpty())
                {
                    return effectiveName;
                }

                // The effective name wins over everything; without one, an owning model's name is
                // used, and the stored name only when there is no model. For example, with no
                // effective name and a model named Order, Name returns Order even though a
                // different name was passed to the constructor.
                return ModelDefinition != null ? ModelDefinition.Name : name;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // The comparison is with the stored name, not the computed Name. Assigning the
                // value Name already returns can still change the field and raise a change event
                // when an effective name or model name is what Name returns.
                if (string.Equals(name, value, StringComparison.Ordinal))
                {
                    return;
                }

                Guard.State(ModelDefinition != null, "Cannot set name on a complex type with a non-null model definition.");
                name = value;
                // Only the Name change is raised. FriendlyName is unaffected, because it comes
                // from the separate friendlyName field or the model.
                OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        ///     Gets the classification.
        /// </summary>
        /// <value>The classification.</value>
        public override TypeDefinitionClassification Classification
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return classification; }
        }

        /// <summary>
        /// Gets or sets the model definition the component is in.
        /// </summary>
        /// <value>The model definition.</value>
        public override IModelDefinition ModelDefinition
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return modelDefinition; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (Equals(modelDefinition, value))
                {
                    return;
                }

                Guard.State(IsImmutable, "Cannot update an immutable type.");
                modelDefinition = value;
                OnPropertyChanged(nameof(ModelDefinition));
            }
        }

        /// <summary>
        ///     Gets a value indicating whether this instance has members.
        /// </summary>
        /// <value><c>true</c> if this instance has members; otherwise, <c>false</c>.</value>
        public override bool HasMembers
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return VariableDefinitions.Any() || methods.Any(); }
        }

        /// <summary>
        ///     Gets the type initialization mode.
        /// </summary>
        /// <value>The type initialization mode.</value>
        public override TypeInitializationMode TypeInitializationMode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return TypeInitializationMode.Complex; }
        }

        /// <summary>
        ///     Gets a value indicating whether this instance is immutable.
        /// </summary>
        /// <value><c>true</c> if this instance is immutable; otherwise, <c>false</c>.</value>
        public override bool IsImmutable
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return isImmutable; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (isImmutable == value)
                {
                    return;
                }

                // The flag and its event change first, then the member collection and every
                // current method are switched to match. Methods added later are not touched here.
                isImmutable = value;
                OnPropertyChanged(nameof(IsImmutable));
                // This relies on VariableDefinitions being non-null, which the constructor
                // guarantees by assigning a collection before any other call.
                VariableDefinitions.IsImmutable = value;
                foreach (IMethodDefinition methodDefinition in methods)
                {
                    methodDefinition.IsImmutable = value;
                }
            }
        }

        /// <summary>
        /// Gets the friendly name of the type.
        /// </summary>
        /// <value>The friendly name.</value>
        public override string FriendlyName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // The effective name replaces the friendly name only for types classified as
                // Dynamic. For other classifications it affects Name alone, and FriendlyName falls
                // back to the model's display name or the constructor's friendly name.
                if (Classification.HasFlag(TypeDefinitionClassification.Dynamic) && effectiveName.IsNotEmpty())
                {
                    return effectiveName;
                }

                return ModelDefinition != null ? ModelDefinition.DisplayName : friendlyName;
            }
        }

        /// <summary>
        /// Gets or sets the namespace.
        /// </summary>
        /// <value>The namespace.</value>
        public override NamespaceInfo Namespace
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // A namespace given through SetEffectiveNamespace takes precedence over both the
                // model's namespace and the stored one. Once set to a non-null value, the setter
                // below changes a field the getter never reads.
                if (namespaceProvidedInConstructor != null)
                {
                    return namespaceProvidedInConstructor;
                }

                return ModelDefinition != null ? ModelDefinition.Namespace : this.@namespace;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Reference or operator equality is checked against the stored field, not the
                // computed Namespace, for the same reason as in the Name setter.
                if (this.@namespace == value)
                {
                    return;
                }

                Guard.State(IsImmutable, "Cannot modify an immutable type.");
                Guard.State(ModelDefinition != null, "Cannot set namespace on a complex type with a non-null model definition.");
                this.@namespace = value;
                OnPropertyChanged(nameof(Namespace));
            }
        }

        /// <summary>
        /// Gets the library of the type.
        /// </summary>
        public ILibraryDefinition LibraryDefinition
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ModelDefinition?.LibraryDefinition; }
        }

        IEnumerable<IBasicVariableDefinition> ITypeMemberContainer.Members
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Variables come before methods in the combined list. Each call allocates a new
                // list.
                List<IBasicVariableDefinition> members = Variables.Cast<IBasicVariableDefinition>().ToList();
                members.AddRange(Methods);
                return members;
            }
        }

        internal object Source
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return source; }
            
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Reference or overridden equality suppresses redundant notifications when the
                // same source is assigned again.
                if (Equals(source, value))
                {
                    return;
                }

                source = value;
                OnPropertyChanged(nameof(Source));
            }
        }

        /// <summary>
        /// Gets the variable definitions.
        /// </summary>
        /// <value>The variable definitions.</value>
        protected VariableDefinitionCollection VariableDefinitions
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return variableDefinitions; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (Equals(variableDefinitions, value))
                {
                    return;
                }

                variableDefinitions = value;
                // Every property derived from the member collection is raised, so bindings on
                // Variables, SimpleTypeMembers, Members and HasMembers refresh when the collection
                // object is swapped.
                OnPropertyChanged(nameof(Variables));
                OnPropertyChanged(nameof(SimpleTypeMembers));
                // nameof on the interface member yields the plain text "Members", which is the
                // name bindings see.
                OnPropertyChanged(nameof(ITypeMemberContainer.Members));
                OnPropertyChanged(nameof(HasMembers));
                OnPropertyChanged(nameof(VariableDefinitions));
            }
        }

        /// <summary>
        ///     Returns a new object that is a copy of this instance. The current instance will not be populated.
        /// </summary>
        /// <returns>
        ///     A new object that is a copy of this instance.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override object Clone()
        {
            try
            {
                // MemberwiseClone copies field references, so the clone would share the variable
                // and method lists with this instance. Both are replaced next, so that adding
                // members to the clone never alters the source.
                ComplexTypeDefinition clone = (ComplexTypeDefinition)MemberwiseClone();
                clone.VariableDefinitions = (VariableDefinitionCollection)VariableDefinitions.Clone();
                // Each method is cloned individually. The clones keep whatever owner reference
                // MethodDefinition.Clone gives them, which this code does not reset.
                clone.methods = methods.Select(methodDefinition => methodDefinition.Clone()).Cast<IMethodDefinition>().ToList();
                // The clone always starts mutable, whatever the state of the source. Because the
                // VariableDefinitions setter ran first, the new collection and the cloned methods
                // are also switched by this cascade.
                clone.IsImmutable = false;
                // IsClone is set after IsImmutable. It is a base-class flag whose effect is
                // decided outside this file.
                clone.IsClone = true;
                return clone;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating clone of [{0}]", this);
                throw;
            }
        }

        /// <summary>
        ///     Adds the method.
        /// </summary>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="returnType">The return type.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void AddMethod(string methodName, ITypeDefinition returnType)
        {
            try
            {
                Guard.State(IsImmutable, "Cannot modify an immutable type.");
                methods.Add(new MethodDefinition(methodName, this, returnType));
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "adding method [{0}] to type [{1}]", methodName, this);
                throw;
            }
        }

        /// <summary>
        ///     Adds the dynamic type method.
        /// </summary>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="determineDataTypeFunction">The determine data type function.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void AddDynamicTypeMethod(string methodName, Func<IEnumerable<IExpression>, ITypeDefinition> determineDataTypeFunction)
        {
            try
            {
                Guard.State(IsImmutable, "Cannot modify an immutable type.");
                methods.Add(new DynamicTypeMethodDefinition(methodName, this, determineDataTypeFunction));
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "adding dynamic type method [{0}] to type [{1}]", methodName, this);
                throw;
            }
        }

        /// <summary>
        ///     Adds the dynamic type method.
        /// </summary>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="arguments">The arguments.</param>
        /// <param name="determineDataTypeFunction">The determine data type function.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddDynamicTypeMethod(string methodName, IEnumerable<IArgumentDefinition> arguments, Func<IEnumerable<IExpression>, ITypeDefinition> determineDataTypeFunction)
        {
            try
            {
                Guard.State(IsImmutable, "Cannot modify an immutable type.");
                methods.Add(new DynamicTypeMethodDefinition(methodName, this, arguments, determineDataTypeFunction));
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "adding dynamic type method [{0}] to type [{1}]", methodName, this);
                throw;
            }
        }

        /// <summary>
        ///     Adds the dynamic arguments method.
        /// </summary>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="determineArgumentsTypeFunction">The determine data type function.</param>
        /// <param name="returnTypeDefinition">The return type definition.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddDynamicArgumentsMethod(string methodName, Func<IEnumerable<IArgumentDefinition>> determineArgumentsTypeFunction, ITypeDefinition returnTypeDefinition)
        {
            try
            {
                Guard.State(IsImmutable, "Cannot modify an immutable type.");
                methods.Add(new DynamicArgumentsMethodDefinition(methodName, this, determineArgumentsTypeFunction, returnTypeDefinition));
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "adding dynamic type method [{0}] to type [{1}]", methodName, this);
                throw;
            }
        }

        /// <summary>
        /// Sets the type's effective name.
        /// </summary>
        /// <param name="effectiveName">The effective name.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetEffectiveName(string effectiveName)
        {
            try
            {
                Guard.State(IsImmutable, "Cannot modify an immutable type.");
                // This field is read by both Name and FriendlyName. An empty value means no
                // override.
                this.effectiveName = effectiveName;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "setting effective name of type [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Sets the type's effective namespace.
        /// </summary>
        /// <param name="effectiveNamespace">The effective namespace.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetEffectiveNamespace(NamespaceInfo effectiveNamespace)
        {
            try
            {
                Guard.State(IsImmutable, "Cannot modify an immutable type.");
                // The effective namespace is stored in the field the Namespace getter checks
                // first. Passing null restores the model or stored namespace.
                namespaceProvidedInConstructor = effectiveNamespace;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "setting effective name of type [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Adds a member with the given name and type.
        /// </summary>
        /// <param name="name">Name of the member.</param>
        /// <param name="complexTypeDefinition">The member type.</param>
        /// <returns>A new <see cref="IComplexTypeDefinition"/>.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IComplexTypeDefinition AddMember(string name, ITypeDefinition complexTypeDefinition)
        {
            try
            {
                Guard.EmptyArgument(name, nameof(name));
                Guard.NullArgument(complexTypeDefinition);
                Guard.State(IsImmutable, "Cannot modify an immutable type.");
                variableDefinitions.DefineMemberVariable(name, this, complexTypeDefinition);
                // This returns the same instance, so member additions can be chained.
                return this;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "adding member [{0}] to type [{1}]", name, this);
                throw;
            }
        }

        /// <summary>
        /// Adds or replaces a member with the given name and type.
        /// </summary>
        /// <param name="name">Name of the member.</param>
        /// <param name="complexTypeDefinition">The member type.</param>
        /// <returns>A new <see cref="IComplexTypeDefinition"/>.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IComplexTypeDefinition RedefineMember(string name, ITypeDefinition complexTypeDefinition)
        {
            try
            {
                Guard.EmptyArgument(name, nameof(name));
                Guard.NullArgument(complexTypeDefinition);
                Guard.State(IsImmutable, "Cannot modify an immutable type.");
                // The existing member is removed before the new definition is added, so a name
                // that is not already present still ends up defined. The new member is appended
                // after the remaining ones.
                variableDefinitions.UndefineVariable(name);
                variableDefinitions.DefineMemberVariable(name, this, complexTypeDefinition);
                return this;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "adding member [{0}] to type [{1}]", name, this);
                throw;
            }
        }

        /// <summary>
        /// Adds a read only member with the given name and type.
        /// </summary>
        /// <param name="name">Name of the member.</param>
        /// <param name="typeDefinition">The member type.</param>
        /// <returns>A new <see cref="IComplexTypeDefinition"/>.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IComplexTypeDefinition AddReadOnlyMember(string name, ITypeDefinition typeDefinition)
        {
            try
            {
                Guard.EmptyArgument(name, nameof(name));
                Guard.NullArgument(typeDefinition);
                Guard.State(IsImmutable, "Cannot modify an immutable type.");
                variableDefinitions.DefineMemberVariable(name, this, typeDefinition, VariableClassificationType.ReadOnly);
                return this;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "adding read only member [{0}] to type [{1}]", name, this);
                throw;
            }
        }

        /// <summary>
        /// Updates the classification.
        /// </summary>
        /// <param name="classification">The classification.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateClassification(TypeDefinitionClassification classification)
        {
            try
            {
                Guard.State(IsImmutable, "Cannot modify an immutable type.");
                // Only the field is replaced. No change notification is raised, so bound views of
                // Classification or FriendlyName do not refresh on their own.
                this.classification = classification;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "updating classification of [{0}] to [{1}]", this, classification);
                throw;
            }
        }

        /// <summary>
        /// Adds the method.
        /// </summary>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="returnType">The return type.</param>
        /// <param name="arguments">The arguments.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddMethod(string methodName, ITypeDefinition returnType, IEnumerable<IArgumentDefinition> arguments)
        {
            try
            {
                Guard.State(IsImmutable, "Cannot modify an immutable type.");
                methods.Add(new MethodDefinition(methodName, this, returnType, arguments));
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "adding method [{0}] to type [{1}]", methodName, this);
                throw;
            }
        }

        /// <summary>
        /// Adds a member with the given variable definition.
        /// </summary>
        /// <param name="variableDefinition">The variable definition.</param>
        /// <returns>A new <see cref="IComplexTypeDefinition"/>.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IComplexTypeDefinition AddMember(IVariableDefinition variableDefinition)
        {
            try
            {
                Guard.NullArgument(variableDefinition);
                Guard.State(IsImmutable, "Cannot modify an immutable type.");
                variableDefinitions.AddVariableDefinition(variableDefinition);
                return this;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "adding member variable [{0}] to type [{1}]", variableDefinition, this);
                throw;
            }
        }

        /// <summary>
        /// Resets the variables.
        /// </summary>
        /// <param name="variableDefinitions">The variable definitions.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ResetVariables(IEnumerable<IVariableDefinition> variableDefinitions)
        {
            try
            {
                Guard.State(IsImmutable, "Cannot modify an immutable type.");
                // Only members that report CanAlter are removed. Fixed members survive, and the
                // incoming definitions are added alongside them.
                this.variableDefinitions.UndefineVariables(x => x != null && x.CanAlter);
                foreach (IVariableDefinition variableDefinition in variableDefinitions)
                {
                    // Each definition goes through AddMember, so null entries and state checks are
                    // handled per item. A failure part-way leaves the earlier removals and
                    // additions in place.
                    this.AddMember(variableDefinition);
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "resetting variables for type [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Removes the variables.
        /// </summary>
        /// <param name="variableDefinitions">The variable definitions.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveVariables(IEnumerable<IVariableDefinition> variableDefinitions)
        {
            try
            {
                Guard.State(IsImmutable, "Cannot modify an immutable type.");
                // Membership is tested with Contains on the given sequence once per existing
                // member. A lazily evaluated argument is therefore re-enumerated each time.
                this.variableDefinitions.UndefineVariables(variableDefinition => variableDefinition != null && variableDefinitions.Contains(variableDefinition));
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "removing variables for type [{0}]", this);
                throw;
            }
        }

        /// <summary>
        ///     Gets the initialization members.
        /// </summary>
        /// <returns>The variables that must be initialized.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override IEnumerable<IBasicVariableDefinition> GetInitializationMembers()
        {
            try
            {
                // Read-only members are excluded because they are not set during initialization.
                // The filter is lazy, so it reflects the members at enumeration time.
                return Variables.Where(variable => !variable.IsReadOnly);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "getting initialization members for type [{0}]", this);
                throw;
            }
        }
    }
}
