using MiriRa.Process;
using MiriRa.VariableDefinition;

namespace MiriRa.Services
{
    /// <summary>
    /// Represents the definition of an operation provided by an REST service.
    /// </summary>
    public class RestServiceEndpointDefinition : IRestServiceEndpointDefinition
    {
        /// <summary>
        /// Gets or sets the categories this endpoint belongs to. A single endpoint can belong to 0-N categories.
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// Gets or sets the description. Used for documentation purposes only.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the HTTP method. i.e. GET, POST, PUT, DELETE, PATCH, or OPTIONS.
        /// </summary>
        /// <value>The method.</value>
        public string Method { get; set; }

        /// <summary>
        /// Gets or sets the title. Used primarily for documenation purposes.
        /// </summary>
        /// <value>The title.</value>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the URI template. Typically this is a URL with all scheme and host removed starting with the query path and may contain variables. Example "{account}/{id}?type={type}
        /// </summary>
        /// <value>The URI template.</value>
        public string UriTemplate { get; set; }

        /// <summary>
        /// Gets or sets the header input variables.
        /// </summary>
        /// <value>The header input variables.</value>
        public IRestServiceEndpointInputVariableDefinitionCollection HeaderInputVariables { get; set; }

        /// <summary>
        /// Gets or sets the query input variables.
        /// </summary>
        /// <value>The query input variables.</value>
        public IRestServiceEndpointInputVariableDefinitionCollection QueryInputVariables { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RestServiceEndpointDefinition"/> class.
        /// </summary>
        public RestServiceEndpointDefinition()
        {
            // Both collections start empty rather than null, so callers can add to them at once. A
            // setter can still swap them out or set them to null.
            HeaderInputVariables = new RestServiceEndpointInputVariableDefinitionCollection();
            QueryInputVariables = new RestServiceEndpointInputVariableDefinitionCollection();
        }
    }
}
