/*
 * Enumerates the kinds of project. Library is first, so it is the zero value an unset ProjectType
 * holds, and no member carries a display-name attribute.
 */
namespace Renravel.Dal.Interface.DataCarrier.Project
{
    public enum ProjectType
    {
        Library,

        Implementation,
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
        PortalConfiguration,
        Renravel,
        Resource,
        Shared,
        Standard,
        TranslationProject,
    }
}
