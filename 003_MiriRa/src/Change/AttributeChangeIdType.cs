/*
 * Numbers the tracked entity attribute changes, with None as zero.
 */
namespace MiriRa.Change
{
  public enum AttributeChangeIdType
  {
    None = 0,
    Name = 1,
    DataType = 2,
    IsOptional = 3,
    IsRelationship = 4,
    IsList = 5,
    ContainmentType = 6
  }
}
