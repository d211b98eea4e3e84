/*
 * Builds, once at construction, a map from model type to a creator for the matching data access
 * object; Create looks up and runs that creator. The candidate types come from
 * GetInterfacesExtending on the assembly that declares IModelDefinitionDao. Only those carrying a
 * ModelTypeAssociationAttribute, inherited attributes included, are registered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.ServiceLocation;
using Renravel.Dal.Interface;

namespace Renravel.Dal
{
    [Singleton]
    public class ModelDefinitionDaoFactory : IModelDefinitionDaoFactory
    {
        private readonly Dictionary<ModelType, Func<IModelDefinitionDao>> _daoByModelTypeDictionary;

        public ModelDefinitionDaoFactory()
        {
            IEnumerable<Type> types = typeof(IModelDefinitionDao).Assembly.GetInterfacesExtending<IModelDefinitionDao>();

            _daoByModelTypeDictionary = new Dictionary<ModelType, Func<IModelDefinitionDao>>();

            foreach (var type in types)
            {
                var attribute = type.GetCustomAttributes(typeof(ModelTypeAssociationAttribute), true).FirstOrDefault() as ModelTypeAssociationAttribute;

                if (attribute != null)
                {
                    // Indexer assignment means a later type with the same model type replaces an
                    // earlier one. The lambda captures this iteration's type and resolves it
                    // through the service factory on each call.
                    _daoByModelTypeDictionary[attribute.ModelType] = () => (IModelDefinitionDao)ServiceFactory.Current.Create(type);
                }
            }
        }

        public IModelDefinitionDao Create(ModelType modelType)
        {
            try
            {
                Func<IModelDefinitionDao> func;
                if (!_daoByModelTypeDictionary.TryGetValue(modelType, out func))
                {
                    // A model type with no registered type is reported as out of range, then
                    // logged and rethrown by the catch below.
                    throw new ArgumentOutOfRangeException(nameof(modelType), $"No data access object associated with model type [{modelType}].");
                }

                return func();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception,
                                             "creating model data access object for [{0}]",
                                             modelType);
                throw;
            }
        }
    }
}
