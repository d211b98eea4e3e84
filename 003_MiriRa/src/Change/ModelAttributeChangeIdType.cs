/*
 * Model attributes tracked for change: only Name, besides None.
 */
namespace MiriRa.Change
{
  public enum ModelAttributeChangeIdType
  {
    None = 0,
    Name = 1
  }
}
