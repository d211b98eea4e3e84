/*
 * On construction, gathers the string values of the public static properties that carry IlKeyword
 * on the instance's runtime type into translationValues. For this class those are Element,
 * ElementPack and View, giving "Element", "ElementPack" and "View". NO_SECURITY is a constant
 * field, not a property, so it is left out.
 */
namespace MiriRa.View
{
    using System.Collections.Generic;
    using System.Reflection;
    using MiriRa.Translation;

    public class ViewIlKeywordProviderService : IlKeywordProviderService
    {
        public const string ELEMENT = "Element";
        public const string ELEMENT_PACK = "ElementPack";
        public const string VIEW = "View";
        public const string NO_SECURITY = "(NoSecurity)";

        List<string> translationValues;

        [IlKeyword]
        public static string Element => ELEMENT;

        [IlKeyword]
        public static string ElementPack => ELEMENT_PACK;

        [IlKeyword]
        public static string View => VIEW;

        public ViewIlKeywordProviderService()
        {
            UpdateTranslationValues();
        }

        private void UpdateTranslationValues()
        {
            translationValues = new List<string>();

            // GetValue(null) below works because only static properties are requested; GetType()
            // is the runtime type, so a derived class's own static properties are scanned.
            var propertyInfos = GetType().GetProperties(BindingFlags.Public | BindingFlags.Static | BindingFlags.GetProperty);

            foreach (var propertyInfo in propertyInfos)
            {
                if (propertyInfo.IsDefined(typeof(IlKeywordAttribute)))
                {
                    translationValues.Add(propertyInfo.GetValue(null).ToString());
                }
            }
        }
    }
}
