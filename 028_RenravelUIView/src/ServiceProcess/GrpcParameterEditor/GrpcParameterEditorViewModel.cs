using Renravel.Infrastructure;
using Renravel.Infrastructure.UserInterface;
using MiriRa.VariableDefinition;
using MiriRa.TypeDefinition;
using MiriRa.WebService;
using Renravel.UI.Common.UserControls;
using Renravel.UI.View.ServiceProcess.ParameterEditor;

namespace Renravel.UI.View.ServiceProcess.GrpcParameterEditor
{
    /// <summary>
    /// Represents the view model component of the Grpc service parameter editor.
    /// </summary>
    public class GrpcParameterEditorViewModel : ParameterEditorViewModel<IGrpcServiceProcessDefinition, GrpcServiceProcessParameterCollection, GrpcServiceProcessParameter>, IGrpcParameterEditorViewModel
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="GrpcParameterEditorViewModel" /> class with the specified view.
        /// </summary>
        /// <param name="view">The view this instance is to be bound to.</param>
        public GrpcParameterEditorViewModel(IParameterEditorView view)
            : base(view)
        {
        }

        #endregion Constructor

        #region overrides

        /// <summary>
        /// Adds the new parameter.
        /// </summary>
        protected override void AddNewParameter()
        {
            // The parameter is added only for gRPC input or output. Any other variable type adds
            // nothing.
            if (VariableType == VariableType.ServiceInput)
            {
                // Optionality is stored in the data type: a parameter that is not required gets a
                // nullable type, and a list gets a list type.
                ModelDefinition.InputParameters.Add(new GrpcServiceProcessParameter(ModelDefinition, Name, ContractName, ParameterTypeItem.DisplayName, ParameterTypeItem.DetermineSanitizedDataType(IsList, !IsRequired)));
            }

            // This is a separate check rather than an else, but the two types exclude each other,
            // so at most one collection is changed.
            if (VariableType == VariableType.ServiceOutput)
            {
                ModelDefinition.OutputParameters.Add(new GrpcServiceProcessParameter(ModelDefinition, Name, ContractName, ParameterTypeItem.DisplayName, ParameterTypeItem.DetermineSanitizedDataType(IsList, !IsRequired)));
            }
        }

        #endregion overrides

    }
}
