/*
 * Kinds of change log, local or project, with None as zero.
 */
namespace MiriRa.Change
{
  public enum ChangeLogType
  {
    None = 0,
    Local = 1,
    Project = 2
  }
}
