/*
 * Represents an external reference resource as a file-type editable component with an invalid
 * model type, identified by its library and its name.
 */
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier.Project;

namespace Renravel.Dal.Interface.DataCarrier
{
    public class ExternalReferenceResourceDco : EditableComponentDco
    {
        /// <summary>
        /// A new compound identifier is built on each read, so a change to Name or Library shows in
        /// the next read.
        /// </summary>
        public override Identifier Id
        {
            get { return new CompoundIdentifier(Library.Id, Identifier.Parse(Name)); }
        }

        public ExternalReferenceResourceDco(string name, ProjectDco projectDco, LibraryDco libraryDco) : 
            base(Common.Configuration.ComponentType.File, ModelType.Invalid, null, name, null, projectDco, libraryDco)
        {
        }
    }
}
