/*
 * Renders one locale as text through LocaleILTextWriter into an in-memory buffer and returns that
 * text. The output has a start block named by the configured output file name, then the locale
 * code, the preview flag, any entries, and a closing block.
 */
namespace MiriRa.Localization
{
    using MiriRa.View;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using System.Text;

    using Renravel.Common;
    using BoundedContext;
    using Configuration;
    using Translation;

    /// <summary>Code generation for the locale files.</summary>
    public class LocaleCodeGenerator : ILocaleCodeGenerator
    {
        /// <inheritdoc />
        public string Generate(string locale, bool isPreview, IDictionary<string, LocaleEntry> localeEntries, IOperatingContext operatingContext)
        {
            try
            {
                var output = new StringBuilder();
                var textWriter = new LocaleILTextWriter(new StringWriter(output), operatingContext);

                textWriter.WriteLocaleStartBlock(Settings.Current.LocaleOutputFileName);

                textWriter.WriteLocale(locale);
                textWriter.WritePreviewIndicator(isPreview);

                // With no entries the KeyValues block is left out entirely, so no empty braces are
                // written.
                if (localeEntries.IsNotEmpty())
                {
                    textWriter.WriteBeginKeyValueBlock();

                    // Sorting by key makes the output order independent of the dictionary's
                    // enumeration order.
                    foreach (var item in localeEntries.OrderBy(item => item.Key))
                    {
                        textWriter.WriteKeyValue(item.Key, item.Value.Value);
                    }

                    textWriter.WriteEndKeyValueBlock();
                }

                textWriter.WriteStyleEndBlock();

                return output.ToString();
            }
            catch (Exception exception)
            {
                exception.LogException("generating IL for locale [{0}]", locale);
                throw;
            }
        }
    }
}
