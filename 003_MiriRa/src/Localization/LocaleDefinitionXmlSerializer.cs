/*
 * Reads and writes a locale definition as XML, with a Locale root element carrying a Language
 * attribute and one Entry element per translation. Deserialize builds a LocaleDefinition and its
 * entry collection from that layout, and Serialize produces the same layout, so its output can be
 * read back by Deserialize. Both methods log any failure with the locale involved and then rethrow
 * the original exception.
 */
using System;
using System.Xml.Linq;

using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Localization;

namespace MiriRa.Localization
{
  /// <summary>
  /// Implements XML serialization of a locale definition.
  /// </summary>
  [UsedImplicitly]
  public class LocaleDefinitionXmlSerializer : ILocaleDefinitionXmlSerializer
  {
    /// <summary>
    /// Deserialize an xml into a locale definition.
    /// </summary>
    /// <param name="serializedLocaleDefinition">Serialized locale definition.</param>
    /// <param name="libraryDco"> library definition</param>
    /// <returns>Locale definition.</returns>
    public ILocaleDefinition Deserialize(XDocument serializedLocaleDefinition, LibraryDco libraryDco)
    {
      try
      {
        // Everything below is inside the try so that a missing Locale element or Language
        // attribute is logged with its context before being rethrown.
        var feature = serializedLocaleDefinition.RequiredElement("Locale");

        var localeCode = feature.RequiredAttribute("Language");
        var localeDefinition = new LocaleDefinition(localeCode, libraryDco);
        // The entry collection is built from the definition's own library definition and the same
        // locale code, so entries added below belong to that library and language.
        localeDefinition.Entries = new LocaleEntryCollection(localeDefinition.LibraryDefinition, localeCode);

        foreach (var entryElement in feature.Elements("Entry"))
        {
          var key = entryElement.RequiredAttribute("Key");
          // The result of TryParse is ignored because any value it cannot read as a boolean,
          // including an absent attribute, leaves autotranslated false; this matches Serialize,
          // which writes the attribute only when it is true.
          bool.TryParse(entryElement.OptionalAttribute("AutoTranslated"), out var autotranslated);

          // CDATA content is preferred because Serialize always writes values as CDATA; plain
          // element text is used only when no CDATA value is found.
          if (!entryElement.TryGetCDataValue(out var value))
          {
            value = entryElement.Value;
          }

          localeDefinition.Entries.Add(key, value, autotranslated);
        }

        return localeDefinition;
      }
      catch (Exception exception)
      {
        // The locale code is read again inside ExceptionLogger.Try for the log message, because
        // the document itself may be what caused the failure.
        var localeCode = ExceptionLogger.Try(() => 
          serializedLocaleDefinition.RequiredElement("Locale").Attribute("Language").Value);

        ExceptionLogger.LogException(
          exception,
          "deserializing locale [{0}] for library [{1}]",
          localeCode,
          libraryDco);

        throw;
      }
    }

    /// <summary>
    /// Serialize a locale definition to xml.
    /// </summary>
    /// <param name="localeDefinition">Locale definition.</param>
    /// <returns>XDocument.</returns>
    public XDocument Serialize(ILocaleDefinition localeDefinition)
    {
      try
      {
        // The null check is inside the try, so a null argument is also logged before it is
        // rethrown.
        Guard.NullArgument(localeDefinition, nameof(localeDefinition));

        var localeElement = new XElement("Locale", new XAttribute("Language", localeDefinition.LocaleCode));

        foreach (var localeEntry in localeDefinition.Entries.RetrieveOrderedEntries())  
        {
          var entryElement = new XElement("Entry", new XAttribute("Key", localeEntry.TranslationKey));

          // The attribute is written only for auto-translated entries, so manual entries carry no
          // AutoTranslated attribute at all.
          if (localeEntry.IsAutoTranslated)
          {
            entryElement.SetAttributeValue("AutoTranslated", localeEntry.IsAutoTranslated);
          }
          // A null value is written as an empty CDATA section, so it comes back as an empty string
          // rather than null after a round trip.
          entryElement.Add(new XCData(localeEntry.Value ?? string.Empty));
          localeElement.Add(entryElement);
        }

        return new XDocument(localeElement);
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "serializing locale [{0}]", localeDefinition);

        throw;
      }
    }
  }
}
