/*
 * Builds a RestServiceInformation description of a REST service from OpenAPI JSON text. NSwag
 * parses the text, and the parsed document is wrapped in a RestClientGenerator, whose operation,
 * class and enum template models are copied into the plain Rest* models. Security definitions are
 * built first, because each method's security properties are found by matching the operation's
 * scheme keys against those definitions. Most identifiers get a snake-case copy next to the
 * original name. All work is synchronous: the async parse is awaited by blocking inside Read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NJsonSchema.CodeGeneration.CSharp;
using NSwag;
using NSwag.CodeGeneration.CSharp;

namespace Renravel.Common.Utility.ExternalBehavior.RestService
{
    /// <summary>
    /// Stateless helper; every member is static and each call parses the OpenAPI text again.
    /// </summary>
    public class RestServiceUtil
    {
        /// <summary>
        /// Parses the OpenAPI JSON and fills every part of the result from the one generator.
        /// Exceptions from parsing, or from an unsupported HTTP scheme, reach the caller.
        /// </summary>
        public static RestServiceInformation GetRestServiceInformation(string openApiContent)
        {
            var clientGenerator = GetRestClientGenerator(openApiContent);
            if (clientGenerator == null)
            {
                return null;
            }
            // Both Http and Basic scheme types go to the basic list.
            // GetRestBasicSecurityDefinitions throws for any Http scheme other than "basic", so
            // for example a bearer scheme aborts the whole call.
            var restBasicSecurityDefinitions = GetRestBasicSecurityDefinitions(clientGenerator.OpenApiDocument.SecurityDefinitions.Where(openApiDocumentSecurityDefinition => openApiDocumentSecurityDefinition.Value.Type == OpenApiSecuritySchemeType.Http || openApiDocumentSecurityDefinition.Value.Type == OpenApiSecuritySchemeType.Basic));
            // Scheme types that are neither Http, Basic nor ApiKey, such as OAuth2, land in no
            // list. Operations that reference them therefore get no matching security property.
            var restApiKeySecurityDefinitions = GetRestApiKeySecurityDefinition(clientGenerator.OpenApiDocument.SecurityDefinitions.Where(openApiDocumentSecurityDefinition => openApiDocumentSecurityDefinition.Value.Type == OpenApiSecuritySchemeType.ApiKey));
            // The combined list is used only to match operation security keys in GetRestMethods.
            // The result keeps the basic and API-key lists separate.
            var allSecurityDefinitions = new List<RestSecurityDefinition>(restBasicSecurityDefinitions);
            allSecurityDefinitions.AddRange(restApiKeySecurityDefinitions);
            var restMethods = GetRestMethods(clientGenerator, allSecurityDefinitions);
            var restEntities = GetRestEntities(clientGenerator);
            var restEnumerations = GetRestEnumerations(clientGenerator);
            return new RestServiceInformation
            {
                Title = clientGenerator.OpenApiDocument.Info.Title,
                BaseUrl = clientGenerator.OpenApiDocument.BaseUrl,
                RestEntities = restEntities,
                RestEnumerations = restEnumerations,
                RestMethods = restMethods,
                RestBasicSecurityDefinitions = restBasicSecurityDefinitions,
                RestApiKeySecurityDefinitions = restApiKeySecurityDefinitions
            };
        }

        public static OpenApiDocument Read(string openApiContent)
        {
            // Blocks on the async parse through Task.Result, so a parse failure surfaces wrapped
            // in an AggregateException rather than as the original exception.
            return ReadAsync(openApiContent).Result;
        }

        private static List<RestEnumeration> GetRestEnumerations(RestClientGenerator clientGenerator)
        {
            var restEnumerations = new List<RestEnumeration>();
            // Each enum template model becomes one RestEnumeration, in generator order.
            foreach (var enumTemplateModel in clientGenerator.EnumTemplateModels)
            {
                restEnumerations.Add(new RestEnumeration
                {
                    Name = enumTemplateModel.Name,
                    Values = enumTemplateModel.Enums.Select(model => model.Name).ToList(),
                    Type = enumTemplateModel.IsStringEnum ? "string" : "int"
                });
            }
            return restEnumerations;
        }

        private static List<RestBasicSecurityDefinition> GetRestBasicSecurityDefinitions(IEnumerable<KeyValuePair<string, OpenApiSecurityScheme>> openApiDocumentSecurityDefinitions)
        {
            var restSecurityDefinitions = new List<RestBasicSecurityDefinition>();
            foreach (var openApiDocumentSecurityDefinition in openApiDocumentSecurityDefinitions)
            {
                // Only Http entries are checked. A Basic-type entry passes regardless of its
                // Scheme, and the comparison with "basic" is exact and case-sensitive, so "Basic"
                // would throw.
                if (openApiDocumentSecurityDefinition.Value.Type == OpenApiSecuritySchemeType.Http
                    && openApiDocumentSecurityDefinition.Value.Scheme != "basic")
                {
                    throw new ApplicationException($"Unsupported scheme: {openApiDocumentSecurityDefinition.Value.Scheme}, Type: {openApiDocumentSecurityDefinition.Value.Type}, SecurityDefinitionName: {openApiDocumentSecurityDefinition.Key}");
                }
                RestBasicSecurityDefinition restSecurityDefinition = new RestBasicSecurityDefinition
                {
                    Description = openApiDocumentSecurityDefinition.Value.Description,
                    Name = openApiDocumentSecurityDefinition.Key.ToSnakeCase(),
                    ContractName = openApiDocumentSecurityDefinition.Key
                };
                restSecurityDefinitions.Add(restSecurityDefinition);
            }
            return restSecurityDefinitions;
        }
        private static List<RestApiKeySecurityDefinition> GetRestApiKeySecurityDefinition(IEnumerable<KeyValuePair<string, OpenApiSecurityScheme>> openApiDocumentSecurityDefinitions)
        {
            var restSecurityDefinitions = new List<RestApiKeySecurityDefinition>();
            foreach (var openApiDocumentSecurityDefinition in openApiDocumentSecurityDefinitions)
            {
                restSecurityDefinitions.Add(new RestApiKeySecurityDefinition {
                    Description = openApiDocumentSecurityDefinition.Value.Description,
                    Location = Convert.ToString(openApiDocumentSecurityDefinition.Value.In),
                    Name = openApiDocumentSecurityDefinition.Key.ToSnakeCase(),
                    ContractName = openApiDocumentSecurityDefinition.Key,
                    ParameterName = openApiDocumentSecurityDefinition.Value.Name
                });
            }
            return restSecurityDefinitions;
        }

        private static List<RestEntity> GetRestEntities(RestClientGenerator clientGenerator)
        {
            var restEntity = new List<RestEntity>();
            // One RestEntity per generated class template model, with the base class name passed
            // through as given.
            foreach (var classTemplateModel in clientGenerator.ClassTemplateModels)
            {
                restEntity.Add(new RestEntity
                {
                    Name = classTemplateModel.ClassName,
                    BaseClass = classTemplateModel.BaseClassName,
                    RestProperties = GetRestProperties(classTemplateModel)
                });
            }
            return restEntity;
        }

        private static List<RestProperty> GetRestProperties(RestClassTemplateModel classTemplateModel)
        {
            var properties = new List<RestProperty>();
            foreach (var propertyModel in classTemplateModel.Properties)
            {
                properties.Add(new RestProperty
                {
                    Name = propertyModel.Name,
                    VariableName = propertyModel.Name.ToSnakeCase(),
                    Type = propertyModel.Type,
                    IsList = propertyModel.IsList,
                    IsNullable = propertyModel.IsNullable,
                    IsRequired = propertyModel.IsRequired
                });
            }
            return properties;
        }

        private static List<RestMethod> GetRestMethods(RestClientGenerator clientGenerator, List<RestSecurityDefinition> restSecurityDefinitions)
        {
            var restMethods = new List<RestMethod>();
            foreach (var restOperationModel in clientGenerator.RestOperationModels)
            {
                // Each operation's parameters are split into separate lists by where they travel:
                // body, form, path, query or header. Results and security requirements get lists
                // of their own.
                var contentProperties = GetContentProperties(restOperationModel);
                var formContentProperties = GetFormContentProperties(restOperationModel);
                var pathContentProperties = GetPathContentProperties(restOperationModel);
                var queryContentProperties = GetQueryContentProperties(clientGenerator, restOperationModel);
                var headerContentProperties = GetHeaderContentProperties(clientGenerator, restOperationModel);
                var outputProperties = GetOutputProperties(restOperationModel);
                var securityProperties = GetSecurityProperties(restOperationModel, restSecurityDefinitions);

                restMethods.Add(new RestMethod
                {
                    HttpMethod = restOperationModel.HttpMethod,
                    Path = restOperationModel.Path,
                    Category = restOperationModel.Category.IsEmpty() ? "Default" : restOperationModel.Category,
                    Name = restOperationModel.OperationName.ToSnakeCase(),
                    ClientName = restOperationModel.ControllerName.ToSnakeCase(),
                    OperationId = restOperationModel.Id.ToSnakeCase(),
                    Summary = restOperationModel.Summary,
                    ContentInputs = contentProperties,
                    FormInputs = formContentProperties,
                    PathInputs = pathContentProperties,
                    QueryInputs = queryContentProperties,
                    HeaderInputs = headerContentProperties,
                    Outputs = outputProperties,
                    RestSecurityProperties = securityProperties
                });
            }
            return restMethods;
        }

        private static List<RestSecurityProperty> GetSecurityProperties(RestOperationModel restOperationModel, List<RestSecurityDefinition> restSecurityDefinitions)
        {
            var securityProperties = new List<RestSecurityProperty>();
            // SecurityProperties is keyed by the security scheme name the operation requires.
            foreach (var operationSecurityProperties in restOperationModel.SecurityProperties)
            {
                // Definition keys come from one dictionary, so ContractName values are distinct
                // and SingleOrDefault finds at most one match. A null result means the operation
                // references a scheme that was filtered out earlier, and that entry is skipped.
                var securityDefinition = restSecurityDefinitions.SingleOrDefault(definition => definition.ContractName == operationSecurityProperties.Key);
                if (securityDefinition != null)
                {
                    var method = new RestSecurityProperty
                    {
                        Name = securityDefinition.Name,
                        ContactName = securityDefinition.ContractName,
                        RestSecurityType = RestSecurityTypeResolver.ResolveSecurityType(securityDefinition)
                    };
                    securityProperties.Add(method);
                }
            }
            return securityProperties;
        }
        private static List<RestProperty> GetContentProperties(RestOperationModel restOperationModel)
        {
            var contentProperties = new List<RestProperty>();
            // An operation has at most one body parameter, so this list holds zero or one entry.
            if (restOperationModel.HasContent)
            {
                var property = new RestProperty
                {
                    Name = restOperationModel.ContentParameter.Name,
                    VariableName = restOperationModel.ContentParameter.VariableName.ToSnakeCase(),
                    Type = restOperationModel.ContentParameter.Type,
                    IsList = restOperationModel.ContentParameter.IsArray,
                    IsNullable = restOperationModel.ContentParameter.IsNullable,
                    IsRequired = restOperationModel.ContentParameter.IsRequired
                };
                contentProperties.Add(property);
            }
            return contentProperties;
        }

        private static List<RestProperty> GetFormContentProperties(RestOperationModel restOperationModel)
        {
            var contentProperties = new List<RestProperty>();
            // Form fields map one to one onto RestProperty entries, keeping the generator's order.
            foreach (var parameter in restOperationModel.FormParameters)
            {
                var property = new RestProperty
                {
                    Name = parameter.Name,
                    VariableName = parameter.VariableName.ToSnakeCase(),
                    Type = parameter.Type,
                    IsList = parameter.IsArray,
                    IsNullable = parameter.IsNullable,
                    IsRequired = parameter.IsRequired
                };
                contentProperties.Add(property);
            }
            return contentProperties;
        }

        private static List<RestProperty> GetPathContentProperties(RestOperationModel restOperationModel)
        {
            var contentProperties = new List<RestProperty>();
            // Path parameters keep Name as written in the path template, so callers can substitute
            // them into Path.
            foreach (var parameter in restOperationModel.PathParameters)
            {
                var property = new RestProperty
                {
                    Name = parameter.Name,
                    VariableName = parameter.VariableName.ToSnakeCase(),
                    Type = parameter.Type,
                    IsList = parameter.IsArray,
                    IsNullable = parameter.IsNullable,
                    IsRequired = parameter.IsRequired
                };
                contentProperties.Add(property);
            }
            return contentProperties;
        }

        private static List<RestProperty> GetQueryContentProperties(RestClientGenerator restClientGenerator, RestOperationModel restOperationModel)
        {
            var contentProperties = new List<RestProperty>();
            // Query parameters are copied in the same way as the other parameter kinds. IsArray
            // becomes IsList.
            foreach (var parameter in restOperationModel.QueryParameters)
            {
                var property = new RestProperty
                {
                    Name = parameter.Name,
                    VariableName = parameter.VariableName.ToSnakeCase(),
                    Type = parameter.Type,
                    IsList = parameter.IsArray,
                    IsNullable = parameter.IsNullable,
                    IsRequired = parameter.IsRequired
                };
                contentProperties.Add(property);
            }
            return contentProperties;
        }
        private static List<RestProperty> GetHeaderContentProperties(RestClientGenerator restClientGenerator, RestOperationModel restOperationModel)
        {
            var contentProperties = new List<RestProperty>();
            // Header parameters are copied in the same way. Headers used by API-key security come
            // from the security definitions instead.
            foreach (var parameter in restOperationModel.HeaderParameters)
            {
                var property = new RestProperty
                {
                    Name = parameter.Name,
                    VariableName = parameter.VariableName.ToSnakeCase(),
                    Type = parameter.Type,
                    IsList = parameter.IsArray,
                    IsNullable = parameter.IsNullable,
                    IsRequired = parameter.IsRequired
                };
                contentProperties.Add(property);
            }
            return contentProperties;
        }
        
        private static List<RestProperty> GetOutputProperties(RestOperationModel restOperationModel)
        {
            var outputProperties = new List<RestProperty>();
            // At most one output is produced. It is always named "Result", and IsRequired is left
            // at its default because only the type, list and nullable flags come from the
            // operation.
            if (restOperationModel.HasResult)
            {
                var property = new RestProperty
                {
                    Name = "Result",
                    VariableName = "Result",
                    Type = restOperationModel.UnwrappedResultType,
                    IsList = restOperationModel.IsResultArray,
                    IsNullable = restOperationModel.IsResultNullable
                };
                outputProperties.Add(property);
            }
            return outputProperties;
        }

        private static RestClientGenerator GetRestClientGenerator(string openApiContent)
        {
            // Parsing happens here, synchronously through Read. An invalid document fails before
            // any model is built.
            return new RestClientGenerator(Read(openApiContent));
        }

        /// <summary>
        /// Loads the document from a URL instead of from text, awaiting NSwag's FromUrlAsync.
        /// </summary>
        private static async Task<OpenApiDocument> ReadUrlAsync(string urlText)
        {
            return await OpenApiDocument.FromUrlAsync(urlText);
        }

        private static async Task<OpenApiDocument> ReadAsync(string openApiContent)
        {
            // FromJsonAsync parses the given JSON text into an OpenApiDocument. This is the only
            // parse path GetRestServiceInformation uses.
            return await OpenApiDocument.FromJsonAsync(openApiContent);
        }
    }
}
