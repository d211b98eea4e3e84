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

        /// <summary>
        /// The entity property offered; null for the placeholder and system identifier entries.
        /// </summary>
        public EntityDefinitionProperty Property { get; }

        public PropertyOption(string name, Identifier id = null)
        {
            Name = name;
            Id = id;
        }

        public PropertyOption(EntityDefinitionProperty property)
            : this(property.Name, property.Id)
        {
            Property = property;
        }
    }
}
