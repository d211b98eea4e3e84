/*
 * Wraps a process identifier and stands in for the full process definition, fetching the real
 * definition from ProcessDefinitionService.Current only when a member first needs it. Every
 * delegating member reads the ProcessDefinition property, which performs the lookup, caches the
 * result in InnerProcessDefinition and validates it before any call is forwarded. Most interface
 * methods wrap the forwarded call in a try/catch that logs a context message through
 * ExceptionLogger and rethrows with the original stack trace. Plain property accessors forward
 * without logging. Any access to a process whose identifier cannot be found ends in an exception
 * rather than a null result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Project;
using MiriRa.Taxonomy;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;

namespace MiriRa.Process
{
    /// <summary>
    /// A process definition that loads the actual process definition on first use
    /// </summary>
    [PropertyChanged.DoNotNotify]
    public class LazyProcessDefinition : IdentifierProvider,
                                           IProcessDefinition
    {
        /// <summary>
        /// The actual process definition
        /// </summary>
        protected IProcessDefinition InnerProcessDefinition { get; set; }

        /// <summary>
        /// Loads the actual process definition on first use
        /// </summary>
        protected IProcessDefinition ProcessDefinition
        {
            get
            {
                // The lookup only runs while nothing is cached. A null result from FindById is not
                // remembered as a miss, so every later access repeats the lookup and then fails
                // validation again.
                if (InnerProcessDefinition == null)
                {
                    // Id is the identifier handed to the constructor through the
                    // IdentifierProvider base, so the loaded definition is whatever the service
                    // maps that identifier to.
                    InnerProcessDefinition = ProcessDefinitionService.Current.FindById(Id);
                }

                // Validation runs on every access, not only after the first load, so a null inner
                // definition can never reach the forwarding members. The check is virtual, and a
                // subclass that relaxes it lets callers below receive null.
                ValidateInnerProcessDefinition();

                return InnerProcessDefinition;
            }
        }

        /// <summary>
        /// Creates a new process definition that service as a placeholder until the actual definition is loaded on first use
        /// </summary>
        public LazyProcessDefinition(Identifier processId) : base(processId)
        {
        }

        #region IProcessDefinition Implementation

        /// <summary>
        /// Even the setter goes through ProcessDefinition, so assigning a value also triggers the
        /// load and writes straight into the loaded definition.
        /// </summary>
        public bool IsUnitTest
        {
            get => ProcessDefinition.IsUnitTest;
            set => ProcessDefinition.IsUnitTest = value;
        }

        /// <summary>
        /// A failure while loading the inner definition is raised inside this try block, so it is
        /// logged with the context message before being rethrown.
        /// </summary>
        public bool GetHasDerivedProcessDefinitions(IOperatingContext operatingContext)
        {
            try
            {
                return ProcessDefinition.GetHasDerivedProcessDefinitions(operatingContext);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining if process [{0}] has derived processes", ProcessDefinition);
                // A bare throw rethrows the caught exception with its original stack trace after
                // logging, so callers see the same failure as if they had called the inner
                // definition directly.
                throw;
            }
        }

        public IEnumerable<IInheritanceModel> FindDescendants(IOperatingContext operatingContext)
        {
            try
            {
                // The sequence from the inner definition is returned as is. If it is evaluated
                // lazily, errors raised during later enumeration happen outside this try block and
                // are not logged here.
                return ProcessDefinition.FindDescendants(operatingContext);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, string.Format("finding descendants [{0}]", this));
                throw;
            }
        }

        public bool DerivesFrom(IProcessDefinition baseProcessDefinition)
        {
            try
            {
                // The argument is forwarded unchanged, so the comparison is made by the loaded
                // definition against whatever object the caller supplied.
                return ProcessDefinition.DerivesFrom(baseProcessDefinition);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining if [{0}] derives from [{1}]", this, baseProcessDefinition);
                throw;
            }
        }

        public IProcessDefinition FindRootProcess()
        {
            try
            {
                // The root process is found by the loaded definition, and its result is passed
                // back without being wrapped in a lazy placeholder.
                return ProcessDefinition.FindRootProcess();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding root process for process [{0}]", ProcessDefinition);
                throw;
            }
        }

        public IComplexTypeDefinition GetTypeDefinition()
        {
            try
            {
                return ProcessDefinition.GetTypeDefinition();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "getting the type definition for process [{0}]", ProcessDefinition);
                throw;
            }
        }

        public void RefreshInheritedVariables()
        {
            try
            {
                // This operates on the loaded definition's own state, so its effects are visible
                // through every later call on this wrapper, because they all share the cached
                // inner instance.
                ProcessDefinition.RefreshInheritedVariables();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "refreshing inherited variables for process [{0}]", ProcessDefinition);
                throw;
            }
        }

        public void ResetInputOutputVariables(IEnumerable<IVariableDefinition> variableDefinitions)
        {
            try
            {
                ProcessDefinition.ResetInputOutputVariables(variableDefinitions);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "resetting input/output variables for process [{0}]", ProcessDefinition);
                throw;
            }
        }

        /// <summary>
        /// This overload behaves like the one above but passes keepExistingOverrides through,
        /// letting the inner definition decide whether overrides already present survive the reset.
        /// </summary>
        public void ResetInputOutputVariables(IEnumerable<IVariableDefinition> variableDefinitions, bool keepExistingOverrides)
        {
            try
            {
                ProcessDefinition.ResetInputOutputVariables(variableDefinitions, keepExistingOverrides);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "resetting input/output variables for process [{0}]", ProcessDefinition);
                throw;
            }
        }

        public IProcessDefinition AddInputOutput(IVariableDefinition variableDefinition, bool overwriteExisting)
        {
            try
            {
                // The definition returned by the inner call is passed back unchanged rather than
                // this wrapper, so chained calls continue on whatever object the inner definition
                // returns.
                return ProcessDefinition.AddInputOutput(variableDefinition, overwriteExisting);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "adding input/output variable [{0}] to process [{1}] [overwriteExisting: [{2}]]", variableDefinition, ProcessDefinition, overwriteExisting);
                throw;
            }
        }

        public IProcessDefinition AddInputOutput(string name, ITypeDefinition complexTypeDefinition, VariableType variableType, bool overwriteExisting = false)
        {
            try
            {
                // overwriteExisting defaults to false here, matching the default in the overload
                // below that also takes a classification.
                return ProcessDefinition.AddInputOutput(name, complexTypeDefinition, variableType, overwriteExisting);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "adding variable [{0}] of type [{1}] to process [{2}]", name, complexTypeDefinition, this);
                throw;
            }
        }

        public IProcessDefinition AddInputOutput(string name, ITypeDefinition complexTypeDefinition, VariableType variableType, VariableClassificationType variableClassificationType, bool overwriteExisting = false)
        {
            try
            {
                return ProcessDefinition.AddInputOutput(name, complexTypeDefinition, variableType, variableClassificationType, overwriteExisting);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "adding variable [{0}] of type [{1}] to process [{2}]", name, complexTypeDefinition, this);
                throw;
            }
        }

        #endregion

        #region IModelDefinition Implementation

        public IProcessDiagramModel RetrieveProcessModel()
        {
            try
            {
                // The log message carries no process identifier, unlike most other members, so
                // failures here are identified only by the exception itself.
                return ProcessDefinition.RetrieveProcessModel();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "retrieving process model");
                throw;
            }
        }

        public IEnumerable<IVariableDefinition> RetrieveInputVariables()
        {
            try
            {
                return ProcessDefinition.RetrieveInputVariables();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "retrieving input variables");
                throw;
            }
        }

        public IEnumerable<IVariableDefinition> RetrieveOutputVariables()
        {
            try
            {
                return ProcessDefinition.RetrieveOutputVariables();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "retrieving output variables");
                throw;
            }
        }

        public IEnumerable<IVariableDefinition> RetrieveInputOutputVariables()
        {
            try
            {
                return ProcessDefinition.RetrieveInputOutputVariables();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "retrieving input/output variables");
                throw;
            }
        }

        public TypeDefinitionAdapter CreateTypeDefinitionAdapter(IOperatingContext operatingContext)
        {
            try
            {
                return null;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating type definition adapter for [{0}]", this);
                throw;
            }
        }

        public IVariableDefinitionCollection RetrieveOverridableVariableCollection()
        {
            try
            {
                // The collection comes directly from the loaded definition, so changes made
                // through it act on the shared cached instance.
                return ProcessDefinition.RetrieveOverridableVariableCollection();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "retrieving overridable variables for [{0}]", ProcessDefinition);
                throw;
            }
        }

        public void UpdateLibrary(ILibraryDefinition targetLibraryDefinition)
        {
            try
            {
                ProcessDefinition.UpdateLibrary(targetLibraryDefinition);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "updating the target library to [{0}]", targetLibraryDefinition);
                throw;
            }
        }

        public void UpdateFrom(IModelDefinition sourceProcessDefinition, IOperatingContext operatingContext)
        {
            try
            {
                // The source definition is forwarded unchanged together with the operating
                // context. The update is applied to the cached inner definition, so this wrapper
                // reflects it afterwards.
                ProcessDefinition.UpdateFrom(sourceProcessDefinition, operatingContext);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "updating process [{0}] from process [{1}]", ProcessDefinition, sourceProcessDefinition);
                throw;
            }
        }

        #endregion

        #region ProcessDefinition Implementation specific implementation

        /// <summary>
        /// Unwrap gives callers the loaded inner definition itself, which is how code reaches the
        /// concrete object behind this placeholder. It forces the load and fails the same way as
        /// any other member when the identifier cannot be found.
        /// </summary>
        public IProcessDefinition Unwrap()
        {
            try
            {
                return ProcessDefinition;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "retrieving a lazy-loaded process");
                throw;
            }
        }

        public void ResetHeaderInputVariables()
        {
            try
            {
                // Like the other mutators, this acts on the cached inner definition after forcing
                // the load.
                ProcessDefinition.ResetHeaderInputVariables();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "resetting a lazy-loaded processes header input variables");
                throw;
            }
        }

        public object Clone()
        {
            try
            {
                // The clone is produced by the loaded definition, so the result is a copy of that
                // object rather than another lazy placeholder for the same identifier.
                return ProcessDefinition.Clone();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "cloning process [{0}]", ProcessDefinition);
                throw;
            }
        }

        /// <summary>
        /// This hook is called by the ProcessDefinition getter after every load attempt. The base
        /// version throws a general Exception naming the missing identifier whenever nothing was
        /// found.
        /// </summary>
        protected virtual void ValidateInnerProcessDefinition()
        {
            if (InnerProcessDefinition == null)
            {
                throw new Exception($"Cannot find a process with the ID '{Id}'");
            }
        }
        #endregion

        #region Foreward compatibility
        /// <summary>
        /// Every getter and setter in this region goes through ProcessDefinition, so reading or
        /// assigning any of them forces the load. None of them logs failures the way the methods
        /// above do.
        /// </summary>
        public bool IsClone
        {
            get => ProcessDefinition.IsClone;
            set => ProcessDefinition.IsClone = value;
        }

        public ComponentType ComponentType => ProcessDefinition.ComponentType;
        public ILibraryDefinition LibraryDefinition => ProcessDefinition.LibraryDefinition;
        /// <summary>
        /// ModelType is the one value answered without touching the inner definition. It can be
        /// read even for an identifier that does not resolve, and it triggers no lookup.
        /// </summary>
        public ModelType ModelType => ModelType.Process;
        public PersistencePathDetailsDco PersistencePathDetails => ProcessDefinition.PersistencePathDetails;
        public string LocalizedQualifiedName => ProcessDefinition.LocalizedQualifiedName;

        public string Name
        {
            get => ProcessDefinition.Name;
            // Renaming writes into the loaded definition; the identifier held by this wrapper is
            // untouched, so later lookups still use the original Id.
            set => ProcessDefinition.Name = value;
        }

        public string DisplayName => ProcessDefinition.DisplayName;
        public Tag Category => ProcessDefinition.Category;
        public string QualifiedName => ProcessDefinition.QualifiedName;

        public bool IsImmutable
        {
            get => ProcessDefinition.IsImmutable;
            set => ProcessDefinition.IsImmutable = value;
        }

        public NamespaceInfo Namespace
        {
            get => ProcessDefinition.Namespace;
            set => ProcessDefinition.Namespace = value;
        }

        public string Description
        {
            get => ProcessDefinition.Description;
            set => ProcessDefinition.Description = value;
        }

        public bool HasMissingDependency => ProcessDefinition.HasMissingDependency;
        public bool IsMissingModel => ProcessDefinition.IsMissingModel;
        public bool IsTestModel => ProcessDefinition.IsTestModel;

        public TagCollection Tags
        {
            get => ProcessDefinition.Tags;
            set => ProcessDefinition.Tags = value;
        }

        public bool IsRemovable
        {
            get => ProcessDefinition.IsRemovable;
            set => ProcessDefinition.IsRemovable = value;
        }

        public bool IsGrpcServiceEndpoint
        {
            get => ProcessDefinition.IsGrpcServiceEndpoint;
            set => ProcessDefinition.IsGrpcServiceEndpoint = value;
        }

        public IRestServiceEndpointDefinition RestServiceEndpointDefinition
        {
            get => ProcessDefinition.RestServiceEndpointDefinition;
            set => ProcessDefinition.RestServiceEndpointDefinition = value;
        }

        public bool IsSignatureProvider
        {
            get => ProcessDefinition.IsSignatureProvider;
            set => ProcessDefinition.IsSignatureProvider = value;
        }
        public bool IsSignatureImplementation => ProcessDefinition.IsSignatureImplementation;
        /// <summary>
        /// Assigning a base definition sets it on the loaded definition. The value is stored there
        /// as given, whether it is a loaded definition or another lazy placeholder.
        /// </summary>
        public IProcessDefinition BaseProcessDefinition
        {
            get => ProcessDefinition.BaseProcessDefinition;
            set => ProcessDefinition.BaseProcessDefinition = value;
        }

        public IPropertiesProviderModelDefinition Owner
        {
            get => ProcessDefinition.Owner;
            set => ProcessDefinition.Owner = value;
        }

        public ProcessType ProcessType => ProcessDefinition.ProcessType;

        /// <summary>
        /// The serialized XML model is read from and written to the inner definition, and no
        /// conversion happens in this wrapper.
        /// </summary>
        public XElement SerializedProcessModel
        {
            get => ProcessDefinition.SerializedProcessModel;
            set => ProcessDefinition.SerializedProcessModel = value;
        }

        public bool CanRename
        {
            get => ProcessDefinition.CanRename;
            set => ProcessDefinition.CanRename = value;
        }

        public ProcessClassificationType Classification
        {
            get => ProcessDefinition.Classification;
            set => ProcessDefinition.Classification = value;
        }
        public bool IsCorrectiveProcess => ProcessDefinition.IsCorrectiveProcess;
        public IProcessDiagramModel DeserializedProcessModel => ProcessDefinition.DeserializedProcessModel;

        public bool IsDebuggingEnabled
        {
            get => ProcessDefinition.IsDebuggingEnabled;
            set => ProcessDefinition.IsDebuggingEnabled = value;
        }
        /// <summary>
        /// The explicit interface member maps the inherited BaseModel onto BaseProcessDefinition,
        /// so inheritance walks over this placeholder reach the base of the loaded definition.
        /// </summary>
        IModelDefinition IInheritanceModel.BaseModel => ProcessDefinition.BaseProcessDefinition;
        #endregion

        #region INotifyPropertyChanged Implementation

        /// <summary>
        /// Subscribing or unsubscribing forces the load, and the handler is attached to the inner
        /// definition, so change notifications are raised by that object rather than by this
        /// wrapper. Removal must reach the same inner instance that received the subscription; if
        /// InnerProcessDefinition were replaced in between, the handler would stay attached to the
        /// earlier object.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add => ProcessDefinition.PropertyChanged += value;

            [MethodImpl(MethodImplOptions.NoInlining)]
            remove => ProcessDefinition.PropertyChanged -= value;
        }

        #endregion
    }
}
