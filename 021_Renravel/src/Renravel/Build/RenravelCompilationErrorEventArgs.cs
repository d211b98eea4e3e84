using System;
using MiriRa.Common;

namespace Renravel.Build
{
    /// <summary>
    /// Details of the errors found by the last compilation.
    /// </summary>    
    public class RenravelCompilationErrorEventArgs : EventArgs
    {
        /// <summary>
        /// The category of the build error, warning or something else.
        /// </summary>
        public string Category { get; set; }
        /// <summary>
        /// The column number of the build error.
        /// </summary>
        public int Column { get; set; }
        /// <summary>
        /// The UI name of the error originating components model.
        /// </summary>
		public string ComponentDisplay { get; set; }
        /// <summary>
        /// The name of the Renravel Library the error is found within.
        /// </summary>
		public string LibraryName { get; set; }
        /// <summary>
        /// The line of the build error.
        /// </summary>
        public int Line { get; set; }
        /// <summary>
        /// The message of the build error.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Stored beside Message with no link between them, so the two may differ or one may be
        /// null.
        /// </summary>
        public string Description { get; set; }

        public IModelDefinition ModelDefinition { get; set; }

        /// <summary>
        /// ModelDefinition is not a parameter, so it stays null until assigned after construction;
        /// code that handles the error must check it first.
        /// </summary>
        public RenravelCompilationErrorEventArgs(string category, int column, string componentDisplay, string libraryName, int line, string message, string description)
        {
            Category = category;
            Column = column;
            ComponentDisplay = componentDisplay;
            LibraryName = libraryName;
            // Line and Column are stored as given with no range check, so zero or negative values
            // pass through unchanged.
            Line = line;
            Message = message;
            Description = description;
        }
    }
}
