/*
 * Sets up this assembly's dependency injection registrations in a Unity container. The container
 * comes in through the constructor, and Initialize does the registering in one fixed sequence:
 * explicit diagram services, reflection-discovered serializers and translators, an auto-mapping
 * pass, project location services, then auto-mapping over the assemblies holding the settings and
 * diagram connection builder types. If any step throws, the exception is logged together with the
 * full name of this assembly and rethrown, so the caller still sees the failure.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.Extension;
using MiriRa.Common;
using MiriRa.Configuration;
using MiriRa.Data;
using MiriRa.Process;
using MiriRa.Project;
using MiriRa.Translation;
using Mindscape.WpfDiagramming.Foundation;
using Unity;

namespace MiriRa
   {
   public class AssemblyInitializer : IAssemblyInitializer
      {
      private readonly IUnityContainer _unityContainer;

      [MethodImpl(MethodImplOptions.NoInlining)]
      public AssemblyInitializer(IUnityContainer unityContainer)
         {
         _unityContainer = unityContainer;
         }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public void Initialize()
         {
         try
            {
            // The relocator is a named registration, so it is only resolved when the
            // "ProcessDiagram" name is asked for. A plain unnamed resolve of
            // IDiagramConnectionRelocator does not return it.
            _unityContainer.RegisterType<IDiagramNodeRemover, DiagramNodeRemover>()
                           .RegisterType<IDiagramConnectionRelocator, ProcessDiagramConnectionRelocator>("ProcessDiagram");

            RegisterXmlSerializers(_unityContainer);

            _unityContainer.AutoMapUnregisteredTypes();

            _unityContainer.RegisterType<IProjectLocationService, ProjectLocationService>()
                           .RegisterType<IDataChangeProjectLocationService, DataChangeProjectLocationService>();

            _unityContainer.AutoMapUnregisteredTypes(typeof(ISettings).Assembly, typeof(Settings).Assembly);
            _unityContainer.AutoMapUnregisteredTypes(typeof(IDiagramConnectionBuilder).Assembly, typeof(DiagramConnectionBuilder).Assembly);
            }
         catch (Exception exception)
            {
            // The assembly's full name goes into the log context so the failing initializer can be
            // identified. The bare throw that follows keeps the original stack trace.
            ExceptionLogger.LogException(exception, $"initializing assembly {Assembly.GetExecutingAssembly().FullName}");
            throw;
            }
         }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void RegisterXmlSerializers(IUnityContainer unityContainer)
         {
         // Each implementation is registered under its own type name. Several implementations of
         // the same interface can then exist side by side as named registrations. A single unnamed
         // registration would let each one replace the previous.
         foreach (var typeLibrarySerializerType in Assembly.GetExecutingAssembly().GetImplementationsOfInterface<IProcessNodeXmlSerializer>())
            {
            unityContainer.RegisterType(typeof(IProcessNodeXmlSerializer), typeLibrarySerializerType, typeLibrarySerializerType.Name);
            }

         foreach (var typeLibrarySerializerType in Assembly.GetExecutingAssembly().GetImplementationsOfInterface<IProcessNodeConnectionXmlSerializer>())
            {
            unityContainer.RegisterType(typeof(IProcessNodeConnectionXmlSerializer), typeLibrarySerializerType, typeLibrarySerializerType.Name);
            }

         // Translators are discovered and named the same way, even though the method name only
         // mentions XML serializers.
         foreach (var typeLibrarySerializerType in Assembly.GetExecutingAssembly().GetImplementationsOfInterface<ITranslator>())
            {
            unityContainer.RegisterType(typeof(ITranslator), typeLibrarySerializerType, typeLibrarySerializerType.Name);
            }
         }
      }
   }
