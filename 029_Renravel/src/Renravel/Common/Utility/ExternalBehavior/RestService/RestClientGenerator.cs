/*
 * Turns an OpenAPI document into models for generating a C# REST client: one operation model per
 * path and HTTP method, and one enum or class template model per schema the type resolver
 * collects. The constructor sets the C# type mappings and builds the resolver over the document.
 * It then builds the operation models before the type models, so the type pass sees every schema
 * registered by then. The GetTypeName overloads map a schema to a C# type name, and file schemas
 * become MediaFile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NJsonSchema;
using NJsonSchema.CodeGeneration.CSharp.Models;
using NSwag;
using NSwag.CodeGeneration;
using NSwag.CodeGeneration.CSharp;

namespace Renravel.Common.Utility.ExternalBehavior.RestService
{
    public class RestClientGenerator : IClientGenerator
    {
        #region Fields

        /// <summary>
        /// Shared with every operation and class template model, so all of them resolve and name
        /// schemas against one registry.
        /// </summary>
        private readonly RestTypeResolver _typeResolver;

        private readonly CSharpClientGeneratorSettings _settings;

        #endregion

        public OpenApiDocument OpenApiDocument { get; set; }

        public List<RestOperationModel> RestOperationModels { get; set; }

        public List<RestClassTemplateModel> ClassTemplateModels { get; set; }

        public List<EnumTemplateModel> EnumTemplateModels { get; set; }

        public RestClientGenerator(OpenApiDocument openApiDocument)
        {
            OpenApiDocument = openApiDocument;
            // Every date and time format becomes DateTime, arrays become List and maps become
            // Dictionary in the generated types.
            _settings = new CSharpClientGeneratorSettings
            {
                CSharpGeneratorSettings =
                {
                    DateType = "DateTime",
                    DateTimeType = "DateTime",
                    TimeType = "DateTime",
                    TimeSpanType = "DateTime",
                    ArrayType = "List",
                    DictionaryType = "Dictionary"
                }
            };
            _typeResolver = RestTypeResolver.Create(_settings.CSharpGeneratorSettings, openApiDocument);
            // Operation models receive the resolver, so they are built first; resolveTypes only
            // turns schemas already in the resolver into templates.
            resolveRestModels();
            resolveTypes();
        }

        /// <summary>
        /// Used for parameters: a null schema yields null, while the response overload below yields
        /// "void".
        /// </summary>
        public string GetTypeName(JsonSchema schema, bool isNullable, string typeNameHint)
        {
            if (schema == null)
            {
                return null;
            }

            if (schema.ActualSchema.Type == JsonObjectType.File)
            {
                return "MediaFile";
            }

            if (schema.ActualSchema.IsAnyType)
            {
                return "object";
            }

            return _typeResolver.Resolve(schema.ActualSchema, typeNameHint);
        }

        public string GetBinaryResponseTypeName()
        {
            return "MediaFile";
        }

        /// <summary>
        /// Used for response types: ActualSchema follows references, and a missing schema means the
        /// call returns nothing.
        /// </summary>
        public string GetTypeName(JsonSchema schema, string typeNameHint)
        {
            if (schema == null)
            {
                return "void";
            }

            if (schema.ActualSchema.Type == JsonObjectType.File)
            {
                return GetBinaryResponseTypeName();
            }

            if (schema.ActualSchema.IsAnyType)
            {
                return "object";
            }

            return _typeResolver.Resolve(schema.ActualSchema, typeNameHint);
        }

        private void resolveTypes()
        {
            EnumTemplateModels = new List<EnumTemplateModel>();
            ClassTemplateModels = new List<RestClassTemplateModel>();
            var processedSchemas = new List<JsonSchema>();
            // Building a class template can register further schemas, so passes repeat until one
            // finds nothing new.
            while (_typeResolver.Types.Any(type => !processedSchemas.Contains(type.Key))) // resolve types as long as new ones are added
            {
                // Iterates a snapshot because template construction may add entries to the
                // resolver's dictionary during the loop.
                foreach (var type in _typeResolver.Types.ToList())
                {
                    if (processedSchemas.Contains(type.Key))
                    {
                        continue;
                    }

                    var typeName = _typeResolver.GetOrGenerateTypeName(type.Key, type.Value);

                    if (type.Key.IsEnumeration)
                    {
                        EnumTemplateModels.Add(new EnumTemplateModel(typeName, type.Key, _settings.CSharpGeneratorSettings));
                    }
                    else
                    {
                        ClassTemplateModels.Add(new RestClassTemplateModel(typeName, _settings.CSharpGeneratorSettings, _typeResolver, type.Key, OpenApiDocument));
                    }
                    // Marking the schema as done stops a later pass from emitting a second
                    // template for it.
                    processedSchemas.Add(type.Key);
                }
            }
        }

        private void resolveRestModels()
        {
            RestOperationModels = new List<RestOperationModel>();
            // Fills in missing operation ids before the name generator reads them.
            OpenApiDocument.GenerateOperationIds();
            // Paths and, below, HTTP methods are sorted, so the models always come out in the same
            // order for the same document.
            foreach (var path in OpenApiDocument.Paths.OrderBy(path => path.Key))
            {
                // "/pets/{id}" becomes "pets/{id}", and that trimmed form is passed to the name
                // generator.
                var pathKey = path.Key.TrimStart('/');
                foreach (var operation in path.Value.OrderBy(operation => operation.Key))
                {
                    // The HTTP method key such as "get" becomes "Get".
                    RestOperationModels.Add(new RestOperationModel(operation.Value, _typeResolver, this, _settings)
                    {
                        ControllerName = _settings.OperationNameGenerator.GetClientName(OpenApiDocument, pathKey, operation.Key, operation.Value),
                        Path = pathKey,
                        HttpMethod = operation.Key.ToPascalCase(),
                        Operation = operation.Value,
                        OperationName = _settings.OperationNameGenerator.GetOperationName(OpenApiDocument, pathKey, operation.Key, operation.Value)
                    });
                }
            }
        }

    }
}
