/*
 * Converts a change log, a tree of change sets holding entity, property, attribute, data entry and
 * data value changes, to and from an XML document rooted at ChangeHistory. Writing produces only
 * the compact element names (CS, EC, PC, AC, DEC, DVC), which refer to identifiers through tokens
 * from an EncodableIdentifierCollection; that collection is then stored as a semicolon-separated
 * Ids element. Reading first rebuilds the collection from Ids. It then accepts both the long
 * legacy element names, which hold full identifiers, and the compact names, which hold tokens.
 * Scalar and list values are turned to and from text by looking up the data type's definition in
 * TypeDefinitionService.Current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Data;
using MiriRa.Common;
using MiriRa.TypeDefinition;

namespace MiriRa.Change
{
    /// <summary>
    /// The <see cref="ChangeHistoryXmlSerializer" /> class provides an implementation of the <see cref="ModelDefinitionXmlSerializer" /> which serializes a <see cref="ChangeLog" /> to and from XML format.
    /// </summary>
    [UsedImplicitly]
    public class ChangeHistoryXmlSerializer : ModelDefinitionXmlSerializer, IChangeHistoryXmlSerializer
    {
        #region IChangeHistoryXmlSerializer Members

        /// <summary>
        /// Builds the change log from the root ChangeHistory element. It reads Id and Type first
        /// and falls back to the older ChangeHistoryId and ChangeHistoryType attribute names when
        /// the short ones are absent. The identifier collection must be decoded before any change
        /// set, because compact elements carry only tokens that are resolved through it. Any
        /// failure is logged with the history type and rethrown unchanged.
        /// </summary>
        public IChangeLog Deserialize(XDocument serializedChangeHistory, LibraryDco libraryDco)
        {
            try
            {
                XElement changeHistoryElement = serializedChangeHistory.RequiredElement("ChangeHistory");
                var changeHistoryId = changeHistoryElement.OptionalAttribute("Id", changeHistoryElement.OptionalAttribute("ChangeHistoryId"));
                var changeHistoryType = changeHistoryElement.OptionalAttribute("Type", changeHistoryElement.OptionalAttribute("ChangeHistoryType"));
                ChangeLogType type;

                // Matching is exact and case-sensitive: "Project" and "Local" select their values,
                // and any other text gives ChangeLogType.None. A missing attribute also gives
                // None, because a null string in a switch falls to default. Serialize writes
                // ChangeLogType.ToString(), so the names it writes come back through this switch.
                switch (changeHistoryType)
                {
                    case "Project":
                        type = ChangeLogType.Project;
                        break;
                    case "Local":
                        type = ChangeLogType.Local;
                        break;
                    default:
                        type = ChangeLogType.None;
                        break;
                }

                // The root id is written as the identifier's own text rather than as a token, so
                // it is parsed directly here and not looked up in the collection.
                var changeLog = new ChangeLog(Identifier.Parse(changeHistoryId), type, libraryDco);
                var identifierCollection = DeserializeIdentifierCollection(changeHistoryElement);
                DeserializeModelChanges(changeHistoryElement, changeLog, identifierCollection);

                return changeLog;
            }
            catch (Exception e)
            {
                // The type is read again through ExceptionLogger.Try because the failure may have
                // come from reading the document itself. Only the ChangeHistoryType attribute name
                // is looked at here.
                string changeHistoryType = ExceptionLogger.Try(() => serializedChangeHistory.Element("ChangeHistory")
                                                                                             .Attribute("ChangeHistoryType")
                                                                                             .Value);

                ExceptionLogger.LogException(e, string.Format("deserializing change history of type [{0}]", changeHistoryType));
                // A bare throw keeps the original exception and its stack trace for the caller
                // after logging.
                throw;
            }
        }

        /// <summary>
        /// Returns a new XDocument whose single root is the ChangeHistory element. Errors raised
        /// while building that element arrive here already wrapped in a SerializationException by
        /// CreateChangeHistoryXmlElement; they are logged and rethrown.
        /// </summary>
        public XDocument Serialize(IChangeLog changeLog)
        {
            try
            {
                Guard.NullArgument(changeLog, "changeLog");

                XElement changeHistoryElement = CreateChangeHistoryXmlElement(changeLog);

                return new XDocument(changeHistoryElement);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, string.Format("serializing change history [{0}]", changeLog.ChangeLogType));
                throw;
            }
        }

        #endregion

        #region DeserializeModelChanges Methods

        /// <summary>
        /// Maps change type text back to its value; the serializer writes the ChangeType enum name.
        /// Matching is exact: "Add" gives ChangeType.Add, while "add", an unknown word or a null
        /// from a missing optional attribute all give ChangeType.None. The serializer omits a
        /// change set's CT when it is None, and this default restores that value.
        /// </summary>
        private static ChangeType DeserializeChangeType(string changeType)
        {
            switch (changeType)
            {
                case "Add":
                    return ChangeType.Add;
                case "Update":
                    return ChangeType.Update;
                case "Delete":
                    return ChangeType.Delete;
                case "Undo":
                    return ChangeType.Undo;
                default:
                    return ChangeType.None;
            }
        }

        /// <summary>
        /// Rebuilds the token table that compact elements refer to. The optional Ids element holds
        /// encoded identifiers separated by semicolons. Each piece is decoded and packed in the
        /// order it appears. A missing or empty Ids element yields an empty collection, which is
        /// enough for documents using only the legacy element names, since those carry full
        /// identifiers.
        /// </summary>
        private EncodableIdentifierCollection DeserializeIdentifierCollection(XElement changeHistoryElement)
        {
            var identifierCollection = new EncodableIdentifierCollection();

            string identifierString = changeHistoryElement.OptionalElement<string>("Ids");

            if (identifierString.IsNotEmpty())
            {
                var identifiers = identifierString.Split(new [] { ';' });

                foreach (var identifier in identifiers)
                {
                    identifierCollection.PackIdentifier(EncodableIdentifierCollection.Decode(identifier));
                }
            }

            return identifierCollection;
        }

        /// <summary>
        /// Maps an attribute change name to its kind. In the compact format the name is a token
        /// whose resolved identifier value is one of these words, so a token resolving to IsList
        /// gives AttributeChangeIdType.IsList. Unrecognised text gives None, which makes
        /// DeserializeAttributeChange return null for both the From and To values.
        /// </summary>
        private static AttributeChangeIdType DeserializeAttributeChangeIdType(string changeIdType)
        {
            switch (changeIdType)
            {
                case "Name":
                    return AttributeChangeIdType.Name;
                case "DataType":
                    return AttributeChangeIdType.DataType;
                case "IsList":
                    return AttributeChangeIdType.IsList;
                case "IsOptional":
                    return AttributeChangeIdType.IsOptional;
                case "IsRelationship":
                    return AttributeChangeIdType.IsRelationship;
                default:
                    return AttributeChangeIdType.None;
            }
        }

        /// <summary>
        /// Exact-match mapping of data entry type text; the serializer writes the DataEntryType
        /// enum name here. The result matters later, because Event entries read their To values
        /// differently from the other types.
        /// </summary>
        private static DataEntryType DeserializeDataEntryType(string dataEntryType)
        {
            switch (dataEntryType)
            {
                case "DataEntry":
                    return DataEntryType.DataEntry;
                case "Enumeration":
                    return DataEntryType.Enumeration;
                case "Event":
                    return DataEntryType.Event;
                default:
                    return DataEntryType.None;
            }
        }

        /// <summary>
        /// Walks the change sets in two passes under the same root. The first pass reads the legacy
        /// long-named elements (ChangeSet, EntityChange, PropertyChange, AttributeChange), whose
        /// ids are parsed from their text. The second reads the compact ones (CS, EC, PC, AC),
        /// whose ids are tokens looked up in identifierCollection. Both passes build the same
        /// object tree, and change sets are added to the log in document order within each pass,
        /// legacy sets before compact ones.
        /// </summary>
        private void DeserializeModelChanges(XElement changeSetsElement, IChangeLog changeLog, EncodableIdentifierCollection identifierCollection)
        {
            Guard.State(changeSetsElement.Name.LocalName != "ChangeHistory", "changeHistoryElement must be a change history element.");

            foreach (var changeSetElement in changeSetsElement.Elements("ChangeSet"))
            {
                var changeSetId = changeSetElement.RequiredAttribute("ChangeSetId");

                string changeSetPreviousChangeSetId = changeSetElement.OptionalAttribute("PreviousChangeSetId");
                // PreviousChangeSetId is optional; a change set without it, such as the first in a
                // chain, gets a null previous id.
                var changeSetPreviousId = changeSetPreviousChangeSetId != null ? Identifier.Parse(changeSetPreviousChangeSetId) : null;

                // The index is required and is parsed with int.Parse, so non-numeric text throws a
                // FormatException and aborts the whole read through the catch in Deserialize.
                string index = changeSetElement.RequiredAttribute("ChangeSetIndex");
                // A change set's ChangeType is optional, unlike those of entity and property
                // changes, which are read with RequiredAttribute.
                var changeSetChangeType = DeserializeChangeType(changeSetElement.OptionalAttribute("ChangeType"));
                var modelChangeSet = new ModelChangeSet(Identifier.Parse(changeSetId), changeSetPreviousId, int.Parse(index), changeSetChangeType);

                foreach (var entityChangeElement in changeSetElement.Elements("EntityChange"))
                {
                    var entityId = entityChangeElement.RequiredAttribute("EntityId");
                    var entityChangeType = DeserializeChangeType(entityChangeElement.RequiredAttribute("ChangeType"));
                    var entityChange = new EntityChange(Identifier.Parse(entityId), entityChangeType);

                    foreach (var propertyChangeElement in entityChangeElement.Elements("PropertyChange"))
                    {
                        var propertyId = propertyChangeElement.RequiredAttribute("PropertyId");
                        var propertyChangeType = DeserializeChangeType(propertyChangeElement.RequiredAttribute("ChangeType"));
                        var propertyChange = new PropertyChange(Identifier.Parse(propertyId), propertyChangeType);

                        foreach (var attributeChangeElement in propertyChangeElement.Elements("AttributeChange"))
                        {
                            // Legacy attribute changes name their kind in plain text, for example
                            // Name="IsOptional".
                            var attributeName = DeserializeAttributeChangeIdType(attributeChangeElement.RequiredAttribute("Name"));
                            var attributeType = DeserializeChangeType(attributeChangeElement.OptionalAttribute("ChangeType"));

                            // From and To are optional child elements. A missing one stays null,
                            // and the text of a present one is converted according to the
                            // attribute kind; for example, IsList with the text true becomes the
                            // boolean true.
                            var from = DeserializeAttributeChange(attributeName, attributeChangeElement.OptionalElement<string>("From"));
                            var to = DeserializeAttributeChange(attributeName, attributeChangeElement.OptionalElement<string>("To"));

                            var attributeChange = new AttributeChange(attributeName, attributeType) { FromValue = from, ToValue = to };
                            propertyChange.AddAttributeChange(attributeChange);
                        }

                        entityChange.AddPropertyChange(propertyChange);
                    }

                    // Data entry changes hang off the entity change element in both formats, so
                    // both passes share DeserializeDataEntryChanges.
                    DeserializeDataEntryChanges(entityChangeElement, entityChange, identifierCollection);
                    modelChangeSet.AddEntityChange(entityChange);
                }

                changeLog.AddChangeSet(modelChangeSet);
            }

            // The new format
            foreach (var changeSetElement in changeSetsElement.Elements("CS"))
            {
                var changeSetId = changeSetElement.RequiredAttribute("Id");

                string changeSetPreviousChangeSetId = changeSetElement.OptionalAttribute("PCSId");
                // In the compact format the previous set id, like every other id, is a token and
                // is resolved through the collection rather than parsed.
                var changeSetPreviousId = changeSetPreviousChangeSetId != null ? identifierCollection[changeSetPreviousChangeSetId] : null;

                var index = changeSetElement.RequiredAttribute("Index");
                var changeSetChangeType = DeserializeChangeType(changeSetElement.OptionalAttribute("CT"));
                var modelChangeSet = new ModelChangeSet(identifierCollection[changeSetId], changeSetPreviousId, int.Parse(index), changeSetChangeType);

                foreach (var entityChangeElement in changeSetElement.Elements("EC"))
                {
                    var entityId = entityChangeElement.RequiredAttribute("Id");
                    var entityChangeType = DeserializeChangeType(entityChangeElement.RequiredAttribute("CT"));
                    var entityChange = new EntityChange(identifierCollection[entityId], entityChangeType);

                    foreach (var propertyChangeElement in entityChangeElement.Elements("PC"))
                    {
                        var propertyId = propertyChangeElement.RequiredAttribute("Id");
                        var propertyChangeType = DeserializeChangeType(propertyChangeElement.RequiredAttribute("CT"));
                        var propertyChange = new PropertyChange(identifierCollection[propertyId], propertyChangeType);

                        foreach (var attributeChangeElement in propertyChangeElement.Elements("AC"))
                        {
                            // The compact AC element stores the attribute kind as a token. The
                            // resolved identifier's Value supplies the text, such as DataType,
                            // that the kind mapping expects.
                            var attributeName = DeserializeAttributeChangeIdType(identifierCollection[attributeChangeElement.RequiredAttribute("Name")].Value);
                            var attributeType = DeserializeChangeType(attributeChangeElement.OptionalAttribute("CT"));

                            var from = DeserializeAttributeChange(attributeName, attributeChangeElement.OptionalElement<string>("From"));
                            var to = DeserializeAttributeChange(attributeName, attributeChangeElement.OptionalElement<string>("To"));

                            var attributeChange = new AttributeChange(attributeName, attributeType) { FromValue = from, ToValue = to };
                            propertyChange.AddAttributeChange(attributeChange);
                        }

                        entityChange.AddPropertyChange(propertyChange);
                    }

                    DeserializeDataEntryChanges(entityChangeElement, entityChange, identifierCollection);
                    modelChangeSet.AddEntityChange(entityChange);
                }

                changeLog.AddChangeSet(modelChangeSet);
            }
        }

        /// <summary>
        /// Reads the data entry changes of an entity change element: first those in legacy form,
        /// then the compact DEC elements with their DVC children. Each data value change gets its
        /// optional From and To sides. For non-event entries, each side carries a required DTId
        /// token, an optional currency and a value converted by data type.
        /// </summary>
        private void DeserializeDataEntryChanges(XElement entityChangeElement, EntityChange entityChange, EncodableIdentifierCollection identifierCollection)
        {
            DeserializeLegacyDataEntryChanges(entityChangeElement, entityChange, identifierCollection);

            // The new format
            foreach (var dataEntryChangeElement in entityChangeElement.Elements("DEC"))
            {
                var dataEntryId = dataEntryChangeElement.RequiredAttribute("Id");
                var dataEntryChangeType = DeserializeChangeType(dataEntryChangeElement.RequiredAttribute("CT"));
                var dataEntryType = DeserializeDataEntryType(dataEntryChangeElement.RequiredAttribute("Type"));
                var dataEntryChange = new DataEntryChange(identifierCollection[dataEntryId], dataEntryChangeType, dataEntryType);

                // OVId and OEPId are optional tokens; when they are absent, the originating ids
                // are left unset.
                var originatingViewId = dataEntryChangeElement.OptionalAttribute("OVId");
                
                if (originatingViewId != null)
                {
                    dataEntryChange.OriginatingViewId = identifierCollection[originatingViewId];
                }

                var originatingElementPackId = dataEntryChangeElement.OptionalAttribute("OEPId");
                
                if (originatingElementPackId != null)
                {
                    dataEntryChange.OriginatingElementPackId = identifierCollection[originatingElementPackId];
                }

                foreach (var dataValueChangeElement in dataEntryChangeElement.Elements("DVC"))
                {
                    var propertyId = dataValueChangeElement.RequiredAttribute("PId");
                    var dataValueChangeType = DeserializeChangeType(dataValueChangeElement.OptionalAttribute("CT"));
                    var dataValueChange = new DataValueChange(identifierCollection[propertyId], dataValueChangeType);

                    // From values are converted the same way for every entry type; only the To
                    // side treats Event entries specially.
                    var fromElement = dataValueChangeElement.Element("From");

                    if (fromElement != null)
                    {
                        dataValueChange.FromDataTypeId = identifierCollection[fromElement.RequiredAttribute("DTId")];
                        dataValueChange.FromCurrencyId = DeserializeCurrencyId(dataValueChange.FromDataTypeId, fromElement, identifierCollection);
                        dataValueChange.FromValue = DeserializeValue(dataValueChange.FromDataTypeId, fromElement);
                    }

                    var toElement = dataValueChangeElement.Element("To");

                    if (toElement != null)
                    {
                        // Event entries leave an empty or missing To value unset, including its
                        // data type id, and do not use DeserializeValue. The ExecutionPriority
                        // property is read as an int, and every other property keeps its raw text.
                        // For example, a To of 5 on ExecutionPriority gives the int 5, while the
                        // same text on another property stays the string "5".
                        if (dataEntryType == DataEntryType.Event)
                        {
                            if (!toElement.IsEmpty && toElement.Value.IsNotEmpty())
                            {
                                dataValueChange.ToDataTypeId = identifierCollection[toElement.RequiredAttribute("DTId")];

                                // The property id here is a token, so its resolved identifier's
                                // Value is what gets compared with the property name.
                                if (identifierCollection[propertyId].Value == "ExecutionPriority")
                                {
                                    dataValueChange.ToValue = int.Parse(toElement.Value);
                                }
                                else
                                {
                                    dataValueChange.ToValue = toElement.Value;
                                }
                            }
                        }
                        else
                        {
                            dataValueChange.ToDataTypeId = identifierCollection[toElement.RequiredAttribute("DTId")];
                            dataValueChange.ToCurrencyId = DeserializeCurrencyId(dataValueChange.ToDataTypeId, toElement, identifierCollection);
                            dataValueChange.ToValue = DeserializeValue(dataValueChange.ToDataTypeId, toElement);
                        }
                    }

                    dataEntryChange.AddDataValueChange(dataValueChange);
                }

                entityChange.AddDataEntryChange(dataEntryChange);
            }
        }

        /// <summary>
        /// Reads data entry changes in the same way as the compact DEC loop, but uses the original
        /// long element and attribute names with ids written in full and parsed by
        /// Identifier.Parse. Currency ids may still arrive as CId tokens, so the identifier
        /// collection is passed through to DeserializeCurrencyId.
        /// </summary>
        private void DeserializeLegacyDataEntryChanges(XElement entityChangeElement, EntityChange entityChange, EncodableIdentifierCollection identifierCollection)
        {
            // The original format
            foreach (var dataEntryChangeElement in entityChangeElement.Elements("DataEntryChange"))
            {
                var dataEntryId = dataEntryChangeElement.RequiredAttribute("DataEntryId");
                var dataEntryChangeType = DeserializeChangeType(dataEntryChangeElement.RequiredAttribute("ChangeType"));
                var dataEntryType = DeserializeDataEntryType(dataEntryChangeElement.RequiredAttribute("DataEntryType"));
                var dataEntryChange = new DataEntryChange(Identifier.Parse(dataEntryId), dataEntryChangeType, dataEntryType);

                var originatingViewId = dataEntryChangeElement.OptionalAttribute("OriginatingViewId");
                
                if (originatingViewId != null)
                {
                    dataEntryChange.OriginatingViewId = Identifier.Parse(originatingViewId);
                }

                var originatingElementPackId = dataEntryChangeElement.OptionalAttribute("OriginatingElementPackId");
                
                if (originatingElementPackId != null)
                {
                    dataEntryChange.OriginatingElementPackId = Identifier.Parse(originatingElementPackId);
                }

                foreach (var dataValueChangeElement in dataEntryChangeElement.Elements("DataValueChange"))
                {
                    var propertyId = dataValueChangeElement.RequiredAttribute("PropertyId");
                    var dataValueChangeType = DeserializeChangeType(dataValueChangeElement.OptionalAttribute("ChangeType"));
                    var dataValueChange = new DataValueChange(Identifier.Parse(propertyId), dataValueChangeType);

                    var fromElement = dataValueChangeElement.Element("From");
                    
                    if (fromElement != null)
                    {
                        dataValueChange.FromDataTypeId = Identifier.Parse(fromElement.RequiredAttribute("DataTypeId"));
                        dataValueChange.FromCurrencyId = DeserializeCurrencyId(dataValueChange.FromDataTypeId, fromElement, identifierCollection);
                        dataValueChange.FromValue = DeserializeValue(dataValueChange.FromDataTypeId, fromElement);
                    }

                    var toElement = dataValueChangeElement.Element("To");
                    
                    if (toElement != null)
                    {
                        if (dataEntryType == DataEntryType.Event)
                        {
                            if (!toElement.IsEmpty && toElement.Value.IsNotEmpty())
                            {
                                dataValueChange.ToDataTypeId = Identifier.Parse(toElement.RequiredAttribute("DataTypeId"));

                                // Legacy property ids are written in full, so the raw attribute
                                // text is compared directly.
                                if (propertyId == "ExecutionPriority")
                                {
                                    dataValueChange.ToValue = int.Parse(toElement.Value);
                                }
                                else
                                {
                                    dataValueChange.ToValue = toElement.Value;
                                }
                            }
                        }
                        else
                        {
                            dataValueChange.ToDataTypeId = Identifier.Parse(toElement.RequiredAttribute("DataTypeId"));
                            dataValueChange.ToCurrencyId = DeserializeCurrencyId(dataValueChange.ToDataTypeId, toElement, identifierCollection);
                            dataValueChange.ToValue = DeserializeValue(dataValueChange.ToDataTypeId, toElement);
                        }
                    }

                    dataEntryChange.AddDataValueChange(dataValueChange);
                }

                entityChange.AddDataEntryChange(dataEntryChange);
            }
        }

        /// <summary>
        /// Turns the text of a From or To element into a value, using the definition found for the
        /// primary part of the data type id. An empty element or empty text returns null without
        /// conversion. A compound data type id containing the List identifier means the element
        /// holds Value children; these are read with the definition's inner type into a
        /// List&lt;object&gt;. Any other id yields a single value.
        /// </summary>
        private object DeserializeValue(Identifier dataTypeId, XElement valueElement)
        {
            object value = null;
            var dataType = TypeDefinitionService.Current.FindById(Identifier.ExtractPrimaryIdentifier(dataTypeId));

            if (!valueElement.IsEmpty && valueElement.Value.IsNotEmpty())
            {
                var compoundIdentifier = dataTypeId as CompoundIdentifier;

                if (compoundIdentifier != null && compoundIdentifier.ContainsIdentifier(Identifier.Parse("List")))
                {
                    // Without a definition, the list items are read with a null type, so each item
                    // becomes an Identifier.
                    if (dataType != null)
                    {
                        dataType = dataType.InnerTypeDefinition;
                    }

                    value = DeserializeValueList(dataType, valueElement);
                }
                else
                {
                    value = DeserializeValueType(dataType, valueElement);
                }
            }

            return value;
        }

        /// <summary>
        /// Converts one text value according to the kind of type definition, mirroring
        /// SetPrimitiveValueOnElement; the first matching branch wins. With no definition, the text
        /// is treated as an identifier. Dates are stored as tick counts of 100-nanosecond units, so
        /// they read back as the exact DateTime written. Currency and decimal use decimal.Parse,
        /// and integer and sequence use int.Parse, all following the current culture. A definition
        /// matching none of the branches returns null.
        /// </summary>
        private object DeserializeValueType(ITypeDefinition typeDefinition, XElement valueElement)
        {
            if (typeDefinition == null)
            {
                return Identifier.Parse(valueElement.Value);
            }

            object value = null;

            if (typeDefinition is DateTypeDefinition)
            {
                value = new DateTime(long.Parse(valueElement.Value));
            }
            else if (typeDefinition is CurrencyTypeDefinition)
            {
                value = decimal.Parse(valueElement.Value);
            }
            else if (typeDefinition is DecimalTypeDefinition)
            {
                value = decimal.Parse(valueElement.Value);
            }
            else if (typeDefinition is IntegerTypeDefinition)
            {
                value = int.Parse(valueElement.Value);
            }
            else if (typeDefinition is SequenceTypeDefinition)
            {
                value = int.Parse(valueElement.Value);
            }
            else if (typeDefinition is TextTypeDefinition)
            {
                value = valueElement.Value;
            }
            else if (typeDefinition.Classification.HasFlag(TypeDefinitionClassification.Entity) || typeDefinition.Classification.HasFlag(TypeDefinitionClassification.Enum))
            {
                value = Identifier.Parse(valueElement.Value);
            }

            return value;
        }

        /// <summary>
        /// Descendants finds Value elements at any depth below the element, not only direct
        /// children. Value elements that IsEmpty reports as having no content are skipped, so the
        /// returned list can be shorter than the number of items written. The List&lt;object&gt;
        /// return type matters, because SetValueOnElement recognises lists only by that exact type.
        /// </summary>
        private object DeserializeValueList(ITypeDefinition typeDefinition, XElement valueElement)
        {
            var valueElements = valueElement.Descendants("Value");
            List<object> values = new List<object>();

            foreach (var item in valueElements)
            {
                if (!item.IsEmpty)
                {
                    values.Add(DeserializeValueType(typeDefinition, item));
                }
            }

            return values;
        }

        /// <summary>
        /// Returns a currency id only when the data type's definition is a currency type; for any
        /// other or unknown type it returns null, even if a currency attribute is present. The
        /// legacy CurrencyId attribute, holding the full id, is checked before the compact CId
        /// token, so if both appear the legacy one wins.
        /// </summary>
        private Identifier DeserializeCurrencyId(Identifier dataTypeId, XElement valueElement, EncodableIdentifierCollection identifierCollection)
        {
            var dataType = TypeDefinitionService.Current.FindById(Identifier.ExtractPrimaryIdentifier(dataTypeId));
            if (dataType is CurrencyTypeDefinition)
            {
                string currencyId = valueElement.OptionalAttribute("CurrencyId");
                if (currencyId != null)
                {
                    return Identifier.Parse(currencyId);
                }

                currencyId = valueElement.OptionalAttribute("CId");
                if (currencyId != null)
                {
                    return identifierCollection[currencyId];
                }
            }

            return null;
        }

        /// <summary>
        /// Converts an attribute change's From or To text according to the attribute kind, and a
        /// missing value stays null. Name is kept as text, and DataType becomes an Identifier. The
        /// three flags go through bool.Parse, which accepts true or false in any letter case, so
        /// both "True" and the "true" that XElement writes for a boolean work; other text throws
        /// FormatException. None, or any unlisted kind, gives null.
        /// </summary>
        private object DeserializeAttributeChange(AttributeChangeIdType attributeIdType, string value)
        {
            if (value == null)
            {
                return null;
            }

            switch (attributeIdType)
            {
                case AttributeChangeIdType.Name:
                    return value;
                case AttributeChangeIdType.DataType:
                    return Identifier.Parse(value);
                case AttributeChangeIdType.IsOptional:
                case AttributeChangeIdType.IsRelationship:
                case AttributeChangeIdType.IsList:
                    return bool.Parse(value);
                default:
                    return null;
            }
        }

        #endregion

        #region CreateChangeHistoryXmlElement Methods

        /// <summary>
        /// Creates the root element with the log's type name and id, writes the change sets, and
        /// then writes the Ids element. The order matters: the change sets obtain their tokens from
        /// the shared collection, and Ids is then written from that same collection's identifiers.
        /// Any error is wrapped in a SerializationException that keeps the original as its inner
        /// exception.
        /// </summary>
        private System.Xml.Linq.XElement CreateChangeHistoryXmlElement(IChangeLog changeLog)
        {
            try
            {
                var changeHistoryElement = new XElement("ChangeHistory",
                    new XAttribute("Type", changeLog.ChangeLogType.ToString()),
                    new XAttribute("Id", changeLog.Id));
                var identifierCollection = new EncodableIdentifierCollection();

                SerializeModelChangeSets(changeLog, changeHistoryElement, identifierCollection);
                SerializeIdentifierCollection(identifierCollection, changeHistoryElement);

                return changeHistoryElement;
            }
            catch (Exception e)
            {
                throw new System.Runtime.Serialization.SerializationException(string.Format("Error serializing history change [{0}]",  changeLog.ChangeLogType), e);
            }
        }

        /// <summary>
        /// Encodes each identifier in the collection and joins them with semicolons into one Ids
        /// element, the format that DeserializeIdentifierCollection splits again. An empty
        /// collection writes no Ids element, which reading treats as an empty collection.
        /// </summary>
        private void SerializeIdentifierCollection(EncodableIdentifierCollection identifierCollection, System.Xml.Linq.XElement changeHistoryElement)
        {
            if (identifierCollection.IsNotEmpty())
            {
                var identifierCollectionElement = new XElement("Ids",
                    identifierCollection.Identifiers.Select(i => EncodableIdentifierCollection.Encode(i)).JoinString(";"));

                changeHistoryElement.Add(identifierCollectionElement);
            }
        }

        /// <summary>
        /// Writes one CS element per change set, in the log's ordered sequence, each with a token
        /// id and its index. Each CS then gets one EC element per entity change, holding its
        /// property and data entry changes. PCSId is written only when the set has a previous set.
        /// CT is written only when the change type is not None, since a missing CT reads back as
        /// None.
        /// </summary>
        private void SerializeModelChangeSets(IChangeLog changeLog, XElement changeHistoryElement, EncodableIdentifierCollection identifierCollection)
        {
            foreach (var changeSet in changeLog.OrderedChangeSets)
            {
                var changeSetElement = new XElement("CS",
                    new XAttribute("Id", identifierCollection[changeSet.Id]),
                    new XAttribute("Index", changeSet.ChangeSetIndex));

                if (changeSet.PreviousChangeSetId != null)
                {
                    changeSetElement.Add(new XAttribute("PCSId", identifierCollection[changeSet.PreviousChangeSetId]));
                }
                
                if (changeSet.ChangeType != ChangeType.None)
                {
                    changeSetElement.Add(new XAttribute("CT", changeSet.ChangeType));
                }

                foreach (var entityChange in changeSet.EntityChanges)
                {
                    // Entity change elements always carry CT, because the reader requires it on
                    // EC.
                    var entityChangeElement = new XElement("EC",
                        new XAttribute("Id", identifierCollection[entityChange.Id]),
                        new XAttribute("CT", entityChange.ChangeType));

                    SerializePropertyChanges(entityChange, entityChangeElement, identifierCollection);
                    SerializeDataEntryChanges(entityChange, entityChangeElement, identifierCollection);

                    changeSetElement.Add(entityChangeElement);
                }

                changeHistoryElement.Add(changeSetElement);
            }
        }

        /// <summary>
        /// Writes a PC element for each property change and an AC child for each attribute change.
        /// The AC Name attribute is the token for the attribute change's id; the reader resolves it
        /// and uses its Value as the kind name. From and To children are written only for non-null
        /// values, and the reader treats a missing element as null.
        /// </summary>
        private static void SerializePropertyChanges(EntityChange entityChange, XElement entityChangeElement, EncodableIdentifierCollection identifierCollection)
        {
            foreach (var propertyChange in entityChange.PropertyChanges)
            {
                var propertyChangeElement = new XElement("PC",
                    new XAttribute("Id", identifierCollection[propertyChange.Id]),
                    new XAttribute("CT", propertyChange.ChangeType));

                foreach (var attributeChange in propertyChange.AttributeChanges)
                {
                    var attributeChangeElement = new XElement("AC",
                        new XAttribute("Name", identifierCollection[attributeChange.Id]));

                    if (attributeChange.FromValue != null)
                    {
                        attributeChangeElement.Add(new XElement("From", attributeChange.FromValue));
                    }

                    if (attributeChange.ToValue != null)
                    {
                        attributeChangeElement.Add(new XElement("To", attributeChange.ToValue));
                    }

                    propertyChangeElement.Add(attributeChangeElement);
                }

                entityChangeElement.Add(propertyChangeElement);
            }
        }

        /// <summary>
        /// Writes a DEC element for each data entry change with its token id, change type and entry
        /// type, plus OVId and OEPId tokens when the originating ids are set. Each data value
        /// change becomes a DVC. Its From and To children appear only when that side has a value,
        /// currency or data type, and inside them DTId, the value text and the CId token are each
        /// added only when present.
        /// </summary>
        private void SerializeDataEntryChanges(EntityChange entityChange, XElement entityChangeElement, EncodableIdentifierCollection identifierCollection)
        {
            foreach (var dataEntryChange in entityChange.DataEntryChanges)
            {
                var dataEntryChangeElement = new XElement("DEC",
                    new XAttribute("Id", identifierCollection[dataEntryChange.Id]),
                    new XAttribute("CT", dataEntryChange.ChangeType),
                    new XAttribute("Type", dataEntryChange.DataEntryType));

                if (dataEntryChange.OriginatingViewId != null)
                {
                    dataEntryChangeElement.Add(new XAttribute("OVId", identifierCollection[dataEntryChange.OriginatingViewId]));
                }

                if (dataEntryChange.OriginatingElementPackId != null)
                {
                    dataEntryChangeElement.Add(new XAttribute("OEPId", identifierCollection[dataEntryChange.OriginatingElementPackId]));
                }

                foreach (var dataValueChange in dataEntryChange.DataValueChanges)
                {
                    var dataValueChangeElement = new XElement("DVC",
                        new XAttribute("PId", identifierCollection[dataValueChange.Id]));

                    if (dataValueChange.FromValue != null || dataValueChange.FromCurrencyId != null || dataValueChange.FromDataTypeId != null)
                    {
                        var dataValueFromChangeElement = new XElement("From");

                        if (dataValueChange.FromDataTypeId != null)
                        {
                            dataValueFromChangeElement.Add(new XAttribute("DTId", identifierCollection[dataValueChange.FromDataTypeId]));
                        }

                        if (dataValueChange.FromValue != null)
                        {
                            SetValueOnElement(dataValueFromChangeElement, dataValueChange.FromDataTypeId, dataValueChange.FromValue);
                        }

                        if (dataValueChange.FromCurrencyId != null)
                        {
                            dataValueFromChangeElement.Add(new XAttribute("CId", identifierCollection[dataValueChange.FromCurrencyId]));
                        }

                        dataValueChangeElement.Add(dataValueFromChangeElement);
                    }

                    if (dataValueChange.ToValue != null || dataValueChange.ToCurrencyId != null || dataValueChange.ToDataTypeId != null)
                    {
                        var dataValueToChangeElement = new XElement("To");

                        if (dataValueChange.ToDataTypeId != null)
                        {
                            dataValueToChangeElement.Add(new XAttribute("DTId", identifierCollection[dataValueChange.ToDataTypeId]));
                        }

                        if (dataValueChange.ToValue != null)
                        {
                            SetValueOnElement(dataValueToChangeElement, dataValueChange.ToDataTypeId, dataValueChange.ToValue);
                        }

                        if (dataValueChange.ToCurrencyId != null)
                        {
                            dataValueToChangeElement.Add(new XAttribute("CId", identifierCollection[dataValueChange.ToCurrencyId]));
                        }

                        dataValueChangeElement.Add(dataValueToChangeElement);
                    }

                    // The value change type is written on every DVC, even when it is None; the
                    // reader treats it as optional.
                    dataValueChangeElement.Add(new XAttribute("CT", dataValueChange.ChangeType));
                    dataEntryChangeElement.Add(dataValueChangeElement);
                }

                entityChangeElement.Add(dataEntryChangeElement);
            }
        }

        /// <summary>
        /// Writes a value into a From or To element, using the definition found for the primary
        /// part of the data type id. A List&lt;object&gt; value becomes one Value child per item,
        /// each converted with the definition's inner type; this is the shape DeserializeValueList
        /// reads back. Any other value becomes the element's own text, and a null value leaves the
        /// element unchanged.
        /// </summary>
        private XElement SetValueOnElement(XElement valueElement, Identifier dataTypeId, object value)
        {
            var dataType = TypeDefinitionService.Current.FindById(Identifier.ExtractPrimaryIdentifier(dataTypeId));

            if (value != null)
            {
                List<object> values = value as List<object>;
                if (values != null)
                {
                    if (dataType != null)
                    {
                        dataType = dataType.InnerTypeDefinition;
                    }

                    foreach (var currentValue in values)
                    {
                        var itemValueElement = new XElement("Value");
                        SetPrimitiveValueOnElement(itemValueElement, dataType, currentValue);
                        valueElement.Add(itemValueElement);
                    }
                }
                else
                {
                    SetPrimitiveValueOnElement(valueElement, dataType, value);
                }
            }

            return valueElement;
        }

        /// <summary>
        /// Sets the element text for one value, choosing the conversion by the kind of type
        /// definition, with the same cases that DeserializeValueType reads. Dates are written as
        /// their tick count. Decimals, currencies and integers go through Convert with the current
        /// culture, and text, entity and enum values go through Convert.ToString. A definition
        /// matching no case leaves the element without text, which reads back as null.
        /// </summary>
        private XElement SetPrimitiveValueOnElement(XElement valueElement, ITypeDefinition dataType, object value)
        {
            if (value != null)
            {
                if (dataType == null)
                {
                    // With no definition, the value is written as plain text, which
                    // DeserializeValueType parses back as an Identifier.
                    valueElement.Value = Convert.ToString(value);
                }
                else if (dataType is DateTypeDefinition)
                {
                    valueElement.Value = Convert.ToString(Convert.ToDateTime(value).Ticks);
                }
                else if (dataType is DecimalTypeDefinition || dataType is CurrencyTypeDefinition)
                {
                    valueElement.Value = Convert.ToString(Convert.ToDecimal(value));
                }
                else if (dataType is IntegerTypeDefinition)
                {
                    valueElement.Value = Convert.ToString(Convert.ToInt32(value));
                }
                else if (dataType is SequenceTypeDefinition)
                {
                    valueElement.Value = Convert.ToString(Convert.ToInt32(value));
                }
                else if (dataType is TextTypeDefinition)
                {
                    valueElement.Value = Convert.ToString(value);
                }
                else if (dataType.Classification.HasFlag(TypeDefinitionClassification.Entity) || dataType.Classification.HasFlag(TypeDefinitionClassification.Enum))
                {
                    valueElement.Value = Convert.ToString(value);
                }
            }

            return valueElement;
        }

        #endregion
    }
}
