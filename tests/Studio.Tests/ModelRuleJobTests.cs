/*
 * Tests three model services, each inside its own HeadlessStudio, which is created first because
 * its constructor builds the container and resets the studio's statics, and whose Dispose deletes
 * its temporary root. Collaborators are interface proxies made by Fake, whose Returns interceptor
 * answers named members with fixed values. The publishing test instead wraps the real Sales
 * library and overrides one getter, so every other call reaches the real definition.
 */
using System;
using System.IO;
using System.Linq;
using Castle.DynamicProxy;
using MiriRa.BoundedContext;
using MiriRa.Process;
using MiriRa.Project;
using MiriRa.Refactoring;
using MiriRa.View;
using MiriRa.WebService;
using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using Unity;
using Xunit;

namespace Studio.Tests
{
    /// <summary>Model services the studio's jobs rest on: library publishing, service address usages, the transient view type.</summary>
    public class ModelRuleJobTests
    {
        /// <summary>
        /// One generator serves every proxy in the class; Castle caches the proxy types it
        /// generates per generator, so sharing it avoids building them again.
        /// </summary>
        private static readonly ProxyGenerator Proxies = new ProxyGenerator();

        [Fact]
        public void LibraryWithoutLocalizationLibrariesIsPublished()
        {
            using (var studio = new HeadlessStudio())
            {
                var repository = new LocationSettings(LocationType.LocalFileSystem, "Repository") { LocalProjectPath = Path.Combine(studio.Root, "repository") };
                // Points publishing at a folder under the studio's temporary root, so the studio's
                // Dispose removes the published library too.
                typeof(MiriRa.Configuration.Settings).GetProperty("LibraryRepositoryLocation").SetValue(MiriRa.Configuration.Settings.Current, repository);
                var project = studio.OpenProject();
                // OpenProject attaches exactly one library, Sales, so Single throws if loading
                // yields any other count.
                var sales = project.Libraries.Single();
                // The library as a definition that holds no localization libraries.
                var library = (ILibraryDefinition)Proxies.CreateInterfaceProxyWithTarget(typeof(ILibraryDefinition), sales, new Returns(("get_LocalizationLibraries", null)));

                LibraryRepositoryService.Current.PublishLibrary(project, library);

                Assert.Contains(LibraryRepositoryService.Current.RetrieveAvailableLibraries(), available => available.Id == sales.Id);
            }
        }

        [Fact]
        public void RunWebServiceNodeIsAReferenceToTheAddressItCalls()
        {
            using (new HeadlessStudio())
            {
                // GuidIdentifier.NewGuid is read once for each Fake call, so address and reference
                // get different ids, and every get_Id on one proxy returns the same id.
                var address = Fake<IServiceAddress>(("get_Id", GuidIdentifier.NewGuid));
                var reference = Fake<IServiceReferenceDefinition>(("get_Id", GuidIdentifier.NewGuid));
                var service = Fake<IWebServiceProcessDefinition>(("get_ServiceReference", reference), ("get_ServiceAddressProcessReference", Fake<IServiceAddressProcessReference>(("get_ServiceAddress", address))));
                var node = new RunWebServiceNode(Fake<IProcessDiagramContext>()) { ServiceProcessDefinition = service };
                // The criterion searches for usages of exactly this address under this reference,
                // the pair the node reaches through its service process.
                var visitor = new ServiceAddressUsageProcessNodeVisitor(new ServiceAddressUsageSearchCriterion(address, reference));

                node.Accept(visitor);

                Assert.Equal(UsageType.Reference, visitor.FoundUsages.Single().UsageType);
            }
        }

        [Fact]
        public void TransientViewTypeOfAViewIdHasThatView()
        {
            using (var studio = new HeadlessStudio())
            {
                var view = Fake<IViewDefinition>();
                // RegisterInstance after the studio's constructor replaces the container's
                // service; Returns matches by name only, so FindById returns view whatever id it
                // is given.
                studio.Container.RegisterInstance<IViewDefinitionService>(Fake<IViewDefinitionService>(("FindById", view)));

                var type = new TransientViewTypeDefinitionAdapter(GuidIdentifier.NewGuid, Fake<IOperatingContext>());

                Assert.Same(view, type.ModelDefinition);
            }
        }

        /// <summary>
        /// A proxy without a target: named members get their values, value-type members their
        /// default, and other members null.
        /// </summary>
        private static T Fake<T>(params (string, object)[] values) => (T)Proxies.CreateInterfaceProxyWithoutTarget(typeof(T), new Returns(values));

        /// <summary>Answers the named members with the given values; the rest go to the target, or give their type's default.</summary>
        private class Returns : IInterceptor
        {
            /// <summary>
            /// Pairs are matched by method name, so a property is named by its getter, as in
            /// get_Id, and overloads sharing a name share one value.
            /// </summary>
            private readonly (string Name, object Value)[] _values;

            public Returns(params (string, object)[] values) { _values = values; }

            public void Intercept(IInvocation invocation)
            {
                // When a name appears more than once, the first pair wins.
                var found = _values.Where(value => value.Name == invocation.Method.Name).ToList();
                // A pair matches even when its value is null, so get_LocalizationLibraries in the
                // publishing test returns null instead of reaching the wrapped library.
                if (found.Any())
                    invocation.ReturnValue = found[0].Value;
                else if (invocation.InvocationTarget != null)
                    invocation.Proceed();
                else if (invocation.Method.ReturnType.IsValueType && invocation.Method.ReturnType != typeof(void))
                    invocation.ReturnValue = Activator.CreateInstance(invocation.Method.ReturnType);
            }
        }
    }
}
