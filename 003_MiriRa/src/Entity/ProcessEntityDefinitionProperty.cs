/*
 * Entity property that exposes a process definition, taking its Name from the process and its
 * PropertyTypeId from the process's Id. Id is taken, in order of precedence, from the inherited
 * property, from the merged-from entity's process property of the same name, or from the held
 * process definition. ReplacementMapping reports when a merged property's process differs from the
 * one in its merge source. ApplyOverride routes a LazyProcessDefinition for the mapping's target
 * identifier through the ProcessDefinition setter, and that setter raises change events for every
 * member derived from the definition.
 */
namespace MiriRa.Entity {
    using System.Linq;
    using Renravel.Common;
    using Renravel.Common.Identifiers;
    using Renravel.Common.Utility;
    using Process;
    using System;
    using System.Runtime.CompilerServices;
    using MiriRa.Common;

    public class ProcessEntityDefinitionProperty : EntityDefinitionProperty {

        /// <summary>
        /// Not serialized, so it is null after deserialization. IsRemovable and IsSignatureProvider
        /// dereference it with no null check, unlike PropertyTypeId.
        /// </summary>
        [field: NonSerialized]
        private IProcessDefinition processDefinition;

        /// <summary>
        /// The property through which an entity offers one of its processes; a process is no optional value.
        /// </summary>
        public ProcessEntityDefinitionProperty(IProcessDefinition processDefinition, Identifier identifier, IPropertiesProviderModelDefinition owner)
            : base(processDefinition.Name, identifier, owner, false)
        {
            // The argument has already been dereferenced for the base name, so a null process
            // definition fails before this line runs.
            this.processDefinition = processDefinition;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Accept(IEntityDefinitionPropertyVisitor visitor) {
            try {
                // Visit(this) selects the visitor overload for this property's static type.
                visitor.Visit(this);
            } catch (Exception exception) {
                ExceptionLogger.LogException(exception, "processing property [{0}]", this);
                throw;
            }
        }

        public override Identifier Id {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                // An inherited property reports the Id of the property it inherits from, ahead of
                // any merge source.
                if (IsInherited) {
                    return InheritedFrom.Id;
                }

                if (IsMerged) {
                    // Looks up the merge source's process property under this property's Name,
                    // which is the current process definition's name.
                    return MergedFrom.ProcessProperties[Name].Id;
                }

                return ProcessDefinition.Id;
            }
        }

        public override bool SupportsDataEntry {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                // Always false for process properties.
                return false;
            }
        }

        public override Identifier PropertyTypeId {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                if (ProcessDefinition == null) { return null; }

                return ProcessDefinition.Id;
            }
        }

        public override OverrideMapping ReplacementMapping {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                // Only merged properties can carry a mapping. For example, a property merged from
                // process A that now holds B yields FromId A and ToId B.
                if (!IsMerged) {
                    return OverrideMapping.Empty;
                }

                if (MergedFrom != null) {
                    // FirstOrDefault gives null when no process property has this name, and that
                    // case falls through to Empty.
                    var mergedFromProcessProperty = MergedFrom.ProcessProperties.FirstOrDefault(o => o.Name == Name);

                    if (mergedFromProcessProperty != null && mergedFromProcessProperty.PropertyTypeId != PropertyTypeId) {
                        return new OverrideMapping(mergedFromProcessProperty.PropertyTypeId, PropertyTypeId);
                    }
                }

                return OverrideMapping.Empty;
            }
        }

        public override string Name {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return ProcessDefinition.Name;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void ApplyOverride(OverrideMapping overrideMapping) {
            try {
                Guard.State(IsImmutable, "Cannot modify an immutable entity property.");

                // Only ToId is used. The new lazy definition goes through the ProcessDefinition
                // setter, with its guards and change events.
                ProcessDefinition = new LazyProcessDefinition(overrideMapping.ToId);
            } catch (Exception exception) {
                ExceptionLogger.LogException(exception, "applying override mapping [{0}] to property [{1}]", overrideMapping, this);
                throw;
            }
        }

        public bool IsRemovable {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return processDefinition.IsRemovable; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                // An unchanged value returns before the guards run. The new flag is written onto
                // the process definition object itself.
                if (IsRemovable == value) {
                    return;
                }

                Guard.State(IsReadOnly, "Cannot modify a read-only entity property.");
                Guard.State(IsImmutable, "Cannot modify an immutable entity property.");

                processDefinition.IsRemovable = value;
                OnPropertyChanged(nameof(IsRemovable));
            }
        }

        public IProcessDefinition ProcessDefinition {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return processDefinition; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set {
                if (Equals(processDefinition, value)) {
                    return;
                }

                Guard.State(IsImmutable, "Cannot modify an immutable entity property.");

                // Guard: Only merged and inherited entities can have the backing definition set
                //        Merged entity properties can "upgrade" the a process definition with a specific definition
                //        and inherited entity properties can "override" the parent with a specialization
                Guard.State(IsReadOnly, "Cannot set ProcessDefinition on property; property is read-only.");

                // A null value is ignored after the guards, so this setter cannot clear the
                // definition.
                if (value == null) {
                    return;
                }

                // Replacing an existing definition is checked against IsInherited and IsMerged;
                // the first assignment is not.
                if (processDefinition != null) {
                    Guard.State(!IsInherited && !IsMerged, "Cannot change the process definition on an non-inherited or non-merged property");
                }

                processDefinition = value;

                // Every member that can read from processDefinition is announced, so bound views
                // refresh Id, Name, type and flags together.
                OnPropertyChanged(nameof(IsOverridden));
                OnPropertyChanged(nameof(Id));
                OnPropertyChanged(nameof(PropertyTypeId));
                OnPropertyChanged(nameof(Name));
                OnPropertyChanged(nameof(IsRemovable));
                OnPropertyChanged(nameof(IsSignatureProvider));
                OnPropertyChanged(nameof(ProcessDefinition));
            }
        }

        public IProcessDefinition OverriddenProcessDefinition {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { 
                // Returns null when the property is not overridden. Otherwise it looks up the
                // definition for the override mapping's FromId in ProcessDefinitionService.
                if (!IsOverridden) {
                    return null;
                }

                return ProcessDefinitionService.Current.FindById(OverrideMapping.FromId);
            }
        }

        public bool IsSignatureProvider {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return processDefinition.IsSignatureProvider; }
        }
    }
}
