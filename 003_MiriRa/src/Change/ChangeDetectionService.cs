/*
 * Computes the difference between a saved and an edited model definition and records it as a tree
 * of change objects. Each model gets one container; under it sit child changes per property,
 * parameter, data entry, diagram node, security definition or service address, and under those sit
 * attribute changes holding FromValue/ToValue pairs. DetectChanges picks Add, Update or Delete
 * from which of the two models is null and routes to a type-specific Detect method by ModelType.
 * Most types then get a RemoveUnnecessary pass that drops pairs whose two sides agree, and any
 * child left with nothing in it. Most helpers first look up an existing child change by id, so
 * passing in a container that already holds changes merges new findings into it. For entities,
 * property changes are detected before data entries, because data value matching reads property
 * renames from them.
 */
namespace MiriRa.Change
{
    using Renravel.Common;
    using Renravel.Common.Attribute;
    using Renravel.Common.Identifiers;
    using Renravel.Common.ServiceLocation;
    using MiriRa.Common;
    using MiriRa.Data;
    using MiriRa.DataTransfer;
    using MiriRa.Entity;
    using MiriRa.ExternalService;
    using MiriRa.Process;
    using MiriRa.QueryService;
    using MiriRa.TypeDefinition;
    using MiriRa.View;
    using MiriRa.WebService;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;


    /// <summary>
    /// Registered as a singleton and reached through Current. It keeps no fields, so each call
    /// works only on the models and change containers passed to it.
    /// </summary>
    [Singleton]
    public class ChangeDetectionService : IChangeDetectionService
    {
        /// <summary>
        /// Resolves the registered IChangeDetectionService from the service factory on every access
        /// rather than caching it here.
        /// </summary>
        public static IChangeDetectionService Current => ServiceFactory.Current.GetSingleton<IChangeDetectionService>();

        /// <summary>
        /// Prunes an entity change in place after detection. Attribute changes whose two sides are
        /// both null or equal are dropped, then a property change left with no items is removed.
        /// Value changes on non-deleted data entries whose value, currency and data type all match
        /// are dropped, and the entry change is removed when nothing remains. Exceptions are logged
        /// with the change id and rethrown unchanged.
        /// </summary>
        public void RemoveUnnecessaryEntityChanges(EntityChange workingEntityChange)
        {
            try
            {
                // Loop through all property changes
                foreach (var propertyChange in workingEntityChange.PropertyChanges)
                {
                    // Loop through all attribute changes and remove those that are
                    // null=null or the from value is the same as the to value
                    foreach (var attribChange in propertyChange.AttributeChanges.ToList())
                    {
                        // A pair with one null side is kept. For example, FromValue false and
                        // ToValue null, as left by a deleted property's IsRelationship, is not
                        // both null and not both non-null, so it stays as a real change.
                        if ((attribChange.FromValue == null && attribChange.ToValue == null) ||
                            (attribChange.FromValue != null && attribChange.ToValue != null && attribChange.FromValue.Equals(attribChange.ToValue)))
                        {
                            propertyChange.RemoveAttributeChange(attribChange);
                        }
                    }

                    // If the property change has no more changes associated with it
                    // then remove it from the working entity changes
                    if (propertyChange.ChangeItems.IsNullOrEmpty())
                    {
                        workingEntityChange.RemovePropertyChange(propertyChange);
                    }
                }

                // Loop through all data entry changes
                foreach (var dataEntryChange in workingEntityChange.DataEntryChanges)
                {
                    // Only update (delete requires nothing as that would remove the
                    // entire data entry change) update the change list
                    if (dataEntryChange.ChangeType != ChangeType.Delete)
                    {
                        // ToList takes a copy so RemoveDataValueChange can mutate the entry's
                        // collection while this loop runs.
                        foreach (var dataValueChange in dataEntryChange.DataValueChanges.ToList())
                        {
                            // object.Equals treats two nulls as equal, so a value change where
                            // every field is unset on both sides is also pruned. A change that
                            // differs only in currency, such as 5 in one currency becoming 5 in
                            // another, is kept.
                            if (object.Equals(dataValueChange.FromValue, dataValueChange.ToValue) &&
                                object.Equals(dataValueChange.FromCurrencyId, dataValueChange.ToCurrencyId) &&
                                object.Equals(dataValueChange.FromDataTypeId, dataValueChange.ToDataTypeId))
                            {
                                dataEntryChange.RemoveDataValueChange(dataValueChange);
                            }
                        }

                        // If the data entry change has no more changes associated with it
                        // then remove it from the working entity changes
                        if (dataEntryChange.ChangeItems.IsNullOrEmpty())
                        {
                            workingEntityChange.RemoveDataEntryChange(dataEntryChange);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The change id is formatted into the log message before the original exception is
                // rethrown with its stack intact.
                ExceptionLogger.LogException(ex, "removing unnecessary changes on entity change [{0}]", workingEntityChange.Id);
                throw;
            }
        }
        /// <summary>
        /// Fills the given EntityChange in a fixed order: the model name, then properties, then the
        /// three data entry kinds (plain entries, enumerations, events). Property detection must
        /// run first, because the data value steps use GetOriginalPropertyId, which reads renames
        /// from the property changes already in the container. Either model may be null. A null
        /// original yields only additions, and a null modified yields only deletions.
        /// </summary>
        public void DetectEntityChanges(MiriRa.Entity.IEntityDefinition originalModel, MiriRa.Entity.IEntityDefinition modifiedModel, EntityChange changes)
        {
            try
            {
                // Detect model name changes
                this.DetectModelChanges(originalModel, modifiedModel, changes);

                // Detect properties changes
                this.DetectPropertyChanges(originalModel, modifiedModel, changes);

                // Detect data entry changes
                this.DetectDataChanges(originalModel, modifiedModel, changes, DataEntryType.DataEntry);

                // Detect enumeration changes
                this.DetectDataChanges(originalModel, modifiedModel, changes, DataEntryType.Enumeration);

                // Detect event changes
                this.DetectDataChanges(originalModel, modifiedModel, changes, DataEntryType.Event);
            }
            catch (Exception ex)
            {
                // ExceptionLogger.Try guards choosing the model for the message, so building the
                // log text cannot replace the real exception. The original model is preferred and
                // the modified one is used when the original is null.
                var entity = ExceptionLogger.Try(() => originalModel ?? modifiedModel);

                ExceptionLogger.LogException(ex, "detecting entity changes for [{0}]", entity);

                throw;
            }
        }
        /// <summary>
        /// Public entry point. It derives the change id, ModelType and ChangeType from the two
        /// models, runs the Detect method for that ModelType, then the matching cleanup pass, and
        /// returns the resulting container. A ModelType not listed in the switch returns null. The
        /// modified model supplies the id and type when present, because it reflects the latest
        /// state.
        /// </summary>
        public ChangeContainer DetectChanges<TModelDefinition>(TModelDefinition originalModel, TModelDefinition modifiedModel)
            where TModelDefinition : IModelDefinition
        {
            try
            {
                ChangeType changeType;
                Renravel.Common.ModelType modelType;
                Identifier modelId;

                // Modified present and original absent gives Add. Both present gives Update. Only
                // the original present gives Delete, with id and ModelType read from the original
                // instead.
                if (modifiedModel != null)
                {
                    modelId = modifiedModel.Id;
                    modelType = modifiedModel.ModelType;

                    if (originalModel == null)
                    {
                        changeType = ChangeType.Add;
                    }
                    else
                    {
                        changeType = ChangeType.Update;
                    }
                }
                else
                {
                    modelId = originalModel.Id;
                    modelType = originalModel.ModelType;
                    changeType = ChangeType.Delete;
                }

                ChangeContainer detectChanges = null;

                // Each case casts both models to the interface for its ModelType, so a model whose
                // ModelType does not match its actual interface would fail the cast here.
                switch (modelType)
                {
                    // The entity cleanup is public and takes EntityChange. The cast is valid
                    // because the private DetectEntityChanges overload constructs an EntityChange.
                    case Renravel.Common.ModelType.Entity:
                        detectChanges = this.DetectEntityChanges((MiriRa.Entity.IEntityDefinition)originalModel, (MiriRa.Entity.IEntityDefinition)modifiedModel, modelId, changeType);
                        // Remove unnecessary data value, data entry changes
                        this.RemoveUnnecessaryEntityChanges((EntityChange)detectChanges);
                        break;
                    case Renravel.Common.ModelType.Process:
                        detectChanges = this.DetectProcessChanges((MiriRa.Process.IProcessDefinition)originalModel, (MiriRa.Process.IProcessDefinition)modifiedModel, modelId, changeType);
                        this.RemoveUnnecessaryProcessChanges((ProcessChange)detectChanges);
                        break;
                    case Renravel.Common.ModelType.SoapServiceProcess:
                        detectChanges = this.DetectSoapServiceChanges((MiriRa.WebService.ISoapServiceProcessDefinition)originalModel, (MiriRa.WebService.ISoapServiceProcessDefinition)modifiedModel, modelId, changeType);
                        this.RemoveUnnecessaryServiceChanges((ServiceProcessChange)detectChanges);
                        break;
                    case Renravel.Common.ModelType.RestServiceProcess:
                        detectChanges = this.DetectRestServiceChanges((MiriRa.WebService.IRestServiceProcessDefinition)originalModel, (MiriRa.WebService.IRestServiceProcessDefinition)modifiedModel, modelId, changeType);
                        this.RemoveUnnecessaryServiceChanges((ServiceProcessChange)detectChanges);
                        break;
                    case Renravel.Common.ModelType.GrpcServiceProcess:
                        detectChanges = this.DetectGrpcServiceChanges((MiriRa.WebService.IGrpcServiceProcessDefinition)originalModel, (MiriRa.WebService.IGrpcServiceProcessDefinition)modifiedModel, modelId, changeType);
                        this.RemoveUnnecessaryServiceChanges((ServiceProcessChange)detectChanges);
                        break;
                    case Renravel.Common.ModelType.ExternalProcess:
                        detectChanges = this.DetectExternalProcessChanges((MiriRa.ExternalService.IExternalProcessDefinition)originalModel, (MiriRa.ExternalService.IExternalProcessDefinition)modifiedModel, modelId, changeType);
                        this.RemoveUnnecessaryExternalProcessChanges((ExternalProcessChange)detectChanges);
                        break;
                    case Renravel.Common.ModelType.DataTransfer:
                        detectChanges = this.DetectDataTransferChanges((MiriRa.DataTransfer.IDataTransferDefinition)originalModel, (MiriRa.DataTransfer.IDataTransferDefinition)modifiedModel, modelId, changeType);
                        this.RemoveUnnecessaryDataTransferChanges((DataTransferChange)detectChanges);
                        break;
                    case Renravel.Common.ModelType.View:
                        detectChanges = this.DetectViewChanges((MiriRa.View.IViewDefinition)originalModel, (MiriRa.View.IViewDefinition)modifiedModel, modelId, changeType);
                        this.RemoveUnnecessaryViewModelAttributeChanges((ViewChange)detectChanges);
                        break;
                    // View element packs and query services get no cleanup pass, so any attribute
                    // pairs their Detect methods recorded are returned as-is.
                    case Renravel.Common.ModelType.ViewElementPack:
                        detectChanges = this.DetectElementPackChanges((MiriRa.View.IViewElementPackDefinition)originalModel, (MiriRa.View.IViewElementPackDefinition)modifiedModel, modelId, changeType);
                        break;
                    case Renravel.Common.ModelType.DataService:
                        detectChanges = this.DetectQueryServiceChanges((MiriRa.QueryService.IQueryServiceDefinition)originalModel, (MiriRa.QueryService.IQueryServiceDefinition)modifiedModel, modelId, changeType);
                        break;
                    // REST references clean both security and address changes. SOAP and gRPC
                    // references go through address-only cleanups, because their Detect methods
                    // record no security changes.
                    case Renravel.Common.ModelType.RestServiceReference:
                        detectChanges = this.DetectRestServiceReferenceChanges((MiriRa.WebService.IRestServiceReferenceDefinition)originalModel, (MiriRa.WebService.IRestServiceReferenceDefinition)modifiedModel, modelId, changeType);
                        this.RemoveUnnecessaryServiceReferenceChanges((ServiceReferenceChange)detectChanges);
                        break;
                    case Renravel.Common.ModelType.SoapServiceReference:
                        detectChanges = this.DetectSoapServiceReferenceChanges((MiriRa.WebService.ISoapServiceReferenceDefinition)originalModel, (MiriRa.WebService.ISoapServiceReferenceDefinition)modifiedModel, modelId, changeType);
                        this.RemoveUnnecessarySoapServiceReferenceChanges((ServiceReferenceChange)detectChanges);
                        break;
                    case Renravel.Common.ModelType.GrpcServiceReference:
                        detectChanges = this.DetectGrpcServiceReferenceChanges((MiriRa.WebService.IGrpcServiceReferenceDefinition)originalModel, (MiriRa.WebService.IGrpcServiceReferenceDefinition)modifiedModel, modelId, changeType);
                        this.RemoveUnnecessaryGrpcServiceReferenceChanges((ServiceReferenceChange)detectChanges);
                        break;
                }

                // Remains null when modelType matches none of the cases above.
                return detectChanges;
            }
            catch (Exception ex)
            {
                // Uses whichever model is non-null to describe the failure, then rethrows.
                var modelDefinition = (IModelDefinition)originalModel ?? modifiedModel;
                ExceptionLogger.LogException(ex, "detecting changes to model [{0}]", modelDefinition);
                throw;
            }
        }

        #region Helper Methods
        /// <summary>
        /// Records a parameter that has no counterpart in the original process. It creates an Add
        /// ParameterChange when none was passed in, then ensures four attribute changes exist
        /// (variable name, data type, optional flag, variable type) and sets only their ToValue. No
        /// FromValue is written, so cleanup keeps each attribute whose new value is non-null.
        /// </summary>
        private void DetectParameterChange(ParameterChange parameterChange, IVariableDefinition modifiedParam, ProcessChange change)
        {
            // Detect Parameter Changes
            if (parameterChange == null)
            {
                parameterChange = new ParameterChange(modifiedParam.Id, ChangeType.Add);
                change.AddParameterChange(parameterChange);
            }

            // MemberName
            var memberNameAttrib = parameterChange.GetAttributeChange(ParameterAttributeChangeIdType.VariableName);
            if (memberNameAttrib == null)
            {
                memberNameAttrib = new ParameterAttributeChange(
                    ParameterAttributeChangeIdType.VariableName,
                    ChangeType.None);

                parameterChange.AddAttributeChange(memberNameAttrib);
            }

            // Overwritten even when the attribute already existed. A container reused across edits
            // therefore ends with the latest member name.
            memberNameAttrib.ToValue = modifiedParam.MemberName;

            // DataType
            var dataTypeAttrib = parameterChange.GetAttributeChange(ParameterAttributeChangeIdType.DataType);
            if (dataTypeAttrib == null)
            {
                dataTypeAttrib = new ParameterAttributeChange(
                    ParameterAttributeChangeIdType.DataType,
                    ChangeType.None);
                parameterChange.AddAttributeChange(dataTypeAttrib);
            }
            dataTypeAttrib.ToValue = modifiedParam.DataType;

            // IsOptional
            var isOptionalAttrib = parameterChange.GetAttributeChange(ParameterAttributeChangeIdType.IsOptional);
            if (isOptionalAttrib == null)
            {
                isOptionalAttrib = new ParameterAttributeChange(
                    ParameterAttributeChangeIdType.IsOptional,
                    ChangeType.None);
                parameterChange.AddAttributeChange(isOptionalAttrib);
            }

            isOptionalAttrib.ToValue = modifiedParam.IsOptional;

            // VariableType
            var variableTypeAtt = parameterChange.GetAttributeChange(ParameterAttributeChangeIdType.VariableType);
            if (variableTypeAtt == null)
            {
                variableTypeAtt = new ParameterAttributeChange(
                    ParameterAttributeChangeIdType.VariableType,
                    ChangeType.None);
                parameterChange.AddAttributeChange(variableTypeAtt);
            }
            variableTypeAtt.ToValue = modifiedParam.VariableType;
        }

        /// <summary>
        /// Records at most one model-level attribute change, for the name. Delete is chosen when
        /// only the original exists; Update when both exist and names differ. An added model
        /// (original null) records nothing here, because its ChangeType already lives on the
        /// container.
        /// </summary>
        private void DetectModelChanges(IModelDefinition originalModel, IModelDefinition modifiedModel, ModelChange changes)
        {
            var changeType = ChangeType.None;
            if (originalModel != null && modifiedModel == null)
            {
                changeType = ChangeType.Delete;
            }
            else if (originalModel != null && originalModel.Name != modifiedModel.Name)
            {
                changeType = ChangeType.Update;
            }

            if (changeType == ChangeType.Delete || changeType == ChangeType.Update)
            {
                // For Delete, ToValue stays null; for Update, both sides hold the two names, for
                // example FromValue "Orders" and ToValue "OrderList".
                var nameChange = new ModelAttributeChange(ModelAttributeChangeIdType.Name, changeType)
                {
                    FromValue = originalModel != null ? originalModel.Name : null,
                    ToValue = modifiedModel != null ? modifiedModel.Name : null
                };
                changes.AddModelAttributeChange(nameChange);
            }
        }

        /// <summary>
        /// Walks the modified model's properties and classifies each by whether the original has a
        /// property with the same Id. Added properties get every attribute; updated ones get only
        /// attributes that differ. Deletions are detected afterwards from the original's side. When
        /// modifiedModel is null, only deletions are recorded.
        /// </summary>
        private void DetectPropertyChanges(IPropertiesProviderModelDefinition originalModel, IPropertiesProviderModelDefinition modifiedModel, PropertiesProviderModelChange changes)
        {
            if (modifiedModel != null)
            {
                foreach (var modifiedProperty in modifiedModel.Properties)
                {
                    var originalProperty = originalModel != null
                        ? originalModel.Properties.FirstOrDefault(property => property.Id == modifiedProperty.Id)
                        : null;
                    // An existing change for this property id is passed on, so a container that
                    // already holds it is extended rather than given a second PropertyChange.
                    var propertyChange = changes.PropertyChanges.FirstOrDefault(property => property.Id == modifiedProperty.Id);

                    if (originalProperty == null)
                    {
                        this.DetectAddedProperty(propertyChange, modifiedProperty, changes);
                    }
                    else
                    {
                        this.DetectUpdatedProperty(propertyChange, modifiedProperty, changes, originalProperty);
                    }
                }
            }

            // Runs only when an original exists, since deletions need a baseline. For an added
            // model there is nothing to delete.
            if (originalModel != null)
            {
                this.DetectDeletedProperties(originalModel, modifiedModel, changes);
            }
        }

        /// <summary>
        /// Emits a Delete PropertyChange for every original property whose Id is absent from the
        /// modified model, or for all of them when the model itself is deleted. Each gets five
        /// attribute changes holding only FromValue. This preserves the deleted property's name,
        /// type, optional flag, relationship flag and list flag for later consumers.
        /// </summary>
        private void DetectDeletedProperties(IPropertiesProviderModelDefinition originalModel, IPropertiesProviderModelDefinition modifiedModel, PropertiesProviderModelChange changes)
        {
            List<EntityDefinitionProperty> deletedProperties;
            if (modifiedModel != null)
            {
                // All() returns true on an empty sequence, so when the modified model has no
                // properties, every original property counts as deleted.
                deletedProperties = originalModel.Properties
                    .Where(property => modifiedModel.Properties.All(changedProperty => changedProperty.Id != property.Id))
                    .ToList();
            }
            else
            {
                deletedProperties = originalModel.Properties.ToList();
            }

            foreach (var property in deletedProperties)
            {
                var propertyChange = new PropertyChange(property.Id, ChangeType.Delete);
                changes.AddPropertyChange(propertyChange);

                var nameAttrib = new AttributeChange(AttributeChangeIdType.Name, ChangeType.None) { FromValue = property.Name };
                propertyChange.AddAttributeChange(nameAttrib);

                var dataTypeAttrib = new AttributeChange(AttributeChangeIdType.DataType, ChangeType.None) { FromValue = property.PropertyTypeId };
                propertyChange.AddAttributeChange(dataTypeAttrib);

                var isOptionalAttrib = new AttributeChange(AttributeChangeIdType.IsOptional, ChangeType.None) { FromValue = property.IsOptional };
                propertyChange.AddAttributeChange(isOptionalAttrib);

                // A property is treated as a relationship exactly when it is a
                // ChildEntityDefinitionProperty. IsList can only be true for such properties.
                var childProperty = property as ChildEntityDefinitionProperty;

                var isRelationshipAttrib = new AttributeChange(AttributeChangeIdType.IsRelationship, ChangeType.None) { FromValue = childProperty != null };
                propertyChange.AddAttributeChange(isRelationshipAttrib);

                var isListAttrib = new AttributeChange(AttributeChangeIdType.IsList, ChangeType.None) { FromValue = childProperty != null && childProperty.IsList };
                propertyChange.AddAttributeChange(isListAttrib);
            }
        }

        /// <summary>
        /// Derives the identifier used to compare property types. A list child property becomes a
        /// compound identifier keyed "List" around its element type, so turning a single
        /// relationship to type X into a list of X counts as a type difference. Every other
        /// property uses its PropertyTypeId unchanged.
        /// </summary>
        private Identifier GetPropertyDataTypeId(EntityDefinitionProperty property)
        {
            var childProperty = property as ChildEntityDefinitionProperty;
            if (childProperty != null && childProperty.IsList)
            {
                return CompoundIdentifier.CreateKeyed("List", childProperty.PropertyTypeId);
            }

            return property.PropertyTypeId;
        }

        /// <summary>
        /// Compares five aspects of a property present in both models. For each aspect, an
        /// attribute change is created only when no attribute of that kind exists yet and the
        /// values differ, and it stores the original value as FromValue. Whenever an attribute
        /// exists, its ToValue is refreshed from the modified property. Across repeated calls on
        /// one container, the first FromValue is therefore kept while ToValue tracks the latest
        /// edit.
        /// </summary>
        private void DetectUpdatedProperty(PropertyChange propertyChange, EntityDefinitionProperty modifiedProperty, PropertiesProviderModelChange changes, EntityDefinitionProperty originalProperty)
        {
            if (propertyChange == null)
            {
                propertyChange = new PropertyChange(modifiedProperty.Id, ChangeType.Update);
                changes.AddPropertyChange(propertyChange);
            }

            // Name
            var nameAttrib = propertyChange.GetAttributeChange(AttributeChangeIdType.Name);
            // If the name later changes back, for example "A" to "B" to "A", the existing
            // attribute ends with FromValue "A" and ToValue "A", and the cleanup pass removes it.
            if (nameAttrib == null && originalProperty.Name != modifiedProperty.Name)
            {
                nameAttrib = new AttributeChange(AttributeChangeIdType.Name, ChangeType.None) { FromValue = originalProperty.Name };
                propertyChange.AddAttributeChange(nameAttrib);
            }

            if (nameAttrib != null)
            {
                nameAttrib.ToValue = modifiedProperty.Name;
            }

            // DataType
            var originalDataTypeId = this.GetPropertyDataTypeId(originalProperty);
            var modifiedDataTypeId = this.GetPropertyDataTypeId(modifiedProperty);
            var dataTypeAttrib = propertyChange.GetAttributeChange(AttributeChangeIdType.DataType);
            // The comparison uses the list-aware ids. When only IsList flips on a child property
            // of type X, FromValue becomes the "List"-keyed id of X, and ToValue below is the
            // modified PropertyTypeId, which is X.
            if (dataTypeAttrib == null && originalDataTypeId != modifiedDataTypeId)
            {
                dataTypeAttrib = new AttributeChange(AttributeChangeIdType.DataType, ChangeType.None) { FromValue = originalDataTypeId };
                propertyChange.AddAttributeChange(dataTypeAttrib);
            }

            if (dataTypeAttrib != null)
            {
                dataTypeAttrib.ToValue = modifiedProperty.PropertyTypeId;
            }

            // IsOptional
            var isOptionalAttrib = propertyChange.GetAttributeChange(AttributeChangeIdType.IsOptional);
            if (isOptionalAttrib == null && originalProperty.IsOptional != modifiedProperty.IsOptional)
            {
                isOptionalAttrib = new AttributeChange(AttributeChangeIdType.IsOptional, ChangeType.None) { FromValue = originalProperty.IsOptional };
                propertyChange.AddAttributeChange(isOptionalAttrib);
            }

            if (isOptionalAttrib != null)
            {
                isOptionalAttrib.ToValue = modifiedProperty.IsOptional;
            }

            // IsRelationship
            var originalChildProperty = originalProperty as ChildEntityDefinitionProperty;
            var modifiedChildProperty = modifiedProperty as ChildEntityDefinitionProperty;
            var originalIsRelationship = originalChildProperty != null;
            var modifiedIsRelationship = modifiedChildProperty != null;
            var isRelationshipAttrib = propertyChange.GetAttributeChange(AttributeChangeIdType.IsRelationship);
            if (isRelationshipAttrib == null && originalIsRelationship != modifiedIsRelationship)
            {
                isRelationshipAttrib = new AttributeChange(AttributeChangeIdType.IsRelationship, ChangeType.None) { FromValue = originalChildProperty != null };
                propertyChange.AddAttributeChange(isRelationshipAttrib);
            }

            if (isRelationshipAttrib != null)
            {
                isRelationshipAttrib.ToValue = modifiedChildProperty != null;
            }

            // IsList
            var originalIsList = originalChildProperty != null && originalChildProperty.IsList;
            var modifiedIsList = modifiedChildProperty != null && modifiedChildProperty.IsList;
            var isListAttrib = propertyChange.GetAttributeChange(AttributeChangeIdType.IsList);
            if (isListAttrib == null && originalIsList != modifiedIsList)
            {
                isListAttrib = new AttributeChange(AttributeChangeIdType.IsList, ChangeType.None) { FromValue = originalChildProperty != null && originalChildProperty.IsList };
                propertyChange.AddAttributeChange(isListAttrib);
            }

            if (isListAttrib != null)
            {
                isListAttrib.ToValue = modifiedChildProperty != null && modifiedChildProperty.IsList;
            }
        }

        /// <summary>
        /// Records a property with no original counterpart. It creates an Add PropertyChange when
        /// none was given, then ensures the five attribute changes exist and sets only their
        /// ToValue from the modified property. Because FromValue stays null, the cleanup keeps
        /// every attribute whose new value is non-null, including boxed false flags.
        /// </summary>
        private void DetectAddedProperty(PropertyChange propertyChange, EntityDefinitionProperty modifiedProperty, PropertiesProviderModelChange changes)
        {
            if (propertyChange == null)
            {
                propertyChange = new PropertyChange(modifiedProperty.Id, ChangeType.Add);
                changes.AddPropertyChange(propertyChange);
            }

            // Name
            var nameAttrib = propertyChange.GetAttributeChange(AttributeChangeIdType.Name);
            if (nameAttrib == null)
            {
                nameAttrib = new AttributeChange(AttributeChangeIdType.Name, ChangeType.None);
                propertyChange.AddAttributeChange(nameAttrib);
            }

            // Unlike DetectUpdatedProperty, this assigns ToValue unconditionally, since an added
            // property has no old value to compare against.
            nameAttrib.ToValue = modifiedProperty.Name;

            // DataType
            var dataTypeAttrib = propertyChange.GetAttributeChange(AttributeChangeIdType.DataType);
            if (dataTypeAttrib == null)
            {
                dataTypeAttrib = new AttributeChange(AttributeChangeIdType.DataType, ChangeType.None);
                propertyChange.AddAttributeChange(dataTypeAttrib);
            }

            dataTypeAttrib.ToValue = modifiedProperty.PropertyTypeId;

            // IsOptional
            var isOptionalAttrib = propertyChange.GetAttributeChange(AttributeChangeIdType.IsOptional);
            if (isOptionalAttrib == null)
            {
                isOptionalAttrib = new AttributeChange(AttributeChangeIdType.IsOptional, ChangeType.None);
                propertyChange.AddAttributeChange(isOptionalAttrib);
            }

            isOptionalAttrib.ToValue = modifiedProperty.IsOptional;

            // IsRelationship
            var childProperty = modifiedProperty as ChildEntityDefinitionProperty;
            var isRelationshipAttrib = propertyChange.GetAttributeChange(AttributeChangeIdType.IsRelationship);
            if (isRelationshipAttrib == null)
            {
                isRelationshipAttrib = new AttributeChange(AttributeChangeIdType.IsRelationship, ChangeType.None);
                propertyChange.AddAttributeChange(isRelationshipAttrib);
            }

            // true only when the added property is a ChildEntityDefinitionProperty. Combined with
            // the IsList line below, a plain property records false, false.
            isRelationshipAttrib.ToValue = childProperty != null;

            // IsList
            var isListAttrib = propertyChange.GetAttributeChange(AttributeChangeIdType.IsList);
            if (isListAttrib == null)
            {
                isListAttrib = new AttributeChange(AttributeChangeIdType.IsList, ChangeType.None);
                propertyChange.AddAttributeChange(isListAttrib);
            }

            isListAttrib.ToValue = childProperty != null && childProperty.IsList;
        }

        /// <summary>
        /// Compares one kind of data entry between the two entity models. Plain entries are read
        /// directly; enumerations and events are first converted to DataEntry lists through
        /// EntityDefinitionService, so all three kinds share the same comparison. Modified entries
        /// are matched by Id and classified as added or updated, skipping any that
        /// HasDataEntryChanged reports as identical. Deletions follow when an original exists.
        /// </summary>
        private void DetectDataChanges(MiriRa.Entity.IEntityDefinition originalModel, MiriRa.Entity.IEntityDefinition modifiedModel, EntityChange changes, DataEntryType dataEntryType)
        {
            if (modifiedModel != null)
            {
                var modifiedEntries = new List<DataEntry>();
                var originalEntries = new List<DataEntry>();

                // Both lists start empty. If dataEntryType is none of the three cases, or the
                // original is null, the loop below sees no original entries and every modified
                // entry counts as added.
                switch (dataEntryType)
                {
                    case DataEntryType.DataEntry:
                        modifiedEntries = modifiedModel.DataEntries.ToList();
                        if (originalModel != null)
                        {
                            originalEntries = originalModel.DataEntries.ToList();
                        }
                        break;
                    case DataEntryType.Enumeration:
                        // The conversion runs separately for each model, so entries from both
                        // sides are matched purely by the Id the service assigns to each.
                        modifiedEntries = EntityDefinitionService.Current.CreateDataEntriesFromEnumerations(modifiedModel);
                        if (originalModel != null)
                        {
                            originalEntries = EntityDefinitionService.Current.CreateDataEntriesFromEnumerations(originalModel);
                        }
                        break;
                    case DataEntryType.Event:
                        modifiedEntries = EntityDefinitionService.Current.CreateDataEntriesFromEvents(modifiedModel);
                        if (originalModel != null)
                        {
                            originalEntries = EntityDefinitionService.Current.CreateDataEntriesFromEvents(originalModel);
                        }
                        break;
                }

                foreach (var modifiedEntry in modifiedEntries)
                {
                    var originalEntry = originalEntries.FirstOrDefault(dataEntry => dataEntry.Id == modifiedEntry.Id);
                    // Skipping unchanged entries keeps the container from gaining an empty Update
                    // DataEntryChange for every enumeration or event on each comparison.
                    if (this.HasDataEntryChanged(originalEntry, modifiedEntry))
                    {
                        var dataEntryChange = changes.DataEntryChanges.FirstOrDefault(dataEntry => dataEntry.Id == modifiedEntry.Id);
                        if (originalEntry == null)
                        {
                            this.DetectAddedDataEntry(dataEntryChange, modifiedEntry, changes, dataEntryType);
                        }
                        else
                        {
                            this.DetectUpdatedDataEntry(dataEntryChange, modifiedEntry, changes, dataEntryType, originalEntry);
                        }
                    }
                }
            }

            // Deleted entries are found from the original side, so this also covers a deleted
            // entity, where modifiedModel is null and every original entry is reported.
            if (originalModel != null)
            {
                this.DetectDeletedDataEntries(originalModel, modifiedModel, changes, dataEntryType);
            }
        }

        /// <summary>
        /// Structural comparison of two data entries, returning at the first difference. It checks
        /// presence, Id, originating view and element pack, entry type, the property id set, the
        /// data value count, and then each value by PropertyId for currency and content.
        /// List-valued data are compared as unordered collections; other values use object.Equals.
        /// </summary>
        private bool HasDataEntryChanged(DataEntry originalEntry, DataEntry modifiedEntry)
        {
            if (originalEntry == null && modifiedEntry == null)
            {
                return false;
            }

            if (originalEntry == null || modifiedEntry == null)
            {
                return true;
            }

            // Callers match entries by Id before calling, so for them this check only matters when
            // one side is null, which is handled above.
            if (!object.Equals(originalEntry.Id, modifiedEntry.Id))
            {
                return true;
            }

            if (!object.Equals(originalEntry.OriginatingViewId, modifiedEntry.OriginatingViewId))
            {
                return true;
            }

            if (!object.Equals(originalEntry.OriginatingElementPackId, modifiedEntry.OriginatingElementPackId))
            {
                return true;
            }

            if (!object.Equals(originalEntry.DataEntryType, modifiedEntry.DataEntryType))
            {
                return true;
            }

            // Equal counts plus every original id appearing in the modified list means the id
            // collections match. With distinct ids, order is not compared.
            if (originalEntry.PropertyIds.Count() != modifiedEntry.PropertyIds.Count())
            {
                return true;
            }

            if (originalEntry.PropertyIds.Any(propertyId => !modifiedEntry.PropertyIds.Contains(propertyId)))
            {
                return true;
            }

            // The count check lets the per-value loop below look only from the original side. With
            // equal counts and every original PropertyId present in the modified entry, no extra
            // modified value can exist.
            if (originalEntry.DataValues.Count != modifiedEntry.DataValues.Count)
            {
                return true;
            }

            // Viewing the modified values as a KeyedCollection keyed by Identifier allows Contains
            // and indexer lookups by PropertyId instead of a linear scan.
            var modifiedDataValues = (KeyedCollection<Identifier, DataValue>)modifiedEntry.DataValues;
            foreach (var originalValue in originalEntry.DataValues)
            {
                if (!modifiedDataValues.Contains(originalValue.PropertyId))
                {
                    return true;
                }

                if (!object.Equals(originalValue.CurrencyId, modifiedDataValues[originalValue.PropertyId].CurrencyId))
                {
                    return true;
                }

                // When both sides hold lists, they are compared as unordered collections. For
                // example, [a, b] against [b, a] is unchanged, while [a, b] against [a, c] fails
                // the Contains check and reports a change. Lists with the same items in different
                // numbers, such as [a, a, b] against [a, b, b], pass all three checks.
                if (originalValue.Value is IList && modifiedDataValues[originalValue.PropertyId].Value is IList)
                {
                    var originalList = (List<object>)originalValue.Value;
                    var modifiedList = (List<object>)modifiedDataValues[originalValue.PropertyId].Value;

                    if (originalList.Count != modifiedList.Count)
                    {
                        return true;
                    }

                    if (modifiedList.Any(item => !originalList.Contains(item)))
                    {
                        return true;
                    }

                    if (originalList.Any(item => !modifiedList.Contains(item)))
                    {
                        return true;
                    }

                    continue;
                }

                // Reached for non-list values, or when only one side is a list. In that case
                // object.Equals compares a list to a scalar and reports a change.
                if (!object.Equals(originalValue.Value, modifiedDataValues[originalValue.PropertyId].Value))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Maps a modified data value's PropertyId back to the property's original name when the
        /// property was renamed. It searches Update property changes for any attribute whose
        /// ToValue, as a string, equals the PropertyId as a string. For example, a property renamed
        /// from "Cost" to "Price" has a Name attribute with FromValue "Cost" and ToValue "Price",
        /// so a data value keyed "Price" returns a StringIdentifier of "Cost". Without a match, the
        /// PropertyId is returned unchanged.
        /// </summary>
        private Identifier GetOriginalPropertyId(DataValue dataValue, EntityChange changes)
        {
            // Convert.ToString lets the check compare an Identifier with whatever object the
            // attribute holds. Attributes of any kind whose ToValue prints the same text also
            // match.
            Func<AttributeChange, bool> isRenamedToProperty =
                attributeChange => Convert.ToString(attributeChange.ToValue) == Convert.ToString(dataValue.PropertyId);

            var propertyChange = changes.PropertyChanges.FirstOrDefault(
                change => change.ChangeType == ChangeType.Update && change.AttributeChanges.Any(isRenamedToProperty));

            if (propertyChange != null)
            {
                // First with the same predicate picks the matching attribute, whose FromValue
                // holds the pre-rename text.
                return new StringIdentifier(Convert.ToString(propertyChange.AttributeChanges.First(isRenamedToProperty).FromValue));
            }

            return dataValue.PropertyId;
        }

        /// <summary>
        /// Resolves the data type recorded for a data value. Event values are fixed:
        /// "ExecutionPriority" maps to the integer type definition's id and every other event value
        /// to the text type definition's id. Other kinds look up the owning model's property by Id,
        /// then by name against PropertyId.Value, and return null when neither matches.
        /// </summary>
        private Identifier GetDataTypeId(DataEntryType dataEntryType, DataValue dataValue, DataEntry dataEntry)
        {
            if (dataEntryType == DataEntryType.Event)
            {
                if (dataValue.PropertyId.Value == "ExecutionPriority")
                {
                    return new IntegerTypeDefinition().Id;
                }

                return new TextTypeDefinition().Id;
            }

            // Requires the entry's Owner to implement IPropertiesProviderModelDefinition; an owner
            // of any other type fails this cast.
            var owner = (IPropertiesProviderModelDefinition)dataEntry.Owner;
            var property = owner.Properties.FirstOrDefault(entityProperty => entityProperty.Id == dataValue.PropertyId);
            if (property == null)
            {
                // Falls back to the property name, so a data value keyed by the property's name
                // rather than its id still resolves a type.
                property = owner.Properties.FirstOrDefault(entityProperty => entityProperty.Name == dataValue.PropertyId.Value);
            }

            if (property != null)
            {
                return property.PropertyTypeId;
            }

            return null;
        }

        /// <summary>
        /// Builds value-level changes for an entry present in both models. Each modified value is
        /// paired with the original value under its pre-rename PropertyId. From fields are filled
        /// once, then To fields are set, and the change is added only if value, currency or data
        /// type differ. Original values whose PropertyId is missing from the modified entry are
        /// then recorded as Delete value changes carrying their old contents.
        /// </summary>
        private void DetectUpdatedDataEntry(DataEntryChange dataEntryChange, DataEntry modifiedEntry, EntityChange changes, DataEntryType dataEntryType, DataEntry originalEntry)
        {
            if (dataEntryChange == null)
            {
                // A new entry change copies the originating view and element pack ids from the
                // modified entry, so consumers can tell where the entry came from.
                dataEntryChange = new DataEntryChange(modifiedEntry.Id, ChangeType.Update, dataEntryType)
                {
                    OriginatingViewId = modifiedEntry.OriginatingViewId,
                    OriginatingElementPackId = modifiedEntry.OriginatingElementPackId
                };
                changes.AddDataEntryChange(dataEntryChange);
            }

            // Added and updated data values
            foreach (var modifiedValue in modifiedEntry.DataValues)
            {
                // Resolving the original id first means a value under a renamed property is
                // compared with its old counterpart, not reported as one value deleted and another
                // added.
                var propertyId = this.GetOriginalPropertyId(modifiedValue, changes);
                var originalValue = originalEntry.DataValues.FirstOrDefault(dataValue => dataValue.PropertyId == propertyId);
                // A newly built DataValueChange is not yet part of the entry change. It is
                // attached only by the difference check further down, so identical values leave no
                // trace.
                var dataValueChange = dataEntryChange.DataValueChanges.FirstOrDefault(change => change.Id == propertyId)
                                      ?? new DataValueChange(modifiedValue.PropertyId, ChangeType.None);

                // From fields are written only once per value change. If a previous pass set To
                // fields, they become the new From side, so a reused container chains edits.
                // Otherwise From comes from the original value. The block is guarded by ChangeType
                // Update, so an entry change created as Add by an earlier call never gains From
                // fields here.
                if (dataValueChange.FromDataTypeId == null && dataEntryChange.ChangeType == ChangeType.Update)
                {
                    if (dataValueChange.ToDataTypeId != null)
                    {
                        dataValueChange.FromValue = dataValueChange.ToValue;
                        dataValueChange.FromCurrencyId = dataValueChange.ToCurrencyId;
                        dataValueChange.FromDataTypeId = dataValueChange.ToDataTypeId;
                    }
                    else if (originalValue != null)
                    {
                        // FromValue, and ToValue below, are filled only when the value itself
                        // differs. When only currency or type changes, both values stay null and
                        // compare equal, leaving the changed field as the only recorded
                        // difference.
                        if (!object.Equals(originalValue.Value, modifiedValue.Value))
                        {
                            dataValueChange.FromValue = originalValue.Value;
                        }

                        dataValueChange.FromDataTypeId = this.GetDataTypeId(dataEntryType, originalValue, originalEntry);
                        dataValueChange.FromCurrencyId = originalValue.CurrencyId;
                    }
                }

                // Worked case: original 5 in currency A, modified 5 in currency B. FromValue and
                // ToValue stay null, FromCurrencyId is A and ToCurrencyId is B, so the check below
                // adds the change. If the currency were also A, every pair would match and nothing
                // would be added.
                if (originalValue == null || !object.Equals(originalValue.Value, modifiedValue.Value))
                {
                    dataValueChange.ToValue = modifiedValue.Value;
                }

                dataValueChange.ToDataTypeId = this.GetDataTypeId(dataEntryType, modifiedValue, modifiedEntry);
                dataValueChange.ToCurrencyId = modifiedValue.CurrencyId;

                // Three pairs are checked because a value can differ in content, currency or data
                // type independently. The data type can differ when the property's type changed
                // even though the stored value did not.
                if (!object.Equals(dataValueChange.FromCurrencyId, dataValueChange.ToCurrencyId) ||
                    !object.Equals(dataValueChange.FromValue, dataValueChange.ToValue) ||
                    !object.Equals(dataValueChange.FromDataTypeId, dataValueChange.ToDataTypeId))
                {
                    dataEntryChange.AddDataValueChange(dataValueChange);
                }
            }

            // Removed data values
            var removedValues = originalEntry.DataValues.Where(
                originalDataValue => modifiedEntry.DataValues.All(changedDataValue => !object.Equals(changedDataValue.PropertyId, originalDataValue.PropertyId)));

            // Each removed value gets a Delete value change, reusing one already recorded for that
            // PropertyId if present. The match uses the original PropertyId directly, without
            // resolving renames.
            foreach (var originalValue in removedValues)
            {
                var dataValueChange = dataEntryChange.DataValueChanges.FirstOrDefault(change => change.Id == originalValue.PropertyId)
                                      ?? new DataValueChange(originalValue.PropertyId, ChangeType.Delete);

                // Follows the same From-filling rule as the update loop. An earlier pass's To
                // fields become the From side; otherwise the old value, type and currency are
                // copied. To fields are left empty to mark the removal.
                if (dataValueChange.FromDataTypeId == null)
                {
                    if (dataValueChange.ToDataTypeId != null)
                    {
                        dataValueChange.FromValue = dataValueChange.ToValue;
                        dataValueChange.FromCurrencyId = dataValueChange.ToCurrencyId;
                        dataValueChange.FromDataTypeId = dataValueChange.ToDataTypeId;
                    }
                    else if (originalValue != null)
                    {
                        dataValueChange.FromValue = originalValue.Value;
                        dataValueChange.FromDataTypeId = this.GetDataTypeId(dataEntryType, originalValue, originalEntry);
                        dataValueChange.FromCurrencyId = originalValue.CurrencyId;
                    }
                }

                // Added unconditionally, since a removed value is a difference even when its old
                // contents were null.
                dataEntryChange.AddDataValueChange(dataValueChange);
            }
        }

        /// <summary>
        /// Records an entry that exists only in the modified model. It creates an Add
        /// DataEntryChange with the entry's originating view and element pack when none was given,
        /// and sets To fields on a value change per data value. Value changes are attached as soon
        /// as they are created, so every value of a new entry appears, and the entity cleanup pass
        /// drops any whose fields are all null on both sides.
        /// </summary>
        private void DetectAddedDataEntry(DataEntryChange dataEntryChange, DataEntry modifiedEntry, EntityChange changes, DataEntryType dataEntryType)
        {
            if (dataEntryChange == null)
            {
                dataEntryChange = new DataEntryChange(modifiedEntry.Id, ChangeType.Add, dataEntryType)
                {
                    OriginatingViewId = modifiedEntry.OriginatingViewId,
                    OriginatingElementPackId = modifiedEntry.OriginatingElementPackId
                };
                changes.AddDataEntryChange(dataEntryChange);
            }

            foreach (var dataValue in modifiedEntry.DataValues)
            {
                var dataValueChange = dataEntryChange.DataValueChanges.FirstOrDefault(change => change.Id == dataValue.PropertyId);
                if (dataValueChange == null)
                {
                    dataValueChange = new DataValueChange(dataValue.PropertyId, ChangeType.None);
                    dataEntryChange.AddDataValueChange(dataValueChange);
                }

                // The type is resolved against the modified entry, whose owner is the modified
                // model, so a newly added property's type is found.
                dataValueChange.ToDataTypeId = this.GetDataTypeId(dataEntryType, dataValue, modifiedEntry);
                dataValueChange.ToValue = dataValue.Value;
                dataValueChange.ToCurrencyId = dataValue.CurrencyId;
            }
        }

        /// <summary>
        /// Finds original entries of the given kind whose Id is absent from the modified model, or
        /// all of them when the entity itself is deleted. It then reconciles each with any change
        /// already recorded for that id. An earlier Add is simply removed, so an entry added and
        /// then deleted leaves no trace. An earlier Update is replaced by a Delete, and an entry
        /// with no prior change gets a new Delete.
        /// </summary>
        private void DetectDeletedDataEntries(MiriRa.Entity.IEntityDefinition originalModel, MiriRa.Entity.IEntityDefinition modifiedModel, EntityChange changes, DataEntryType dataEntryType)
        {
            var deletedEntries = new List<DataEntry>();

            if (modifiedModel != null)
            {
                switch (dataEntryType)
                {
                    case DataEntryType.DataEntry:
                        // All() over an empty sequence is true, so an entity whose modified model
                        // has no data entries reports every original entry as deleted.
                        deletedEntries = originalModel.DataEntries
                            .Where(dataEntry => modifiedModel.DataEntries.All(changedDataEntry => changedDataEntry.Id != dataEntry.Id))
                            .ToList();
                        break;
                    case DataEntryType.Enumeration:
                        {
                            // Enumeration and event entries are regenerated from each model
                            // through EntityDefinitionService, as in DetectDataChanges, so
                            // matching depends on those generated ids.
                            var modifiedEnumerations = EntityDefinitionService.Current.CreateDataEntriesFromEnumerations(modifiedModel);
                            deletedEntries = EntityDefinitionService.Current.CreateDataEntriesFromEnumerations(originalModel)
                                .Where(dataEntry => modifiedEnumerations.All(changedDataEntry => changedDataEntry.Id != dataEntry.Id))
                                .ToList();
                        }
                        break;
                    case DataEntryType.Event:
                        {
                            var modifiedEvents = EntityDefinitionService.Current.CreateDataEntriesFromEvents(modifiedModel);
                            deletedEntries = EntityDefinitionService.Current.CreateDataEntriesFromEvents(originalModel)
                                .Where(dataEntry => modifiedEvents.All(changedDataEntry => changedDataEntry.Id != dataEntry.Id))
                                .ToList();
                        }
                        break;
                }
            }
            else
            {
                // With no modified model, every original entry of the requested kind counts as
                // deleted.
                switch (dataEntryType)
                {
                    case DataEntryType.DataEntry:
                        deletedEntries = originalModel.DataEntries.ToList();
                        break;
                    case DataEntryType.Enumeration:
                        deletedEntries = EntityDefinitionService.Current.CreateDataEntriesFromEnumerations(originalModel);
                        break;
                    case DataEntryType.Event:
                        deletedEntries = EntityDefinitionService.Current.CreateDataEntriesFromEvents(originalModel);
                        break;
                }
            }

            foreach (var deletedEntry in deletedEntries)
            {
                var dataEntryChange = changes.DataEntryChanges.FirstOrDefault(dataEntry => dataEntry.Id == deletedEntry.Id);

                // Removing an Add change undoes an addition recorded in an earlier pass. No Delete
                // is added after it, because the original below has no such entry either.
                if (dataEntryChange != null && dataEntryChange.ChangeType == ChangeType.Add)
                {
                    changes.RemoveDataEntryChange(dataEntryChange);
                }
                else if (dataEntryChange != null && dataEntryChange.ChangeType == ChangeType.Update)
                {
                    changes.RemoveDataEntryChange(dataEntryChange);
                }

                // A change of kind Delete already in the container matches neither branch, so it
                // stays as it is and no second Delete is added.
                if (dataEntryChange == null || dataEntryChange.ChangeType == ChangeType.Update)
                {
                    var deleteChange = new DataEntryChange(deletedEntry.Id, ChangeType.Delete, dataEntryType)
                    {
                        OriginatingViewId = deletedEntry.OriginatingViewId,
                        OriginatingElementPackId = deletedEntry.OriginatingElementPackId
                    };
                    changes.AddDataEntryChange(deleteChange);

                    // Every value of the deleted entry is copied into From fields, so the Delete
                    // change preserves the entry's last contents, types and currencies.
                    foreach (var dataValue in deletedEntry.DataValues)
                    {
                        var dataValueChange = deleteChange.DataValueChanges.FirstOrDefault(change => change.Id == dataValue.PropertyId);
                        if (dataValueChange == null)
                        {
                            dataValueChange = new DataValueChange(dataValue.PropertyId, ChangeType.None);
                            deleteChange.AddDataValueChange(dataValueChange);
                        }

                        dataValueChange.FromValue = dataValue.Value;
                        dataValueChange.FromCurrencyId = dataValue.CurrencyId;
                        dataValueChange.FromDataTypeId = this.GetDataTypeId(dataEntryType, dataValue, deletedEntry);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the EntityChange for DetectChanges and fills it through the public overload, so
        /// both entry points share one detection order.
        /// </summary>
        private EntityChange DetectEntityChanges(MiriRa.Entity.IEntityDefinition originalModel, MiriRa.Entity.IEntityDefinition modifiedModel, Identifier modelId, ChangeType changeType)
        {
            var changes = new EntityChange(modelId, changeType);
            this.DetectEntityChanges(originalModel, modifiedModel, changes);
            return changes;
        }

        /// <summary>
        /// Processes compare the model name and their input/output parameters. Parameters flagged
        /// external are filtered out by RetrieveParameters.
        /// </summary>
        private ProcessChange DetectProcessChanges(IProcessDefinition originalModel, IProcessDefinition modifiedModel, Identifier modelId, ChangeType changeType)
        {
            var changes = new ProcessChange(modelId, changeType);
            this.DetectModelChanges(originalModel, modifiedModel, changes);
            this.DetectParameterChanges(originalModel, modifiedModel, changes);
            return changes;
        }

        private ServiceProcessChange DetectSoapServiceChanges(ISoapServiceProcessDefinition originalModel, ISoapServiceProcessDefinition modifiedModel, Identifier modelId, ChangeType changeType)
        {
            var changes = new ServiceProcessChange(modelId, changeType);
            this.DetectModelChanges(originalModel, modifiedModel, changes);
            // Parameters are compared only when a saved model exists. An added service process
            // records only its model-level change, and a delete compares against empty modified lists.
            if (originalModel != null)
            {
                this.DetectSoapParameterChanges(originalModel.InputParameters.ToList(), modifiedModel != null ? modifiedModel.InputParameters.ToList() : new List<SoapServiceProcessParameter>(), changes);
                this.DetectSoapParameterChanges(originalModel.OutputParameters.ToList(), modifiedModel != null ? modifiedModel.OutputParameters.ToList() : new List<SoapServiceProcessParameter>(), changes);
            }

            return changes;
        }

        /// <summary>
        /// External processes compare input and output parameters only when an original exists; an
        /// added process records only its container and any name change.
        /// </summary>
        private ExternalProcessChange DetectExternalProcessChanges(IExternalProcessDefinition originalModel, IExternalProcessDefinition modifiedModel, Identifier modelId, ChangeType changeType)
        {
            var changes = new ExternalProcessChange(modelId, changeType);
            this.DetectModelChanges(originalModel, modifiedModel, changes);
            // Unlike the SOAP, REST and gRPC service processes, no empty list is substituted here
            // when modifiedModel is null, so both models are read directly.
            if (originalModel != null)
            {
                this.DetectExternalParameterChanges(originalModel.InputParameters.ToList(), modifiedModel.InputParameters.ToList(), changes);
                this.DetectExternalParameterChanges(originalModel.OutputParameters.ToList(), modifiedModel.OutputParameters.ToList(), changes);
            }

            return changes;
        }

        /// <summary>
        /// REST service references compare API-key and basic security definitions and service
        /// addresses. No model name change is recorded for references, and nothing is compared for
        /// an added reference.
        /// </summary>
        private ServiceReferenceChange DetectRestServiceReferenceChanges(IRestServiceReferenceDefinition originalModel, IRestServiceReferenceDefinition modifiedModel, Identifier modelId, ChangeType changeType)
        {
            var changes = new ServiceReferenceChange(modelId, changeType);
            if (originalModel != null)
            {
                this.DetectSecurityChanges(originalModel.ApiKeySecurityDefinitions.ToList(), modifiedModel.ApiKeySecurityDefinitions.ToList(), changes);
                this.DetectSecurityChanges(originalModel.BasicSecurityDefinitions.ToList(), modifiedModel.BasicSecurityDefinitions.ToList(), changes);
                this.DetectServiceAddressChanges(originalModel.ServiceAddresses.ToList(), modifiedModel.ServiceAddresses.ToList(), changes);
            }

            return changes;
        }

        /// <summary>
        /// SOAP references compare only their service addresses, and only when an original exists.
        /// </summary>
        private ServiceReferenceChange DetectSoapServiceReferenceChanges(ISoapServiceReferenceDefinition originalModel, ISoapServiceReferenceDefinition modifiedModel, Identifier modelId, ChangeType changeType)
        {
            var changes = new ServiceReferenceChange(modelId, changeType);
            if (originalModel != null)
            {
                this.DetectServiceAddressChanges(originalModel.ServiceAddresses.ToList(), modifiedModel.ServiceAddresses.ToList(), changes);
            }

            return changes;
        }

        /// <summary>
        /// gRPC references compare only their service addresses, through the gRPC-specific helpers,
        /// and only when an original exists.
        /// </summary>
        private ServiceReferenceChange DetectGrpcServiceReferenceChanges(IGrpcServiceReferenceDefinition originalModel, IGrpcServiceReferenceDefinition modifiedModel, Identifier modelId, ChangeType changeType)
        {
            var changes = new ServiceReferenceChange(modelId, changeType);
            if (originalModel != null)
            {
                this.DetectGrpcServiceAddressChanges(originalModel.ServiceAddresses.ToList(), modifiedModel.ServiceAddresses.ToList(), changes);
            }

            return changes;
        }

        /// <summary>
        /// Same shape as the SOAP variant. For a deleted process, empty lists stand in for the
        /// modified side, so every original parameter is reported as deleted.
        /// </summary>
        private ServiceProcessChange DetectRestServiceChanges(IRestServiceProcessDefinition originalModel, IRestServiceProcessDefinition modifiedModel, Identifier modelId, ChangeType changeType)
        {
            var changes = new ServiceProcessChange(modelId, changeType);
            this.DetectModelChanges(originalModel, modifiedModel, changes);
            if (originalModel != null)
            {
                this.DetectRestParameterChanges(originalModel.InputParameters.ToList(), modifiedModel != null ? modifiedModel.InputParameters.ToList() : new List<RestServiceProcessParameter>(), changes);
                this.DetectRestParameterChanges(originalModel.OutputParameters.ToList(), modifiedModel != null ? modifiedModel.OutputParameters.ToList() : new List<RestServiceProcessParameter>(), changes);
            }

            return changes;
        }

        /// <summary>
        /// Same shape as the SOAP and REST variants, using gRPC parameter types and helpers.
        /// </summary>
        private ServiceProcessChange DetectGrpcServiceChanges(IGrpcServiceProcessDefinition originalModel, IGrpcServiceProcessDefinition modifiedModel, Identifier modelId, ChangeType changeType)
        {
            var changes = new ServiceProcessChange(modelId, changeType);
            this.DetectModelChanges(originalModel, modifiedModel, changes);
            if (originalModel != null)
            {
                this.DetectGrpcParameterChanges(originalModel.InputParameters.ToList(), modifiedModel != null ? modifiedModel.InputParameters.ToList() : new List<GrpcServiceProcessParameter>(), changes);
                this.DetectGrpcParameterChanges(originalModel.OutputParameters.ToList(), modifiedModel != null ? modifiedModel.OutputParameters.ToList() : new List<GrpcServiceProcessParameter>(), changes);
            }

            return changes;
        }

        /// <summary>
        /// Query services share the property comparison used by entities, since both provide
        /// properties. No data entries are compared and DetectChanges runs no cleanup for them.
        /// </summary>
        private ChangeContainer DetectQueryServiceChanges(IQueryServiceDefinition originalModel, IQueryServiceDefinition modifiedModel, Identifier modelId, ChangeType changeType)
        {
            var changes = new QueryServiceChange(modelId, changeType);
            this.DetectModelChanges(originalModel, modifiedModel, changes);
            this.DetectPropertyChanges(originalModel, modifiedModel, changes);
            return changes;
        }

        /// <summary>
        /// Cleanup for data transfer changes, limited to property changes. Equal or all-null
        /// attribute pairs are dropped, and a property change with no remaining items is removed.
        /// Failures are logged with the change id and rethrown.
        /// </summary>
        private void RemoveUnnecessaryDataTransferChanges(DataTransferChange workingChange)
        {
            try
            {
                foreach (var propertyChange in workingChange.PropertyChanges)
                {
                    foreach (var attribChange in propertyChange.AttributeChanges.ToList())
                    {
                        // The outer loop iterates PropertyChanges directly while
                        // RemovePropertyChange alters that collection. Only the inner loop
                        // iterates a copy.
                        if ((attribChange.FromValue == null && attribChange.ToValue == null) ||
                            (attribChange.FromValue != null && attribChange.ToValue != null && object.Equals(attribChange.FromValue, attribChange.ToValue)))
                        {
                            propertyChange.RemoveAttributeChange(attribChange);
                        }
                    }

                    if (propertyChange.ChangeItems.IsNullOrEmpty())
                    {
                        workingChange.RemovePropertyChange(propertyChange);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "removing unnecessary changes on data transfer change [{0}]", workingChange.Id);
                throw;
            }
        }

        /// <summary>
        /// Cleanup for REST service references. Equal or all-null attribute pairs are pruned from
        /// each security change and each address change, and a child left with no items is removed
        /// from the reference change. Failures are logged with the change id and rethrown.
        /// </summary>
        private void RemoveUnnecessaryServiceReferenceChanges(ServiceReferenceChange workingChange)
        {
            try
            {
                foreach (var securityChange in workingChange.SecurityChanges)
                {
                    foreach (var attribChange in securityChange.AttributeChanges.ToList())
                    {
                        if ((attribChange.FromValue == null && attribChange.ToValue == null) ||
                            (attribChange.FromValue != null && attribChange.ToValue != null && object.Equals(attribChange.FromValue, attribChange.ToValue)))
                        {
                            securityChange.RemoveAttributeChange(attribChange);
                        }
                    }

                    if (securityChange.ChangeItems.IsNullOrEmpty())
                    {
                        workingChange.RemoveSecurityChange(securityChange);
                    }
                }

                // Address changes created on delete carry FromValue for both name and address with
                // null ToValue, so both survive this pruning.
                foreach (var addressChange in workingChange.AddressChanges)
                {
                    foreach (var attribChange in addressChange.AttributeChanges.ToList())
                    {
                        if ((attribChange.FromValue == null && attribChange.ToValue == null) ||
                            (attribChange.FromValue != null && attribChange.ToValue != null && object.Equals(attribChange.FromValue, attribChange.ToValue)))
                        {
                            addressChange.RemoveAttributeChange(attribChange);
                        }
                    }

                    if (addressChange.ChangeItems.IsNullOrEmpty())
                    {
                        workingChange.RemoveAddressChange(addressChange);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "removing unnecessary changes on service reference change [{0}]", workingChange.Id);
                throw;
            }
        }

        /// <summary>
        /// Address-only variant of the reference cleanup, used for SOAP references, which record no
        /// security changes.
        /// </summary>
        private void RemoveUnnecessarySoapServiceReferenceChanges(ServiceReferenceChange workingChange)
        {
            try
            {
                foreach (var addressChange in workingChange.AddressChanges)
                {
                    foreach (var attribChange in addressChange.AttributeChanges.ToList())
                    {
                        if ((attribChange.FromValue == null && attribChange.ToValue == null) ||
                            (attribChange.FromValue != null && attribChange.ToValue != null && object.Equals(attribChange.FromValue, attribChange.ToValue)))
                        {
                            addressChange.RemoveAttributeChange(attribChange);
                        }
                    }

                    if (addressChange.ChangeItems.IsNullOrEmpty())
                    {
                        workingChange.RemoveAddressChange(addressChange);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "removing unnecessary changes on service reference change [{0}]", workingChange.Id);
                throw;
            }
        }

        /// <summary>
        /// Address-only variant of the reference cleanup for gRPC references. Its body matches the
        /// SOAP variant.
        /// </summary>
        private void RemoveUnnecessaryGrpcServiceReferenceChanges(ServiceReferenceChange workingChange)
        {
            try
            {
                foreach (var addressChange in workingChange.AddressChanges)
                {
                    foreach (var attribChange in addressChange.AttributeChanges.ToList())
                    {
                        if ((attribChange.FromValue == null && attribChange.ToValue == null) ||
                            (attribChange.FromValue != null && attribChange.ToValue != null && object.Equals(attribChange.FromValue, attribChange.ToValue)))
                        {
                            addressChange.RemoveAttributeChange(attribChange);
                        }
                    }

                    if (addressChange.ChangeItems.IsNullOrEmpty())
                    {
                        workingChange.RemoveAddressChange(addressChange);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "removing unnecessary changes on service reference change [{0}]", workingChange.Id);
                throw;
            }
        }

        /// <summary>
        /// Data transfers compare the model name and their properties through the same property
        /// helpers as entities.
        /// </summary>
        private ChangeContainer DetectDataTransferChanges(IDataTransferDefinition originalModel, IDataTransferDefinition modifiedModel, Identifier modelId, ChangeType changeType)
        {
            var changes = new DataTransferChange(modelId, changeType);
            this.DetectModelChanges(originalModel, modifiedModel, changes);
            this.DetectPropertyChanges(originalModel, modifiedModel, changes);
            return changes;
        }

        /// <summary>
        /// Compares the non-external input/output variables of two processes. Each modified
        /// parameter is matched by Id against the original list. A missing match goes to
        /// DetectParameterChange, which records an addition, and a match goes to
        /// DetectUpdatedParameter. Deletions are checked afterwards whenever an original exists.
        /// </summary>
        private void DetectParameterChanges(IProcessDefinition originalModel, IProcessDefinition modifiedModel, ProcessChange changes)
        {
            if (modifiedModel != null)
            {
                // The original parameters are materialized once, so the lookup per modified
                // parameter does not re-run the filter over the process's variables.
                var originalParameters = originalModel != null ? this.RetrieveParameters(originalModel).ToList() : null;

                foreach (var modifiedParameter in this.RetrieveParameters(modifiedModel))
                {
                    var originalParameter = originalParameters != null
                        ? originalParameters.FirstOrDefault(parameter => parameter.Id == modifiedParameter.Id)
                        : null;
                    // Passing any existing change for this id lets repeated calls on one container
                    // extend it instead of adding a duplicate.
                    var parameterChange = changes.ParameterChanges.FirstOrDefault(change => change.Id == modifiedParameter.Id);

                    if (originalParameter == null)
                    {
                        this.DetectParameterChange(parameterChange, modifiedParameter, changes);
                    }
                    else
                    {
                        this.DetectUpdatedParameter(parameterChange, modifiedParameter, changes, originalParameter);
                    }
                }
            }

            if (originalModel != null)
            {
                this.DetectDeletedParameters(originalModel, modifiedModel, changes);
            }
        }

        /// <summary>
        /// Tells whether a diagram node's set of inbound connected nodes differs between two
        /// versions. Both empty means unchanged and one empty means changed. Otherwise counts are
        /// compared, then Id sets in both directions. For example, parents {A, B} against {B, A}
        /// are unchanged, while {A, B} against {A, C} differ.
        /// </summary>
        private bool HasParentChanged(ViewDiagramNode originalNode, ViewDiagramNode modifiedNode)
        {
            var originalParents = originalNode.InboundConnectedNodes;
            var modifiedParents = modifiedNode.InboundConnectedNodes;

            // Handling the empty cases first keeps Count and Select from being reached on a null
            // collection, assuming IsNullOrEmpty treats null as empty.
            if (originalParents.IsNullOrEmpty() && modifiedParents.IsNullOrEmpty())
            {
                return false;
            }

            if (originalParents.IsNotEmpty() && modifiedParents.IsNullOrEmpty())
            {
                return true;
            }

            if (originalParents.IsNullOrEmpty() && modifiedParents.IsNotEmpty())
            {
                return true;
            }

            if (originalParents.Count != modifiedParents.Count)
            {
                return true;
            }

            // Except works on sets, so duplicate ids collapse. The earlier count check still
            // separates lists such as [A, A] and [A, B].
            if (originalParents.Select(node => node.Id).Except(modifiedParents.Select(node => node.Id)).IsNotEmpty())
            {
                return true;
            }

            if (modifiedParents.Select(node => node.Id).Except(originalParents.Select(node => node.Id)).IsNotEmpty())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Takes the first inbound connected node as the node's parent, or null when there is none.
        /// A node with several inbound connections reports only the first one's Id.
        /// </summary>
        private Identifier GetParentNodeId(ViewDiagramNode node)
        {
            Identifier parentId = null;
            if (node.InboundConnectedNodes.IsNotEmpty())
            {
                var parentNode = node.InboundConnectedNodes.FirstOrDefault();
                if (parentNode != null)
                {
                    parentId = parentNode.Id;
                }
            }

            return parentId;
        }

        /// <summary>
        /// Compares diagram nodes of views and element packs, starting only from the original's
        /// nodes. A node missing from the modified model becomes a Delete; a renamed node becomes
        /// an Update with Name and NodeId attributes. A surviving node whose inbound connections
        /// differ gains a ParentId attribute. Nodes that exist only in the modified model are not
        /// recorded here, and nothing is compared when the original is null.
        /// </summary>
        private void DetectViewElementNodeChanges(IViewElementContainerDefinition originalModel, IViewElementContainerDefinition modifiedModel, ViewElementContainerChange changes)
        {
            if (originalModel != null)
            {
                foreach (var originalNode in originalModel.RetrieveAllDiagramNodes())
                {
                    // RetrieveAllDiagramNodes on the modified model is called again for every
                    // original node. The lookup matches by Id, so a node that was only renamed is
                    // still found.
                    var modifiedNode = modifiedModel.RetrieveAllDiagramNodes().FirstOrDefault(node => node.Id == originalNode.Id);
                    var isDeleted = modifiedNode == null;
                    ViewElementNodeChange nodeChange = null;

                    // Short-circuit order matters: when isDeleted is true, modifiedNode is null
                    // and its Name is not read.
                    if (isDeleted || originalNode.Name != modifiedNode.Name)
                    {
                        var changeType = isDeleted ? ChangeType.Delete : ChangeType.Update;
                        nodeChange = new ViewElementNodeChange(originalNode.Id, changeType);
                        nodeChange.AddAttributeChange(new ViewElementNodeAttributeChange(ViewElementNodeAttributeChangeIdType.Name, changeType)
                        {
                            FromValue = originalNode.Name,
                            ToValue = isDeleted ? null : modifiedNode.Name
                        });
                        // NodeId is recorded alongside the name so the change carries the node's
                        // identity. On delete its ToValue is null, so the cleanup would keep it as
                        // a real difference.
                        nodeChange.AddAttributeChange(new ViewElementNodeAttributeChange(ViewElementNodeAttributeChangeIdType.NodeId, ChangeType.None)
                        {
                            FromValue = originalNode.Id,
                            ToValue = isDeleted ? null : modifiedNode.Id
                        });
                    }

                    // A rename and a parent change on the same node share one
                    // ViewElementNodeChange, so the node appears once with both attribute kinds.
                    if (!isDeleted && this.HasParentChanged(originalNode, modifiedNode))
                    {
                        if (nodeChange == null)
                        {
                            nodeChange = new ViewElementNodeChange(originalNode.Id, ChangeType.Update);
                        }

                        nodeChange.AddAttributeChange(new ViewElementNodeAttributeChange(ViewElementNodeAttributeChangeIdType.ParentId, ChangeType.None)
                        {
                            FromValue = this.GetParentNodeId(originalNode),
                            ToValue = this.GetParentNodeId(modifiedNode)
                        });
                    }

                    // Added only when a rename, delete or parent change was found, so untouched
                    // nodes leave no entry.
                    if (nodeChange != null)
                    {
                        changes.AddViewElementNodeChange(nodeChange);
                    }
                }
            }
        }

        /// <summary>
        /// Parameter counterpart of DetectUpdatedProperty, covering member name, data type,
        /// optional flag and variable type. An attribute is created only when none exists yet and
        /// the two values differ by object.Equals, with the original as FromValue. Any attribute
        /// that exists then gets the modified value as ToValue.
        /// </summary>
        private void DetectUpdatedParameter(ParameterChange parameterChange, IVariableDefinition modifiedParam, ProcessChange change, IVariableDefinition originalParam)
        {
            if (parameterChange == null)
            {
                parameterChange = new ParameterChange(modifiedParam.Id, ChangeType.Update);
                change.AddParameterChange(parameterChange);
            }

            // MemberName
            var memberNameAttrib = parameterChange.GetAttributeChange(ParameterAttributeChangeIdType.VariableName);
            // object.Equals is used instead of != so values such as data types compare by their
            // Equals override and nulls compare safely.
            if (memberNameAttrib == null && !object.Equals(originalParam.MemberName, modifiedParam.MemberName))
            {
                memberNameAttrib = new ParameterAttributeChange(ParameterAttributeChangeIdType.VariableName, ChangeType.None) { FromValue = originalParam.MemberName };
                parameterChange.AddAttributeChange(memberNameAttrib);
            }

            if (memberNameAttrib != null)
            {
                memberNameAttrib.ToValue = modifiedParam.MemberName;
            }

            // DataType
            var dataTypeAttrib = parameterChange.GetAttributeChange(ParameterAttributeChangeIdType.DataType);
            if (dataTypeAttrib == null && !object.Equals(originalParam.DataType, modifiedParam.DataType))
            {
                dataTypeAttrib = new ParameterAttributeChange(ParameterAttributeChangeIdType.DataType, ChangeType.None) { FromValue = originalParam.DataType };
                parameterChange.AddAttributeChange(dataTypeAttrib);
            }

            if (dataTypeAttrib != null)
            {
                dataTypeAttrib.ToValue = modifiedParam.DataType;
            }

            // IsOptional
            var isOptionalAttrib = parameterChange.GetAttributeChange(ParameterAttributeChangeIdType.IsOptional);
            if (isOptionalAttrib == null && !object.Equals(originalParam.IsOptional, modifiedParam.IsOptional))
            {
                isOptionalAttrib = new ParameterAttributeChange(ParameterAttributeChangeIdType.IsOptional, ChangeType.None) { FromValue = originalParam.IsOptional };
                parameterChange.AddAttributeChange(isOptionalAttrib);
            }

            if (isOptionalAttrib != null)
            {
                isOptionalAttrib.ToValue = modifiedParam.IsOptional;
            }

            // VariableType
            var variableTypeAttrib = parameterChange.GetAttributeChange(ParameterAttributeChangeIdType.VariableType);
            if (variableTypeAttrib == null && !object.Equals(originalParam.VariableType, modifiedParam.VariableType))
            {
                variableTypeAttrib = new ParameterAttributeChange(ParameterAttributeChangeIdType.VariableType, ChangeType.None) { FromValue = originalParam.VariableType };
                parameterChange.AddAttributeChange(variableTypeAttrib);
            }

            if (variableTypeAttrib != null)
            {
                variableTypeAttrib.ToValue = modifiedParam.VariableType;
            }
        }

        /// <summary>
        /// Compares SOAP parameter lists by Id. Original parameters missing from the modified list
        /// are recorded as deleted, and matches go to the update helper. Parameters only in the
        /// modified list are recorded as added only when both lists are non-empty, so adding the
        /// first parameter to an empty list produces no parameter change.
        /// </summary>
        private void DetectSoapParameterChanges(List<SoapServiceProcessParameter> originalParameters, List<SoapServiceProcessParameter> modifiedParameters, ServiceProcessChange changes)
        {
            foreach (var originalParameter in originalParameters)
            {
                var modifiedParameter = modifiedParameters.FirstOrDefault(parameter => parameter.Id == originalParameter.Id);
                if (modifiedParameter == null)
                {
                    this.DetectDeletedSoapParameter(originalParameter, changes);
                }
                else
                {
                    // Finds any change already recorded for this parameter id, so the update
                    // helper can extend it rather than add a duplicate.
                    var parameterChange = changes.ParameterChanges.FirstOrDefault(change => change.Id == originalParameter.Id);
                    this.DetectUpdatedSoapParameter(parameterChange, originalParameter, modifiedParameter, changes);
                }
            }

            var originalIds = originalParameters.Select(parameter => parameter.Id).ToList();
            // When the modified list is empty, every original was already reported as deleted
            // above and there is nothing to add.
            if (originalIds.Any() && modifiedParameters.Any())
            {
                foreach (var addedParameter in modifiedParameters.Where(parameter => !originalIds.Contains(parameter.Id)))
                {
                    this.DetectAddedSoapParameter(addedParameter, changes);
                }
            }
        }

        /// <summary>
        /// Records a removed SOAP parameter with FromValue only for name and data type, keeping its
        /// last definition in the change.
        /// </summary>
        private void DetectDeletedSoapParameter(SoapServiceProcessParameter parameter, ServiceProcessChange changes)
        {
            var parameterChange = new ServiceParameterChange(parameter.Id, ChangeType.Delete);
            changes.AddParameterChange(parameterChange);

            var nameAttrib = new ServiceParameterAttributeChange(ServiceParameterAttributeChangeIdType.Name, ChangeType.None) { FromValue = parameter.Name };
            parameterChange.AddAttributeChange(nameAttrib);

            var dataTypeAttrib = new ServiceParameterAttributeChange(ServiceParameterAttributeChangeIdType.DataType, ChangeType.None) { FromValue = parameter.DataType };
            parameterChange.AddAttributeChange(dataTypeAttrib);
        }

        /// <summary>
        /// Compares name and data type of a SOAP parameter present on both sides, creating an
        /// Update ServiceParameterChange when none exists. Each attribute is created only when
        /// absent and different, with the original as FromValue. Any attribute that exists then
        /// takes the modified ToValue.
        /// </summary>
        private void DetectUpdatedSoapParameter(ServiceParameterChange parameterChange, SoapServiceProcessParameter originalParameter, SoapServiceProcessParameter modifiedParameter, ServiceProcessChange changes)
        {
            if (parameterChange == null)
            {
                parameterChange = new ServiceParameterChange(originalParameter.Id, ChangeType.Update);
                changes.AddParameterChange(parameterChange);
            }

            var nameAttrib = parameterChange.GetAttributeChange(ServiceParameterAttributeChangeIdType.Name);
            if (nameAttrib == null && !object.Equals(originalParameter.Name, modifiedParameter.Name))
            {
                nameAttrib = new ServiceParameterAttributeChange(ServiceParameterAttributeChangeIdType.Name, ChangeType.None) { FromValue = originalParameter.Name };
                parameterChange.AddAttributeChange(nameAttrib);
            }

            if (nameAttrib != null)
            {
                nameAttrib.ToValue = modifiedParameter.Name;
            }

            var dataTypeAttrib = parameterChange.GetAttributeChange(ServiceParameterAttributeChangeIdType.DataType);
            if (dataTypeAttrib == null && !object.Equals(originalParameter.DataType, modifiedParameter.DataType))
            {
                dataTypeAttrib = new ServiceParameterAttributeChange(ServiceParameterAttributeChangeIdType.DataType, ChangeType.Update) { FromValue = originalParameter.DataType };
                parameterChange.AddAttributeChange(dataTypeAttrib);
            }

            if (dataTypeAttrib != null)
            {
                dataTypeAttrib.ToValue = modifiedParameter.DataType;
            }
        }

        /// <summary>
        /// gRPC counterpart of DetectSoapParameterChanges, with the same rule that additions are
        /// recorded only when both lists are non-empty.
        /// </summary>
        private void DetectGrpcParameterChanges(List<GrpcServiceProcessParameter> originalParameters, List<GrpcServiceProcessParameter> modifiedParameters, ServiceProcessChange changes)
        {
            foreach (var originalParameter in originalParameters)
            {
                var modifiedParameter = modifiedParameters.FirstOrDefault(parameter => parameter.Id == originalParameter.Id);
                if (modifiedParameter == null)
                {
                    this.DetectDeletedGrpcParameter(originalParameter, changes);
                }
                else
                {
                    var parameterChange = changes.ParameterChanges.FirstOrDefault(change => change.Id == originalParameter.Id);
                    this.DetectUpdatedGrpcParameter(parameterChange, originalParameter, modifiedParameter, changes);
                }
            }

            var originalIds = originalParameters.Select(parameter => parameter.Id).ToList();
            if (originalIds.Any() && modifiedParameters.Any())
            {
                foreach (var addedParameter in modifiedParameters.Where(parameter => !originalIds.Contains(parameter.Id)))
                {
                    this.DetectAddedGrpcParameter(addedParameter, changes);
                }
            }
        }

        /// <summary>
        /// Records a removed gRPC parameter's name and data type as FromValue, with no ToValue.
        /// </summary>
        private void DetectDeletedGrpcParameter(GrpcServiceProcessParameter parameter, ServiceProcessChange changes)
        {
            var parameterChange = new ServiceParameterChange(parameter.Id, ChangeType.Delete);
            changes.AddParameterChange(parameterChange);

            var nameAttrib = new ServiceParameterAttributeChange(ServiceParameterAttributeChangeIdType.Name, ChangeType.None) { FromValue = parameter.Name };
            parameterChange.AddAttributeChange(nameAttrib);

            var dataTypeAttrib = new ServiceParameterAttributeChange(ServiceParameterAttributeChangeIdType.DataType, ChangeType.None) { FromValue = parameter.DataType };
            parameterChange.AddAttributeChange(dataTypeAttrib);
        }

        /// <summary>
        /// gRPC counterpart of DetectUpdatedSoapParameter, comparing name and data type only.
        /// </summary>
        private void DetectUpdatedGrpcParameter(ServiceParameterChange parameterChange, GrpcServiceProcessParameter originalParameter, GrpcServiceProcessParameter modifiedParameter, ServiceProcessChange changes)
        {
            if (parameterChange == null)
            {
                parameterChange = new ServiceParameterChange(originalParameter.Id, ChangeType.Update);
                changes.AddParameterChange(parameterChange);
            }

            var nameAttrib = parameterChange.GetAttributeChange(ServiceParameterAttributeChangeIdType.Name);
            if (nameAttrib == null && !object.Equals(originalParameter.Name, modifiedParameter.Name))
            {
                nameAttrib = new ServiceParameterAttributeChange(ServiceParameterAttributeChangeIdType.Name, ChangeType.None) { FromValue = originalParameter.Name };
                parameterChange.AddAttributeChange(nameAttrib);
            }

            if (nameAttrib != null)
            {
                nameAttrib.ToValue = modifiedParameter.Name;
            }

            var dataTypeAttrib = parameterChange.GetAttributeChange(ServiceParameterAttributeChangeIdType.DataType);
            if (dataTypeAttrib == null && !object.Equals(originalParameter.DataType, modifiedParameter.DataType))
            {
                dataTypeAttrib = new ServiceParameterAttributeChange(ServiceParameterAttributeChangeIdType.DataType, ChangeType.Update) { FromValue = originalParameter.DataType };
                parameterChange.AddAttributeChange(dataTypeAttrib);
            }

            if (dataTypeAttrib != null)
            {
                dataTypeAttrib.ToValue = modifiedParameter.DataType;
            }
        }

        /// <summary>
        /// Records a new gRPC parameter with ToValue only for name and data type. It always creates
        /// a fresh change, without checking for an existing one with the same id.
        /// </summary>
        private void DetectAddedGrpcParameter(GrpcServiceProcessParameter parameter, ServiceProcessChange changes)
        {
            var parameterChange = new ServiceParameterChange(parameter.Id, ChangeType.Add);
            changes.AddParameterChange(parameterChange);

            var nameAttrib = new ServiceParameterAttributeChange(ServiceParameterAttributeChangeIdType.Name, ChangeType.None) { ToValue = parameter.Name };
            parameterChange.AddAttributeChange(nameAttrib);

            var dataTypeAttrib = new ServiceParameterAttributeChange(ServiceParameterAttributeChangeIdType.DataType, ChangeType.None) { ToValue = parameter.DataType };
            parameterChange.AddAttributeChange(dataTypeAttrib);
        }

        /// <summary>
        /// Records a new SOAP parameter with ToValue only for name and data type, always as a fresh
        /// Add change.
        /// </summary>
        private void DetectAddedSoapParameter(SoapServiceProcessParameter parameter, ServiceProcessChange changes)
        {
            var parameterChange = new ServiceParameterChange(parameter.Id, ChangeType.Add);
            changes.AddParameterChange(parameterChange);

            var nameAttrib = new ServiceParameterAttributeChange(ServiceParameterAttributeChangeIdType.Name, ChangeType.None) { ToValue = parameter.Name };
            parameterChange.AddAttributeChange(nameAttrib);

            var dataTypeAttrib = new ServiceParameterAttributeChange(ServiceParameterAttributeChangeIdType.DataType, ChangeType.None) { ToValue = parameter.DataType };
            parameterChange.AddAttributeChange(dataTypeAttrib);
        }

        /// <summary>
        /// Compares external process parameters. Deletions and updates are matched by Id, while
        /// additions are found by Name. A modified parameter whose name appears among the originals
        /// is therefore not added, even when its Id is new, and a renamed parameter with a new name
        /// is both updated and added.
        /// </summary>
        private void DetectExternalParameterChanges(List<ExternalProcessParameter> originalParameters, List<ExternalProcessParameter> modifiedParameters, ExternalProcessChange changes)
        {
            foreach (var originalParameter in originalParameters)
            {
                var modifiedParameter = modifiedParameters.FirstOrDefault(parameter => parameter.Id == originalParameter.Id);
                if (modifiedParameter == null)
                {
                    this.DetectDeletedExternalParameter(originalParameter, changes);
                }
                else
                {
                    var parameterChange = changes.ParameterChanges.FirstOrDefault(change => change.Id == originalParameter.Id);
                    this.DetectUpdatedExternalParameter(parameterChange, originalParameter, modifiedParameter, changes);
                }
            }

            // As in the service variants, additions are considered only when both the original and
            // modified lists are non-empty.
            var originalNames = originalParameters.Select(parameter => parameter.Name).ToList();
            if (originalNames.Any() && modifiedParameters.Any())
            {
                foreach (var addedParameter in modifiedParameters.Where(parameter => !originalNames.Contains(parameter.Name)))
                {
                    this.DetectAddedExternalParameter(addedParameter, changes);
                }
            }
        }

        /// <summary>
        /// Compares security definitions of one kind by Id, recording deletions and name updates.
        /// Definitions present only in the modified list are not recorded. Called once for API-key
        /// and once for basic definitions, both writing into the same SecurityChanges collection.
        /// </summary>
        private void DetectSecurityChanges<TSecurityDefinition>(List<TSecurityDefinition> originalDefinitions, List<TSecurityDefinition> modifiedDefinitions, ServiceReferenceChange changes)
            where TSecurityDefinition : IRestSecurityDefinition
        {
            foreach (var originalDefinition in originalDefinitions)
            {
                var modifiedDefinition = modifiedDefinitions.FirstOrDefault(securityDefinition => securityDefinition.Id == originalDefinition.Id);
                if (modifiedDefinition == null)
                {
                    this.DetectDeletedSecurity(originalDefinition, changes);
                }
                else
                {
                    var securityChange = changes.SecurityChanges.FirstOrDefault(change => change.Id == originalDefinition.Id);
                    this.DetectUpdatedSecurity(securityChange, originalDefinition, modifiedDefinition, changes);
                }
            }
        }

        /// <summary>
        /// Compares service addresses by Id, recording deletions and name updates. Addresses that
        /// exist only in the modified list are not recorded.
        /// </summary>
        private void DetectServiceAddressChanges(List<IServiceAddress> originalAddresses, List<IServiceAddress> modifiedAddresses, ServiceReferenceChange changes)
        {
            foreach (var originalAddress in originalAddresses)
            {
                var modifiedAddress = modifiedAddresses.FirstOrDefault(serviceAddress => serviceAddress.Id == originalAddress.Id);
                if (modifiedAddress == null)
                {
                    this.DetectDeletedServiceAddress(originalAddress, changes);
                }
                else
                {
                    var addressChange = changes.AddressChanges.FirstOrDefault(change => change.Id == originalAddress.Id);
                    this.DetectUpdatedServiceAddress(addressChange, originalAddress, modifiedAddress, changes);
                }
            }
        }

        /// <summary>
        /// gRPC variant of the address comparison. It follows the same Id matching and calls the
        /// gRPC-specific delete and update helpers.
        /// </summary>
        private void DetectGrpcServiceAddressChanges(List<IServiceAddress> originalAddresses, List<IServiceAddress> modifiedAddresses, ServiceReferenceChange changes)
        {
            foreach (var originalAddress in originalAddresses)
            {
                var modifiedAddress = modifiedAddresses.FirstOrDefault(serviceAddress => serviceAddress.Id == originalAddress.Id);
                if (modifiedAddress == null)
                {
                    this.DetectDeletedGrpcServiceAddress(originalAddress, changes);
                }
                else
                {
                    var addressChange = changes.AddressChanges.FirstOrDefault(change => change.Id == originalAddress.Id);
                    this.DetectUpdatedGrpcServiceAddress(addressChange, originalAddress, modifiedAddress, changes);
                }
            }
        }

        /// <summary>
        /// Only the Name of a security definition is compared. An Update change is created for any
        /// matched definition, and it stays empty when the names agree until cleanup removes it.
        /// </summary>
        private void DetectUpdatedSecurity(ServiceSecurityChange securityChange, IRestSecurityDefinition originalDefinition, IRestSecurityDefinition modifiedDefinition, ServiceReferenceChange changes)
        {
            if (securityChange == null)
            {
                securityChange = new ServiceSecurityChange(originalDefinition.Id, ChangeType.Update);
                changes.AddSecurityChange(securityChange);
            }

            var nameAttrib = securityChange.GetAttributeChange(ServiceSecurityAttributeChangeIdType.Name);
            if (nameAttrib == null && !object.Equals(originalDefinition.Name, modifiedDefinition.Name))
            {
                nameAttrib = new ServiceSecurityAttributeChange(ServiceSecurityAttributeChangeIdType.Name, ChangeType.None) { FromValue = originalDefinition.Name };
                securityChange.AddAttributeChange(nameAttrib);
            }

            if (nameAttrib != null)
            {
                nameAttrib.ToValue = modifiedDefinition.Name;
            }
        }

        /// <summary>
        /// Only the Name of an address is compared here; a changed Address value on a surviving
        /// entry does not produce an attribute change.
        /// </summary>
        private void DetectUpdatedServiceAddress(ServiceAddressChange addressChange, IServiceAddress originalAddress, IServiceAddress modifiedAddress, ServiceReferenceChange changes)
        {
            if (addressChange == null)
            {
                // The address change is built from the whole address object rather than its Id,
                // unlike the other child changes in this file.
                addressChange = new ServiceAddressChange(originalAddress, ChangeType.Update);
                changes.AddAddressChange(addressChange);
            }

            var nameAttrib = addressChange.GetAttributeChange(ServiceAddressAttributeChangeIdType.Name);
            if (nameAttrib == null && !object.Equals(originalAddress.Name, modifiedAddress.Name))
            {
                nameAttrib = new ServiceAddressAttributeChange(ServiceAddressAttributeChangeIdType.Name, ChangeType.None) { FromValue = originalAddress.Name };
                addressChange.AddAttributeChange(nameAttrib);
            }

            if (nameAttrib != null)
            {
                nameAttrib.ToValue = modifiedAddress.Name;
            }
        }

        /// <summary>
        /// gRPC copy of DetectUpdatedServiceAddress, comparing only Name.
        /// </summary>
        private void DetectUpdatedGrpcServiceAddress(ServiceAddressChange addressChange, IServiceAddress originalAddress, IServiceAddress modifiedAddress, ServiceReferenceChange changes)
        {
            if (addressChange == null)
            {
                addressChange = new ServiceAddressChange(originalAddress, ChangeType.Update);
                changes.AddAddressChange(addressChange);
            }

            var nameAttrib = addressChange.GetAttributeChange(ServiceAddressAttributeChangeIdType.Name);
            if (nameAttrib == null && !object.Equals(originalAddress.Name, modifiedAddress.Name))
            {
                nameAttrib = new ServiceAddressAttributeChange(ServiceAddressAttributeChangeIdType.Name, ChangeType.None) { FromValue = originalAddress.Name };
                addressChange.AddAttributeChange(nameAttrib);
            }

            if (nameAttrib != null)
            {
                nameAttrib.ToValue = modifiedAddress.Name;
            }
        }

        /// <summary>
        /// Records a removed security definition with only its name as FromValue.
        /// </summary>
        private void DetectDeletedSecurity(IRestSecurityDefinition securityDefinition, ServiceReferenceChange changes)
        {
            var securityChange = new ServiceSecurityChange(securityDefinition.Id, ChangeType.Delete);
            changes.AddSecurityChange(securityChange);

            var nameAttrib = new ServiceSecurityAttributeChange(ServiceSecurityAttributeChangeIdType.Name, ChangeType.None) { FromValue = securityDefinition.Name };
            securityChange.AddAttributeChange(nameAttrib);
        }

        /// <summary>
        /// A deleted address keeps both its name and its address value as FromValue, so consumers
        /// still see where it pointed.
        /// </summary>
        private void DetectDeletedServiceAddress(IServiceAddress serviceAddress, ServiceReferenceChange changes)
        {
            var addressChange = new ServiceAddressChange(serviceAddress, ChangeType.Delete);
            changes.AddAddressChange(addressChange);

            var nameAttrib = new ServiceAddressAttributeChange(ServiceAddressAttributeChangeIdType.Name, ChangeType.None) { FromValue = serviceAddress.Name };
            addressChange.AddAttributeChange(nameAttrib);

            var addressAttrib = new ServiceAddressAttributeChange(ServiceAddressAttributeChangeIdType.Address, ChangeType.None) { FromValue = serviceAddress.Address };
            addressChange.AddAttributeChange(addressAttrib);
        }

        /// <summary>
        /// gRPC copy of DetectDeletedServiceAddress, recording name and address as FromValue.
        /// </summary>
        private void DetectDeletedGrpcServiceAddress(IServiceAddress serviceAddress, ServiceReferenceChange changes)
        {
            var addressChange = new ServiceAddressChange(serviceAddress, ChangeType.Delete);
            changes.AddAddressChange(addressChange);

            var nameAttrib = new ServiceAddressAttributeChange(ServiceAddressAttributeChangeIdType.Name, ChangeType.None) { FromValue = serviceAddress.Name };
            addressChange.AddAttributeChange(nameAttrib);

            var addressAttrib = new ServiceAddressAttributeChange(ServiceAddressAttributeChangeIdType.Address, ChangeType.None) { FromValue = serviceAddress.Address };
            addressChange.AddAttributeChange(addressAttrib);
        }

        /// <summary>
        /// Records a new external parameter with ToValue for name and data type, always as a fresh
        /// Add change.
        /// </summary>
        private void DetectAddedExternalParameter(ExternalProcessParameter parameter, ExternalProcessChange changes)
        {
            var parameterChange = new ExternalProcessParameterChange(parameter.Id, ChangeType.Add);
            changes.AddParameterChange(parameterChange);

            var nameAttrib = new ExternalProcessParameterAttributeChange(ExternalProcessParameterAttributeChangeIdType.Name, ChangeType.None) { ToValue = parameter.Name };
            parameterChange.AddAttributeChange(nameAttrib);

            var dataTypeAttrib = new ExternalProcessParameterAttributeChange(ExternalProcessParameterAttributeChangeIdType.DataType, ChangeType.None) { ToValue = parameter.DataType };
            parameterChange.AddAttributeChange(dataTypeAttrib);
        }

        /// <summary>
        /// Records a removed external parameter's name and data type as FromValue.
        /// </summary>
        private void DetectDeletedExternalParameter(ExternalProcessParameter parameter, ExternalProcessChange changes)
        {
            var parameterChange = new ExternalProcessParameterChange(parameter.Id, ChangeType.Delete);
            changes.AddParameterChange(parameterChange);

            var nameAttrib = new ExternalProcessParameterAttributeChange(ExternalProcessParameterAttributeChangeIdType.Name, ChangeType.None) { FromValue = parameter.Name };
            parameterChange.AddAttributeChange(nameAttrib);

            var dataTypeAttrib = new ExternalProcessParameterAttributeChange(ExternalProcessParameterAttributeChangeIdType.DataType, ChangeType.None) { FromValue = parameter.DataType };
            parameterChange.AddAttributeChange(dataTypeAttrib);
        }

        /// <summary>
        /// External counterpart of the parameter update helpers, comparing name and data type. The
        /// DataType attribute is created with both values set, and then ToValue is assigned again
        /// below, so its final ToValue matches the other helpers.
        /// </summary>
        private void DetectUpdatedExternalParameter(ExternalProcessParameterChange parameterChange, ExternalProcessParameter originalParameter, ExternalProcessParameter modifiedParameter, ExternalProcessChange changes)
        {
            if (parameterChange == null)
            {
                parameterChange = new ExternalProcessParameterChange(originalParameter.Id, ChangeType.Update);
                changes.AddParameterChange(parameterChange);
            }

            var nameAttrib = parameterChange.GetAttributeChange(ExternalProcessParameterAttributeChangeIdType.Name);
            if (nameAttrib == null && !object.Equals(originalParameter.Name, modifiedParameter.Name))
            {
                nameAttrib = new ExternalProcessParameterAttributeChange(ExternalProcessParameterAttributeChangeIdType.Name, ChangeType.None) { FromValue = originalParameter.Name };
                parameterChange.AddAttributeChange(nameAttrib);
            }

            if (nameAttrib != null)
            {
                nameAttrib.ToValue = modifiedParameter.Name;
            }

            var dataTypeAttrib = parameterChange.GetAttributeChange(ExternalProcessParameterAttributeChangeIdType.DataType);
            if (dataTypeAttrib == null && !object.Equals(originalParameter.DataType, modifiedParameter.DataType))
            {
                dataTypeAttrib = new ExternalProcessParameterAttributeChange(ExternalProcessParameterAttributeChangeIdType.DataType, ChangeType.Update)
                {
                    FromValue = originalParameter.DataType,
                    ToValue = modifiedParameter.DataType
                };
                parameterChange.AddAttributeChange(dataTypeAttrib);
            }

            if (dataTypeAttrib != null)
            {
                dataTypeAttrib.ToValue = modifiedParameter.DataType;
            }
        }

        /// <summary>
        /// Restricts a process's input/output variables to those not flagged IsExternal. Parameter
        /// additions, updates and the original side of deletions all use this filter.
        /// </summary>
        private IEnumerable<IVariableDefinition> RetrieveParameters(IProcessDefinition processDefinition)
        {
            return processDefinition.RetrieveInputOutputVariables().Where(parameter => !parameter.IsExternal);
        }

        /// <summary>
        /// Records Delete changes for original non-external parameters that no longer exist, with
        /// FromValue set on all four parameter attributes. When modifiedModel is null, every
        /// non-external original parameter is deleted.
        /// </summary>
        private void DetectDeletedParameters(IProcessDefinition originalModel, IProcessDefinition modifiedModel, ProcessChange changes)
        {
            List<IVariableDefinition> deletedParameters;
            if (modifiedModel != null)
            {
                // The modified side is searched across all input/output variables, external ones
                // included. A parameter that still exists there but is now flagged external is
                // neither deleted nor, since RetrieveParameters hides it on the modified side,
                // updated.
                deletedParameters = this.RetrieveParameters(originalModel)
                    .Where(parameter => modifiedModel.RetrieveInputOutputVariables().All(changedParameter => changedParameter.Id != parameter.Id))
                    .ToList();
            }
            else
            {
                deletedParameters = this.RetrieveParameters(originalModel).ToList();
            }

            foreach (var parameter in deletedParameters)
            {
                var parameterChange = new ParameterChange(parameter.Id, ChangeType.Delete);
                changes.AddParameterChange(parameterChange);

                var memberNameAttrib = new ParameterAttributeChange(ParameterAttributeChangeIdType.VariableName, ChangeType.None) { FromValue = parameter.MemberName };
                parameterChange.AddAttributeChange(memberNameAttrib);

                var dataTypeAttrib = new ParameterAttributeChange(ParameterAttributeChangeIdType.DataType, ChangeType.None) { FromValue = parameter.DataType };
                parameterChange.AddAttributeChange(dataTypeAttrib);

                var isOptionalAttrib = new ParameterAttributeChange(ParameterAttributeChangeIdType.IsOptional, ChangeType.None) { FromValue = parameter.IsOptional };
                parameterChange.AddAttributeChange(isOptionalAttrib);

                var variableTypeAttrib = new ParameterAttributeChange(ParameterAttributeChangeIdType.VariableType, ChangeType.None) { FromValue = parameter.VariableType };
                parameterChange.AddAttributeChange(variableTypeAttrib);
            }
        }

        /// <summary>
        /// REST counterpart of the SOAP parameter comparison. Deletions and updates are matched by
        /// Id, and additions are recorded only when both lists are non-empty.
        /// </summary>
        private void DetectRestParameterChanges(List<RestServiceProcessParameter> originalParameters, List<RestServiceProcessParameter> modifiedParameters, ServiceProcessChange changes)
        {
            foreach (var originalParameter in originalParameters)
            {
                var modifiedParameter = modifiedParameters.FirstOrDefault(parameter => parameter.Id == originalParameter.Id);
                if (modifiedParameter == null)
                {
                    this.DetectDeletedRestParameter(originalParameter, changes);
                }
                else
                {
                    var parameterChange = changes.ParameterChanges.FirstOrDefault(change => change.Id == originalParameter.Id);
                    this.DetectUpdatedRestParameter(parameterChange, originalParameter, modifiedParameter, changes);
                }
            }

            var originalIds = originalParameters.Select(parameter => parameter.Id).ToList();
            // A modified parameter counts as added when its Id is missing from the originals; with
            // an empty original list this block is skipped.
            if (originalIds.Any() && modifiedParameters.Any())
            {
                foreach (var addedParameter in modifiedParameters.Where(parameter => !originalIds.Contains(parameter.Id)))
                {
                    this.DetectAddedRestParameter(addedParameter, changes);
                }
            }
        }

        /// <summary>
        /// Records a new REST parameter with ToValue for name, data type and parameter type. REST
        /// parameters carry this third attribute, unlike SOAP and gRPC ones.
        /// </summary>
        private void DetectAddedRestParameter(RestServiceProcessParameter parameter, ServiceProcessChange changes)
        {
            var parameterChange = new ServiceParameterChange(parameter.Id, ChangeType.Add);
            changes.AddParameterChange(parameterChange);

            var nameAttrib = new ServiceParameterAttributeChange(ServiceParameterAttributeChangeIdType.Name, ChangeType.None) { ToValue = parameter.Name };
            parameterChange.AddAttributeChange(nameAttrib);

            var dataTypeAttrib = new ServiceParameterAttributeChange(ServiceParameterAttributeChangeIdType.DataType, ChangeType.None) { ToValue = parameter.DataType };
            parameterChange.AddAttributeChange(dataTypeAttrib);

            var parameterTypeAttrib = new ServiceParameterAttributeChange(ServiceParameterAttributeChangeIdType.ParameterType, ChangeType.None) { ToValue = parameter.ParameterType };
            parameterChange.AddAttributeChange(parameterTypeAttrib);
        }

        /// <summary>
        /// Records a removed REST parameter's name, data type and parameter type as FromValue.
        /// </summary>
        private void DetectDeletedRestParameter(RestServiceProcessParameter parameter, ServiceProcessChange changes)
        {
            var parameterChange = new ServiceParameterChange(parameter.Id, ChangeType.Delete);
            changes.AddParameterChange(parameterChange);

            var nameAttrib = new ServiceParameterAttributeChange(ServiceParameterAttributeChangeIdType.Name, ChangeType.None) { FromValue = parameter.Name };
            parameterChange.AddAttributeChange(nameAttrib);

            var dataTypeAttrib = new ServiceParameterAttributeChange(ServiceParameterAttributeChangeIdType.DataType, ChangeType.None) { FromValue = parameter.DataType };
            parameterChange.AddAttributeChange(dataTypeAttrib);

            var parameterTypeAttrib = new ServiceParameterAttributeChange(ServiceParameterAttributeChangeIdType.ParameterType, ChangeType.None) { FromValue = parameter.ParameterType };
            parameterChange.AddAttributeChange(parameterTypeAttrib);
        }

        /// <summary>
        /// Compares name and data type of a REST parameter on both sides. ParameterType is recorded
        /// on add and delete but is not compared here.
        /// </summary>
        private void DetectUpdatedRestParameter(ServiceParameterChange parameterChange, RestServiceProcessParameter originalParameter, RestServiceProcessParameter modifiedParameter, ServiceProcessChange changes)
        {
            if (parameterChange == null)
            {
                parameterChange = new ServiceParameterChange(originalParameter.Id, ChangeType.Update);
                changes.AddParameterChange(parameterChange);
            }

            var nameAttrib = parameterChange.GetAttributeChange(ServiceParameterAttributeChangeIdType.Name);
            if (nameAttrib == null && !object.Equals(originalParameter.Name, modifiedParameter.Name))
            {
                nameAttrib = new ServiceParameterAttributeChange(ServiceParameterAttributeChangeIdType.Name, ChangeType.None) { FromValue = originalParameter.Name };
                parameterChange.AddAttributeChange(nameAttrib);
            }

            if (nameAttrib != null)
            {
                nameAttrib.ToValue = modifiedParameter.Name;
            }

            var dataTypeAttrib = parameterChange.GetAttributeChange(ServiceParameterAttributeChangeIdType.DataType);
            if (dataTypeAttrib == null && !object.Equals(originalParameter.DataType, modifiedParameter.DataType))
            {
                dataTypeAttrib = new ServiceParameterAttributeChange(ServiceParameterAttributeChangeIdType.DataType, ChangeType.Update) { FromValue = originalParameter.DataType };
                parameterChange.AddAttributeChange(dataTypeAttrib);
            }

            if (dataTypeAttrib != null)
            {
                dataTypeAttrib.ToValue = modifiedParameter.DataType;
            }
        }

        /// <summary>
        /// View cleanup acts on the container's model-level attribute changes, such as the name
        /// change from DetectModelChanges. Diagram node changes are left untouched.
        /// </summary>
        private void RemoveUnnecessaryViewModelAttributeChanges(ViewChange workingChange)
        {
            foreach (var attribChange in workingChange.ModelAttributeChanges.ToList())
            {
                // Applies the same rule as the other cleanups: both null, or both non-null and
                // equal, means the attribute recorded no real change.
                if ((attribChange.FromValue == null && attribChange.ToValue == null) ||
                    (attribChange.FromValue != null && attribChange.ToValue != null && object.Equals(attribChange.FromValue, attribChange.ToValue)))
                {
                    workingChange.RemoveModelAttributeChange(attribChange);
                }
            }
        }

        /// <summary>
        /// Views compare their name and diagram nodes; DetectChanges then prunes only their
        /// model-level attributes.
        /// </summary>
        private ViewChange DetectViewChanges(IViewDefinition originalModel, IViewDefinition modifiedModel, Identifier modelId, ChangeType changeType)
        {
            var changes = new ViewChange(modelId, changeType);
            this.DetectModelChanges(originalModel, modifiedModel, changes);
            this.DetectViewElementNodeChanges(originalModel, modifiedModel, changes);
            return changes;
        }

        /// <summary>
        /// Element packs share the node comparison with views but get no cleanup pass in
        /// DetectChanges.
        /// </summary>
        private ElementPackChange DetectElementPackChanges(IViewElementPackDefinition originalModel, IViewElementPackDefinition modifiedModel, Identifier modelId, ChangeType changeType)
        {
            var changes = new ElementPackChange(modelId, changeType);
            this.DetectModelChanges(originalModel, modifiedModel, changes);
            this.DetectViewElementNodeChanges(originalModel, modifiedModel, changes);
            return changes;
        }

        /// <summary>
        /// Cleanup for process changes. Parameter attribute pairs that are equal or both null are
        /// dropped, then any parameter change left with no items is removed.
        /// </summary>
        private void RemoveUnnecessaryProcessChanges(ProcessChange workingChange)
        {
            foreach (var parameterChange in workingChange.ParameterChanges)
            {
                foreach (var attribChange in parameterChange.AttributeChanges.ToList())
                {
                    if ((attribChange.FromValue == null && attribChange.ToValue == null) ||
                        (attribChange.FromValue != null && attribChange.ToValue != null && object.Equals(attribChange.FromValue, attribChange.ToValue)))
                    {
                        parameterChange.RemoveAttributeChange(attribChange);
                    }
                }

                // An Update parameter change whose attributes all matched ends up empty, so it is
                // removed here rather than reported as a change.
                if (parameterChange.ChangeItems.IsNullOrEmpty())
                {
                    workingChange.RemoveParameterChange(parameterChange);
                }
            }
        }

        /// <summary>
        /// Cleanup shared by SOAP, REST and gRPC service processes, pruning parameter attribute
        /// pairs and then empty parameter changes.
        /// </summary>
        private void RemoveUnnecessaryServiceChanges(ServiceProcessChange workingChange)
        {
            foreach (var parameterChange in workingChange.ParameterChanges)
            {
                foreach (var attribChange in parameterChange.AttributeChanges.ToList())
                {
                    if ((attribChange.FromValue == null && attribChange.ToValue == null) ||
                        (attribChange.FromValue != null && attribChange.ToValue != null && object.Equals(attribChange.FromValue, attribChange.ToValue)))
                    {
                        parameterChange.RemoveAttributeChange(attribChange);
                    }
                }

                if (parameterChange.ChangeItems.IsNullOrEmpty())
                {
                    workingChange.RemoveParameterChange(parameterChange);
                }
            }
        }

        /// <summary>
        /// Cleanup for external processes, pruning parameter attribute pairs and then any parameter
        /// change left empty.
        /// </summary>
        private void RemoveUnnecessaryExternalProcessChanges(ExternalProcessChange workingChange)
        {
            foreach (var parameterChange in workingChange.ParameterChanges)
            {
                foreach (var attribChange in parameterChange.AttributeChanges.ToList())
                {
                    if ((attribChange.FromValue == null && attribChange.ToValue == null) ||
                        (attribChange.FromValue != null && attribChange.ToValue != null && object.Equals(attribChange.FromValue, attribChange.ToValue)))
                    {
                        parameterChange.RemoveAttributeChange(attribChange);
                    }
                }

                if (parameterChange.ChangeItems.IsNullOrEmpty())
                {
                    workingChange.RemoveParameterChange(parameterChange);
                }
            }
        }
        #endregion
    }
}
