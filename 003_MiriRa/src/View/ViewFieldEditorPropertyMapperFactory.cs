/*
 * Builds property mappers for view field editors by naming convention: the constructor scans this
 * assembly once for types whose names end with the mapper interface's name minus its first letter.
 * Create appends that suffix to an editor type name, looks the result up and instantiates it. The
 * shared instance comes from the service locator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.ServiceLocation;

namespace MiriRa.View
{
    [Singleton]
    public class ViewFieldEditorPropertyMapperFactory : IViewFieldEditorPropertyMapperFactory
    {
        public static IViewFieldEditorPropertyMapperFactory Current
        {
            get
            {
                return ServiceFactory.Current.GetSingleton<IViewFieldEditorPropertyMapperFactory>();
            }
        }

        private readonly string mapperTypeNameSuffix;
        private readonly Dictionary<string, Type> availableMapperTypes;

        public ViewFieldEditorPropertyMapperFactory()
        {
            // Drops the leading character, so "IViewFieldEditorPropertyMapper" becomes
            // "ViewFieldEditorPropertyMapper".
            mapperTypeNameSuffix = typeof(IViewFieldEditorPropertyMapper).Name.Substring(1);
            // Keyed by simple type name, so two matching types with the same name in different
            // namespaces make ToDictionary throw.
            availableMapperTypes = typeof(ViewFieldEditorPropertyMapperFactory).Assembly.GetTypes()
                .Where(o => o.Name.EndsWith(mapperTypeNameSuffix))
                .ToDictionary(entry => entry.Name);
        }

        public IViewFieldEditorPropertyMapper Create(string editorTypeName)
        {
            try
            {
                Type type;
                // Editor name "Text" looks up "TextViewFieldEditorPropertyMapper", which needs a
                // public parameterless constructor.
                if (availableMapperTypes.TryGetValue(editorTypeName + mapperTypeNameSuffix, out type))
                {
                    return (IViewFieldEditorPropertyMapper)Activator.CreateInstance(type);
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "creating a field editor [{0}]", editorTypeName);
                // Rethrowing after logging keeps the original stack trace.
                throw;
            }

            // An unknown editor name yields null rather than an exception.
            return null;
        }
    }
}
