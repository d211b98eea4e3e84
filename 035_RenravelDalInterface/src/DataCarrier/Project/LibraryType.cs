/*
 * Enumerates the kinds of library; Library comes first, so it is the zero value.
 */
namespace Renravel.Dal.Interface.DataCarrier.Project
{
    public enum LibraryType
    {
        Library,

        Implementation,
        Custom,
        Extension,
        Localization,
        Public,
        Resource,
    }
}
