namespace Renravel.UI.View.Settings
{
    using Renravel.Common.Identifiers;
    using MiriRa.Entity;

    /// <summary>
    /// A behavior (process property) offered in the identity settings' choosers: its name and the identifier stored in the project.
    /// </summary>
    public class ProcessOption
    {
        public string Name { get; }

        public Identifier Id { get; }

        public ProcessOption(string name)
        {
            Name = name;
        }

        public ProcessOption(ProcessEntityDefinitionProperty process)
        {
            Name = process.Name;
            Id = process.Id;
        }
    }
}
