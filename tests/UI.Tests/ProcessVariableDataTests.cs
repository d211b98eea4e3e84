/*
 * Checks that a dynamic process variable can be cloned, switched to static, renamed and copied
 * back through UpdateFrom. Afterwards it must be static, carry the new name and have no name
 * provider.
 */
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;
using Renravel.UI.Common.UserControls.ProcessInputOutputVariablesEditor;
using Xunit;

namespace UI.Tests
{
    public class ProcessVariableDataTests
    {
        [Fact]
        public void DynamicVariableEditedBackToStaticTakesTheEdit()
        {
            // As the variables editor edits a saved variable: a copy is changed, then copied back.
            var provider = InterfaceProxy<IDynamicPropertyDetailProvider>.Create(call => null);
            // Both providers are proxies that return null from every member. They are set so the
            // variable starts with a provider that the update is expected to clear.
            var variable = new ProcessVariableData(new ITypeDefinition[0]) { IsDynamic = true, VariableNameProvider = provider, DataTypeProvider = provider };
            var edited = (ProcessVariableData)variable.Clone();
            edited.IsDynamic = false;
            edited.VariableName = "Total";

            variable.UpdateFrom(edited);

            Assert.False(variable.IsDynamic);
            Assert.Null(variable.VariableNameProvider);
            Assert.Equal("Total", variable.VariableName);
        }
    }
}
