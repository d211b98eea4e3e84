using System;
using System.Collections.Generic;
using System.ComponentModel;
using Renravel.Common.Attribute;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Expression;
using MiriRa.Project;

namespace MiriRa.TypeDefinition
{
    /// <summary>  Adapter class to wrap an item type definition in an expression or unique property definition. </summary>
    public abstract class TypeDefinitionAdapter : IdentifierProvider, IComplexTypeDefinition
    {
        private readonly IOperatingContext r_operatingContext;

        private readonly object r_lockObject;
        private IComplexTypeDefinition m_complexTypeDefinition;
        private bool m_complexTypeDefinitionInstantiated;
        private long m_lastUpdateTimestamp;
        private bool m_isClone;
        private bool m_isImmutable;

        /// <summary>  Returns entity definition. </summary>
        public virtual ITypeDefinition BaseTypeDefinition => CorrespondingTypeDefinition.BaseTypeDefinition;
        /// <summary>  Indicates whether this type supports a nullable wrapper. </summary>
        public virtual bool SupportsNullableWrapper => false;
        /// <summary>  Indicates whether this type is defined - used to determine whether types need to be instantiated in a model. </summary>
        public bool IsDefined => true;
        /// <summary>  Returns the type's friendly name. </summary>
        public virtual string FriendlyName => CorrespondingTypeDefinition.FriendlyName;
        /// <summary>  Indicates whether this type can be declared in a model. </summary>
        public virtual bool IsDeclarable => true;
        /// <summary>  Returns information on when this type should be instantiated. </summary>
        public virtual TypeInitializationMode TypeInitializationMode => CorrespondingTypeDefinition.TypeInitializationMode;
        /// <summary>  Returns the name of the type. </summary>
        public virtual string Name { get => ModelDefinition.Name; set => ModelDefinition.Name = value; }
        /// <summary>  Returns the inner type. </summary>
        public virtual ITypeDefinition InnerTypeDefinition => CorrespondingTypeDefinition;
        /// <summary>  Returns entities members. </summary>
        public virtual IEnumerable<IBasicVariableDefinition> Members => CorrespondingTypeDefinition.Members;
        /// <summary> Returns a collection of methods associated with the entity definition. </summary>
        public virtual IEnumerable<IMethodDefinition> Methods => CorrespondingTypeDefinition.Methods;
        /// <summary> Returns a collection of variables associated with the entity definition. </summary>
        public virtual IEnumerable<IVariableDefinition> Variables => CorrespondingTypeDefinition.Variables;
        /// <summary>  Returns a list of members that are simple types. </summary>
        public virtual IEnumerable<IBasicVariableDefinition> SimpleTypeMembers => CorrespondingTypeDefinition.SimpleTypeMembers;
        /// <summary>  Returns a list of members that require explicit initialization. </summary>
        public virtual IEnumerable<IBasicVariableDefinition> InitializationMembers => CorrespondingTypeDefinition.InitializationMembers;

        /// <summary> Returns namespace information. </summary>
        public virtual NamespaceInfo Namespace { get => ModelDefinition.Namespace; set => ModelDefinition.Namespace = value; }
        /// <summary> Returns the qualified name of the type - this is <see cref="Namespace"/>.<see cref="Name"/></summary>
        public virtual string QualifiedName => ModelDefinition.QualifiedName;

        /// <summary> Returns the root type in the inheritance chain. </summary>
        public ITypeDefinition RootAncestor
        {
            get
            {
                // Recursive walk up the base chain. A type with no base is its own root. Example:
                // C derives from B, B from A; C.RootAncestor asks B, which asks A, which returns
                // A.
                ITypeDefinition result = this;
                if (result.BaseTypeDefinition != null)
                {
                    result = result.BaseTypeDefinition.RootAncestor;
                }
                return result;
            }
        }

        /// <summary> Returns the display name - this is the same as <see cref="QualifiedName"/>. </summary>
        public string DisplayName => ModelDefinition.DisplayName;

        /// <summary> Returns whether this type definition adapter is a clone of the original. </summary>
        public bool IsClone
        {
            get => m_isClone;
            set
            {
                // Setting the same value is a no-op and raises no PropertyChanged.
                if (m_isClone == value)
                    return;
                Guard.State(IsImmutable, "Cannot modify an immutable type.");
                m_isClone = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsClone)));
            }
        }

        /// <summary> Returns a flag indicating whether or not the component is immutable. </summary>
        public bool IsImmutable
        {
            get => m_isImmutable;
            set
            {
                // Setting the same value is a no-op and raises no PropertyChanged.
                if (m_isImmutable == value)
                    return;

                m_isImmutable = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsImmutable)));
            }
        }

        /// <summary> Returns the localized qualified name of the type - this is <see cref="Namespace"/>.<see cref="Name"/></summary>
        public string LocalizedQualifiedName => ModelDefinition.LocalizedQualifiedName;
        /// <summary>  Returns the library definition. </summary>
        public ILibraryDefinition LibraryDefinition => ModelDefinition.LibraryDefinition;
        /// <summary>  Returns the list item type definition. </summary>
        public ITypeDefinition ListItemTypeDefinition => CorrespondingTypeDefinition.ListItemTypeDefinition;

        /// <summary>  Returns whether this component has members. </summary>
        public abstract bool HasMembers { get; }
        /// <summary>  Returns the model definition. </summary>
        public abstract IModelDefinition ModelDefinition { get; }
        /// <summary> Returns classification for Type, this cannot be changed after the ComplexTypeDefinition is instantiated.  </summary>
        public abstract TypeDefinitionClassification Classification { get; }

        protected IOperatingContext OperatingContext => r_operatingContext;

        /// <summary>
        /// Each access may rebuild the wrapped definition (see CreateComplexTypeDefinition). Two
        /// reads in one method can therefore return different instances.
        /// </summary>
        protected IComplexTypeDefinition CorrespondingTypeDefinition => CreateComplexTypeDefinition();


        protected TypeDefinitionAdapter([NotNull] Identifier modelId, [NotNull] IOperatingContext operatingContext) : base(modelId)
        {
            r_lockObject = new object();
            r_operatingContext = operatingContext;
        }

        /// <summary> Adds a method to the <see cref="ComplexTypeDefinition"/> with the specified name and return type</summary>
        /// <param name="methodName">Method name.</param>
        /// <param name="returnType">Method return type.</param>
        public virtual void AddMethod(string methodName, ITypeDefinition returnType)
        {
            try
            {
                // Failures are logged with the method and type names and then rethrown unchanged,
                // so callers still see the original exception.
                CorrespondingTypeDefinition.AddMethod(methodName, returnType);
            }
            catch(Exception ex)
            {
                // The log message reads CorrespondingTypeDefinition again, which may itself
                // trigger a rebuild.
                ExceptionLogger.LogException(ex, "adding method [{0}] of type [{1}] to type [{2}]", methodName, returnType, CorrespondingTypeDefinition);
                throw;
            }
        }

        /// <summary> Adds a method that derives its type from its arguments to the <see cref="ComplexTypeDefinition"/> based on the specified method name and method of generating the type</summary>
        /// <param name="methodName">Method name.</param>
        /// <param name="determineDataTypeFunction">Method of determining data type based on its arguments</param>
        public void AddDynamicTypeMethod(string methodName, Func<IEnumerable<IExpression>, ITypeDefinition> determineDataTypeFunction)
        {
            try
            {
                // Logged and rethrown, like AddMethod.
                CorrespondingTypeDefinition.AddDynamicTypeMethod(methodName, determineDataTypeFunction);
            }
            catch(Exception ex)
            {
                ExceptionLogger.LogException(ex, "adding dynamic type method [{0}] to type [{1}]", methodName, CorrespondingTypeDefinition);
                throw;
            }
        }

        /// <summary> Adds a method with arguments that derives its type from its arguments to the <see cref="ComplexTypeDefinition"/> based on the specified method name, arguments, and method of generating the type</summary>
        /// <param name="methodName">Method name.</param>
        /// <param name="arguments">Method name.</param>
        /// <param name="determineDataTypeFunction">Method of determining data type based on its arguments</param>
        public void AddDynamicTypeMethod(string methodName, IEnumerable<IArgumentDefinition> arguments, Func<IEnumerable<IExpression>, ITypeDefinition> determineDataTypeFunction)
        {
            try
            {
                // Logged and rethrown, like AddMethod. The arguments are passed through as given.
                CorrespondingTypeDefinition.AddDynamicTypeMethod(methodName, arguments, determineDataTypeFunction);
            }
            catch(Exception ex)
            {
                ExceptionLogger.LogException(ex, "adding dynamic type method [{0}] to type [{1}]", methodName, CorrespondingTypeDefinition);
                throw;
            }
        }

        /// <summary> Adds a method with arguments that derives its type from determined arguments to the <see cref="ComplexTypeDefinition"/> based on the specified method name and method of generating the arguments</summary>
        /// <param name="methodName">Method name.</param>
        /// <param name="determineArguments">Method of determining additional arguments</param>
        /// <param name="returnTypeDefinition">Method return type definition</param>
        public void AddDynamicArgumentsMethod(string methodName, Func<IEnumerable<IArgumentDefinition>> determineArguments, ITypeDefinition returnTypeDefinition)
        {
            try
            {
                // determineArguments is handed on as a delegate, not invoked here. Arguments are
                // produced whenever the wrapped definition calls it.
                CorrespondingTypeDefinition.AddDynamicArgumentsMethod(methodName, determineArguments, returnTypeDefinition);
            }
            catch(Exception ex)
            {
                ExceptionLogger.LogException(ex, "adding dynamic type method [{0}] to type [{1}]", methodName, CorrespondingTypeDefinition);
                throw;
            }
        }

        /// <summary> Determines whether the current entity definition derives from the given base entity definition. </summary>
        /// <param name="baseType">Base type to check against.</param>
        /// <returns>True if this definition inherits from the provided base, otherwise false.</returns>
        public virtual bool DerivesFrom(ITypeDefinition baseType, IOperatingContext operatingContext)
        {
            try
            {
                // The check is delegated to the wrapped definition. Any failure is logged with
                // both type names and rethrown.
                return CorrespondingTypeDefinition.DerivesFrom(baseType, operatingContext);
            }
            catch(Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining whether type [{0}] derives from type [{1}]", CorrespondingTypeDefinition, baseType);
                throw;
            }
        }
        
        /// <summary> Unwraps the type definition.  For class-type adapters, this is the adapter itself. </summary>
        public ITypeDefinition Unwrap()
        {
            try
            {
                // Class-type adapters are already unwrapped, so the adapter returns itself.
                return this;
            }
            catch(Exception ex)
            {
                ExceptionLogger.LogException(ex, "unwrapping entity type definition adapter [{0}]", this);
                throw;
            }
        }

        /// <summary> Creates a copy of the type definition adapter. </summary>
        public abstract object Clone();

        /// <summary> Creates an instance of this type. </summary>
        /// <returns> Type definition instance based on the entity type </returns>
        public virtual TypeDefinitionInstance CreateInstance()
        {
            try
            {
                // The instance comes from the wrapped definition, not from the adapter.
                return CorrespondingTypeDefinition.CreateInstance();
            }
            catch(Exception ex)
            {
                ExceptionLogger.LogException(ex, "creating an instance of the type [{0}]", this);
                throw;
            }
        }
        
        public virtual event PropertyChangedEventHandler PropertyChanged;

        /// <summary> Determines whether two type definition objects are equal. </summary>
        /// <param name="other">Object to compare for equality.</param>
        /// <returns>True if other is of the same id, otherwise false.</returns>
        public override bool Equals(object other)
        {
            // Null is never equal. The same reference is always equal.
            if(other == null)
                return false;

            if(ReferenceEquals(this, other))
                return true;

            // Any ITypeDefinition with the same Id counts as equal, even if it is not an adapter
            // or has another classification.
            if(other.IsNotInstanceOf<ITypeDefinition>())
                return false;

            return Equals((ITypeDefinition)other);
        }

        /// <summary> Returns the hash-code for this instance. </summary>
        /// <returns> A 32-bit signed integer hash code.</returns>
        public override int GetHashCode()
        {
            // Hash is based on Id only, to stay consistent with Equals.
            return Id.GetHashCode();
        }

        /// <summary> Returns a string representation of this instance. </summary>
        public override string ToString()
        {
            // Touching Name and Namespace goes through ModelDefinition, so ToString depends on
            // that abstract member being available.
            return $"Classification: {Classification}, Name: {Name}, Namespace: {Namespace}, Id: {Id}";
        }

        protected IComplexTypeDefinition CreateComplexTypeDefinition()
        {
            // Double-checked lock: the outer test skips the lock on the common path, and the inner
            // test stops two threads that both saw a stale value from each building it. The
            // wrapped definition is rebuilt whenever the service timestamp is newer than the one
            // stored at the last build.
            if(m_complexTypeDefinition == null || TypeDefinitionService.Current.LastUpdateTimestamp > m_lastUpdateTimestamp)
            {
                lock(r_lockObject)
                {
                    if(m_complexTypeDefinition == null || TypeDefinitionService.Current.LastUpdateTimestamp > m_lastUpdateTimestamp)
                    {
                        // A rebuild replaces the cached instance outright. Methods added earlier
                        // through AddMethod or the AddDynamic* calls went to the old instance, and
                        // nothing here copies them to the new one.
                        m_complexTypeDefinition = CreateComplexType(ModelDefinition, OperatingContext);
                        ((ComplexTypeDefinition)m_complexTypeDefinition).UpdateClassification(Classification);
                        // The timestamp is stored only after the build succeeds. If
                        // CreateComplexType throws, the next access tries again.
                        m_lastUpdateTimestamp = TypeDefinitionService.Current.LastUpdateTimestamp;
                    }
                }
            }
            return m_complexTypeDefinition;
        }

        /// <summary>
        /// Must return a ComplexTypeDefinition, because CreateComplexTypeDefinition casts the
        /// result to that class.
        /// </summary>
        protected abstract IComplexTypeDefinition CreateComplexType(IModelDefinition modelDefinition, IOperatingContext operatingContext);

        /// <summary>
        /// Invoked on the calling thread with this adapter as sender. Nothing is raised when there
        /// are no subscribers.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs) => PropertyChanged?.Invoke(this, eventArgs);

        private bool Equals(ITypeDefinition other) => Id == other.Id;
    }
}
