/*
 * Exercises the modelling library against a Unity container that the constructor fills in much the
 * way the application's start-up would. The common and data-access initializers run, and the
 * settings and event manager are supplied directly. The model assembly's serializers, translators
 * and single-implementation interfaces are registered by reflection over whichever types load.
 * ServiceLocator is pointed at that container. CreateProcess builds the Start, Assign, End process
 * that most diagram tests begin from, and it replaces ProjectDefinition.Current on each call. The
 * tests cover expression parsing and typing, change-log and entity XML round trips, usage finding,
 * connection rules and diagram serialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CommonServiceLocator;
using MiriRa.BoundedContext;
using MiriRa.Process;
using MiriRa.Project;
using MiriRa.Refactoring;
using MiriRa.Validation;
using Mindscape.WpfDiagramming.Foundation;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Expression;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;
using Prism.Events;
using Renravel.Common.Attribute;
using Renravel.Common.Events;
using Renravel.Common.ServiceLocation;
using Unity;
using Unity.Lifetime;
using Xunit;

namespace Model.Tests
{
    /// <summary>
    /// Adapts the Unity container to CommonServiceLocator: single lookups go to Resolve, with the
    /// key as the registration name, and lookups of all instances go to ResolveAll, which in Unity
    /// returns the named registrations.
    /// </summary>
    internal class UnityLocator : ServiceLocatorImplBase
    {
        private readonly IUnityContainer _container;

        public UnityLocator(IUnityContainer container) { _container = container; }

        protected override object DoGetInstance(Type serviceType, string key) => _container.Resolve(serviceType, key);

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType) => _container.ResolveAll(serviceType);
    }

    public class ModelTests
    {
        /// <summary>
        /// There is one container per test instance; the constructor points the static locator at
        /// it.
        /// </summary>
        private readonly IUnityContainer _container = new UnityContainer();

        public ModelTests()
        {
            // The provider captures this container, so the static ServiceLocator follows the
            // instance built for the running test.
            ServiceLocator.SetLocatorProvider(() => new UnityLocator(_container));
            // The factory that is current at construction is kept in the container as
            // IServiceFactory before the static is cleared.
            _container.RegisterInstance<IServiceFactory>(ServiceFactory.Current);
            ServiceFactory.Current = null;
            _container.RegisterInstance<IEventManager>(new Renravel.Infrastructure.Utility.EventManager(new EventAggregator()));
            new Renravel.Common.AssemblyInitializer(_container).Initialize();
            // Settings' constructor takes its default workspace from Environment.SystemDirectory, empty under Mono.
            _container.RegisterInstance<Renravel.Common.Configuration.ISettings>((MiriRa.Configuration.Settings)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(MiriRa.Configuration.Settings)));
            // 003's AssemblyInitializer, step by step: under Mono, GetTypes on MiriRa fails on the three WPF ValidationRule
            // classes (Data/Decimal|Integer|DateValidationRule), so the same mapping runs here over the types Mono loads.
            var model = typeof(MiriRa.AssemblyInitializer).Assembly;
            // Explicit registrations; the connection relocator is registered only under the name
            // ProcessDiagram.
            _container.RegisterType<IDiagramNodeRemover, MiriRa.Common.DiagramNodeRemover>().RegisterType<IDiagramConnectionRelocator, ProcessDiagramConnectionRelocator>("ProcessDiagram");
            // Every concrete serializer is registered under its class name, so several
            // implementations of one interface coexist as named registrations and ResolveAll
            // returns them all. Translators are registered the same way below.
            foreach (var serializer in Loadable(model).Where(t => !t.IsAbstract && Implements(typeof(IProcessNodeXmlSerializer), t)))
                _container.RegisterType(typeof(IProcessNodeXmlSerializer), serializer, serializer.Name);
            foreach (var serializer in Loadable(model).Where(t => !t.IsAbstract && Implements(typeof(IProcessNodeConnectionXmlSerializer), t)))
                _container.RegisterType(typeof(IProcessNodeConnectionXmlSerializer), serializer, serializer.Name);
            foreach (var translator in Loadable(model).Where(t => !t.IsAbstract && Implements(typeof(MiriRa.Translation.ITranslator), t)))
                _container.RegisterType(typeof(MiriRa.Translation.ITranslator), translator, translator.Name);
            // Maps the model's own interfaces to their single implementations inside the model.
            MapLoadable(model, model);
            // Registered after the mapping. In Unity, a later default registration of the same
            // interface replaces an earlier one, and MapLoadable leaves interfaces with no
            // implementation or several implementations unregistered.
            _container.RegisterType<MiriRa.Project.IProjectLocationService, MiriRa.Project.ProjectLocationService>().RegisterType<MiriRa.Data.IDataChangeProjectLocationService, MiriRa.Data.DataChangeProjectLocationService>();
            // Interfaces from the assembly that declares ISettings get their implementations from
            // the model assembly.
            MapLoadable(typeof(Renravel.Common.Configuration.ISettings).Assembly, model);
            // Diagram connection interfaces are mapped to implementations in the assembly that
            // holds DiagramConnectionBuilder.
            MapLoadable(typeof(IDiagramConnectionBuilder).Assembly, typeof(MiriRa.Common.DiagramConnectionBuilder).Assembly);
            new Renravel.Dal.AssemblyInitializer(_container).Initialize();
        }

        /// <summary>
        /// Returns every type of the assembly or, when some types fail to load, only those that did
        /// load; the exception's Types array holds null for each failed type.
        /// </summary>
        private static Type[] Loadable(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
        }

        /// <summary>
        /// A TypeLoadException from IsAssignableFrom, raised for a type whose dependencies do not
        /// resolve, makes that type count as not implementing the contract.
        /// </summary>
        private static bool Implements(Type contract, Type type)
        {
            try { return contract.IsAssignableFrom(type); }
            catch (TypeLoadException) { return false; }
        }

        /// <summary>
        /// Registers each not-yet-registered interface of one assembly against an implementation in
        /// another, but only when exactly one concrete type implements it; with two candidates
        /// nothing is registered. A type marked Singleton or AutoLoadedService, directly or by
        /// inheritance, gets a container-controlled lifetime, meaning one instance per container.
        /// Otherwise the null lifetime manager leaves Unity's default, a new instance per resolve.
        /// </summary>
        private void MapLoadable(Assembly interfaces, Assembly implementations)
        {
            var types = Loadable(implementations);
            // Interfaces already registered, such as IDiagramNodeRemover above, are skipped, so
            // the earlier explicit registrations stay in force.
            foreach (var contract in Loadable(interfaces).Where(t => t.IsInterface && !_container.IsRegistered(t)))
            {
                var found = types.Where(t => !t.IsInterface && !t.IsAbstract && Implements(contract, t)).ToList();
                if (found.Count == 1)
                    _container.RegisterType(contract, found[0], found[0].IsDefined(typeof(SingletonAttribute), true) || found[0].IsDefined(typeof(AutoLoadedServiceAttribute), true) ? new ContainerControlledLifetimeManager() : null);
            }
        }

        [Fact]
        public void ExpressionIsParsedAndTypedThroughTheGrammar()
        {
            // Amount is an Integer input and is the only variable in scope.
            var variables = new VariableDefinitionCollection(new[] { new VariableDefinition("Amount", new IntegerTypeDefinition(), VariableType.Input) });

            var sum = ExpressionParser.Current.Parse("Amount + 1", variables, GlobalContext.Current);
            var unknown = ExpressionParser.Current.Parse("Amount + Missing", variables, GlobalContext.Current);

            // Amount + 1 parses to a binary operator typed Integer with no errors. An undeclared
            // name is reported by name among the type errors rather than stopping the parse.
            Assert.IsAssignableFrom<IBinaryOperatorExpression>(sum);
            Assert.IsType<IntegerTypeDefinition>(sum.DataType);
            Assert.Empty(sum.DataTypeErrors);
            Assert.Contains("'Missing' is not defined", unknown.DataTypeErrors);
        }

        [Fact]
        public void SuccessiveSubtractionsAndDivisionsGroupFromTheLeft()
        {
            var variables = new VariableDefinitionCollection(new[] { new VariableDefinition("Start", new DateTypeDefinition(), VariableType.Input) });

            // Grouping from the left means 10 - 3 - 2 is (10 - 3) - 2, so the left operand prints
            // as 10 - 3; grouping from the right would leave only 10 there. 8 / 4 / 2 is checked
            // the same way.
            var difference = (IBinaryOperatorExpression)ExpressionParser.Current.Parse("10 - 3 - 2", variables, GlobalContext.Current);
            var quotient = (IBinaryOperatorExpression)ExpressionParser.Current.Parse("8 / 4 / 2", variables, GlobalContext.Current);
            var date = ExpressionParser.Current.Parse("Start - 1 Days - 1 Days", variables, GlobalContext.Current);

            Assert.Equal("10 - 3", Convert.ToString(difference.LeftExpression));
            Assert.Equal("8 / 4", Convert.ToString(quotient.LeftExpression));
            // The date expression goes through the IL translator with an identity name mapping,
            // and each Days subtraction becomes a SubtractDays step in source order.
            Assert.Equal("Start SubtractDays 1 SubtractDays 1", new MiriRa.Translation.ExpressionIlTranslator().TranslateExpression(date, name => name, variables, GlobalContext.Current, ProcessClassificationType.Unknown));
        }

        [Fact]
        public void ExpressionTypingOfDatesAndMembers()
        {
            var variables = new VariableDefinitionCollection(new[] { new VariableDefinition("Start", new DateTypeDefinition(), VariableType.Input), new VariableDefinition("Price", new CurrencyTypeDefinition(), VariableType.Input) });

            // Subtracting one date from another gives a Timespan, and asking a Currency value for
            // an unknown member yields type errors.
            Assert.IsType<TimespanTypeDefinition>(ExpressionParser.Current.Parse("Start - Start", variables, GlobalContext.Current).DataType);
            Assert.NotEmpty(ExpressionParser.Current.Parse("Price.Missing", variables, GlobalContext.Current).DataTypeErrors);
        }

        [Fact]
        public void RedefiningAVariableReplacesItsType()
        {
            var variables = new VariableDefinitionCollection(new[] { new VariableDefinition("Amount", new IntegerTypeDefinition(), VariableType.Input) });

            // Redefining Amount as a Local Text variable must leave the name typed as Text when it
            // is parsed.
            variables.DefineVariable("Amount", new TextTypeDefinition(), VariableType.Local, VariableClassificationType.None);

            Assert.IsType<TextTypeDefinition>(ExpressionParser.Current.Parse("Amount", variables, GlobalContext.Current).DataType);
        }

        [Fact]
        public void AnUnknownTypeNameIsNotFound()
        {
            Assert.Null(TypeDefinitionService.Current.FindByName("Missing", GlobalContext.Current));
        }

        [Fact]
        public void DataEntriesThatReferenceEachOtherAreOrdered()
        {
            var owner = new MiriRa.Entity.EntityDefinition("Partner", new LibraryDco(LibraryType.Library, GuidIdentifier.NewGuid, "Orders"));
            var partnerId = Identifier.Parse("PartnerId");
            var first = new MiriRa.Data.DataEntry(MiriRa.Data.DataEntryType.None, GuidIdentifier.NewGuid, new[] { partnerId }, owner);
            var second = new MiriRa.Data.DataEntry(MiriRa.Data.DataEntryType.None, GuidIdentifier.NewGuid, new[] { partnerId }, owner);
            // Each entry's PartnerId points at the other, so the two entries form a cycle.
            first.DataValues[partnerId].Value = second.Id;
            second.DataValues[partnerId].Value = first.Id;

            // The ordering runs on a task with a ten-second wait, so an ordering that never ends
            // fails the assertion instead of blocking the test run; both entries must still come
            // back.
            var ordering = System.Threading.Tasks.Task.Run(() => MiriRa.Data.DataEntryEntryDependencyEvaluationService.Current.RetrieveDataEntriesInInheritanceOrder(new[] { first, second }));

            Assert.True(ordering.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal(2, ordering.Result.Count);
        }

        [Fact]
        public void EventExecutionPriorityChangeRoundTripsAsNumber()
        {
            var library = new LibraryDco(LibraryType.Library, GuidIdentifier.NewGuid, "Orders");
            var changeLog = new MiriRa.Change.ChangeLog(GuidIdentifier.NewGuid, MiriRa.Change.ChangeLogType.Local, library);
            var dataEntryChange = new MiriRa.Change.DataEntryChange(GuidIdentifier.NewGuid, MiriRa.Change.ChangeType.Update, MiriRa.Data.DataEntryType.Event);
            // The new value is the Int32 5, tagged with the Integer type id.
            dataEntryChange.AddDataValueChange(new MiriRa.Change.DataValueChange(Identifier.Parse("ExecutionPriority"), MiriRa.Change.ChangeType.Update) { ToDataTypeId = new IntegerTypeDefinition().Id, ToValue = 5 });
            var entityChange = new MiriRa.Change.EntityChange(GuidIdentifier.NewGuid, MiriRa.Change.ChangeType.Update);
            entityChange.AddDataEntryChange(dataEntryChange);
            var changeSet = new MiriRa.Change.ModelChangeSet(GuidIdentifier.NewGuid);
            changeSet.AddEntityChange(entityChange);
            changeLog.AddChangeSet(changeSet);
            var serializer = new MiriRa.Change.ChangeHistoryXmlSerializer();

            var loaded = serializer.Deserialize(serializer.Serialize(changeLog), library);

            var priority = loaded.OrderedChangeSets.Single().EntityChanges.Single().DataEntryChanges.Single().DataValueChanges.Single();
            // The values are compared as objects, so the value must come back as a boxed Int32; a
            // string or a long holding 5 would not be equal.
            Assert.Equal(5, priority.ToValue);
        }

        [Fact]
        public void ChangeSetTakenFromAnotherLogIsReplacedWhenAddedAgain()
        {
            var changeLog = new MiriRa.Change.ChangeLog(GuidIdentifier.NewGuid, MiriRa.Change.ChangeLogType.Local, new LibraryDco(LibraryType.Library, GuidIdentifier.NewGuid, "Orders"));
            var changeSet = new MiriRa.Change.ModelChangeSet(GuidIdentifier.NewGuid);
            // The change set enters the log through UpdateChangeSetsFrom, here with a null last
            // argument.
            changeLog.UpdateChangeSetsFrom(new[] { changeSet }, GlobalContext.Current, null);

            // A second set with the same Id is added directly, and the log must still hold only
            // one change set.
            changeLog.AddChangeSet(new MiriRa.Change.ModelChangeSet(changeSet.Id));

            Assert.Single(changeLog.OrderedChangeSets);
        }

        /// <summary>A process Calculate(Amount) -> Total whose assign node sets Total, built with the model's own ProcessDiagramModelBuilder.</summary>
        private static ProcessDefinition CreateProcess(string resultExpression, out AssignNode assignNode)
        {
            // As ProjectDefinitionService puts a loaded project in place; the diagram's operating context is read from it.
            ProjectDefinition.Current = new ProjectDefinition(new ProjectDco(ProjectType.Library, GuidIdentifier.NewGuid, "Shop", "Sales"));
            // A Calculate process in library Orders, with Integer Amount as input and Integer
            // Total as output.
            var process = new ProcessDefinition("Calculate", GuidIdentifier.NewGuid, new LibraryDco(LibraryType.Library, GuidIdentifier.NewGuid, "Orders"), null);
            process.AddInputOutput("Amount", new IntegerTypeDefinition(), VariableType.Input);
            process.AddInputOutput("Total", new IntegerTypeDefinition(), VariableType.Output);
            // The builder works on the process's own diagram model, so the appended nodes become
            // part of the process.
            var builder = new ProcessDiagramModelBuilder { ProcessDiagramModel = process.RetrieveProcessModel() };
            // The start node has only a Right connection point, so the builder's Bottom-to-next link starts at the assign node.
            builder.AppendNode<StartNode>()
                .AppendNode<AssignNode>(false, configurationAction: node => node.AddAssignmentVariable("Total", resultExpression))
                .AppendNode<EndNode>();
            // Nodes are taken in append order: index 0 is Start, 1 is Assign, 2 is End.
            var nodes = builder.ProcessDiagramModel.Nodes.OfType<ProcessNodeBase>().ToList();
            // Connects Start to Assign by hand, completing the chain Start, Assign, End that the
            // round-trip test checks.
            new MiriRa.Common.DiagramConnectionBuilder().CreateConnection(builder.ProcessDiagramModel, nodes[0].ConnectionPoints[0], nodes[1].DefaultConnectionPoint);
            assignNode = (AssignNode)nodes[1];
            return process;
        }

        [Fact]
        public void ProcessNodeValidationReportsUnknownVariable()
        {
            CreateProcess("Amount + Discount", out var assignNode);

            // Validating the assign node reports Discount as undefined, while Amount, a process
            // input, raises no message.
            var results = new AssignNodeValidator().Validate(assignNode).ToList();

            Assert.Contains(results, result => result.Severity == ValidationSeverity.Error && result.Message.Contains("'Discount' is not defined"));
            Assert.DoesNotContain(results, result => result.Message.Contains("'Amount'"));
        }

        [Fact]
        public void RenamingAParameterFindsItsUsagesInTheProcess()
        {
            var process = CreateProcess("Amount * 2", out var assignNode);
            var amount = process.RetrieveInputOutputVariables().Single(variable => variable.MemberName == "Amount");

            // The criterion names the parameter by both name and id. Usages come back for the
            // parameter itself and for the assignment whose value expression uses it.
            var usages = new ProcessDefinitionParameterUsageFinder(new ParameterUsageSearchCriterion(process, "Amount", amount.Id)).FindUsages(process);

            Assert.Contains(usages, usage => usage is ProcessParameterUsage);
            var assignment = Assert.Single(usages.OfType<VariableAssignmentItemUsage>());
            Assert.Same(assignNode.Assignments.Single(), assignment.VariableAssignmentItem);
            Assert.IsType<ExpressionParameterUsage>(Assert.Single(assignment.ValueUsages));
        }

        [Fact]
        public void ConnectionEndIsSetWhileTheOtherEndIsOpen()
        {
            CreateProcess("Amount * 2", out var assignNode);

            // Both ends start out null, and setting only the from end must keep that end even
            // though the to end is still open.
            var connection = new ProcessNodeConnection(null, null) { FromConnectionPoint = assignNode.ConnectionPoints[0] };

            Assert.Same(assignNode.ConnectionPoints[0], connection.FromConnectionPoint);
        }

        [Fact]
        public void DecisionBranchesTakeTheirDefaultTypesInTurn()
        {
            var diagram = CreateProcess("Amount * 2", out _).RetrieveProcessModel();
            new ProcessDiagramModelBuilder { ProcessDiagramModel = diagram }.AppendNode<DecisionNode>(false).AppendNode<TestDecisionNode>(false);
            var decision = diagram.Nodes.OfType<DecisionNode>().Single();
            var testDecision = diagram.Nodes.OfType<TestDecisionNode>().Single();
            var end = diagram.Nodes.OfType<EndNode>().Single();
            // A connection dropped on the decision whose other end is still open.
            diagram.Connections.Add(new ProcessNodeConnection(null, decision.ConnectionPoints[0]));
            // Decision points 1 and 2, and every test-decision point after the first, are
            // connected to End in turn. The decision's two branches must get If and then Else, and
            // the test decision's three must get AreAllTrue, AreAllFalse and IsInconclusive, even
            // with the open connection already attached to the decision.
            foreach (var point in decision.ConnectionPoints.Skip(1).Take(2).Concat(testDecision.ConnectionPoints.Skip(1)))
                new MiriRa.Common.DiagramConnectionBuilder().CreateConnection(diagram, point, end.DefaultConnectionPoint);

            Assert.Equal(new[] { BooleanDecisionBranchType.IfBranch, BooleanDecisionBranchType.ElseBranch }, diagram.Connections.OfType<BooleanDecisionProcessNodeConnection>().Select(connection => connection.BranchType).ToArray());
            Assert.Equal(new[] { TestResultType.AreAllTrue, TestResultType.AreAllFalse, TestResultType.IsInconclusive }, diagram.Connections.OfType<TestDecisionProcessNodeConnection>().Select(connection => connection.BranchType).ToArray());
        }

        [Fact]
        public void UiActionWithAnUnsetDynamicParameterLoadsBack()
        {
            var process = CreateProcess("Amount * 2", out _);
            new ProcessDiagramModelBuilder { ProcessDiagramModel = process.RetrieveProcessModel() }.AppendNode<UiActionNode>(false,
                configurationAction: node => node.DynamicUiParametersBuilderCollection = new List<UiActionNodeElementExpression> { new UiActionNodeElementExpression { TargetElementId = GuidIdentifier.NewGuid } });
            // The serializer comes from ServiceFactory.Current, after the constructor's container
            // setup.
            var serializer = ServiceFactory.Current.Create<IProcessDiagramXmlSerializer>();

            var diagram = (IProcessDiagramModel)serializer.DeserializeModel(serializer.SerializeModel(process.RetrieveProcessModel()), process, GlobalContext.Current);

            // The dynamic parameter was created with only a target id, so after the round trip
            // there must be exactly one parameter, and its ValueExpression must be null.
            Assert.Null(Assert.Single(diagram.Nodes.OfType<UiActionNode>().Single().DynamicUiParametersBuilderCollection).ValueExpression);
        }

        [Fact]
        public void CurrencyListDataRoundTripsThroughXml()
        {
            var library = new LibraryDco(LibraryType.Library, GuidIdentifier.NewGuid, "Orders");
            var entity = new MiriRa.Entity.EntityDefinition("Price", library);
            var amounts = entity.Properties.AddSimpleProperty("Amounts", new ListTypeDefinition(new CurrencyTypeDefinition()), false);
            var entry = new MiriRa.Data.DataEntry(MiriRa.Data.DataEntryType.None, GuidIdentifier.NewGuid, new[] { amounts.Id }, entity);
            // Stored as a List of object holding decimals; the assertion compares objects, so the
            // values must come back as the decimals 1.5 and 2, in that order.
            entry.DataValues[amounts.Id].Value = new List<object> { 1.5m, 2m };
            entity.DataEntries.Add(entry);
            var serializer = new MiriRa.Entity.EntityDefinitionXmlSerializer();

            var loaded = serializer.Deserialize(serializer.Serialize(entity), library, new Dictionary<Identifier, MiriRa.Entity.IEntityDefinition>());

            Assert.Equal(new object[] { 1.5m, 2m }, (IEnumerable<object>)loaded.DataEntries.Single().DataValues[amounts.Id].Value);
        }

        [Fact]
        public void ProcessDiagramWithALoopIsSerialized()
        {
            var process = CreateProcess("Amount * 2", out var assignNode);
            var diagram = process.RetrieveProcessModel();
            // Links the assign node's third connection point back to Start's, which gives the
            // diagram a loop.
            new MiriRa.Common.DiagramConnectionBuilder().CreateConnection(diagram, assignNode.ConnectionPoints[2], ((ProcessNodeBase)diagram.RetrieveStartNode()).ConnectionPoints[0]);

            // Serialization runs on a task with a five-second limit, so a walk that circles the
            // loop forever fails the test instead of hanging it. The result must still list three
            // elements under Nodes, one per node.
            var save = System.Threading.Tasks.Task.Run(() => ServiceFactory.Current.Create<IProcessDiagramXmlSerializer>().SerializeModel(diagram));

            Assert.True(save.Wait(5000));
            Assert.Equal(3, save.Result.Descendants("Nodes").Single().Elements().Count());
        }

        [Fact]
        public void ConnectionChangeInAProcessWithALoopEnds()
        {
            var process = CreateProcess("Amount * 2", out var assignNode);
            var diagram = process.RetrieveProcessModel();
            var start = (ProcessNodeBase)diagram.RetrieveStartNode();
            new MiriRa.Common.DiagramConnectionBuilder().CreateConnection(diagram, assignNode.ConnectionPoints[2], start.ConnectionPoints[0]);
            var loop = (ProcessNodeConnection)diagram.Connections.Last();
            var raised = 0;
            // Counts IsOrphan notifications and throws after a hundred, which turns an endless
            // update cycle into a test failure.
            assignNode.PropertyChanged += (sender, e) => { if (e.PropertyName == nameof(IProcessNode.IsOrphan) && ++raised > 100) throw new InvalidOperationException("IsOrphan raised without end"); };

            // Moving the loop's from end to another point of the same node triggers the change
            // under test.
            loop.FromConnectionPoint = assignNode.ConnectionPoints[1];

            Assert.False(assignNode.IsOrphan);
        }

        [Fact]
        public void TextWithQuotesBecomesOneStringLiteral()
        {
            var process = CreateProcess("Amount * 2", out var assignNode);
            // The helper takes the diagram's variable context from the translation context; the
            // last argument is null here.
            var helper = new ProcessNodeTranslationHelper<AssignNode>(assignNode, new MiriRa.Translation.TranslationContext(GlobalContext.Current) { VariableContext = process.RetrieveProcessModel().DiagramContext }, null);

            var literal = helper.CreateStringLiteralExpression("Say \"hi\" now");

            Assert.IsAssignableFrom<ILiteralExpression>(literal);
            // Each inner quote comes out escaped with a backslash, and the whole text sits inside
            // one pair of quotes rather than being split into several literals.
            Assert.Equal("\"Say \\\"hi\\\" now\"", literal.ToString());
        }

        [Fact]
        public void ViewTextPropertyWithQuotesIsOneStringLiteral()
        {
            var il = new System.IO.StringWriter();

            // The view IL writer must escape a Text-typed property the same way.
            new MiriRa.View.ViewElementPackILTextWriter(il, GlobalContext.Current).WritePropertyValue("Caption", "Say \"hi\" now", new TextTypeDefinition());

            Assert.Equal("Caption = \"Say \\\"hi\\\" now\"", il.ToString().Trim());
        }

        [Fact]
        public void NewEvaluationTextIsSeenByItsListeners()
        {
            var process = CreateProcess("Amount * 2", out _);
            // The initializer sets FormattedExpression, and EvaluationExpression already reflects
            // it.
            var node = new EvaluationNode(process.RetrieveProcessModel().DiagramContext) { FormattedExpression = "Amount + 1" };
            Assert.Equal("Amount + 1", Convert.ToString(node.EvaluationExpression));
            var seen = new List<string>();
            node.PropertyChanged += (sender, e) => { if (e.PropertyName == "EvaluationExpression") seen.Add(Convert.ToString(node.EvaluationExpression)); };

            // Changing the text must raise exactly one EvaluationExpression change, with the new
            // expression already in place when it is seen, and must keep the text as given.
            node.FormattedExpression = "Amount * 3";

            Assert.Equal(new[] { "Amount * 3" }, seen);
            Assert.Equal("Amount * 3", node.FormattedExpression);
        }

        [Fact]
        public void DebuggingHostIsReadFromTheBuildConfiguration()
        {
            var build = System.Xml.Linq.XElement.Parse("<Build><Diagnostics><Debugging Host=\"buildserver\" /></Diagnostics></Build>");
            // DiagnosticsSettings is looked up by name in the settings assembly and built through
            // reflection, with a function returning the Build element and an action that does
            // nothing.
            var settings = Activator.CreateInstance(typeof(MiriRa.Configuration.Settings).Assembly.GetType("MiriRa.Configuration.DiagnosticsSettings"), new object[] { (Func<System.Xml.Linq.XElement>)(() => build), (Action)(() => { }) });

            // The Host attribute of Build/Diagnostics/Debugging is read through the DebuggingHost
            // property.
            Assert.Equal("buildserver", settings.GetType().GetProperty("DebuggingHost").GetValue(settings));
        }

        [Fact]
        public void ProcessDiagramWithNewCustomIlNodeIsSerialized()
        {
            var process = CreateProcess("Amount * 2", out _);
            // A CustomIlNode is appended with no IL set, and it must still serialize exactly one
            // IL element, with empty text.
            new ProcessDiagramModelBuilder { ProcessDiagramModel = process.RetrieveProcessModel() }.AppendNode<CustomIlNode>(false);

            var xml = ServiceFactory.Current.Create<IProcessDiagramXmlSerializer>().SerializeModel(process.RetrieveProcessModel());

            Assert.Equal(string.Empty, xml.Descendants("IL").Single().Value);
        }

        [Fact]
        public void ProcessDiagramRoundTripsThroughXml()
        {
            var process = CreateProcess("Amount * 2", out _);
            var serializer = ServiceFactory.Current.Create<IProcessDiagramXmlSerializer>();

            // The model is serialized and then deserialized against the same process with the
            // serializer from ServiceFactory.
            var xml = serializer.SerializeModel(process.RetrieveProcessModel());
            var diagram = (IProcessDiagramModel)serializer.DeserializeModel(xml, process, GlobalContext.Current);

            var nodes = diagram.Nodes.OfType<IProcessNode>().ToList();
            // Node types keep their order, the assignment keeps its text, and the links Start to
            // Assign and Assign to End each come back as the node's only outbound connection.
            Assert.Equal(new[] { typeof(StartNode), typeof(AssignNode), typeof(EndNode) }, nodes.Select(node => node.GetType()));
            Assert.Equal("Amount * 2", Convert.ToString(((AssignNode)nodes[1]).Assignments.Single().Value));
            Assert.Equal(nodes[1], Assert.Single(nodes[0].OutboundConnectedNodes));
            Assert.Equal(nodes[2], Assert.Single(nodes[1].OutboundConnectedNodes));
        }
    }
}
