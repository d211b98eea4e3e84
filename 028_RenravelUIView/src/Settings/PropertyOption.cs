namespace Renravel.UI.View.Settings
{
    using Renravel.Common.Identifiers;
    using MiriRa.Entity;

    /// <summary>
    /// A property offered in the identity settings' choosers: its name and the identifier stored in the project.
    /// </summary>
    public class PropertyOption
    {
        public string Name { get; }

        public Identifier Id { get; }

        public PropertyOption(string name, Identifier id = null)
        {
            Name = name;
            Id = id;
        }

        public PropertyOption(EntityDefinitionProperty property)
            : this(property.Name, property.Id)
        {
        }
    }
}
