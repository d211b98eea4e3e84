/*
 * Turns JSON schemas from an OpenAPI document into C# type name strings for code generation.
 * Create sets aside the definition keyed "Exception" and registers every other definition with the
 * NJsonSchema base resolver so each gets a generated class name. Resolve then runs a fixed order
 * of checks, each returning at once, and falls back to a registered or generated name; the helpers
 * choose names from schema formats and the generator settings.
 */
using NJsonSchema;
using NJsonSchema.CodeGeneration;
using NJsonSchema.CodeGeneration.CSharp;
using NSwag;
using System;
using System.Linq;

namespace Renravel.Common.Utility.ExternalBehavior.RestService
{
    public class RestTypeResolver : TypeResolverBase
    {
        /// <summary>
        /// Null when the document has no "Exception" definition; then the Exception branch of
        /// Resolve never matches.
        /// </summary>
        public JsonSchema ExceptionSchema { get; private set; }
        public CSharpGeneratorSettings Settings { get; private set; }

        public RestTypeResolver(CSharpGeneratorSettings settings,
                                JsonSchema exceptionSchema)
            : base(settings)
        {
            ExceptionSchema = exceptionSchema;
            Settings = settings;
        }

        public static RestTypeResolver Create(CSharpGeneratorSettings settings, OpenApiDocument document)
        {
            var exceptionSchema = document.Definitions.ContainsKey("Exception")
                ? document.Definitions["Exception"] : null;

            var typeResolver = new RestTypeResolver(settings, exceptionSchema);

            // Filtered out so it gets no generated class; Resolve maps it to the literal
            // Exception.
            typeResolver.RegisterSchemaDefinitions(document.Definitions
                .Where(pair => pair.Value != exceptionSchema)
                .ToDictionary(pair => pair.Key, pair => pair.Value));
            return typeResolver;
        }

        public string Resolve(JsonSchema schema, string typeNameHint)
        {
            if (schema == null)
            {
                throw new ArgumentNullException("schema");
            }

            // All later checks, including the identity test against ExceptionSchema, use the
            // schema returned here.
            schema = GetResolvableSchema(schema);
            if (schema == ExceptionSchema)
            {
                return "Exception";
            }
            if (schema.ActualTypeSchema.IsAnyType && schema.HasReference == false)
            {
                return "object";
            }

            var type = schema.ActualTypeSchema.Type;
            // An untyped enum is typed by its values: [1, 2] becomes Integer, ["a", 1] becomes
            // String.
            if (type == JsonObjectType.None &&
                schema.IsEnumeration &&
                schema.ActualTypeSchema.Enumeration.All(v => v is int))
            {
                type = JsonObjectType.Integer;
            }
            else if (type == JsonObjectType.None && schema.IsEnumeration)
            {
                type = JsonObjectType.String;
            }

            // Number is tested first, so a schema flagged Number and Integer gives double or
            // decimal.
            if (type.HasFlag(JsonObjectType.Number))
            {
                return ResolveNumberType(schema);
            }
            // Integer and string enums skip these branches and normally reach
            // GetOrGenerateTypeName, getting a named enum type.
            if (type.HasFlag(JsonObjectType.Integer) && !schema.ActualTypeSchema.IsEnumeration)
            {
                return ResolveIntegerType(schema);
            }
            if (type.HasFlag(JsonObjectType.Boolean))
            {
                return ResolveBooleanType();
            }
            if (type.HasFlag(JsonObjectType.String) && !schema.ActualTypeSchema.IsEnumeration)
            {
                return ResolveStringType(schema);
            }
            if (type.HasFlag(JsonObjectType.File))
            {
                return "byte[]";
            }
            if (schema.Type.HasFlag(JsonObjectType.Array))
            {
                return ResolveArrayType(schema);
            }
            if (schema.IsDictionary)
            {
                return ResolveDictionaryType(schema);
            }

            // Objects, enums and anything else get the registered name or one generated from
            // typeNameHint.
            return GetOrGenerateTypeName(schema, typeNameHint);
        }

        public bool IsArray(JsonSchema schema)
        {
            return schema.Type.HasFlag(JsonObjectType.Array);
        }

        #region Overrides

        /// <summary>
        /// isNullable is ignored, so nullable and non-nullable requests get the same name.
        /// </summary>
        public override string Resolve(JsonSchema schema, bool isNullable, string typeNameHint)
        {
            return Resolve(schema, typeNameHint);
        }

        /// <summary>
        /// Named dictionaries, arrays and tuples become their own definition types unless the
        /// matching Inline setting is on.
        /// </summary>
        protected override bool IsDefinitionTypeSchema(JsonSchema schema)
        {
            if ((schema.IsDictionary && !Settings.InlineNamedDictionaries) ||
                (schema.IsArray && !Settings.InlineNamedArrays) ||
                (schema.IsTuple && !Settings.InlineNamedTuples))
            {
                return true;
            }

            return base.IsDefinitionTypeSchema(schema);
        }

        #endregion



        #region Resolve Private Methods
        private static string ResolveBooleanType()
        {
            return "bool";
        }

        /// <summary>
        /// Only format decimal gives decimal; every other format gives double.
        /// </summary>
        private static string ResolveNumberType(JsonSchema schema)
        {
            if (schema.Format == "decimal")
            {
                return "decimal";
            }

            return "double";
        }

        /// <summary>
        /// Date and time formats use type names from Settings, uri gives Uri, and any other format
        /// or none gives string.
        /// </summary>
        private string ResolveStringType(JsonSchema schema)
        {
            if (schema.Format == "date")
            {
                return Settings.DateType;
            }
            if (schema.Format == "date-time")
            {
                return Settings.DateTimeType;
            }
            if (schema.Format == "time")
            {
                return Settings.TimeType;
            }
            if (schema.Format == "time-span")
            {
                return Settings.TimeSpanType;
            }
            if (schema.Format == "uri")
            {
                return "Uri";
            }
            if (schema.Format == "guid" || schema.Format == "uuid")
            {
                return "string";
            }
            if (schema.Format == "base64")
            {
                return "string";
            }
            if (schema.Format == "byte")
            {
                return "string";
            }

            return "string";
        }

        /// <summary>
        /// byte gives byte, int64 or long give long, any other format gives int.
        /// </summary>
        private string ResolveIntegerType(JsonSchema schema)
        {
            if (schema.Format == "byte")
            {
                return "byte";
            }
            if (schema.Format == "int64" || schema.Format == "long")
            {
                return "long";
            }
            return "int";
        }

        /// <summary>
        /// Returns the item's own type name, e.g. string for an array of strings, or object when
        /// Item is null.
        /// </summary>
        private string ResolveArrayType(JsonSchema schema)
        {
            if (schema.Item != null)
            {
                return Resolve(schema.Item, null);
            }

            return "object";
        }

        /// <summary>
        /// Key and value default to string and object; with DictionaryType IDictionary, string keys
        /// and int values give IDictionary&lt;string, int&gt;.
        /// </summary>
        private string ResolveDictionaryType(JsonSchema schema)
        {
            var valueType = ResolveDictionaryValueType(schema, "object");
            var keyType = ResolveDictionaryKeyType(schema, "string");
            return string.Format(Settings.DictionaryType + "<{0}, {1}>", keyType, valueType);
        }





        #endregion
    }
}
