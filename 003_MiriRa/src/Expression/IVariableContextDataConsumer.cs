/*
 * Implemented by components that take a variable definition collection as context data.
 */
#region

using MiriRa.VariableDefinition;

#endregion

namespace MiriRa.Expression
{
    public interface IVariableContextDataConsumer
    {
        void SetContextData(IVariableDefinitionCollection contextData);
    }
}
