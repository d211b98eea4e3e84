using System.Collections.Generic;
using System.Xml.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;

namespace MiriRa.Process
{
    /// <summary>
    ///     Defines the API for a process definition.
    /// </summary>
    [ModelTypeAssociation(ModelType.Process)]
    public interface IProcessDefinition
        : IInheritanceModel
    {
        #region Properties

        /// <summary>
        ///     Gets and sets the base process or process template from which this process is derived.
        /// </summary>
        IProcessDefinition BaseProcessDefinition { get; set; }

        /// <summary>
        ///     Gets and sets whether the process can be renamed.
        ///     This should always be true for standard processes, but false for others (e.g. system processes, AddToList).
        /// </summary>
        bool CanRename { get; set; }

        /// <summary>
        ///     Gets and sets the classification of the process.
        ///     If it has been set manually from a software definition, the value cannot be changed by the developer.
        /// </summary>
        ProcessClassificationType Classification { get; set; }

        /// <summary>
        ///     Gets the deserialized process model that is cached in this object to improve performance.
        /// </summary>
        /// <remarks>
        ///     Do not serialize as this would create a nested graph.
        /// </remarks>
        IProcessDiagramModel DeserializedProcessModel { get; }

        /// <summary>
        /// Read-only here; the shown contract gives no setter, so whatever decides it lies with the
        /// implementation.
        /// </summary>
        bool IsCorrectiveProcess { get; }

        /// <summary>
        ///     Gets and sets whether the process can be debugged.
        /// </summary>
        bool IsDebuggingEnabled { get; set; }

        /// <summary>
        ///     Gets and sets whether the process can be removed by the developer, or whether the process should only be
        ///     deleted programmatically.
        /// </summary>
        bool IsRemovable { get; set; }

        /// <summary>
        ///     Returns true if the process is an implementation of a signature process. A process is an implementation
        ///     of a signature
        ///     if it is derived from another process which is being used as a signature.
        ///     Implementors must 1) contain the same input and output variables as the signature process, and 2) abide by the
        ///     same binding behaviour.
        ///     However, they can have those variables renamed, in addition to some visual elements displaying on the user interface.
        /// </summary>
        bool IsSignatureImplementation { get; }

        /// <summary>
        ///     Returns true if the process is a defined signature provider, meaning it will have several inheriting processes
        ///     that form an
        ///     implementation of the signature.
        /// </summary>
        bool IsSignatureProvider { get; set; }

        /// <summary>
        ///     Returns true if this process represents a gRPC service endpoint.
        /// </summary>
        bool IsGrpcServiceEndpoint { get; set; }

        /// <summary>
        ///     Returns true if this process represents a unit test.
        /// </summary>
        bool IsUnitTest { get; set; }

        /// <summary>
        ///     Gets or sets the owner of this process. This is the data contract that owns the process.
        /// </summary>
        /// <seealso cref="ModelEntityType" />
        IPropertiesProviderModelDefinition Owner { get; set; }

        /// <summary>
        ///     Gets the type of the process
        /// </summary>
        ProcessType ProcessType { get; }

        /// <summary>
        ///     Gets the rest' service endpoint for this process. Only available in case the process is a service process.
        /// </summary>
        IRestServiceEndpointDefinition RestServiceEndpointDefinition { get; set; }

        /// <summary>
        ///     An XML-based definition storing the current process' internal structure and containing all relevant nodes and
        ///     transitions ('conditions').
        /// </summary>
        XElement SerializedProcessModel { get; set; }

        #endregion

        #region Methods

        /// <summary>
        ///     Adds an input or output variable to the process.
        /// </summary>
        /// <param name="variableDefinition">An input or output variable definition to add or replace.</param>
        /// <param name="overwriteExisting">
        ///     Flag indicating whether the provided input variable should replace an existing variable
        ///     with the same name - and data type.
        /// </param>
        /// <returns>The modified process.</returns>
        IProcessDefinition AddInputOutput(IVariableDefinition variableDefinition, bool overwriteExisting = false);

        /// <summary>
        ///     Adds an input or output to the process.
        /// </summary>
        /// <returns>The modified process.</returns>
        IProcessDefinition AddInputOutput(string name, ITypeDefinition complexTypeDefinition, VariableType variableType, bool overwriteExisting = false);

        /// <summary>
        ///     Adds an input or output to the process.
        /// </summary>
        /// <returns>The modified process.</returns>
        IProcessDefinition AddInputOutput(string name, ITypeDefinition complexTypeDefinition, VariableType variableType, VariableClassificationType variableClassificationType, bool overwriteExisting = false);

        /// <summary>
        ///     Returns true if the process's base process is the given process definition.
        /// </summary>
        /// <param name="baseProcessDefinition">The process definition to determine the inheritance.</param>
        /// <returns>True if derived from the given process.</returns>
        bool DerivesFrom(IProcessDefinition baseProcessDefinition);

        /// <summary>
        ///     Retrieves the original process definition if this one has been derived from one.
        ///     If this one itself is a base one, the it returns itself.
        /// </summary>
        IProcessDefinition FindRootProcess();

        /// <summary>
        ///     Returns true if the process is used as a base process for others.
        /// </summary>
        /// <returns>True if it has derived processes.</returns>
        bool GetHasDerivedProcessDefinitions(IOperatingContext operatingContext);

        /// <summary>
        ///     Converts the process to an anonymous type declaration used to model function argument lists in actionscript.
        /// </summary>
        IComplexTypeDefinition GetTypeDefinition();

        /// <summary>
        ///     The RefreshInheritedVariables-method will retrieve the variables from AssignNodes in its diagram model and
        ///     refresh the process' InputOutputVariables-collection with the AssignNode variables in order to reventively update
        ///     the variable input/output list.
        /// </summary>
        /// <remarks>NOTE: This method is introduced after an AssignNode update.</remarks>
        void RefreshInheritedVariables();

        /// <summary>
        ///     Resets the process' InputOutputVariables collection to the given collection (clearing the old one first).
        /// </summary>
        /// <param name="variableDefinitions">The variable definitions to set.</param>
        void ResetInputOutputVariables(IEnumerable<IVariableDefinition> variableDefinitions);

        /// <summary>
        /// When keepExistingOverrides is true, the caller asks that overrides already held by the
        /// process survive the reset; the single-argument overload gives no such choice.
        /// </summary>
        void ResetInputOutputVariables(IEnumerable<IVariableDefinition> variableDefinitions, bool keepExistingOverrides);

        /// <summary>
        ///     Retrieves all input- and output variables of the associated process model.
        /// </summary>
        /// <returns>All input- and output variables of the process' associated model.</returns>
        IEnumerable<IVariableDefinition> RetrieveInputOutputVariables();

        /// <summary>
        ///     Retrieves all associated input variables of the current model.
        /// </summary>
        /// <returns>The associated variables.</returns>
        IEnumerable<IVariableDefinition> RetrieveInputVariables();

        /// <summary>
        ///     Retrieves all associated output variables of the current model.
        /// </summary>
        /// <returns>The associated variables.</returns>
        IEnumerable<IVariableDefinition> RetrieveOutputVariables();

        /// <summary>
        ///     Builds the variable definition collection that contains the variables a concrete implementation of the process
        ///     is allowed to override.
        /// </summary>
        /// <remarks>
        ///     Only input-only, and not complex variables may be overridden.
        ///     <para>
        ///         Overridable variable input includes variables defined on the process, variables defined in the serialized
        ///         process model, and any localized assignment nodes.
        ///     </para>
        /// </remarks>
        /// <returns>The variable definitions that a user is allowed to override.</returns>
        IVariableDefinitionCollection RetrieveOverridableVariableCollection();

        /// <summary>
        ///     Retrieves the process model by deserializing the serialized process model, attempting to populate the
        ///     deserializedProcessModel field with the deserialized result.
        /// </summary>
        /// <returns>The deserialized model</returns>
        IProcessDiagramModel RetrieveProcessModel();

        /// <summary>
        ///     Unwraps the actual process position in the wrapping and represents it as standard process.
        ///     This will also retrieve its dirty version.
        /// </summary>
        IProcessDefinition Unwrap();

        /// <summary>
        ///     Resets all input variables of the process header.
        ///     First all input variables are removed, from the process and the diagram, are removed.
        ///     Second the corresponing Input Variable Nodes from InputVariableNodeCollection of the diagram model are removed
        ///     and
        ///     then new input variable nodes are added for the process header.
        /// </summary>
        /// <remarks>
        ///     This function will run into troubles on processes that have only input-output variables, because they
        ///     naturally always have their input variable as input.
        /// </remarks>
        void ResetHeaderInputVariables();

        #endregion
    }
}
