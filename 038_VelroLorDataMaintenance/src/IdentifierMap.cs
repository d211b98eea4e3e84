/*
 * Keeps ClientId–ObjectId pairs indexed by both values, so either one can find its entry. The
 * pairs are persisted as an XML file of Entry elements, each with ClientId and ObjectId
 * attributes, under an IdentifierMap root. Load replaces the current contents with what the file
 * holds. Save writes every entry back to the file.
 */
using System.IO;
using VelroLor.Framework.DataStructures;
using VelroLor.Framework.XML;
using System.Xml.Linq;

namespace VelroLor.DataMaintenance
{
    internal class IdentifierMap : MultiKeyedCollection<string, string, IdentifierMapEntry>
    {
        #region Constants
        private const string ROOT_ELEMENT_NAME = "IdentifierMap";
        private const string ENTRY_ELEMENT_NAME = "Entry";
        private const string CLIENT_ID_ATTRIBUTE_NAME = "ClientId";
        private const string OBJECT_ID_ATTRIBUTE_NAME = "ObjectId";
        #endregion

        #region Methods (MultiKeyedCollection<string, string, IdentifierMapEntry> implementation)
        /// <summary>
        /// Key 1 is the ClientId and key 2 the ObjectId, so GetItemByKey1 looks up by ClientId and
        /// GetItemByKey2 by ObjectId.
        /// </summary>
        protected override string GetKey1ForItem(IdentifierMapEntry item) => item.ClientId;

        protected override string GetKey2ForItem(IdentifierMapEntry item) => item.ObjectId;
        #endregion

        #region Constructors
        public IdentifierMap() : base(null, null, 10) { }
        #endregion

        #region Methods (serialization)
        public void Load(string filePath)
        {
            // The map is cleared first, so a missing file leaves it empty instead of keeping
            // earlier entries.
            ClearItems();

            if (!File.Exists(filePath))
            {
                return;
            }

            var document = XDocument.Load(filePath);
            var rootElement = document.RequiredElement(ROOT_ELEMENT_NAME);
            foreach (var entry in rootElement.Elements(ENTRY_ELEMENT_NAME))
            {
                Add(new IdentifierMapEntry(entry.RequiredAttribute(CLIENT_ID_ATTRIBUTE_NAME), entry.RequiredAttribute(OBJECT_ID_ATTRIBUTE_NAME)));
            }
        }

        public void Save(string filePath)
        {
            var rootElement = new XElement(ROOT_ELEMENT_NAME);
            // Entries are written in collection order, and document.Save replaces any existing
            // file at the path.
            foreach (var item in Items)
            {
                rootElement.Add(new XElement(ENTRY_ELEMENT_NAME, new XAttribute(CLIENT_ID_ATTRIBUTE_NAME, item.ClientId), new XAttribute(OBJECT_ID_ATTRIBUTE_NAME, item.ObjectId)));
            }

            var document = new XDocument(rootElement);
            document.Save(filePath);
        }
        #endregion
    }
}
