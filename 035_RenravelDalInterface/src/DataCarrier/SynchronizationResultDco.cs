/*
 * Gathers the outcome of a synchronization: deleted components with their change types, paths of
 * new and modified files, and a flag for non-model files. Callers append through the Add methods,
 * which may run repeatedly and keep duplicates. The properties expose the same lists, so additions
 * made later show through enumerables obtained earlier.
 */
using System.Collections.Generic;

namespace Renravel.Dal.Interface.DataCarrier
{
    public class SynchronizationResultDco
    {

        public SynchronizationResultDco()
        {
            _deletedFiles = new List<EditedComponentDco>();
            _newFiles = new List<string>();
            _modifiedFiles = new List<string>();
        }

        /// <summary>
        /// A null sequence makes AddRange throw ArgumentNullException, while an empty one changes
        /// nothing; the same holds for the other two Add methods.
        /// </summary>
        public void AddDeletedFiles(IEnumerable<EditedComponentDco> deletedFiles)
        {
            _deletedFiles.AddRange(deletedFiles);
        }

        public void AddNewFiles(IEnumerable<string> newFiles)
        {
            _newFiles.AddRange(newFiles);
        }

        public void AddModifiedFiles(IEnumerable<string> modifiedFiles)
        {
            _modifiedFiles.AddRange(modifiedFiles);
        }

        public IEnumerable<EditedComponentDco> DeletedFiles { get { return _deletedFiles; } }

        public IEnumerable<string> NewFiles { get { return _newFiles; } }

        public IEnumerable<string> ModifiedFiles { get { return _modifiedFiles; } }

        public bool NonModelFilesAffected { get; set; }

        private readonly List<EditedComponentDco> _deletedFiles;
        private readonly List<string> _newFiles;
        private readonly List<string> _modifiedFiles;
    }
}
