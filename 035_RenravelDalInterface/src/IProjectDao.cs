namespace Renravel.Dal.Interface
{
	using System.Collections.Generic;
	using System.Xml.Linq;
	using Renravel.Dal.Interface.DataCarrier.Project;

	/// <summary>
	/// Loads all projects, or one project from its config file path, and converts a project to and
	/// from an XDocument.
	/// </summary>
	public interface IProjectDao
	{
		IEnumerable<ProjectDco> LoadProjects();

		ProjectDco LoadProject(string projectConfigFilePath);

		ProjectDco DeserializeProjectData(XDocument serializedProjectDco);

		XDocument SerializeProjectData(ProjectDco projectDco);
	}
}
