/*
 * Turns one data transfer definition into generated code, returned as a string.
 */
#region

using MiriRa.BoundedContext;

#endregion

namespace MiriRa.DataTransfer
{
    public interface IDataTransferCodeGenerator
    {
        string Generate(IDataTransferDefinition dataTransferDefinition, IOperatingContext operatingContext);
    }
}
