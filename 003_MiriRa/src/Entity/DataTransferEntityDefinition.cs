/*
 * Defines the data-transfer kind of entity definition. Its four constructors pass their arguments
 * unchanged to EntityDefinition, so naming, identity, library and namespace handling all come from
 * the base.
 */
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.TypeDefinition;

namespace MiriRa.Entity
{
    public class DataTransferEntityDefinition : EntityDefinition
    {
        public DataTransferEntityDefinition(string name, LibraryDco libraryDco)
            : base(name, libraryDco)
        {
        }

        public DataTransferEntityDefinition(Identifier identifier, LibraryDco libraryDco)
            : base(identifier, libraryDco)
        {
        }

        public DataTransferEntityDefinition(string name, Identifier identifier, LibraryDco libraryDco)
            : base(name, identifier, libraryDco)
        {
        }

        public DataTransferEntityDefinition(string name, Identifier identifier, LibraryDco libraryDco, NamespaceInfo entityNamespace)
            : base(name, identifier, libraryDco, entityNamespace)
        {
        }

        /// <summary>
        /// The empty body means a call to this update makes no change to this definition's
        /// in-memory model, whatever source model or context is passed.
        /// </summary>
        protected override void UpdateInMemoryModel(IModelDefinition sourceModelDefinition, IOperatingContext operatingContext)
        {
        }
    }
}
