namespace Renravel.UI.View.ProjectEditor
{
    /// <summary>
    /// Defines the modes the project editor can be in
    /// </summary>
    public enum ProjectEditorMode
    {
        /// <summary>
        /// Creating a new project
        /// </summary>
        Create,

        /// <summary>
        /// Modifying an existing project
        /// </summary>
        Modify
    }
}
