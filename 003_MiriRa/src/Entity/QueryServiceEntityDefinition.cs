/*
 * Defines an entity definition kind that passes each of its four constructors straight to
 * EntityDefinition and whose only change in behaviour is an empty UpdateInMemoryModel.
 */
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.TypeDefinition;

namespace MiriRa.Entity
{
    public class QueryServiceEntityDefinition : EntityDefinition
    {
        public QueryServiceEntityDefinition(string name, LibraryDco libraryDco)
            : base(name, libraryDco)
        {
        }

        public QueryServiceEntityDefinition(Identifier identifier, LibraryDco libraryDco)
            : base(identifier, libraryDco)
        {
        }

        public QueryServiceEntityDefinition(string name, Identifier identifier, LibraryDco libraryDco)
            : base(name, identifier, libraryDco)
        {
        }

        public QueryServiceEntityDefinition(string name, Identifier identifier, LibraryDco libraryDco, NamespaceInfo entityNamespace)
            : base(name, identifier, libraryDco, entityNamespace)
        {
        }

        /// <summary>
        /// Because the override is empty, a call through this hook leaves this instance's in-memory
        /// model unchanged.
        /// </summary>
        protected override void UpdateInMemoryModel(IModelDefinition sourceModelDefinition, IOperatingContext operatingContext)
        {
        }
    }
}
