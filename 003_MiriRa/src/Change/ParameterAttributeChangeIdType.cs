/*
 * Parameter attributes tracked: data type, optionality, variable name, variable type.
 */
namespace MiriRa.Change
{
  public enum ParameterAttributeChangeIdType
  {
    None = 0,
    DataType = 1,
    IsOptional = 2,
    VariableName = 3,
    VariableType = 4
  }
}
