/*
 * External process parameter attributes tracked: name, data type, parameter type.
 */
namespace MiriRa.Change
{
  public enum ExternalProcessParameterAttributeChangeIdType
  {
    None = 0,
    Name = 1,
    DataType = 2,
    ParameterType = 3
  }
}
