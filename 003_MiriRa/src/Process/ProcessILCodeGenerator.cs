/*
 * Builds the IL text for a process definition. Generate first clones the definition when any
 * input/output variable has a replacement type in the operating context. GenerateEntryPointMethod
 * then writes the method header, description, references placeholder, variable mappings,
 * identity-token and current-user blocks, the translated diagram body, the input/output exception
 * sub, service endpoint declarations and, for entity event processes, nested redo and undo
 * methods, all into one shared ProcessILTextWriter. Diagram nodes are turned into an instruction
 * tree and walked by a visitor that writes through that writer and records type references in the
 * ReferenceTracker. Those references replace the placeholder once all writing ends.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Project;
using MiriRa.Translation;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;
using MiriRa.View;

namespace MiriRa.Process {
    /// <summary>
    /// Entry point of IL generation for processes; every Generate call creates its own writer and
    /// StringBuilder, while the injected services are shared across calls.
    /// </summary>
    [UsedImplicitly]
    public class ProcessILCodeGenerator : IProcessCodeGenerator {
        private readonly IExpressionIlTranslator expressionTranslator;
        private readonly IInstructionNodeFactory instructionNodeFactory;
        /// <summary>
        /// Holds translation state between diagrams; writeRedoUndoMethods calls Reset before each
        /// nested redo or undo generation.
        /// </summary>
        private readonly InstructionTranslationService instructionTranslationService;
        /// <summary>
        /// Collects type references from variable tracking and from the visitors, then is read by
        /// ReplaceReferencesPlaceholder; nothing in this class clears it.
        /// </summary>
        private readonly ReferenceTracker referenceTracker;
        /// <summary>
        /// Walks an instruction tree and hands each node to the visitors; used only through
        /// VisitInstructionNodes.
        /// </summary>
        private readonly IInstructionNodeTreeWalker treeWalker;

        public ProcessILCodeGenerator( IInstructionNodeTreeWalker treeWalker , InstructionTranslationService instructionTranslationService , IInstructionNodeFactory instructionNodeFactory , IExpressionIlTranslator expressionTranslator , ReferenceTracker referenceTracker ) {
            this.treeWalker = treeWalker;
            this.instructionTranslationService = instructionTranslationService;
            this.instructionNodeFactory = instructionNodeFactory;
            this.expressionTranslator = expressionTranslator;
            this.referenceTracker = referenceTracker;
        }

        /// <summary>
        /// Returns the finished IL text. All sections go into one StringBuilder, and the references
        /// placeholder is replaced only after every section, including redo and undo methods, has
        /// been written.
        /// </summary>
        public string Generate( IProcessDefinition processDefinition , ModelGenerationFlag generationFlags , IOperatingContext operatingContext ) {
            try {
                StringBuilder sw = new StringBuilder();
                ProcessILTextWriter writer = new ProcessILTextWriter( new StringWriter( sw ) , operatingContext );
                string baseoperationName = string.Empty;
                // The clone happens only if at least one variable's type maps to a different type
                // Id, so the caller's definition is never mutated here. When one variable differs,
                // every variable of the clone is reassigned; unchanged ones get their own type
                // back.
                if ( processDefinition.RetrieveInputOutputVariables().Any( variable => variable.DataType.Id != variable.DataType.FindReplacementType( operatingContext ).Id ) ) {
                    processDefinition = (IProcessDefinition) processDefinition.Clone();
                    foreach ( IVariableDefinition variable in processDefinition.RetrieveInputOutputVariables() ) {
                        // The setter is reached through IBasicVariableDefinition, so the
                        // assignment below goes through that interface.
                        IBasicVariableDefinition basicVariable = variable;

                        basicVariable.DataType = basicVariable.DataType.FindReplacementType( operatingContext );
                    }
                }

                // Only derived processes carry a base name into WriteProcessStart; for all others
                // it stays the empty string.
                if ( processDefinition.ProcessType == ProcessType.Derived ) {
                    baseoperationName = processDefinition.BaseProcessDefinition.LocalizedQualifiedName;
                }

                // The placeholder id comes back null for corrective processes, and that null is
                // what ReplaceReferencesPlaceholder receives.
                GenerateEntryPointMethod( writer , processDefinition , baseoperationName , generationFlags , operatingContext , out String referencesPlaceholderId );


                return writer.ReplaceReferencesPlaceholder( Convert.ToString( sw ) , referenceTracker , referencesPlaceholderId , operatingContext );
            } catch ( Exception error ) {
                // Log this error since it is normally caught and logged in a thread.
                ExceptionLogger.LogException( error , "generating IL for process [{0}] [flags: [{1}]]" , processDefinition , generationFlags );

                // A bare rethrow keeps the original stack trace after the error has been logged
                // here.
                throw;
            }
        }

        /// <summary>
        /// Usually returns the process's localized qualified name. If the owner is a plain view
        /// element pack whose replacement is an extended pack, the name is rebuilt under that pack;
        /// e.g. replacement pack "Ext.Pack" and process "Save" give "Ext.Pack.Save".
        /// </summary>
        private string GetProcessEntryPointMethodName(IProcessDefinition processDefinition, IOperatingContext operatingContext) {
            String processName = processDefinition.LocalizedQualifiedName;

            // global processDefinition contained in view element pack definition, reroute to extension processDefinition in extension view element pack.
            IViewElementPackDefinition viewElementPackDefinition = processDefinition.Owner as IViewElementPackDefinition;
            // Packs that are already ExtendedViewElementPackDefinition are left alone, so they are
            // never rerouted a second time.
            if ( viewElementPackDefinition != null && !( viewElementPackDefinition is ExtendedViewElementPackDefinition ) ) {
                IViewElementPackDefinition extendedViewElementPackDefinition = TranslationModelManagementService.Current.FindReplacementElementPack( viewElementPackDefinition , operatingContext );

                // If the replacement is not an extended pack, the original qualified name is kept.
                if ( extendedViewElementPackDefinition is IExtendedViewElementPackDefinition ) {
                    processName = String.Format( "{0}.{1}" , extendedViewElementPackDefinition.LocalizedQualifiedName , processDefinition.Name );
                }
            }

            return processName;
        }

        /// <summary>
        /// Writes one complete process method in a fixed order. Each IncreaseIndent has a matching
        /// DecreaseIndent, so later sections start at the same indent level. The method recurses
        /// through writeRedoUndoMethods.
        /// </summary>
        private void GenerateEntryPointMethod( ProcessILTextWriter writer , IProcessDefinition processDefinition , string baseProcessName , ModelGenerationFlag generationFlags , IOperatingContext operatingContext , out string referencesPlaceholderId ) {
            // A process owned by a ViewElementPackDefinition is always written as Normal, whatever
            // its declared type.
            ProcessType actualProcessType = processDefinition.Owner is ViewElementPackDefinition ? ProcessType.Normal : processDefinition.ProcessType;
            string processName = GetProcessEntryPointMethodName( processDefinition , operatingContext );

            writer.WriteProcessStart( processName , actualProcessType , baseProcessName , generationFlags , processDefinition );

            writeDescription( writer , processDefinition );

            referencesPlaceholderId = null;
            // Corrective processes get no placeholder, so their references are never spliced in.
            if ( !processDefinition.Classification.IsCorrectiveProcess() ) {
                writer.WriteReferencesPlaceHolder( out referencesPlaceholderId );
            }

            writer.IncreaseIndent();

            // Only variables typed InputOutput are mapped into locals here; plain Input and Output
            // variables are not part of this mapping.
            writer.WriteInputOutputMapping( processDefinition.RetrieveInputOutputVariables().Where( variable => variable.VariableType == VariableType.InputOutput ) );

            writer.DecreaseIndent();

            // The override-validation block is written before the diagram body, so the body can
            // use the converted list.
            writeIndentityToken( writer , processDefinition );

            // Current-user information is written both before and after the body, so the
            // identity-token output is also assigned at the end.
            writeCurrentUserInformation( writer , processDefinition );

            IProcessDiagramModel processModel = processDefinition.RetrieveProcessModel();

            // The returned visitors are reused for the exception sub; they are null when the
            // process has no diagram.
            IInstructionNodeVisitor[] instructionNodeVisitors = WriteProcessDiagram( writer , processDefinition , generationFlags , operatingContext , processModel );

            writer.IncreaseIndent();

            // Mirrors the earlier input mapping by copying the InputOutput locals back to the
            // outputs.
            writer.WriteLocalVariableToOutputMapping( processDefinition.RetrieveInputOutputVariables().Where( variable => variable.VariableType == VariableType.InputOutput ) );

            writer.DecreaseIndent();

            writeCurrentUserInformation( writer , processDefinition );

            writer.WriteProcessEnd( actualProcessType , processDefinition );

            //Redo process doesn't have a start activity so we need to skip this
            if ( !processDefinition.Classification.HasFlag( ProcessClassificationType.Redo ) ) {
                // When there is no diagram the start node is null, and that null is passed on to
                // the node factory.
                StartNode startNode = processModel?.Nodes.OfType<StartNode>().FirstOrDefault();
                WriteActivityExceptionSub( startNode , writer , processDefinition , operatingContext , instructionNodeVisitors , generationFlags );
            }

            writeGrpcServiceEndpointDefinition( writer , processDefinition );

            if ( !processDefinition.Classification.IsCorrectiveProcess() ) {
                // Redo and undo methods are written only when the owning entity has an event whose
                // process property points at this process.
                if ( processDefinition.Owner is IEntityDefinition entity && entity.Events.FirstOrDefault( currentEvent => currentEvent.ProcessProperty.ProcessDefinition.Equals( processDefinition ) ) != null ) {
                    writeRedoUndoMethods( writer , processDefinition , baseProcessName , generationFlags , operatingContext );
                }
            }
        }

        /// <summary>
        /// Translates the diagram into an instruction tree and writes it one indent deeper. Returns
        /// null and writes nothing when processModel is null.
        /// </summary>
        private IInstructionNodeVisitor[] WriteProcessDiagram( ProcessILTextWriter writer , IProcessDefinition processDefinition , ModelGenerationFlag generationFlags , IOperatingContext operatingContext , IProcessDiagramModel processModel ) {
            IInstructionNodeVisitor[] instructionNodeVisitors = null;

            if ( processModel != null ) {
                //must do this here because the diagram may not have a start node
                processModel.DiagramContext.ProcessDefinition = processDefinition;
                processModel.DiagramContext.OperatingContext = operatingContext;

                // The diagram context must hold the definition and operating context before
                // translation, which is why they are set just above.
                IInstructionNode rootInstruction = instructionTranslationService.Translate( processModel , generationFlags , operatingContext );

                // In debug mode a DebugBeginProcessInstructionNode becomes the new root. The
                // translated root and one DebugSetVariableValueInstructionNode per input/output
                // variable are attached as its immediate next instructions in that order, and a
                // DebugEndProcessInstructionNode is appended through AppendNextInstruction.
                if ( generationFlags.HasFlag( ModelGenerationFlag.DebugProcess ) ) {
                    //add extra instructions
                    DebugBeginProcessInstructionNode debugBeginProcessNode = new DebugBeginProcessInstructionNode();

                    debugBeginProcessNode.AppendImmediateNextInstruction(rootInstruction);

                    foreach ( IVariableDefinition variable in processDefinition.RetrieveInputOutputVariables() ) {
                        debugBeginProcessNode.AppendImmediateNextInstruction( new DebugSetVariableValueInstructionNode {
                            VariableDefinition = variable
                        });
                    }

                    rootInstruction = debugBeginProcessNode;

                    rootInstruction.AppendNextInstruction(new DebugEndProcessInstructionNode());
                }

                // A single visitor writes IL through the shared writer and reports type references
                // to the shared tracker.
                instructionNodeVisitors = new IInstructionNodeVisitor[] {
                    new ILCodeGeneratorInstructionNodeVisitor( processDefinition , writer , processModel.DiagramContext , expressionTranslator , referenceTracker , generationFlags , operatingContext )
                };

                writer.IncreaseIndent();

                VisitInstructionNodes( instructionNodeVisitors , rootInstruction );

                writer.DecreaseIndent();
            }

            return instructionNodeVisitors;
        }

        /// <summary>
        /// Applies only to event handlers, and only when all of these exist: an identity variable
        /// (IsIdentityToken, else member CurrentUser), an OverriddenValidations list of
        /// ValidationResult, and an ExistingEventDetail of EventDetail type. If any is missing,
        /// nothing is written.
        /// </summary>
        private void writeIndentityToken( ProcessILTextWriter writer , IProcessDefinition processDefinition ) {
            // Users may not supply the identity token in which case compute it.
            if ( processDefinition.Classification.HasFlag( ProcessClassificationType.EventHandler ) ) {
                IVariableDefinition identityTokenVariableDefinition = processDefinition.RetrieveInputVariables().FirstOrDefault( variableDefinition => variableDefinition.IsIdentityToken );

                // If we didn't find it look to another property that is used to identify the entities.
                if ( identityTokenVariableDefinition == null ) {
                    identityTokenVariableDefinition = processDefinition.RetrieveInputVariables().FirstOrDefault( variableDefinition => variableDefinition.MemberName == "CurrentUser" );
                }

                IVariableDefinition identityTokenContainerVariableDefinition = processDefinition.RetrieveInputVariables().FirstOrDefault( variableDefinition => variableDefinition.MemberName == "OverriddenValidations" );

                IVariableDefinition unmodifiedOverrideValidationsVariableDefinition = processDefinition.RetrieveInputVariables().FirstOrDefault( variableDefinition => variableDefinition.MemberName == "ExistingEventDetail" );

                if ( identityTokenVariableDefinition != null && identityTokenContainerVariableDefinition != null && identityTokenContainerVariableDefinition.DataType.IsList() && Equals( identityTokenContainerVariableDefinition.DataType.InnerTypeDefinition , new ValidationResultTypeDefinition() ) && unmodifiedOverrideValidationsVariableDefinition != null && Equals( unmodifiedOverrideValidationsVariableDefinition.DataType , new EventDetailTypeDefinition() ) ) {
                    // If the identity variable's type is named "User", the literal "null" is
                    // passed as the current user instead of Inputs.CurrentUser.
                    string currentUserInputName = identityTokenVariableDefinition.DataType.Name == "User" ? "null" : "Inputs.CurrentUser";

                    // The temporary name ends with the MD5 hash of the process id, so it differs
                    // between processes.
                    String overridenValidationResultListTemporaryName = string.Format( "ConvertedEventRegistration{0}" , processDefinition.Id.ToString().Md5Hash() );

                    writer.IncreaseIndent();

                    writer.WriteOverrideValidations( currentUserInputName , "Inputs.ExistingEventDetail" , "Inputs.OverriddenValidations" , overridenValidationResultListTemporaryName );

                    writer.DecreaseIndent();
                }
            }
        }

        /// <summary>
        /// Writes the trimmed description. The second check looks at the trimmed text, so
        /// surrounding whitespace is never written.
        /// </summary>
        private void writeDescription( ProcessILTextWriter writer , IProcessDefinition processDefinition ) {
            if ( !processDefinition.Description.IsNotEmpty() ) {
                return;
            }

            String description = processDefinition.Description.Trim();

            if ( !description.IsNotEmpty() ) {
                return;
            }

            writer.WriteProcessDescription( description );
        }

        /// <summary>
        /// Only for classifications that need an identity token. It builds a conversion expression
        /// and writes it as an assignment to Outputs.IdentityToken inside an IsNotMissing check on
        /// the identity input.
        /// </summary>
        private void writeCurrentUserInformation( ProcessILTextWriter writer , IProcessDefinition processDefinition ) {
            if ( processDefinition.Classification.RequiresIdentityToken() ) {
                IVariableDefinition currentUserVariableDefinition = processDefinition.RetrieveInputVariables().FirstOrDefault( variableDefinition => variableDefinition.IsIdentityToken );

                if ( currentUserVariableDefinition == null ) {
                    currentUserVariableDefinition = processDefinition.RetrieveInputVariables().FirstOrDefault( variableDefinition => variableDefinition.MemberName == "CurrentUser" );
                }

                if ( currentUserVariableDefinition != null ) {

                    string identityToken = null;

                    // The whole input is converted when the project names no identifier property,
                    // or when an entity identity uses "[Identifier]"; e.g. member CurrentUser
                    // gives "Text.ConvertToIdentityToken( Inputs.CurrentUser )".
                    if ( ProjectDefinition.Current.IdentityTokenSetting.IdentifierPropertyId == null || ( ProjectDefinition.Current.IdentityTokenSetting.Type == IdentityType.Entity && ProjectDefinition.Current.IdentityTokenSetting.IdentifierPropertyId.Value == "[Identifier]" ) ) {
                        identityToken = String.Format( "Text.ConvertToIdentityToken( Inputs.{0} )" , currentUserVariableDefinition.MemberName );
                    } else if ( currentUserVariableDefinition.DataType.ModelDefinition is IPropertiesProviderModelDefinition propertiesProvider ) {
                        EntityDefinitionProperty identityProperty = propertiesProvider.Properties.FirstOrDefault( property => property.Id == ProjectDefinition.Current.IdentityTokenSetting.IdentifierPropertyId );

                        if ( identityProperty != null ){
                            identityToken = String.Format( "Text.ConvertToIdentityToken( Inputs.{0}.{1} )" , currentUserVariableDefinition.MemberName , identityProperty.Name );
                        }
                    }

                    // When no expression was built, no block is written at all.
                    if ( identityToken.IsNotEmpty() ) {
                        writer.IncreaseIndent();

                        writer.WriteBeginIfBlock( String.Format( "{0}( Inputs.{1} )" , ProcessIlKeywordProviderService.IsNotMissing , currentUserVariableDefinition.MemberName ) );

                        writer.WriteAssignment( "Outputs.IdentityToken" , identityToken , false );

                        writer.WriteEndBlock();

                        writer.DecreaseIndent();
                    }
                }
            }
        }

        /// <summary>
        /// Each nested generation writes into the same writer after the current method. The name
        /// passed through becomes the nested methods' base process name.
        /// </summary>
        private void writeRedoUndoMethods( ProcessILTextWriter writer , IProcessDefinition processDefinition , string processName , ModelGenerationFlag generationFlags , IOperatingContext operatingContext ) {
            IEntityDefinition entityDefinition = processDefinition.Owner as IEntityDefinition;

            if ( entityDefinition != null ) {
                EventDefinition currentEvent = entityDefinition.Events.FirstOrDefault( bound => bound.ProcessProperty.ProcessDefinition.Equals( processDefinition ) );

                if ( currentEvent != null ) {

                    // Write Redo
                    if ( currentEvent.HasRedo ) {
                        // Translation state is reset before each nested generation, so the redo
                        // diagram starts from a reset service.
                        instructionTranslationService.Reset();
                        GenerateEntryPointMethod( writer , currentEvent.RedoProcessDefinition , processName , generationFlags , operatingContext , out string redoReferencesPlaceholderid );
                    }

                    // Write Undo
                    if ( currentEvent.HasReversal ) {
                        // The service is reset again so the reversal translation does not follow
                        // directly on the redo translation.
                        instructionTranslationService.Reset();
                        GenerateEntryPointMethod( writer , currentEvent.ReversalProcessDefinition , processName , generationFlags , operatingContext , out string undoReferencesPlaceholderid );
                    }
                }
            }
        }

        /// <summary>
        /// Raises Started on every visitor, walks the tree once with all visitors together, then
        /// raises Completed on every visitor.
        /// </summary>
        private void VisitInstructionNodes(IInstructionNodeVisitor[] instructionNodeVisitors, IInstructionNode startNode )
        {
            foreach ( IInstructionNodeVisitor visitor in instructionNodeVisitors ) {
                visitor.RaiseStarted();
            }

            treeWalker.Walk( startNode , instructionNodeVisitors );

            foreach ( IInstructionNodeVisitor visitor in instructionNodeVisitors ) {
                visitor.RaiseCompleted();
            }
        }

        private void WriteActivityExceptionSub(IProcessNode startNode, ProcessILTextWriter writer, IProcessDefinition processDefinition, IOperatingContext operatingContext, IInstructionNodeVisitor[] instructionNodeVisitors, ModelGenerationFlag generationFlags )
        {
            Guard.State(
                processDefinition.Classification.HasFlag(ProcessClassificationType.Redo),
                "Redo processes do not have input/output sections.");

            // Create the ILCodeGeneratorInstructionNodeVisitor if we didn't generate any.
            if ( instructionNodeVisitors == null )
            {
                // With no diagram there is no diagram context, so the visitor receives null for
                // it.
                instructionNodeVisitors = new IInstructionNodeVisitor[]
                {
                    new ILCodeGeneratorInstructionNodeVisitor(
                        processDefinition,
                        writer,
                        null,
                        expressionTranslator,
                        referenceTracker,
                        generationFlags,
                        operatingContext)
                };
            }

            // Create instruction nodes for any variables that we find in this operation.
            IInputVariableInstructionNode sourceInstructionNode = instructionNodeFactory.CreateNode<IInputVariableInstructionNode>(startNode, null, null);
            // Both nodes are created from the same start node, which is null when the process has
            // no diagram.
            IOutputVariableInstructionNode destinationInstructionNode = instructionNodeFactory.CreateNode<IOutputVariableInstructionNode>(startNode, null, null);

            // The output node gets the classification here, before any variables are added to it.
            destinationInstructionNode.ProcessClassification = processDefinition.Classification;

            // Add them to their respectful nodes.
            AddBaseInputOutputVariables(processDefinition);
            // Every variable's type is tracked. The switch puts Input variables only in the source
            // node and Output variables only in the destination node. Any other VariableType is
            // tracked but added to neither.
            foreach (IVariableDefinition variable in processDefinition.RetrieveInputOutputVariables())
            {
                TrackVariableTypeReferences(variable);

                switch (variable.VariableType)
                {
                    case VariableType.Input:
                        sourceInstructionNode.AddVariable(variable);
                        break;
                    case VariableType.Output:
                        destinationInstructionNode.AddVariable(variable);
                        break;
                    // InputOutput variables go into both nodes, so they appear in both sections.
                    case VariableType.InputOutput:
                        sourceInstructionNode.AddVariable(variable);
                        destinationInstructionNode.AddVariable(variable);
                        break;
                }
            }

            // For event handlers, the page version is retrieved only if the diagram contains a
            // save, delete or run-event node.
            if ( processDefinition.Classification.HasFlag(ProcessClassificationType.EventHandler ) ) {
                IProcessDiagramModel processDiagramModel = processDefinition.RetrieveProcessModel();

                sourceInstructionNode.RetrievePageVersion = processDiagramModel.Nodes.OfType<SaveNode>().Any() ||
                                                              processDiagramModel.Nodes.OfType<DeleteNode>().Any() ||
                                                              processDiagramModel.Nodes.OfType<RunEventNode>().Any();
            }

            // The synthetic IdentityToken output is added after all declared variables.
            AddIdentityTokenOutputVariableFieldIfRequired(destinationInstructionNode, processDefinition);

            // Visit the sourceInstructionNode first.
            if ( !processDefinition.Classification.IsCorrectiveProcess() ) {
                // Corrective processes skip the input section and emit only the output section.
                VisitInstructionNodes(instructionNodeVisitors, sourceInstructionNode);
            }

            // Then the destination sourceInstructionNode.
            VisitInstructionNodes(instructionNodeVisitors, destinationInstructionNode);
        }

        /// <summary>
        /// Adds an output named IdentityToken of Text type. This matches the Outputs.IdentityToken
        /// assignment that writeCurrentUserInformation writes for the same classifications.
        /// </summary>
        private void AddIdentityTokenOutputVariableFieldIfRequired(IOutputVariableInstructionNode destinationInstructionNode, IProcessDefinition processDefinition )
        {
            if (processDefinition.Classification.RequiresIdentityToken())
            {
                destinationInstructionNode.AddVariable(
                    new VariableDefinition.VariableDefinition("IdentityToken", new TextTypeDefinition(), VariableType.Output));
            }
        }

        /// <summary>
        /// Only for processes with a base definition. It tracks the types of overridable variables
        /// that are not overridden; other variables are skipped here.
        /// </summary>
        private void AddBaseInputOutputVariables(IProcessDefinition processDefinition)
        {
            if ( processDefinition.BaseProcessDefinition != null ) {
                foreach ( var variable in processDefinition.RetrieveInputOutputVariables().Where( variableDefinition => variableDefinition is IOverridableVariableDefinition && !( (IOverridableVariableDefinition) variableDefinition ).IsOverridden ) ) {
                    TrackVariableTypeReferences( variable );
                }
            }   
        }

        /// <summary>
        /// Types in the global namespace are never tracked. For lists the element type is tracked;
        /// e.g. a list of Customer in a project namespace adds Customer. A list with a null inner
        /// type falls back to the list type itself.
        /// </summary>
        private void TrackVariableTypeReferences(IVariableDefinition variable)
        {
            if ( !Equals( variable.DataType.Namespace , NamespaceInfo.Global ) )
            {
                if (variable.DataType.IsList() && variable.DataType.InnerTypeDefinition != null)
                {
                    referenceTracker.Add(variable.DataType.InnerTypeDefinition);
                }
                else
                {
                    referenceTracker.Add(variable.DataType);
                }
            }
        }

        /// <summary>
        /// The gRPC and REST checks are independent, so one process can get both declarations, and
        /// both use the project's service endpoint namespace.
        /// </summary>
        private void writeGrpcServiceEndpointDefinition(ProcessILTextWriter writer, IProcessDefinition processDefinition)
        {
            if ( processDefinition.IsGrpcServiceEndpoint ) {
                writer.WriteGrpcServiceEndpoint(ProjectDefinition.Current.ServiceEndpointNamespace);
            }

            IRestServiceEndpointDefinition restServiceEndpointDefinition = processDefinition.RestServiceEndpointDefinition;
            if (restServiceEndpointDefinition != null)
            {
                writer.WriteRestServiceEndpoint(
                    restServiceEndpointDefinition.Category,
                    restServiceEndpointDefinition.Title,
                    restServiceEndpointDefinition.Description,
                    ProjectDefinition.Current.ServiceEndpointNamespace,
                    restServiceEndpointDefinition.Method,
                    restServiceEndpointDefinition.UriTemplate,
                    processDefinition);
            }
        }
    }
}
