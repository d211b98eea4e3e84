using System;
using System.Collections.Generic;
using System.Xml;

namespace VelroLor.Core.Event
{
    /// <summary>
    /// This class is used to store impacted table and intersection tables
    /// to the eventregistrtion post-execution
    /// </summary>
    public class EventInformation
    {
        /// <summary>
        /// Holds only the name; EntityId appends the id to whatever name is set at that moment, so
        /// set EntityName first.
        /// </summary>
        private string _entityName;
        private string _entityObjectId;
        private string _entityId;
        /// <summary>
        /// Never read or written by any member of this class, and never serialized.
        /// </summary>
        private int _eventRegistrationId = 0;
        private List<ImpactedTable> _impactedTables;
        private List<IntersectionTableEntry> _entries;

        #region Constructors
        /// <summary>
        /// Leaves both lists null; SerializeToXml then writes empty ImpactedTables and
        /// IntersectionTableEntries elements.
        /// </summary>
        public EventInformation()
        {
        }

        /// <summary>
        /// Parses an xml, to create an eventInformation instance
        /// with values defined in the xml
        /// </summary>
        /// <param name="eventInformationXml">Xml to parse</param>
        public EventInformation(string eventInformationXml)
        {
            // load the xml that has been passed in to the object
            XmlDocument doc = new XmlDocument();
            // Throws XmlException on malformed text; a null or empty string also fails here,
            // before any list is built.
            doc.LoadXml(eventInformationXml);

            // parse the impacted tables
            XmlNode impactedtables = doc.SelectSingleNode("/EventInformation/ImpactedTables");

            // SelectSingleNode returns null when the element is absent, so a document without
            // ImpactedTables throws NullReferenceException here.
            if (impactedtables.ChildNodes.Count > 0)
            {
                // Whitespace or comment child nodes are not filtered, so XML loaded with preserved
                // whitespace would add entries with null attributes.
                foreach (XmlNode impactedTable in impactedtables.ChildNodes)
                {
                    // AddImpactedTable creates the list on first use, so a document with no
                    // impacted tables leaves ImpactedTables null.
                    AddImpactedTable(
                        ReadAttribute("TableName", impactedTable),
                        ReadAttribute("EntityName", impactedTable),
                        ReadAttribute("Operation", impactedTable));
                }
            }

            // parse the Intersection Tables
            _entries = new List<IntersectionTableEntry>();

            // The path must match the element name SerializeToXml writes,
            // IntersectionTableEntries, or this returns null and the next line throws.
            XmlNode intersectiontables = doc.SelectSingleNode("/EventInformation/IntersectionTableEntries");

            if (intersectiontables.ChildNodes.Count > 0)
            {
                foreach (XmlNode intersectiontable in intersectiontables.ChildNodes)
                {
                    IntersectionTableEntry newEntry = new IntersectionTableEntry();

                    newEntry.TableName = ReadAttribute("TableName", intersectiontable);
                    newEntry.LeftColumnName = ReadAttribute("LeftColumnName", intersectiontable);
                    // A missing attribute reads as null and Convert.ToInt32(null) gives 0; a
                    // non-numeric or out-of-range value throws instead.
                    newEntry.LeftColumnValue = Convert.ToInt32(ReadAttribute("LeftColumnValue", intersectiontable));
                    newEntry.RightColumnName = ReadAttribute("RightColumnName", intersectiontable);
                    newEntry.RightColumnValue = Convert.ToInt32(ReadAttribute("RightColumnValue", intersectiontable));
                    newEntry.Operation = ReadAttribute("Operation", intersectiontable);

                    _entries.Add(newEntry);
                }
            }
        }
        #endregion Constructors

        #region Properties

        /// <summary>
        /// Name of the Entity affected by the event
        /// </summary>
        public string EntityName
        {
            get { return _entityName; }
            set { _entityName = value; }
        }

        /// <summary>
        /// Id of the Entity affected by the event
        /// </summary>
        public int EntityId
        {
            // An unset id is null and converts to 0, so the getter cannot tell "never set" from
            // zero.
            get { return Convert.ToInt32(_entityId); }
            set
            {
                // Stored as text so it can be concatenated into EntityObjectId below.
                _entityId = value.ToString();

                // if the entity Id is set then we can construct the EntityObjectID string
                _entityObjectId = _entityName + _entityId;
            }
        }

        /// <summary>
        /// Not kept in step with EntityName: renaming after EntityId was set leaves the old prefix
        /// here, and this setter can overwrite it freely.
        /// </summary>
        public string EntityObjectId
        {
            get
            {
                return _entityObjectId;
            }
            set
            {
                _entityObjectId = value;
            }
        }

        /// <summary>
        /// List of tables that were inserted, updated, or deleted during the event 
        /// </summary>
        public List<ImpactedTable> ImpactedTables
        {
            get { return _impactedTables; }
            set { _impactedTables = value; }
        }

        /// <summary>
        /// List of intersection tables that were written to during the event
        /// </summary>
        public List<IntersectionTableEntry> IntersectionTableEntries
        {
            get { return _entries; }
            set { _entries = value; }
        }

        #endregion Properties

        /// <summary>
        /// Takes the values defined for this instance of EventInformation and
        /// returns an xml string containing these values
        /// </summary>
        /// <returns>Xml string representation of this instance</returns>
        public string SerializeToXml()
        {
            // this method constructs an xml representation of the EventInformation properties
            XmlDocument document;
            document = new XmlDocument();
            XmlDeclaration dec = document.CreateXmlDeclaration("1.0", "utf-8", null);

            document.AppendChild(dec);
            document.AppendChild(document.CreateElement("EventInformation"));

            AddElement("ImpactedTables", document);

            // Both null and empty lists produce the same empty container element, so
            // round-tripping cannot restore null versus empty.
            if (_impactedTables != null && _impactedTables.Count > 0)
            {
                foreach (ImpactedTable impactedTable in _impactedTables)
                {
                    // Rows without a table name are dropped from the XML but stay in the in-memory
                    // list.
                    if ((impactedTable.TableName != null)
                        && (impactedTable.TableName != ""))
                    {
                        XmlElement elem = document.CreateElement("ImpactedTable");

                        elem.SetAttribute("TableName", impactedTable.TableName);
                        elem.SetAttribute("EntityName", impactedTable.EntityName);
                        elem.SetAttribute("Operation", impactedTable.Operation);

                        // The path is relative to the document node, so it resolves from the root
                        // element written above.
                        document.SelectSingleNode("EventInformation/ImpactedTables").AppendChild(elem);
                    }
                }
            }

            AddElement("IntersectionTableEntries", document);


            // add the intersection tables
            if (_entries != null && _entries.Count > 0)
            {
                // loop through all the entries in the collection and
                // write the data to XML
                foreach (IntersectionTableEntry entry in _entries)
                {
                    XmlElement elem = document.CreateElement("IntersectionTableEntry");

                    elem.SetAttribute("TableName", entry.TableName);
                    elem.SetAttribute("LeftColumnName", entry.LeftColumnName);
                    // Written with the current culture's ToString; the parser reads back with
                    // Convert.ToInt32 under the same assumption.
                    elem.SetAttribute("LeftColumnValue", entry.LeftColumnValue.ToString());
                    elem.SetAttribute("RightColumnName", entry.RightColumnName);
                    elem.SetAttribute("RightColumnValue", entry.RightColumnValue.ToString());
                    elem.SetAttribute("Operation", entry.Operation);

                    document.SelectSingleNode("EventInformation/IntersectionTableEntries").AppendChild(elem);
                }
            }

            // OuterXml includes the declaration; the "utf-8" label is text only, since the result
            // is a .NET string.
            return document.OuterXml;
        }

        /// <summary>
        /// Adds an element to an Xml document.
        /// Checks first that the element doesn't already exist before adding it
        /// to the document
        /// </summary>
        private void AddElement(string elementName, XmlDocument doc)
        {
            // The "//" search matches the name at any depth under the root, not only as a direct
            // child.
            XmlNode element = doc.SelectSingleNode("EventInformation//" + elementName);

            if (element == null)
            {
                doc.SelectSingleNode("EventInformation").AppendChild(doc.CreateElement(elementName));
            }
        }

        /// <summary>
        /// Pair an ImpactedTable with the eventInformation instance.  This is used to
        /// mark the tables that were impacted during an event execution, along with the type
        /// of operation that occurred
        /// </summary>
        /// <param name="tableName">Name of the table impacted. Should be one of the CONST from SharedDB namespace</param>
        /// <param name="entityName">Name of the entity whose table was impacted</param>
        /// <param name="operation">Operation that occurred on the table, Insert, Update, Delete</param>
        public void AddImpactedTable(string tableName, string entityName, string operation)
        {
            // Lazy creation keeps an instance with no impacted tables at null, matching what the
            // XML constructor produces.
            if (_impactedTables == null)
            {
                _impactedTables = new List<ImpactedTable>();
            }

            ImpactedTable newTable = new ImpactedTable();

            newTable.TableName = tableName;
            newTable.EntityName = entityName;
            newTable.Operation = operation;

            // No duplicate check: the same table and operation can be recorded more than once.
            _impactedTables.Add(newTable);
        }

        /// <summary>
        /// Removes the impacted table row for a specified entity name from the list of
        /// impacted tables
        /// </summary>
        /// <param name="entityName">name of the entity whoes impacted table row you want to
        /// remove</param>
        public void RemoveImpactedTable(string entityName)
        {
            if (_impactedTables == null)
            {
                return;
            }

            // find all the impacted tables save for the one we want to remove
            _impactedTables = _impactedTables.FindAll(
                impactedTable => impactedTable.EntityName != entityName);
        }

        /// <summary>
        /// Reads the values fromt he attribute in an xml node
        /// </summary>
        /// <param name="attributeName">Attribute name you want a value from</param>
        /// <param name="node">Node where that attribute is declared</param>
        /// <returns>Attribute value in the XmlNode</returns>
        private static string ReadAttribute(string attributeName, XmlNode node)
        {
            XmlAttribute att = node.Attributes[attributeName];
            return att != null ? att.Value : null;
        }
    }
}
