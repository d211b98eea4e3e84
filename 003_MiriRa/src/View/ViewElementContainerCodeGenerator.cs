/*
 * Abstract base for generators that turn a view or view-element-pack definition into IL text.
 * GenerateDisplay writes a display block from the definition and the project's display settings:
 * view indicators, path prefix, defaults, styles, then scripts. GenerateViewElementContainer
 * writes the main block: a references placeholder, an optional download map, process maps, then
 * every property value through the recursive WritePopulatedTypeInstance. Packs and non-core entity
 * models met during that recursion go into the shared ReferenceTracker, and the placeholder is
 * swapped for those references only after all values are written. PopulateInstanceFromNode fills
 * the TypeDefinitionInstance from a diagram node tree beforehand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using Renravel.Common;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Configuration;
using MiriRa.Entity;
using MiriRa.TypeDefinition;
using MiriRa.Project;
using MiriRa.Translation;
using MiriRa.Utility;

namespace MiriRa.View
{
    public abstract class ViewElementContainerCodeGenerator
    {
        #region Fields

        /// <summary>
        /// Supplied by the subclass and kept for the generator's lifetime. It collects the pack
        /// type definitions and non-core entity models that ReplaceReferencesPlaceholder turns into
        /// the references section.
        /// </summary>
        private readonly ReferenceTracker _referenceTracker;

        #endregion

        #region Properties

        protected ReferenceTracker ReferenceTracker => _referenceTracker;

        #endregion

        #region Constructors

        protected ViewElementContainerCodeGenerator(ReferenceTracker referenceTracker)
        {
            _referenceTracker = referenceTracker;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds the display IL into a local StringBuilder and returns its text. Starting, modal,
        /// size and printable entries are written only for view definitions; other containers get
        /// just the shared entries.
        /// </summary>
        public string GenerateDisplay(IViewElementContainerDefinition viewElementContainerDefinition, IEnumerable<ThemeResource> themeResources, IOperatingContext operatingContext, bool debugView)
        {
            try
            {
                // The catch block still logs the definition by name, even when this guard is what
                // throws.
                Guard.NullArgument(viewElementContainerDefinition, nameof(viewElementContainerDefinition));

                StringBuilder         sb           = new StringBuilder();
                ViewDisplayILTextWriter textWriter = new ViewDisplayILTextWriter(new StringWriter(sb), operatingContext);

                textWriter.WriteViewDisplayStartBlock(viewElementContainerDefinition.Name, viewElementContainerDefinition.GroupName, debugView);

                IProjectDisplaySettings displaySettings = ProjectDefinition.Current.DisplaySettings;

                if (viewElementContainerDefinition is IViewDefinition viewDefinition)
                {
                    textWriter.WriteStartingViewIndicator(viewDefinition.ViewDefinitionProperties.IsDefaultView);
                    textWriter.WriteModalViewIndicator(viewDefinition.ViewDefinitionProperties.IsModal, 
                                                       viewDefinition.ViewDefinitionProperties.ModalSize,
                                                       viewDefinition.ViewDefinitionProperties.ModalHeight, 
                                                       viewDefinition.ViewDefinitionProperties.ModalWidth);
                    // The view size is written only when DisplaySettings is set.
                    if (displaySettings != null)
                    {
                        textWriter.WriteViewSize(displaySettings.DefaultViewSize);
                    }
                    // The printable indicator needs a printable view and a non-empty print theme
                    // in the display settings.
                    if (viewDefinition.ViewDefinitionProperties.IsPrintable && displaySettings != null && displaySettings.PrintTheme.IsNotEmpty())
                    {
                        textWriter.WritePrintableIndicator(displaySettings.PrintTheme);
                    }
                }

                string defaultContentPath = displaySettings?.DefaultContentPath;
                // Called even when there are no display settings, in which case the prefix is
                // null.
                textWriter.WritePathPrefix(defaultContentPath);
                if (displaySettings != null)
                {
                    if (displaySettings.DefaultLocale.IsNotEmpty())
                    {
                        textWriter.WriteDefaultLocale(displaySettings.DefaultLocale);
                    }

                    if (displaySettings.DefaultTheme.IsNotEmpty())
                    {
                        textWriter.WriteDefaultTheme(displaySettings.DefaultTheme);
                    }

                    if (displaySettings.DefaultSpinner.IsNotEmpty())
                    {
                        textWriter.WriteDefaultSpinner(displaySettings.DefaultSpinner);
                    }
                }

                textWriter.WritePreviewIndicator(viewElementContainerDefinition.IsPreview);

                // Styles are written before scripts, so the display block lists them in that
                // order.
                WriteDisplayThemeResources(themeResources, textWriter);
                WriteDisplayScriptResources(viewElementContainerDefinition, textWriter);

                textWriter.WriteViewDisplayEndBlock();

                return Convert.ToString(sb);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "generating Display IL for [{0}]", viewElementContainerDefinition);
                throw;
            }
        }

        /// <summary>
        /// Recursively copies diagram node data into instanceData. For a non-list node, Name is
        /// first set to the node's BehaviorAccessElementName. Each display field then goes through
        /// the mapper for its editor type. A list node skips its own fields but its children are
        /// still visited.
        /// </summary>
        protected void PopulateInstanceFromNode(ViewDiagramNode currentNode, TypeDefinitionInstance instanceData, ViewFieldEditorMappingContext mappingContext)
        {
            if (currentNode != null &&
                instanceData != null)
            {
                if (currentNode.IsList == false)
                {
                    instanceData.PropertyValues["Name"].Value = currentNode.BehaviorAccessElementName;

                    if (currentNode is IViewElementFieldValueProvider elementFieldValueProvider)
                    {
                        foreach (ViewElementDisplayField displayField in elementFieldValueProvider.ViewElement.DisplayFieldDetails)
                        {
                            if (currentNode is PropertyViewElementDiagramNode &&
                                displayField.FieldName == "Name")
                            {
                                // On a property node, the display field called Name takes the
                                // node's own Name and overrides the default set above.
                                instanceData.PropertyValues["Name"].Value = currentNode.Name;
                            }
                            else
                            {
                                IViewFieldEditorPropertyMapper propertyMapper = ServiceFactory.Current.GetSingleton<IViewFieldEditorPropertyMapperFactory>().Create(displayField.EditorType);
                                // A null mapper means the editor type has no mapping, and that
                                // field is left as it is.
                                if (propertyMapper != null)
                                {
                                    propertyMapper.ApplyMapping(instanceData, elementFieldValueProvider, displayField, mappingContext);
                                }
                            }
                        }
                    }
                }

                foreach (ViewDiagramNode outboundConnectedNode in currentNode.OutboundConnectedNodes)
                {
                    // Children with an empty BehaviorAccessElementName are skipped. The others
                    // descend into the matching entry of PropertyValues, so that key must exist.
                    if (outboundConnectedNode.BehaviorAccessElementName.IsNotEmpty())
                    {
                        PopulateInstanceFromNode(outboundConnectedNode, instanceData.PropertyValues[outboundConnectedNode.BehaviorAccessElementName], mappingContext);
                    }
                }
            }
        }

        /// <summary>
        /// A simple instance with a value becomes one property line, and a simple instance without
        /// a value writes nothing. A complex instance gets an element block when it has a value, is
        /// required, its parent is a view, or it is a pack, unless preview ignores it. A pack
        /// writes only its Name; other complex instances recurse into their children.
        /// </summary>
        protected void WritePopulatedTypeInstance(TypeDefinitionInstance parentInstance, string propertyName, TypeDefinitionInstance populatedTypeInstance, ViewElementContainerILTextWriter textWriter, IOperatingContext operatingContext)
        {
            if (!populatedTypeInstance.IsComplex && 
                populatedTypeInstance.HasValue)
            {
                textWriter.WritePropertyValue(propertyName, populatedTypeInstance.Value, populatedTypeInstance.TypeDefinition.Unwrap());
            }
            else
            {
                bool isViewElementPack = populatedTypeInstance.TypeDefinition.Classification.HasFlag(TypeDefinitionClassification.ViewElementPack);
                // True only when generating in a preview context for an instance flagged to be
                // ignored on preview; that instance and its children are then left out.
                bool isPreview = operatingContext is IPreviewContext && populatedTypeInstance.IsIgnoredOnPreview;
                
                if (populatedTypeInstance.IsComplex &&
                    !isPreview)
                {
                    if (populatedTypeInstance.HasValue ||
                        populatedTypeInstance.IsRequired ||
                        parentInstance.TypeDefinition.Classification.HasFlag(TypeDefinitionClassification.View) ||
                        isViewElementPack)
                    {
                        if (isViewElementPack)
                        {
                            // Packs are tracked directly by type definition. Other complex types
                            // go through RegisterLibraryReference, which may add nothing.
                            ReferenceTracker.Add(populatedTypeInstance.TypeDefinition);
                        }
                        else
                        {
                            RegisterLibraryReference(populatedTypeInstance.TypeDefinition);
                        }

                        textWriter.WriteElementStartBlock(parentInstance, propertyName, populatedTypeInstance, operatingContext);

                        if (!isViewElementPack)
                        {
                            // Children are ordered by property name, so nested output does not
                            // depend on dictionary order.
                            foreach (KeyValuePair<string, TypeDefinitionInstance> item in populatedTypeInstance.PropertyValues.OrderBy(item => item.Key))
                            {
                                WritePopulatedTypeInstance(populatedTypeInstance, item.Key, item.Value, textWriter, operatingContext);
                            }
                        }
                        else
                        {
                            // A pack is emitted only as a reference by its Name, written as text;
                            // its own properties are not expanded here.
                            textWriter.WritePropertyValue("Name", populatedTypeInstance.PropertyValues["Name"].Value, new TextTypeDefinition());
                        }
                        textWriter.WriteElementEndBlock();
                    }
                }
            }
        }

        /// <summary>
        /// stringBuilder must be the buffer textWriter writes into, because the final text is read
        /// from it before the placeholder is replaced.
        /// </summary>
        protected string GenerateViewElementContainer(IViewElementContainerDefinition viewElementContainerDefinition, IOperatingContext operatingContext, ViewElementContainerILTextWriter textWriter, TypeDefinitionInstance populatedTypeInstance, StringBuilder stringBuilder)
        {
            textWriter.WriteStartBlock(viewElementContainerDefinition.LocalizedQualifiedName, viewElementContainerDefinition.Id.Value);

            // The placeholder marks where references go. It is filled at the end, once every
            // nested write has added to the tracker.
            textWriter.WriteReferencesPlaceHolder(out string placeholder);

            // The first diagram node whose element is a download. It decides both whether a
            // download map is written and whether OnLoadView is skipped below.
            ViewElementDiagramNode elementDiagramNode = viewElementContainerDefinition.RetrieveAllDiagramNodes().OfType<ViewElementDiagramNode>().FirstOrDefault(node => node.ViewElement.IsDownload);
            
            if (!viewElementContainerDefinition.IsPreview)
            {
                if (viewElementContainerDefinition is IViewDefinition viewDefinition)
                {
                    if (elementDiagramNode != null)
                    {
                        // Each of the three settings is named as the node's qualified name in the
                        // view, followed by a dot and the name of the element's file-names,
                        // directory or filter property.
                        string configName = $"{viewDefinition.GetQualifiedName(elementDiagramNode)}.{elementDiagramNode.ViewElement.FileNamesProperty.Name}";
                        string configDir  = $"{viewDefinition.GetQualifiedName(elementDiagramNode)}.{elementDiagramNode.ViewElement.FileDirectoryProperty.Name}";
                        string configFilt = $"{viewDefinition.GetQualifiedName(elementDiagramNode)}.{elementDiagramNode.ViewElement.FileFilterProperty.Name}";

                        textWriter.WriteDownloadMap(viewElementContainerDefinition.QualifiedName, configName, configDir, configFilt, elementDiagramNode.Id.Value);
                    }
                }
            }

            foreach (ProcessEntityDefinitionProperty processProp in viewElementContainerDefinition.ProcessProperties)
            {
                // When the container has a download node, its OnLoadView process gets no process
                // map.
                if (elementDiagramNode != null &&
                    processProp.ProcessDefinition.Name == "OnLoadView")
                {
                    continue;
                }

                if (!processProp.ProcessDefinition.IsInContext(operatingContext))
                {
                    continue;
                }

                bool isDownload = processProp.ProcessDefinition.Classification.HasFlag(MiriRa.Process.ProcessClassificationType.Upload);

                string       qualifiedProcessName = GetQualifiedProcessName(processProp, viewElementContainerDefinition);
                // The token member is the first input variable flagged as an identity token,
                // falling back to one named CurrentUser. When neither exists, the map is written
                // with the overload that takes no token.
                IVariableDefinition identityTokenVariableDef = processProp.ProcessDefinition.RetrieveInputVariables().FirstOrDefault(variableDefinition => variableDefinition.IsIdentityToken);
                if (identityTokenVariableDef == null)
                {
                    identityTokenVariableDef = processProp.ProcessDefinition.RetrieveInputVariables().FirstOrDefault(variableDefinition => variableDefinition.MemberName == "CurrentUser");
                }
                string tokenMemberName = String.Empty;
                if (identityTokenVariableDef != null)
                {
                    tokenMemberName = identityTokenVariableDef.MemberName;
                    textWriter.WriteProcessMap(processProp.Name, qualifiedProcessName, isDownload, processProp.Id.Value, tokenMemberName);
                }
                else
                {
                    textWriter.WriteProcessMap(processProp.Name, qualifiedProcessName, isDownload, processProp.Id.Value);
                }
            }

            if (populatedTypeInstance.PropertyValues != null)
            {
                // Top-level values are written in the dictionary's own enumeration order; only
                // nested children are sorted.
                foreach (KeyValuePair<string, TypeDefinitionInstance> item in populatedTypeInstance.PropertyValues)
                {
                    WritePopulatedTypeInstance(populatedTypeInstance, item.Key, item.Value, textWriter, operatingContext);
                }
            }
            
            textWriter.WriteEndBlock();

            // Substitutes the tracked references for the placeholder in the whole accumulated text
            // and returns the result.
            return textWriter.ReplaceReferencesPlaceholder(Convert.ToString(stringBuilder), _referenceTracker, placeholder, operatingContext);
        }

        /// <summary>
        /// For an extended pack, the process is named after the container, as the container's
        /// localized qualified name plus the process name. Otherwise the process's own localized
        /// qualified name is used.
        /// </summary>
        private string GetQualifiedProcessName(ProcessEntityDefinitionProperty processDefinitionProperty, IViewElementContainerDefinition viewElementContainerDefinition)
        {
            string qualifiedProcessName = processDefinitionProperty.ProcessDefinition.LocalizedQualifiedName;
            if (viewElementContainerDefinition is IExtendedViewElementPackDefinition)
            {
                qualifiedProcessName = 
                    $"{viewElementContainerDefinition.LocalizedQualifiedName}.{processDefinitionProperty.ProcessDefinition.Name}";
            }
            return qualifiedProcessName;
        }

        private void RegisterLibraryReference(ITypeDefinition typeDefinition)
        {
            // InnerTypeDefinition is read so that a wrapped type still resolves to its underlying
            // model.
            IModelDefinition modelDefinition = typeDefinition.InnerTypeDefinition.ModelDefinition;

            // Only entity models from a library other than the project's core library become
            // references.
            if (modelDefinition != null && 
                modelDefinition.ModelType == ModelType.Entity && 
                object.Equals(modelDefinition.LibraryDefinition, ProjectDefinition.Current.CoreLibrary) == false)
            {
                ReferenceTracker.Add(modelDefinition);
            }
        }

        /// <summary>
        /// Writes the scripts block: the distinct non-component scripts with jQuery ones first,
        /// then the project script, then the preview script when one exists. With no non-component
        /// scripts the whole block, including the project script, is omitted.
        /// </summary>
        private void WriteDisplayScriptResources(IViewElementContainerDefinition viewElementContainerDefinition, ViewDisplayILTextWriter textWriter)
        {
            // Eliminate any duplicates up front.
            List<ViewElementResourceReference> resourcesToWrite = viewElementContainerDefinition.ResourceReferences.Scripts.Where(scriptResource => !scriptResource.IsComponent).Distinct().ToList();
            if (resourcesToWrite.IsNotEmpty())
            {
                textWriter.WriteBeginScriptsBlock();
                
                // Ensure jQuery is first on the script registration list.
                var jqueryResources = new List<ViewElementResourceReference>();
                foreach (ViewElementResourceReference resource in resourcesToWrite)
                {
                    if (resource.GroupName.ContainsIgnoreCase("jquery") || 
                        resource.Name.ContainsIgnoreCase("jquery"))
                    {
                        // Each jQuery match is inserted at the front, so several end up in reverse
                        // order of discovery: [a, jq1, b, jq2] becomes [jq2, jq1, a, b].
                        jqueryResources.Insert(0, resource);
                    }
                    else
                    {
                        jqueryResources.Add(resource);
                    }
                }

                foreach (ViewElementResourceReference scriptResource in jqueryResources)
                {
                    textWriter.WriteScript(scriptResource.Name, scriptResource.GroupName);
                }

                string scriptName = ProjectDefinition.Current.Name;
                // Non-preview release builds reference the minified project script, whose name is
                // the project name plus the configured suffix.
                if (!viewElementContainerDefinition.IsPreview && 
                    MiriRa.Configuration.Settings.Current.UserSettings.BuildMode == Renravel.Common.Configuration.ProjectBuildMode.Release)
                {
                    scriptName = $"{ProjectDefinition.Current.Name}{MiriRa.Configuration.Settings.Current.MinifiedResourceSuffix}";
                }
                textWriter.WriteScript(scriptName, ProjectDefinition.Current.Group);

                if (viewElementContainerDefinition.IsPreview)
                {
                    string scriptsPath = FileSystemPathService.Current.GetScriptsPath(ProjectDefinition.Current, ProjectDefinition.Current.CoreLibrary);
                    string relativeFileName = $"{Settings.Current.PreviewScriptName}.js";
                    string previewScriptFileName = Path.Combine(scriptsPath, relativeFileName);
                    // The preview script is added only if its .js file is present in the core
                    // library's scripts folder.
                    if (FileSystemAccessService.Current.FileExists(previewScriptFileName))
                    {
                        textWriter.WriteScript(Settings.Current.PreviewScriptName, ProjectDefinition.Current.Group);
                    }
                }
                
                textWriter.WriteEndScriptsBlock();
            }
        }

        private void WriteDisplayThemeResources(IEnumerable<ThemeResource> themeResources, ViewDisplayILTextWriter textWriter)
        {
            // No styles block is written for a null or empty set. Each style is registered under
            // the project's group.
            if (themeResources.IsNotEmpty())
            {
                textWriter.WriteBeginStylesBlock();
                foreach (ThemeResource themeResource in themeResources)
                {
                    textWriter.WriteStyle(themeResource.Name, ProjectDefinition.Current.Group);
                }
                textWriter.WriteEndStylesBlock();
            }
        }
        #endregion
    }
}
