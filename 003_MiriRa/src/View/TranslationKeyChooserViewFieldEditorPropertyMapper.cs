/*
 * Marks the TranslationKey property of a translation key chooser field as localizable, inheriting
 * all other mapping behaviour.
 */
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Common.Attribute;

namespace MiriRa.View
{
    [UsedImplicitly]
    public class TranslationKeyChooserViewFieldEditorPropertyMapper : ViewFieldEditorPropertyMapperBase
    {
        public const string FIELD_PROPERTY_NAME = "TranslationKey";

        /// <summary>
        /// One shared static list, so every call to LocalizableProperties returns the same
        /// instance.
        /// </summary>
        private static readonly IEnumerable<string> TRANSLATION_KEYS = new List<string>
        {
            FIELD_PROPERTY_NAME,
        };

        public override IEnumerable<string> LocalizableProperties
        {
            get { return TRANSLATION_KEYS; }
        }
    }
}
