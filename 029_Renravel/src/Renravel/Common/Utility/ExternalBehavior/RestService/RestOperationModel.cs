/*
 * Wraps one OpenAPI operation as an NSwag C# operation model. The constructor passes the
 * resolver's exception schema to the base class. It then builds its own parameter list from the
 * operation's actual parameters, each with a variable name from the base helper and a type from
 * ResolveParameterType. The other members read the operation and its success response: the
 * unwrapped result type, whether it is void, an array or nullable, the first tag, and the
 * flattened security requirements. CreateResponseModel builds each response model and flags the
 * one that is the success response.
 */
using System.Collections.Generic;
using System.Linq;
using NJsonSchema;
using NJsonSchema.CodeGeneration;
using NSwag;
using NSwag.CodeGeneration;
using NSwag.CodeGeneration.CSharp;
using NSwag.CodeGeneration.CSharp.Models;
using NSwag.CodeGeneration.Models;

namespace Renravel.Common.Utility.ExternalBehavior.RestService
{
    /// <summary>
    /// The NSwag operation model of one REST operation, as read by RestServiceUtil.
    /// </summary>
    public class RestOperationModel : OperationModelBase<CSharpParameterModel, CSharpResponseModel>
    {
        private readonly CSharpClientGeneratorSettings _settings;
        private readonly IClientGenerator _generator;
        private readonly RestTypeResolver _resolver;

        public RestOperationModel(OpenApiOperation operation, RestTypeResolver resolver, IClientGenerator generator, CSharpClientGeneratorSettings settings)
            : base(resolver.ExceptionSchema, operation, resolver, generator, settings)
        {
            _settings = settings;
            _generator = generator;
            _resolver = resolver;
            Operation = operation;
            // Materialized once so every parameter model receives the same complete list of the
            // operation's parameters.
            var parameters = operation.ActualParameters.ToList();
            Parameters = parameters.Select(parameter =>
            {
                var variableName = GetParameterVariableName(parameter, operation.Parameters);
                // The variable name is passed twice, so both of those name arguments of the
                // parameter model are the same.
                return new CSharpParameterModel(parameter.Name, variableName, variableName, ResolveParameterType(parameter), parameter, parameters, settings.CSharpGeneratorSettings, generator, resolver);
            }).ToList();
        }

        public OpenApiOperation Operation { get; set; }

        public override string ActualOperationName => OperationName;

        public override string ExceptionType => "Exception";

        /// <summary>
        /// ResultType and HasResult both read the unwrapped type, so an operation without a result
        /// reports "void" here and HasResult is false.
        /// </summary>
        public override string ResultType => UnwrappedResultType;

        /// <summary>
        /// The operation's first tag.
        /// </summary>
        public string Category => Operation.Tags?.FirstOrDefault();

        public bool HasResult => UnwrappedResultType != "void";

        /// <summary>
        /// Comparing with true turns a missing success response or schema (null) into false instead
        /// of throwing.
        /// </summary>
        public bool IsResultArray => SuccessResponse?.ActualResponseSchema?.ActualSchema.Type.HasFlag(JsonObjectType.Array) == true;

        public bool IsResultNullable => SuccessResponse?.IsNullable == true;

        /// <summary>
        /// The security schemes the operation requires, by scheme key.
        /// </summary>
        public IEnumerable<KeyValuePair<string, IEnumerable<string>>> SecurityProperties =>
            Operation.Security?.SelectMany(requirement => requirement) ?? Enumerable.Empty<KeyValuePair<string, IEnumerable<string>>>();

        protected override CSharpResponseModel CreateResponseModel(OpenApiOperation operation, string statusCode, OpenApiResponse response, JsonSchema exceptionSchema, IClientGenerator generator, TypeResolverBase resolver, ClientGeneratorBaseSettings settings)
        {
            // Compared by reference: only the response object that GetSuccessResponse returns is
            // created with the success flag set.
            return new CSharpResponseModel(this, operation, statusCode, response, response == GetSuccessResponse().Value, exceptionSchema, generator, resolver, settings.CodeGeneratorSettings);
        }
    }
}
