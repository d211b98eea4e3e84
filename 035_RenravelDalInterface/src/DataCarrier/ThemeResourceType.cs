/*
 * Classifies a theme resource as an image, a style or anything else.
 */
namespace Renravel.Dal.Interface.DataCarrier
{
    public enum ThemeResourceType
    {
        Image,
        Style,
        Other,
    }
}
