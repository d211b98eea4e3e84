using Renravel.Common.Attribute;

namespace MiriRa.View
{
    /// <summary>
    /// Provides support for managing the property node creator control view field editor property mapping between a field and property.
    /// </summary>
    [UsedImplicitly]
    public class PropertyNodeCreatorViewFieldEditorPropertyMapper
        : ViewFieldEditorPropertyMapperBase
    {}
}
