using System.ComponentModel;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Expression;
using MiriRa.Project;
using MiriRa.TypeDefinition;

namespace MiriRa.Process
{
    /// <summary>
    ///     Models the conceptual context of a process diagrams, containing all essential properties and methods to
    ///     render and translate the underlying models.
    /// </summary>
    public interface IProcessDiagramContext
        : IVariableContext, INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        ///     Gets and sets the context in which the process operates.
        /// </summary>
        IOperatingContext OperatingContext { get; set; }

        /// <summary>
        ///     Gets the owner of the process.
        /// </summary>
        IModelDefinition OwnerModelDefinition { get; }

        /// <summary>
        ///     Gets and sets the process for which this context is being edited.
        /// </summary>
        IProcessDefinition ProcessDefinition { get; set; }

        #endregion

        #region Methods

        /// <summary>
        ///     Gets the parsed expression contained in the given value.
        /// </summary>
        /// <param name="expression">The raw UI-assigned string.</param>
        /// <returns>An object representing the parsed expression given.</returns>
        IExpression ParseExpression(string expression);

        /// <summary>
        ///     Recreates the input-output variables in the DiagramContext. Sometimes it happens that the current user variable or
        ///     concrete user variable processchange and will not be correctly updated in the diagram context. This function
        ///     should be called to refesh the values for any chance.
        /// </summary>
        void RefreshInputOutputVariables();

        #endregion
    }

    /// <summary>
    /// Implemented by anything that carries a diagram context, IProcessDiagramModel among them.
    /// </summary>
    public interface IProcessDiagramContextProvider
    {
        #region Properties

        /// <summary>
        /// Settable, so the context can be replaced after the holder is built; users should not
        /// keep an old reference.
        /// </summary>
        IProcessDiagramContext DiagramContext { get; set; }

        #endregion
    }
}
