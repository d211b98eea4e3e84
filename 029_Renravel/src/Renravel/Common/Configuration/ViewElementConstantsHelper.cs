/*
 * Supplies fixed names for building configuration access expressions. These are the web config
 * parameter list with its name and value accessors, and app setting method calls built from an
 * enum member's Description text.
 */
namespace Renravel.Common.Configuration
{
    public static class ViewElementConstantsHelper
    {
        public static char Qualifier => '.';

        /// <summary>
        /// Finds the field named after the enum value and reads its Description attribute,
        /// returning an empty string when the member has none.
        /// </summary>
        private static string GetTitle(this AppSettingMethodType appSettingMethod)
        {
            var attributes = (System.ComponentModel.DescriptionAttribute[]) appSettingMethod
                .GetType()
                .GetField(appSettingMethod.ToString())
                .GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);

            if (attributes.Length == 0)
                return string.Empty;

            return attributes[0].Description;
        }

        public static class WebConfig
        {
            public static string ParameterListName => "SettingsParameters";

            public static string NamePropertyAccessor => "Name";

            public static string ValuePropertyAccessor => "Value";
        }

        public static class AppSettings
        {
            public static string AccessorName => "AppSetting";

            public static string MethodTemplate => "{0}" + Qualifier + "Retrieve{1}";

            /// <summary>
            /// For a member described as Port, the call is AppSetting.RetrievePort; a member
            /// without a description gives AppSetting.Retrieve.
            /// </summary>
            public static string BuildMethodCall(AppSettingMethodType type)
            {
                return string.Format(MethodTemplate,
                                     AccessorName,
                                     type.GetTitle());
            }
        }
    }
}
