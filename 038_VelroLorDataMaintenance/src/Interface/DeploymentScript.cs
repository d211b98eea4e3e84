/*
 * Holds one data change script with its version and type, and gets a new GUID as its id when
 * constructed. Save streams it as a DataChangeDefinition XML element into a file named after that
 * id with a .dcx extension, then returns the full path.
 */
namespace VelroLor.DataMaintenance.Interface
{
  using System;
  using System.IO;
  using System.Xml.Linq;

  using VelroLor.Framework.Text;
  using VelroLor.Framework.XML;


  public class DeploymentScript
  {
    public string DataChangeId { get; private set; }

    public int Version { get; set; }

    public SectionedText Script{ get; set; }

    public ScriptType Type { get; set; }

    public string EntityIl { get; set; }

    public DeploymentScript()
    {
      DataChangeId = Guid.NewGuid().ToString();
    }

    public string Save(string folderPath)
    {
      // Script must be set before saving, since its sections are written as CDATA; Created records
      // local-time ticks.
      var x = new XStreamingElement("DataChangeDefinition", 
                  new XAttribute("DataChangeId", DataChangeId),
                  new XAttribute("Version", Version),
                  new XAttribute("Created", DateTime.Now.Ticks),
                  new XStreamingElement("Script", 
                    new XAttribute("Type", Type),
                    new XEnumerableCData(Script.SectionsWithSeparator)));

      var filename = Path.Combine(folderPath, DataChangeId + ".dcx");

      x.Save(filename);

      return filename;
    }


    public enum ScriptType
    {
      Schema,
      Seed,
      Supplement
    }
  }
}
