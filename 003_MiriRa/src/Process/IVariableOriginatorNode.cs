/*
 * Lets a node expose its target variable expression and register that variable by name or
 * unregister it.
 */
using MiriRa.Expression;

namespace MiriRa.Process
{
    public interface IVariableOriginatorNode
    {
        #region Properties

        IExpression TargetVariable { get; }

        #endregion

        #region Methods

        void RegisterTargetVariableFromName(string variableName);
        void UnregisterTargetVariable();

        #endregion
    }
}
