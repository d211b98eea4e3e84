/*
 * View node attributes tracked; there is no None member, so the default is Name.
 */
namespace MiriRa.Change
{
  public enum ViewElementNodeAttributeChangeIdType
  {
    Name = 0,
    NodeId = 1,
    ParentId = 2,
    Rectangle = 3
  }
}
