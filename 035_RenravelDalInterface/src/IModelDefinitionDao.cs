namespace Renravel.Dal.Interface
{
	using System.Collections.Generic;
	using Renravel.Dal.Interface.DataCarrier;
	using Renravel.Dal.Interface.DataCarrier.Project;

	/// <summary>
	/// Adds loading of model definitions from a model path and a single file extension to
	/// component-definition loading.
	/// </summary>
	public interface IModelDefinitionDao : IEditableComponentDao
	{
		IEnumerable<EditableComponentDco> LoadModelDefinitions(ProjectDco projectDco, LibraryDco libraryDco, string modelPath, string modelFileExtension);
	}
}
