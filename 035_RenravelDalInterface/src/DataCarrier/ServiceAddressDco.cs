/*
 * Represents a service address as a file-type editable component whose identifier is taken from
 * its name.
 */
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier.Project;

namespace Renravel.Dal.Interface.DataCarrier
{
    public class ServiceAddressDco : EditableComponentDco
    {
        private Identifier _id;

        public override Identifier Id
        {
            get
            {
                // Computed on first read and kept, so later changes to Name do not change the
                // identifier.
                if (_id == null)
                {
                    _id = GetId();
                }
                return _id;
            }
        }

        public ServiceAddressDco(string name, ProjectDco projectDco, LibraryDco libraryDco) : 
            base(Common.Configuration.ComponentType.File, ModelType.Invalid, null, name, null, projectDco, libraryDco)
        {
        }

        /// <summary>
        /// Splits the name on underscores and dots and parses the second part; for "a_b.c" the
        /// parts are "a", "b" and "c", so "b" is parsed. A name with neither separator yields one
        /// part and index 1 throws IndexOutOfRangeException.
        /// </summary>
        private Identifier GetId()
        {
            string[] nameParts = Name.Split('_', '.');
            return Identifier.Parse(nameParts[1]);
        }
    }
}
