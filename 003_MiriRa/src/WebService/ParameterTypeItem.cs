/*
 * Wraps a parameter type, which may be a type definition or a data transfer definition, together
 * with a name, display name and namespace. The item's identity comes from the parameter type's Id.
 * Setters raise PropertyChanged for the property itself and for the computed properties that read
 * it. The read-only members derive from ParameterType: the effective data type, a primitive or
 * nullable classification, contract-name matching, and a list or nullable variant of the type.
 */
namespace MiriRa.WebService
{
    using System;
    using System.ComponentModel;

    using Renravel.Common;
    using Renravel.Common.Identifiers;
    using MiriRa.TypeDefinition;

    using modelcommon = MiriRa.Common;
    using typedef = MiriRa.TypeDefinition;
    using datatran = MiriRa.DataTransfer;

    using StringExtensions = System.StringExtensions;

    public class ParameterTypeItem : IdentifierProvider, modelcommon.IComponentDefinition
    {
        

        #region Events and Event Handlers
                
        /// <summary>
        /// Raised through OnPropertyChanged. Each setter raises it only when the value actually
        /// changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region data backers

        private string _displayName;
        private string _name;
        private typedef.NamespaceInfo _namespace;
        private IIdentifierProvider _parameterType;

        #endregion

        /// <summary>
        /// An item for the given parameter type (a type definition or data transfer), under its id.
        /// </summary>
        public ParameterTypeItem(IIdentifierProvider parameterType, string name, string displayName, typedef.NamespaceInfo @namespace)
            : base(parameterType.Id)
        {
            // The base call has already read parameterType.Id, so a null parameterType fails
            // before this line runs.
            ParameterType = parameterType;
            Name = name;
            DisplayName = displayName;
            Namespace = @namespace;
        }

        public virtual string QualifiedName
        {
            get
            {
                // Without a namespace, Name is returned as is, even when it is null. With a
                // namespace, an empty Name gives an empty string rather than a qualified one. For
                // example, a null Namespace and Name "Order" give "Order".
                if (Namespace == null)
                    return Name;
                return StringExtensions.IsNotEmpty(Name)
                    ? Namespace.QualifyName(Name)
                    : string.Empty;
            }
        }


        public string DisplayName
        {
            get { return _displayName; }
            private set
            {
                // The ordinal comparison skips both the assignment and the event when the text is
                // unchanged.
                if (string.Equals(_displayName, value, StringComparison.Ordinal)) return;
                _displayName = value;
                OnPropertyChanged("DisplayName");
            }
        }

        /// <summary>
        /// Gets the localized qualified name.
        /// </summary>
        /// <value>The localized qualified name.</value>
        public string LocalizedQualifiedName
        {
            get { return QualifiedName; }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal)) return;
                _name = value;
                // QualifiedName and LocalizedQualifiedName are computed from Name, so bound
                // consumers are told to re-read them as well.
                OnPropertyChanged("QualifiedName");
                OnPropertyChanged("LocalizedQualifiedName");
                OnPropertyChanged("Name");
            }
        }

        public typedef.NamespaceInfo Namespace
        {
            get { return _namespace; }
            set
            {
                // The comparison uses NamespaceInfo's == operator. Only a change by that test
                // raises the three notifications.
                if (_namespace == value) return;
                _namespace = value;
                OnPropertyChanged("QualifiedName");
                OnPropertyChanged("LocalizedQualifiedName");
                OnPropertyChanged("Namespace");
            }
        }

        public IIdentifierProvider ParameterType
        {
            get { return _parameterType; }
            private set
            {
                if (Equals(_parameterType, value)) return;
                _parameterType = value;
                // These four properties are all computed from ParameterType, so each gets its own
                // notification.
                OnPropertyChanged("ParameterDataType");
                OnPropertyChanged("IsPrimitive");
                OnPropertyChanged("IsParameterDataTypeDefined");
                OnPropertyChanged("SupportsNullableWrapper");
                OnPropertyChanged("ParameterType");
            }
        }

        public ITypeDefinition ParameterDataType
        {
            get
            {
                // A type definition is returned as is. A data transfer definition is wrapped in a
                // new LazyComplexTypeDefinition with the same Id on every get. Any other parameter
                // type gives null.
                var dataTypeDef = ParameterType as ITypeDefinition;
                if (dataTypeDef == null)
                {
                    var dataTransferDef = ParameterType as
                        datatran.IDataTransferDefinition;
                    if (dataTransferDef != null)
                    {
                        dataTypeDef =
                            new LazyComplexTypeDefinition(dataTransferDef.Id);
                    }
                }
                return dataTypeDef;
            }
        }

        public bool IsPrimitive
        {
            get
            {
                // Each of the three checks reads ParameterDataType again. For a data transfer
                // parameter, that creates three separate lazy definitions.
                return !ParameterDataType.IsEntity() &&
                    !ParameterDataType.IsDataTransfer() &&
                    !ParameterDataType.IsEnum();
            }
        }

        public bool IsParameterDataTypeDefined
        {
            // When ParameterType is neither a type definition nor a data transfer definition,
            // ParameterDataType is null and this property throws.
            get { return ParameterDataType.IsDefined; }
        }

        public bool SupportsNullableWrapper
        {
            get
            {
                var definedType = false;
                var isTypeDef =
                    ParameterType as ITypeDefinition;
                if (isTypeDef != null)
                {
                    // The check looks at the inner definition, not the type definition itself. A
                    // data transfer parameter never reaches here, so it always reports false.
                    definedType = isTypeDef.InnerTypeDefinition is INullableTypeWrappable;
                }

                return definedType;
            }
        }

        /// <summary>
        /// Matches either a data transfer given directly or a type definition whose ModelDefinition
        /// is a data transfer. Equals on two strings compares them ordinally and case-sensitively.
        /// Any other parameter type gives false. Exceptions are logged and rethrown.
        /// </summary>
        public bool IsMatchingDataTransfer(string contractName)
        {
            try
            {
                var result = false;
                var dataTransferDef =
                    ParameterType as datatran.IDataTransferDefinition;
                if (dataTransferDef == null)
                {
                    var typeDefinition = ParameterType as ITypeDefinition;
                    if (typeDefinition != null)
                        dataTransferDef = typeDefinition.ModelDefinition as datatran.IDataTransferDefinition;
                }
                if (dataTransferDef != null)
                {
                    result = Equals(contractName,
                        dataTransferDef.ContractName);
                }

                return result;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "matching data transfer [{0}]", contractName);
                throw;
            }
        }

        public bool IsMatchingDataTypeName(string contractName)
        {
            try
            {
                var result = false;
                // Type-testing binds tighter than ==, so this reads as "ParameterType is not a
                // data transfer definition".
                var isNotDataTransfer =
                    ParameterType is
                        datatran.IDataTransferDefinition == false;
                if (isNotDataTransfer)
                {
                    var typeDef = ParameterType as ITypeDefinition;
                    if (typeDef != null)
                    {
                        // A type definition whose inner model is a data transfer is excluded here,
                        // so a single parameter never matches both IsMatchingDataTransfer and this
                        // method.
                        isNotDataTransfer =
                            typeDef.InnerTypeDefinition.ModelDefinition is
                                datatran.IDataTransferDefinition == false;
                    
                    // The explicit cast throws InvalidCastException if typeDef does not implement
                    // INamespaceProvider. That exception is then logged and rethrown by the catch.
                    if (isNotDataTransfer)
                            result = Equals(((modelcommon.INamespaceProvider)typeDef).Name, contractName);
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "matching data transfer type [{0}]", contractName);
                throw;
            }
        }

        /// <summary>
        /// isList takes precedence over isNullable. For example, isList true and isNullable true
        /// give ListTypeDefinition(dataType), with no nullable wrapper.
        /// </summary>
        public typedef.ITypeDefinition DetermineSanitizedDataType(bool isList, bool isNullable)
        {
            try
            {
                typedef.ITypeDefinition result = null;
                var dataType = ParameterDataType;
                if (isList)
                {
                    result = new typedef.ListTypeDefinition(dataType);
                }
                else if (isNullable)
                {
                    if (SupportsNullableWrapper)
                    {
                        // SupportsNullableWrapper checks the inner definition, so when dataType
                        // itself is not INullableTypeWrappable its inner definition is wrapped.
                        result =
                            new typedef.NullableTypeDefinition(
                                (dataType as typedef.INullableTypeWrappable) ??
                                (typedef.INullableTypeWrappable) dataType.InnerTypeDefinition);
                    }
                    else
                    {
                        // A nullable request for a type that cannot be wrapped falls back to the
                        // plain type. This includes every data transfer parameter.
                        result = dataType;
                    }
                }
                else
                    result = dataType;

                return result;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determine sanitized data type");
                throw;
            }
        }
        
        #region Invocation Methods

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
