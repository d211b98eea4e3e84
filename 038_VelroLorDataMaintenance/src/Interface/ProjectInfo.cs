/*
 * Serializable bag of project settings: name, EntityIl text, security flag, provided qualified
 * names, and language and theme client ids, with no behavior of its own.
 */
namespace VelroLor.DataMaintenance.Interface
{
  using System;
  using System.Collections.ObjectModel;


  [Serializable]
  public class ProjectInfo
  {
    public string ProjectName { get; set; }

    public string EntityIl { get; set; }

    public bool HasSecurity { get; set; }

    public ObservableCollection<string> ProvidedQualifiedNames { get; set; }

    public string LanguageClientId { get; set; }

    public string ThemeClientId { get; set; }
  }
}
