namespace MiriRa.Localization
{
    using System;
    using System.IO;

    using Newtonsoft.Json;
    using Renravel.Common;
    using Renravel.Common.Utility;
    using BoundedContext;
    using Translation;

    /// <summary>Code generation for locale files.</summary>
    public class LocaleILTextWriter : ILTextWriter
    {
        /// <summary>Constructor for the locale code generator.</summary>
        /// <param name="innerWriter">The inner writer to delegate calls to.</param>
        /// <param name="operatingContext">The operating context.</param>
        public LocaleILTextWriter(TextWriter innerWriter, IOperatingContext operatingContext)
            : base(innerWriter, operatingContext)
        {
        }

        /// <summary>Writes the start block of the locale.</summary>
        /// <param name="localeOutputFileName">The file name of the locale.</param>
        public void WriteLocaleStartBlock(string localeOutputFileName)
        {
            try
            {
                // An empty file name is rejected before anything is written, so a failed call
                // leaves the output untouched.
                Guard.EmptyArgument(localeOutputFileName, "localeOutputFileName");

                // The format string has no braces to escape, unlike the block markers below.
                this.WriteLine("Locale {0}", localeOutputFileName);
                this.WriteLine();

                // Every line written until WriteStyleEndBlock is indented one level; the two calls
                // must stay paired.
                this.IncreaseIndent();
            }
            catch (Exception exception)
            {
                exception.LogException("Error writing the locale start block");
                throw;
            }
        }

        /// <summary>Writes the locale.</summary>
        /// <param name="locale">The locale.</param>
        public void WriteLocale(string locale)
        {
            try
            {
                // Rejected before writing so no Locale line is emitted with an empty value.
                Guard.EmptyArgument(locale, "locale");

                this.WriteLine("Locale = \"{0}\"", locale);
            }
            catch (Exception exception)
            {
                exception.LogException("Error writing the locale");
                throw;
            }
        }

        /// <summary>Writes the start key value block of the locale.</summary>
        public void WriteBeginKeyValueBlock()
        {
            try
            {
                this.WriteLine();
                // The doubled brace is a format escape, so the line written is "KeyValues {".
                this.WriteLine("KeyValues {{");

                // Must be matched by the DecreaseIndent in WriteEndKeyValueBlock.
                this.IncreaseIndent();
            }
            catch (Exception exception)
            {
                exception.LogException("writing key value start block");
                throw;
            }
        }

        /// <summary>Writes a key value pair associstated with the locale.</summary>
        /// <param name="translationKey">The translation key name.</param>
        /// <param name="translatedValue">The translated value of the key.</param>
        public void WriteKeyValue(string translationKey, string translatedValue)
        {
            try
            {
                // The value is written as a quoted string literal with quotes, backslashes and
                // line breaks escaped.
                this.WriteLine("{0} = {1}", translationKey, JsonConvert.ToString(translatedValue));
            }
            catch (Exception exception)
            {
                exception.LogException("writing translation key [{0}] with value [{1}]", translationKey, translatedValue);
                throw;
            }
        }

        /// <summary>Writes the end key value block of the locale.</summary>
        public void WriteEndKeyValueBlock()
        {
            try
            {
                // The indent is lowered before the closing brace so the brace lines up with the
                // opening line; the doubled brace again writes a single one.
                this.DecreaseIndent();
                this.WriteLine("}}");
            }
            catch (Exception exception)
            {
                exception.LogException("writing key value end block");
                throw;
            }
        }

        /// <summary>Writes whether a locale is for preview purposes.</summary>
        /// <param name="isPreview">Flag indicating whether this is part of a preview.</param>
        public void WritePreviewIndicator(bool isPreview)
        {
            try
            {
                // The flag is written as the words Yes or No rather than true or false.
                this.WriteLine("Preview = \"{0}\"", isPreview ? "Yes" : "No");
            }
            catch (Exception exception)
            {
                exception.LogException("writing preview indicator");
                throw;
            }
        }

        /// <summary>Writes the end block of the locale.</summary>
        public void WriteStyleEndBlock()
        {
            try
            {
                // Undoes the indent from WriteLocaleStartBlock; calling this without that call
                // would leave the indent unbalanced.
                this.DecreaseIndent();

                // Write rather than WriteLine, so the output has no trailing line break.
                this.Write("EndLocale");
            }
            catch (Exception exception)
            {
                exception.LogException("writing locale end block");
                throw;
            }
        }
    }
}
