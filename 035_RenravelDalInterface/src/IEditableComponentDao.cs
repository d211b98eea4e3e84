namespace Renravel.Dal.Interface
{
	using System.Collections.Generic;
	using Renravel.Dal.Interface.DataCarrier;
	using Renravel.Dal.Interface.DataCarrier.Project;

	/// <summary>
	/// Declares three ways to load component definitions from model file details. One returns a
	/// sequence of components; the other two fill a dictionary keyed by file detail through an out
	/// parameter.
	/// </summary>
	public interface IEditableComponentDao
	{
        IEnumerable<EditableComponentDco> LoadComponentDefinitions(ProjectDco projectDco, LibraryDco libraryDco, IEnumerable<FileDetailDco> modelFileDetailDcos);
        void LoadComponentDefinitions(ProjectDco projectDco, LibraryDco libraryDco, IEnumerable<FileDetailDco> modelFileDetailDcos,
            out Dictionary<FileDetailDco, EditableComponentDco> editableComponentDcos);
        /// <summary>
        /// Takes a function from string to LibraryDco in place of one fixed library, so the library
        /// can be looked up from a string key rather than chosen before the call.
        /// </summary>
        void LoadComponentDefinitions(ProjectDco projectDco, System.Func<string, LibraryDco> getLibraryDco, IEnumerable<FileDetailDco> modelFileDetailDcos,
            out Dictionary<FileDetailDco, EditableComponentDco> editableComponentDcos);
    }
}
