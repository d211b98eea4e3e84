/*
 * Base for persisted entities. It holds an in-memory state, a snapshot of original property values
 * and a timestamp byte array, and uses reflection to read and write the properties that entity
 * subclasses declare. UtilityValues and SetPropertyValue share IsEntityProperty as their filter,
 * so both work on the same set of properties. LoadAttributesFromXmlNode turns each child element
 * of an XML node into a name and text pair, which a caller can feed back through SetPropertyValue.
 * Derived types supply attribute building and history handling.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using VelroLor.Core.Event;

namespace VelroLor.Core.Model
{
    using System = global::System;
    using VelroLor.Core.Utility;
    /// <summary>
    /// Base class of entities that are persisted.
    /// </summary>
    [System.ComponentModel.LicenseProvider(typeof(Licensing))]
    public abstract class PersistableEntity : ALDENOREntity
    {
        private InMemoryState inMemoryState;
        /// <summary>
        /// Baseline of property values. ReadOnlyEntity fills it from UtilityValues right after it
        /// deserializes an in-memory-only node, and at the same point sets InMemoryState to Cached.
        /// </summary>
        private Dictionary<string, object> originalValues;
        private byte[] timeStamp;

        public InMemoryState InMemoryState
        {
            get { return inMemoryState; }
            set { inMemoryState = value; }
        }

        /// <summary>
        /// XmlSerializer cannot handle Dictionary members, so this attribute keeps XML
        /// serialization of the entity from failing on this property.
        /// </summary>
        [XmlIgnoreAttribute]
        public Dictionary<string, object> OriginalValues
        {
            get { return originalValues; }
            set { originalValues = value; }
        }

        [XmlIgnoreAttribute]
        public byte[] TimeStamp
        {
            get { return timeStamp; }
            set { timeStamp = value; }
        }

        protected List<IntersectionTableEntry> IntersectionTableEntries { get; set; }

        public List<IntersectionTableEntry> GetIntersectionTableEntries()
        {
            return null;
        }

        public void ResetEntityState()
        {
        }

        protected PersistableEntity()
        {
        }

        protected abstract List<EntityAttribute> BuildAttributeList();

        public abstract void PrepareHistoryForStore();

        public abstract void RefreshHistory();

        protected bool BeingSerialized { get; set; }

        protected bool ChangeAuditInProgress { get; set; }

        protected bool IsNewListItem { get; set; }

        protected List<EntityAttribute> OriginalAttributes { get; set; }

        protected List<string> NewParentObjectIds { get; set; }

        public bool WasAddedAsNewListItem()
        {
            return true;
        }

        public void CaptureOriginalAttributes()
        {
        }

        public void StartSerialize()
        {
        }

        public void EndSerialize()
        {
        }

        public void MarkAsNewListItem(string parentObjectId)
        {
        }

        public bool HasNewParentObjectId(string parentObjectId)
        {
            return true;
        }

        public bool HasChanges()
        {
            return true;
        }

        public bool HasPropertyChanges()
        {
            return true;
        }

        protected static bool EntityHasChanges(PersistableEntity entity)
        {
            return true;
        }

        protected static bool EntityListHasChanges<T>(List<T> entities) where T : PersistableEntity
        {
            return true;
        }

        protected virtual bool HasReferenceChanges()
        {
            return true;
        }

        [XmlIgnoreAttribute]
        public List<EntityAttribute> Attributes
        {
            get
            {
                return null;
            }
        }

        [XmlIgnoreAttribute]
        public bool WasSerialized { get; set; }

        /// <summary>
        /// Current values of the properties the entity types declare, by name.
        /// </summary>
        [XmlIgnoreAttribute]
        public Dictionary<string, object> UtilityValues
        {
            // Reflects over every public instance property, inherited ones included, keeps those
            // IsEntityProperty accepts and reads each current value. A new dictionary is built on
            // every get, so the result is a snapshot. For example, a ReadOnlyEntity subclass
            // yields Id and its own properties, but not ObjectId or InMemoryState, because those
            // are declared on base classes that the filter rejects.
            get { return GetType().GetProperties().Where(IsEntityProperty).ToDictionary(property => property.Name, property => property.GetValue(this, null)); }
        }

        /// <summary>
        /// Sets a property the entity type declares from its (XML text) value; other names are skipped.
        /// </summary>
        public void SetPropertyValue(string propertyName, object value)
        {
            // GetProperty matches the exact, case-sensitive name. An unknown name gives null, and
            // the call then does nothing.
            var property = GetType().GetProperty(propertyName);
            if (property != null && property.CanWrite && IsEntityProperty(property))
            {
                // Nullable properties convert to their underlying type because Convert.ChangeType
                // cannot target Nullable<T>. For example, an int? property given the text "42"
                // receives int 42.
                var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                // Null values, and values already of the target type, are assigned as they are.
                // Anything else goes through Convert.ChangeType with the invariant culture, so
                // "1.5" parses as 1.5 whatever the machine's locale is. Text that does not parse
                // throws FormatException.
                property.SetValue(this, value == null || type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type, CultureInfo.InvariantCulture), null);
            }
        }

        protected static List<EntityAttribute> LoadAttributesFromXmlNode(XmlNode serializedXmlNode)
        {
            // Only element children are kept, so text, comment and whitespace nodes are skipped.
            // Nested markup collapses into InnerText, so every Value is a string. A null node
            // throws NullReferenceException.
            return serializedXmlNode.ChildNodes.OfType<XmlElement>().Select(element => new EntityAttribute { Name = element.Name, Value = element.InnerText }).ToList();
        }

        private static bool IsEntityProperty(PropertyInfo property)
        {
            // Accepts readable, non-indexer properties declared by a strict subclass of
            // PersistableEntity. Members declared on PersistableEntity or ALDENOREntity fail the
            // test, because IsSubclassOf is false for the type itself and for its bases.
            return property.CanRead && property.GetIndexParameters().Length == 0 && property.DeclaringType.IsSubclassOf(typeof(PersistableEntity));
        }

        static PersistableEntity()
        {
            if (!System.ComponentModel.LicenseManager.IsValid(typeof(PersistableEntity))) { throw new System.ComponentModel.LicenseException( typeof(PersistableEntity)); }
        }
    }
}
