using System;

namespace Renravel.Infrastructure.Commands
{
    /// <summary>
    /// Describes a view-model command property: its name, description, the methods that execute it and tell whether
    /// it can execute, and where the user interface lists it (location type, category and order).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ICommandAttribute : Attribute
    {
        public ICommandAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public string Description { get; set; }

        public string ExecutionMethod { get; set; }

        public string CanExecuted { get; set; }

        public Type UserInterfaceLocation { get; set; }

        public string UserInterfaceCategory { get; set; }

        public int UserInterfaceOrderIndex { get; set; }
    }
}
