/*
 * Settings read from this assembly through BaseSettings; the single instance is created on first
 * access of Current and reused. ScriptSectionSize is an optional setting with a built-in default.
 */
using System.Reflection;

using VelroLor.Framework.Application;


namespace VelroLor.DataMaintenance
{
  internal class SettingsService : BaseSettings
  {
    private const int DEFAULT_SCRIPT_SECTION_SIZE = 50000;

    private static SettingsService _settingsService;

    public int ScriptSectionSize { get; private set; }


    public static SettingsService Current => _settingsService ?? (_settingsService = new SettingsService());

    private SettingsService() : base(Assembly.GetExecutingAssembly())
    {
      ScriptSectionSize = GetOptionalValue("ScriptSectionSize", DEFAULT_SCRIPT_SECTION_SIZE);
    }
  }
}
