/*
 * Represents an entity model with its properties, process properties, events and data entries,
 * each in a collection owned by this entity, plus an optional BasedOn parent. Inheritance answers
 * such as InheritanceRoot, IsDerived, IsDifferentFromParent and RootDescription are recomputed on
 * every read from the BasedOn chain, which is why the BasedOn setter raises notifications for all
 * of them. Refreshing, descendant lookup and cloning hand off to EntityDefinitionPropertyHelper,
 * EntityDefinitionService.Current and a lazily created XML serializer.
 * PerformModelSpecificUpdateFrom overwrites the parent, managed properties, events and data
 * entries with copies taken from a source entity.
 */
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Data;
using MiriRa.Process;
using MiriRa.TypeDefinition;
using MiriRa.View;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiriRa.Entity
{
    /// <summary>
    /// Implements an <see cref="IEntityDefinition"/>.
    /// </summary>
    public class EntityDefinition : ModelDefinition<IEntityDefinition>, IEntityDefinition
    {
        #region fields

        // The events for this entity
        private readonly EventCollection _Events;

        // The list of properties
        private readonly EntityDefinitionPropertyCollection _Properties;

        // The entity based on
        private IEntityDefinition _BasedOn;

        // Serializer for storing entities
        private IEntityDefinitionXmlSerializer _xmlSerializer;

        // ProcessProperties
        private readonly ProcessPropertyCollection _processProperties;

        // TargetChangeSetId
        private Identifier _targetChangeSetId;

        // Data entries
        private readonly DataEntryCollection _dataEntries;

        #endregion

        #region Properties

        /// <include file='DocComments.xml' path='//property[@name="Events"]/*'/>
        public virtual EventCollection Events
        {
            get { return _Events; }
        }

        /// <include file='DocComments.xml' path='//property[@name="Children"]/*'/>
        public virtual IEnumerable<IEntityDefinition> Children
        {
            // Projects each child entity property to its child definition and materializes the
            // result with ToReadOnlyCollection.
            get { return Properties.ChildEntityProperties.Select(property => property.ChildEntityDefinition).ToReadOnlyCollection(); }
        }

        /// <include file='DocComments.xml' path='//property[@name="BasedOn"]/*'/>
        public virtual IEntityDefinition BasedOn
        {
            get { return _BasedOn; }
            set
            {
                if (object.Equals(_BasedOn, value))
                {
                    return;
                }

                // All six notifications follow because each listed property reads BasedOn. The
                // early return above means that assigning the same parent raises none.
                SetBasedOn(value);

                OnPropertyChanged(ModelDefinitionProperties.InheritanceRoot);
                OnPropertyChanged(ModelDefinitionProperties.IsDerived);
                OnPropertyChanged(ModelDefinitionProperties.IsDifferentFromParent);
                OnPropertyChanged(ModelDefinitionProperties.RootDescription);
                OnPropertyChanged(ModelDefinitionProperties.IsMerged);
                OnPropertyChanged(ModelDefinitionProperties.BasedOn);
            }
        }

        /// <include file='DocComments.xml' path='//method[@name="SetBasedOn"]/*'/>
        public virtual void SetBasedOn(IEntityDefinition value)
        {
            // Writes without notifications; the BasedOn setter is the path that tells listeners
            // about the change.
            Renravel.Common.Utility.Guard.State(IsImmutable, () => "Cannot modify an immutable entity: " + this);
            _BasedOn = value;
        }

        /// <include file='DocComments.xml' path='//property[@name="InheritanceRoot"]/*'/>
        public virtual IEntityDefinition InheritanceRoot
        {
            // Recurses up to the first entity without a parent. If C is based on B and B on A,
            // then C, B and A all return A. The chain must end in an entity whose BasedOn is null.
            get { return BasedOn == null ? this : BasedOn.InheritanceRoot; }
        }

        /// <include file='DocComments.xml' path='//property[@name="IsDerived"]/*'/>
        public virtual bool IsDerived
        {
            get { return BasedOn != null; }
        }

        /// <include file='DocComments.xml' path='//property[@name="IsDifferentFromParent"]/*'/>
        public virtual bool IsDifferentFromParent
        {
            // A non-derived entity always counts as different. A derived one differs when its name
            // differs from the parent's, or when any entity or process property is a local
            // implementation. For example, the same name with no local properties gives false.
            get { return IsDerived ? (Name != BasedOn.Name || Properties.Union(ProcessProperties).Any(property => property.IsLocalImplementation)) : true; }
        }

        /// <include file='DocComments.xml' path='//property[@name="RootDescription"]/*'/>
        public virtual String RootDescription
        {
            // Climbs while the parent has the same name. For example, if C named X is based on B
            // named X, and B is based on A named Y, then C defers to B, which returns its own
            // Description because the names differ.
            get { return IsDerived && BasedOn.Name == Name ? BasedOn.RootDescription : Description; }
        }

        /// <include file='DocComments.xml' path='//property[@name="Properties"]/*'/>
        public virtual EntityDefinitionPropertyCollection Properties
        {
            get { return _Properties; }
        }

        /// <include file='DocComments.xml' path='//property[@name="EnumerationEntries"]/*'/>
        public virtual Enumeration.EnumerationEntryCollection EnumerationEntries
        {
            // Entities never hold enumeration entries, so this returns null and
            // HasEnumerationEntries returns false to match.
            get { return null; }
            // An entity that is no enumeration holds no entries.
            set { }
        }

        /// <include file='DocComments.xml' path='//property[@name="HasEnumerationEntries"]/*'/>
        public virtual bool HasEnumerationEntries
        {
            get { return false; }
        }

        /// <include file='DocComments.xml' path='//property[@name="IsTestModel"]/*'/>
        public override bool IsTestModel
        {
            // True when the namespace name contains UnitTest.TestCase anywhere, so deeper
            // namespaces below such a name count too.
            get { return Namespace.Name.Contains("UnitTest.TestCase"); }
        }

        /// <include file='DocComments.xml' path='//property[@name="ModelType"]/*'/>
        public override ModelType ModelType
        {
            get { return ModelType.Entity; }
        }

        /// <include file='DocComments.xml' path='//property[@name="IsImmutable"]/*'/>
        public override bool IsImmutable
        {
            get { return base.IsImmutable; }
        }

        /// <include file='DocComments.xml' path='//property[@name="ProcessProperties"]/*'/>
        public ProcessPropertyCollection ProcessProperties
        {
            get { return _processProperties; }
        }

        /// <include file='DocComments.xml' path='//property[@name="TargetChangeSetId"]/*'/>
        public Identifier TargetChangeSetId
        {
            get { return _targetChangeSetId; }
            set
            {
                // Compared with ==, and an equal value raises no notification. Unlike BasedOn, no
                // immutability guard applies here.
                if (_targetChangeSetId == value)
                {
                    return;
                }

                _targetChangeSetId = value;
                OnPropertyChanged(EntityDefinitionProperties.TargetChangeSetId);
            }
        }

        /// <include file='DocComments.xml' path='//property[@name="DataEntries"]/*'/>
        public DataEntryCollection DataEntries
        {
            get { return _dataEntries; }
        }

        /// <include file='DocComments.xml' path='//property[@name="PropertyNamespace"]/*'/>
        public NamespaceInfo PropertyNamespace
        {
            // Builds a new namespace info from Id on every read, so two reads return distinct
            // objects.
            get { return new DynamicModelQualifiedNamespaceInfo(Id); }
        }

        #region IInheritanceModel implementation

        IModelDefinition IInheritanceModel.BaseModel
        {
            // The inheritance interface sees the same parent as BasedOn.
            get { return BasedOn; }
        }


        #endregion

        #endregion

        /// <summary>
        /// Returns the IEntityDefinitionXmlSerializer and create it if it does not exist
        /// </summary>
        private IEntityDefinitionXmlSerializer XmlSerializer
        {
            get
            {
                // Created through ServiceFactory.Current on first use and then cached in the field
                // for later calls on this entity.
                return _xmlSerializer ?? (_xmlSerializer = ServiceFactory.Current.Create<IEntityDefinitionXmlSerializer>());
            }
        }

        /// <summary>
        /// Initializes a new entity with a new id.
        /// </summary>
        public EntityDefinition(string name, LibraryDco libraryDco)
            : this(name, GuidIdentifier.NewGuid, libraryDco)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityDefinition"/> class.
        /// </summary>
        public EntityDefinition(Identifier identifier, LibraryDco libraryDco)
            : this(null, identifier, libraryDco)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityDefinition"/> class.
        /// </summary>
        public EntityDefinition(string name, Identifier identifier, LibraryDco libraryDco)
            : this(name, identifier, libraryDco, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityDefinition"/> class.
        /// </summary>
        public EntityDefinition(string name, Identifier identifier, LibraryDco libraryDco, NamespaceInfo entityNamespace)
            : base(name, identifier, libraryDco, entityNamespace)
        {
            // Each collection is created with this entity as owner. The chained constructors
            // default to a new Guid id, a null name or a null namespace.
            _Properties = new EntityDefinitionPropertyCollection(this);
            _processProperties = new ProcessPropertyCollection(this);
            _Events = new EventCollection(this);
            _dataEntries = new DataEntryCollection(this);
        }

        /// <include file='DocComments.xml' path='//method[@name="Refresh"]/*'/>
        public virtual void Refresh()
        {
            try
            {
                // If RefreshProperties fails, the failure is logged there and logged again here
                // with this entity's context before being rethrown.
                RefreshProperties();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "refreshing entity [{0}]", this);
                throw;
            }
        }

        /// <include file='DocComments.xml' path='//method[@name="RefreshProperties"]/*'/>
        public virtual void RefreshProperties()
        {
            try
            {
                // Managed properties are first refreshed against BasedOn, and only then are the
                // process properties reset.
                EntityDefinitionPropertyHelper.RefreshManagedProperties(this, BasedOn, null);
                EntityDefinitionPropertyHelper.ResetProcessProperties(this);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "refreshing properties for entity [{0}] from entity [{1}]", this, BasedOn);
                throw;
            }
        }

        /// <include file='DocComments.xml' path='//method[@name="RefreshProperty"]/*'/>
        public virtual void RefreshProperty(Identifier propertyId)
        {
            try
            {
                // Refreshes one managed property by id against BasedOn; unlike RefreshProperties,
                // this leaves process properties untouched.
                EntityDefinitionPropertyHelper.RefreshManagedProperty(this, propertyId, BasedOn, null);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "refreshing property [{0}] on  entity [{1}]", propertyId, this);
                throw;
            }
        }

        /// <include file='DocComments.xml' path='//method[@name="RetrieveAssociatedEvent"]/*'/>
        public EventDefinition RetrieveAssociatedEvent(IViewDefinition viewDefinition)
        {
            try
            {
                // Returns the first event whose input view or result view has the same Id as
                // viewDefinition, or null when no event matches.
                return Events.FirstOrDefault(eventDefinition => IsLinkedToView(eventDefinition.InputView, viewDefinition) || IsLinkedToView(eventDefinition.ResultView, viewDefinition));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "retrieving associated event for view [{0}] on  entity [{1}]", viewDefinition, this);
                throw;
            }
        }

        private bool IsLinkedToView(IViewDefinition eventDefinition, IViewDefinition viewDefinition)
        {
            // A null view on the event never matches. Otherwise the Ids are compared with
            // object.Equals, so viewDefinition must be non-null whenever an event has a view.
            return eventDefinition == null ? false : object.Equals(eventDefinition.Id, viewDefinition.Id);
        }

        /// <include file='DocComments.xml' path='//method[@name="FindDescendants"]/*'/>
        public IEnumerable<IInheritanceModel> FindDescendants(IOperatingContext operatingContext)
        {
            try
            {
                return EntityDefinitionService.Current.FindDescendants(this, operatingContext, true);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "retrieving descendants of Entity[{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Clone the entity
        /// </summary>
        /// <returns>New clone of the entity</returns>
        public override object Clone()
        {
            try
            {
                // Round-trips this entity through XML. The deserializer gets this entity's library
                // and a dictionary of every global-context definition keyed by Id, and
                // ToDictionary throws if two definitions share an Id.
                var resultEntity = XmlSerializer.Deserialize(XmlSerializer.Serialize(this), LibraryDefinition.LibraryDco, EntityDefinitionService.Current.RetrieveDefinitions(GlobalContext.Current).ToDictionary(definition => definition.Id));
                ((EntityDefinition)resultEntity).SetImmutability(false);
                resultEntity.IsClone = true;
                return resultEntity;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "creating clone of entity [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Creates an <see cref="TypeDefinitionAdapter"/> for objects of this model.
        /// </summary>
        /// <param name="operatingContext">The OperatingContext.</param>
        /// <returns>A new instance of an <see cref="EntityTypeDefinitionAdapter"/>.</returns>
        public override TypeDefinitionAdapter CreateTypeDefinitionAdapter(IOperatingContext operatingContext)
        {
            try
            {
                // The adapter receives only the Id and the context, not this instance.
                return new EntityTypeDefinitionAdapter(Id, operatingContext);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "creating type definition adapter for [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override String ToString()
        {
            return String.Format("ModelType: {0}, Name: {1}, Namespace: {2}", ModelType, Name, Namespace);
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="System.Object"/> to compare with this instance.</param>
        /// <returns></returns>
        public override bool Equals(object other)
        {
            // Null is unequal and the same reference is equal. Any other IEntityDefinition goes to
            // the Equals call taking that type, and objects of other types are unequal.
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            var entity = other as IEntityDefinition;
            return entity != null && Equals(entity);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Hashes only the Id, so instances with equal Ids share a hash code.
            return Id.GetHashCode();
        }

        /// <include file='DocComments.xml' path='//method[@name="PerformModelSpecificUpdateFrom"]/*'/>
        protected override void PerformModelSpecificUpdateFrom(IEntityDefinition sourceModelDefinition, IOperatingContext operatingContext)
        {
            // The old parent must be compared before it is overwritten, because process properties
            // are reset only when the parent actually changes.
            if (!object.Equals(_BasedOn, sourceModelDefinition.BasedOn))
            {
                ProcessProperties.ResetProcessProperties();
            }
            // The field is written directly, so neither the immutability guard nor the BasedOn
            // notifications run.
            _BasedOn = sourceModelDefinition.BasedOn;

            // Managed properties, events and data entries are each cleared, then refilled with
            // CopyTo copies bound to this entity as the new owner.
            Properties.RemoveManagedProperties();
            foreach (EntityDefinitionProperty property in sourceModelDefinition.Properties.ManagedProperties)
            {
                Properties.AddManagedProperty(property.CopyTo(this));
            }

            Events.RemoveAllEvents();
            foreach (EventDefinition eventDefinition in sourceModelDefinition.Events)
            {
                Events.Add(eventDefinition.CopyTo(this));
            }

            DataEntries.RemoveAll();
            foreach (DataEntry entry in sourceModelDefinition.DataEntries)
            {
                DataEntries.Add(entry.CopyTo(this));
            }

            // Set through the property, so a changed value raises its notification.
            TargetChangeSetId = sourceModelDefinition.TargetChangeSetId;
        }

        /// <summary>
        /// Gives the property collection the immutability of this entity.
        /// </summary>
        private bool ApplyImmutability(EntityDefinitionPropertyCollection collection)
        {
            // Copies the base immutability flag onto the collection and returns that same flag.
            return collection.IsImmutable = base.IsImmutable;
        }

        /// <summary>
        /// Gives the data entry collection the immutability of this entity.
        /// </summary>
        private bool ApplyImmutability(DataEntryCollection collection)
        {
            return collection.IsImmutable = base.IsImmutable;
        }
    }
}
