/*
 * Stands in for a complex type definition that is known at first only by its identifier. On first
 * use it looks the definition up with TypeDefinitionService.Current.FindById(Id) and caches the
 * result. Nearly every property and method forwards to that resolved target. The Name, Namespace,
 * IsClone and IsImmutable setters write to the target and then raise PropertyChanged on the
 * wrapper. Methods with side effects or lookups wrap the forwarded call so that a failure is
 * logged through ExceptionLogger with a context message and then rethrown. An optional name lets
 * Name answer before the target can be resolved.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Renravel.Common.Identifiers;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Expression;
using MiriRa.Project;

namespace MiriRa.TypeDefinition
{
    public class LazyComplexTypeDefinition : IdentifierProvider, IComplexTypeDefinition
    {
        /// <summary>
        /// Fallback name given only by the second constructor, and null otherwise. Name returns it
        /// only while the target cannot be resolved.
        /// </summary>
        private readonly string m_Name;
        /// <summary>
        /// Holds the resolved target and stays null until a lookup returns a definition. A null
        /// lookup result is not stored, so every later access repeats the lookup.
        /// </summary>
        private IComplexTypeDefinition m_ComplexTypeDefinition;

        /// <summary>
        /// Within this class it is raised only by the setters below and the two OnPropertyChanged
        /// helpers. The wrapper does not subscribe to the target's own notifications.
        /// </summary>
        public virtual event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public ITypeDefinition BaseTypeDefinition { get { return ComplexTypeDefinition.BaseTypeDefinition; } }
        public TypeDefinitionClassification Classification { get { return ComplexTypeDefinition.Classification; } }
        public string FriendlyName { get { return ComplexTypeDefinition.FriendlyName; } }
        public bool HasMembers { get { return ComplexTypeDefinition.HasMembers; } }
        public ILibraryDefinition LibraryDefinition { get { return ComplexTypeDefinition.LibraryDefinition; } }
        public IEnumerable<IBasicVariableDefinition> InitializationMembers { get { return ComplexTypeDefinition.InitializationMembers; } }
        public ITypeDefinition InnerTypeDefinition { get { return ComplexTypeDefinition.InnerTypeDefinition; } }
        public bool IsDeclarable { get { return ComplexTypeDefinition.IsDeclarable; } }
        /// <summary>
        /// Reading this runs the lookup itself. A false result leaves the cache empty, so the next
        /// access tries again.
        /// </summary>
        public bool IsDefined { get { return ComplexTypeDefinition != null; } }
        public string LocalizedQualifiedName { get { return ComplexTypeDefinition.LocalizedQualifiedName; } }
        /// <summary>
        /// The getter falls back to m_Name while the target is unresolved. The setter skips values
        /// equal to the current Name; any other value is written to the target, which therefore
        /// must be resolvable.
        /// </summary>
        public string Name { get { return ComplexTypeDefinition?.Name ?? m_Name; } set { if (String.Equals(Name, value)) return; ComplexTypeDefinition.Name = value; OnPropertyChanged(PropertyNames.Name); } }
        public string DisplayName { get { return ComplexTypeDefinition.DisplayName; } }
        public NamespaceInfo Namespace { get { return ComplexTypeDefinition.Namespace; } set { if (Namespace == value) return; ComplexTypeDefinition.Namespace = value; OnPropertyChanged(PropertyNames.Namespace); } }
        public string QualifiedName { get { return ComplexTypeDefinition.QualifiedName; } }
        public ITypeDefinition RootAncestor
        {
            get
            {
                // Starts from the wrapper rather than the target, so a type with no base returns
                // this wrapper. Otherwise the result is whatever the base type's own RootAncestor
                // yields.
                ITypeDefinition rootAncestor = this;

                if (rootAncestor.BaseTypeDefinition != null)
                {
                    rootAncestor = rootAncestor.BaseTypeDefinition.RootAncestor;
                }

                return rootAncestor;
            }
        }

        public bool SupportsNullableWrapper { get { return ComplexTypeDefinition.SupportsNullableWrapper; } }
        public TypeInitializationMode TypeInitializationMode { get { return ComplexTypeDefinition.TypeInitializationMode; } }
        public bool IsClone { get { return ComplexTypeDefinition.IsClone; } set { if (IsClone == value) return; ComplexTypeDefinition.IsClone = value; OnPropertyChanged(PropertyNames.IsClone); } }
        public bool IsImmutable { get { return ComplexTypeDefinition.IsImmutable; } set { if (IsImmutable == value) return; ComplexTypeDefinition.IsImmutable = value; OnPropertyChanged(PropertyNames.IsImmutable); } }
        public IEnumerable<IBasicVariableDefinition> Members { get { return ComplexTypeDefinition.Members; } }
        public IEnumerable<IMethodDefinition> Methods { get { return ComplexTypeDefinition.Methods; } }
        public IEnumerable<IVariableDefinition> Variables { get { return ComplexTypeDefinition.Variables; } }
        public IModelDefinition ModelDefinition { get { return ComplexTypeDefinition.ModelDefinition; } }

        /// <summary>
        /// Lazy resolution. The cast throws InvalidCastException if the found definition is not an
        /// IComplexTypeDefinition. A null result casts to null, and then the forwarding members
        /// throw NullReferenceException.
        /// </summary>
        private IComplexTypeDefinition ComplexTypeDefinition => m_ComplexTypeDefinition ?? (m_ComplexTypeDefinition = (IComplexTypeDefinition)TypeDefinitionService.Current.FindById(Id));


        /// <summary>
        /// No fallback name is given here, so Name returns null until the target resolves.
        /// </summary>
        public LazyComplexTypeDefinition(Identifier typeDefinitionId)
            : base(typeDefinitionId)
        {

        }

        public LazyComplexTypeDefinition(Identifier typeDefinitionId, string name)
            : base(typeDefinitionId)
        {
            m_Name = name;
        }

        /// <summary>
        /// Forwards to the target; any exception is logged with both types named and then rethrown
        /// unchanged to the caller.
        /// </summary>
        public bool DerivesFrom(ITypeDefinition baseType, IOperatingContext operatingContext)
        {
            try
            {
                return ComplexTypeDefinition.DerivesFrom(baseType, operatingContext);
            }
            catch (Exception exception)
            {
                Renravel.Common.ExceptionLogger.LogException(exception, "determining whether type [{0}] derives from [{1}]", ComplexTypeDefinition, baseType);
                throw;
            }
        }

        public ITypeDefinition ListItemTypeDefinition => ComplexTypeDefinition.ListItemTypeDefinition;
        public IEnumerable<IBasicVariableDefinition> SimpleTypeMembers => ComplexTypeDefinition.SimpleTypeMembers;
        /// <summary>
        /// Returns the resolved target, not this wrapper. This is null when the lookup finds
        /// nothing.
        /// </summary>
        public ITypeDefinition Unwrap()
        {
            try
            {
                return ComplexTypeDefinition;
            }
            catch (Exception exception)
            {
                Renravel.Common.ExceptionLogger.LogException(exception, "unwrapping type [{0}]", ComplexTypeDefinition);
                throw;
            }
        }

        /// <summary>
        /// The log message names the wrapper rather than the target, so it still reads sensibly
        /// when resolution is what failed.
        /// </summary>
        public TypeDefinitionInstance CreateInstance()
        {
            try
            {
                return ComplexTypeDefinition.CreateInstance();
            }
            catch (Exception exception)
            {
                Renravel.Common.ExceptionLogger.LogException(exception, "creating an instance of type [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// The method is added to the resolved target, not stored on the wrapper.
        /// </summary>
        public void AddMethod(string methodName, ITypeDefinition returnType)
        {
            try
            {
                ComplexTypeDefinition.AddMethod(methodName, returnType);
            }
            catch (Exception exception)
            {
                Renravel.Common.ExceptionLogger.LogException(exception, "adding method [{0}] of type [{1}] to type [{2}]", methodName, returnType, ComplexTypeDefinition);
                throw;
            }
        }

        /// <summary>
        /// The return type is computed later by the supplied function from the call's argument
        /// expressions.
        /// </summary>
        public void AddDynamicTypeMethod(string methodName, Func<IEnumerable<IExpression>, ITypeDefinition> determineDataTypeFunction)
        {
            try
            {
                ComplexTypeDefinition.AddDynamicTypeMethod(methodName, determineDataTypeFunction);
            }
            catch (Exception exception)
            {
                Renravel.Common.ExceptionLogger.LogException(exception, "adding dynamic type method [{0}] to type [{1}]", methodName, ComplexTypeDefinition);
                throw;
            }
        }
        /// <summary>
        /// Same as the overload above, but also declares a fixed argument list.
        /// </summary>
        public void AddDynamicTypeMethod(string methodName, IEnumerable<IArgumentDefinition> arguments, Func<IEnumerable<IExpression>, ITypeDefinition> determineDataTypeFunction)
        {
            try
            {
                ComplexTypeDefinition.AddDynamicTypeMethod(methodName, arguments, determineDataTypeFunction);
            }
            catch (Exception exception)
            {
                Renravel.Common.ExceptionLogger.LogException(exception, "adding dynamic type method [{0}] to type [{1}]", methodName, ComplexTypeDefinition);
                throw;
            }
        }
        /// <summary>
        /// Here the return type is fixed and the argument list is computed by the supplied function
        /// instead.
        /// </summary>
        public void AddDynamicArgumentsMethod(string methodName, Func<IEnumerable<IArgumentDefinition>> determineArguments, ITypeDefinition returnTypeDefinition)
        {
            try
            {
                ComplexTypeDefinition.AddDynamicArgumentsMethod(methodName, determineArguments, returnTypeDefinition);
            }
            catch (Exception exception)
            {
                Renravel.Common.ExceptionLogger.LogException(exception, "adding dynamic arguments method [{0}] to type [{1}]", methodName, ComplexTypeDefinition);
                throw;
            }
        }

        /// <summary>
        /// Returns the target's clone, not a new lazy wrapper.
        /// </summary>
        public object Clone()
        {
            try
            {
                return ComplexTypeDefinition.Clone();
            }
            catch (Exception exception)
            {
                Renravel.Common.ExceptionLogger.LogException(exception, "creating clone of [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Overload for callers that already hold a PropertyChangedEventArgs.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
