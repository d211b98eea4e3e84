/*
 * Stands in for an entity definition whose model is missing, answering the IEntityDefinition
 * contract with fixed values, empty collections and no-op methods. Its name, namespace,
 * description, base entity and several flags can still change. Each setter returns early when the
 * value is unchanged, then raises PropertyChanged for that property and for some properties
 * computed from it. Namespace is created lazily from the stored library data, and QualifiedName
 * and PropertyNamespace are computed from it on every read. The try/catch methods log the
 * exception with context and rethrow it.
 */
using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Data;
using MiriRa.Enumeration;
using MiriRa.Process;
using MiriRa.Project;
using MiriRa.Taxonomy;
using MiriRa.TypeDefinition;
using MiriRa.View;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;

namespace MiriRa.Entity
{
    public class MissingEntityDefinition : MissingModelDefinition, IEntityDefinition
    {
        private readonly EventCollection mMissingEvents;
        /// <summary>
        /// Library data kept for building the lazy library definitions behind Namespace and
        /// LibraryDefinition.
        /// </summary>
        private readonly LibraryDco mMissingLibraryDco;
        private readonly ProcessPropertyCollection mMissingProcessProperties;
        private readonly EntityDefinitionPropertyCollection mMissingProperties;
        /// <summary>
        /// Name given at construction; while it is null, Name falls back to the base class name.
        /// </summary>
        private string mMissingEntityName;
        private NamespaceInfo mNamespace;
        private IEntityDefinition mBasedOn;

        public event PropertyChangedEventHandler PropertyChanged;

        public override string Name
        {
            get { return mMissingEntityName ?? base.Name; }
            set
            {
                // The ordinal comparison means a change in letter case alone counts as a change
                // and raises a notification.
                if (string.Equals(mMissingEntityName, value, StringComparison.Ordinal))
                {
                    return;
                }

                mMissingEntityName = value;
                RaisePropertyChanged(() => Name);
            }
        }

        private bool mIsClone;
        public bool IsClone
        {
            get { return mIsClone; }
            set
            {
                if (mIsClone == value)
                    return;
                mIsClone = value;
                RaisePropertyChanged(() => IsClone);
            }
        }

        private bool mIsImmutable;
        public bool IsImmutable
        {
            get { return mIsImmutable; }
            set
            {
                if (mIsImmutable == value)
                    return;
                mIsImmutable = value;
                RaisePropertyChanged(() => IsImmutable);
            }
        }

        public string LocalizedQualifiedName
        {
            get { return Name; }
        }

        /// <summary>
        /// Created on first read from the stored library data and the model type, then cached;
        /// assigning null makes the next read create a fresh default again.
        /// </summary>
        public NamespaceInfo Namespace
        {
            get
            {
                return mNamespace
                    ?? (mNamespace = new NamespaceInfo(new LazyLibraryDefinition(mMissingLibraryDco),
                        ModelType));
            }
            set
            {
                // The value is stored and change notifications are raised only when it differs
                // from the cached namespace.
                if (Namespace == value)
                    return;
                mNamespace = value;
                // QualifiedName and PropertyNamespace are computed from the namespace, so
                // listeners are told that they changed too.
                RaisePropertyChanged(() => QualifiedName);
                RaisePropertyChanged(() => PropertyNamespace);
                RaisePropertyChanged(() => Namespace);
            }
        }

        public string QualifiedName
        {
            get
            {
                if (Namespace != null)
                    return Namespace.QualifyName(Name);
                return Name;
            }
        }

        public ComponentType ComponentType
        {
            get { return ComponentType.InterfaceDefinition; }
        }

        public ILibraryDefinition LibraryDefinition
        {
            // A new wrapper is returned on every read, so two reads give distinct instances over
            // the same library data.
            get { return new LazyLibraryDefinition(mMissingLibraryDco); }
        }

        public PersistencePathDetailsDco PersistencePathDetails
        {
            get { return null; }
        }

        public Tag Category
        {
            get
            {
                // Tags come from the base class; with no tag list there is no category, otherwise
                // the first tag of type Category is returned, or null if none matches.
                if (Tags == null)
                    return null;
                return Tags.FirstOrDefault(tag => tag.TagType == TagType.Category);
            }
        }

        private string mDescription;
        public string Description
        {
            get { return mDescription; }
            set
            {
                if (string.Equals(mDescription, value, StringComparison.Ordinal))
                    return;

                mDescription = value;
                // RootDescription simply returns Description, so it is announced as changed as
                // well.
                RaisePropertyChanged(() => RootDescription);
                RaisePropertyChanged(() => Description);
            }
        }

        public bool HasMissingDependency
        {
            get { return true; }
        }

        public bool IsMissingModel
        {
            get { return true; }
        }

        public bool IsTestModel
        {
            get { return false; }
        }

        public ProcessPropertyCollection ProcessProperties
        {
            get { return mMissingProcessProperties; }
        }

        public EntityDefinitionPropertyCollection Properties
        {
            get { return mMissingProperties; }
        }

        /// <summary>
        /// Nests the entity name under the current namespace extension: with extension "Sales" and
        /// name "Order" the result is "Sales.Order", and with an empty extension it is just
        /// "Order". A new instance is built on every read.
        /// </summary>
        public NamespaceInfo PropertyNamespace
        {
            get
            {
                var nameSpaceExtension = Name;
                if (Namespace.NamespaceExtension.IsNotEmpty())
                {
                    nameSpaceExtension = Namespace.NamespaceExtension + "." + Name;
                }
                return new NamespaceInfo(nameSpaceExtension, LibraryDefinition, ModelType);
            }
        }

        public IModelDefinition BaseModel
        {
            get { return BasedOn; }
        }

        public IEntityDefinition BasedOn
        {
            get { return mBasedOn; }
            set
            {
                // object.Equals treats two nulls as equal and otherwise uses the old value's
                // Equals, so reassigning an equal base raises nothing.
                if (Equals(mBasedOn, value))
                    return;
                // SetBasedOn is virtual, so a subclass can change how the value is stored while
                // the notifications still follow here; BaseModel and IsDerived both read BasedOn.
                SetBasedOn(value);
                RaisePropertyChanged(() => BaseModel);
                RaisePropertyChanged(() => IsDerived);
                RaisePropertyChanged(() => BasedOn);
            }
        }

        public virtual void SetBasedOn(IEntityDefinition value)
        {
            mBasedOn = value;
        }

        /// <summary>
        /// A missing entity reports no children, so this is always an empty sequence.
        /// </summary>
        public IEnumerable<IEntityDefinition> Children
        {
            get { return Enumerable.Empty<IEntityDefinition>(); }
        }

        private DataEntryCollection aDataEntryCollection;
        public DataEntryCollection DataEntries
        {
            get { return aDataEntryCollection; }
            // Only the constructor assigns this, before any handler can be attached, so that first
            // assignment notifies nobody.
            private set
            {
                if (Equals(aDataEntryCollection, value))
                    return;
                aDataEntryCollection = value;
                RaisePropertyChanged(() => DataEntries);
            }
        }

        private EnumerationEntryCollection aEnumerationEntryCollection;
        public EnumerationEntryCollection EnumerationEntries
        {
            get { return aEnumerationEntryCollection; }
            set
            {
                if (Equals(aEnumerationEntryCollection, value))
                    return;
                aEnumerationEntryCollection = value;
                RaisePropertyChanged(() => EnumerationEntries);
            }
        }

        public EventCollection Events
        {
            get { return mMissingEvents; }
        }

        public bool HasEnumerationEntries
        {
            get { return false; }
        }

        /// <summary>
        /// Returns null even when BasedOn is set, whereas IsDerived does read BasedOn.
        /// </summary>
        public IEntityDefinition InheritanceRoot
        {
            get { return null; }
        }

        public bool IsDerived
        {
            get { return BasedOn != null; }
        }

        public bool IsDifferentFromParent
        {
            get { return false; }
        }

        public string RootDescription
        {
            get { return Description; }
        }

        private Identifier aTargetChangeSetId;
        public Identifier TargetChangeSetId
        {
            get { return aTargetChangeSetId; }
            set
            {
                if (aTargetChangeSetId == value)
                    return;
                aTargetChangeSetId = value;
                RaisePropertyChanged(() => TargetChangeSetId);
            }
        }

        /// <summary>
        /// The base receives ModelType.Entity and the index. Each collection gets this instance as
        /// its owner before the name is stored. BasedOn, Namespace and Description are left unset.
        /// </summary>
        public MissingEntityDefinition(Identifier entityId, LibraryDco libraryDco, int missingModelIndex, string entityName) :
            base(entityId, ModelType.Entity, missingModelIndex)
        {
            mMissingLibraryDco = libraryDco;
            mMissingProcessProperties = new ProcessPropertyCollection(this);
            mMissingProperties = new EntityDefinitionPropertyCollection(this);
            mMissingEvents = new EventCollection(this);
            DataEntries = new DataEntryCollection(this);
            mMissingEntityName = entityName;
        }

        /// <summary>
        /// The copy shares Id, library data, missing-model index, stored name and BasedOn and is
        /// flagged IsClone. Description, an explicitly set namespace, IsImmutable and collection
        /// contents are not carried over, since the constructor makes new collections.
        /// </summary>
        public object Clone()
        {
            try
            {
                return new MissingEntityDefinition(Id, mMissingLibraryDco, MissingModelIndex, mMissingEntityName)
                {
                    BasedOn = BasedOn,
                    IsClone = true,
                };
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "creating clone of missing entity [{0}]", this);
                // A bare throw rethrows the same exception with its original stack trace after it
                // has been logged.
                throw;
            }
        }

        /// <summary>
        /// Like UpdateFrom and the Refresh methods below, this does nothing for a missing entity.
        /// </summary>
        public void UpdateLibrary(ILibraryDefinition targetLibraryDefinition)
        {
        }

        public IEnumerable<IInheritanceModel> FindDescendants(IOperatingContext operatingContext)
        {
            try
            {
                // A missing entity has no descendants, so the result is always an empty sequence.
                return Enumerable.Empty<IInheritanceModel>();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, string.Format("finding descendants [{0}]", this));
                throw;
            }
        }

        public TypeDefinitionAdapter CreateTypeDefinitionAdapter(IOperatingContext operatingContext)
        {
            try
            {
                // The adapter is built from the Id and the context alone, not from this instance's
                // other state.
                return new MissingEntityTypeDefinitionAdapter(Id, operatingContext);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "creating type definition adapter for [{0}]", this);
                throw;
            }
        }

        public void UpdateFrom(IModelDefinition sourceModelDefinition, IOperatingContext operatingContext)
        {
        }

        public void Refresh()
        {
        }

        public void RefreshProperties()
        {
        }

        public void RefreshProperty(Identifier propertyId)
        {
        }

        public EventDefinition RetrieveAssociatedEvent(IViewDefinition viewDefinition)
        {
            try
            {
                // No event is ever associated with a missing entity, whatever view is passed.
                return null;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "retrieving associated event");
                throw;
            }
        }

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

            // Any other IEntityDefinition is compared through the Equals call taking that
            // interface type; objects of other types are unequal.
            var edmxModel = other as IEntityDefinition;
            return edmxModel != null && Equals(edmxModel);
        }

        public override int GetHashCode()
        {
            // Hashing uses only Id, so definitions treated as equal must share an Id for hashed
            // sets and dictionaries to find them.
            return Id.GetHashCode();
        }

        public override string ToString()
        {
            // Reading Namespace here can create and cache the default namespace as a side effect.
            return string.Format("ModelType: {0}, Name: {1}, Namespace: {2}", ModelType, Name, Namespace);
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // Copying the delegate to a local means a handler removed on another thread between
            // the check and the call cannot cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, eventArgs);
        }

        private void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            // The lambda body must be a member access: () => Name gives the name "Name", and any
            // other body fails this cast with InvalidCastException.
            var memberExpression = (MemberExpression)propertyExpression.Body;
            OnPropertyChanged(new PropertyChangedEventArgs(memberExpression.Member.Name));
        }
    }
}
