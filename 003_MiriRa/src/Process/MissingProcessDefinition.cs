/*
 * Represents a process definition that is marked as missing: IsMissingModel and
 * HasMissingDependency are always true, and most editing, updating and type-building members are
 * empty or return null, false or an empty sequence. It still keeps real state: a local set of
 * input/output variables, a classification derived from the owner's model type at construction, a
 * description, clone and immutability flags, a serialized model element and a lazily created
 * diagram model. The base process is never stored; it is worked out on every read from the owner's
 * base model or extended entity, and ProcessType, BaseModel, DerivesFrom and FindRootProcess all
 * depend on that lookup. Many setters store nothing and only raise PropertyChanged when the
 * incoming value differs from the fixed or computed getter value.
 */
#region Using

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Project;
using MiriRa.Taxonomy;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;

#endregion

namespace MiriRa.Process
{
    /// <summary>
    /// Implements the full process-definition contract so that code handling real processes can
    /// also handle this placeholder without special cases.
    /// </summary>
    public class MissingProcessDefinition : MissingModelDefinition, IProcessDefinition, INotifyPropertyChanged
    {
        #region Private Fields

        /// <summary>
        /// Kept only so LibraryDefinition can wrap it and Clone can pass it on to the copy.
        /// </summary>
        private readonly LibraryDco libraryDco;
        /// <summary>
        /// Fixed at construction; the Owner setter never replaces it. Namespace and QualifiedName
        /// dereference it, so they throw NullReferenceException when the owner is null.
        /// </summary>
        private readonly IPropertiesProviderModelDefinition owner;
        /// <summary>
        /// The only storage for this process's variables; AddInputOutput fills it, the Retrieve
        /// methods read it and Clone copies from it.
        /// </summary>
        private readonly IVariableDefinitionCollection variableCollection;

        /// <summary>
        /// Null until RetrieveProcessModel first runs, so DeserializedProcessModel returns null
        /// before that call.
        /// </summary>
        private IProcessDiagramModel processDiagramModel;

        private bool isClone;
        private bool isImmutable;
        private string description;
        private ProcessClassificationType processClassificationType;
        /// <summary>
        /// Held as given; nothing in this class parses or builds it.
        /// </summary>
        private XElement serializedProcessModel;

        #endregion

        #region Construction

        /// <summary>
        /// Derives Classification from the owner's model type, e.g. an owner whose ModelType is
        /// QueryService gives DataTransfer and one of type View gives View. A null owner, or any
        /// type not listed below, leaves the enum at its default value.
        /// </summary>
        public MissingProcessDefinition(Identifier identifier, LibraryDco libraryDco, IPropertiesProviderModelDefinition owner, int missingModelIndex) : base(identifier, ModelType.Process, missingModelIndex)
        {
            this.libraryDco = libraryDco;
            this.owner = owner;
            variableCollection = new VariableDefinitionCollection();

            if (this.owner != null)
            {
                switch (this.owner.ModelType)
                {
                    // Action, Method and Command owners deliberately fall through to break and
                    // keep the default classification.
                    case ModelType.Action:
                    case ModelType.Method:
                    case ModelType.Command:
                        break;
                    case ModelType.Entity:
                        // Goes through the property setter, so a change event is raised, but no
                        // handler can be attached yet during construction.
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
                    case ModelType.QueryService:
                        Classification = ProcessClassificationType.DataTransfer;
                        break;
                }
            }
        }


        #endregion

        #region Implementation of INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call makes raising the event a no-op when nobody has
            // subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Implementation of FodyInterface

        #region Implementation of IProcessDefinition

        /// <summary>
        /// Forwards to BaseProcessDefinition, so every read runs the full base lookup again.
        /// </summary>
        public IModelDefinition BaseModel => BaseProcessDefinition;


        /// <summary>
        /// The getter recomputes the base on each call through GetBaseProcessDefinition. The setter
        /// stores nothing: it only raises notifications for BaseModel, ProcessType and itself when
        /// the value differs from what the lookup currently returns.
        /// </summary>
        public IProcessDefinition BaseProcessDefinition
        {
            get { return GetBaseProcessDefinition(); }
            set
            {
                // The static Equals handles null on either side, so assigning null while no base
                // is found raises nothing.
                if (Equals(BaseProcessDefinition, value))
                {
                    return;
                }
                OnPropertyChanged(nameof(BaseModel));
                OnPropertyChanged(nameof(ProcessType));
                OnPropertyChanged(nameof(BaseProcessDefinition));
            }
        }

        /// <summary>
        /// Always false. The setter follows the pattern used by several flags below: assigning the
        /// same value as the getter returns early, and assigning the other value raises a change
        /// notification while the getter still returns the fixed value.
        /// </summary>
        public bool CanRename
        {
            get
            {
                return false;
            }
            set
            {
                if (CanRename == value)
                {
                    return;
                }
                OnPropertyChanged(nameof(CanRename));
            }
        }

        public ProcessClassificationType Classification
        {
            get { return processClassificationType; }
            set
            {
                // Unlike the fixed flags, this value is really stored, so listeners are notified
                // of an actual change.
                if (processClassificationType == value) return;
                processClassificationType = value;
                OnPropertyChanged(nameof(Classification));
            }
        }

        /// <summary>
        /// Exposes the cached diagram model without creating it; use RetrieveProcessModel to force
        /// creation.
        /// </summary>
        public IProcessDiagramModel DeserializedProcessModel => processDiagramModel;

        public bool IsCorrectiveProcess => false;

        /// <summary>
        /// Fixed at false; only assigning true raises a notification.
        /// </summary>
        public bool IsDebuggingEnabled
        {
            get
            {
                return false;
            }
            set
            {
                if (IsDebuggingEnabled == value)
                {
                    return;
                }
                OnPropertyChanged(nameof(IsDebuggingEnabled));
            }
        }

        /// <summary>
        /// Fixed at true, so only assigning false raises a notification.
        /// </summary>
        public bool IsRemovable
        {
            get { return true; }
            set
            {
                if (IsRemovable == value)
                {
                    return;
                }
                OnPropertyChanged(nameof(IsRemovable));
            }
        }

        /// <summary>
        /// Fixed at false; assigning true raises a notification but leaves the getter unchanged.
        /// </summary>
        public bool IsGrpcServiceEndpoint
        {
            get { return false; }
            set
            {
                if (IsGrpcServiceEndpoint == value)
                {
                    return;
                }
                OnPropertyChanged(nameof(IsGrpcServiceEndpoint));
            }
        }

        /// <summary>
        /// Always null, so any non-null assignment raises a notification and is then discarded.
        /// </summary>
        public IRestServiceEndpointDefinition RestServiceEndpointDefinition
        {
            get { return null; }
            set
            {
                if (Equals(RestServiceEndpointDefinition, value))
                {
                    return;
                }
                OnPropertyChanged(nameof(RestServiceEndpointDefinition));
            }
        }

        public bool IsSignatureImplementation => false;

        /// <summary>
        /// Fixed at false, with the same notify-only setter as the other constant flags.
        /// </summary>
        public bool IsSignatureProvider
        {
            get { return false; }
            set
            {
                if (IsSignatureProvider == value)
                {
                    return;
                }
                OnPropertyChanged(nameof(IsSignatureProvider));
            }
        }

        /// <summary>
        /// Fixed at false; the setter only notifies.
        /// </summary>
        public bool IsUnitTest
        {
            get
            {
                return false;
            }
            set
            {
                if (IsUnitTest == value)
                {
                    return;
                }
                OnPropertyChanged(nameof(IsUnitTest));
            }
        }


        /// <summary>
        /// Because the owner field is readonly, a differing value is not kept; the setter only
        /// announces every property that is computed from the owner, such as the naming and
        /// base-process members.
        /// </summary>
        public IPropertiesProviderModelDefinition Owner
        {
            get { return owner; }
            set
            {
                if (Equals(owner, value))
                {
                    return;
                }
                OnPropertyChanged(nameof(Namespace));
                OnPropertyChanged(nameof(QualifiedName));
                OnPropertyChanged(nameof(LocalizedQualifiedName));
                OnPropertyChanged(nameof(BaseProcessDefinition));
                OnPropertyChanged(nameof(BaseModel));
                OnPropertyChanged(nameof(ProcessType));
                OnPropertyChanged(nameof(Owner));
            }
        }

       
        /// <summary>
        /// Derived whenever the owner-based lookup finds a base process, Normal otherwise; reading
        /// it runs GetBaseProcessDefinition again.
        /// </summary>
        public ProcessType ProcessType => BaseProcessDefinition == null ? ProcessType.Normal : ProcessType.Derived;

        public XElement SerializedProcessModel
        {
            get { return serializedProcessModel; }
            set
            {
                // Assigning the same element instance or null over null is ignored; any other
                // value is stored and announced.
                if (Equals(serializedProcessModel, value))
                {
                    return;
                }
                serializedProcessModel = value;
                OnPropertyChanged(nameof(SerializedProcessModel));
            }
        }

        #endregion

        #region Implementation of IProjectComponentDefinition

        public ComponentType ComponentType => ComponentType.Process;

        /// <summary>
        /// Builds a new wrapper on every read, so two reads return different instances over the
        /// same library data.
        /// </summary>
        public ILibraryDefinition LibraryDefinition => new LazyLibraryDefinition(libraryDco);

        #endregion

        #region Implementation of IComponentDefinition

        public PersistencePathDetailsDco PersistencePathDetails => null;

        #endregion

        #region Implementation of ICategorizedComponent

        /// <summary>
        /// Returns the first tag of type Category, null when there is none or when Tags itself is
        /// null.
        /// </summary>
        public Tag Category => Tags?.FirstOrDefault(tag => tag.TagType == TagType.Category);

        #endregion

        #region Implementation of IModelDefinition

        /// <summary>
        /// The description of the model.
        /// </summary>
        public string Description
        {
            get { return description; }
            set
            {
                // Ordinal comparison is case-sensitive, so changing "Order" to "order" counts as a
                // change and raises a notification; null compared with null is treated as equal.
                if (string.Equals(description, value, StringComparison.Ordinal))
                {
                    return;
                }
                description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        /// <summary>
        /// Both flags are constant true, which is what marks this object as a placeholder to
        /// callers.
        /// </summary>
        public bool HasMissingDependency => true;

        public bool IsMissingModel => true;

        public bool IsTestModel => false;

        #endregion

        #region Implementation of IEditableComponent

        /// <summary>
        /// Stored and announced, but Clone does not copy it to the new instance.
        /// </summary>
        public bool IsClone
        {
            get { return isClone; }
            set
            {
                if (isClone == value)
                {
                    return;
                }
                isClone = value;
                OnPropertyChanged(nameof(IsClone));
            }
        }

        public bool IsImmutable
        {
            get { return isImmutable; }
            set
            {
                if (isImmutable == value)
                {
                    return;
                }
                isImmutable = value;
                OnPropertyChanged(nameof(IsImmutable));
            }
        }

        #endregion

        #region Implementation of INameableComponent

        /// <summary>
        /// the localized qualified name
        /// </summary>
        public string LocalizedQualifiedName => QualifiedName;

        /// <summary>
        /// the namespace
        /// </summary>
        public NamespaceInfo Namespace
        {
            // Reads the namespace from the owner's property namespace instead of storing its own.
            get { return Owner.PropertyNamespace; }
            // Stores nothing; a differing value only raises notifications for the namespace and
            // the two qualified names built from it.
            set
            {
                if (Namespace == value)
                {
                    return;
                }
                OnPropertyChanged(nameof(QualifiedName));
                OnPropertyChanged(nameof(LocalizedQualifiedName));
                OnPropertyChanged(nameof(Namespace));
            }
        }

        /// <summary>
        /// the qualified name
        /// </summary>
        public string QualifiedName => Namespace == null ? Name : Namespace.QualifyName(Name);

        #endregion


        #region Implementation of ICloneable

        /// <summary>
        /// Creates a new placeholder with the same Id, library data, owner and missing-model index,
        /// which also recomputes Classification from the owner. Description,
        /// SerializedProcessModel, IsClone, IsImmutable and the diagram model are not carried over.
        /// </summary>
        public object Clone()
        {
            try
            {
                var missingProcessDefinition = new MissingProcessDefinition(Id, libraryDco, Owner, MissingModelIndex);

                foreach (var variableDefinition in variableCollection)
                {
                    // Rebuilds each variable from its name, data type, variable type and
                    // classification only, so other variable details such as IsOptional or the
                    // variable's own Id are not copied.
                    missingProcessDefinition.AddInputOutput(variableDefinition.MemberName, variableDefinition.DataType, variableDefinition.VariableType, variableDefinition.Classification);
                }

                return missingProcessDefinition;
            }
            catch (Exception exception)
            {
                // Logs with this object's ToString text, then the bare throw rethrows the original
                // exception with its stack trace intact.
                ExceptionLogger.LogException(exception, $"cloning missing process [{this}]");
                throw;
            }
        }

        #endregion

        #region Implementation of IComponentDefinition

        /// <summary>
        /// Does nothing; the library reference stays the one passed at construction.
        /// </summary>
        public void UpdateLibrary(ILibraryDefinition targetLibraryDefinition)
        {
            
        }

        #endregion

        #region Implementation of IModelDefinition

        public TypeDefinitionAdapter CreateTypeDefinitionAdapter(IOperatingContext operatingContext)
        {
            try
            {
                // Callers always receive null and must handle having no type adapter for this
                // process.
                return null;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, $"creating type for missing process [{this}]");
                throw;
            }
        }

        /// <summary>
        /// Does nothing, so no state is copied from the source model.
        /// </summary>
        public void UpdateFrom(IModelDefinition sourceModelDefinition, IOperatingContext operatingContext)
        {
            
        }

        #endregion

        #region Implementation of IProcessDefinition

        public IEnumerable<IInheritanceModel> FindDescendants(IOperatingContext operatingContext)
        {
            try
            {
                // Returns an empty sequence, whereas GetHasDerivedProcessDefinitions asks the
                // process definition service instead, so the two can disagree.
                return Enumerable.Empty<IInheritanceModel>();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, $"finding descendants [{this}]");
                throw;
            }
        }

        /// <summary>
        /// With overwriteExisting the variable with the same member name is removed first and the
        /// new one added; without it the collection's own rule on duplicates applies. Returns this
        /// so calls can be chained.
        /// </summary>
        public IProcessDefinition AddInputOutput(IVariableDefinition variableDefinition, bool overwriteExisting = false)
        {
            try
            {
                if (overwriteExisting)
                {
                    variableCollection.UndefineVariable(variableDefinition.MemberName);
                }

                variableCollection.AddVariableDefinition(variableDefinition);
                return this;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, $"adding input output variable to missing process [{this}]");
                throw;
            }
        }

        public IProcessDefinition AddInputOutput(string name, ITypeDefinition complexTypeDefinition, VariableType variableType, bool overwriteExisting = false)
        {
            try
            {
                // Delegates to the full overload with the classification set to None.
                return AddInputOutput(name, complexTypeDefinition, variableType, VariableClassificationType.None, overwriteExisting);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, $"adding input output variable to missing process [{this}]");
                throw;
            }
        }

        /// <summary>
        /// Same overwrite rule as above, but the collection builds the variable from its parts
        /// through DefineVariable.
        /// </summary>
        public IProcessDefinition AddInputOutput(string name, ITypeDefinition complexTypeDefinition, VariableType variableType, VariableClassificationType variableClassificationType, bool overwriteExisting = false)
        {
            try
            {
                if (overwriteExisting)
                {
                    variableCollection.UndefineVariable(name);
                }

                variableCollection.DefineVariable(name, complexTypeDefinition, variableType, variableClassificationType);
                return this;
            }
            catch (Exception exception)
            {
                // Uses the format-string overload of the logger, unlike the interpolated messages
                // in neighbouring methods.
                ExceptionLogger.LogException(exception, "adding variable [{0}] of type [{1}] to process [{2}]", name, complexTypeDefinition, this);
                throw;
            }
        }

        /// <summary>
        /// Walks the base chain starting at this process's base and compares Ids, so a process
        /// never counts as deriving from itself. Example: with this -&gt; A -&gt; B, DerivesFrom(B)
        /// checks A, then B, and returns true; with no base it returns false at once.
        /// </summary>
        public bool DerivesFrom(IProcessDefinition baseProcessDefinition)
        {
            try
            {
                var processDefinition = BaseProcessDefinition;

                while (processDefinition != null)
                {
                    // Dereferences the argument, so a null argument throws as soon as a base
                    // exists; the exception is logged and rethrown.
                    if (processDefinition.Id == baseProcessDefinition.Id)
                    {
                        return true;
                    }

                    processDefinition = processDefinition.BaseProcessDefinition;
                }

                return false;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining if [{0}] derives from [{1}]", this, baseProcessDefinition);
                throw;
            }
        }

        /// <summary>
        /// Follows BaseProcessDefinition until it reaches null and returns the last process found,
        /// which is this process when no base exists.
        /// </summary>
        public IProcessDefinition FindRootProcess()
        {
            try
            {
                IProcessDefinition rootProcess = this;

                while (rootProcess.BaseProcessDefinition != null)
                {
                    rootProcess = rootProcess.BaseProcessDefinition;
                }

                return rootProcess;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding root process of process [{0}]", this);
                throw;
            }
        }

        public bool GetHasDerivedProcessDefinitions(IOperatingContext operatingContext)
        {
            try
            {
                // Asks the shared service for descendants and only checks whether any exist.
                return ProcessDefinitionService.Current.FindDescendants(this, operatingContext).Any();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining whether process [{0}] has derived processes", this);
                throw;
            }
        }

        public IComplexTypeDefinition GetTypeDefinition()
        {
            try
            {
                // Always null; there is no complex type behind this process.
                return null;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, $"getting type definition for missing process [{this}]");
                throw;
            }
        }

        /// <summary>
        /// Does nothing; inherited variables are not merged into the local collection.
        /// </summary>
        public void RefreshInheritedVariables()
        {
            
        }

        /// <summary>
        /// Does nothing; the local collection keeps whatever AddInputOutput put there.
        /// </summary>
        public void ResetInputOutputVariables(IEnumerable<IVariableDefinition> variableDefinitions)
        {
            
        }

        /// <summary>
        /// Does nothing regardless of keepExistingOverrides.
        /// </summary>
        public void ResetInputOutputVariables(IEnumerable<IVariableDefinition> variableDefinitions, bool keepExistingOverrides)
        {
            
        }

        public IEnumerable<IVariableDefinition> RetrieveInputOutputVariables()
        {
            try
            {
                // Returns the live collection itself, so later AddInputOutput calls are visible
                // through an earlier result.
                return variableCollection;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "retrieving input/output variables for process [{0}]", this);
                throw;
            }
        }

        public IEnumerable<IVariableDefinition> RetrieveInputVariables()
        {
            try
            {
                // The Where is deferred, so filtering runs when the caller enumerates and any
                // error at that point is outside this try block. InputOutput variables appear in
                // both the input and output lists.
                return variableCollection.Where(variableDefinition => variableDefinition.VariableType == VariableType.Input || variableDefinition.VariableType == VariableType.InputOutput);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "retrieving input variables for process [{0}]", this);
                throw;
            }
        }

        public IEnumerable<IVariableDefinition> RetrieveOutputVariables()
        {
            try
            {
                // Same deferred filtering as RetrieveInputVariables, keeping Output and
                // InputOutput variables.
                return variableCollection.Where(variableDefinition => variableDefinition.VariableType == VariableType.Output || variableDefinition.VariableType == VariableType.InputOutput);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "retrieving output variables for process [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Builds a new collection on each call, wrapping each variable in an overridable
        /// definition owned by this process that keeps the original variable Id and IsOptional
        /// flag.
        /// </summary>
        public IVariableDefinitionCollection RetrieveOverridableVariableCollection()
        {
            try
            {
                var variableDefinitionCollection = new VariableDefinitionCollection();

                foreach (var variable in RetrieveInputOutputVariables())
                {
                    var overridableVariableDefinition = new OverridableVariableDefinition(variable.VariableId, variable.DataType, variable.VariableType, variable.Classification, this, variable.Id)
                    {
                        IsOptional = variable.IsOptional
                    };

                    variableDefinitionCollection.AddVariableDefinition(overridableVariableDefinition);
                }

                return variableDefinitionCollection;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "retrieving overridable variable collection for process [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Creates the diagram model once through the service factory and links it back to this
        /// process, so later calls and DeserializedProcessModel return that same instance.
        /// </summary>
        public IProcessDiagramModel RetrieveProcessModel()
        {
            try
            {
                if (processDiagramModel == null)
                {
                    processDiagramModel = ServiceFactory.Current.Create<IProcessDiagramModel>();
                    processDiagramModel.DiagramContext.ProcessDefinition = this;
                }

                return processDiagramModel;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "retrieving process model");
                throw;
            }
        }

        public IProcessDefinition Unwrap()
        {
            try
            {
                // There is no inner definition, so this returns the object itself.
                return this;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, $"unwrapping [{this}]");
                throw;
            }
        }

        #region Derived Implementation

        /// <summary>
        /// Does nothing; header input variables are never reset here.
        /// </summary>
        public void ResetHeaderInputVariables()
        {
            
        }

        #endregion //Derived Implementation

        #endregion


        #endregion

        #region Overrides of Object

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // The text that every log message in this class embeds when it formats this object.
            return $"MissingProcess Name: {Name}, Id: {Id}";
        }

        #endregion

        #region Private Implementation

        /// <summary>
        /// First looks for a process property with the same name on the owner's base model; if that
        /// gives nothing and the owner has an extended entity, looks there instead. Example: an
        /// owner whose base model has a process property named like this process yields that
        /// property's process definition, and ProcessType becomes Derived.
        /// </summary>
        private IProcessDefinition GetBaseProcessDefinition()
        {
            IProcessDefinition processDefinition = null;

            if (Owner is IInheritanceModel entityDefinition && entityDefinition.BaseModel != null)
            {
                if (entityDefinition.BaseModel is IPropertiesProviderModelDefinition baseEntityDefinition)
                {
                    // Names are compared with ordinal string equality and the first match wins.
                    var processProperty = baseEntityDefinition.ProcessProperties.FirstOrDefault(o => o.Name == Name);

                    if (processProperty != null)
                    {
                        processDefinition = processProperty.ProcessDefinition;
                    }
                }
            }

            if (processDefinition == null)
            {
                if (Owner is IExtendedEntityDefinition entity)
                {
                    // Dereferences ExtendedEntity directly, so the owner must supply one when it
                    // is of this type.
                    var processProperty = entity.ExtendedEntity.ProcessProperties.FirstOrDefault(o => o.Name == Name);

                    if (processProperty != null)
                    {
                        processDefinition = processProperty.ProcessDefinition;
                    }
                }
            }

            return processDefinition;
        }

        #endregion
    }
}
