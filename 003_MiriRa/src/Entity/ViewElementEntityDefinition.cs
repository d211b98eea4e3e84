/*
 * Entity definition kind for view elements: its four constructors pass name, identifier, library
 * and namespace combinations straight to EntityDefinition without adding state, and it opts out of
 * in-memory model updates.
 */
using System.Runtime.CompilerServices;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.TypeDefinition;

namespace MiriRa.Entity
{
    public class ViewElementEntityDefinition : EntityDefinition
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ViewElementEntityDefinition(string name, LibraryDco libraryDco)
            : base(name, libraryDco) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ViewElementEntityDefinition(Identifier identifier, LibraryDco libraryDco)
            : base(identifier, libraryDco) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ViewElementEntityDefinition(string name, Identifier identifier, LibraryDco libraryDco)
            : base(name, identifier, libraryDco) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ViewElementEntityDefinition(string name, Identifier identifier, LibraryDco libraryDco, NamespaceInfo entityNamespace)
            : base(name, identifier, libraryDco, entityNamespace) { }

        /// <summary>
        /// The empty override means that updating from a source model definition leaves this
        /// definition unchanged, whatever source or operating context is passed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void UpdateInMemoryModel(IModelDefinition sourceModelDefinition, IOperatingContext operatingContext) { }
    }
}
