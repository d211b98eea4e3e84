/*
 * Models an entity property whose value is another entity definition, held with a read-only flag
 * and a list flag. The setters first compare against the current value, then pass an immutability
 * guard, then write the field and raise change notifications through OnPropertyChanged.
 * SetChildEntityDefinition, ApplyOverride and CopyTo write the child field directly and raise no
 * notification. ApplyOverride replaces the child with the definition that
 * EntityDefinitionService.Current finds for the mapping's target id, and CopyTo gives the copy the
 * same child. Each overridden operation logs a failure with context through ExceptionLogger and
 * then rethrows it.
 */
using Renravel.Common;
using Renravel.Common.Identifiers;
using MiriRa.Common;
using System;

namespace MiriRa.Entity
{
    /// <summary>
    /// Implements a <see cref="EntityDefinitionProperty"/> representing a child entity.
    /// </summary>
    public class ChildEntityDefinitionProperty : EntityDefinitionProperty
    {
        #region fields

        // The entity definition of the child
        private IEntityDefinition _ChildEntityDefinition;

        // IsReadOnly flag
        private bool _IsReadOnly;

        // IsList flag
        private bool _isList;

        #endregion

        #region properties

        /// <include file='DocComments.xml' path='//property[@name="IsReadOnly"]/*'/>
        public override bool IsReadOnly
        {
            get { return _IsReadOnly; }
            set
            {
                // Assigning the value already held returns here, so it never reaches the
                // immutability guard and raises no notification.
                if (_IsReadOnly == value)
                {
                    return;
                }

                Renravel.Common.Utility.Guard.State(IsImmutable, "Cannot modify an immutable entity property.");

                _IsReadOnly = value;
                OnPropertyChanged(EntityDefinitionPropertyProperties.IsReadOnly);
            }
        }

        /// <include file='DocComments.xml' path='//property[@name="SupportsDataEntry"]/*'/>
        public override bool SupportsDataEntry
        {
            // Child properties always report that they accept data entry, whatever their child
            // definition or flags.
            get { return true; }
        }

        /// <include file='DocComments.xml' path='//property[@name="PropertyTypeId"]/*'/>
        public override Identifier PropertyTypeId
        {
            // The child definition's Id serves as the property's type id, and the result is null
            // while no child definition is set.
            get { return ChildEntityDefinition == null ? null : ChildEntityDefinition.Id; }
        }

        /// <include file='DocComments.xml' path='//property[@name="ChildEntityDefinition"]/*'/>
        public IEntityDefinition ChildEntityDefinition
        {
            get { return _ChildEntityDefinition; }
            set
            {
                if (object.Equals(_ChildEntityDefinition, value))
                {
                    return;
                }

                // The write goes through SetChildEntityDefinition so the immutability guard
                // applies. PropertyTypeId is derived from the child, so its listeners are notified
                // along with the other two.
                SetChildEntityDefinition(value);

                OnPropertyChanged(EntityDefinitionPropertyProperties.IsOverridden);
                OnPropertyChanged(EntityDefinitionPropertyProperties.PropertyTypeId);
                OnPropertyChanged(EntityDefinitionPropertyProperties.ChildEntityDefinition);
            }
        }

        /// <include file='DocComments.xml' path='//method[@name="SetChildEntityDefinition"]/*'/>
        public void SetChildEntityDefinition(IEntityDefinition value)
        {
            // Writes without raising any change notification; callers that need listeners updated
            // use the ChildEntityDefinition setter instead.
            Renravel.Common.Utility.Guard.State(IsImmutable, "Cannot modify an immutable entity property.");
            _ChildEntityDefinition = value;
        }

        /// <include file='DocComments.xml' path='//property[@name="IsList"]/*'/>
        public bool IsList
        {
            get { return _isList; }
            set
            {
                if (_isList == value)
                {
                    return;
                }

                // Three checks run in order: immutable, then read-only, then merged. The merged
                // message names the MergedFrom source.
                Renravel.Common.Utility.Guard.State(IsImmutable, "Cannot modify an immutable entity property.");
                Renravel.Common.Utility.Guard.State(IsReadOnly, "Cannot set IsList flag on property " + Name + "; property is read-only.");
                Renravel.Common.Utility.Guard.State(IsMerged, "Cannot set IsList flag on property " + Name + "; property is merged from " + MergedFrom + ".");

                _isList = value;
                OnPropertyChanged(EntityDefinitionPropertyProperties.IsList);
            }
        }


        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ChildEntityDefinitionProperty"/> class.
        /// </summary>
        internal ChildEntityDefinitionProperty(string name, Identifier identifier, IEntityDefinition owner, IEntityDefinition childEntityDefinition)
            : base(name, identifier, owner, true)
        {
            Renravel.Common.Utility.Guard.EmptyArgument(name, "name");
            Renravel.Common.Utility.Guard.NullArgument(owner, "owner");
            Renravel.Common.Utility.Guard.NullArgument(childEntityDefinition, "childEntityDefinition");

            // Assigned through the property setter, so the guard runs and notifications are raised
            // during construction. The field starts null, so the non-null argument always differs
            // from it.
            ChildEntityDefinition = childEntityDefinition;
        }

        /// <include file='DocComments.xml' path='//method[@name="ApplyOverride"]/*'/>
        public override void ApplyOverride(OverrideMapping overrideMapping)
        {
            try
            {
                Renravel.Common.Utility.Guard.State(IsImmutable, "Cannot modify an immutable entity property.");
                // Writes the field directly with the definition found by the mapping's ToId, so no
                // change notification is raised.
                _ChildEntityDefinition = EntityDefinitionService.Current.FindById(overrideMapping.ToId);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "applying the override mapping [{0}] to child property [{1}]", overrideMapping, this);
                throw;
            }
        }

        /// <include file='DocComments.xml' path='//method[@name="Accept"]/*'/>
        public override void Accept(IEntityDefinitionPropertyVisitor visitor)
        {
            try
            {
                visitor.Visit(this);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "processing child property [{0}] from entity [{1}]", this, Owner);
                throw;
            }
        }

        /// <include file='DocComments.xml' path='//method[@name="CopyTo"]/*'/>
        public override EntityDefinitionProperty CopyTo(IPropertiesProviderModelDefinition newOwner)
        {
            try
            {
                // base.CopyTo must produce an instance of this type. Otherwise the cast fails, and
                // the failure is logged and rethrown.
                var result = (ChildEntityDefinitionProperty) base.CopyTo(newOwner);
                // The field is written directly and IsImmutable is set only afterwards, so the
                // copy receives its child even when newOwner is immutable. Both properties then
                // refer to the same child definition.
                result._ChildEntityDefinition = ChildEntityDefinition;
                result.IsImmutable = newOwner.IsImmutable;
                return result;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "copying property [{0}] from entity [{1}] to entity [{2}]", this, newOwner, Owner);
                throw;
            }
        }
    }
}
