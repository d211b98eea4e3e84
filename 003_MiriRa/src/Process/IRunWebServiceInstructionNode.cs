/*
 * Binds a web service process definition to input expressions and a result variable, with
 * RunAsEvent and SuppressValidations flags.
 */
using System.Collections.Generic;
using MiriRa.Expression;
using MiriRa.TypeDefinition;
using MiriRa.WebService;

namespace MiriRa.Process
{
    /// <summary>
    ///     Defines a node that calls external service.
    /// </summary>
    public interface IRunWebServiceInstructionNode : IInstructionNode
    {
        #region Properties

        /// <summary>
        /// The key is the variable definition, so each input has at most one expression.
        /// </summary>
        Dictionary<IVariableDefinition, IExpression> InputVariableAssignments { get; set; }

        IVariableDefinition ResultVariable { get; set; }

        bool RunAsEvent { get; set; }

        bool SuppressValidations { get; set; }

        IWebServiceProcessDefinition ServiceProcessDefinition { get; set; }

        #endregion
    }
}
