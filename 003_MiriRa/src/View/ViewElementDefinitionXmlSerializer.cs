/*
 * Converts view element definitions to and from an XML document whose root element is
 * ViewElementDefinition, with readers and writers that mirror each other section by section.
 * Deserialize builds the definition from the root attributes, resolves the BasedOn reference, then
 * fills properties, web config, file properties, default values, scripts, UI actions, translation
 * keys, tags, editor fields and icons. It returns null rather than throwing when the base cannot
 * be resolved or the properties are invalid. The modelLoadContext field, set on every Deserialize
 * call, decides whether unknown models count as missing. Most optional sections are written only
 * when they carry data, so each loader treats an absent element as empty, null or false.
 */
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Configuration;
using Renravel.Common.Exception;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Project;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;
using System;
using System.Linq;
using System.Xml.Linq;

namespace MiriRa.View
{
    /// <summary>
    /// Serializes a xml string from a <see cref="IViewElementDefinition"/> and builds a <see cref="IViewElementDefinition"/> from xml.
    /// </summary>
    [UsedImplicitly]
    public class ViewElementDefinitionXmlSerializer : EntityPropertyContainerXmlSerializer, IViewElementDefinitionXmlSerializer
    {
        /// <summary>
        /// Load context of the most recent Deserialize call; the two-argument overload stores null
        /// here. It stays set until the next Deserialize call replaces it, and Serialize neither
        /// reads nor changes it. While it is null, IsMissingModel always returns false and
        /// CreateMissingModel always returns null, so no placeholder models are created and
        /// VerifyModelIsKnown never throws.
        /// </summary>
        private ModelLoadContext modelLoadContext;

        /// <summary>
        /// Occurs when a model is dependent on an unprocessed model.
        /// </summary>
        public event EventHandler<UnprocessedDependencyEventArgs> UnprocessedDependency;

        /// <summary>
        /// Deserializes the specified serialized view element definition.
        /// </summary>
        /// <param name="serializedViewElementDefinition">The serialized view element definition.</param>
        /// <param name="libraryDco">The library.</param>
        /// <returns>The view element definition.</returns>
        public IViewElementDefinition Deserialize(XDocument serializedViewElementDefinition, LibraryDco libraryDco)
        {
            try
            {
                // Passing a null context means an unresolved BasedOn reference is never treated as
                // missing. AssignBasedOnElementDefinition then raises UnprocessedDependency and
                // this call returns null instead of building a placeholder base.
                return this.Deserialize(serializedViewElementDefinition, libraryDco, null);
            }
            catch (Exception exception)
            {
                // The name lookup is handed to ExceptionLogger.Try rather than called directly,
                // because the failure being logged may itself be a missing root element or a
                // missing ViewElementName attribute.
                string viewElementName = ExceptionLogger.Try(() => serializedViewElementDefinition.RequiredElement("ViewElementDefinition").RequiredAttribute<string>("ViewElementName"));
                ExceptionLogger.LogException(exception, "deserializing view element named [{0}]", viewElementName);

                // The bare throw rethrows the original exception with its stack trace. The
                // three-argument overload logs and rethrows too, so a failure raised inside it is
                // logged once there and once here.
                throw;
            }
        }

        /// <summary>
        /// Serializes the specified view element definition.
        /// </summary>
        /// <param name="viewElementToSerialize">The view element definition to serialize.</param>
        /// <returns>The serialized view element definition.</returns>
        public XDocument Serialize(IViewElementDefinition viewElementToSerialize)
        {
            try
            {
                // The argument check sits inside the try, so whatever it throws also passes
                // through the logging catch below before reaching the caller.
                Guard.NullArgument(viewElementToSerialize, nameof(viewElementToSerialize));

                // A failure while building the tree arrives here already wrapped by
                // GenerateViewElementDefinitionElement in a SerializationException that names the
                // element and its ID.
                return new XDocument(this.GenerateViewElementDefinitionElement(viewElementToSerialize));
            }
            catch (Exception exception)
            {
                // The definition is formatted into the message through its string conversion, so
                // the log shows whatever the definition's ToString returns.
                ExceptionLogger.LogException(exception, "serializing view element [{0}]", viewElementToSerialize);

                throw;
            }
        }

        /// <summary>
        /// Deserializes the specified serialized view element definition.
        /// </summary>
        /// <param name="serializedViewElementDefinition">The serialized view element definition.</param>
        /// <param name="libraryDco">The library.</param>
        /// <param name="modelLoadContext">The model load context.</param>
        /// <returns>The view element definition.</returns>
        public IViewElementDefinition Deserialize(XDocument serializedViewElementDefinition, LibraryDco libraryDco, ModelLoadContext modelLoadContext)
        {
            try
            {
                // The context must be stored before anything else runs, because
                // AssignBasedOnElementDefinition and the base-class property loading consult it
                // through IsMissingModel, VerifyModelIsKnown and CreateMissingModel during this
                // same call.
                this.modelLoadContext = modelLoadContext;

                XElement root = serializedViewElementDefinition.RequiredElement("ViewElementDefinition");

                // Builds the definition and its inner entity definition from the root attributes
                // alone; nothing from the child sections is read yet.
                ViewElementDefinition viewElementDefinition = this.LoadViewElementMetaData(root, libraryDco);
                // Serialize writes BasedOn as an empty string when there is no base, so the
                // attribute is coerced to null before parsing. For example, BasedOn="" gives a
                // null identifier and no base lookup, while a non-empty value is parsed into an
                // Identifier.
                Identifier basedOnIdentifier = root.OptionalAttribute("BasedOn").CoerceEmptyStringToNull().IfNotNull(Identifier.Parse, null);

                // A false result means the base is neither loaded nor missing yet. The dependency
                // event has already been raised, and null tells the caller that this element could
                // not be built in this pass.
                if (!this.AssignBasedOnElementDefinition(basedOnIdentifier, libraryDco, viewElementDefinition.InnerEntityDefinition, viewElementDefinition))
                {
                    return null;
                }

                // Refresh runs only after BasedOn has been assigned and before any properties are
                // read, so whatever it recomputes sees the base definition.
                viewElementDefinition.Refresh();

                // An invalid properties section is reported through the out flag rather than by an
                // exception. The partly built definition is then dropped and null is returned.
                this.DeserializeEntityProperties(root.Element("Properties"), viewElementDefinition, out bool valid);
                if (!valid)
                {
                    return null;
                }

                // Web config entries copy DisplayName and Id from this definition, which
                // LoadViewElementMetaData has already set.
                this.LoadOptionalWebConfigInformation(root, viewElementDefinition);
                // File properties are looked up by name in Properties and depend on IsDownload
                // from the metadata, so this step must follow both the metadata load and
                // DeserializeEntityProperties.
                this.LoadFileUriProperties(root, viewElementDefinition);
                // Default values are matched against the managed properties by name. Entries whose
                // property is not found are dropped, which is why this runs after the properties
                // are loaded.
                viewElementDefinition.PropertyDefaultValues = this.LoadPropertiesDefaultValues(root, viewElementDefinition);
                // Returns null, not an empty collection, when the document has no
                // ExternalResources element; the writer uses that null to decide whether to write
                // the element.
                viewElementDefinition.ReferencedResources = this.LoadReferencedResources(root, libraryDco);
                viewElementDefinition.UiActions = this.LoadUiActions(root, libraryDco);
                viewElementDefinition.LocalTranslationKeys = this.LoadTranslationKeys(root);
                this.DeserializeTags(root, viewElementDefinition);
                // The editor section is required on load. Serialize always writes a
                // ViewElementEditor element, even with no display fields, so documents produced by
                // this class satisfy the requirement.
                viewElementDefinition.LocalDisplayFieldDetails = this.LoadEditor(root, viewElementDefinition);

                // Icons are optional and are read last; when the section is missing, DefaultIcon
                // and HoverIcon keep whatever the constructor set.
                this.LoadOptionalIcons(root, viewElementDefinition);

                return viewElementDefinition;
            }
            catch (Exception exception)
            {
                string viewElementName = ExceptionLogger.Try(() => serializedViewElementDefinition.RequiredElement("ViewElementDefinition").RequiredAttribute<string>("ViewElementName"));
                ExceptionLogger.LogException(exception, "deserializing view element named [{0}]", viewElementName);

                throw;
            }
        }

        /// <summary>
        /// Called when unprocessed dependency is detected.
        /// </summary>
        /// <param name="eventArgs"></param>
        protected override void OnUnprocessedDependency(UnprocessedDependencyEventArgs eventArgs)
        {
            // With no subscribers the null-conditional call does nothing, so an unprocessed
            // dependency is then only visible through the null result of Deserialize.
            this.UnprocessedDependency?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Create an entity that does not exist yet.
        /// </summary>
        /// <param name="modelId">the instance ID of the missing entity</param>
        /// <param name="libraryDco">library data carrier</param>
        /// <param name="baseModelDefinition">The model definition that is being sought.</param>
        /// <returns>entity placeholder or null when the model can't be created</returns>
        protected override IModelDefinition CreateMissingModel(Identifier modelId, LibraryDco libraryDco, IModelDefinition baseModelDefinition)
        {
            // Stays null, and is returned as null, when the current Deserialize call has no load
            // context.
            IViewElementDefinition missingViewElement = null;

            if (this.modelLoadContext != null)
            {
                // Only with a load context is a placeholder built through the view element
                // service, from the missing ID, the library and the base definition being sought.
                missingViewElement = ViewElementDefinitionService.Current.CreateMissingViewElement(modelId, libraryDco, baseModelDefinition);
            }

            return missingViewElement;
        }

        /// <summary>
        /// Add a child entity property to the specified entity.
        /// We do not support this on any other entity than a an entity definition.
        /// </summary>
        /// <param name="currentModelDefinition">current model definition</param>
        /// <param name="propertyName">property name</param>
        /// <param name="identifier">identifier</param>
        /// <param name="childEntityId">child entity ID</param>
        /// <param name="isList">true when the property in a list child entity</param>
        /// <param name="isOverride">true when the property is an override</param>
        /// <param name="overrideMapping">The possible kind of property override.</param>
        protected override bool AddChildEntityProperty(IPropertiesProviderModelDefinition currentModelDefinition, string propertyName, Identifier identifier, Identifier childEntityId, bool isList, bool isOverride, OverrideMapping overrideMapping)
        {
            // Always throws, so any child entity property in a view element's serialized
            // properties makes deserialization fail; the failure is logged and rethrown by
            // Deserialize.
            throw new NotSupportedException("Child entity properties are not supported on view elements.");
        }

        /// <summary>
        /// When a reference to a certain model can't be found this method can create a missing model on the fly.
        /// </summary>
        /// <param name="modelId">The Identifier of the model that can't be found.</param>
        /// <param name="context">When a reference inside the model definition could not be found.</param>
        /// <param name="processingModel">The name of the model that is being processed while the error occurred.</param>
        /// <exception cref="MissingDependencyException">When no model could be found.</exception>
        protected override void VerifyModelIsKnown(Identifier modelId, string context, string processingModel)
        {
            // Throws only when a load context is present and does not know the model. Without a
            // context IsMissingModel is false, so this check always passes.
            if (this.IsMissingModel(modelId))
            {
                throw new MissingDependencyException(modelId, $"Cannot find an model with the ID {modelId} ({context}) while processing {processingModel}");
            }
        }

        /// <summary>
        /// Determines if the specified model id points to unprocessed model.
        /// </summary>
        /// <param name="modelId">The model Identifier.</param>
        /// <returns>true when the model definition could not be found.</returns>
        protected override bool IsMissingModel(Identifier modelId)
        {
            bool isMissing = false;

            // Both conditions are needed: with no context every model counts as not missing, and
            // with a context only models the context does not know count as missing.
            if (this.modelLoadContext != null && !this.modelLoadContext.IsKnownModel(modelId))
            {
                isMissing = true;
            }

            return isMissing;
        }

        /// <summary>
        /// Writes the four optional child groups of one display field: field options, editor
        /// parameters, behavior parameters and default property values. Each group is written only
        /// when it has entries, and FillViewElementDisplayFieldFromElement treats an absent group
        /// as empty, so both forms load the same way.
        /// </summary>
        private static void AddViewElementDisplayFieldToElement(ViewElementDisplayField viewElementDisplayField, XElement viewElement)
        {
            // Only the field's own local options are written, not any it may take from elsewhere.
            if (viewElementDisplayField.LocalViewElementDisplayFieldOptions.Any())
            {
                XElement fieldOptionsEl = new XElement("FieldOptions");
                viewElement.Add(fieldOptionsEl);

                foreach (ViewElementDisplayFieldOption fieldOption in viewElementDisplayField.LocalViewElementDisplayFieldOptions)
                {
                    // DisplayName is always written here, even when it equals Value; on load a
                    // missing DisplayName falls back to Value.
                    fieldOptionsEl.Add(new XElement(
                        "FieldOption",
                        new XAttribute("DisplayName", fieldOption.DisplayName),
                        new XAttribute("Value", fieldOption.Value)));
                }
            }

            if (viewElementDisplayField.LocalViewElementDisplayFieldEditorParameters.Any())
            {
                XElement editorParametersEl = new XElement("EditorParameters");
                viewElement.Add(editorParametersEl);

                foreach (ViewElementDisplayFieldEditorParameter editorParameter in viewElementDisplayField.LocalViewElementDisplayFieldEditorParameters)
                {
                    editorParametersEl.Add(new XElement(
                        "EditorParameter",
                        new XAttribute("Key", editorParameter.Key),
                        new XAttribute("Value", editorParameter.Value)));
                }
            }

            // Each behavior parameter is written in one of two shapes chosen by IsDynamic, and the
            // reader tells them apart only by which attributes are present.
            if (viewElementDisplayField.BehaviorParameters.Any())
            {
                XElement behaviorParametersEl = new XElement("BehaviorParameters");
                viewElement.Add(behaviorParametersEl);

                foreach (ViewElementDisplayFieldBehaviorParameter behaviorParameter in viewElementDisplayField.BehaviorParameters)
                {
                    XElement parameterEl = new XElement(
                        "BehaviorParameter",
                        new XAttribute("ParameterType", behaviorParameter.ParameterType),
                        new XAttribute("IsOptional", behaviorParameter.IsOptional),
                        new XAttribute("SendUiParameters", behaviorParameter.SendUiParameters));

                    // Dynamic parameters store the IDs of a name provider and a data type provider
                    // plus IsList, and no ParameterName. Because ParameterName is absent, only the
                    // dynamic branch of the reader applies to them.
                    if (behaviorParameter.IsDynamic)
                    {
                        parameterEl.Add(new XAttribute("ParameterNameProvider", behaviorParameter.VariableNameProviderId));
                        parameterEl.Add(new XAttribute("DataTypeProvider", behaviorParameter.DataTypeProviderId));
                        parameterEl.Add(new XAttribute("IsList", behaviorParameter.IsList));
                    }
                    else
                    {
                        // Static parameters store a fixed name and the ID of their data type. The
                        // reader resolves that ID back to a type definition through
                        // TypeDefinitionService.
                        parameterEl.Add(new XAttribute("ParameterName", behaviorParameter.ParameterName));
                        parameterEl.Add(new XAttribute("ParameterDataType", behaviorParameter.ParameterDataType.Id));
                    }

                    behaviorParametersEl.Add(parameterEl);
                }
            }

            // only save defaults when needed since these are backwards compatible.
            if (viewElementDisplayField.LocalDefaultValues.Any())
            {
                XElement defaultValueEl = new XElement("DefaultPropertyValues");
                viewElement.Add(defaultValueEl);

                foreach (ViewElementDisplayFieldPropertyDefaultValue defaultValue in viewElementDisplayField.LocalDefaultValues)
                {
                    // IsExplicit is always written, as "true" or "false"; the reader defaults it
                    // to false when the attribute is absent.
                    defaultValueEl.Add(new XElement(
                        "PropertyValue",
                        new XAttribute("Property", defaultValue.PropertyName),
                        new XAttribute("Value", defaultValue.DefaultValue),
                        new XAttribute("IsExplicit", defaultValue.IsExplicit)
                    ));
                }
            }
        }

        /// <summary>
        /// Reads the four groups written by AddViewElementDisplayFieldToElement back into the field
        /// through its Add methods, in the same order they are written. Groups that are absent are
        /// skipped, and unknown child elements are ignored because each loop selects its children
        /// by element name.
        /// </summary>
        private static void FillViewElementDisplayFieldFromElement(XElement viewElement, ViewElementDisplayField viewElementDisplayField)
        {
            XElement editorOptionsEl = viewElement.Element("FieldOptions");
            if (editorOptionsEl != null)
            {
                foreach (XElement optionEl in editorOptionsEl.Elements("FieldOption"))
                {
                    string value = optionEl.RequiredAttribute<string>("Value");
                    // DisplayName falls back to Value: for example, a FieldOption with only
                    // Value="a" produces an option whose display name and value are both "a".
                    string displayName = optionEl.OptionalAttribute("DisplayName", value);
                    viewElementDisplayField.AddOption(new ViewElementDisplayFieldOption(displayName, value));
                }
            }

            XElement editorParameterEl = viewElement.Element("EditorParameters");
            if (editorParameterEl != null)
            {
                // Both Key and Value are required attributes here, unlike field options, where
                // only Value is required.
                foreach (XElement parameterEl in editorParameterEl.Elements("EditorParameter"))
                {
                    string key = parameterEl.RequiredAttribute<string>("Key");
                    string value = parameterEl.RequiredAttribute<string>("Value");

                    viewElementDisplayField.AddEditorParameter(new ViewElementDisplayFieldEditorParameter(key, value));
                }
            }

            XElement behaviorParameterEl = viewElement.Element("BehaviorParameters");
            if (behaviorParameterEl != null)
            {
                foreach (XElement parameterEl in behaviorParameterEl.Elements("BehaviorParameter"))
                {
                    // ParameterType holds the name of a VariableType value, as written from the
                    // enum by the serializer, and is converted back to that enum.
                    VariableType variableType = parameterEl.RequiredAttribute<string>("ParameterType").ToEnum<VariableType>();
                    bool isOptional = parameterEl.RequiredAttribute<bool>("IsOptional");
                    // IsOptional is required, while SendUiParameters defaults to false so that
                    // parameters written without it still load.
                    bool sendUiParameters = parameterEl.OptionalAttribute<bool>("SendUiParameters", false);

                    string parameterName = parameterEl.OptionalAttribute("ParameterName");
                    // A non-empty ParameterName marks a static parameter, whose data type ID is
                    // then required.
                    if (!parameterName.IsNullOrEmpty())
                    {
                        // The resolved type is passed on as returned by the service; no check is
                        // made here for a type that cannot be found.
                        ITypeDefinition parameterDataType = TypeDefinitionService.Current.FindById(Identifier.Parse(parameterEl.RequiredAttribute("ParameterDataType")));

                        viewElementDisplayField.AddBehaviorParameter(parameterName, parameterDataType, variableType, isOptional, sendUiParameters);
                    }

                    string variableNameProviderId = parameterEl.OptionalAttribute("ParameterNameProvider");
                    string dataTypeProviderId = parameterEl.OptionalAttribute("DataTypeProvider");
                    // The dynamic form needs both provider IDs. The static and dynamic checks are
                    // independent, so an element carrying both sets of attributes would add one
                    // parameter of each kind, and one carrying neither adds nothing.
                    if (!variableNameProviderId.IsNullOrEmpty() && !dataTypeProviderId.IsNullOrEmpty())
                    {
                        // IsList is read only for dynamic parameters, matching the writer, which
                        // emits it only in the dynamic shape.
                        bool isList = parameterEl.OptionalAttribute("IsList", false);

                        viewElementDisplayField.AddDynamicBehaviorParameter(Identifier.Parse(variableNameProviderId), Identifier.Parse(dataTypeProviderId), variableType, isList, isOptional, sendUiParameters);
                    }
                }
            }

            XElement defaultValueEl = viewElement.Element("DefaultPropertyValues");
            if (defaultValueEl != null)
            {
                foreach (XElement defaultValue in defaultValueEl.Elements("PropertyValue"))
                {
                    string name = defaultValue.RequiredAttribute("Property");
                    string value = defaultValue.RequiredAttribute("Value");
                    // Property and Value are required for each default value, while IsExplicit
                    // defaults to false.
                    bool isExplicit = defaultValue.OptionalAttribute("IsExplicit", false);

                    viewElementDisplayField.AddDefaultPropertyValue(name, value, isExplicit);
                }
            }
        }

        /// <summary>
        /// Reads the root attributes and the Description element and creates the
        /// ViewElementDefinition with a freshly made ViewElementEntityDefinition that shares its
        /// name, ID, library and namespace. Flags that are absent default to false, so documents
        /// written before a flag existed still load.
        /// </summary>
        private ViewElementDefinition LoadViewElementMetaData(XElement root, LibraryDco libraryDco)
        {
            // The name and the ID are the only required root attributes; a missing one makes the
            // load fail, and the failure is logged by Deserialize.
            string viewElementName = root.RequiredAttribute("ViewElementName");
            string viewElementDisplayName = root.OptionalAttribute("DisplayName");
            string namespaceExtension = root.OptionalAttribute("NamespaceExtension");
            Identifier viewElementId = Identifier.Parse(root.RequiredAttribute("ViewElementId"));
            bool isSystemElement = root.OptionalAttribute<bool>("IsSystem", false);
            bool isBuiltInElement = root.OptionalAttribute<bool>("IsBuiltIn", false);
            bool isIgnoredOnPreview = root.OptionalAttribute("IsIgnoredOnPreview", false);
            bool isAutoReferenced = root.OptionalAttribute("IsAutoReferenced", false);
            bool isValueProvider = root.OptionalAttribute<bool>("IsValueProvider", false);
            bool isDownloadableElement = root.OptionalAttribute<bool>("IsDownload", false);

            // Behavior
            Identifier behaviorParameterDataTypeId = root.OptionalAttribute("BehaviorParameterDataType").CoerceEmptyStringToNull().IfNotNull(Identifier.Parse, null);
            bool parameterDataTypeFromRelatedEntity = root.OptionalAttribute<bool>("ParameterDataTypeFromRelatedEntity");
            bool isListBehaviorParameterDataType = root.OptionalAttribute<bool>("IsListBehaviorParameterDataType");

            // The namespace is built from the optional extension and the library wrapped in a
            // LazyLibraryDefinition, tagged as a view element namespace.
            NamespaceInfo viewElementNamespace = new NamespaceInfo(namespaceExtension, new LazyLibraryDefinition(libraryDco), ModelType.ViewElement);

            // The writer always emits a Description element, which is empty when there is no
            // description, so an empty value is expected here.
            string viewElementDescription = root.OptionalElement<string>("Description");

            ViewElementEntityDefinition viewElementEntityDefinition = new ViewElementEntityDefinition(viewElementName, viewElementId, libraryDco, viewElementNamespace);

            ViewElementDefinition viewElementDefinition = new ViewElementDefinition(
                viewElementName,
                viewElementId,
                libraryDco,
                viewElementNamespace,
                viewElementEntityDefinition)
                                          {
                                              IsSystemElement = isSystemElement,
                                              IsBuiltInElement = isBuiltInElement,
                                              IsLocalIgnoredOnPreview = isIgnoredOnPreview,
                                              IsAutoReferenced = isAutoReferenced,
                                              IsLocalValueProvider = isValueProvider,
                                              ViewElementDisplayName = viewElementDisplayName,
                                              ParameterDataTypeFromRelatedEntity = parameterDataTypeFromRelatedEntity,
                                              IsLocalListTypeBehaviorParameter = isListBehaviorParameterDataType,
                                              IsDownload = isDownloadableElement
                                          };

            // An empty description is not assigned, which leaves the value the constructor set
            // untouched.
            if (viewElementDescription.IsNotEmpty())
            {
                viewElementDefinition.Description = viewElementDescription;
            }

            if (behaviorParameterDataTypeId != null)
            {
                // The behavior parameter type is resolved through TypeDefinitionService only when
                // an ID is present; an empty attribute was coerced to null above and skips this
                // lookup.
                viewElementDefinition.LocalBehaviorParameterDataType = TypeDefinitionService.Current.FindById(behaviorParameterDataTypeId);
            }

            return viewElementDefinition;
        }

        /// <summary>
        /// Resolves the three file-related properties by matching attribute values against property
        /// names. It does nothing unless the definition is downloadable, so these properties are
        /// left unset for other elements.
        /// </summary>
        private void LoadFileUriProperties(XElement root, IViewElementDefinition viewElementDefinition)
        {
            if (!viewElementDefinition.IsDownload)
            {
                return;
            }

            // FirstOrDefault takes the first property whose name matches, or null when none does.
            // The attribute is read again for each property compared, because the lambda calls
            // OptionalAttribute each time.
            viewElementDefinition.FileNamesProperty = viewElementDefinition.Properties.FirstOrDefault(property => property.Name == root.OptionalAttribute("FileNamesProperty"));
            viewElementDefinition.FileDirectoryProperty = viewElementDefinition.Properties.FirstOrDefault(property => property.Name == root.OptionalAttribute("FileDirectoryProperty"));
            viewElementDefinition.FileFilterProperty = viewElementDefinition.Properties.FirstOrDefault(property => property.Name == root.OptionalAttribute("FileFilterProperty"));
        }

        /// <summary>
        /// Resolves the base definition and stores it in BasedOn. It returns true when there is no
        /// base or the base was found or created, and false only when the base is unknown and not
        /// missing, which tells Deserialize to stop.
        /// </summary>
        private bool AssignBasedOnElementDefinition(Identifier identifier, LibraryDco libraryDco, IEntityDefinition innerEntityDefinition, IViewElementDefinition viewElementDefinition)
        {
            if (identifier != null)
            {
                // The base is first looked up among definitions the service already knows.
                IViewElementDefinition basedOnViewElementDefinition = ViewElementDefinitionService.Current.FindById(identifier);

                if (basedOnViewElementDefinition == null)
                {
                    // Not found and not missing means it may still be loaded later: with no load
                    // context this branch is always taken, and with one it is taken when the
                    // context knows the model.
                    if (!this.IsMissingModel(identifier))
                    {
                        // The event carries this element's qualified name and the unresolved base
                        // ID as text, so a subscriber can retry after the base has loaded.
                        this.OnUnprocessedDependency(new UnprocessedDependencyEventArgs(innerEntityDefinition.QualifiedName, Convert.ToString(identifier)));
                        return false;
                    }

                    // For a missing base a placeholder is created. The as cast turns any result
                    // that is not a view element definition into null, which then becomes the
                    // BasedOn value.
                    basedOnViewElementDefinition = this.CreateMissingModel(identifier, libraryDco, null) as IViewElementDefinition;
                }

                viewElementDefinition.BasedOn = basedOnViewElementDefinition;
            }

            // Also reached with identifier null: an element without a base always continues
            // loading.
            return true;
        }

        /// <summary>
        /// Reads the optional Icons section. Serialize writes it only when both icons exist, which
        /// is why both inner elements are required once the section is present.
        /// </summary>
        private void LoadOptionalIcons(XElement root, IViewElementDefinition viewElementDefinition)
        {
            // This finds the first direct child element named Icons; deeper Icons elements are not
            // considered.
            XElement iconElement = root.Nodes().OfType<XElement>().FirstOrDefault(element => element.Name == "Icons");

            if (iconElement != null)
            {
                string base64Bitmap;

                // An icon is set only when its element holds a CDATA value; otherwise the property
                // keeps its previous value.
                if (iconElement.RequiredElement("DefaultIcon").TryGetCDataValue(out base64Bitmap))
                {
                    viewElementDefinition.DefaultIcon = BitmapUtil.CreateFromBase64(base64Bitmap);
                }

                string base64CompressedBitmap;

                if (iconElement.RequiredElement("HoverIcon").TryGetCDataValue(out base64CompressedBitmap))
                {
                    viewElementDefinition.HoverIcon = BitmapUtil.CreateFromBase64(base64CompressedBitmap);
                }
            }
        }

        /// <summary>
        /// Builds the root element: fixed attributes first, then optional attributes added only
        /// when they differ from their load-time defaults, then the child sections. The reader
        /// finds every child by name, so this order sets the document layout but not what loads.
        /// </summary>
        private XElement GenerateViewElementDefinitionElement(IViewElementDefinition viewElementToSerialize)
        {
            try
            {
                // These attributes and the Description element are always written. IsValueProvider
                // and the other optional flags are appended below only when true.
                XElement element = new XElement(
                    "ViewElementDefinition",
                    new XAttribute("ViewElementName", viewElementToSerialize.Name),
                    new XAttribute("ViewElementId", viewElementToSerialize.Id),
                    new XAttribute("BasedOn", viewElementToSerialize.BasedOn.IfNotNull(definition => Convert.ToString(definition.Id), string.Empty)),
                    new XAttribute("IsSystem", viewElementToSerialize.IsSystemElement),
                    new XAttribute("IsBuiltIn", viewElementToSerialize.IsBuiltInElement),
                    new XAttribute("IsIgnoredOnPreview", viewElementToSerialize.IsLocalIgnoredOnPreview),
                    new XAttribute("IsAutoReferenced", viewElementToSerialize.IsAutoReferenced),
                    new XElement("Description", viewElementToSerialize.Description.CoerceEmptyStringToNull()));

                // Written only when true, because the reader defaults a missing IsValueProvider to
                // false.
                if (viewElementToSerialize.IsLocalValueProvider)
                {
                    element.Add(new XAttribute("IsValueProvider", viewElementToSerialize.IsLocalValueProvider));
                }

                // The extension attribute is added only when the namespace exists and its
                // NamespaceExtensionRoot is non-empty; otherwise the reader gets no extension for
                // the NamespaceInfo.
                if (viewElementToSerialize.Namespace != null && viewElementToSerialize.Namespace.NamespaceExtensionRoot.IsNotEmpty())
                {
                    element.Add(new XAttribute("NamespaceExtension", viewElementToSerialize.Namespace.NamespaceExtension));
                }

                // DisplayName is omitted when empty, and the reader then receives the
                // OptionalAttribute result for a missing attribute.
                if (!viewElementToSerialize.ViewElementDisplayName.IsEmpty())
                {
                    element.Add(new XAttribute("DisplayName", viewElementToSerialize.ViewElementDisplayName));
                }

                // Serializing requires the concrete ViewElementDefinition type. Any other
                // implementation fails here with an InvalidCastException, which the catch below
                // wraps in a SerializationException.
                ITypeDefinition behaviorParameterDataType = ((ViewElementDefinition)viewElementToSerialize).LocalBehaviorParameterDataType;
                if (behaviorParameterDataType != null)
                {
                    element.Add(new XAttribute("BehaviorParameterDataType", behaviorParameterDataType.Id));
                }

                // Like the other flags, these two are written only when true, matching the false
                // the reader assumes when they are absent.
                if (viewElementToSerialize.ParameterDataTypeFromRelatedEntity)
                {
                    element.Add(new XAttribute("ParameterDataTypeFromRelatedEntity", true));
                }

                if (viewElementToSerialize.IsLocalListTypeBehaviorParameter)
                {
                    element.Add(new XAttribute("IsListBehaviorParameterDataType", true));
                }

                this.AddOptionalWebConfigInformation(viewElementToSerialize, element);
                // File property names are written as root attributes, so LoadFileUriProperties
                // reads them from the root rather than from a child element.
                this.AddOptionalFileUriInformation(viewElementToSerialize, element);

                XElement propertiesElement = new XElement("Properties");

                // Entity properties go into their own Properties element, which Deserialize passes
                // to DeserializeEntityProperties.
                this.SerializeEntityProperties(viewElementToSerialize, propertiesElement);

                element.Add(propertiesElement);

                this.AddOptionalPropertyDefaultValues(viewElementToSerialize, element);
                this.AddOptionalReferencedResources(viewElementToSerialize, element);
                this.AddOptionalUiActions(viewElementToSerialize, element);
                // Always adds a ViewElementEditor element, which LoadEditor requires.
                this.GenerateViewElementDefinitionDisplayFieldsElement(viewElementToSerialize, element);
                this.AddOptionalTranslationKeys(viewElementToSerialize, element);

                this.SerializeTags(viewElementToSerialize, element);

                this.AddOptionalIcons(viewElementToSerialize, element);

                return element;
            }
            catch (Exception exception)
            {
                // Every failure inside this method is wrapped with the element's qualified name
                // and ID, keeping the original exception as the inner exception.
                throw new System.Runtime.Serialization.SerializationException($"Error serializing entity [Name: {viewElementToSerialize.QualifiedName}] [ID: {viewElementToSerialize.Id}]", exception);
            }
        }

        /// <summary>
        /// Writes the WebConfig section only for elements that provide web config parameters. The
        /// section is written even when both of its lists are empty, and an empty section loads
        /// back with both lists unassigned.
        /// </summary>
        private void AddOptionalWebConfigInformation(IViewElementDefinition viewElementToSerialize, XElement element)
        {
            if (!viewElementToSerialize.IsWebConfigParameterProvider)
            {
                return;
            }

            XElement webConfigEl = new XElement("WebConfig");
            element.Add(webConfigEl);

            // Parameters and Maps are each emitted only when they have entries, so the reader
            // leaves the matching list unassigned when a child is absent.
            if (viewElementToSerialize.WebConfigParameters.IsNotEmpty())
            {
                this.AddWebConfigParameters(viewElementToSerialize, webConfigEl);
            }

            if (viewElementToSerialize.WebConfigMimeMaps.IsNotEmpty())
            {
                this.AddWebConfigMimeMaps(viewElementToSerialize, webConfigEl);
            }
        }

        /// <summary>
        /// Each parameter becomes a Parameter element whose text is the parameter name, with
        /// IsValueRequired written as an attribute.
        /// </summary>
        private void AddWebConfigParameters(IViewElementDefinition viewElementToSerialize, XElement targetElement)
        {
            XElement parameters = new XElement("Parameters");
            targetElement.Add(parameters);

            foreach (EnvironmentWebConfigParameter envParams in viewElementToSerialize.WebConfigParameters)
            {
                XElement parameter = new XElement("Parameter");
                parameters.Add(parameter);

                parameter.Value = envParams.ParameterName;
                // IsValueRequired is always written here; the reader defaults it to false when
                // absent.
                parameter.SetAttributeValue("IsValueRequired", envParams.IsValueRequired);
            }
        }

        /// <summary>
        /// Each mime map becomes a Map element carrying FileExtension and MimeType attributes.
        /// </summary>
        private void AddWebConfigMimeMaps(IViewElementDefinition viewElementToSerialize, XElement targetElement)
        {
            XElement mimeMaps = new XElement("Maps");
            targetElement.Add(mimeMaps);

            foreach (EnvironmentWebConfigMimeMap maps in viewElementToSerialize.WebConfigMimeMaps)
            {
                XElement parameter = new XElement("Map");
                mimeMaps.Add(parameter);

                // SetAttributeValue with a null value writes no attribute, so a map with a null
                // extension or type loses that attribute.
                parameter.SetAttributeValue("FileExtension", maps.FileExtension);
                parameter.SetAttributeValue("MimeType", maps.MimeType);
            }
        }

        /// <summary>
        /// Rebuilds the web config lists from the WebConfig section. Each list is replaced by a new
        /// one only when its child element exists, so an absent child leaves that list as the
        /// constructor set it.
        /// </summary>
        private void LoadOptionalWebConfigInformation(XElement root, ViewElementDefinition viewElementDefinition)
        {
            XElement webConfigEl = root.Element("WebConfig");
            if (webConfigEl != null)
            {
                XElement envParamsEl = webConfigEl.Element("Parameters");
                if (envParamsEl != null)
                {
                    viewElementDefinition.WebConfigParameters = new System.Collections.Generic.List<EnvironmentWebConfigParameter>();

                    foreach (XElement envParam in envParamsEl.Elements("Parameter"))
                    {
                        // The parameter name is the element's text, matching how
                        // AddWebConfigParameters writes it.
                        string value = envParam.Value;
                        bool valueRequired = envParam.OptionalAttribute("IsValueRequired", false);

                        // Every loaded parameter is tied to this element through its DisplayName
                        // and Id, with null passed as the second constructor argument.
                        EnvironmentWebConfigParameter environmentWebConfigParameter = new EnvironmentWebConfigParameter(value, null, viewElementDefinition.DisplayName, viewElementDefinition.Id, valueRequired);
                        viewElementDefinition.WebConfigParameters.Add(environmentWebConfigParameter);
                    }
                }

                XElement mimeMapsEl = webConfigEl.Element("Maps");
                if (mimeMapsEl != null)
                {
                    viewElementDefinition.WebConfigMimeMaps = new System.Collections.Generic.List<EnvironmentWebConfigMimeMap>();

                    foreach (XElement mimeMap in mimeMapsEl.Elements("Map"))
                    {
                        // Both map attributes are optional here, so a map that lost an attribute
                        // on write still loads.
                        string fileExtension = mimeMap.OptionalAttribute("FileExtension");
                        string mimeType = mimeMap.OptionalAttribute("MimeType");

                        EnvironmentWebConfigMimeMap environmentWebConfigMimeMap = new EnvironmentWebConfigMimeMap(fileExtension, mimeType, viewElementDefinition.DisplayName, viewElementDefinition.Id);
                        viewElementDefinition.WebConfigMimeMaps.Add(environmentWebConfigMimeMap);
                    }
                }
            }
        }

        /// <summary>
        /// Writes IsDownload and the names of the three file properties as root attributes. It
        /// writes nothing for elements that are not downloadable, which matches
        /// LoadFileUriProperties skipping them.
        /// </summary>
        private void AddOptionalFileUriInformation(IViewElementDefinition viewElementToSerialize, XElement element)
        {
            if (!viewElementToSerialize.IsDownload)
            {
                return;
            }

            // Only true is ever written; the reader treats a missing IsDownload as false.
            element.Add(new XAttribute("IsDownload", true));

            // Each file property is written only when set. When loading, LoadFileUriProperties
            // reads all three attributes whenever IsDownload is true, and a missing one yields null.
            if (viewElementToSerialize.FileNamesProperty != null)
            {
                element.Add(new XAttribute("FileNamesProperty", viewElementToSerialize.FileNamesProperty.Name));
            }

            if (viewElementToSerialize.FileDirectoryProperty != null)
            {
                element.Add(new XAttribute("FileDirectoryProperty", viewElementToSerialize.FileDirectoryProperty.Name));
            }

            if (viewElementToSerialize.FileFilterProperty != null)
            {
                element.Add(new XAttribute("FileFilterProperty", viewElementToSerialize.FileFilterProperty.Name));
            }
        }

        /// <summary>
        /// Builds the display field collection from the ViewElementEditor section in two passes:
        /// first every Field element becomes a ViewElementDisplayField, then each DataMapping Map
        /// element adds a value binding to the field it names. The map keyed by FieldName links the
        /// two passes.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<ViewElementDisplayField> LoadEditor(XElement root, IViewElementDefinition viewElementDefinition)
        {
            // Load editor
            XElement viewElementEditorElement = root.RequiredElement("ViewElementEditor");

            // Load Display Fields
            System.Collections.ObjectModel.ObservableCollection<ViewElementDisplayField> availableDisplayFields = new System.Collections.ObjectModel.ObservableCollection<ViewElementDisplayField>();

            // DisplayFields is absent when the element has no display fields, because the writer
            // emits it only when there is at least one.
            XElement displayFieldsEl = viewElementEditorElement.Element("DisplayFields");
            if (displayFieldsEl != null)
            {
                foreach (XElement displayFieldEl in displayFieldsEl.Elements("Field"))
                {
                    // FieldName and EditorType are required for each field; a missing one makes
                    // the whole load fail.
                    string fieldName = displayFieldEl.RequiredAttribute<string>("FieldName");
                    string editorType = displayFieldEl.RequiredAttribute<string>("EditorType");

                    // Label falls back to the field name: a Field with FieldName="Title" and no
                    // Label gets the label "Title".
                    string label = displayFieldEl.OptionalAttribute("Label", fieldName);
                    string groupingString = displayFieldEl.OptionalAttribute("Grouping");
                    bool affectsRender = displayFieldEl.OptionalAttribute("AffectsRender", false);
                    bool isLocalizable = displayFieldEl.OptionalAttribute("IsLocalizable", false);
                    // These flags default to false; SerializedFieldContainerProvider is written
                    // only when true.
                    bool serializedFieldContainerProvider = displayFieldEl.OptionalAttribute("SerializedFieldContainerProvider", false);

                    ViewElementDisplayField displayField = new ViewElementDisplayField(viewElementDefinition, fieldName, editorType, label, affectsRender, isLocalizable)
                    {
                        SerializedFieldContainerProvider = serializedFieldContainerProvider
                    };

                    if (groupingString.IsNotEmpty())
                    {
                        // Grouping is a comma-separated list: for example, "Layout,Style" becomes
                        // the two groups "Layout" and "Style", the reverse of the join the writer
                        // performs.
                        displayField.Grouping = groupingString.SplitString(',').ToArray();
                    }

                    // Descriptions come from optional CDATA children, which the writer emits only
                    // when non-empty.
                    displayField.LocalDescription = displayFieldEl.OptionalCDataElement("Description");
                    displayField.LocalDescriptionOptions = displayFieldEl.OptionalCDataElement("DescriptionOptions");

                    // Options, editor parameters, behavior parameters and default values are
                    // filled before the field is added to the collection.
                    FillViewElementDisplayFieldFromElement(displayFieldEl, displayField);

                    availableDisplayFields.Add(displayField);
                }
            }

            // ToDictionary throws an ArgumentException when two Field elements share a FieldName,
            // so field names must be unique within an element.
            System.Collections.Generic.Dictionary<string, ViewElementDisplayField> displayFieldsMap = availableDisplayFields.ToDictionary(displayField => displayField.FieldName);

            // Load fields data mapping
            XElement dataMappingEl = viewElementEditorElement.Element("DataMapping");
            if (dataMappingEl != null)
            {
                foreach (XElement mapEl in dataMappingEl.Elements("Map"))
                {
                    string fieldName = mapEl.RequiredAttribute<string>("FieldName");
                    string propertyPath = mapEl.RequiredAttribute<string>("PropertyPath");
                    string value = mapEl.OptionalAttribute("Value");

                    Guard.State(!displayFieldsMap.ContainsKey(fieldName), $"No field [{fieldName}] is defined but a mapping exists.");

                    // The dictionary indexer throws KeyNotFoundException when the Map names a
                    // field that no Field element defined. The binding keeps the property path,
                    // field name and optional value.
                    displayFieldsMap[fieldName].AddValueBinding(new ViewElementDisplayFieldValueBinding(propertyPath, fieldName, value));
                }
            }

            return availableDisplayFields;
        }

        /// <summary>
        /// Writes the ViewElementEditor section. The element itself is always written, while
        /// DisplayFields and DataMapping appear only when the element has local display fields.
        /// </summary>
        private void GenerateViewElementDefinitionDisplayFieldsElement(IViewElementDefinition viewElementToSerialize, XElement element)
        {
            XElement viewElementEditorElement = new XElement("ViewElementEditor");

            element.Add(viewElementEditorElement);

            // With no local display fields the editor element stays empty, which LoadEditor reads
            // back as an empty collection.
            if (viewElementToSerialize.LocalDisplayFieldDetails.Count > 0)
            {
                XElement displayFields = new XElement("DisplayFields");
                viewElementEditorElement.Add(displayFields);

                foreach (ViewElementDisplayField displayField in viewElementToSerialize.LocalDisplayFieldDetails)
                {
                    XElement displayFieldEl = new XElement(
                        "Field",
                        new XAttribute("FieldName", displayField.FieldName),
                        new XAttribute("EditorType", displayField.EditorType));

                    // Optional Label
                    if (displayField.Label.IsNotEmpty())
                    {
                        // An empty label is not written, and on load the label then falls back to
                        // the field name.
                        displayFieldEl.SetAttributeValue("Label", displayField.Label);
                    }

                    // Optional Grouping
                    if (displayField.Grouping.IsNotEmpty())
                    {
                        // Groups are joined with commas, so a group name containing a comma would
                        // be split into two groups on load.
                        displayFieldEl.SetAttributeValue("Grouping", displayField.Grouping.JoinString(','));
                    }

                    // AffectsRender and IsLocalizable are always written, unlike
                    // SerializedFieldContainerProvider below.
                    displayFieldEl.SetAttributeValue("AffectsRender", displayField.AffectsRender);
                    displayFieldEl.SetAttributeValue("IsLocalizable", displayField.IsLocalizable);

                    if (displayField.SerializedFieldContainerProvider)
                    {
                        displayFieldEl.SetAttributeValue("SerializedFieldContainerProvider", displayField.SerializedFieldContainerProvider);
                    }

                    // Optional Description
                    if (displayField.LocalDescription.IsNotEmpty())
                    {
                        XElement descriptionEl = new XElement("Description");
                        descriptionEl.Add(new XCData(displayField.LocalDescription));

                        displayFieldEl.Add(descriptionEl);
                    }

                    // DescriptionOptions
                    if (displayField.LocalDescriptionOptions.IsNotEmpty())
                    {
                        XElement descriptionOptionsEl = new XElement("DescriptionOptions");
                        descriptionOptionsEl.Add(new XCData(displayField.LocalDescriptionOptions));

                        displayFieldEl.Add(descriptionOptionsEl);
                    }

                    // Adds the field's optional option, parameter and default-value groups as
                    // children of the Field element.
                    AddViewElementDisplayFieldToElement(displayField, displayFieldEl);

                    displayFields.Add(displayFieldEl);
                }

                // Field data mapping
                XElement dataMappingEl = new XElement("DataMapping");
                // DataMapping is written whenever there are display fields, even if no field has a
                // binding.
                viewElementEditorElement.Add(dataMappingEl);

                // Bindings of all fields are written into one flat list. Each Map carries its
                // FieldName, which LoadEditor uses to route it back to the right field.
                foreach (ViewElementDisplayFieldValueBinding displayFieldsData in viewElementToSerialize.LocalDisplayFieldDetails.SelectMany(item => item.LocalFieldDetailValueBindings))
                {
                    XElement dataMap = new XElement(
                        "Map",
                        new XAttribute("FieldName", displayFieldsData.FieldName),
                        new XAttribute("PropertyPath", displayFieldsData.PropertyPath));

                    // SetAttributeValue with null writes no attribute, so a binding without a
                    // value produces a Map without Value.
                    dataMap.SetAttributeValue("Value", displayFieldsData.Value);

                    dataMappingEl.Add(dataMap);
                }
            }
        }

        /// <summary>
        /// Reads the DefaultValues section into a new collection. Unlike the scripts and UI action
        /// loaders, it returns an empty collection rather than null when the section is absent.
        /// </summary>
        private EntityDefinitionPropertyDefaultValueCollection LoadPropertiesDefaultValues(XElement root, ViewElementDefinition viewElementDefinition)
        {
            EntityDefinitionPropertyDefaultValueCollection defaultValues = new EntityDefinitionPropertyDefaultValueCollection();

            XElement defaultValueElement = root.Element("DefaultValues");
            if (defaultValueElement != null)
            {
                foreach (XElement defaultValueEl in defaultValueElement.Elements("Property"))
                {
                    string propertyName = defaultValueEl.RequiredAttribute<string>("PropertyName");
                    string defaultValue = defaultValueEl.RequiredAttribute<string>("DefaultValue");

                    // Each entry is matched by name against the managed properties only.
                    EntityDefinitionProperty property = viewElementDefinition.Properties.ManagedProperties.FirstOrDefault(propertyItem => propertyItem.Name == propertyName);

                    // An entry naming a property that is not among the managed properties is
                    // dropped without an error.
                    if (property != null)
                    {
                        defaultValues.Add(new EntityDefinitionPropertyDefaultValue(viewElementDefinition, property, defaultValue));
                    }
                }
            }

            return defaultValues;
        }

        private void AddOptionalPropertyDefaultValues(IViewElementDefinition viewElementToSerialize, XElement root)
        {
            // The section is written only when there is at least one default value, so an empty
            // collection and a missing section load the same way.
            if (viewElementToSerialize.PropertyDefaultValues.Count > 0)
            {
                XElement defaultValueElement = new XElement("DefaultValues");
                root.Add(defaultValueElement);

                foreach (EntityDefinitionPropertyDefaultValue defaultValue in viewElementToSerialize.PropertyDefaultValues)
                {
                    defaultValueElement.Add(
                        new XElement(
                            "Property",
                            new XAttribute("PropertyName", defaultValue.Property.Name),
                            new XAttribute("DefaultValue", defaultValue.DefaultValue)));
                }
            }
        }

        /// <summary>
        /// Reads the script references from ExternalResources. It returns null when the element is
        /// absent and an empty collection when it is present without scripts, preserving the
        /// difference the writer makes between a null and an empty ReferencedResources.
        /// </summary>
        private ViewElementResourceReferenceCollection LoadReferencedResources(XElement root, LibraryDco libraryDco)
        {
            ViewElementResourceReferenceCollection externalResources = null;

            XElement externalResourcesElement = root.Element("ExternalResources");
            if (externalResourcesElement != null)
            {
                externalResources = new ViewElementResourceReferenceCollection();

                XElement scriptsElement = externalResourcesElement.Element("Scripts");
                if (scriptsElement != null)
                {
                    foreach (XElement scriptElement in scriptsElement.Elements("Script"))
                    {
                        // The script name is the element's text, as
                        // AddOptionalScriptResourceReferences writes it.
                        string resourceName = scriptElement.Value;
                        string resourceGroupName = scriptElement.OptionalAttribute("Group");
                        bool isComponentScript = scriptElement.OptionalAttribute("Component", false);
                        string resourceRelativePath = scriptElement.OptionalAttribute("RelativePath");

                        // Group and RelativePath may be missing, and Component defaults to false;
                        // the library is passed to each added reference.
                        externalResources.AddScriptResource(resourceName, resourceGroupName, isComponentScript, resourceRelativePath, libraryDco);
                    }
                }
            }

            return externalResources;
        }

        /// <summary>
        /// Reads every UiAction element with its optional inputs. It returns null when UiActions is
        /// absent, so a null collection and an empty one round-trip separately, as with the
        /// external resources.
        /// </summary>
        private ViewElementUiActionCollection LoadUiActions(XElement root, LibraryDco libraryDco)
        {
            ViewElementUiActionCollection uiActions = null;

            XElement uiActionsElement = root.Element("UiActions");
            if (uiActionsElement != null)
            {
                uiActions = new ViewElementUiActionCollection();

                foreach (XElement uiActionEl in uiActionsElement.Elements("UiAction"))
                {
                    ViewElementUiActionDefinition viewElementUiActionDefinition = new ViewElementUiActionDefinition(libraryDco)
                    {
                        Instruction = uiActionEl.OptionalAttribute("Instruction"),
                        Version = uiActionEl.OptionalAttribute("Version"),
                        PrePostProcessorTag = uiActionEl.OptionalAttribute("PrePostProcessorTag"),
                        Description = uiActionEl.OptionalCDataElement("Description")
                    };

                    // Each input kind is optional and is looked up by its element name, so their
                    // order inside Inputs does not matter and only the first element of each name
                    // is read.
                    XElement uiActionInputEl = uiActionEl.Element("Inputs");
                    if (uiActionInputEl != null)
                    {
                        XElement inputEl = uiActionInputEl.Element("ViewElementList");
                        if (inputEl != null)
                        {
                            viewElementUiActionDefinition.ViewElementListInput = new ViewElementUiActionInputDefinition(ViewElementUiActionInputType.ViewElementList)
                            {
                                Label = inputEl.OptionalCDataElement("Label"),
                                Description = inputEl.OptionalCDataElement("Description")
                            };
                        }

                        inputEl = uiActionInputEl.Element("ViewElement");
                        if (inputEl != null)
                        {
                            viewElementUiActionDefinition.ViewElementInput = new ViewElementUiActionInputDefinition(ViewElementUiActionInputType.ViewElement)
                            {
                                Label = inputEl.OptionalCDataElement("Label"),
                                Description = inputEl.OptionalCDataElement("Description")
                            };
                        }

                        inputEl = uiActionInputEl.Element("ElementNameList");
                        if (inputEl != null)
                        {
                            viewElementUiActionDefinition.ElementNameListInput = new ViewElementUiActionInputDefinition(ViewElementUiActionInputType.ElementNameList)
                            {
                                Label = inputEl.OptionalCDataElement("Label"),
                                Description = inputEl.OptionalCDataElement("Description")
                            };
                        }

                        inputEl = uiActionInputEl.Element("Value");
                        if (inputEl != null)
                        {
                            viewElementUiActionDefinition.ValueInput = new ViewElementUiActionInputDefinition(ViewElementUiActionInputType.Value)
                            {
                                Label = inputEl.OptionalCDataElement("Label"),
                                Description = inputEl.OptionalCDataElement("Description")
                            };
                        }

                        inputEl = uiActionInputEl.Element("File");
                        if (inputEl != null)
                        {
                            viewElementUiActionDefinition.FileInput = new ViewElementUiActionInputDefinition(ViewElementUiActionInputType.File)
                            {
                                Label = inputEl.OptionalCDataElement("Label"),
                                Description = inputEl.OptionalCDataElement("Description")
                            };
                        }

                        inputEl = uiActionInputEl.Element("Files");
                        if (inputEl != null)
                        {
                            viewElementUiActionDefinition.FilesInput = new ViewElementUiActionInputDefinition(ViewElementUiActionInputType.Files)
                            {
                                Label = inputEl.OptionalCDataElement("Label"),
                                Description = inputEl.OptionalCDataElement("Description")
                            };
                        }

                        inputEl = uiActionInputEl.Element("BehaviorUiParameters");
                        if (inputEl != null)
                        {
                            // Behavior UI parameters carry only a BehaviorType, read from CDATA,
                            // and no label or description.
                            viewElementUiActionDefinition.BehaviorUiParameterListInput = new ViewElementUiActionInputDefinition(ViewElementUiActionInputType.BehaviorUiParameterList)
                            {
                                BehaviorType = inputEl.OptionalCDataElement("BehaviorType"),
                            };
                        }

                        inputEl = uiActionInputEl.Element("StaticUiParameters");
                        if (inputEl != null)
                        {
                            viewElementUiActionDefinition.StaticUiParameterListInput = new ViewElementUiActionInputDefinition(ViewElementUiActionInputType.StaticUiParameterList);

                            // Each UiParameter becomes a static parameter definition that is added
                            // to the list input created just above.
                            foreach (XElement staticParamEl in inputEl.Elements("UiParameter"))
                            {
                                ViewElementUiActionStaticUiParameterInputDefinition staticUiParameterInputDefinition = new ViewElementUiActionStaticUiParameterInputDefinition
                                {
                                    Name = staticParamEl.OptionalAttribute("Name"),
                                    EditorType = staticParamEl.OptionalAttribute("EditorType"),
                                    Label = staticParamEl.OptionalCDataElement("Label"),
                                    Description = staticParamEl.OptionalCDataElement("Description")
                                };

                                // Options are read only for the SelectBox editor type, the same
                                // condition under which AddStaticUiParameterElement writes them.
                                if (staticUiParameterInputDefinition.EditorType.Equals("SelectBox"))
                                {
                                    XElement optionsEl = staticParamEl.Element("Options");

                                    if (optionsEl != null)
                                    {
                                        System.Collections.ObjectModel.ObservableCollection<ViewElementDisplayFieldOption> options = new System.Collections.ObjectModel.ObservableCollection<ViewElementDisplayFieldOption>();

                                        foreach (XElement option in optionsEl.Elements("Option"))
                                        {
                                            string displayName = option.OptionalAttribute("DisplayName");
                                            string value = option.OptionalAttribute("Value");

                                            options.Add(new ViewElementDisplayFieldOption(displayName, value));
                                        }

                                        // Options are assigned only when at least one Option
                                        // element was read, so an empty Options element leaves the
                                        // property unset.
                                        if (options.IsNotEmpty())
                                        {
                                            staticUiParameterInputDefinition.Options = options.ToArray();
                                        }
                                    }
                                }

                                viewElementUiActionDefinition.StaticUiParameterListInput.AddStaticUiParameter(staticUiParameterInputDefinition);
                            }
                        }

                        inputEl = uiActionInputEl.Element("DynamicUiParameters");
                        if (inputEl != null)
                        {
                            viewElementUiActionDefinition.DynamicUiParameterListInput = new ViewElementUiActionInputDefinition(ViewElementUiActionInputType.DynamicUiParameterList)
                            {
                                IsUiParameterBuilderList = Convert.ToBoolean(inputEl.OptionalAttribute("IsUiParameterBuilderList")),
                                Label = inputEl.OptionalCDataElement("Label"),
                                AdditionalLabel = inputEl.OptionalCDataElement("AdditionalLabel"),
                                Description = inputEl.OptionalCDataElement("Description")
                            };
                        }
                    }

                    uiActions.Add(viewElementUiActionDefinition);
                }
            }

            return uiActions;
        }

        /// <summary>
        /// Reads the Key elements under TranslationKeys. It returns null when the section is absent
        /// and skips keys whose text is empty.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<TranslationKey> LoadTranslationKeys(XElement root)
        {
            System.Collections.ObjectModel.ObservableCollection<TranslationKey> translationKeys = null;

            XElement translationKeysElement = root.Element("TranslationKeys");

            if (translationKeysElement != null)
            {
                translationKeys = new System.Collections.ObjectModel.ObservableCollection<TranslationKey>();

                foreach (XElement translationKeyElement in translationKeysElement.Elements("Key"))
                {
                    if (translationKeyElement.Value.IsNotEmpty())
                    {
                        translationKeys.Add(new TranslationKey(translationKeyElement.Value));
                    }
                }
            }

            return translationKeys;
        }

        private void AddOptionalTranslationKeys(IViewElementDefinition viewElementToSerialize, XElement element)
        {
            // The section is written only when there are keys, so an empty key collection is saved
            // as no section and loads back as null.
            if (viewElementToSerialize.LocalTranslationKeys.IsNotEmpty())
            {
                XElement translationKeys = new XElement("TranslationKeys");

                element.Add(translationKeys);

                foreach (TranslationKey tk in viewElementToSerialize.LocalTranslationKeys)
                {
                    // Empty keys are skipped on write, just as the reader skips them on load.
                    if (tk.Key.IsNotEmpty())
                    {
                        XElement tkElement = new XElement("Key");

                        tkElement.Value = tk.Key;
                        translationKeys.Add(tkElement);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the Icons section only when both icons are set. A definition with just one icon
        /// saves no icons at all, which matches the reader requiring both children once Icons
        /// exists.
        /// </summary>
        private void AddOptionalIcons(IViewElementDefinition viewElementToSerialize, XElement element)
        {
            if (viewElementToSerialize.DefaultIcon != null && viewElementToSerialize.HoverIcon != null)
            {
                XElement icons = new XElement("Icons");

                // Each icon is converted to Base64 text by BitmapUtil and stored as CDATA, which
                // LoadOptionalIcons reads back through TryGetCDataValue.
                string defaultIconCompressedData = BitmapUtil.CompressToBase64(viewElementToSerialize.DefaultIcon);
                XElement defaultIconEl = new XElement("DefaultIcon");
                defaultIconEl.Add(new XCData(defaultIconCompressedData));
                icons.Add(defaultIconEl);

                string hoverIconCompressedData = BitmapUtil.CompressToBase64(viewElementToSerialize.HoverIcon);
                XElement hoverIconEl = new XElement("HoverIcon");
                hoverIconEl.Add(new XCData(hoverIconCompressedData));
                icons.Add(hoverIconEl);

                element.Add(icons);
            }
        }

        private void AddOptionalReferencedResources(IViewElementDefinition viewElementToSerialize, XElement element)
        {
            // The element is written whenever the collection exists, even when it holds no
            // scripts, so LoadReferencedResources returns an empty collection rather than null for
            // it.
            if (viewElementToSerialize.ReferencedResources != null)
            {
                XElement externalResourcesEl = new XElement("ExternalResources");

                element.Add(externalResourcesEl);

                this.AddOptionalScriptResourceReferences(viewElementToSerialize, externalResourcesEl);
            }
        }

        private void AddOptionalScriptResourceReferences(IViewElementDefinition viewElementToSerialize, XElement element)
        {
            // The Scripts element is omitted when there are no scripts; the reader then creates
            // the collection without adding to it.
            if (viewElementToSerialize.ReferencedResources.Scripts.IsNotEmpty())
            {
                XElement scriptsEl = new XElement("Scripts");

                element.Add(scriptsEl);

                foreach (ViewElementResourceReference resourceReference in viewElementToSerialize.ReferencedResources.Scripts)
                {
                    XElement scriptEl = new XElement("Script");

                    scriptsEl.Add(scriptEl);

                    scriptEl.Value = resourceReference.Name;
                    // Component is always written, while Group and RelativePath appear only when
                    // non-empty and load as missing attributes otherwise.
                    scriptEl.SetAttributeValue("Component", resourceReference.IsComponent);
                    if (resourceReference.GroupName.IsNotEmpty())
                    {
                        scriptEl.SetAttributeValue("Group", resourceReference.GroupName);
                    }

                    if (resourceReference.RelativePath.IsNotEmpty())
                    {
                        scriptEl.SetAttributeValue("RelativePath", resourceReference.RelativePath);
                    }
                }
            }
        }

        private void AddOptionalUiActions(IViewElementDefinition viewElementToSerialize, XElement element)
        {
            // A null collection writes nothing, while an existing collection always writes
            // UiActions, even when it is empty, keeping the null and empty cases distinct on load.
            if (viewElementToSerialize.UiActions != null)
            {
                XElement uiActionsEl = new XElement("UiActions");

                element.Add(uiActionsEl);

                if (viewElementToSerialize.UiActionsCount > 0)
                {
                    foreach (ViewElementUiActionDefinition uaDefinition in viewElementToSerialize.UiActions)
                    {
                        this.AddUiActionElement(uiActionsEl, uaDefinition);
                    }
                }
            }
        }

        /// <summary>
        /// Writes one UiAction: its attributes, a Description element and an Inputs element holding
        /// each input that has content. An input is written only when its label, or the behavior
        /// type or parameter list that stands in for it, is non-empty, so an input without one is
        /// not restored on load.
        /// </summary>
        private void AddUiActionElement(XElement uiActionsElement, ViewElementUiActionDefinition uiAction)
        {
            XElement uiActionEl = new XElement("UiAction");

            uiActionsElement.Add(uiActionEl);

            // SetAttributeValue with a null instruction writes no attribute, and the reader then
            // gets the OptionalAttribute result for a missing attribute.
            uiActionEl.SetAttributeValue("Instruction", uiAction.Instruction);
            if (uiAction.Version.IsNotEmpty())
            {
                uiActionEl.SetAttributeValue("Version", uiAction.Version);
            }

            if (uiAction.PrePostProcessorTag.IsNotEmpty())
            {
                uiActionEl.SetAttributeValue("PrePostProcessorTag", uiAction.PrePostProcessorTag);
            }

            // Description is always written for a UI action, whereas the reader treats it as
            // optional.
            XElement descrEl = new XElement("Description");

            uiActionEl.Add(descrEl);

            descrEl.Add(new XCData(uiAction.Description));

            XElement uiInputEl = new XElement("Inputs");
            uiActionEl.Add(uiInputEl);

            // An input object that exists but has an empty label is not saved, so after a reload
            // that input is null.
            if (uiAction.ViewElementListInput != null && !uiAction.ViewElementListInput.Label.IsNullOrEmpty())
            {
                XElement uiInputForViewElementListEl = new XElement("ViewElementList");

                uiInputEl.Add(uiInputForViewElementListEl);
                XElement labelEl = new XElement("Label");

                uiInputForViewElementListEl.Add(labelEl);
                labelEl.Add(new XCData(uiAction.ViewElementListInput.Label));

                if (uiAction.ViewElementListInput.Description.IsNotEmpty())
                {
                    XElement descrForViewElement = new XElement("Description");
                    uiInputForViewElementListEl.Add(descrForViewElement);

                    descrForViewElement.Add(new XCData(uiAction.ViewElementListInput.Description));
                }
            }

            if (uiAction.ViewElementInput != null && !uiAction.ViewElementInput.Label.IsNullOrEmpty())
            {
                XElement uiInputForViewElementEl = new XElement("ViewElement");

                uiInputEl.Add(uiInputForViewElementEl);
                XElement labelEl = new XElement("Label");

                uiInputForViewElementEl.Add(labelEl);
                labelEl.Add(new XCData(uiAction.ViewElementInput.Label));

                if (uiAction.ViewElementInput.Description.IsNotEmpty())
                {
                    XElement descrForViewElement = new XElement("Description");
                    uiInputForViewElementEl.Add(descrForViewElement);

                    descrForViewElement.Add(new XCData(uiAction.ViewElementInput.Description));
                }
            }

            if (uiAction.ElementNameListInput != null && !uiAction.ElementNameListInput.Label.IsNullOrEmpty())
            {
                XElement uiInputForElementNameListEl = new XElement("ElementNameList");

                uiInputEl.Add(uiInputForElementNameListEl);
                XElement labelEl = new XElement("Label");

                uiInputForElementNameListEl.Add(labelEl);
                labelEl.Add(new XCData(uiAction.ElementNameListInput.Label));

                if (uiAction.ElementNameListInput.Description.IsNotEmpty())
                {
                    XElement descrForViewElement = new XElement("Description");
                    uiInputForElementNameListEl.Add(descrForViewElement);

                    descrForViewElement.Add(new XCData(uiAction.ElementNameListInput.Description));
                }
            }

            if (uiAction.ValueInput != null && !uiAction.ValueInput.Label.IsNullOrEmpty())
            {
                XElement uiInputForValueEl = new XElement("Value");

                uiInputEl.Add(uiInputForValueEl);
                XElement labelEl = new XElement("Label");

                uiInputForValueEl.Add(labelEl);
                labelEl.Add(new XCData(uiAction.ValueInput.Label));

                if (uiAction.ValueInput.Description.IsNotEmpty())
                {
                    XElement descrForViewElement = new XElement("Description");
                    uiInputForValueEl.Add(descrForViewElement);

                    descrForViewElement.Add(new XCData(uiAction.ValueInput.Description));
                }
            }

            if (uiAction.FileInput != null && !uiAction.FileInput.Label.IsNullOrEmpty())
            {
                XElement uiInputForFileEl = new XElement("File");

                uiInputEl.Add(uiInputForFileEl);
                XElement labelEl = new XElement("Label");

                uiInputForFileEl.Add(labelEl);
                labelEl.Add(new XCData(uiAction.FileInput.Label));

                if (uiAction.FileInput.Description.IsNotEmpty())
                {
                    XElement descrForViewElement = new XElement("Description");
                    uiInputForFileEl.Add(descrForViewElement);

                    descrForViewElement.Add(new XCData(uiAction.FileInput.Description));
                }
            }

            if (uiAction.FilesInput != null && !uiAction.FilesInput.Label.IsNullOrEmpty())
            {
                XElement uiInputForFilesEl = new XElement("Files");

                uiInputEl.Add(uiInputForFilesEl);
                XElement labelEl = new XElement("Label");

                uiInputForFilesEl.Add(labelEl);
                labelEl.Add(new XCData(uiAction.FilesInput.Label));

                if (uiAction.FilesInput.Description.IsNotEmpty())
                {
                    XElement descrForViewElement = new XElement("Description");
                    uiInputForFilesEl.Add(descrForViewElement);

                    descrForViewElement.Add(new XCData(uiAction.FilesInput.Description));
                }
            }

            // Behavior UI parameters are saved only when a BehaviorType is set, since that is
            // their only content.
            if (uiAction.BehaviorUiParameterListInput != null && !uiAction.BehaviorUiParameterListInput.BehaviorType.IsNullOrEmpty())
            {
                XElement uiInputForBehaviorUiParamsEl = new XElement("BehaviorUiParameters");

                uiInputEl.Add(uiInputForBehaviorUiParamsEl);

                XElement behaviorTypeEl = new XElement("BehaviorType");
                uiInputForBehaviorUiParamsEl.Add(behaviorTypeEl);
                behaviorTypeEl.Add(new XCData(uiAction.BehaviorUiParameterListInput.BehaviorType));
            }

            // The static parameter list is saved only when it holds at least one parameter, so an
            // empty list input does not survive a reload.
            if (uiAction.StaticUiParameterListInput != null && uiAction.StaticUiParameterListInput.StaticUiParameters != null && uiAction.StaticUiParameterListInput.StaticUiParameters.Count > 0)
            {
                XElement uiInputForStaticUiParamsEl = new XElement("StaticUiParameters");
                uiInputEl.Add(uiInputForStaticUiParamsEl);

                foreach (ViewElementUiActionStaticUiParameterInputDefinition staticParam in uiAction.StaticUiParameterListInput.StaticUiParameters)
                {
                    this.AddStaticUiParameterElement(uiInputForStaticUiParamsEl, staticParam);
                }
            }

            if (uiAction.DynamicUiParameterListInput != null && !uiAction.DynamicUiParameterListInput.Label.IsNullOrEmpty())
            {
                XElement uiInputForDynamicUiParamsEl = new XElement("DynamicUiParameters");
                uiInputEl.Add(uiInputForDynamicUiParamsEl);

                // IsUiParameterBuilderList is always written for a saved dynamic input, and the
                // reader parses it with Convert.ToBoolean.
                uiInputForDynamicUiParamsEl.SetAttributeValue("IsUiParameterBuilderList", uiAction.DynamicUiParameterListInput.IsUiParameterBuilderList);
                XElement labelEl = new XElement("Label");

                uiInputForDynamicUiParamsEl.Add(labelEl);
                labelEl.Add(new XCData(uiAction.DynamicUiParameterListInput.Label));

                if (uiAction.DynamicUiParameterListInput.AdditionalLabel.IsNotEmpty())
                {
                    XElement descrForAdditionalLabel = new XElement("AdditionalLabel");
                    uiInputForDynamicUiParamsEl.Add(descrForAdditionalLabel);

                    descrForAdditionalLabel.Add(new XCData(uiAction.DynamicUiParameterListInput.AdditionalLabel));
                }

                if (uiAction.DynamicUiParameterListInput.Description.IsNotEmpty())
                {
                    XElement descrDynamicUiParams = new XElement("Description");
                    uiInputForDynamicUiParamsEl.Add(descrDynamicUiParams);

                    descrDynamicUiParams.Add(new XCData(uiAction.DynamicUiParameterListInput.Description));
                }
            }
        }

        /// <summary>
        /// Writes one static UI parameter: Name and EditorType as attributes, Label and an optional
        /// Description as CDATA children, and an Options list for select boxes.
        /// </summary>
        private void AddStaticUiParameterElement(XElement uiInputForStaticUiParamsEl, ViewElementUiActionStaticUiParameterInputDefinition staticParam)
        {
            XElement staticParamEl = new XElement("UiParameter");
            uiInputForStaticUiParamsEl.Add(staticParamEl);

            staticParamEl.SetAttributeValue("Name", staticParam.Name);
            staticParamEl.SetAttributeValue("EditorType", staticParam.EditorType);

            XElement labelForStaticParamEl = new XElement("Label");
            staticParamEl.Add(labelForStaticParamEl);
            labelForStaticParamEl.Add(new XCData(staticParam.Label));

            if (staticParam.Description.IsNotEmpty())
            {
                XElement descrForStaticParam = new XElement("Description");
                staticParamEl.Add(descrForStaticParam);

                descrForStaticParam.Add(new XCData(staticParam.Description));
            }

            // Options are written only for the SelectBox editor type and only when present, the
            // same conditions LoadUiActions uses to read them back.
            if (staticParam.EditorType.Equals("SelectBox") && !staticParam.Options.IsNullOrEmpty())
            {
                XElement optionsEl = new XElement("Options");

                staticParamEl.Add(optionsEl);

                foreach (ViewElementDisplayFieldOption option in staticParam.Options)
                {
                    XElement optionEl = new XElement("Option");
                    optionEl.SetAttributeValue("DisplayName", option.DisplayName);
                    optionEl.SetAttributeValue("Value", option.Value);

                    optionsEl.Add(optionEl);
                }
            }
        }
    }
}
