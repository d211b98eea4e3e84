using System;
using VelroLor.Grammar.Common.Interface;

namespace VelroLor.Grammar.Common.CodeContext
{
    /// <summary>
    /// Represents <see cref="IDebugSettings"/> as part of the context to the generator, allowing for a level of indirection and detaching the source generator from the settings architecture
    /// </summary>
    public class DebugContext : ICloneable
    {
        /// <summary>
        /// Gets or sets the port number that Renravel is running on
        /// </summary>
        public int RenravelPortNumber { get; set; }

        /// <summary>
        /// Gets or sets the Checksum for Renravel.Runtime
        /// </summary>
        public string RenravelRuntimeChecksum { get; set; }

        /// <summary>
        /// Initializes a default debugContext
        /// </summary>
        public DebugContext()
        {
        }

        /// <summary>
        /// Creates a DebugContext from the DebugSettings
        /// </summary>
        /// <param name="debugSettings">The debug settings to use to create this context</param>
        public DebugContext(IDebugSettings debugSettings)
        {
            // When the settings are null, the port stays 0 and the checksum stays null.
            if (debugSettings != null)
            {
                this.RenravelPortNumber = debugSettings.RenravelPortNumber;
                this.RenravelRuntimeChecksum = debugSettings.RenravelRuntimeChecksum;
            }
        }

        /// <summary>
        /// Clones the debug context
        /// </summary>
        /// <returns>An instance of the cloned debug context</returns>
        public virtual object Clone()
        {
            // This always creates the base DebugContext type; subclasses need to override Clone to
            // carry their own state.
            var newDebugContext = new DebugContext();
            Clone(ref newDebugContext, this);

            return newDebugContext;
        }

        /// <summary>
        /// Clones the DebugContext <paramref name="originalDebugContext"/> to <paramref name="newDebugContext"/>
        /// </summary>
        /// <param name="newDebugContext">The DebugContext to clone the the original into</param>
        /// <param name="originalDebugContext"><see cref="DebugContext"/> to use as the base for cloning</param>
        protected void Clone(ref DebugContext newDebugContext, DebugContext originalDebugContext)
        {
            // Both members are values or immutable strings, so this copy shares nothing mutable
            // with the original.
            newDebugContext.RenravelPortNumber = originalDebugContext.RenravelPortNumber;
            newDebugContext.RenravelRuntimeChecksum = originalDebugContext.RenravelRuntimeChecksum;
        }
    }
}
