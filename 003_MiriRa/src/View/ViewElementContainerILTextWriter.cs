using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Project;
using MiriRa.Translation;
using MiriRa.TypeDefinition;

namespace MiriRa.View {
    /// <summary>
    /// Provides methods for writing view element container definitions (views and view element packs) to
    ///		Renravel IL.
    /// </summary>
    public abstract class ViewElementContainerILTextWriter : ILTextWriter {
        /// <summary>
        /// When overridden by a class, writes the block starting to display a view element container to Renravel
        ///		IL.
        /// </summary>
        /// <param name="viewQualifiedName">The qualified name of the view element container being started.</param>
        /// <param name="viewIdentifier">The identifier of the view element container being started.</param>
        public abstract void WriteStartBlock([NotNull] String viewQualifiedName, [NotNull] String viewIdentifier);

        /// <summary>
        /// When overridden by a class, writes the block ending a view element container to Renravel IL.
        /// </summary>
        public abstract void WriteEndBlock();

        /// <summary>
        /// Gets whether the current view has disabled user authorization checks.
        /// </summary>
        public virtual Boolean IsSecurityDisabled {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return !ProjectDefinition.Current.UsesAuthorization; }
        }

        /// <summary>
        /// Initializes a new instance of the ViewElementContainerILTextWriter class with the specified text writer to
        /// which Renravel IL is written and the specified operating context.
        /// </summary>
        /// <param name="innerWriter">The text writer to which Renravel IL is written.</param>
        /// <param name="operatingContext">The operating context in which the associated view is being used. Required
        ///		to determine Intelli-Sense visibility of members based on project configuration.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected ViewElementContainerILTextWriter(TextWriter innerWriter, IOperatingContext operatingContext)
            : base(innerWriter, operatingContext) { }

        /// <summary>
        /// Writes a placeholder to the current location of the ILTextWriter for where the using statements for
        ///		all the namespaces being referenced by the view should be written.
        /// </summary>
        /// <param name="indent">Well formatted indent string.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteReferencesPlaceHolder(out String indent) {
            // The indent is captured before the placeholder line is written so that the uses
            // statements substituted later line up with the column the placeholder occupied.
            try {
                //place the well formatted indent string as output parameter
                indent = CurrentIndent;

                //represent the namespaces with a place holder string
                WriteLine("$[UsesPlaceholder]$");
            }
            catch (Exception ex) {
                ExceptionLogger.LogException(ex, "writing references placeholder");
                throw;
            }
        }

        /// <summary>
        /// Replaces the references placeholder in the specified view with the references provide by the reference
        ///		tracker.
        /// </summary>
        /// <param name="viewIl">The view IL text.</param>
        /// <param name="referenceTracker">The reference tracker to get the list of namespaces and forms being
        ///		referenced by the code.</param>
        /// <param name="referencesIndent">The indent which the references should be written at.</param>
        /// <param name="operatingContext">The operating context in which the view is being used. Used to determine
        ///		the visibility of members based on project configuration.</param>
        /// <returns>The view IL text with the references placeholder replaced by the uses statements.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public String ReplaceReferencesPlaceholder(String viewIl, IEnumerable<INamespaceProvider> referenceTracker,
                String referencesIndent, IOperatingContext operatingContext) {
            // The marker text must match the one written by WriteReferencesPlaceHolder exactly;
            // every occurrence in the text is replaced, so a view that wrote the placeholder twice
            // gets the uses statements twice.
            try {
                //generate the using statements
                String usesStatements = GenerateUsesStatements(referenceTracker, referencesIndent, operatingContext);

                //replace the place holder with the uses statements and return
                return viewIl.Replace("$[UsesPlaceholder]$", usesStatements);
            }
            catch (Exception ex) {
                ExceptionLogger.LogException(ex, "replacing references placeholder");
                throw;
            }
        }

        /// <overloads>
        /// <summary>
        /// Writes a property value definition to the Renravel IL.
        /// </summary>
        /// </overloads>
        /// <summary>
        /// Writes a property value definition to the Renravel IL.
        /// </summary>
        /// <param name="propertyName">The value for the property value definition.</param>
        /// <param name="propertyValue">The value for the property value definition.</param>
        /// <param name="valueType">The target type of the value for the property value definition.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WritePropertyValue([NotNull] String propertyName, [NotNull] String propertyValue,
                [NotNull] ITypeDefinition valueType) {
            // Text values are wrapped in double quotes here, and a quote inside the value is
            // escaped, so the string does not close early.
            try {
                //check properties
                Guard.EmptyArgument(propertyName, "propertyName");
                // A null value is rejected, but an empty value is allowed and writes "Name = " or,
                // for text, "Name = """.
                Guard.NullArgument(propertyValue, "propertyValue");
                Guard.NullArgument(valueType, "valueType");

                //if the property is text
                if (valueType is TextTypeDefinition) {
                    //write the quotes too
                    WriteLine("{0} = \"{1}\"", propertyName, propertyValue.Replace("\"", "\\\""));
                }
                else {
                    //otherwise, write it like a normal property
                    WritePropertyValue(propertyName, propertyValue);
                }
            }
            catch (Exception ex) {
                ExceptionLogger.LogException(ex, "writing property value");
                throw;
            }
        }

        /// <summary>
        /// Writes a download map definition to the Renravel IL.
        /// </summary>
        /// <param name="viewQualifiedName">The qualified name of the model the download process is being written
        ///		for.</param>
        /// <param name="fileNamesProperty">The qualified name of the file names property.</param>
        /// <param name="fileDirectoryProperty">The qualified name of the file directory property.</param>
        /// <param name="fileFilterProperty">The qualified name of the file filter property.</param>
        /// <param name="identifier">The identifier of the DownloadMap.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteDownloadMap(String viewQualifiedName, String fileNamesProperty,
                String fileDirectoryProperty, String fileFilterProperty, String identifier) {
            // The three file properties are written as raw values, without quotes, through the
            // two-argument overload, so each must already be valid IL text such as a qualified
            // property name.
            try {
                //start the download map block
                WriteLine("DownloadMap OnLoadView To {0}.OnLoadView (Id=\"{1}\") {{", viewQualifiedName, identifier);

                //write the file properties
                IncreaseIndent();
                // Any of these three being null throws from the guard in WritePropertyValue, after
                // the opening line has been written, leaving an unclosed block in the output.
                WritePropertyValue("FileNames", fileNamesProperty);
                WritePropertyValue("FileDirectory", fileDirectoryProperty);
                WritePropertyValue("FileFilters", fileFilterProperty);
                DecreaseIndent();

                //close the block
                WriteLine("}}");
            }
            catch (Exception ex) {
                ExceptionLogger.LogException(ex, "writing download map");
                throw;
            }
        }

        /// <summary>
        /// Writes a property value definition to the Renravel IL.
        /// </summary>
        /// <param name="propertyName">The name portion of the property value.</param>
        /// <param name="propertyValue">The value portion of the property value.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WritePropertyValue([NotNull] String propertyName, [NotNull] String propertyValue) {
            try {
                //check properties
                Guard.EmptyArgument(propertyName, "propertyName");
                Guard.NullArgument(propertyValue, "propertyValue");

                //write the definition out
                WriteLine("{0} = {1}", propertyName, propertyValue);
            }
            catch (Exception ex) {
                ExceptionLogger.LogException(ex, "writing property value");
                throw;
            }
        }

        /// <summary>
        /// Writes the start block for an element in a view element container to the Renravel IL.
        /// </summary>
        /// <param name="parentInstance">The parent instance of the instance being written.</param>
        /// <param name="propertyName">The name of the property being written.</param>
        /// <param name="currentInstance">The instance being written.</param>
        /// <param name="operatingContext">The operating context in which the view is being used. Used to determine
        ///		the visibility of members based on project configuration.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteElementStartBlock(TypeDefinitionInstance parentInstance, String propertyName,
                TypeDefinitionInstance currentInstance, IOperatingContext operatingContext) {
            // The branches below are checked in order and the first match decides the keyword, so
            // a simple property of the parent always wins over list, built-in, single, container
            // and pack forms.
            try {
                //check parameters
                Guard.EmptyArgument(propertyName, "propertyName");
                Guard.NullArgument(currentInstance, "currentInstance");

                // In preview, element lists are written as groups and list parents do not force
                // the Container form, matching the adapter, which skips the ViewElementList flag
                // in preview.
                Boolean isPreview = operatingContext is IPreviewContext;

                ViewDiagramNode node = GetViewDiagramNode(currentInstance);
                var viewElementDiagramNode = node as ViewElementDiagramNode;

                //get the type definition of the instance
                ITypeDefinition typeDefinition = currentInstance.TypeDefinition;

                //find the view element definition associated with the type definition (or null if one doesn't
                //exist)
                IViewElementDefinition viewElementDefinition =
                    ViewElementDefinitionService.Current.FindById(typeDefinition.Id);

                // parentInstance is dereferenced without a guard, so a null parent throws here and
                // is logged as a failure to write the element start block.
                var parentViewElementDefinition =
                    ViewElementDefinitionService.Current.FindById(parentInstance.TypeDefinition.Id);
                // When the parent's own type id is not a known view element definition, the id of
                // the view element behind the parent's diagram node is tried instead.
                if (parentViewElementDefinition == null) {
                    if (GetViewDiagramNode(parentInstance) is ViewElementDiagramNode parentViewElementDiagramNode) {
                        parentViewElementDefinition = ViewElementDefinitionService.Current.FindById(parentViewElementDiagramNode.ViewElement.Id);
                    }
                }
                String typeDefinitionName;
                // A diagram node supplies the name of its inner type, so a list node writes the
                // item type name rather than the list type name.
                if (viewElementDiagramNode != null) {
                    typeDefinitionName = viewElementDiagramNode.CorrespondingTypeDefinition.InnerTypeDefinition.Name;
                }
                else {
                    typeDefinitionName = viewElementDefinition != null ?
                        viewElementDefinition.Name : typeDefinition.Name;
                }

                //if the container element has a simple property with the specified name
                if (parentViewElementDefinition != null
                        && parentViewElementDefinition.Properties.SimpleProperties.Any(property => property.Name == propertyName)) {
                    //write a non-tile and non-instance definition of the element start block
                    WriteLine("{0} = {1} {{", propertyName, typeDefinitionName);
                }
                    //otherwise, if the instance is a list
                else if (typeDefinition.IsList()) {
                    //write a tile version of the definition
                    if (viewElementDiagramNode is ListViewElementDiagramNode viewElementListDiagramNode) {
                        // A list whose diagram node is not a ListViewElementDiagramNode matches
                        // this branch but writes no header, while the indent is still increased
                        // below.
                        if (viewElementListDiagramNode.IsElementList && !isPreview) {
                            WriteLine(
                                "ElementList<{0}> {1} {2} {{",
                                typeDefinitionName,
                                viewElementListDiagramNode.OwnerPropertyName,
                                propertyName);
                        }
                        else {
                            WriteLine(
                                "Group<{0}> {1} {2} {{",
                                typeDefinitionName,
                                viewElementListDiagramNode.OwnerPropertyName,
                                propertyName);
                        }
                    }
                }
                    //otherwise, if the instance is built-in (eg. String)
                else if (typeDefinition.IsBuiltIn()) {
                    //write a instance version of the definition
                    WriteLine("{0} {{", typeDefinitionName);
                }
                    //otherwise, if the instance is complex (eg. non-built in, or a field) and does not represent a
                    //list of data properties in the workspace
                else if (viewElementDiagramNode is PropertyViewElementDiagramNode &&
                        !viewElementDiagramNode.IsList) {
                    var propertyViewElementDiagramNode = viewElementDiagramNode as PropertyViewElementDiagramNode;

                    // Single and SingleContainer differ only in whether the node's inner type is
                    // built from the container element definition.
                    String containerKeyword = IsContainerType(viewElementDiagramNode.CorrespondingTypeDefinition.InnerTypeDefinition)
                        ? "SingleContainer"
                        : "Single";

                    //write a instance version of the definition with the associated IL translation code from the
                    //diagram node
                    WriteLine("{0}<{1}> {2} {3} (Id=\"{4}\") {{",
                        containerKeyword,
                        typeDefinitionName,
                        propertyViewElementDiagramNode.OwnerPropertyName, propertyName,
                        node.Id.Value);
                }
                    // otherwise, the instance is either the container element (actual or hidden) or an element containing
                    // instances so it's not just a tile
                else if (ContainsInstances(currentInstance)
                        || viewElementDefinition != null && viewElementDefinition.IsContainer
                        || parentInstance.TypeDefinition.Classification.HasFlag(TypeDefinitionClassification.ViewElementList)
                            && !isPreview) {
                    // node may be null on this branch, for example when the instance has no
                    // diagram node but its definition is a container, and the Id is then empty.
                    WriteLine("Container<{0}> {1} (Id=\"{2}\") {{", typeDefinitionName, propertyName, node?.Id.Value);
                }
                else if (node != null
                        && ((ITypeDefinition)node.CorrespondingTypeDefinition).Classification.
                            HasFlag(TypeDefinitionClassification.ViewElementPack)) {
                    WriteLine("ElementPack<{0}> {1} (Id=\"{2}\") {{",
                        typeDefinitionName, propertyName, node.Id.Value);
                }
                else {
                    // This fallback also reads the Id from node, which is empty for an instance
                    // that reaches it without a diagram node.
                    WriteLine("{0} {1} (Id=\"{2}\") {{", typeDefinitionName, propertyName, node?.Id.Value);
                }

                //increase the indent for the properties
                IncreaseIndent();
            }
            catch (Exception ex) {
                ExceptionLogger.LogException(ex, "writing element start block");
                throw;
            }
        }

        /// <summary>
        /// Writes the end block for an element in a view element container to the Renravel IL.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteElementEndBlock() {
            // Must pair with WriteElementStartBlock; the indent is lowered before the brace so the
            // brace lines up with its opening line.
            try {
                //decrease the indent
                DecreaseIndent();

                //write the end block
                WriteLine("}}");
            }
            catch (Exception ex) {
                ExceptionLogger.LogException(ex, "writing element end block");
                throw;
            }
        }

        /// <summary>
        /// Writes a process map definition to the Renravel IL.
        /// </summary>
        /// <param name="processName">The name of the process.</param>
        /// <param name="processQualifiedName">The qualified name of the model the process is being written for.
        /// </param>
        /// <param name="isUploadProcess">True if the process is being written for an upload map, false if the
        ///		process is being written for a process map.</param>
        /// <param name="processIdentifier">The identifier of the upload map.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteProcessMap(String processName, String processQualifiedName,
                Boolean isUploadProcess, String processIdentifier) {
            try {
                // This form writes a single line with no body and no braces, unlike the overload
                // that takes a user name.
                WriteLine("{0} {1} To {2} (Id=\"{3}\")", isUploadProcess ? "UploadMap" : "ProcessMap",
                    processName, processQualifiedName, processIdentifier);
            }
            catch (Exception ex) {
                ExceptionLogger.LogException(ex, "writing process map");
                throw;
            }
        }

        /// <summary>
        /// Writes a process map definition to the Renravel IL.
        /// </summary>
        /// <param name="processName">The name of the process.</param>
        /// <param name="processQualifiedName">The qualified name of the model the process is being written for.
        /// </param>
        /// <param name="isUploadProcess">True if the process is being written for an upload map, false if the
        ///		process is being written for a process map.</param>
        /// <param name="processIdentifier">The identifier of the upload map.</param>
        /// <param name="currentUserName">The name of the user which the process is to be invoked for.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteProcessMap(String processName, String processQualifiedName,
                Boolean isUploadProcess, String processIdentifier, String currentUserName) {
            try {
                //start the process map block
                WriteLine("{0} {1} To {2} (Id=\"{3}\") {{", isUploadProcess ? "UploadMap" : "ProcessMap",
                    processName, processQualifiedName, processIdentifier);

                //write the current user name
                IncreaseIndent();
                // A null user name throws from the guard after the opening line has been written.
                WritePropertyValue("CurrentUser", currentUserName);
                DecreaseIndent();

                //close the block
                WriteLine("}}");
            }
            catch (Exception ex) {
                ExceptionLogger.LogException(ex, "writing process map");
                throw;
            }
        }

        /// <summary>
        /// Retrieves the view diagram node associated with a type definition instance.
        /// </summary>
        /// <param name="instance">The type definition instance the view diagram node is to be retrieved for.
        /// </param>
        /// <returns>The view diagram node that is the source of the specified instance's complex type definition,
        ///		otherwise null.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [CanBeNull]
        private static ViewDiagramNode GetViewDiagramNode(TypeDefinitionInstance instance) {
            //get the view diagram node associated with the type definition instance (or null if it doesn't represent
            //one)
            var complexTypeDefinition = instance.TypeDefinition as ComplexTypeDefinition;
            // Only complex type definitions whose Source is a diagram node map back to the
            // designer; every other instance yields null.
            if (complexTypeDefinition != null) {
                var viewNode = complexTypeDefinition.Source as ViewDiagramNode;
                if (viewNode != null) {
                    return viewNode;
                }
            }

            return null;
        }

        /// <summary>
        /// Determines whether the specified type definition is a container or not.
        /// </summary>
        /// <param name="typeDefinition">The type definition to determine whether it is a container.</param>
        /// <returns>True if the specified type definition describes a container type, otherwise false.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean IsContainerType([NotNull] ITypeDefinition typeDefinition) {
            // True only when the inner type's model definition is, or derives from, the container
            // element definition; a type with no view element model definition is never a
            // container.
            var viewElementDefinition =
                typeDefinition.InnerTypeDefinition.ModelDefinition as IViewElementDefinition;
            return viewElementDefinition != null
                && viewElementDefinition.IsAny(ViewElementDefinitionService.Current.ContainerElementViewElementDefinition);
        }

        /// <summary>
        /// Determines whether the specified type definition instance contains instances (eg. complex type
        ///		definitions who are not text or fields).
        /// </summary>
        /// <param name="typeDefinitionInstance">The type definition instance whose child type definition instances
        ///		are checked.</param>
        /// <returns>True if the type definition instance contains instances (eg. complex type definitions who
        ///		are not text or fields), otherwise false.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ContainsInstances([NotNull] TypeDefinitionInstance typeDefinitionInstance) {
            // Only a single-valued child whose type comes from a property diagram node counts;
            // list nodes and text or built-in children do not.
            var containsInstances = false;
            foreach (KeyValuePair<String, TypeDefinitionInstance> childInstancePair
                    in typeDefinitionInstance.PropertyValues) {
                var complexTypeDefinition = childInstancePair.Value.TypeDefinition as ComplexTypeDefinition;
                if (complexTypeDefinition != null) {
                    var viewElementDiagramNode = complexTypeDefinition.Source as PropertyViewElementDiagramNode;
                    if (viewElementDiagramNode != null && !viewElementDiagramNode.IsList) {
                        containsInstances = true;
                        break;
                    }
                }
            }

            return containsInstances;
        }
    }
}
