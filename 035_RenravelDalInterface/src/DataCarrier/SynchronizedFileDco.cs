/*
 * Flat record for one synchronized file: identifier, path, model type, location, name, and text
 * descriptions of its change and component type, all freely settable.
 */
using Renravel.Common;
using Renravel.Common.Identifiers;

namespace Renravel.Dal.Interface.DataCarrier
{
    public class SynchronizedFileDco
    {
        public Identifier Id { get; set; }

        public string FilePath { get; set; }

        public string ChangeTypeDescription { get; set; }

        public ModelType ModelType { get; set; }

        public string Location { get; set; }

        public string ComponentTypeDescription { get; set; }

        public string Name { get; set; }
    }
}
