using System;
using System.Collections.Concurrent;
using System.Xml.Serialization;

namespace VelroLor.Core.Utility
{
    /// <summary>
    /// Hands out one <see cref="XmlSerializer"/> per type, built on first use.
    /// </summary>
    public static class XmlSerializerFactory
    {
        private static readonly ConcurrentDictionary<Type, XmlSerializer> serializers = new ConcurrentDictionary<Type, XmlSerializer>();

        public static XmlSerializer GetSerializer(Type type)
        {
            return serializers.GetOrAdd(type, serializerType => new XmlSerializer(serializerType));
        }
    }
}
