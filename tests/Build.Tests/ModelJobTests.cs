/*
 * Each test calls this class's WriteProject helper with withBehavior false and then runs one model
 * service over the result. The services are reloading through ProjectDefinitionService, validation
 * and IL generation, entity renaming with its usages, name search, and a full build written to
 * disk. DrawRegister adds Register's Amount input, Total output and a Start, Assign, End diagram.
 * The two IL tests call DrawRegister before generating or building. Several assertions match exact
 * IL text, so a change in the generator's output format fails them.
 */
using System.IO;
using System.Linq;
using MiriRa.BoundedContext;
using MiriRa.Build;
using MiriRa.Entity;
using MiriRa.Process;
using MiriRa.Project;
using MiriRa.Refactoring;
using MiriRa.Search;
using MiriRa.TypeDefinition;
using MiriRa.Validation;
using MiriRa.VariableDefinition;
using Renravel.Common.ServiceLocation;
using Xunit;

namespace Build.Tests
{
    /// <summary>Model jobs through 003's services (saving and loading, validation and IL, renaming, search, the build service), on the project BuildTests writes through the Dal.</summary>
    public partial class BuildTests
    {
        /// <summary>Gives User's process Register (Amount in, Total out) the diagram Start -> Total = expression -> End.</summary>
        private static void DrawRegister(ProcessDefinition register, string expression)
        {
            register.AddInputOutput("Amount", new IntegerTypeDefinition(), VariableType.Input);
            register.AddInputOutput("Total", new IntegerTypeDefinition(), VariableType.Output);
            // The builder works on Register's own diagram model, so the nodes appended next land
            // in that process.
            var builder = new ProcessDiagramModelBuilder { ProcessDiagramModel = register.RetrieveProcessModel() };
            builder.AppendNode<StartNode>().AppendNode<AssignNode>(false, configurationAction: node => node.AddAssignmentVariable("Total", expression)).AppendNode<EndNode>();
            // The indexes assume Nodes lists the nodes in append order: nodes[0] is Start and
            // nodes[1] is the Assign node.
            var nodes = builder.ProcessDiagramModel.Nodes.OfType<ProcessNodeBase>().ToList();
            // Links Start's first connection point to the Assign node's default point.
            new MiriRa.Common.DiagramConnectionBuilder().CreateConnection(builder.ProcessDiagramModel, nodes[0].ConnectionPoints[0], nodes[1].DefaultConnectionPoint);
        }

        [Fact]
        public void SavedEntitiesLoadBackWithTheirProperties()
        {
            var project = WriteProject(out _, out _, withBehavior: false);

            // The checks below read the definition loaded back from LocationDco and ProjectDco,
            // not the project object WriteProject returned.
            var reloaded = ProjectDefinitionService.Current.LoadProjectDefinition(project.LocationDco, project.ProjectDco, GlobalContext.Current);

            // ToDictionary throws on a repeated entity name, so this needs each entity name to
            // appear once in the reloaded context.
            var entities = EntityDefinitionService.Current.RetrieveDefinitions(reloaded.Context).ToDictionary(entity => entity.Name);
            Assert.Equal("Sales", reloaded.Libraries.Single().Name);
            // The cast throws, rather than failing the assertion, if Quantity is not a
            // SimpleEntityDefinitionProperty.
            Assert.IsType<IntegerTypeDefinition>(((SimpleEntityDefinitionProperty)entities["Order"].Properties.Single(property => property.Name == "Quantity")).DataType);
            Assert.Contains(entities["User"].Properties, property => property.Name == "Name");
        }

        [Fact]
        public void ProcessIsValidatedAndTranslatedToIl()
        {
            var project = WriteProject(out var register, out _, withBehavior: false);
            DrawRegister(register, "Amount * 2");

            // For "Amount * 2" the generator is expected to write the assignment with Inputs. and
            // Outputs. prefixes and IntegerMultipliedBy for the product, as asserted below.
            var il = ServiceFactory.Current.Create<IProcessCodeGenerator>().Generate(register, MiriRa.Translation.ModelGenerationFlag.None, project.BuildContext);

            // Only results of Error severity fail the test; warnings are allowed.
            Assert.Empty(new ProcessValidationService().Validate(register, project.Context).Where(result => result.Severity == ValidationSeverity.Error));
            Assert.Contains("Process Sales.User.Register", il);
            Assert.Contains("Outputs.Total = Inputs.Amount IntegerMultipliedBy 2", il);
        }

        [Fact]
        public void RenamedEntityIsFollowedByItsUsages()
        {
            var project = WriteProject(out var register, out var user, withBehavior: false);
            // Typing the Buyer input as User gives the rename a usage inside register to follow.
            register.AddInputOutput("Buyer", user.CreateTypeDefinitionAdapter(project.Context), VariableType.Input);
            var task = new RenameEntityRefactoringTask(user, "User", "Customer");
            var session = new ModelDefinitionRefactoringSession(new MiriRa.Common.IModelDefinition[] { register }, project.Context);

            // FindTargets runs before the entity is renamed and must report register as a model to
            // update.
            Assert.Contains(task.FindTargets(new MiriRa.Common.IModelDefinition[] { register }, project.Context, session), target => target.TargetModelDefinition.Id == register.Id);
            // The clone renamed Customer is saved before ApplyRefactoring runs; the user object
            // itself keeps the name User.
            var renamed = (EntityDefinition)user.Clone();
            renamed.Name = "Customer";
            LibraryDefinitionService.Current.SaveModel(renamed, project.Context, project);
            task.ApplyRefactoring(new MiriRa.Common.IModelDefinition[] { register }, project.Context, session);

            // Passes only if the Buyer input's type now carries the entity's new name.
            Assert.Equal("Customer", register.RetrieveInputOutputVariables().Single(variable => variable.MemberName == "Buyer").DataType.Name);
        }

        [Fact]
        public void ModelsAreFoundByName()
        {
            var project = WriteProject(out var register, out var user, withBehavior: false);
            var search = ModelDefinitionSearchService.Current;

            // The index holds every entity in the context plus register.
            search.CreateIndex(EntityDefinitionService.Current.RetrieveDefinitions(project.Context).Cast<MiriRa.Common.IModelDefinition>().Concat(new[] { register }));

            // Whole-array equality means "Use" must match User and nothing else, so neither Order
            // nor Register may appear.
            Assert.Equal(new[] { user.Id }, search.Search("Use"));
            Assert.Equal(new[] { register.Id }, search.Search("Register"));
        }

        [Fact]
        public void BuildServiceWritesEntityAndProcessIl()
        {
            var project = WriteProject(out var register, out _, withBehavior: false);
            DrawRegister(register, "Amount * 2");
            // Saves the drawn process before building; the .pil check below looks for Register's
            // IL.
            LibraryDefinitionService.Current.SaveModel(register, project.Context, project);
            var ilFolder = Path.Combine(_root, "build", "IL");

            // Build must return true. Entity and process IL are both requested, and every library
            // in the project is marked to build its processes.
            Assert.True(BuildService.Current.Build(ilFolder, new BuildOption { BuildEntity = true, BuildProcess = true, LibraryBuildOptions = project.Libraries.ToDictionary(library => library.Id, library => new LibraryBuildOption { BuildProcess = true }) }, project.BuildContext));

            // The "*il" pattern catches both .eil and .pil files, and each Assert.Single demands
            // exactly one file of its kind.
            var files = Directory.GetFiles(ilFolder, "*il", SearchOption.AllDirectories);
            var entities = File.ReadAllText(Assert.Single(files, file => file.EndsWith(".eil")));
            Assert.Contains("Entity Sales.Order", entities);
            // The entity IL file is also expected to carry the ProcessMap line that ties Register
            // to its process.
            Assert.Contains("ProcessMap Register ToProcess Sales.User.Register RootProcess Sales.User.Register", entities);
            Assert.Contains("Process Sales.User.Register", File.ReadAllText(Assert.Single(files, file => file.EndsWith(".pil"))));
        }
    }
}
