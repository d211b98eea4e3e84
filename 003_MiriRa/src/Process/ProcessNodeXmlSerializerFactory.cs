/*
 * Resolves a named IProcessNodeXmlSerializer from the Unity container for a node name, injecting
 * the caller's diagram context into it; nothing is cached.
 */
using Renravel.Common;
using Unity;
using Unity.Resolution;

namespace MiriRa.Process
{
    public class ProcessNodeXmlSerializerFactory : IProcessNodeXmlSerializerFactory
    {
        private readonly IUnityContainer _unityContainer;

        public ProcessNodeXmlSerializerFactory(IUnityContainer unityContainer)
        {
            _unityContainer = unityContainer;
        }

        public IProcessNodeXmlSerializer CreateSerializer(string nodeName, IProcessDiagramContext processDiagramContext)
        {
            try
            {
                // A node name Foo resolves the registration FooXmlSerializer, and the override
                // supplies processDiagramContext wherever construction asks for
                // IProcessDiagramContext.
                string lookupName = nodeName + "XmlSerializer";
                return _unityContainer.Resolve<IProcessNodeXmlSerializer>(lookupName,
                    new DependencyOverride(typeof(IProcessDiagramContext), processDiagramContext));
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating a serializer for the node [{0}]", nodeName);
                throw;
            }
        }
    }
}
