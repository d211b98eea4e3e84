using Renravel.Common.ServiceLocation;
using MiriRa.Process;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;

namespace Renravel.UI.View.ProcessEditor
{
  /// <summary>
  /// Creates the base node structure for a unit test process
  /// </summary>
  public class UnitTestBehaviorBuilder
  {
    private readonly IProcessEditorViewModel processEditorViewModel;

    /// <summary>
    /// Builds the behavior for a UnitTest process.
    /// </summary>
    /// <param name="processEditorViewModel">The process editor view model.</param>
    public UnitTestBehaviorBuilder(IProcessEditorViewModel processEditorViewModel)
    {
      this.processEditorViewModel = processEditorViewModel;
    }

    /// <summary>
    /// Builds the process behavior.
    /// </summary>
    public void BuildBehavior()
    {
      // Unit tests need to have an output variable of Tests.
      var tests = new VariableDefinition(name: "Tests", dataType: new ListTypeDefinition(new TestTypeDefinition()), variableType: VariableType.Output, classification: VariableClassificationType.OnceCreated)
      {
        IsOptional = false
      };
      this.processEditorViewModel.ProcessDefinition.AddInputOutput(variableDefinition: tests);

      // This flags this process as a Unit Test (helps later when we want to document or run the unit test)
      this.processEditorViewModel.ProcessDefinition.IsUnitTest = true;

      // Add a Validations variable so previous UI doesn't break
      this.processEditorViewModel.ProcessDefinition.AddInputOutput(name: "Validations", complexTypeDefinition: new ListTypeDefinition(new ValidationResultTypeDefinition()), variableType: VariableType.Output, variableClassificationType: VariableClassificationType.OnceCreated);

      // Build an initial unit test process
      var builder = ServiceFactory.Current.Create<IProcessDiagramModelBuilder>();
      builder.ProcessDiagramModel = this.processEditorViewModel.DiagramModel;

      builder.AppendNode<StartNode>();
      // Each create node's type must match the list type of the variable it targets, which must
      // already be added to the process definition above.
      builder.AppendNode<CreateNode>(true, configurationAction: (createNode) =>
      {
        createNode.TypeDefinition = new ListTypeDefinition(new ValidationResultTypeDefinition());
        // Resolved by name, so this string must match the Validations output added earlier.
        createNode.RegisterTargetVariableFromName(variableName: "Validations");
      });
      builder.AppendNode<CreateNode>(true, configurationAction: createNode => 
      {
        createNode.TypeDefinition = new ListTypeDefinition(new TestTypeDefinition());
        // Resolved by name, so this string must match the Tests output added earlier.
        createNode.RegisterTargetVariableFromName(variableName: "Tests");
      });
      builder.AppendNode<EndNode>();
    }
  }
}
