/*
 * Finds the XML serializer for a connection type by asking Unity for the registration named after
 * that type. A failed resolution is logged and rethrown.
 */
using Renravel.Common;
using System;
using Unity;

namespace MiriRa.Process
{
    public class ProcessNodeConnectionXmlSerializerFactory : IProcessNodeConnectionXmlSerializerFactory
    {
        private readonly IUnityContainer unityContainer;

        public ProcessNodeConnectionXmlSerializerFactory(IUnityContainer unityContainer)
        {
            this.unityContainer = unityContainer;
        }

        public IProcessNodeConnectionXmlSerializer CreateSerializer(string connectionTypeName)
        {
            try
            {
                // For example, the type name "Sequence" resolves the registration
                // "SequenceXmlSerializer".
                var serializerIdentifier = connectionTypeName + "XmlSerializer";
                return unityContainer.Resolve<IProcessNodeConnectionXmlSerializer>(serializerIdentifier);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, @"creating connection serializer for connection type " + connectionTypeName);
                throw;
            }
        }
    }
}
