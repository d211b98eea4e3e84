using Renravel.Common.Attribute;

namespace MiriRa.VariableDefinition
{
    /// <summary>
    /// Describes the kind of a variable being given as an input or output in an expression
    /// </summary>
    public enum VariableType
    {
        /// <summary>
        /// The numbers are given explicitly, so existing values stay the same when members are
        /// added or reordered.
        /// </summary>
        System = 0,
        Local = 1,
        Member = 2,
        /// <summary>
        /// FriendlyName gives the display text. Members without it have no display name attribute
        /// here.
        /// </summary>
        [FriendlyName("Input")]
        Input = 3,
        [FriendlyName("Output")]
        Output = 4,
        [FriendlyName("Input / Output")]
        InputOutput = 5,
        ServiceInput = 6,
        ServiceOutput = 7,
        ExternalProcessInput = 8,
        Shortcut = 9,
        Global = 10,
        ActionUiInput = 11,
        ActionUiOutput = 12,
        ComplexProperty = 13,
        EventHandlerField = 14,
        Property = 15,
        RootProperty = 16,
    }
}
