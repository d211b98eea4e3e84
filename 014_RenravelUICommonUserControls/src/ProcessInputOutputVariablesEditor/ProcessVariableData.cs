/*
 * Holds one process variable for an editor as a mutable, change-notifying model that works in one
 * of two modes. In static mode the name and data type are set directly, and EffectiveDataType is
 * derived from DataType plus IsList. In dynamic mode the name and type come from detail providers,
 * and guards on the setters reject writes that belong to the other mode. FromVariableDefinition
 * and ToVariableDefinition convert to and from IVariableDefinition, unwrapping and rewrapping
 * nullable types around the IsOptional flag. Every setter skips unchanged values and raises
 * PropertyChanged for the property and for any derived property it affects, while Clone and
 * UpdateFrom copy state between instances.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Process;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;

namespace Renravel.UI.Common.UserControls.ProcessInputOutputVariablesEditor
{
    public class ProcessVariableData : INotifyPropertyChanged, ICloneable, IEquatable<ProcessVariableData>
    {
        /// <summary>
        /// Raw, unsorted list as given; the CompatibleDataTypes getter sorts a view of it on every
        /// read.
        /// </summary>
        private IEnumerable<ITypeDefinition> compatibleDataTypes;

        private ITypeDefinition dataType;

        private IDynamicPropertyDetailProvider dataTypeProvider;

        /// <summary>
        /// Explicit deletability override; null means IsDeletable is derived from Classification
        /// instead.
        /// </summary>
        private bool? deletable;

        /// <summary>
        /// Backing flag for IsDynamic, the mode switch that decides which of the name/type setters
        /// or provider setters are allowed.
        /// </summary>
        private bool dynamic;

        private bool isList;

        private string variableName;

        private IDynamicPropertyDetailProvider variableNameProvider;

        private Identifier id;

        /// <summary>
        /// Either DataType itself or a list wrapper around it, kept in step by
        /// UpdateEffectiveDataType.
        /// </summary>
        private ITypeDefinition effectiveDataType;

        private VariableClassificationType classification;

        private VariableType variableType;

        private bool nameLocked;

        private bool dataTypeLocked;

        private bool variableTypeLocked;

        private bool optional;

        private bool sendUiParameters;

        public event PropertyChangedEventHandler PropertyChanged;

        public Identifier Id
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.id;

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                if (this.id == value)
                {
                    return;
                }

                this.id = value;
                this.OnPropertyChanged(nameof(this.Id));
            }
        }

        public IEnumerable<ITypeDefinition> CompatibleDataTypes
        {
            // Each read builds a fresh ordering by Name and then Namespace, so two types both
            // named X in namespaces B and A come out as A.X and then B.X; a dynamic variable
            // exposes null instead.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.IsDynamic
                ? null
                : this.compatibleDataTypes
                    .OrderBy(typeDefinition => typeDefinition.Name)
                    .ThenBy(typeDefinition => typeDefinition.Namespace);

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (Equals(this.CompatibleDataTypes, value))
                {
                    return;
                }

                this.compatibleDataTypes = value;
                this.OnPropertyChanged(nameof(this.CompatibleDataTypes));
            }
        }

        public bool IsList
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.isList;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (this.isList == value)
                {
                    return;
                }

                this.isList = value;
                this.OnPropertyChanged(nameof(this.IsList));
                // A list flag change alters the effective type, so EffectiveDataType, IsOptional
                // and the default name are recomputed.
                this.UpdateEffectiveDataType();
            }
        }

        public ITypeDefinition DataType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.dataType;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (Equals(this.dataType, value))
                {
                    return;
                }

                // The guard is passed IsDynamic with a message rejecting dynamic variables, so
                // only a changed value on a static variable reaches the write.
                Renravel.Common.Utility.Guard.State(this.IsDynamic, "Cannot set DataType for a dynamic variable.");
                this.dataType = value;
                this.OnPropertyChanged(nameof(this.DataType));
                // Raising DataType first and then recomputing means listeners see DataType change
                // before EffectiveDataType and IsOptional.
                this.UpdateEffectiveDataType();
            }
        }

        public ITypeDefinition EffectiveDataType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.effectiveDataType;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (Equals(this.effectiveDataType, value))
                {
                    return;
                }

                this.effectiveDataType = value;
                this.OnPropertyChanged(nameof(this.EffectiveDataType));
            }
        }

        public VariableClassificationType Classification
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.classification;

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                if (this.classification == value)
                {
                    return;
                }

                this.classification = value;
                // IsDeletable is derived from Classification while no override is stored, so its
                // listeners are told as well.
                this.OnPropertyChanged(nameof(this.IsDeletable));
                this.OnPropertyChanged(nameof(this.Classification));
            }
        }

        public string VariableName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.variableName;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (string.Equals(this.variableName, value, StringComparison.Ordinal))
                {
                    return;
                }

                // Same mode guard as DataType; UpdateFrom writes the field directly to get past
                // it.
                Renravel.Common.Utility.Guard.State(this.IsDynamic, "Cannot set VariableName for a dynamic variable.");
                this.variableName = value;
                this.OnPropertyChanged(nameof(this.VariableName));
            }
        }

        public VariableType VariableType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.variableType;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (this.variableType == value)
                {
                    return;
                }

                this.variableType = value;
                // IsInputOutput is computed from VariableType and has no setter of its own, so
                // this is where its change is announced.
                this.OnPropertyChanged(nameof(this.IsInputOutput));
                this.OnPropertyChanged(nameof(this.VariableType));
            }
        }

        public bool IsInputOutput
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.VariableType == VariableType.InputOutput;
        }

        public bool IsDynamic
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.dynamic;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (this.dynamic == value)
                {
                    return;
                }

                // Switching between dynamic and static drops both providers, so they never carry
                // over from the other mode. They are dropped before the flip, while a dynamic
                // variable still accepts provider changes.
                this.VariableNameProvider = null;
                this.DataTypeProvider = null;
                this.dynamic = value;
                // CompatibleDataTypes reads as null in dynamic mode and as the sorted list
                // otherwise, so flipping the mode changes its value.
                this.OnPropertyChanged(nameof(this.CompatibleDataTypes));
                this.OnPropertyChanged(nameof(this.IsDynamic));
            }
        }

        public IDynamicPropertyDetailProvider VariableNameProvider
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.variableNameProvider;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (Equals(this.variableNameProvider, value))
                {
                    return;
                }

                // The guard message rejects a non-dynamic variable, so a provider can only be
                // attached after IsDynamic is true.
                Renravel.Common.Utility.Guard.State(!this.IsDynamic, "Cannot set VariableNameProvider for a non-dynamic variable.");
                this.variableNameProvider = value;
                this.OnPropertyChanged(nameof(this.VariableNameProvider));
            }
        }

        public IDynamicPropertyDetailProvider DataTypeProvider
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.dataTypeProvider;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (Equals(this.dataTypeProvider, value))
                {
                    return;
                }

                Renravel.Common.Utility.Guard.State(!this.IsDynamic, "Cannot set DataTypeProvider for a non-dynamic variable.");
                this.dataTypeProvider = value;
                this.OnPropertyChanged(nameof(this.DataTypeProvider));
            }
        }

        public bool IsDeletable
        {
            // Example: with Classification containing Internal and no override, this reads false;
            // without Internal it reads true.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.deletable ?? !this.Classification.HasFlag(VariableClassificationType.Internal);

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // The comparison is against the effective value, so assigning the value already
                // derived from Classification stores nothing and the property keeps following
                // Classification; a differing value is stored and then holds regardless of later
                // classification changes.
                if (this.IsDeletable == value)
                {
                    return;
                }

                this.deletable = value;
                this.OnPropertyChanged(nameof(this.IsDeletable));
            }
        }

        public bool IsEditable
        {
            // True when at least one of the three locks is off, so it is the negation of IsLocked.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => !this.IsNameLocked || !this.IsDataTypeLocked || !this.IsVariableTypeLocked;
        }

        public bool IsLocked
        {
            // True only when all three separate locks are on.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.IsNameLocked && this.IsDataTypeLocked && this.IsVariableTypeLocked;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Setting false while only some locks are on does nothing, because IsLocked
                // already reads false; e.g. with just IsNameLocked true, IsLocked = false leaves
                // the name locked.
                if (this.IsLocked == value)
                {
                    return;
                }

                // Each individual setter raises IsEditable and IsLocked itself; the extra IsLocked
                // event follows.
                this.IsNameLocked = this.IsDataTypeLocked = this.IsVariableTypeLocked = value;
                this.OnPropertyChanged(nameof(this.IsLocked));
            }
        }

        public bool IsNameLocked
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.nameLocked;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (this.nameLocked == value)
                {
                    return;
                }

                this.nameLocked = value;
                // Every lock flag feeds IsEditable and IsLocked, so both are re-announced before
                // the flag itself.
                this.OnPropertyChanged(nameof(this.IsEditable));
                this.OnPropertyChanged(nameof(this.IsLocked));
                this.OnPropertyChanged(nameof(this.IsNameLocked));
            }
        }

        public bool IsDataTypeLocked
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.dataTypeLocked;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (this.dataTypeLocked == value)
                {
                    return;
                }

                this.dataTypeLocked = value;
                this.OnPropertyChanged(nameof(this.IsEditable));
                this.OnPropertyChanged(nameof(this.IsLocked));
                this.OnPropertyChanged(nameof(this.IsDataTypeLocked));
            }
        }

        public bool IsVariableTypeLocked
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.variableTypeLocked;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (this.variableTypeLocked == value)
                {
                    return;
                }

                this.variableTypeLocked = value;
                this.OnPropertyChanged(nameof(this.IsEditable));
                this.OnPropertyChanged(nameof(this.IsLocked));
                this.OnPropertyChanged(nameof(this.IsVariableTypeLocked));
            }
        }

        public bool IsOptional
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.optional;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (this.optional == value)
                {
                    return;
                }

                this.optional = value;
                this.OnPropertyChanged(nameof(this.IsOptional));
            }
        }

        public bool SendUiParameters
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.sendUiParameters;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (this.sendUiParameters == value)
                {
                    return;
                }

                this.sendUiParameters = value;
                this.OnPropertyChanged(nameof(this.SendUiParameters));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessVariableData"/> class.
        /// </summary>
        /// <param name="variableName">Name of the variable.</param>
        /// <param name="effectiveDataType">Type of the data.</param>
        /// <param name="classification">The classification.</param>
        /// <param name="compatibleDataTypes">The compatible data types.</param>
        /// <param name="variableId">The variable ID.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProcessVariableData(
            string variableName,
            ITypeDefinition effectiveDataType,
            VariableClassificationType classification,
            IEnumerable<ITypeDefinition> compatibleDataTypes,
            Identifier variableId = null)
            : this(compatibleDataTypes, variableId)
        {
            // VariableName is assigned before the data type is resolved, so the default-name logic
            // in UpdateEffectiveDataType never runs during construction.
            this.EffectiveDataType = effectiveDataType;
            this.Classification = classification;
            this.VariableName = variableName;
            // With no effective type, DataType stays null and IsList stays false.
            if (this.EffectiveDataType is null)
            {
                return;
            }

            // Example: an effective type that is a list of T gives isList true and dataType T.
            // Writing the fields keeps UpdateEffectiveDataType from replacing the passed
            // EffectiveDataType with a new list wrapper and resetting IsOptional.
            if (this.EffectiveDataType.IsList())
            {
                this.isList = true;
                // IsList() is relied on to mean the instance is a ListTypeDefinition; any other
                // type would make this cast throw.
                this.dataType = ((ListTypeDefinition)this.EffectiveDataType).ListItemTypeDefinition;
            }
            else
            {
                this.dataType = this.EffectiveDataType;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProcessVariableData(
            IDynamicPropertyDetailProvider nameProvider,
            IDynamicPropertyDetailProvider typeProvider,
            bool isList, bool isOptional,
            VariableType variableType)
        {
            // This constructor does not chain to the list-taking one, so compatibleDataTypes stays
            // null, which the getter only tolerates while IsDynamic is true.
            this.Id = GuidIdentifier.NewGuid;
            // IsDynamic must be set before the providers, because their setters reject a
            // non-dynamic variable.
            this.IsDynamic = true;
            this.VariableNameProvider = nameProvider;
            this.DataTypeProvider = typeProvider;
            // DataType is still null here, so the recomputation this triggers leaves the effective
            // type and name untouched.
            this.IsList = isList;
            this.IsOptional = isOptional;
            this.VariableType = variableType;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProcessVariableData(
            IEnumerable<ITypeDefinition> compatibleDataTypes,
            Identifier variableId = null)
        {
            // A missing ID is replaced by a newly generated GUID identifier.
            this.Id = variableId ?? GuidIdentifier.NewGuid;
            this.compatibleDataTypes = compatibleDataTypes;
            // Every static variable starts as an input; callers override VariableType afterwards.
            this.VariableType = VariableType.Input;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ProcessVariableData FromVariableDefinition(IVariableDefinition variableDefinition, IOperatingContext operatingContext)
        {
            // A nullable wrapper is peeled off so the editor works with the item type; the
            // wrapper's presence is carried by IsOptional and restored by ToVariableDefinition.
            ITypeDefinition typeDefinition = variableDefinition.DataType;
            if (variableDefinition.DataType.IsNullableWrapper() &&
                variableDefinition.DataType is NullableTypeDefinition nullableDataType)
            {
                typeDefinition = nullableDataType.NullableItemTypeDefinition;
            }

            // The compatible types are the declarable types for the operating context. The
            // initializer runs after the constructor has derived dataType and isList, and a Locked
            // classification flag switches on all three locks at once through IsLocked.
            return new ProcessVariableData(
                variableDefinition.MemberName,
                typeDefinition,
                variableDefinition.Classification,
                TypeDefinitionService.Current.RetrieveDeclarableDataTypes(operatingContext),
                variableDefinition.Id)
            {
                VariableType = variableDefinition.VariableType,
                IsOptional = variableDefinition.IsOptional,
                IsLocked = variableDefinition.Classification.HasFlag(VariableClassificationType.Locked),
                SendUiParameters = variableDefinition.SendUiParameters
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object Clone()
        {
            // No ID is passed to the constructor, so it generates one that the initializer then
            // replaces with this.Id. IsDynamic is listed before the providers so their mode guard
            // passes, and dataType and isList are copied as fields so the copied effective type is
            // not recomputed.
            return new ProcessVariableData(this.VariableName, this.EffectiveDataType, this.Classification, this.CompatibleDataTypes)
            {
                IsDynamic = this.IsDynamic,
                dataType = this.dataType,
                Id = this.Id,
                IsDataTypeLocked = this.IsDataTypeLocked,
                isList = this.isList,
                IsNameLocked = this.IsNameLocked,
                IsVariableTypeLocked = this.IsVariableTypeLocked,
                VariableType = this.VariableType,
                IsOptional = this.IsOptional,
                CompatibleDataTypes = this.compatibleDataTypes,
                DataTypeProvider = this.DataTypeProvider,
                VariableNameProvider = this.VariableNameProvider,
                SendUiParameters = this.SendUiParameters
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateFrom(ProcessVariableData other)
        {
            // dataType and isList are written as fields so the copied EffectiveDataType and
            // IsOptional are not recomputed, and variableName so a dynamic variable takes the name
            // too. Because these writes raise no events, DataType, IsList, VariableName and Id are
            // announced explicitly at the end.
            this.dataType = other.DataType;
            this.Id = other.Id;
            this.IsDataTypeLocked = other.IsDataTypeLocked;
            this.isList = other.IsList;
            this.IsNameLocked = other.IsNameLocked;
            this.IsVariableTypeLocked = other.IsVariableTypeLocked;
            this.Classification = other.Classification;
            this.CompatibleDataTypes = other.CompatibleDataTypes;
            this.EffectiveDataType = other.EffectiveDataType;
            this.IsOptional = other.IsOptional;
            this.variableName = other.VariableName;
            this.VariableType = other.VariableType;
            // IsDynamic is applied before the providers, so it clears any providers left from the
            // old mode and the provider setters then see the mode of the source.
            this.IsDynamic = other.IsDynamic;
            this.DataTypeProvider = other.DataTypeProvider;
            this.VariableNameProvider = other.VariableNameProvider;
            this.SendUiParameters = other.SendUiParameters;
            this.OnPropertyChanged(nameof(this.DataType));
            this.OnPropertyChanged(nameof(this.IsList));
            this.OnPropertyChanged(nameof(this.VariableName));
            this.OnPropertyChanged(nameof(this.Id));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ClearPropertyChangedHandlers()
        {
            // The delegate is read once into a local, so the loop walks a fixed invocation list
            // while the event is being emptied.
            var handler = this.PropertyChanged;
            if (handler == null)
            {
                return;
            }

            // Each subscriber is removed individually, leaving the event with no handlers and this
            // instance no longer raising notifications to them.
            foreach (PropertyChangedEventHandler @delegate in handler.GetInvocationList())
            {
                this.PropertyChanged -= @delegate;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IVariableDefinition ToVariableDefinition(IProcessDefinition ownerProcess)
        {
            // A conversion needs both a name and an effective type; otherwise the method returns
            // null.
            if (!this.VariableName.IsEmpty() && this.EffectiveDataType != null)
            {
                ITypeDefinition typeDef = this.EffectiveDataType;
                // Optional variables are wrapped back into a nullable type when the type supports
                // it, reversing the unwrap done in FromVariableDefinition.
                if (this.EffectiveDataType.SupportsNullableWrapper && this.IsOptional)
                {
                    typeDef = new NullableTypeDefinition((INullableTypeWrappable)typeDef);
                }

                // When the owner has a base process, no new definition is built; only a variable
                // whose name appears in the base's overridable collection yields a result.
                if (ownerProcess.BaseProcessDefinition != null)
                {
                    var overridenCollection = ownerProcess.BaseProcessDefinition.RetrieveOverridableVariableCollection();
                    // Only DataType is written onto the found definition; IsOptional and the other
                    // settings on it are left as they were.
                    if (overridenCollection[this.VariableName] != null)
                    {
                        overridenCollection[this.VariableName].DataType = typeDef;
                        return overridenCollection[this.VariableName];
                    }
                }
                else
                {
                    // Without a base process a fresh definition is built from the name, the
                    // possibly wrapped type, VariableType, Classification and Id.
                    return new VariableDefinition(
                        this.VariableName,
                        typeDef,
                        this.VariableType,
                        this.Classification,
                        this.Id)
                    {
                        IsOptional = this.IsOptional,
                        SendUiParameters = this.SendUiParameters
                    };
                }
            }

            // Reached when the name or type is missing, or when a base process has no overridable
            // variable of this name.
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(ProcessVariableData other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Identity is the Id together with VariableType; name, types, locks and flags play no
            // part, so two differently named instances can be equal.
            return Equals(this.Id, other.Id) && this.VariableType == other.VariableType;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The object overload demands the exact same runtime type, unlike the typed overload,
            // which accepts any ProcessVariableData.
            if (other.GetType() != this.GetType())
            {
                return false;
            }

            return this.Equals((ProcessVariableData)other);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            unchecked
            {
                // Uses the same two values as Equals, e.g. an Id hashing to 1 and a VariableType
                // of 2 give 397 ^ 2 = 399. Changing VariableType or Id (through UpdateFrom)
                // changes the hash, so an instance should not be changed that way while it sits in
                // a hashed collection.
                return ((this.Id != null ? this.Id.GetHashCode() : 0) * 397) ^ (int)this.VariableType;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the null-conditional call raises nothing.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateEffectiveDataType()
        {
            // Clearing DataType skips the whole update, so EffectiveDataType, IsOptional and the
            // name keep their previous values.
            if (this.DataType != null)
            {
                // A new list wrapper is built around DataType each time IsList is true.
                this.EffectiveDataType = this.IsList ? new ListTypeDefinition(this.DataType) : this.DataType;
                // IsOptional is recomputed from the data type on every DataType or IsList change,
                // overwriting any value set before.
                this.IsOptional = this.dataType.IsNullableWrapper();
                // A default name is filled in only while the name is null or empty, so later type
                // changes never rename the variable; e.g. DataType named Order with IsList true
                // gives OrderList.
                if (string.IsNullOrEmpty(this.VariableName))
                {
                    if (this.IsList)
                    {
                        this.VariableName = this.DataType.Name + "List";
                    }
                    else
                    {
                        this.VariableName = this.DataType.Name;
                    }
                }
            }
        }
    }
}
