/*
 * Models one property of a data-transfer entity: a type definition plus contract name, contract
 * type and number, each raising change notices when set. Every setter returns early on an equal
 * value, then consults IsImmutable before storing; DataType also consults IsReadOnly. Both
 * ApplyOverride overloads replace DataType through its setter. DetermineSuitableDerivedDataTypes
 * offers candidate types drawn from the source property's type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.TypeDefinition;

namespace MiriRa.Entity
{
    public class DataTransferEntityDefinitionProperty : EntityDefinitionProperty
    {
        private string _contractName;
        private string _contractType;
        private ITypeDefinition _dataType;
        private int _number;

        /// <summary>
        /// Null while no DataType is set; the DataType setter raises a notice for it, since it is
        /// computed from DataType.
        /// </summary>
        public override Identifier PropertyTypeId { get { return DataType == null ? null : DataType.Id; } }

        public override bool SupportsDataEntry { get { return false; } }

        public ITypeDefinition DataType
        {
            get { return _dataType; }
            set
            {
                // The equality check comes first, so assigning the current value returns before
                // either guard runs and raises no notices.
                if (Equals(_dataType, value)) return;
                Guard.State(IsImmutable, "Cannot modify an immutable entity property.");
                Guard.State(IsReadOnly, "Cannot set DataType on property " + Name + "; property is read-only.");
                _dataType = value;
                // Besides DataType itself, notices go out for PropertyTypeId, computed from
                // DataType, and for IsOverridden and IsLocalImplementation.
                OnPropertyChanged(() => IsOverridden);
                OnPropertyChanged(() => IsLocalImplementation);
                OnPropertyChanged(() => PropertyTypeId);
                OnPropertyChanged(() => DataType);
            }
        }

        public string ContractName
        {
            get { return _contractName; }
            set
            {
                // Ordinal comparison, so values that differ only in letter case count as a change.
                if (string.Equals(_contractName, value, StringComparison.Ordinal)) return;
                Guard.State(IsImmutable, "Cannot modify an immutable entity property.");
                _contractName = value;
                OnPropertyChanged(() => ContractName);
            }
        }

        public string ContractType
        {
            get { return _contractType; }
            set
            {
                if (string.Equals(_contractType, value, StringComparison.Ordinal)) return;
                Guard.State(IsImmutable, "Cannot modify an immutable entity property.");
                _contractType = value;
                OnPropertyChanged(() => ContractType);
            }
        }

        public int Number
        {
            get { return _number; }
            set
            {
                if (_number == value) return;
                Guard.State(IsImmutable, "Cannot modify an immutable entity property.");
                _number = value;
                OnPropertyChanged(() => Number);
            }
        }

        /// <summary>
        /// Fields are set directly, not through the setters, so construction skips the guards and
        /// raises no change notices.
        /// </summary>
        internal DataTransferEntityDefinitionProperty(string name, Identifier identifier, IEntityDefinition owner, ITypeDefinition dataType,
            bool isOptional, int number, bool isPinned)
            : base(name, identifier, owner, isOptional)
        {
            _dataType = dataType;
            _number = number;
            IsPinned = isPinned;
        }

        public IEnumerable<ITypeDefinition> DetermineSuitableDerivedDataTypes(IOperatingContext operatingContext)
        {
            try
            {
                // With no source property the result is empty.
                if (SourceProperty != null)
                {
                    ITypeDefinition sourceTypeDefinition = TypeDefinitionService.Current.FindById(SourceProperty.PropertyTypeId);
                    // List types are unwrapped, so a source typed as a list of X yields candidates
                    // drawn from X.
                    sourceTypeDefinition = sourceTypeDefinition.IsList() ? sourceTypeDefinition.InnerTypeDefinition : sourceTypeDefinition;

                    // Union adds the source type itself and drops duplicates, so it appears once
                    // even if the descendant graph already holds it; the set is then passed
                    // through InContext with the operating context.
                    return TypeDefinitionService.Current.FindDescendantGraph(sourceTypeDefinition, operatingContext)
                        .Union(new List<ITypeDefinition> { sourceTypeDefinition })
                        .InContext(operatingContext);
                }

                return Enumerable.Empty<ITypeDefinition>();
            }
            catch (Exception ex)
            {
                // Errors are logged with context and rethrown with a bare throw, which keeps the
                // original stack trace; the other members follow the same pattern.
                ExceptionLogger.LogException(ex, "determining suitable derived types");
                throw;
            }
        }

        public override void ApplyOverride(OverrideMapping overrideMapping)
        {
            try
            {
                // This explicit guard runs even when the resolved type equals the current one, a
                // case where the setter returns before reaching its own guard.
                Guard.State(IsImmutable, "Cannot modify an immutable entity property.");
                // Assigning through the setter keeps its read-only check and change notices.
                DataType = TypeDefinitionService.Current.FindById(overrideMapping.ToId);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "applying override mapping [{0}]", overrideMapping);
                throw;
            }
        }

        public void ApplyOverride(ITypeDefinition overrideTypeDefinition)
        {
            try
            {
                Guard.State(IsImmutable, "Cannot modify an immutable entity property.");
                DataType = overrideTypeDefinition;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "applying override");
                throw;
            }
        }

        public override void Accept(IEntityDefinitionPropertyVisitor visitor)
        {
            try
            {
                // Passes this with its concrete static type, so the Visit overload chosen is the
                // one for this property class.
                visitor.Visit(this);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "processing property [{0}]", this);
                throw;
            }
        }
    }
}
