using System.Runtime.CompilerServices;

namespace MiriRa.VariableDefinition
{
    /// <summary>
    /// Holds constants that define Runtime Variables
    /// </summary>
    public static class VariableConstants
    {
        /// <summary>
        /// Gets the inputs prefix.
        /// </summary>
        /// <value>
        /// The inputs prefix.
        /// </value>
        public static string InputsPrefix
        {
            // The prefixes are built from Qualifier, giving "Inputs." and "Outputs.", so they
            // always use the same separator as full variable names.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return $"Inputs{Qualifier}"; }
        }

        /// <summary>
        /// Gets the outputs prefix.
        /// </summary>
        /// <value>
        /// The outputs prefix.
        /// </value>
        public static string OutputsPrefix
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return $"Outputs{Qualifier}"; }
        }

        /// <summary>
        /// Gets the qualifier.
        /// </summary>
        /// <value>
        /// The qualifier.
        /// </value>
        public static char Qualifier
        {
            // The separator between members in a dotted name, for example in
            // ShortcutVariableDefinition.FullVariableId.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return '.'; }
        }

        /// <summary>
        /// Gets the enum qualifier.
        /// </summary>
        /// <value>
        /// The enum qualifier.
        /// </value>
        public static char EnumQualifier
        {
            // A separator kept distinct from Qualifier, so a name that uses it cannot be confused
            // with a member path.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ':'; }
        }

        /// <summary>
        /// Gets the variable member template.
        /// </summary>
        /// <value>
        /// The variable member template.
        /// </value>
        public static string VariableMemberTemplate
        {
            // The doubled braces become literal placeholders, giving "{0}.{1}" for string.Format.
            // For example, "Order" and "Id" produce "Order.Id".
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return $"{{0}}{Qualifier}{{1}}"; }
        }
    }
}
