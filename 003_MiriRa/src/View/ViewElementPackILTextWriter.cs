using System;
using System.IO;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Configuration;

namespace MiriRa.View {
    /// <summary>
    /// Provides methods for writing view element pack definitions (view element packs) to Renravel IL.
    /// </summary>
    public class ViewElementPackILTextWriter : ViewElementContainerILTextWriter {
        /// <summary>
        /// Initializes a new instance of the ViewElementPackILTextWriter class with the specified text writer to
        /// which Renravel IL is written and the specified operating context.
        /// </summary>
        /// <param name="innerWriter">The text writer to which Renravel IL is written.</param>
        /// <param name="operatingContext">The operating context in which the associated view element pack is being
        ///		used. Required to determine Intelli-Sense visibility of members based on project configuration.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ViewElementPackILTextWriter(TextWriter innerWriter, IOperatingContext operatingContext)
            : base(innerWriter, operatingContext) { }

        /// <summary>
        /// Writes the block starting to display a view element pack to Renravel IL.
		/// </summary>
        /// <param name="viewQualifiedName">The qualified name of the view element pack being started.
        /// </param>
        /// <param name="viewIdentifier">The identifier of the view element pack being started.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void WriteStartBlock([NotNull] String viewQualifiedName,
                [NotNull] String viewIdentifier) {
            // Both arguments must be non-empty, because they appear in the header line and in its
            // Id attribute.
            try {
                //check properties
                Guard.EmptyArgument(viewQualifiedName, "viewQualifiedName");
                Guard.EmptyArgument(viewIdentifier, "viewIdentifier");

                //write the uses statement and start the view element pack block
                var sb = new System.Text.StringBuilder();
                // Example: a pack named Sales.Pack1 with core library Core gives "Element
                // Sales.Pack1 : Core.View.Element.ElementPack (Id=...)".
                sb.AppendFormat("Element {0} : {1}.View.Element.ElementPack (Id=\"{2}\")",
                    viewQualifiedName, Settings.Current.CoreLibraryName, viewIdentifier );
                if (IsSecurityDisabled) {
                    sb.Append(" (NoSecurity)");
                }

                WriteLine(Convert.ToString(sb));
                IncreaseIndent();
            }
            catch (Exception ex) {
                ExceptionLogger.LogException(ex,"writing start block");
                throw;
            }
        }

        /// <summary>
        /// Writes the block ending a view element pack to Renravel IL.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void WriteEndBlock() {
            // Write is used, not WriteLine, so the pack text ends with EndElement and no trailing
            // newline.
            try {
                DecreaseIndent();

                //write the ending
                Write("EndElement");
            }
            catch (Exception ex) {
                ExceptionLogger.LogException(ex, "writing end block");
                throw;
            }
        }
    }
}
