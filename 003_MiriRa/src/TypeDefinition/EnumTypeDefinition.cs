/*
 * Describes an enumeration type by delegating its identifier, members and methods to an inner
 * ComplexTypeDefinition, which each constructor builds from the same name, friendly name,
 * namespace and identifier. One constructor takes explicit names. The other derives them from a
 * model definition, and while a model definition is set, Name and FriendlyName are recomputed from
 * it on every read. The Add methods forward to the inner definition; if that throws, they log the
 * exception with the arguments and this type, then rethrow it. Clone copies the inner definition
 * as well, so the clone and the original do not share methods or members.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.Expression;
using System.Linq;
using MiriRa.Project;

namespace MiriRa.TypeDefinition
{
    /// <summary>
    /// Represents an Enumeration type defined in a library.
    /// </summary>
    public class EnumTypeDefinition : TypeDefinitionBase, IComplexTypeDefinition
    {
        #region Fields

        /// <summary>
        /// Readonly and set only by a constructor; FriendlyName returns it only while
        /// ModelDefinition is null.
        /// </summary>
        private readonly string friendlyName;
        /// <summary>
        /// Source of Id, HasMembers, Methods, Variables and Members; after construction, only Clone
        /// reassigns it, and only on the copy.
        /// </summary>
        private ComplexTypeDefinition wrappedDefinition;
        /// <summary>
        /// Ignored by the Name getter whenever ModelDefinition is non-null, even though the model
        /// constructor also fills it.
        /// </summary>
        private string enumTypeName;
        private NamespaceInfo typeNamespace;
        private IModelDefinition modelDefinition;
        private bool isUserDefined;

        #endregion

        #region Properties

        /// <inheritdoc />
        public override Identifier Id => wrappedDefinition.Id;

        /// <inheritdoc />
        public override bool HasMembers => wrappedDefinition.HasMembers;

        /// <inheritdoc />
        public override TypeInitializationMode TypeInitializationMode
            => TypeInitializationMode.NotInitializable;

        /// <inheritdoc />
        public override TypeDefinitionClassification Classification
            => TypeDefinitionClassification.BuiltIn | TypeDefinitionClassification.Enum;

        /// <inheritdoc />
        public override IModelDefinition ModelDefinition
        {
            get => modelDefinition;
            set
            {
                // The static object.Equals handles null on either side, so setting the same model,
                // or null twice, raises no change notification.
                if (Equals(modelDefinition, value))
                    return;

                modelDefinition = value;
                OnPropertyChanged(nameof(ModelDefinition));
            }
        }

        /// <inheritdoc />
        public override string Name
        {
            // For a model named Order, Name reads as "Order" followed by COMPOUND_ID_KEY_ENUM and
            // tracks later model changes, while the inner definition keeps the name it was given
            // at construction.
            get { return ModelDefinition == null ? enumTypeName : ModelDefinition.Name + COMPOUND_ID_KEY_ENUM; }
            set
            {
                // Ordinal comparison; assigning an identical string returns before either
                // Guard.State check runs.
                if (string.Equals(enumTypeName, value, StringComparison.Ordinal))
                    return;

                Guard.State(IsImmutable, "Cannot modify an immutable type.");
                Guard.State(ModelDefinition != null, "Cannot set name on an enum type with a non-null model definition.");
                enumTypeName = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        /// <inheritdoc />
        public override NamespaceInfo Namespace
        {
            get { return typeNamespace; }
            set
            {
                // Uses the == operator on NamespaceInfo; an equal value skips the guard and the
                // notification.
                if (typeNamespace == value)
                    return;

                Guard.State(IsImmutable, "Cannot modify an immutable type.");
                typeNamespace = value;
                OnPropertyChanged(nameof(Namespace));
            }
        }

        /// <inheritdoc />
        public IEnumerable<IMethodDefinition> Methods => wrappedDefinition.Methods;

        /// <inheritdoc />
        public IEnumerable<IVariableDefinition> Variables => wrappedDefinition.Variables;

        /// <summary>
        /// Gets the library definition that this type belongs to.
        /// </summary>
        public ILibraryDefinition LibraryDefinition =>
            ModelDefinition.IfNotNull(modelDefinition => modelDefinition.LibraryDefinition);

        /// <inheritdoc />
        public ITypeDefinition ListItemTypeDefinition => null;

        /// <summary>
        /// Gets a value indicating whether the type was defined by a user.
        /// </summary>
        public bool IsUserDefined
        {
            get { return isUserDefined; }
            // Only the constructors assign this, so the notification fires during construction
            // when true is passed.
            private set
            {
                if (isUserDefined == value)
                    return;

                isUserDefined = value;
                OnPropertyChanged(nameof(IsUserDefined));
            }
        }

        /// <inheritdoc />
        public IEnumerable<IBasicVariableDefinition> SimpleTypeMembers
        {
            get
            {
                // A new collection is built on each read, keeping only variables whose DataType is
                // built in; ToList returns a fixed list, so later member additions do not show in
                // a result already taken.
                VariableDefinition.VariableDefinitionCollection validMembers = new VariableDefinition.VariableDefinitionCollection();
                foreach (IVariableDefinition variableDefinition in Variables)
                    if (variableDefinition.DataType.IsBuiltIn())
                        validMembers.AddVariableDefinition(variableDefinition);
                // Cast throws InvalidCastException when ToList enumerates an element that is not
                // an IBasicVariableDefinition.
                return validMembers.Cast<IBasicVariableDefinition>().ToList();
            }
        }

        /// <inheritdoc />
        IEnumerable<IBasicVariableDefinition> ITypeMemberContainer.Members
            => ((ITypeMemberContainer)wrappedDefinition).Members;

        #endregion

        #region Constructors

        /// <inheritdoc />
        public EnumTypeDefinition(string enumTypeName, string friendlyName, NamespaceInfo typeNamespace,
            Identifier identifier, bool isUserDefined = false)
            : base(identifier)
        {
            // Both names are checked before any field is assigned, so a rejected call leaves no
            // half-built inner definition.
            Guard.EmptyArgument(enumTypeName, nameof(enumTypeName));
            Guard.EmptyArgument(friendlyName, nameof(friendlyName));

            this.enumTypeName = enumTypeName;
            this.typeNamespace = typeNamespace;
            this.friendlyName = friendlyName;
            // Passing the same identifier makes the Id property, which reads the inner definition,
            // match the identifier given to the base constructor.
            wrappedDefinition = new ComplexTypeDefinition(enumTypeName, friendlyName, typeNamespace, identifier);

            IsUserDefined = isUserDefined;
        }

        /// <inheritdoc />
        public EnumTypeDefinition(IModelDefinition modelDefinition, Identifier identifier, bool isUserDefined = false)
            : base(identifier)
        {
            // The model is required here because the name, namespace and friendly name below are
            // all read from it.
            Guard.NullArgument(modelDefinition, nameof(modelDefinition));
            this.modelDefinition = modelDefinition;

            // For a model named Order, the stored name becomes "Order" plus the
            // COMPOUND_ID_KEY_ENUM suffix, and the friendly name is plain "Order".
            enumTypeName = modelDefinition.Name + COMPOUND_ID_KEY_ENUM;
            typeNamespace = modelDefinition.Namespace;
            friendlyName = modelDefinition.Name;
            wrappedDefinition = new ComplexTypeDefinition(enumTypeName, friendlyName, modelDefinition.Namespace, identifier);

            IsUserDefined = isUserDefined;
        }

        #endregion

        #region Methods

        /// <inheritdoc />
        public override string FriendlyName
        {
            // Read on each access, so renaming the model changes the friendly name without
            // touching the stored field.
            get { return ModelDefinition == null ? friendlyName : ModelDefinition.Name; }
        }

        /// <inheritdoc />
        public override object Clone()
        {
            try
            {
                // MemberwiseClone copies only references, so the clone shares the model definition
                // and the namespace with the original.
                EnumTypeDefinition result = (EnumTypeDefinition)MemberwiseClone();
                // Replacing the copied reference with a cloned inner definition keeps methods or
                // members added to either copy out of the other.
                result.wrappedDefinition = (ComplexTypeDefinition)wrappedDefinition.Clone();
                return result;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating clone of [{0}]", this);
                // A bare throw rethrows the same exception with its original stack trace after
                // logging.
                throw;
            }
        }

        /// <inheritdoc />
        public void AddMethod(string methodName, ITypeDefinition returnType)
        {
            try
            {
                // No argument checks here; validation, if any, is left to the inner definition.
                wrappedDefinition.AddMethod(methodName, returnType);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "adding method [{0}] of type [{1}] to type [{2}]", methodName,
                    returnType, this);
                throw;
            }
        }

        /// <inheritdoc />
        public void AddDynamicTypeMethod(string methodName,
            Func<IEnumerable<IExpression>, ITypeDefinition> determineDataTypeFunction)
        {
            try
            {
                // This overload registers no arguments; the second overload below also passes an
                // argument list.
                wrappedDefinition.AddDynamicTypeMethod(methodName, determineDataTypeFunction);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "adding dynamic type method [{0}] to type [{1}]",
                    methodName, this);
                throw;
            }
        }

        /// <inheritdoc />
        public void AddDynamicTypeMethod(string methodName, IEnumerable<IArgumentDefinition> arguments,
            Func<IEnumerable<IExpression>, ITypeDefinition> determineDataTypeFunction)
        {
            try
            {
                wrappedDefinition.AddDynamicTypeMethod(methodName, arguments, determineDataTypeFunction);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "adding dynamic type method [{0}] to type [{1}]",
                    methodName, this);
                throw;
            }
        }

        /// <inheritdoc />
        public void AddDynamicArgumentsMethod(string methodName,
            Func<IEnumerable<IArgumentDefinition>> determineArguments,
            ITypeDefinition returnTypeDefinition)
        {
            try
            {
                // The argument list is produced by the callback rather than fixed now, while the
                // return type is given directly.
                wrappedDefinition.AddDynamicArgumentsMethod(methodName, determineArguments, returnTypeDefinition);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "adding dynamic type method [{0}] to type [{1}]",
                    methodName, this);
                throw;
            }
        }

        /// <inheritdoc />
        public IComplexTypeDefinition AddReadOnlyMember(string name, ITypeDefinition typeDefinition)
        {
            try
            {
                // Unlike the other Add methods, this one checks both arguments itself, so a bad
                // call is logged with its name and type before it reaches the inner definition.
                Guard.EmptyArgument(name, nameof(name));
                Guard.NullArgument(typeDefinition);

                // Returns whatever the inner definition's AddReadOnlyMember returns, not this enum
                // instance.
                return wrappedDefinition.AddReadOnlyMember(name, typeDefinition);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "adding read-only member [{0}] of type [{1}] to type [{2}]", name,
                    typeDefinition, this);
                throw;
            }
        }

        /// <inheritdoc />
        public virtual void AddMethod(string methodName, ITypeDefinition returnType,
            IEnumerable<IArgumentDefinition> arguments)
        {
            try
            {
                // Declared virtual, so a subclass can override this overload, while the
                // two-argument AddMethod cannot be overridden.
                wrappedDefinition.AddMethod(methodName, returnType, arguments);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "adding method [{0}] of type [{1}] to type [{2}]", methodName,
                    returnType, this);
                throw;
            }
        }

        #endregion
        #region TypeDefinitionBase overrides

        /// <inheritdoc />
        protected override IEnumerable<IBasicVariableDefinition> GetInitializationMembers()
        {
            try
            {
                // Returns no members, which agrees with TypeInitializationMode being
                // NotInitializable: an enum value is never built from member values.
                return Enumerable.Empty<IBasicVariableDefinition>();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "getting initialization members");
                throw;
            }
        }

        #endregion
    }
}
