using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.Entity;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;

namespace MiriRa.Process
{
    public class OverridableVariableDefinition : VariableDefinition.VariableDefinition, IOverridableVariableDefinition
    {
        private IProcessDefinition _inheritedFrom;

        /// <summary>
        /// Returns true if the data type has been overridden for the input
        /// </summary>
        public virtual bool IsOverridden
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Derived rather than stored: true only while the variable is inherited and its
                // data type differs from the parent's copy, so restoring the parent's type clears
                // the override.
                return OverrideMapping != OverrideMapping.Empty;
            }
        }

        /// <summary>
        /// Returns the resolved variable type, if not set, default will be the assigned from the
        /// input/output action nodes
        /// </summary>
        public override VariableType VariableType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return base.VariableType;
            }
        }

        /// <summary>
        /// Indicates the parent object that holds the data type
        /// specified in <see cref="SourceDataType"/>
        /// </summary>
        public IProcessDefinition InheritedFrom
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _inheritedFrom; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                if (Equals(_inheritedFrom, value))
                {
                    return;
                }

                // The immutability check runs only after the equality test, so assigning the
                // current parent to an immutable variable is a silent no-op instead of a guard
                // failure.
                Guard.State(IsImmutable, () => $"Cannot modify immutable variable {this}");
                _inheritedFrom = value;
                // Every property derived from the parent is re-announced here, because none of
                // them has its own backing field to raise a change.
                OnPropertyChanged(nameof(IsInherited));
                OnPropertyChanged(nameof(OverrideMapping));
                OnPropertyChanged(nameof(IsOverridden));
                OnPropertyChanged(nameof(OriginalDataType));
                OnPropertyChanged(nameof(SourceDataType));
                OnPropertyChanged(nameof(InheritedFrom));
            }
        }

        /// <summary>
        /// Indicates whether the assignment is an overridden entity
        /// </summary>
        public bool IsInherited
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return InheritedFrom != null;
            }
        }

        /// <summary>
        /// The overriden information to override once the inheritance chain is resolved
        /// </summary>
        public OverrideMapping OverrideMapping
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (!IsInherited)
                {
                    return OverrideMapping.Empty;
                }

                // A null source type means the parent no longer lists a variable with this Id;
                // that yields no mapping rather than an error.
                if (SourceDataType != null && !SourceDataType.Equals(DataType))
                {
                    // For example, a parent type with Id A overridden locally by type B gives a
                    // mapping from A to B, which ApplyOverride later re-applies by looking up B.
                    return new OverrideMapping(SourceDataType.Id, DataType.Id);
                }

                return OverrideMapping.Empty;
            }
        }

        /// <summary>
        /// If the data type has been overridden, this gets the <see cref="ITypeDefinition.Id"/>
        /// of the original underlying data type that was overridden by <see cref="IBasicVariableDefinition.DataType"/>
        /// </summary>
        public ITypeDefinition SourceDataType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Only safe when inherited: on a non-inherited variable InheritedFrom is null and
                // this dereference fails, so callers check IsInherited first as OverrideMapping
                // does.
                var existingVariable = InheritedFrom.RetrieveInputOutputVariables()
                    .FirstOrDefault(r => Equals(r.Id, Id));

                if (existingVariable == null)
                {
                    return null;
                }

                return existingVariable.DataType;
            }
        }

        /// <summary>
        /// If the data type has been overridden, this gets the original data type of the variable definition
        /// </summary>
        public ITypeDefinition OriginalDataType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (!IsInherited)
                {
                    return null;
                }

                // Unlike SourceDataType, this throws if the parent has two variables with the same
                // Id (ToDictionary) or none matching this Id (indexer).
                var existingVariables = InheritedFrom.RetrieveInputOutputVariables().ToDictionary(variable => variable.Id);
                var existingVariable = existingVariables[Id];
                return existingVariable.DataType;
            }
        }

        /// <summary>
        /// Constructs an instance of the <see cref="OverridableVariableDefinition"/> class.
        /// </summary>
        /// <param name="name">The name of the variable</param>
        /// <param name="dataType">The data type of the variable</param>
        /// <param name="variableType">The variable type</param>
        /// <param name="classification">The variable classification type (i.e. default or synchronized)</param>
        /// <param name="inheritedFrom">The callable object from which this variable is inherited from, if applicable</param>
        /// <param name="id">The unique id of the assignment, if not specified, generates a unique one</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public OverridableVariableDefinition(string name,
                                             ITypeDefinition dataType,
                                             VariableType variableType,
                                             VariableClassificationType classification,
                                             IProcessDefinition inheritedFrom,
                                             Identifier id = null)
            : base(name, dataType, variableType, classification, id)
        {
            // Goes through the private setter so the change notifications and immutability check
            // apply even during construction.
            InheritedFrom = inheritedFrom;
        }

        /// <summary>
        /// Creates a clone of the variable
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override object Clone()
        {
            try
            {
                // Initializers run after the constructor, so the parent is already set when
                // InheritedFrom is assigned again; that second assignment is a no-op.
                return new OverridableVariableDefinition(MemberName, DataType, VariableType, Classification, InheritedFrom, Id)
                {
                    OriginatorEntity = OriginatorEntity,
                    InheritedFrom = InheritedFrom,
                    IsImmutable = false,
                    IsClone = true,
                    IsOptional = IsOptional,
                };
            }
            catch (Exception e)
            {
                e.LogException("creating clone of variable [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Applies the given override mapping to the variable definition
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ApplyOverride(OverrideMapping overrideMapping)
        {
            try
            {
                Guard.State(IsImmutable, () => $"Cannot modify immutable variable {this}");
                // Only the target Id is used; the source Id in the mapping is not checked against
                // the current data type.
                DataType = TypeDefinitionService.Current.FindById(overrideMapping.ToId);
            }
            catch (Exception e)
            {
                e.LogException("applying override [{0}] to variable [{1}]", overrideMapping, this);
                throw;
            }
        }
    }
}
