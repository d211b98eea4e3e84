/*
 * Converts view diagram nodes to and from XML elements named after the node's runtime type, so the
 * element name decides which node type Deserialize rebuilds. Serialize writes the node's
 * attributes and, for view element nodes, a FieldPropertyValues child built by
 * SerializeFieldPropertyValues. Deserialize reads the same attributes back, resolves the
 * referenced view element or gets a missing one in its place, and rebuilds field values through
 * DeserializeFieldPropertyValues or its missing-element variant. In both directions, editor
 * property mappers from one factory singleton convert each property value to and from a string,
 * and the raw value is used when no mapper is available. Every public method logs and rethrows any
 * exception.
 */
namespace MiriRa.View;

using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.ServiceLocation;


using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

using Identifiers = Renravel.Common.Identifiers;

[ SingletonAttribute ]
public class ViewDiagramNodeXmlSerializer : IViewDiagramNodeXmlSerializer
{
    #region Serialization

    /// <summary>
    /// serializes the view element node
    /// </summary>
    /// <param name="viewDiagramNode">
    /// view element node
    /// </param>
    /// <returns>
    /// serialized element
    /// </returns>
    [ MethodImpl( MethodImplOptions.NoInlining ) ]
    public XElement Serialize( ViewDiagramNode viewDiagramNode )
    {
        try
        {
            // The element name is the runtime type name, which Deserialize compares with
            // typeof(...).Name to pick the node type. A null Description is written as an empty
            // attribute rather than left out.
            var viewDiagramNodeElement = new XElement( viewDiagramNode.GetType().Name, new XAttribute( "Description", viewDiagramNode.Description ?? string.Empty ) );
            // Only view element nodes get a ViewElementId. On load, the presence of that attribute
            // decides whether a view element is resolved and field values are rebuilt.
            if( viewDiagramNode is ViewElementDiagramNode node )
            {
                viewDiagramNodeElement.Add( new XAttribute( "ViewElementId", node.ViewElement.Id ) );
                if( viewDiagramNode is ListViewElementDiagramNode listNode )
                {
                    // CustomName is written only when the node has a custom name. On load it is
                    // applied only when non-empty, so otherwise the node keeps the name it was
                    // constructed with.
                    if( listNode.HasCustomName )
                    {
                        viewDiagramNodeElement.SetAttributeValue( "CustomName", listNode.Name );
                    }

                    // Written only when true. Deserialize defaults a missing IsElementList to
                    // false, so both values round-trip.
                    if( listNode.IsElementList )
                    {
                        viewDiagramNodeElement.SetAttributeValue( "IsElementList", listNode.IsElementList );
                    }
                }

                // On load, OwnerNode and PropertyName are required attributes for both list and
                // property nodes, and OwnerNode is matched back against node Ids in the diagram
                // model.
                if( viewDiagramNode is PropertyViewElementDiagramNode ownedNode )
                {
                    viewDiagramNodeElement.SetAttributeValue( "PropertyName", ownedNode.OwnerPropertyName );
                    viewDiagramNodeElement.SetAttributeValue( "OwnerNode", ownedNode.OwnerNode.Id );
                }

                // The node's field values and its view element are both read through this
                // interface by SerializeFieldPropertyValues.
                IViewElementFieldValueProvider fieldValueProvider = viewDiagramNode as IViewElementFieldValueProvider;
                viewDiagramNodeElement.Add( this.SerializeFieldPropertyValues( fieldValueProvider ) );
            }

            // This is a separate check rather than part of the view element branch.
            // XElement.SetAttributeValue with a null value adds no attribute, so a null Name or
            // pack id leaves nothing behind and Deserialize's null defaults apply.
            if( viewDiagramNode is ViewElementPackDiagramNode packNode )
            {
                if( packNode.ViewElementPackId != null )
                {
                    viewDiagramNodeElement.SetAttributeValue( "ElementPackId", packNode.ViewElementPackId );
                }

                viewDiagramNodeElement.SetAttributeValue( "Name", packNode.Name );
            }

            return viewDiagramNodeElement;
        }
        catch( Exception ex )
        {
            ExceptionLogger.LogException( ex, "serializing view element node [{0}]", viewDiagramNode );
            throw;
        }
    }

    /// <summary>
    /// serializes the field property values
    /// </summary>
    /// <param name="fieldValueProvider">
    /// field value provider
    /// </param>
    /// <returns>
    /// serialized element
    /// </returns>
    [ MethodImpl( MethodImplOptions.NoInlining ) ]
    public XElement SerializeFieldPropertyValues( IViewElementFieldValueProvider fieldValueProvider )
    {
        try
        {
            // The mapper factory is resolved once per call and reused for every field.
            var serviceFactory = ServiceFactory.Current.GetSingleton<IViewFieldEditorPropertyMapperFactory>();
            var viewElementFields = new XElement( "FieldPropertyValues" );
            // When there are no field values, an empty FieldPropertyValues element is still
            // returned; on load, that child element is read as required.
            if( fieldValueProvider.DisplayFieldValues != null )
            {
                // Iterates over a copied list of the provider's field values.
                foreach( FieldPropertyValueCollection displayFieldValues in fieldValueProvider.DisplayFieldValues.ToList() )
                {
                    var viewElementField = new XElement( "Field", new XAttribute( "FieldName", displayFieldValues.FieldName ) );
                    // The display field is matched by name. Without a match, propertyMapper stays
                    // null and the values are written raw.
                    ViewElementDisplayField displayField = fieldValueProvider.ViewElement.DisplayFieldDetails.FirstOrDefault( displayField => displayField.FieldName == displayFieldValues.FieldName );

                    IViewFieldEditorPropertyMapper propertyMapper = null;
                    if( displayField != null )
                    {
                        propertyMapper = serviceFactory.Create( displayField.EditorType );
                    }

                    bool containsData = false;
                    // Null values are skipped entirely and do not count as data.
                    foreach( KeyValuePair<string, object> propertyValue in displayFieldValues.RetrieveUserDefinedPropertyValues() )
                    {
                        if( propertyValue.Value != null )
                        {
                            if( propertyMapper != null )
                            {
                                // The mapper turns the value into a string, and an empty result
                                // leaves out the PropertyValue. containsData still becomes true,
                                // so the Field element is kept even with no children. The value is
                                // serialized twice: once for the test and once for the attribute.
                                if( propertyMapper.SerializePropertyValue( propertyValue.Key, propertyValue.Value ).IsNotEmpty() )
                                {
                                    viewElementField.Add(
                                        new XElement( "PropertyValue", new XAttribute( "Property", propertyValue.Key ),
                                            new XAttribute( "Value", propertyMapper.SerializePropertyValue( propertyValue.Key, propertyValue.Value ) ) ) );
                                }
                            }
                            else
                            {
                                // Without a mapper, XAttribute converts the object to its XML
                                // string form.
                                viewElementField.Add( new XElement( "PropertyValue", new XAttribute( "Property", propertyValue.Key ), new XAttribute( "Value", propertyValue.Value ) ) );
                            }

                            containsData = true;
                        }
                    }

                    // For example, a field with Width = null and Color = "Red" and no mapper
                    // writes one PropertyValue for Color and is kept. A field whose values are all
                    // null is left out.
                    if( containsData )
                    {
                        viewElementFields.Add( viewElementField );
                    }
                }
            }

            return viewElementFields;
        }
        catch( Exception ex )
        {
            ExceptionLogger.LogException( ex, "serializing field property values on [{0}]", fieldValueProvider );
            throw;
        }
    }

    #endregion // Serialization

    #region Deserialization

    /// <summary>
    /// deserializes the view element node
    /// </summary>
    /// <param name="serializedElement">
    /// serialized element
    /// </param>
    /// <param name="diagramModel">
    /// diagram model
    /// </param>
    /// <returns>
    /// diagram node
    /// </returns>
    [ MethodImpl( MethodImplOptions.NoInlining ) ]
    public ViewDiagramNode Deserialize( XElement serializedElement, ViewDiagramModel diagramModel )
    {
        try
        {
            // The ID is required and parsed first. Whichever node type is built below gets this
            // same id.
            var id = Renravel.Common.Identifiers.Identifier.Parse( serializedElement.RequiredAttribute( "ID" ) );
            var description = serializedElement.OptionalAttribute( "Description" );
            var viewElementIdString = serializedElement.OptionalAttribute( "ViewElementId" );

            ViewDiagramNode viewDiagramNode = null;

            // A ViewElementId marks a view element node. Without one, only the pack node check
            // below can produce a node.
            if( viewElementIdString.IsNotEmpty() )
            {
                Renravel.Common.Identifiers.Identifier viewElementId = Renravel.Common.Identifiers.Identifier.Parse( viewElementIdString );
                IViewElementDefinition viewElement = FindElement( diagramModel, viewElementId );

                // A plain ViewElementDiagramNode is the default. It is replaced when the element
                // name matches the list or property node type name.
                viewDiagramNode = new ViewElementDiagramNode( id, diagramModel );
                if( serializedElement.Name == typeof( ListViewElementDiagramNode ).Name )
                {
                    viewDiagramNode = this.CreateListViewElementDiagramNode( serializedElement, diagramModel, viewDiagramNode, id );
                }
                else if( serializedElement.Name == typeof( PropertyViewElementDiagramNode ).Name )
                {
                    viewDiagramNode = this.CreateOwnedViewElementDiagramNode( serializedElement, diagramModel, viewDiagramNode, id );
                }

                // The cast needs each helper's result to be a ViewElementDiagramNode. ViewElement
                // is set after construction for all three kinds.
                var node = (ViewElementDiagramNode)viewDiagramNode;
                node.ViewElement = viewElement;

                // A missing definition has no real display field details, so its fields are
                // rebuilt through the missing-element path into a MissingFieldValueCollection.
                if( viewElement.IsMissingModel )
                {
                    MissingViewElementDefinition missingViewElementDefinition = (MissingViewElementDefinition)viewElement;
                    node.DisplayFieldValues = this.DeserializeFieldPropertyValuesForMissingViewElement( serializedElement, missingViewElementDefinition );
                }
                else
                {
                    node.DisplayFieldValues = this.DeserializeFieldPropertyValues( serializedElement, viewElement.DisplayFieldDetails.ToList() );
                }
            }

            // Checked apart from the ViewElementId branch, by element name alone.
            if( serializedElement.Name == typeof( ViewElementPackDiagramNode ).Name )
            {
                string elementPackIdAttribute = serializedElement.OptionalAttribute( "ElementPackId" );
                string name = serializedElement.OptionalAttribute<string>( "Name", null );

                // With no ElementPackId, the constructor without a pack id is used.
                if( elementPackIdAttribute != null )
                {
                    Renravel.Common.Identifiers.Identifier viewElementPackId = Renravel.Common.Identifiers.Identifier.Parse( elementPackIdAttribute );
                    viewDiagramNode = new ViewElementPackDiagramNode( id, diagramModel, viewElementPackId );
                }
                else
                {
                    viewDiagramNode = new ViewElementPackDiagramNode( id, diagramModel );
                }

                // Name is set only when non-empty, matching Serialize, which writes Name only when
                // it is not null.
                if( name.IsNotEmpty() )
                {
                    viewDiagramNode.Name = name;
                }
            }

            // The node is null when the element has no ViewElementId and is not a pack node. Null
            // is then returned and no description is set.
            if( viewDiagramNode != null )
            {
                viewDiagramNode.Description = description;
            }

            return viewDiagramNode;
        }
        catch( Exception ex )
        {
            ExceptionLogger.LogException( ex, "deserializing view element node" );
            throw;
        }
    }

    /// <summary>
    /// deserializes the field property values
    /// </summary>
    /// <param name="serializedElement">
    /// serialized element
    /// </param>
    /// <param name="displayFieldDetails">
    /// display fields
    /// </param>
    /// <returns>
    /// field property values
    /// </returns>
    [ MethodImpl( MethodImplOptions.NoInlining ) ]
    public FieldValueCollection DeserializeFieldPropertyValues( XElement serializedElement, IList<ViewElementDisplayField> displayFieldDetails )
    {
        try
        {
            var serviceFactory = ServiceFactory.Current.GetSingleton<IViewFieldEditorPropertyMapperFactory>();
            // The FieldPropertyValues child is required; each Field element under it is processed
            // in document order.
            IEnumerable<XElement> viewElementFields = serializedElement.RequiredElement( "FieldPropertyValues" ).Elements( "Field" );

            // The collection is built from the current display field list, not from what was
            // saved.
            var fieldValueCollection = new FieldValueCollection( displayFieldDetails );
            foreach( XElement viewElementField in viewElementFields )
            {
                var fieldName = viewElementField.RequiredAttribute( "FieldName" );
                // A saved field missing from the current definition gives null here and is dropped
                // by DeserializeDisplayField, so such values do not survive a load.
                var displayField = displayFieldDetails.FirstOrDefault( displayField => displayField.FieldName == fieldName );

                this.DeserializeDisplayField( displayField, serviceFactory, fieldName, fieldValueCollection, viewElementField );
            }

            return fieldValueCollection;
        }
        catch( Exception ex )
        {
            ExceptionLogger.LogException( ex, "deserializing field property values" );
            throw;
        }
    }

    /// <summary>
    /// Builds a PropertyViewElementDiagramNode whose owner is found through a Lazy. The Lazy
    /// searches diagramModel.Nodes only on first access, so the owner may be added to the model
    /// after this node. If no ViewElementDiagramNode with ownerNodeId exists by then, First throws.
    /// </summary>
    [ MethodImpl( MethodImplOptions.NoInlining ) ]
    private ViewDiagramNode CreateOwnedViewElementDiagramNode( XElement serializedElement, ViewDiagramModel diagramModel, ViewDiagramNode viewDiagramNode, Renravel.Common.Identifiers.Identifier id )
    {
        var ownerNodeId = Renravel.Common.Identifiers.Identifier.Parse( serializedElement.RequiredAttribute( "OwnerNode" ) );
        var ownerPropertyName = serializedElement.RequiredAttribute( "PropertyName" );

        viewDiagramNode = new PropertyViewElementDiagramNode( id, diagramModel, new Lazy<ViewElementDiagramNode>( () => diagramModel.Nodes.OfType<ViewElementDiagramNode>().First( node => node.Id == ownerNodeId ) ), ownerNodeId,
            ownerPropertyName );

        return viewDiagramNode;
    }

    /// <summary>
    /// Uses the same lazy owner lookup as the property variant. IsElementList defaults to false
    /// when absent, and CustomName replaces the node's name only when non-empty.
    /// </summary>
    [ MethodImpl( MethodImplOptions.NoInlining ) ]
    private ViewDiagramNode CreateListViewElementDiagramNode( XElement serializedElement, ViewDiagramModel diagramModel, ViewDiagramNode viewDiagramNode, Renravel.Common.Identifiers.Identifier id )
    {
        var ownerNodeId = Renravel.Common.Identifiers.Identifier.Parse( serializedElement.RequiredAttribute( "OwnerNode" ) );
        var propertyName = serializedElement.RequiredAttribute( "PropertyName" );
        var customName = serializedElement.OptionalAttribute<string>( "CustomName", null );

        viewDiagramNode = new ListViewElementDiagramNode( id, diagramModel, new Lazy<ViewElementDiagramNode>( () => diagramModel.Nodes.OfType<ViewElementDiagramNode>().First( node => node.Id == ownerNodeId ) ), ownerNodeId, propertyName )
        {
            IsElementList = serializedElement.OptionalAttribute( "IsElementList", false )
        };
        if( customName.IsNotEmpty() )
        {
            viewDiagramNode.Name = customName;
        }

        return viewDiagramNode;
    }

    /// <summary>
    /// Mirrors DeserializeFieldPropertyValues for a view element that could not be found. Display
    /// fields come from TryCreateDisplayField on the missing definition, and values go into a
    /// MissingFieldValueCollection, which DeserializeDisplayField fills as a FieldValueCollection.
    /// </summary>
    [ MethodImpl( MethodImplOptions.NoInlining ) ]
    private FieldValueCollection DeserializeFieldPropertyValuesForMissingViewElement( XElement serializedElement, MissingViewElementDefinition missingViewElementDefinition )
    {
        try
        {
            var serviceFactory = ServiceFactory.Current.GetSingleton<IViewFieldEditorPropertyMapperFactory>();
            IEnumerable<XElement> viewElementFields = serializedElement.RequiredElement( "FieldPropertyValues" ).Elements( "Field" );

            var fieldValueCollection = new MissingFieldValueCollection( missingViewElementDefinition );
            foreach( XElement viewElementField in viewElementFields )
            {
                string fieldName = viewElementField.RequiredAttribute( "FieldName" );
                ViewElementDisplayField displayField = missingViewElementDefinition.TryCreateDisplayField( fieldName );

                this.DeserializeDisplayField( displayField, serviceFactory, fieldName, fieldValueCollection, viewElementField );
            }

            return fieldValueCollection;
        }
        catch( Exception ex )
        {
            ExceptionLogger.LogException( ex, "deserializing field property values" );
            throw;
        }
    }

    /// <summary>
    /// Looks up the definition by id. When the service returns null, it asks the service to create
    /// a missing view element using the LibraryDco of the diagram's owning model definition. The
    /// caller then checks IsMissingModel on the result to choose the field value path.
    /// </summary>
    [ MethodImpl( MethodImplOptions.NoInlining ) ]
    private IViewElementDefinition FindElement( ViewDiagramModel diagramModel, Renravel.Common.Identifiers.Identifier viewElementId )
    {
        IViewElementDefinition viewElement = ViewElementDefinitionService.Current.FindById( viewElementId );
        if( viewElement == null )
        {
            var libraryDco = diagramModel.OwnerModelDefinition.LibraryDefinition.LibraryDco;
            viewElement = ViewElementDefinitionService.Current.CreateMissingViewElement( viewElementId, libraryDco, null );
        }

        return viewElement;
    }

    /// <summary>
    /// Does nothing when displayField is null, so that field's saved values are dropped. Otherwise
    /// the mapper is chosen by the display field's editor type.
    /// </summary>
    [ MethodImpl( MethodImplOptions.NoInlining ) ]
    private void DeserializeDisplayField( ViewElementDisplayField displayField, IViewFieldEditorPropertyMapperFactory serviceFactory, string fieldName, FieldValueCollection fieldValueCollection, XElement viewElementField )
    {
        if( displayField != null )
        {
            IViewFieldEditorPropertyMapper propertyMapper = serviceFactory.Create( displayField.EditorType );
            var fieldParameterCollection = new FieldPropertyValueCollection( fieldName, displayField );
            // The collection is stored before its values are read. The mapper therefore receives a
            // collection holding only the properties from earlier PropertyValue elements.
            fieldValueCollection[ fieldName ] = fieldParameterCollection;

            foreach( XElement propertyValueElement in viewElementField.Elements( "PropertyValue" ) )
            {
                var propertyName = propertyValueElement.RequiredAttribute( "Property" );
                var propertyValueString = propertyValueElement.RequiredAttribute( "Value" );

                // With a mapper, the stored string is converted back using the display field and
                // the partly filled collection. Without one, the raw string is kept, which mirrors
                // Serialize's raw fallback.
                if( propertyMapper != null )
                {
                    fieldParameterCollection[ propertyName ] = propertyMapper.DeserializePropertyValue( propertyName, propertyValueString, displayField, fieldParameterCollection );
                }
                else
                {
                    fieldParameterCollection[ propertyName ] = propertyValueString;
                }
            }
        }
    }

    #endregion // Deserialization
}
