/*
 * Locale model definition made of a locale code and its collection of entries, tagged with the
 * Locale model type.
 */
using Renravel.Common;
using Renravel.Common.Attribute;
using MiriRa.Common;

namespace MiriRa.Localization
{
    [ModelTypeAssociation(ModelType.Locale)]
    public interface ILocaleDefinition : IModelDefinition
    {
        LocaleEntryCollection Entries { get; set; }

        string LocaleCode { get; set; }
    }
}
