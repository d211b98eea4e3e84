using MiriRa.Common;
using MiriRa.VariableDefinition;

namespace MiriRa.Process
{
    /// <summary>
    ///     Defines meta data for a REST Service endpoint to describe the behaviour for e.g. Swagger.
    /// </summary>
    public interface IRestServiceEndpointDefinition
    {
        #region Properties

        /// <summary>
        /// Metadata used to describe the endpoint, e.g. in Swagger.
        /// </summary>
        string Category { get; set; }
        string Description { get; set; }
        string Method { get; set; }
        string Title { get; set; }
        string UriTemplate { get; set; }
        IRestServiceEndpointInputVariableDefinitionCollection HeaderInputVariables { get; set; }
        IRestServiceEndpointInputVariableDefinitionCollection QueryInputVariables { get; set; }

        #endregion
    }
}
