using MiriRa.Configuration;
using MiriRa.Translation;

namespace MiriRa.View
{
    using System;
    using System.CodeDom.Compiler;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Runtime.CompilerServices;

    using MiriRa.BoundedContext;

    using Renravel.Common.Attribute;

    using Renravel.Common;
    using Renravel.Common.Utility;

    #region Main Type

    /// <summary>
    /// Specialized subclass of ILTextWriter to generate a view display definition.
    /// </summary>
    public class ViewDisplayILTextWriter : ILTextWriter
    {
        #region CTORs

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="innerWriter"> The parent <see cref="TextWriter"/>. </param>
        /// <param name="operatingContext"> The operating context. </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ViewDisplayILTextWriter(TextWriter innerWriter, IOperatingContext operatingContext)
            : base(innerWriter, operatingContext)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Write the view display start block.
        /// </summary>
        /// <param name="viewName"> The name of the view. </param>
        /// <param name="groupName"> The group name for this view. </param>
        /// <param name="debugView"> Whether this is a debug view or not. </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteViewDisplayStartBlock([NotNull] string viewName, string groupName, bool debugView)
        {
            // Every writer method logs the failure with a short context phrase and then rethrows
            // it unchanged, so callers still see the original exception and its stack trace.
            try
            {
                // Guard.
                Guard.EmptyArgument(viewName, nameof(viewName));

                // Construct the display binder name.
                var displayBinder = new System.Text.StringBuilder();
                // With the group name "Core" and the view name "Orders" this builds "Display
                // Core.Orders"; when no group name is given it builds "Display Orders".
                displayBinder.Append("Display ");
                // The separating dot is only written together with a non-empty group name, so an
                // empty group never yields a leading "Display .Orders".
                if (groupName.IsNotEmpty())
                {
                    displayBinder.AppendFormat("{0}.", groupName);
                }

                displayBinder.Append(viewName);

                // Write the display binder name.
                this.WriteLine(Convert.ToString(displayBinder));
                // A blank line follows the binder name before any of the flag lines that belong to
                // the view.
                this.WriteLine();

                // Indent.
                this.IncreaseIndent();
            }
            catch (Exception exception)
            {
                // The indent has only been raised once the header lines were written, so a failure
                // here leaves the indent level unchanged.
                ExceptionLogger.LogException(exception, "writing view start block");
                throw;
            }
        }

        /// <summary>
        /// Write a flag indicating whether this is a starting view or not.
        /// </summary>
        /// <param name="isStartingView"> Whether this is a starting view or not. </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "MiriRa.Configuration.ILTextWriter.WriteLine(System.String,System.Object[])", Justification = "Formatting string is being passed literally.")]
        public void WriteStartingViewIndicator(bool isStartingView)
        {
            try
            {
                // Boolean flags are written as "Yes" or "No" rather than as True or False; the
                // same pattern is used for Modal and Preview.
                this.WriteLine("StartDisplay = \"{0}\"", isStartingView ? "Yes" : "No");
            }
            catch (Exception exception)
            {
                // The context phrase here says "preview indicator" even though this method writes
                // the starting view flag, so log entries from the two methods cannot be told apart
                // by that phrase.
                ExceptionLogger.LogException(exception, "writing preview indicator");
                throw;
            }
        }

        /// <summary>
        /// Write a flag indicating whether this is a modal view or not.
        /// </summary>
        /// <param name="isModalView"> Whether this is a modal view or not. </param>
        /// <param name="modalSize">  Represents the size of the modal. </param>
        /// <param name="modalHeight"> Represents the height of the custom modal view. </param>
        /// <param name="modalWidth"> Represents the width of the custom modal view. </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "MiriRa.Configuration.ILTextWriter.WriteLine(System.String,System.Object[])", Justification = "Formatting string is being passed literally.")]
        public void WriteModalViewIndicator(bool isModalView, string modalSize, string modalHeight, string modalWidth)
        {
            try
            {
                // The Modal line is always written, whether or not the view is modal; only the
                // size lines depend on the flag.
                this.WriteLine("Modal = \"{0}\"", isModalView ? "Yes" : "No");

                // Should this view be explicitly indicated as a modal?
                if (!isModalView)
                {
                    // Non-modal views stop after the Modal line, so ModalSize, ModalHeight and
                    // ModalWidth never appear for them.
                    return;
                }

                // Did the user select a specific modal size?
                this.WriteLine("ModalSize = \"{0}\"", modalSize ?? Settings.Current.DefaultModalSize);

                // Check for a custom modal size
                if (modalSize.IsNotEmpty() && "Custom".Equals(modalSize))
                {
                    // Write out the modal height.
                    this.WriteLine("ModalHeight = \"{0}\"", modalHeight ?? string.Empty);

                    // Write out the modal width.
                    this.WriteLine("ModalWidth = \"{0}\"", modalWidth ?? string.Empty);
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing modal indicator");
                throw;
            }
        }

        /// <summary>
        /// Write the view size.
        /// </summary>
        /// <param name="viewSize"> The size that this view should take (when displayed). </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "MiriRa.Configuration.ILTextWriter.WriteLine(System.String,System.Object[])", Justification = "Formatting string is being passed literally.")]
        public void WriteViewSize(string viewSize)
        {
            try
            {
                // The value is not checked here, so a null viewSize is passed straight to the
                // format call.
                this.WriteLine("ViewSize = \"{0}\"", viewSize);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing view size");
                throw;
            }
        }

        /// <summary>
        /// Write the path prefix to apply.
        /// </summary>
        /// <param name="defaultContentPath"> Path that should be applied to contained elements. </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "MiriRa.Configuration.ILTextWriter.WriteLine(System.String,System.Object[])", Justification = "Formatting string is being passed literally.")]
        public void WritePathPrefix(string defaultContentPath)
        {
            try
            {
                // As with the view size, no guard is applied; the quotes around the path are
                // written even when it is empty.
                this.WriteLine("PathPrefix = \"{0}\"", defaultContentPath);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing path prefix");
                throw;
            }
        }

        /// <summary>
        /// Write the default locale to apply.
        /// </summary>
        /// <param name="defaultLocale"> The default locale to apply. </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "MiriRa.Configuration.ILTextWriter.WriteLine(System.String,System.Object[])", Justification = "Formatting string is being passed literally.")]
        public void WriteDefaultLocale(string defaultLocale)
        {
            try
            {
                // Null is rejected before anything is written, so a failing call leaves no partial
                // DefaultLocale line; an empty string is still accepted.
                Guard.NullArgument(defaultLocale, nameof(defaultLocale));

                this.WriteLine("DefaultLocale = \"{0}\"", defaultLocale);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing default locale");
                throw;
            }
        }

        /// <summary>
        /// Write the default theme to apply.
        /// </summary>
        /// <param name="defaultTheme"> The default theme to apply. </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "MiriRa.Configuration.ILTextWriter.WriteLine(System.String,System.Object[])", Justification = "Formatting string is being passed literally.")]
        public void WriteDefaultTheme(string defaultTheme)
        {
            try
            {
                // The same null check as the locale is applied, so nothing is written for a null
                // theme.
                Guard.NullArgument(defaultTheme, nameof(defaultTheme));

                this.WriteLine("DefaultTheme = \"{0}\"", defaultTheme);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing default theme");
                throw;
            }
        }

        /// <summary>
        /// Writes the name of the default spinner.
        /// </summary>
        /// <param name="defaultSpinner">Name of the default spinner.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "MiriRa.Configuration.ILTextWriter.WriteLine(System.String,System.Object[])", Justification = "Formatting string is being passed literally.")]
        public void WriteDefaultSpinner(string defaultSpinner)
        {
            try
            {
                // Null is rejected before the write, as for the locale and the theme.
                Guard.NullArgument(defaultSpinner, nameof(defaultSpinner));

                this.WriteLine("DefaultSpinner = \"{0}\"", defaultSpinner);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing default spinner");
                throw;
            }
        }

        /// <summary>
        /// Write a flag indicating if this is a printable view.
        /// </summary>
        /// <param name="printTheme"> Which printable theme to use. </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "MiriRa.Configuration.ILTextWriter.WriteLine(System.String,System.Object[])", Justification = "Formatting string is being passed literally.")]
        public void WritePrintableIndicator(string printTheme)
        {
            try
            {
                Guard.NullArgument(printTheme, nameof(printTheme));

                // Despite the method name, the theme name itself is written here, not a Yes or No
                // flag.
                this.WriteLine("PrintTheme = \"{0}\"", printTheme);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing print theme");
                throw;
            }
        }

        /// <summary>
        /// Write a flag indicating whether this is a preview view or not.
        /// </summary>
        /// <param name="isPreview"> Whether this is a preview view or not. </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "MiriRa.Configuration.ILTextWriter.WriteLine(System.String,System.Object[])", Justification = "Formatting string is being passed literally.")]
        public void WritePreviewIndicator(bool isPreview)
        {
            try
            {
                // The Preview line is always written; it is not tied to the modal or starting
                // flags.
                this.WriteLine("Preview = \"{0}\"", isPreview ? "Yes" : "No");
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing preview indicator");
                throw;
            }
        }

        /// <summary>
        /// Write styles block.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SuppressMessage("Microsoft.Usage", "CA2241:ProvideCorrectArgumentsToFormattingMethods")]
        public void WriteBeginStylesBlock()
        {
            try
            {
                this.WriteLine();
                // The braces are doubled because WriteLine treats its first argument as a format
                // string, so "{{" comes out as a single "{".
                this.WriteLine("Styles {{");

                // This indent must be matched by WriteEndStylesBlock; each style entry raises and
                // lowers its own indent and so leaves the level as it found it.
                this.IncreaseIndent();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing the beginning of the styles block");
                throw;
            }
        }

        /// <summary>
        /// Write style entry.
        /// </summary>
        /// <param name="name"> The primary name of the style. </param>
        /// <param name="groupName"> The identifier of the group that contains this style. </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SuppressMessage("Microsoft.Usage", "CA2241:ProvideCorrectArgumentsToFormattingMethods")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "MiriRa.Configuration.ILTextWriter.WriteLine(System.String,System.Object[])", Justification = "Formatting string is being passed literally.")]
        public void WriteStyle(string name, string groupName)
        {
            try
            {
                // Each entry is a self-contained braced block with its own indent step, so entries
                // can be written one after another between the begin and end calls.
                this.WriteLine("Style {{");
                this.IncreaseIndent();

                // The Group line is left out when there is no group name, which leaves only the
                // Name line in the entry.
                if (groupName.IsNotEmpty())
                {
                    this.WriteLine("Group = \"{0}\"", groupName);
                }

                this.WriteLine("Name = \"{0}\"", name);

                this.DecreaseIndent();
                this.WriteLine("}}");
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing the style entry");
                throw;
            }
        }

        /// <summary>
        /// Write end of styles block.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SuppressMessage("Microsoft.Usage", "CA2241:ProvideCorrectArgumentsToFormattingMethods")]
        public void WriteEndStylesBlock()
        {
            try
            {
                // The indent is lowered before the closing brace is written, so the brace lines up
                // with the "Styles {" line.
                this.DecreaseIndent();
                this.WriteLine("}}");
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing the end of the styles block");
                throw;
            }
        }

        /// <summary>
        /// Write the scripts block.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SuppressMessage("Microsoft.Usage", "CA2241:ProvideCorrectArgumentsToFormattingMethods")]
        public void WriteBeginScriptsBlock()
        {
            try
            {
                this.WriteLine();
                this.WriteLine("Scripts {{");

                // This indent must be matched by WriteEndScriptsBlock; the script entries are
                // balanced in the same way as the style entries.
                this.IncreaseIndent();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing the beginning of the scripts block");
                throw;
            }
        }

        /// <summary>
        /// Write script entry.
        /// </summary>
        /// <param name="name"> The primary name of the script. </param>
        /// <param name="groupName"> The identifier of the group that contains this script. </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SuppressMessage("Microsoft.Usage", "CA2241:ProvideCorrectArgumentsToFormattingMethods")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "MiriRa.Configuration.ILTextWriter.WriteLine(System.String,System.Object[])", Justification = "Formatting string is being passed literally.")]
        public void WriteScript(string name, string groupName)
        {
            try
            {
                // The doubled braces produce a single literal brace, because the text goes through
                // format handling.
                this.WriteLine("Script {{");
                this.IncreaseIndent();

                if (groupName.IsNotEmpty())
                {
                    this.WriteLine("Group = \"{0}\"", groupName);
                }

                this.WriteLine("Name = \"{0}\"", name);

                this.DecreaseIndent();
                this.WriteLine("}}");
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing the script entry");
                throw;
            }
        }

        /// <summary>
        /// Write end of scripts block.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SuppressMessage("Microsoft.Usage", "CA2241:ProvideCorrectArgumentsToFormattingMethods")]
        public void WriteEndScriptsBlock()
        {
            try
            {
                // The indent is lowered before the closing brace is written, so the brace lines up
                // with the "Scripts {" line.
                this.DecreaseIndent();
                this.WriteLine("}}");
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing the end of the scripts block");
                throw;
            }
        }

        /// <summary>
        /// Write the view display end block.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "MiriRa.Configuration.ILTextWriter.Write(System.String,System.Object[])", Justification = "Formatting string is being passed literally.")]
        public void WriteViewDisplayEndBlock()
        {
            try
            {
                // This undoes the indent raised by the start block, so the begin and end calls for
                // styles and scripts must already be balanced by this point.
                this.DecreaseIndent();
                // Write is used instead of WriteLine, so nothing follows "EndDisplay" on its line.
                this.Write("EndDisplay");
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "writing display end block");
                throw;
            }
        }

        #endregion Method Helpers
    }
    #endregion //Main Type
}
