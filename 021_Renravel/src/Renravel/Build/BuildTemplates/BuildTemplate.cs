using System.IO;
using System.Reflection;

namespace Renravel.Build.BuildTemplates
{
  /// <summary>
  /// Represents a build template that gets built based on a specified name.
  /// </summary>
  public static class BuildTemplate
  {
    /// <summary>
    /// Gets a build template based on a specified name.
    /// </summary>
    /// <param name="templateName">The name of the build template.</param>
    /// <returns> A build template as a string. </returns>
    public static string GetTemplate(string templateName)
    {
      // The name is scoped to this type's namespace, so "Foo" loads the resource
      // Renravel.Build.BuildTemplates.Foo.txt.
      using (Stream manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(typeof(BuildTemplate), templateName + ".txt"))
      {
        if (manifestResourceStream != null)
        {
          using (StreamReader reader = new StreamReader(manifestResourceStream))
          {
            return reader.ReadToEnd();
          }
        }
      }
      // Null, not an exception, tells callers that no template of that name is embedded.
      return null;
    }
  }
}
