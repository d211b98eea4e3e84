/*
 * Element pack attributes tracked for change: node name and node id.
 */
namespace MiriRa.Change
{
  public enum ElementPackAttributeChangeIdType
  {
    None = 0,
    NodeName = 1,
    NodeId = 2
  }
}
