namespace Renravel.Dal.Interface.DataCarrier.Project
{
    /// <summary>
    /// Same members and order as LibraryType.
    /// </summary>
    public enum ProjectType
    {
        Library,

        Implementation,

        // Names the callers use.
        Aggregate,
        Application,
        ApplicationLogic,
        Client,
        Core,
        Database,
        Design,
        Execution,
        ExposureCenter,
        ExtendedModel,
        Framework,
        FullyConnected,
        GalaxyProject,
        GraphicalProject,
        ImplementationBase,
        Interface,
        Local,
        Managed,
        PortalConfiguration,
        PostUse,
        Project,
        Renravel,
        Resource,
        Shared,
        Specification,
        Standard,
        TranslationProject,
        ImplementationProject = Implementation,
    }
}
