/*
 * Holds two studio checks that need no running shell. The first points the registration service at
 * a local HTTP listener that answers every request with 403. It checks that verification,
 * activation and the stored status all leave the studio without a licence. The second reads
 * Renravel.exe's metadata and applies the view-registration naming rule to every view-model
 * interface. It lists each navigated or class-backed view model whose constructor view parameter
 * would have no registration. TypeNames turns signatures into type-name strings, and Extends
 * follows interface inheritance for both the view-model filter and the registration check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;
using System.Threading.Tasks;
using CommonServiceLocator;
using Microsoft.Win32;
using MiriRa.Configuration;
using MiriRa.Registration;
using Renravel.Common.Configuration;
using Renravel.Common.ServiceLocation;
using Unity;
using Xunit;

namespace Studio.Tests
{
    public class StudioTests
    {
        [Fact]
        public void RegistrationRefusedByLicenceServerLeavesStudioUnverified()
        {
            // Stand-in for the licence server on this machine: refuses every request.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 lets the operating system choose a free port; the probe is stopped at once
            // and its port reused in the HttpListener prefix.
            probe.Start();
            var address = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            var licenseServer = new HttpListener();
            licenseServer.Prefixes.Add(address);
            licenseServer.Start();
            // GetContext throws once the listener is stopped in the finally block, and the empty
            // catch then ends the background task.
            Task.Run(() =>
            {
                try
                {
                    while (true)
                    {
                        var context = licenseServer.GetContext();
                        context.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                }
            });

            try
            {
                // Settings' constructor takes its default workspace from Environment.SystemDirectory, empty under Mono.
                var settings = (Settings)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(Settings));
                // Only the licence server address is set; every other setting keeps the default of
                // an uninitialized object.
                typeof(Settings).GetProperty(nameof(Settings.LicenseServerBaseAddress)).SetValue(settings, address);
                var container = new UnityContainer();
                container.RegisterInstance<ISettings>(settings);
                // The mapping 003's AssemblyInitializer makes by auto-mapping (which Mono can't run over MiriRa's WPF types).
                container.RegisterType<IRegistrationVerificationService, RegistrationVerificationService>();
                // The locator answers from this container, and clearing ServiceFactory.Current
                // drops what an earlier test had cached there.
                ServiceLocator.SetLocatorProvider(() => new Prism.Unity.UnityServiceLocatorAdapter(container));
                ServiceFactory.Current = null;

                // No token from an earlier run: the studio then starts unlicensed.
                using (var registrationKey = Registry.CurrentUser.OpenSubKey(@"Software\Renravel\Registration", true))
                {
                    // The null-conditional covers a missing key, and passing false keeps
                    // DeleteValue from throwing when the value is absent.
                    registrationKey?.DeleteValue("Registration Token", false);
                }

                var result = RegistrationVerificationService.Current.VerifyRegistration();
                Assert.Equal(RegistrationStatus.Unverified, result.Status);
                // App's test: neither Blocked nor InformationConfirmed -> the registration view.
                Assert.NotEqual(RegistrationStatus.Blocked, result.Status);
                // The status is combined as flags, so masking with InformationConfirmed tests that
                // one flag whatever others are set.
                Assert.NotEqual(RegistrationStatus.InformationConfirmed, result.Status & RegistrationStatus.InformationConfirmed);

                // The listener's 403 comes back as an unsuccessful response rather than as an
                // exception.
                var activation = RegistrationVerificationService.Current.ActivateRenravel("Company", "First", "Last", "activation-id", "first.last@example.com");
                Assert.False(activation.IsSuccessStatusCode);
                Assert.Equal(HttpStatusCode.Forbidden, activation.StatusCode);
                // Nothing was stored: the shell still finds the studio unlicensed.
                Assert.Equal(RegistrationStatus.Unlicensed, RegistrationVerificationService.Current.CheckIsVerifyRegistration().Status);
            }
            finally
            {
                licenseServer.Stop();
            }
        }

        [Fact]
        public void ConventionRegistrationFindsViewForEveryViewModel()
        {
            // Bootstrapper.RegisterAllViews hands each interface of Renravel extending IViewModel (but IShellViewModel) to
            // 026 ContainerExtensions.RegisterView (public, but Mono can't load these types, so its string rule is applied
            // to Renravel.exe's metadata): IXViewModel -> class XViewModel, IXView -> XView in the interface's namespace.
            using (var stream = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Renravel.exe")))
            using (var pe = new PEReader(stream))
            {
                // topLevel maps namespace-plus-name of every type without a declaring type, the
                // same form the naming rule builds.
                var metadata = pe.GetMetadataReader();
                var topLevel = new Dictionary<string, TypeDefinition>();
                foreach (var handle in metadata.TypeDefinitions)
                {
                    var type = metadata.GetTypeDefinition(handle);
                    if (type.GetDeclaringType().IsNil)
                        topLevel[metadata.GetString(type.Namespace) + "." + metadata.GetString(type.Name)] = type;
                }

                // The views the rule registers: IXView -> XView where both exist (IShellView -> Shell explicitly).
                var viewModelClasses = new Dictionary<string, string>();
                // IShellView counts as registered from the start, because the loop skips
                // IShellViewModel.
                var registeredViews = new HashSet<string> { "Renravel.UI.View.Shell.IShellView" };
                foreach (var entry in topLevel)
                {
                    var type = entry.Value;
                    // Skips types that are not interfaces, do not end in ViewModel, are
                    // IShellViewModel, or do not reach IViewModel directly or through other
                    // interfaces.
                    if ((type.Attributes & System.Reflection.TypeAttributes.Interface) == 0 || !entry.Key.EndsWith("ViewModel") || entry.Key == "Renravel.UI.View.Shell.IShellViewModel"
                        || !Extends(metadata, topLevel, type, "Renravel.Infrastructure.Composition.IViewModel"))
                        continue;
                    var viewModelClassName = metadata.GetString(type.Name).Remove(0, 1);
                    var viewClassName = viewModelClassName.EndsWith("ViewModel") ? viewModelClassName.Remove(viewModelClassName.Length - 5) : viewModelClassName;
                    var nameSpaceName = metadata.GetString(type.Namespace);
                    viewModelClasses[entry.Key] = nameSpaceName + "." + viewModelClassName;
                    // The rule registers the view only when both the view class and its interface
                    // exist in that namespace.
                    if (topLevel.ContainsKey(nameSpaceName + "." + viewClassName) && topLevel.ContainsKey(nameSpaceName + ".I" + viewClassName))
                        registeredViews.Add(nameSpaceName + ".I" + viewClassName);
                }

                // Then Bootstrapper's AutoMapUnregisteredTypes maps each interface of Renravel with exactly one class.
                bool IsRegistered(string view) => registeredViews.Contains(view) || topLevel.Count(t => (t.Value.Attributes & (System.Reflection.TypeAttributes.Interface | System.Reflection.TypeAttributes.Abstract)) == 0
                    && Extends(metadata, topLevel, t.Value, view)) == 1;

                // The view models the studio navigates to (NavigationService's NavigateTo<..., TViewModel>).
                var navigated = new HashSet<string>();
                // MethodSpec rows start at 1, and each is one generic method instantiation. Only
                // NavigateTo calls through a member reference add their type arguments; a
                // NavigateTo defined in this assembly would not.
                for (var row = 1; row <= metadata.GetTableRowCount(TableIndex.MethodSpec); row++)
                {
                    var specification = metadata.GetMethodSpecification(MetadataTokens.MethodSpecificationHandle(row));
                    if (specification.Method.Kind == HandleKind.MemberReference && metadata.GetString(metadata.GetMemberReference((MemberReferenceHandle)specification.Method).Name) == "NavigateTo")
                        navigated.UnionWith(specification.DecodeSignature(new TypeNames(metadata), null));
                }

                // Each view model takes its view by constructor (an I*View parameter): that view must be registered.
                var missing = new List<string>();
                foreach (var viewModel in viewModelClasses)
                {
                    // A view-model interface without its class counts as missing only when
                    // something navigates to it.
                    if (!topLevel.TryGetValue(viewModel.Value, out var viewModelClass))
                    {
                        // Without its class the rule registers nothing: a gap where the studio navigates to it.
                        if (navigated.Contains(viewModel.Key))
                            missing.Add(viewModel.Key + " (no class)");
                        continue;
                    }

                    // Over all constructors, the view parameters are the types whose name ends in
                    // View and whose simple name starts with I. Duplicates across overloads are
                    // removed.
                    var views = viewModelClass.GetMethods().Select(metadata.GetMethodDefinition).Where(m => metadata.GetString(m.Name) == ".ctor")
                        .SelectMany(m => m.DecodeSignature(new TypeNames(metadata), null).ParameterTypes)
                        .Where(t => t.EndsWith("View") && t.Substring(t.LastIndexOf('.') + 1).StartsWith("I")).Distinct().ToList();
                    // IsRegistered accepts a view the rule registered, or one with exactly one
                    // non-abstract, non-interface type implementing it. No view parameter at all
                    // also counts as missing.
                    if (views.Count == 0 || views.Any(v => !IsRegistered(v)))
                        missing.Add(viewModel.Key + " (" + (views.Count == 0 ? "no view parameter" : string.Join("/", views)) + ")");
                }

                // Without at least one view model, the next assertion would pass with nothing
                // checked.
                Assert.True(viewModelClasses.Count > 0);
                Assert.True(missing.Count == 0, missing.Count + " of " + viewModelClasses.Count + " view models without a registered view: " + string.Join(", ", missing));
            }
        }

        /// <summary>
        /// Decodes signatures into namespace-qualified names for defined and referenced types.
        /// Generic instantiations collapse to their generic type, type specifications to "spec" and
        /// every multi-dimensional array to a fixed [,], which is enough for the prefix and suffix
        /// tests on names.
        /// </summary>
        private class TypeNames : ISignatureTypeProvider<string, object>
        {
            private readonly MetadataReader _metadata;

            public TypeNames(MetadataReader metadata) { _metadata = metadata; }

            /// <summary>
            /// Each TypeNames is built over the same reader it decodes with, so reader and
            /// _metadata read one assembly.
            /// </summary>
            public string GetTypeFromDefinition(MetadataReader reader, TypeDefinitionHandle handle, byte rawTypeKind) => _metadata.GetString(reader.GetTypeDefinition(handle).Namespace) + "." + _metadata.GetString(reader.GetTypeDefinition(handle).Name);

            public string GetTypeFromReference(MetadataReader reader, TypeReferenceHandle handle, byte rawTypeKind) => _metadata.GetString(reader.GetTypeReference(handle).Namespace) + "." + _metadata.GetString(reader.GetTypeReference(handle).Name);

            public string GetTypeFromSpecification(MetadataReader reader, object genericContext, TypeSpecificationHandle handle, byte rawTypeKind) => "spec";

            public string GetGenericInstantiation(string genericType, System.Collections.Immutable.ImmutableArray<string> typeArguments) => genericType;

            public string GetPrimitiveType(PrimitiveTypeCode typeCode) => typeCode.ToString();

            public string GetSZArrayType(string elementType) => elementType + "[]";

            public string GetArrayType(string elementType, ArrayShape shape) => elementType + "[,]";

            public string GetByReferenceType(string elementType) => elementType + "&";

            public string GetPointerType(string elementType) => elementType + "*";

            public string GetPinnedType(string elementType) => elementType;

            public string GetModifiedType(string modifier, string unmodifiedType, bool isRequired) => unmodifiedType;

            public string GetFunctionPointerType(MethodSignature<string> signature) => "fnptr";

            public string GetGenericMethodParameter(object genericContext, int index) => "!!" + index;

            public string GetGenericTypeParameter(object genericContext, int index) => "!" + index;
        }

        /// <summary>
        /// Returns true when type lists baseName among its interface implementations, or lists an
        /// interface defined in this assembly that does so, followed recursively through topLevel.
        /// Interfaces referenced from other assemblies are only compared by name, never followed.
        /// </summary>
        private static bool Extends(MetadataReader metadata, Dictionary<string, TypeDefinition> topLevel, TypeDefinition type, string baseName)
        {
            foreach (var implementationHandle in type.GetInterfaceImplementations())
            {
                var handle = metadata.GetInterfaceImplementation(implementationHandle).Interface;
                string name = null;
                // Handles of any other kind, such as type specifications for generic interfaces,
                // leave name null and match nothing.
                if (handle.Kind == HandleKind.TypeReference)
                {
                    var reference = metadata.GetTypeReference((TypeReferenceHandle)handle);
                    name = metadata.GetString(reference.Namespace) + "." + metadata.GetString(reference.Name);
                }
                else if (handle.Kind == HandleKind.TypeDefinition)
                {
                    var definition = metadata.GetTypeDefinition((TypeDefinitionHandle)handle);
                    name = metadata.GetString(definition.Namespace) + "." + metadata.GetString(definition.Name);
                }

                if (name == baseName || (name != null && topLevel.TryGetValue(name, out var inner) && Extends(metadata, topLevel, inner, baseName)))
                    return true;
            }

            return false;
        }
    }
}
