using System.Collections.Generic;
using VelroLor.Core.Services.Abstract;

namespace VelroLor.Core.Model
{
    using System = global::System;
    using VelroLor.Core.Utility;
    /// <summary>
    /// This is the base class of entities which are readonly in user interfaces.
    /// </summary>
    [System.ComponentModel.LicenseProvider(typeof(Licensing))]
    public abstract class ReadOnlyEntity : PersistableEntity
    {
        /// <summary>
        /// Provides access to the underlying data store Id.
        /// </summary>
        public int Id { get; set; }

        public override int GetPrimaryKeyIdValue()
        {
            return 0;
        }

        /// <summary>
        /// Attribute values are applied first and ObjectId and Id are read last, so those two
        /// always come from their XML elements even if an attribute of the same name was set.
        /// </summary>
        public static T LoadFromXmlNode<T>(System.Xml.XmlNode serializedMammalXmlNode) where T : ReadOnlyEntity
        {
            T retval = CreateInstanceForXmlNode<T>(serializedMammalXmlNode);

            List<EntityAttribute> attributes = LoadAttributesFromXmlNode(
                serializedMammalXmlNode);

            foreach (EntityAttribute attribute in attributes)
            {
                // We skip making "helper objects" to access to provide
                // readonly access.
                if (attribute.Name.EndsWith("Dataset"))
                { }
                else
                {
                    switch (attribute.Name)
                    {
                        // DateTime parsing produces a different age and entrydate on first and second server
                        // trip
                        case "Age":
                        case "EntryDate":
                            break;
                        default:
                            retval.SetPropertyValue(attribute.Name, attribute.Value);
                            break;
                    }
                }
            }

            // Both elements are required. A missing one makes SelectSingleNode return null and
            // throws NullReferenceException, and non-numeric Id text makes Convert.ToInt32 throw
            // FormatException.
            retval.ObjectId = serializedMammalXmlNode.SelectSingleNode("ObjectId").InnerText;
            retval.Id = System.Convert.ToInt32(serializedMammalXmlNode.SelectSingleNode("Id").InnerText);

            return retval;
        }

        public static List<T> LoadListFromXmlNode<T>(System.Xml.XmlNode serializedMammalXmlNode) where T : ReadOnlyEntity
        {
            return null;
        }

        /// <summary>
        /// Creates an instance of type T from the Xml parameter when it is held in memory
        /// only, or else loads the object by its ObjectId.
        /// </summary>
        /// <typeparam name="T">ServiceObject type to load</typeparam>
        /// <param name="xmlNode">XmlNode containing entity provided by Service</param>
        /// <returns>Instance of T</returns>
        private static T CreateInstanceForXmlNode<T>(System.Xml.XmlNode xmlNode) where T : ReadOnlyEntity
        {
            T retval = null;

            bool inMemoryOnly = false;

            // A missing InMemoryOnly element means the entity is loaded by ObjectId. Present text
            // must parse as a boolean ("true" or "false", any case), or FormatException is thrown.
            System.Xml.XmlNode inMemoryOnlyXmlNode = xmlNode.SelectSingleNode("InMemoryOnly");

            if (inMemoryOnlyXmlNode != null)
            {
                inMemoryOnly = System.Convert.ToBoolean(inMemoryOnlyXmlNode.InnerText);
            }

            if (inMemoryOnly == true)
            {
                // The node's OuterXml is deserialised as T, so its root element has to match what
                // XmlSerializer expects for T.
                retval = new System.Xml.Serialization.XmlSerializer(typeof(T)).Deserialize(
                    new System.IO.StringReader(xmlNode.OuterXml)) as T;

                // These are set after deserialisation so the entity is marked cached and its
                // original-value snapshot reflects the deserialised state. That snapshot is needed
                // because OriginalValues is excluded from XML.
                retval.InMemoryState = InMemoryState.Cached;
                retval.WasSerialized = true;
                retval.OriginalValues = retval.UtilityValues;
            }
            else
            {
                // Entities that are not held in memory only are reloaded from the data store using
                // the ObjectId text.
                retval = Db.LoadByObjectId<T>(xmlNode.SelectSingleNode("ObjectId").InnerText);
            }

            return retval;
        }

        protected override List<EntityAttribute> BuildAttributeList()
        {
            return null;
        }
        public override void PrepareHistoryForStore()
        {
        }
        public override void RefreshHistory()
        {
        }

        protected ReadOnlyEntity()
        {
        }

        static ReadOnlyEntity()
        {
            if (!System.ComponentModel.LicenseManager.IsValid(typeof(ReadOnlyEntity))) { throw new System.ComponentModel.LicenseException( typeof(ReadOnlyEntity)); }
        }
    }
}
