/*
 * Generic contract for model definitions that expose input and output parameter collections. The
 * constraints bind the collection type to its element type, so both collections hold the same
 * parameter type.
 */
using MiriRa.Common;

namespace MiriRa.WebService.Interface
{
    public interface IParametersProviderModelDefinition<TProcessParameterCollection, TProcessParameter> : IModelDefinition 
        where TProcessParameterCollection : IProcessParameterCollection<TProcessParameter>
        where TProcessParameter : IProcessParameter
    {
        TProcessParameterCollection InputParameters { get; }

        TProcessParameterCollection OutputParameters { get; }
    }
}
