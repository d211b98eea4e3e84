/*
 * Models a process in a project library: its base process in an inheritance chain, its owner,
 * flags such as classification and endpoint settings, its input/output variables, and a diagram
 * kept both as XML and as a lazily deserialized object. Most setters refuse changes once the
 * process is immutable. They also raise property-change notifications, including for properties
 * computed from others, such as Name and IsSignatureImplementation. All variables live in one
 * collection; a derived process rebuilds its inherited part from the base through
 * RetrieveOverridableVariableCollection and RefreshInheritedVariables, keeping overrides by
 * variable Id. The complex type and the diagram object are built on first request under their own
 * locks and then cached, so code that replaces variables or XML must refresh those caches, as
 * PerformModelSpecificUpdateFrom does. Public methods mostly log failures through ExceptionLogger
 * and rethrow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Configuration;
using MiriRa.Entity;
using MiriRa.Project;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;

namespace MiriRa.Process
{
    public class ProcessDefinition : ModelDefinition<IProcessDefinition>, IProcessDefinition
    {
        #region Fields

        /// <summary>
        /// Holds every input/output variable of the process, both those pulled from the base and
        /// the process's own. The reference never changes, so resets undefine and re-add entries in
        /// place rather than swapping in a new collection.
        /// </summary>
        private readonly IVariableDefinitionCollection processInputOutputs;
        /// <summary>
        /// Guards the diagram object. RetrieveProcessModel, the DeserializedProcessModel accessors
        /// and Clone all lock on it, so the diagram is not deserialized while a clone is being
        /// serialized.
        /// </summary>
        private readonly object processModelLock = new object();
        private IProcessDefinition baseProcessDefinition;
        private bool canRename;
        /// <summary>
        /// Serialises the first build of complexTypeDefinition in GetTypeDefinition, so two callers
        /// don't create two different type objects.
        /// </summary>
        private object complexTypeLock = new object();
        private ProcessClassificationType classification;
        /// <summary>
        /// Cached result of GetTypeDefinition. Once built it is not rebuilt;
        /// PerformModelSpecificUpdateFrom patches its Inputs and Outputs members instead of
        /// replacing it.
        /// </summary>
        private ComplexTypeDefinition complexTypeDefinition;
        /// <summary>
        /// Created on first use by the Deserializer property; read it through that property.
        /// </summary>
        private IProcessDefinitionXmlSerializer deserializer;
        /// <summary>
        /// Object form of processModel, null until RetrieveProcessModel runs. It must be cleared
        /// whenever processModel is replaced, so the next call deserializes the new XML.
        /// </summary>
        private IProcessDiagramModel deserializedProcessModel;
        private bool isGrpcServiceEndpoint;
        private bool isRemovable;
        private bool isSignatureProvider;
        private bool isUnitTest;
        /// <summary>
        /// Supplies the namespace of the process, so Namespace cannot be read while this is null.
        /// </summary>
        private IPropertiesProviderModelDefinition owner;
        /// <summary>
        /// XML form of the diagram. When present, RetrieveProcessModel deserializes from it;
        /// otherwise it creates a new empty diagram.
        /// </summary>
        private XElement processModel;
        private ProcessType processType;
        private IRestServiceEndpointDefinition restServiceEndpointDefinition;
        #endregion

        #region Construction

        public ProcessDefinition(string name, Identifier processId, LibraryDco libraryDco,
                                 IPropertiesProviderModelDefinition ownerModelDefinition)
            : base(name, processId, libraryDco, null)
        {
            Guard.NullArgument(libraryDco, "libraryDco");
            Guard.NullArgument(processId, "processId");

            // These go through the property setters, so they raise change notifications.
            // IsSignatureProvider is already false, so that setter returns early without
            // notifying.
            CanRename = true;
            IsSignatureProvider = false;
            IsRemovable = true;

            processInputOutputs = new VariableDefinitionCollection();

            // The owner's model type fixes the starting classification; for example, an owner
            // whose ModelType is View yields Classification View. A null owner leaves the enum at
            // its default value, and any owner type outside the five listed throws, so a new kind
            // of owner must be added here.
            if (ownerModelDefinition != null)
            {
                switch (ownerModelDefinition.ModelType)
                {
                case ModelType.Entity:
                    Classification = ProcessClassificationType.Entity;
                    break;
                case ModelType.ViewElement:
                    Classification = ProcessClassificationType.ViewElement;
                    break;
                case ModelType.View:
                    Classification = ProcessClassificationType.View;
                    break;
                case ModelType.ViewElementPack:
                    Classification = ProcessClassificationType.ViewElementPack;
                    break;
                case ModelType.DataTransfer:
                    Classification = ProcessClassificationType.DataTransfer;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("ownerModelDefinition", $"Invalid owner model type [{ownerModelDefinition.ModelType}]");
                }
            }

            // Assigned to the field rather than through the Owner setter, so no notification is
            // raised during construction.
            owner = ownerModelDefinition;
        }

        #endregion

        #region Properties

        public virtual IProcessDefinition BaseProcessDefinition
        {
            get { return baseProcessDefinition; }
            set
            {
                // Assigning the same base again returns before the immutability check, so a no-op
                // assignment is allowed even on an immutable process.
                if (object.Equals(baseProcessDefinition, value))
                {
                    return;
                }

                Guard.State(IsImmutable, () => "Cannot modify an immutable process: " + this);

                // A process whose Id matches this one's cannot be its own base.
                if (value != null && value.Id == Id)
                {
                    throw new NotSupportedException("Cannot base a process on itself.");
                }

                baseProcessDefinition = value;
                // Name, HasMissingDependency and IsSignatureImplementation are computed from the
                // base, so listeners are told they may have changed along with the base itself.
                OnPropertyChanged(prop => HasMissingDependency);
                OnPropertyChanged(prop => Name);
                OnPropertyChanged(prop => IsSignatureImplementation);
                OnPropertyChanged(prop => IsImmutable);
                OnPropertyChanged(prop => BaseProcessDefinition);

                // ProcessType is derived from whether a base is present: Normal without one,
                // Derived with one.
                ProcessType = baseProcessDefinition == null
                                  ? ProcessType.Normal
                                  : ProcessType.Derived;
            }
        }

        /// <inheritdoc />
        public override bool HasMissingDependency
        {
            // Looks at this process and its immediate base only.
            get { return IsMissingModel || (BaseProcessDefinition != null && BaseProcessDefinition.IsMissingModel); }
        }

        public override bool IsImmutable
        {
            get { return base.IsImmutable; }
        }

        public override ModelType ModelType
        {
            get { return ModelType.Process; }
        }

        public override string Name
        {
            get
            {
                // A derived process reports its base's name instead of its own stored name. For a
                // chain C → B → A of ProcessDefinition objects, C.Name returns B.Name, which
                // returns A.Name.
                if (BaseProcessDefinition != null)
                {
                    return BaseProcessDefinition.Name;
                }
                return base.Name;
            }
        }

        public override NamespaceInfo Namespace
        {
            // Read from the owner on every access, so changing Owner changes the namespace; with
            // no owner this dereferences null and throws.
            get { return Owner.PropertyNamespace; }
        }

        public ProcessClassificationType Classification
        {
            get { return classification; }
            set
            {
                if (classification == value)
                {
                    return;
                }

                Guard.State(IsImmutable, () => "Cannot modify an immutable process: " + this);

                classification = value;
                // IsCorrectiveProcess is computed from Classification, hence the extra
                // notification.
                OnPropertyChanged(prop => IsCorrectiveProcess);
                OnPropertyChanged(prop => Classification);
            }
        }

        public bool IsCorrectiveProcess
        {
            // Flag test: true when Classification includes Reversal or Redo, alone or combined
            // with other flags.
            get { return Classification.HasAnyFlag(ProcessClassificationType.Reversal, ProcessClassificationType.Redo); }
        }

        public bool IsRemovable
        {
            get { return isRemovable; }
            set
            {
                if (isRemovable == value)
                {
                    return;
                }

                Guard.State(IsImmutable, () => "Cannot modify an immutable process: " + this);

                isRemovable = value;
                OnPropertyChanged(prop => IsRemovable);
            }
        }

        public bool IsGrpcServiceEndpoint
        {
            get { return isGrpcServiceEndpoint; }
            set
            {
                // This setter, RestServiceEndpointDefinition and IsUnitTest have no immutability
                // check, unlike the guarded setters around them.
                if (isGrpcServiceEndpoint == value)
                {
                    return;
                }

                isGrpcServiceEndpoint = value;
                OnPropertyChanged(prop => IsGrpcServiceEndpoint);
            }
        }

        public IRestServiceEndpointDefinition RestServiceEndpointDefinition
        {
            get { return restServiceEndpointDefinition; }
            set
            {
                if (Equals(restServiceEndpointDefinition, value))
                {
                    return;
                }

                restServiceEndpointDefinition = value;
                OnPropertyChanged(prop => RestServiceEndpointDefinition);
            }
        }

        public bool IsUnitTest
        {
            get { return isUnitTest; }
            set
            {
                if (isUnitTest == value)
                {
                    return;
                }

                isUnitTest = value;
                OnPropertyChanged(prop => IsUnitTest);
            }
        }

        public bool IsSignatureProvider
        {
            get { return isSignatureProvider; }
            set
            {
                if (isSignatureProvider == value)
                {
                    return;
                }

                Guard.State(IsImmutable, () => "Cannot modify an immutable process: " + this);

                isSignatureProvider = value;
                OnPropertyChanged(prop => IsSignatureProvider);
            }
        }

        public bool IsSignatureImplementation
        {
            get
            {
                var result = false;
                // True only for a derived process whose chain root is a signature provider. With A
                // a provider, B based on A and C based on B, both B and C return true, while A
                // returns false because it has no base.
                if (BaseProcessDefinition != null && FindRootProcess().IsSignatureProvider)
                {
                    result = true;
                }

                return result;
            }
        }

        public IPropertiesProviderModelDefinition Owner
        {
            get { return owner; }
            set
            {
                if (object.Equals(owner, value))
                {
                    return;
                }

                Guard.State(IsImmutable, () => "Cannot modify an immutable process: " + this);

                owner = value;
                // Namespace is read from the owner, so it is announced as changed too.
                OnPropertyChanged(prop => Namespace);
                OnPropertyChanged(prop => Owner);
            }
        }

        public ProcessType ProcessType
        {
            get { return processType; }
            // Private, and set only by the BaseProcessDefinition setter and
            // PerformModelSpecificUpdateFrom; it records whether a base is present.
            private set
            {
                if (processType == value)
                {
                    return;
                }

                Guard.State(IsImmutable, () => "Cannot modify an immutable process: " + this);

                processType = value;
                OnPropertyChanged(prop => ProcessType);
            }
        }

        public XElement SerializedProcessModel
        {
            get { return processModel; }
            set
            {
                // For XElement, object.Equals is reference identity, so a new element with the
                // same content still counts as a change. Setting this does not clear the
                // deserialized diagram; callers replacing the XML must reset that cache
                // themselves.
                if (object.Equals(processModel, value))
                {
                    return;
                }

                Guard.State(IsImmutable, () => "Cannot modify an immutable process: " + this);

                processModel = value;
                OnPropertyChanged(prop => SerializedProcessModel);
            }
        }

        public IProcessDiagramModel DeserializedProcessModel
        {
            get
            {
                // Reads under the same lock as RetrieveProcessModel, so a read waits until any
                // build in progress has finished.
                lock (processModelLock)
                {
                    return deserializedProcessModel;
                }
            }
            private set
            {
                if (object.Equals(deserializedProcessModel, value))
                {
                    return;
                }

                Guard.State(IsImmutable, () => "Cannot modify an immutable process: " + this);

                lock (processModelLock)
                {
                    deserializedProcessModel = value;
                    // The notification is raised while the lock is held, so handlers run inside
                    // it.
                    OnPropertyChanged(prop => DeserializedProcessModel);
                }
            }
        }

        public bool IsDebuggingEnabled
        {
            // The flag is stored in the current user settings, keyed by the process Id, not in
            // this object, so two process objects with the same Id share it.
            get { return Settings.Current.UserSettings.IsDiagnosticModeEnabledForProcess(DiagnosticMode.Debug, Id); }
            set
            {
                // Compares through the getter, which reads the settings each time; the settings
                // are written only when the stored state differs.
                if (IsDebuggingEnabled == value)
                {
                    return;
                }

                var settings = Settings.Current.UserSettings;
                if (value)
                {
                    settings.EnableDiagnosticsForProcess(DiagnosticMode.Debug, Id);
                }
                else
                {
                    settings.DisableDiagnosticsForProcess(DiagnosticMode.Debug, Id);
                }

                OnPropertyChanged(prop => IsDebuggingEnabled);
            }
        }

        public bool CanRename
        {
            get { return canRename; }
            set
            {
                if (canRename == value)
                {
                    return;
                }

                Guard.State(IsImmutable, () => "Cannot modify an immutable process: " + this);

                canRename = value;
                OnPropertyChanged(prop => CanRename);
            }
        }

        /// <summary>
        /// Exposes the base process to code that works with IInheritanceModel in general.
        /// </summary>
        IModelDefinition IInheritanceModel.BaseModel
        {
            get { return BaseProcessDefinition; }
        }

        private IProcessDefinitionXmlSerializer Deserializer
        {
            // Created through ServiceFactory on first use and kept for the life of this object.
            get { return deserializer ?? (deserializer = ServiceFactory.Current.Create<IProcessDefinitionXmlSerializer>()); }
        }
        #endregion
        
        #region Methods

        public bool GetHasDerivedProcessDefinitions(IOperatingContext operatingContext)
        {
            try
            {
                // Any stops at the first descendant found, so this answers yes or no without
                // listing them all. Unlike FindDescendants, it calls the service without the extra
                // true argument.
                return ProcessDefinitionService.Current.FindDescendants(this, operatingContext).Any();
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "determining whether process [{0}] has derived processes", this);
                throw;
            }
        }

        /// <summary>
        ///     Retrieves the immediate descendants of this process model.
        /// </summary>
        /// <returns>An enumeration of find descendants.</returns>
        public IEnumerable<IInheritanceModel> FindDescendants(IOperatingContext operatingContext)
        {
            try
            {
                return ProcessDefinitionService.Current.FindDescendants(this, operatingContext, true);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "retrieving descendants of Process[{0}]", this);
                throw;
            }
        }

        /// <summary>
        ///     Retrieves the type definition for the process model definition.
        /// </summary>
        /// <returns>Complex type definition for the process.</returns>
        public IComplexTypeDefinition GetTypeDefinition()
        {
            try
            {
                // Double-checked build. The outer null test skips the lock once the type exists;
                // the inner one stops a caller that waited on the lock from building a second
                // copy.
                if (complexTypeDefinition == null)
                {
                    lock (complexTypeLock)
                    {
                        if (complexTypeDefinition == null)
                        {
                            // create an untracked type definition for the process.
                            var typeDefinition = new UntrackedTypeDefinition(Name, Namespace, Id);

                            // Both member types get keyed compound Ids built on the process type's
                            // Id, and names built from the process name. For a process named Order
                            // this creates types Order, OrderInputs and OrderOutputs; the keys
                            // match the member names added below.
                            var inputDefinition =
                                new UntrackedTypeDefinition(Name + "Inputs", typeDefinition.Namespace,
                                                            CompoundIdentifier.CreateKeyed("Inputs", typeDefinition.Id));

                            // add the member input variables to the process input complex type.
                            foreach (var input in RetrieveInputVariables())
                            {
                                // InputOutput variables are returned by both
                                // RetrieveInputVariables and RetrieveOutputVariables, so they
                                // become members of both types.
                                inputDefinition.AddMember(input);
                            }

                            // create a complex type for the output variables
                            var outputDefinition =
                                new UntrackedTypeDefinition(Name + "Outputs", typeDefinition.Namespace,
                                                            CompoundIdentifier.CreateKeyed("Outputs", typeDefinition.Id));

                            foreach (var output in RetrieveOutputVariables())
                            {
                                // Overridable outputs are added with their OriginalDataType rather
                                // than a possibly overridden type, so the Outputs type shows the
                                // type from before any override. Inputs are added as they are.
                                if (output is OverridableVariableDefinition)
                                {
                                    outputDefinition.AddMember(output.MemberName,
                                                               (output as OverridableVariableDefinition).OriginalDataType);
                                }
                                else
                                {
                                    outputDefinition.AddMember(output);
                                }
                            }

                            // add the input and output complex types to the process complex type.
                            typeDefinition.AddMember("Inputs", inputDefinition);
                            typeDefinition.AddMember("Outputs", outputDefinition);
                            // Stored last, after the whole type and both members are assembled.
                            complexTypeDefinition = typeDefinition;
                        }
                    }
                }

                // The cached type is not rebuilt when variables change later;
                // PerformModelSpecificUpdateFrom refreshes its members through
                // UpdateMemberComplexTypesInBackingComplexType.
                return complexTypeDefinition;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "getting type definition for process [{0}]", this);
                throw;
            }
        }

        /// <summary>
        ///     Resets the input/output variables for the process in accordance with what is defined in the specified variable
        ///     definitions.
        /// </summary>
        /// <param name="variableDefinitions">The variable definitions.</param>
        public void ResetInputOutputVariables(IEnumerable<IVariableDefinition> variableDefinitions)
        {
            try
            {
                // Passing false discards any overrides, so the incoming variables keep the data
                // types they arrive with.
                ResetInputOutputVariables(variableDefinitions, false);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "resetting input/output variables on process [{0}]", this);
                throw;
            }
        }

        /// <summary>
        ///     Resets the input/output variables for the process in accordance with what is defined in the specified variable
        ///     definitions.
        /// </summary>
        /// <param name="variableDefinitions">The variable definitions.</param>
        /// <param name="keepExistingOverrides">Whether to keep existing overrides and their data types.</param>
        public void ResetInputOutputVariables(IEnumerable<IVariableDefinition> variableDefinitions, bool keepExistingOverrides)
        {
            try
            {
                Guard.State(IsImmutable, () => "Cannot modify an immutable process: " + this);

                // Materialised before anything is undefined, so a lazy sequence over this
                // process's own variables is read in full first.
                var inputOutputVariables = variableDefinitions.ToList();
                var existingOverrides = new Dictionary<Identifier, IOverridableVariableDefinition>();
                if (keepExistingOverrides)
                {
                    // Keeps only variables whose IsOverridden is true, keyed by Id; ToDictionary
                    // throws if an Id repeats.
                    existingOverrides =
                        processInputOutputs.OfType<IOverridableVariableDefinition>()
                                           .Where(variable => variable.IsOverridden)
                                           .ToDictionary(variable => variable.Id);
                }

                // Removes only variables whose CanAlter is true; the others stay in the collection
                // alongside the re-added ones.
                processInputOutputs.UndefineVariables(variable => variable.CanAlter);
                foreach (var variable in inputOutputVariables)
                {
                    IOverridableVariableDefinition overrideDefinition;
                    // An override survives only if its type derives from the incoming variable's
                    // type. For example, with incoming type Customer and a kept override of
                    // PremiumCustomer derived from it, the variable takes PremiumCustomer; with an
                    // unrelated override type, Customer stays. The incoming variable object itself
                    // is changed.
                    if (keepExistingOverrides 
                        && existingOverrides.TryGetValue(variable.Id, out overrideDefinition) 
                        && overrideDefinition.DataType.DerivesFrom(variable.DataType, ProjectDefinition.Current.Context))
                    {
                        variable.DataType = overrideDefinition.DataType;
                    }

                    // Each variable passes the checks in AddInputOutput. A variable that is not
                    // Input, Output or InputOutput makes the reset throw after the old alterable
                    // variables are already gone.
                    AddInputOutput(variable);
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "resetting input/output variables on process [{0}]", this);
                throw;
            }
        }

        /// <summary>
        ///     Determines whether the current [process definition] derives from the provided base process definition.
        /// </summary>
        /// <param name="baseProcessDefinition">Base process definition to check against.</param>
        /// <returns>True if the current [process definition] derives from the provided base process definition.</returns>
        public bool DerivesFrom(IProcessDefinition baseProcessDefinition)
        {
            try
            {
                // The walk starts at the base, not at this process, so a process never derives
                // from itself. Ids are compared, so a different object with the same Id matches.
                // The argument is dereferenced only when there is a base, so a null argument
                // throws only then.
                var itr = BaseProcessDefinition;
                while (itr != null)
                {
                    if (itr.Id == baseProcessDefinition.Id)
                    {
                        return true;
                    }
                    itr = itr.BaseProcessDefinition;
                }

                return false;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "determining if [{0}] derives from [{1}]", this, baseProcessDefinition);
                throw;
            }
        }

        /// <summary>
        ///     Finds the root process of the current [process definition].
        /// </summary>
        /// <returns>The root of the current [process definition].</returns>
        public IProcessDefinition FindRootProcess()
        {
            try
            {
                var currentProcess = (IProcessDefinition) this;
                // Follows base links to the end of the chain, and a process with no base is its
                // own root. The loop ends only when the chain does.
                while (currentProcess.BaseProcessDefinition != null)
                {
                    currentProcess = currentProcess.BaseProcessDefinition;
                }

                return currentProcess;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "finding root process of process [{0}]", this);
                throw;
            }
        }

        /// <summary>
        ///     Adds the specified variable to the process's input/output variable collection.
        /// </summary>
        /// <param name="variableDefinition">The input/output variable definition to add.</param>
        /// <param name="overwriteExisting">Whether to redefine a variable if it already exists.</param>
        /// <returns>The current process.</returns>
        public IProcessDefinition AddInputOutput(IVariableDefinition variableDefinition, bool overwriteExisting = false)
        {
            try
            {
                Guard.State(IsImmutable, () => "Cannot modify an immutable process: " + this);

                Guard.NullArgument(variableDefinition, "variableDefinition");
                // The predicate describes the rejected case: the guard fails when the variable
                // type is anything other than Input, Output or InputOutput.
                Guard.State(variableDefinition,
                            definition => !(definition.VariableType == VariableType.Input
                                            || definition.VariableType == VariableType.Output
                                            || definition.VariableType ==
                                            VariableType.InputOutput),
                            "Variable must be of type " + VariableType.Input +
                            ", " + VariableType.Output +
                            ", or " + VariableType.InputOutput);

                // With overwriteExisting, any variable with the same member name is removed first,
                // so the new definition replaces it. Otherwise an existing name is left to the
                // collection's own handling.
                if (overwriteExisting)
                {
                    processInputOutputs.UndefineVariable(variableDefinition.MemberName);
                }

                processInputOutputs.AddVariableDefinition(variableDefinition);

                // Returns the process so calls can be chained.
                return this;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "adding input/output variable [{0}] to process [{1}] [overwriteExisting: [{2}]]",
                                             variableDefinition, this, overwriteExisting);
                throw;
            }
        }

        /// <summary>
        ///     Adds an input/output variable definition to the process's input/output variable collection.
        /// </summary>
        /// <param name="name">Variable name to assign to the definition.</param>
        /// <param name="complexTypeDefinition">The complex type definition of the variable to add.</param>
        /// <param name="variableType">The variable type the definition represents.</param>
        /// <param name="overwriteExisting">Whether to redefine a variable if it already exists.</param>
        /// <returns>The current process.</returns>
        public IProcessDefinition AddInputOutput(string name, ITypeDefinition complexTypeDefinition, VariableType variableType, bool overwriteExisting = false)
        {
            try
            {
                // Uses the None classification; the five-argument overload does all the checks.
                return AddInputOutput(name, complexTypeDefinition, variableType, VariableClassificationType.None, overwriteExisting);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "adding variable [{0}] of type [{1}] to process [{2}]", name,
                                             complexTypeDefinition, this);
                throw;
            }
        }

        /// <summary>
        ///     Adds an input/output variable definition to the process's input/output variable collection.
        /// </summary>
        /// <param name="name">Variable name to assign to the definition.</param>
        /// <param name="complexTypeDefinition">The complex type definition of the variable to add.</param>
        /// <param name="variableType">The variable type the definition represents.</param>
        /// <param name="overwriteExisting">Whether to redefine a variable if it already exists.</param>
        /// <returns>The current process.</returns>
        public IProcessDefinition AddInputOutput(string name, ITypeDefinition complexTypeDefinition, VariableType variableType,
                                                 VariableClassificationType variableClassificationType,
                                                 bool overwriteExisting = false)

        {
            try
            {
                Guard.State(IsImmutable, () => "Cannot modify an immutable process: " + this);

                Guard.EmptyArgument(name, "name");
                Guard.NullArgument(complexTypeDefinition, "complexTypeDefinition");
                Guard.State(variableType,
                            type => !(type == VariableType.Input
                                      || type == VariableType.Output
                                      || type == VariableType.InputOutput),
                            "Variable must be of type " + VariableType.Input +
                            ", " + VariableType.Output +
                            ", or " + VariableType.InputOutput);

                // Same replacement rule as the variable overload, but matched by the given name.
                if (overwriteExisting)
                {
                    processInputOutputs.UndefineVariable(name);
                }

                // Unlike the variable overload, this has the collection build the definition from
                // the name, type and classification.
                processInputOutputs.DefineVariable(name, complexTypeDefinition, variableType, variableClassificationType);

                return this;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "adding variable [{0}] of type [{1}] to process [{2}]", name,
                                             complexTypeDefinition, this);
                throw;
            }
        }

        public virtual void RefreshInheritedVariables()
        {
            try
            {
                Guard.State(IsImmutable, () => "Cannot modify an immutable process: " + this);

                var existingOverrides = new Dictionary<Identifier, OverrideMapping>();
                // With no variables there is nothing to carry over, so the empty dictionary
                // stands.
                if (!processInputOutputs.IsNullOrEmpty())
                {
                    // Remembers each overridden variable's OverrideMapping by Id. The variable
                    // objects are discarded below, and only these mappings are reapplied.
                    existingOverrides =
                        processInputOutputs.OfType<IOverridableVariableDefinition>()
                                           .Where(variableDefinition => variableDefinition.IsOverridden)
                                           .ToDictionary(variableDefinition => variableDefinition.Id,
                                                         variableDefinition => variableDefinition.OverrideMapping);
                }

                // Clears the alterable variables, including those pulled from the base on an
                // earlier refresh. Without a base the method ends here, leaving only the
                // non-alterable variables.
                processInputOutputs.UndefineVariables(variable => variable.CanAlter);

                // if a base process exists go up the chain and first pull any variables from that process
                if (BaseProcessDefinition != null)
                {
                    // The base hands out fresh OverridableVariableDefinition objects that keep the
                    // original variable Ids, so a mapping saved under an Id finds its variable
                    // again. The list holds every variable the base currently has, its own
                    // inherited ones included, and each element is cast, so a non-overridable
                    // entry throws.
                    foreach (IOverridableVariableDefinition variableDefinition in BaseProcessDefinition.RetrieveOverridableVariableCollection())
                    {
                        OverrideMapping overrideMapping;
                        if (existingOverrides.TryGetValue(variableDefinition.Id, out overrideMapping))
                        {
                            // Example: if Amount was overridden here to a narrower type, the new
                            // copy of Amount from the base receives the same mapping, so the
                            // override stays after the refresh.
                            variableDefinition.ApplyOverride(overrideMapping);
                        }

                        AddInputOutput(variableDefinition);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "refreshing inherited variables for process [{0}]", this);
                throw;
            }
        }

        /// <summary>
        ///     Retrieves the process diagram model, deserializing or creating it on first use.
        /// </summary>
        /// <returns>The process diagram model.</returns>
        public IProcessDiagramModel RetrieveProcessModel()
        {
            try
            {
                // Same double-checked pattern as GetTypeDefinition, sharing processModelLock with
                // the DeserializedProcessModel getter and Clone.
                if (deserializedProcessModel == null)
                {
                    lock (processModelLock)
                    {
                        if (deserializedProcessModel == null)
                        {
                            if (processModel != null)
                            {
                                // Writes the field, not the private setter, so no notification is
                                // raised and the immutability check is skipped; an immutable
                                // process can still build its diagram.
                                deserializedProcessModel = Deserializer.DeserializeProcessModel(this, ProjectDefinition.Current.Context);
                            }
                            else
                            {
                                // With no XML yet, a new empty diagram is created and linked back
                                // to this process through its DiagramContext.
                                deserializedProcessModel = ServiceFactory.Current.Create<IProcessDiagramModel>();
                                deserializedProcessModel.DiagramContext.ProcessDefinition = this;
                            }
                        }
                    }
                }

                return deserializedProcessModel;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "retrieving process model");
                throw;
            }
        }

        /// <summary>
        ///     Retrieves all the input variable definitions for the process [all inherited variables included].
        /// </summary>
        /// <returns>Enumeration of the process's input variable definitions.</returns>
        public IEnumerable<IVariableDefinition> RetrieveInputVariables()
        {
            try
            {
                // Deferred query over the live collection, so it reflects the variables at
                // enumeration time; callers that change the collection while iterating should
                // materialise it first, as ResetHeaderInputVariables does. Input and InputOutput
                // variables both count.
                return processInputOutputs.Where(variableDefinition => variableDefinition.VariableType ==
                       VariableType.Input || variableDefinition.VariableType == VariableType.InputOutput);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "retrieving input variables for process [{0}]", this);
                throw;
            }
        }

        /// <summary>
        ///     Retrieves all the output variable definitions for the process [all inherited variables included].
        /// </summary>
        /// <returns>Enumeration of the process's output variable definitions.</returns>
        public IEnumerable<IVariableDefinition> RetrieveOutputVariables()
        {
            try
            {
                // InputOutput variables appear both here and in RetrieveInputVariables; the result
                // is deferred in the same way.
                return processInputOutputs.Where(variableDefinition => variableDefinition.VariableType ==
                       VariableType.Output || variableDefinition.VariableType == VariableType.InputOutput);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "retrieving output variables for process [{0}]", this);
                throw;
            }
        }

        /// <summary>
        ///     Retrieves all the input/output variable definitions for the process [all inherited variables included].
        /// </summary>
        /// <returns>Enumeration of the process's input and output variable definitions.</returns>
        public IEnumerable<IVariableDefinition> RetrieveInputOutputVariables()
        {
            try
            {
                // Returns the live collection itself, so callers see later changes.
                // ResetInputOutputVariables copies its argument with ToList before clearing, which
                // matters when a process's own collection is passed back in.
                return processInputOutputs;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "retrieving input/output variables for process [{0}]", this);
                throw;
            }
        }

        /// <summary>
        ///     Clones the current process model.
        /// </summary>
        /// <returns>A clone of the process model.</returns>
        public override object Clone()
        {
            try
            {
                // need to lock to prevent deserializing of process model while cloning
                lock (processModelLock)
                {
                    // have to serialize and deserialize since need to ensure all child variable's ids are propogated
                    var clone = (ProcessDefinition)Deserializer.Deserialize(new XDocument(Deserializer.Serialize(this)),
                                                                            LibraryDefinition.LibraryDco);

                    // Comes before the assignments below, so the guarded CanRename setter accepts
                    // its value whatever immutability the deserializer produced.
                    clone.SetImmutability(false);
                    // The debug flag is stored in user settings by Id, so this writes the entry
                    // for the clone's Id, and does nothing if that Id already has the same
                    // setting.
                    clone.IsDebuggingEnabled = IsDebuggingEnabled;
                    clone.IsGrpcServiceEndpoint = IsGrpcServiceEndpoint;
                    clone.CanRename = CanRename;
                    clone.IsUnitTest = IsUnitTest;
                    // Marks the result as a clone for code that checks IsClone.
                    clone.IsClone = true;

                    return clone;
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "cloning process [{0}]", this);
                throw;
            }
        }

        public IVariableDefinitionCollection RetrieveOverridableVariableCollection()
        {
            try
            {
                var overridableVariableCollection = new VariableDefinitionCollection();

                foreach (var variable in RetrieveInputOutputVariables())
                {
                    // Each variable is rewrapped with this process passed in and its original Id
                    // kept, and IsOptional is copied across. Derived processes rely on the
                    // unchanged Id to match their saved overrides in RefreshInheritedVariables.
                    var newOverridableDefinition = new OverridableVariableDefinition(variable.VariableId, variable.DataType,
                        variable.VariableType, variable.Classification, this, variable.Id)
                    {
                        IsOptional = variable.IsOptional
                    };

                    overridableVariableCollection.AddVariableDefinition(newOverridableDefinition);
                }

                return overridableVariableCollection;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "retrieving overridable variable collection for process [{0}]", this);
                throw;
            }
        }

        public IProcessDefinition Unwrap()
        {
            try
            {
                return this;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "unwrapping process [{0}]", this);
                throw;
            }
        }

        /// <summary>
        ///     Make sure any rest service input definition's variable definition is in the process input variables.
        ///     If not, remove it.
        /// </summary>
        public void ResetHeaderInputVariables()
        {
            try
            {
                // Without a REST endpoint there are no header variables to check, so nothing
                // happens.
                if (RestServiceEndpointDefinition != null)
                {
                    var newHeaderInputOutputDefinitions = new RestServiceEndpointInputVariableDefinitionCollection();

                    var inputVariables = RetrieveInputVariables().ToList();

                    // Keeps only header entries whose VariableDefinitionId is the Id of a current
                    // input variable, in their original order. Example: headers for a and b, with
                    // inputs a and c, leave only a.
                    foreach (var definition in RestServiceEndpointDefinition.HeaderInputVariables)
                    {
                        if (inputVariables.Any(variableDefinition =>
                                               variableDefinition.Id == definition.VariableDefinitionId))
                        {
                            newHeaderInputOutputDefinitions.AddVariableDefinition(definition.VariableDefinitionId);
                        }
                    }

                    // A new collection replaces the old one through the setter rather than the old
                    // one being edited in place.
                    RestServiceEndpointDefinition.HeaderInputVariables = newHeaderInputOutputDefinitions;
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "resetting header input variables");
                throw;
            }
        }

        public override TypeDefinitionAdapter CreateTypeDefinitionAdapter(IOperatingContext operatingContext)
        {
            try
            {
                // Processes return no adapter, so callers get null.
                return null;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "creating type definition adapter for [{0}]", this);
                throw;
            }
        }
        #endregion

        public override string ToString()
        {
            // Used in the immutability messages and log entries above; reading Namespace needs an
            // Owner.
            return $"Name: {Name}, Namespace: {Namespace}, Id: {Id}";
        }

        protected override void PerformModelSpecificUpdateFrom(IProcessDefinition sourceModelDefinition, IOperatingContext operatingContext)
        {
            // Works on a clone of the source, so the variables and model taken over below are
            // separate objects from the source's.
            var sourceProcessDefinition = (ProcessDefinition)sourceModelDefinition.Clone();

            // Written to the field, so none of the BaseProcessDefinition setter's checks or
            // notifications run. ProcessType is then copied from the source rather than derived.
            baseProcessDefinition = sourceProcessDefinition.BaseProcessDefinition;
            ProcessType = sourceProcessDefinition.ProcessType;

            IsDebuggingEnabled = sourceProcessDefinition.IsDebuggingEnabled;
            IsGrpcServiceEndpoint = sourceProcessDefinition.IsGrpcServiceEndpoint;
            IsUnitTest = sourceProcessDefinition.IsUnitTest;
            RestServiceEndpointDefinition = sourceProcessDefinition.RestServiceEndpointDefinition;

            // Goes through the guarded reset, so this process must be mutable. Overrides are not
            // kept, and non-alterable variables remain.
            ResetInputOutputVariables(sourceProcessDefinition.RetrieveInputOutputVariables());
            SerializedProcessModel = sourceProcessDefinition.SerializedProcessModel;
            // Cleared after the new XML is set, so the next RetrieveProcessModel deserializes it;
            // writing the field raises no notification.
            deserializedProcessModel = null;

            // Built from the clone, whose own type is created fresh from the variables it holds.
            var sourceComplexTypeDefinition = (ComplexTypeDefinition)sourceProcessDefinition.GetTypeDefinition();

            // The cached type is patched rather than replaced; see
            // UpdateMemberComplexTypesInBackingComplexType.
            UpdateMemberComplexTypesInBackingComplexType("Inputs", sourceComplexTypeDefinition);
            UpdateMemberComplexTypesInBackingComplexType("Outputs", sourceComplexTypeDefinition);
        }

        private void UpdateMemberComplexTypesInBackingComplexType(string memberName, ComplexTypeDefinition sourceComplexTypeDefinition)
        {
            //  the PropertyDefinition needs the ComplexTypeDefinition names and Ids to stay the same so it doesn't create unnecessary changes in the diagram, so remove the old variables
            //  and add the new ones from the source

            if (complexTypeDefinition != null)
            {
                // Reached only when the type was already built; if it wasn't, GetTypeDefinition
                // later builds it from the current variables. Looks up the Inputs or Outputs
                // member by name.
                var memberVariableDefinition = complexTypeDefinition.Variables.FirstOrDefault(memberDefinition => memberDefinition.MemberName == memberName);

                if (memberVariableDefinition != null)
                {
                    var memberComplexTypeDefinition = (ComplexTypeDefinition)memberVariableDefinition.DataType;

                    var sourceMemberVariableDefinition = sourceComplexTypeDefinition.Variables.FirstOrDefault(memberDefinition => memberDefinition.MemberName == memberName);

                    // If the source has no such member, the member type is reset to no variables.
                    var sourceMemberVariables = Enumerable.Empty<IVariableDefinition>();

                    if (sourceMemberVariableDefinition != null)
                    {
                        sourceMemberVariables = ((ComplexTypeDefinition)sourceMemberVariableDefinition.DataType).Variables;
                    }

                    // The member type object, and so its name and Id, stays the same; only its
                    // variables are swapped.
                    memberComplexTypeDefinition.ResetVariables(sourceMemberVariables);
                }
            }
        }
    }
}
