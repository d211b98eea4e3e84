/*
 * Service address attributes tracked for change: name and address.
 */
namespace MiriRa.Change
{
  public enum ServiceAddressAttributeChangeIdType
  {
    None = 0,
    Name = 1,
    Address = 2
  }
}
