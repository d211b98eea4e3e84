/*
 * Converts process definitions to and from an XML document whose root is a ProcessDefinition
 * element, carrying identity, flags, owner, variables, the raw diagram and an optional REST
 * endpoint. Serialize writes attributes and child elements. Deserialize uses the CorrectionType
 * attribute to choose between a standard path and a correction path. Each path resolves the models
 * it refers to (owner, base process, forward process) through service locators before building
 * variables. When a referenced process cannot be resolved, the outcome depends on the
 * ModelLoadContext: the UnprocessedDependency event is raised and null returned, a placeholder is
 * created, or a MissingDependencyException is thrown. The diagram is kept as raw XML on load and
 * is only turned into a model by DeserializeProcessModel.
 */
using MiriRa.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Exception;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.CorrectionProcess;
using MiriRa.DataTransfer;
using MiriRa.Entity;
using MiriRa.Project;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;
using MiriRa.View;

namespace MiriRa.Process
{
    /// <summary>
    /// Holds no state besides the two injected serializers and the subscribers of
    /// UnprocessedDependency, which is how unresolved references are reported to callers of
    /// Deserialize.
    /// </summary>
    [UsedImplicitly]
    public class ProcessDefinitionXmlSerializer : IProcessDefinitionXmlSerializer, IDependencyXmlSerializer
    {
        // Holds an instance of the serializer supporting the serialization of the process' diagram 
        private readonly IProcessDiagramXmlSerializer processDiagramXmlSerializer;
        /// <summary>
        /// Used both for the full Variables list of normal and Reversal processes and for the
        /// override entries of derived processes.
        /// </summary>
        private readonly IVariableDefinitionXmlSerializer variableDefinitionXmlSerializer;

        /// <summary>
        /// Creates a new instance of type <see cref="ProcessDefinitionXmlSerializer"></see>. 
        /// </summary>
        public ProcessDefinitionXmlSerializer(
            IVariableDefinitionXmlSerializer variableDefinitionXmlSerializer,
            IProcessDiagramXmlSerializer processDiagramXmlSerializer)
        {
            this.variableDefinitionXmlSerializer = variableDefinitionXmlSerializer;
            // Stored as given. The diagram serializer is used only by Serialize, because
            // DeserializeProcessModel resolves its own instance from ServiceFactory.
            this.processDiagramXmlSerializer = processDiagramXmlSerializer;
        }

        /// <inheritdoc />
        public bool IsCorrectionProcess(XDocument serializedProcessDefinition, out Identifier forwardProcessId)
        {
            try
            {
                var processElement = serializedProcessDefinition.RequiredElement("ProcessDefinition");
                // Only the presence of ForwardProcessId decides the answer; CorrectionType is not
                // consulted here, although Serialize always writes both attributes together.
                var forwardProcessIdAttribute = processElement.Attribute("ForwardProcessId");

                if (forwardProcessIdAttribute == null)
                {
                    forwardProcessId = null;
                    return false;
                }

                forwardProcessId = Identifier.Parse(forwardProcessIdAttribute.Value);

                return true;
            }
            catch (Exception exception)
            {
                // Logs with context and rethrows with a bare throw, which keeps the original stack
                // trace; every public method here follows this pattern.
                exception.LogException("determining whether the process represents a correction process");

                throw;
            }
        }

        /// <inheritdoc />
        public XDocument Serialize(IProcessDefinition processDefinition)
        {
            try
            {
                XElement processModelRootElement;

                // A definition whose diagram was never turned into a model still holds the raw
                // element that Deserialize stored, and that element is written back unchanged.
                // Once a model exists, it is serialized again so the current model state is
                // written.
                if (processDefinition.DeserializedProcessModel == null)
                {
                    processModelRootElement = new XElement("ProcessDiagram", processDefinition.SerializedProcessModel);
                }
                else
                {
                    processModelRootElement = new XElement("ProcessDiagram", 
                        this.processDiagramXmlSerializer.SerializeModel(processDefinition.DeserializedProcessModel));
                }

                var processDefinitionElement = new XElement("ProcessDefinition");

                // Correction processes get neither a name attribute nor OwnerId.
                // DeserializeCorrectionProcess never reads them and builds the definition from the
                // forward process instead.
                switch (processDefinition)
                {
                    case ICorrectionProcessDefinition _:
                        break;

                    default:
                        // The attribute name depends on the process type: ProcessName for Normal,
                        // LastKnownName for every other type. DeserializeStandardProcess calls the
                        // same helper, so both sides pick the same name.
                        processDefinitionElement.Add(new XAttribute(this.GetProcessNameProperty(processDefinition.ProcessType), processDefinition.Name));
                        processDefinitionElement.Add(new XAttribute("OwnerId", processDefinition.Owner.Id));
                        break;
                }

                // Variables are written for every non-correction process and for Reversal
                // corrections. The reader calls RequiredElement("Variables") for every correction
                // type except Redo, so this condition and the Redo check in
                // DeserializeCorrectionProcess must be kept in step when correction types are
                // added.
                if (processDefinition is not ICorrectionProcessDefinition correctionProcess || correctionProcess.CorrectionType == CorrectionType.Reversal)
                {
                    processDefinitionElement.Add(this.SerializeInputOutputVariables(processDefinition));
                }

                // ProcessId, ProcessType, Classification and IsRemovable are written for every
                // definition. Deserialize requires ProcessId, and only the standard path requires
                // ProcessType.
                processDefinitionElement.Add(new XAttribute("ProcessId", processDefinition.Id));

                processDefinitionElement.Add(new XAttribute("ProcessType", processDefinition.ProcessType));
                processDefinitionElement.Add(new XAttribute("Classification", processDefinition.Classification));
                processDefinitionElement.Add(new XAttribute("IsRemovable", processDefinition.IsRemovable));

                // The flags below are written only when they differ from the defaults the reader
                // passes to OptionalAttribute (false, or true for CanRename). A default value
                // therefore leaves no attribute, and changing a default on one side alone changes
                // how old documents load.
                if (processDefinition.IsSignatureProvider)
                {
                    processDefinitionElement.Add(new XAttribute("SignatureProvider", processDefinition.IsSignatureProvider));
                }

                if (processDefinition.IsGrpcServiceEndpoint)
                {
                    processDefinitionElement.Add(new XAttribute("IsServiceEndpoint", processDefinition.IsGrpcServiceEndpoint));
                }

                if (!processDefinition.CanRename)
                {
                    processDefinitionElement.Add(new XAttribute("CanRename", processDefinition.CanRename));
                }

                if (processDefinition.IsUnitTest)
                {
                    processDefinitionElement.Add(new XAttribute("IsUnitTest", processDefinition.IsUnitTest));
                }

                if (processDefinition.ProcessType == ProcessType.Derived)
                {
                    // Derived processes must have BaseProcessDefinition set, or accessing its Id
                    // throws. On load, the id is resolved back through EnsureBaseProcessIsKnown.
                    processDefinitionElement.Add(new XAttribute("BaseProcessId", processDefinition.BaseProcessDefinition.Id));
                }

                if (processDefinition.Description.IsNotEmpty())
                {
                    processDefinitionElement.Add(new XAttribute("Description", processDefinition.Description));
                }

                if (processDefinition is ICorrectionProcessDefinition correctionProcessDefinition)
                {
                    // ForwardProcessId is the attribute IsCorrectionProcess checks, and
                    // CorrectionType is the one Deserialize uses to choose the correction path.
                    processDefinitionElement.Add(new XAttribute("ForwardProcessId", correctionProcessDefinition.ForwardProcessDefinition.Id));
                    processDefinitionElement.Add(new XAttribute("CorrectionType", correctionProcessDefinition.CorrectionType));
                }

                // The resulting child order is Variables (when written), ProcessDiagram, then
                // ServiceEndpoints; the reader looks children up by name.
                processDefinitionElement.Add(processModelRootElement);

                this.SerializeRestServiceEndpointDefinition(processDefinitionElement, processDefinition);

                return new XDocument(processDefinitionElement);
            }
            catch (Exception exception)
            {
                exception.LogException("serializing process [{0}]", processDefinition);

                throw;
            }
        }

        /// <inheritdoc />
        public IProcessDefinition Deserialize(XDocument serializedProcessDefinition, LibraryDco libraryDco)
        {
            try
            {
                // Passing a null load context means missing owners are not created. A missing base
                // or forward process then raises UnprocessedDependency and yields null instead of
                // throwing.
                return this.Deserialize(
                    serializedProcessDefinition, 
                    libraryDco, 
                    null);
            }
            catch (Exception exception)
            {
                exception.LogException("deserializing process");

                throw;
            }
        }

        /// <inheritdoc />
        public IProcessDefinition Deserialize(
            XDocument serializedProcessDefinition,
            LibraryDco libraryDco, 
            ModelLoadContext modelLoadContext)
        {
            var processElement = serializedProcessDefinition.RequiredElement("ProcessDefinition");
            // Parsed outside the try so the id is in scope for the log message. A missing
            // ProcessDefinition element or ProcessId attribute therefore escapes without that log
            // entry.
            var processId = Identifier.Parse(processElement.RequiredAttribute("ProcessId"));

            try
            {
                ProcessDefinition processDefinition;
                var correctionTypeAttribute = processElement.OptionalAttribute("CorrectionType");

                // Path selection rests on CorrectionType, whereas IsCorrectionProcess looks at
                // ForwardProcessId; documents written by Serialize carry both or neither.
                if (correctionTypeAttribute == null)
                {
                    processDefinition = this.DeserializeStandardProcess(
                        processId,
                        libraryDco,
                        processElement,
                        modelLoadContext);
                }
                else
                {
                    processDefinition = this.DeserializeCorrectionProcess(
                        processId,
                        processElement,
                        modelLoadContext);
                }

                // Null means a base or forward process was reported through UnprocessedDependency,
                // so no diagram is read and the caller receives null.
                if (processDefinition == null)
                {
                    return null;
                }

                // The first child element of ProcessDiagram is stored as raw XML; First throws
                // InvalidOperationException if ProcessDiagram has no child. It is turned into a
                // model only later, by DeserializeProcessModel.
                var processDiagram = processElement.RequiredElement("ProcessDiagram").Elements().First();

                processDefinition.SerializedProcessModel = processDiagram;

                return processDefinition;
            }
            catch (Exception exception)
            {
                exception.LogException("deserializing process [Id = [{0}]]", processId);

                throw;
            }
        }

        /// <inheritdoc />
        public IPropertiesProviderModelDefinition RetrieveOwnerModelDefinition(
            XDocument serializedProcessDefinition,
            out Identifier ownerId)
        {
            try
            {
                var processElement = serializedProcessDefinition.RequiredElement("ProcessDefinition");
                // Documents written for correction processes carry no OwnerId, so
                // RequiredAttribute fails for them here.
                ownerId = Identifier.Parse(processElement.RequiredAttribute("OwnerId"));

                var ownerModel = ownerId.FindModelById();
                // The as-cast gives null when the found model is not a properties provider, while
                // ownerId is still returned through the out parameter.
                return ownerModel as IPropertiesProviderModelDefinition;
            }
            catch (Exception exception)
            {
                exception.LogException("determining owner model");

                throw;
            }
        }

        /// <inheritdoc />
        public IProcessDiagramModel DeserializeProcessModel(
            IProcessDefinition processDefinition,
            IOperatingContext operatingContext)
        {
            try
            {
                // Resolves a fresh diagram serializer from ServiceFactory instead of using the
                // injected field, and feeds it the raw XML kept by Deserialize.
                var processDiagram = ServiceFactory.Current.Create<IProcessDiagramXmlSerializer>().DeserializeModel(
                    processDefinition.SerializedProcessModel,
                    processDefinition,
                    operatingContext);

                ((IProcessDiagramContextProvider)processDiagram).DiagramContext.ProcessDefinition = processDefinition;

                // Both casts assume the serializer returns an object implementing
                // IProcessDiagramContextProvider and IProcessDiagramModel; otherwise an
                // InvalidCastException reaches the catch.
                return (IProcessDiagramModel)processDiagram;
            }
            catch (Exception exception)
            {
                // The name for the log message is produced through ExceptionLogger.Try rather than
                // by calling Convert.ToString directly.
                var processName = ExceptionLogger.Try(() => Convert.ToString(processDefinition));
                exception.LogException("deserializing process model for process [{0}]", processName);

                throw;
            }
        }

        /// <summary>
        /// Triggers the event <see cref="UnprocessedDependency"></see>, if it has subscribers.
        /// </summary>
        /// <param name="eventArgs">Event argument passed to subscribers.</param>
        protected void OnUnprocessedDependency(UnprocessedDependencyEventArgs eventArgs)
        {
            // With no subscriber, the reported dependency goes nowhere and the caller of
            // Deserialize only sees a null result.
            this.UnprocessedDependency?.Invoke(this, eventArgs);
        }

        /// <inheritdoc />
        public event EventHandler<UnprocessedDependencyEventArgs> UnprocessedDependency;

        /// <summary>
        /// A missing or empty Classification yields Unknown. Callers combine the result with |=, so
        /// parsed flags are added to whatever classification the constructor already set rather
        /// than replacing it.
        /// </summary>
        private ProcessClassificationType ParseClassification(XElement processElement)
        {
            var classification = processElement.OptionalAttribute("Classification");

            var processClassification = ProcessClassificationType.Unknown;

            if (classification.IsNotEmpty())
            {
                processClassification = classification.ToEnum<ProcessClassificationType>();
            }

            return processClassification;
        }

        /// <summary>
        /// Normal maps to ProcessName; Derived and every other type map to LastKnownName.
        /// </summary>
        private string GetProcessNameProperty(ProcessType processType)
        {
            switch (processType)
            {
                case ProcessType.Normal:

                    return "ProcessName";

                default:

                    return "LastKnownName";
            }
        }

        /// <summary>
        /// The Variables element is required. Each child is added with overwriting disabled, and
        /// associated input variables are appended only after all of them.
        /// </summary>
        private void DeserializeInputOutputVariables(IProcessDefinition processDefinition, XElement processElement)
        {
            var variableDefinitionsEncoded = processElement.RequiredElement("Variables").Elements();
            foreach (var variableDefinitionEncoded in variableDefinitionsEncoded)
            {
                processDefinition.AddInputOutput(
                    variableDefinitionXmlSerializer.DeserializeVariable(variableDefinitionEncoded), false);
            }

            this.AddAssociatedInputVariables(processDefinition);
        }

        private void AddAssociatedInputVariables(IProcessDefinition processDefinition)
        {
            // HasFlag with a combined value is true only when both bits are set. For example, View
            // alone gives false, while View plus Initialization passes.
            if (processDefinition.Classification.HasFlag(ProcessClassificationType.View | ProcessClassificationType.Initialization))
            {
                var viewDefinition = processDefinition.Owner as IViewDefinition;

                if (viewDefinition != null)
                {
                    // Scans every entity definition in the global context and looks for one with
                    // an event associated with the owning view.
                    var entities = EntityDefinitionService.Current.RetrieveDefinitions(GlobalContext.Current);

                    if (entities.Any(entityDefinition => entityDefinition.RetrieveAssociatedEvent(viewDefinition) != null))
                    {
                        // Marking the variable External makes SerializeInputOutputVariables skip
                        // it, so it is never written and is added again on each load.
                        var classification = VariableClassificationType.Pinned | VariableClassificationType.Locked | VariableClassificationType.External;

                        var existingEventDetailVariableDefinitionV = new VariableDefinition.VariableDefinition(
                            "ExistingEventDetail",
                            new EventDetailTypeDefinition(),
                            VariableType.Input,
                            classification);

                        // Overwriting is enabled so that this definition replaces any same
                        // variable read from the Variables element.
                        processDefinition.AddInputOutput(existingEventDetailVariableDefinitionV, overwriteExisting: true);
                    }
                }
            }
        }

        private ProcessDefinition DeserializeCorrectionProcess(
            Identifier correctionProcessIdentifier,
            XElement correctionProcessElement,
            ModelLoadContext modelLoadContext)
        {
            // Both attributes are parsed before the try, so a missing or invalid value escapes
            // without the correction-specific log message.
            var forwardProcessIdentifier =
                Identifier.Parse(correctionProcessElement.RequiredAttribute("ForwardProcessId"));
            var correctionType =
                correctionProcessElement.RequiredAttribute("CorrectionType").ToEnum<CorrectionType>();

            try
            {
                // A null result means the forward process was reported through
                // UnprocessedDependency, and the correction process is not built.
                var forwardProcess = this.EnsureForwardProcessIsKnown(
                    correctionProcessIdentifier,
                    forwardProcessIdentifier,
                    modelLoadContext);

                if (forwardProcess == null)
                {
                    return null;
                }

                // IsRemovable defaults to true when the attribute is absent, matching Serialize,
                // which always writes it.
                var correctionProcessDefinition = new CorrectionProcessDefinition(
                    correctionProcessIdentifier,
                    forwardProcess,
                    correctionType)
                {
                    IsRemovable = correctionProcessElement.OptionalAttribute("IsRemovable", true)
                };

                var classification = this.ParseClassification(correctionProcessElement);
                // The parsed classification is OR-ed onto the constructor's value, so flags the
                // constructor sets are kept.
                correctionProcessDefinition.Classification |= classification;

                // inputOutput variable is serialized only for the reverse correction process
                // for redo correction process variables are inherited from the forward process definition
                if (correctionType == CorrectionType.Redo)
                {
                    correctionProcessDefinition.RefreshInheritedVariables();
                }
                else
                {
                    // Reuses the standard variable reader, including the associated-input step, so
                    // Reversal documents must contain a Variables element.
                    this.DeserializeInputOutputVariables(correctionProcessDefinition, correctionProcessElement);
                }

                return correctionProcessDefinition;
            }
            catch (Exception exception)
            {
                exception.LogException(
                    "deserializing [{0}] process for process [Id ={1}]",
                    correctionType,
                    forwardProcessIdentifier);

                throw;
            }
        }

        private ProcessDefinition DeserializeStandardProcess(
            Identifier standardProcessIdentifier,
            LibraryDco libraryDco,
            XElement standardProcessElement,
            ModelLoadContext modelLoadContext)
        {
            // ProcessType must be read first, because it decides which attribute holds the name.
            var processType =
                standardProcessElement.RequiredAttribute("ProcessType").ToEnum<ProcessType>();
            var parentQualifiedName = standardProcessElement.RequiredAttribute(
                this.GetProcessNameProperty(processType));

            try
            {
                // The owner may be null: without a load context nothing is created, and
                // CreateMissingOwner returns null when no classification flag matches.
                var owner = this.LoadOwner(
                    standardProcessElement,
                    libraryDco,
                    modelLoadContext);

                // The OptionalAttribute defaults here mirror the conditions under which Serialize
                // omits each flag.
                var currentProcess = new ProcessDefinition(
                    parentQualifiedName,
                    standardProcessIdentifier,
                    libraryDco,
                    owner)
                {
                    Description = standardProcessElement.OptionalAttribute("Description"),
                    IsGrpcServiceEndpoint = standardProcessElement.OptionalAttribute("IsServiceEndpoint", false),
                    CanRename = standardProcessElement.OptionalAttribute("CanRename", true),
                    IsSignatureProvider = standardProcessElement.OptionalAttribute("SignatureProvider", false),
                    IsRemovable = standardProcessElement.OptionalAttribute("IsRemovable", true),
                    IsUnitTest = standardProcessElement.OptionalAttribute("IsUnitTest", false)
                };

                var classification = this.ParseClassification(standardProcessElement);
                currentProcess.Classification |= classification;

                // For derived processes, the order matters. The base is resolved, the inherited
                // variables are refreshed from it, and only then are overrides applied, because
                // ApplyOverrides looks them up by VariableId.
                if (processType == ProcessType.Derived)
                {
                    // For a definition with a base, this element holds only overridden variables,
                    // as written by SerializeInputOutputVariables.
                    var variablesOverrideEncoded = standardProcessElement.RequiredElement("Variables").Elements();
                    var baseProcessIdentifier = Identifier.Parse(standardProcessElement.RequiredAttribute("BaseProcessId"));
                    var baseProcessDefinition =
                        this.EnsureBaseProcessIsKnown(currentProcess, baseProcessIdentifier, modelLoadContext);

                    if (baseProcessDefinition == null)
                    {
                        // The partly built process is discarded; the unresolved base has already
                        // been reported through UnprocessedDependency.
                        return null;
                    }

                    currentProcess.BaseProcessDefinition = baseProcessDefinition;

                    currentProcess.RefreshInheritedVariables();

                    this.ApplyOverrides(currentProcess, variablesOverrideEncoded);
                }
                else
                {
                    this.DeserializeInputOutputVariables(currentProcess, standardProcessElement);
                }

                // Only standard processes read ServiceEndpoints; the correction path does not,
                // although Serialize writes the element for any definition that has an endpoint.
                currentProcess.RestServiceEndpointDefinition = this.DeserializeRestServiceEndpointDefinition(standardProcessElement, currentProcess);

                return currentProcess;
            }
            catch (Exception exception)
            {
                exception.LogException(
                    "deserializing process [Name: [{0}], ID: [{1}]]",
                    parentQualifiedName,
                    standardProcessIdentifier);

                throw;
            }
        }

        /// <summary>
        /// Looks the owner up by id first. A placeholder is created only when a load context is
        /// supplied and the lookup finds no properties provider.
        /// </summary>
        private IPropertiesProviderModelDefinition LoadOwner(XElement processElement, LibraryDco libraryDco, ModelLoadContext modelLoadContext)
        {
            var ownerIdentifier =
                Identifier.Parse(processElement.RequiredAttribute("OwnerId"));
            var owner = ownerIdentifier.FindModelById() as IPropertiesProviderModelDefinition;
            if (owner == null && modelLoadContext != null)
            {
                owner = this.CreateMissingOwner(processElement, libraryDco, ownerIdentifier);
            }

            return owner;
        }

        /// <summary>
        /// The first matching flag wins, in the order Entity, View, ViewElementPack, ViewElement,
        /// DataTransfer. For example, View plus Initialization takes the view branch, and a
        /// classification of Unknown returns null.
        /// </summary>
        private IPropertiesProviderModelDefinition CreateMissingOwner(XElement processElement, LibraryDco libraryDco, Identifier ownerIdentifier)
        {
            IPropertiesProviderModelDefinition owner = null;

            var ownerClassification = this.ParseClassification(processElement);
            if (ownerClassification.HasFlag(ProcessClassificationType.Entity))
            {
                owner = EntityDefinitionService.Current.CreateMissingEntity(ownerIdentifier, libraryDco);
            }
            else if (ownerClassification.HasFlag(ProcessClassificationType.View))
            {
                owner = ViewDefinitionService.Current.CreateMissingView(ownerIdentifier, libraryDco);
            }
            else if (ownerClassification.HasFlag(ProcessClassificationType.ViewElementPack))
            {
                owner = ViewElementPackDefinitionService.Current.CreateMissingElementPack(ownerIdentifier, libraryDco);
            }
            else if (ownerClassification.HasFlag(ProcessClassificationType.ViewElement))
            {
                owner = ViewElementDefinitionService.Current.CreateMissingViewElement(ownerIdentifier, libraryDco);
            }
            else if (ownerClassification.HasFlag(ProcessClassificationType.DataTransfer))
            {
                owner = DataTransferDefinitionService.Current.CreateMissingDataTransfer(
                    ownerIdentifier,
                    libraryDco);
            }

            return owner;
        }

        /// <summary>
        /// There are three outcomes. A process the service already knows is returned. With a load
        /// context that does not know the id, a placeholder base is created, or a
        /// MissingDependencyException is thrown. In every other case the dependency is reported and
        /// null returned.
        /// </summary>
        private IProcessDefinition EnsureBaseProcessIsKnown(
            IProcessDefinition currentProcess,
            Identifier baseProcessIdentifier,
            ModelLoadContext modelLoadContext)
        {
            var baseProcessDefinition = ProcessDefinitionService.Current.FindById(baseProcessIdentifier);
            if (baseProcessDefinition == null)
            {
                // An id the load context already knows, or a missing load context, takes the else
                // branch instead of creating a placeholder.
                if (modelLoadContext != null && !modelLoadContext.IsKnownModel(baseProcessIdentifier))
                {
                    baseProcessDefinition = this.ResolveMissingDerivedProcessBase(
                        currentProcess,
                        baseProcessIdentifier);

                    if (baseProcessDefinition == null)
                    {
                        var exceptionMessage = "Cannot find a process with the ID " + baseProcessIdentifier +
                                               " ( based on ) while processing " + currentProcess;

                        throw new MissingDependencyException(
                            baseProcessIdentifier,
                            exceptionMessage);
                    }
                }
                else
                {
                    // The dependent is identified by its qualified name, and the missing base by
                    // its id as a string.
                    this.OnUnprocessedDependency(
                        new UnprocessedDependencyEventArgs(currentProcess.QualifiedName, Convert.ToString(baseProcessIdentifier)));

                    return null;
                }
            }

            return baseProcessDefinition;
        }

        /// <summary>
        /// Mirrors EnsureBaseProcessIsKnown, but never creates a placeholder. With a load context
        /// that does not know the id it throws straight away; otherwise it reports the dependency
        /// and returns null.
        /// </summary>
        private IProcessDefinition EnsureForwardProcessIsKnown(
            Identifier correctionProcessIdentifier,
            Identifier forwardProcessIdentifier,
            ModelLoadContext modelLoadContext)
        {
            var forwardProcessDefinition = ProcessDefinitionService.Current.FindById(forwardProcessIdentifier);
            if (forwardProcessDefinition == null)
            {
                if (modelLoadContext != null && !modelLoadContext.IsKnownModel(forwardProcessIdentifier))
                {
                    var currentProcessDescription =
                        $"Forward Process [Id = {forwardProcessIdentifier}]";
                    var exceptionMessage = "Cannot find an process with the ID " + forwardProcessIdentifier +
                                           " ( forward process ) while processing " + currentProcessDescription;

                    throw new MissingDependencyException(
                        forwardProcessIdentifier,
                        exceptionMessage);
                }

                // Here the dependent is identified by the correction process id value, not by a
                // qualified name as in the base-process case.
                this.OnUnprocessedDependency(
                    new UnprocessedDependencyEventArgs(correctionProcessIdentifier.Value, Convert.ToString(forwardProcessIdentifier)));

                return null;
            }

            return forwardProcessDefinition;
        }

        /// <summary>
        /// Picks the base owner from the current owner. An extended entity gives ExtendedEntity,
        /// and an extended element pack gives MergedFrom, which overwrites the entity result when
        /// both apply. The inheritance BaseModel is consulted only when neither applies. The
        /// placeholder takes the current process name and lives in the base owner's library; with
        /// no base owner, null is returned.
        /// </summary>
        private IProcessDefinition ResolveMissingDerivedProcessBase(
            IProcessDefinition currentProcess,
            Identifier baseProcessIdentifier)
        {
            IProcessDefinition missingBaseProcessDefinition = null;
            IPropertiesProviderModelDefinition baseOwner = null;

            var extendedEntityOwner = currentProcess.Owner as IExtendedEntityDefinition;
            if (extendedEntityOwner != null)
            {
                baseOwner = extendedEntityOwner.ExtendedEntity;
            }

            var extendedElementPackOwner = currentProcess.Owner as IExtendedViewElementPackDefinition;
            if (extendedElementPackOwner != null)
            {
                baseOwner = extendedElementPackOwner.MergedFrom;
            }

            if (baseOwner == null)
            {
                var inheritanceOwner = currentProcess.Owner as IInheritanceModel;
                if (inheritanceOwner != null)
                {
                    baseOwner = inheritanceOwner.BaseModel as IPropertiesProviderModelDefinition;
                }
            }

            if (baseOwner != null)
            {
                missingBaseProcessDefinition = ProcessDefinitionService.Current.CreateMissingProcess(
                    currentProcess.Name,
                    baseProcessIdentifier,
                    baseOwner.LibraryDefinition.LibraryDco,
                    baseOwner);
            }

            return missingBaseProcessDefinition;
        }

        private void ApplyOverrides(ProcessDefinition currentProcess, IEnumerable<XElement> variablesOverrideEncoded)
        {
            // ToDictionary throws if two inherited variables share a VariableId.
            var inputOutputVariables =
                currentProcess.RetrieveInputOutputVariables().ToDictionary(definition => definition.VariableId);

            foreach (var variableOverrideEncoded in variablesOverrideEncoded)
            {
                var variableDefinition = variableDefinitionXmlSerializer.DeserializeVariable(variableOverrideEncoded);
                // Override entries whose id is not among the inherited variables are ignored, and
                // so are inherited variables that are not overridable, via the null-conditional
                // call.
                if (inputOutputVariables.ContainsKey(variableDefinition.VariableId))
                {
                    var overridableVariableDefinition =
                        inputOutputVariables[variableDefinition.VariableId] as IOverridableVariableDefinition;

                    // The mapping goes from the inherited variable's data type id to the data type
                    // id stored in the override entry.
                    overridableVariableDefinition?.ApplyOverride(
                        new OverrideMapping(
                            overridableVariableDefinition.DataType.Id,
                            variableDefinition.DataType.Id));
                }
            }
        }

        private XElement SerializeInputOutputVariables(IProcessDefinition currentProcess)
        {
            var encodedVariables = new XElement("Variables");
            var variableDefinitions = currentProcess.RetrieveInputOutputVariables();

            // With a base process, only overridden overridable variables are written, since all
            // others are rebuilt from the base by RefreshInheritedVariables on load.
            if (currentProcess.BaseProcessDefinition != null)
            {
                variableDefinitions = variableDefinitions.OfType<IOverridableVariableDefinition>().Where(currentVariableDefinition => currentVariableDefinition.IsOverridden);
            }

            foreach (var variableDefinition in variableDefinitions)
            {
                // External variables are skipped, such as the ExistingEventDetail input added by
                // AddAssociatedInputVariables; they are recreated on load rather than stored.
                if (!variableDefinition.Classification.HasFlag(VariableClassificationType.External))
                {
                    encodedVariables.Add(variableDefinitionXmlSerializer.SerializeVariable(variableDefinition));
                }
            }

            return encodedVariables;
        }

        private IRestServiceEndpointDefinition DeserializeRestServiceEndpointDefinition(XElement element, ProcessDefinition processDefinition)
        {
            IRestServiceEndpointDefinition restServiceEndpointDefinition = null;

            // Only the first Endpoint element is read, and only if its Type is REST; otherwise the
            // result stays null. Missing child elements become empty strings.
            var serviceEndpoints = element.Element("ServiceEndpoints");
            if (serviceEndpoints != null)
            {
                var endpoint = serviceEndpoints.Element("Endpoint");
                if (endpoint != null && endpoint.RequiredAttribute("Type") == "REST")
                {
                    restServiceEndpointDefinition = new RestServiceEndpointDefinition
                    {
                        Category = endpoint.Element("Category").IfNotNull(element => element.Value) ?? string.Empty,
                        Description = endpoint.Element("Description").IfNotNull(element => element.Value) ?? string.Empty,
                        Method = endpoint.Element("Method").IfNotNull(element => element.Value) ?? string.Empty,
                        Title = endpoint.Element("Title").IfNotNull(element => element.Value) ?? string.Empty,
                        UriTemplate = endpoint.Element("UriTemplate").IfNotNull(element => element.Value) ?? string.Empty
                    };

                    // Header and query lists use the same reader and differ only in the element
                    // name they look for.
                    this.DeserializeEndpointInputVariableDefinitionCollection(restServiceEndpointDefinition.HeaderInputVariables, endpoint, "HeaderInputVariables");
                    this.DeserializeEndpointInputVariableDefinitionCollection(restServiceEndpointDefinition.QueryInputVariables, endpoint, "QueryInputVariables");
                }
            }

            return restServiceEndpointDefinition;
        }

        /// <summary>
        /// Every child of the named element is read regardless of its own name. Ids that fail
        /// TryParse are skipped, and an absent list leaves the collection untouched.
        /// </summary>
        private void DeserializeEndpointInputVariableDefinitionCollection(IRestServiceEndpointInputVariableDefinitionCollection restServiceEndpointInputVariableDefinitionCollection, XElement endpoint, string inputVariablesName)
        {
            var inputVariables = endpoint.Element(inputVariablesName);

            Identifier variableDefinitionId = null;
            if (inputVariables != null)
            {
                foreach (var inputVariable in inputVariables.Elements())
                {
                    if (Identifier.TryParse(inputVariable.RequiredAttribute("VariableDefinitionId"), out variableDefinitionId))
                    {
                        restServiceEndpointInputVariableDefinitionCollection.AddVariableDefinition(variableDefinitionId);
                    }
                }
            }
        }

        /// <summary>
        /// Texts are wrapped in CDATA and nulls written as empty strings. Since the reader also
        /// maps absent elements to empty strings, null and empty cannot be told apart after a round
        /// trip.
        /// </summary>
        private void SerializeRestServiceEndpointDefinition(XElement element, IProcessDefinition processDefinition)
        {
            var restServiceEndpointDefinition = processDefinition.RestServiceEndpointDefinition;

            if (restServiceEndpointDefinition != null)
            {
                var serviceEndpoints = new XElement("ServiceEndpoints");
                element.Add(serviceEndpoints);

                var endpoint = new XElement("Endpoint");
                endpoint.Add(new XAttribute("Type", "REST"));
                endpoint.Add(new XElement("Category", new XCData(restServiceEndpointDefinition.Category ?? string.Empty)));
                endpoint.Add(new XElement("Description", new XCData(restServiceEndpointDefinition.Description ?? string.Empty)));
                endpoint.Add(new XElement("Method", new XCData(restServiceEndpointDefinition.Method ?? string.Empty)));
                endpoint.Add(new XElement("Title", new XCData(restServiceEndpointDefinition.Title ?? string.Empty)));
                endpoint.Add(new XElement("UriTemplate", new XCData(restServiceEndpointDefinition.UriTemplate ?? string.Empty)));

                // Empty collections produce no element, which the reader handles because it
                // tolerates a missing list.
                if (restServiceEndpointDefinition.HeaderInputVariables.IsNotEmpty())
                {
                    endpoint.Add(this.SerializeVariableDefinition(restServiceEndpointDefinition.HeaderInputVariables, "HeaderInputVariables", "HeaderInputVariable"));
                }

                if (restServiceEndpointDefinition.QueryInputVariables.IsNotEmpty())
                {
                    endpoint.Add(this.SerializeVariableDefinition(restServiceEndpointDefinition.QueryInputVariables, "QueryInputVariables", "QueryInputVariable"));
                }

                serviceEndpoints.Add(endpoint);
            }
        }

        /// <summary>
        /// Writes one child per entry carrying only its VariableDefinitionId. The child name is not
        /// checked by DeserializeEndpointInputVariableDefinitionCollection.
        /// </summary>
        private XElement SerializeVariableDefinition(IRestServiceEndpointInputVariableDefinitionCollection inputVariableDefinitionCollection, string collectionElementName, string elementName)
        {
            var collectionElement = new XElement(collectionElementName);

            foreach (var inputVariable in inputVariableDefinitionCollection)
            {
                var element = new XElement(elementName);
                element.Add(new XAttribute("VariableDefinitionId", inputVariable.VariableDefinitionId));
                collectionElement.Add(element);
            }

            return collectionElement;
        }
    }
}
