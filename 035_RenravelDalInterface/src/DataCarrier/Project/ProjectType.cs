namespace Renravel.Dal.Interface.DataCarrier.Project
{
    /// <summary>
    /// Same members and order as LibraryType.
    /// </summary>
    public enum ProjectType
    {
        Library,

        Implementation
    }
}
