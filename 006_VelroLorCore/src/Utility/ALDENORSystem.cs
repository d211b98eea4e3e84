namespace VelroLor.Core.Utility
{
    /// <summary>
    /// Identity of the generated system; each generated process stamps its group, project name and project id here.
    /// </summary>
    public static class ALDENORSystem
    {
        public static string Group { get; set; }

        public static string Name { get; set; }

        public static string Value { get; set; }

        /// <summary>
        /// Gives every identity value a defined (possibly empty) text before it is read.
        /// </summary>
        public static void Initialize()
        {
            Group = Group ?? string.Empty;
            Name = Name ?? string.Empty;
            Value = Value ?? string.Empty;
        }
    }
}
