/*
 * Wraps one JSON schema as a class model. The constructor sets the class name and builds one
 * RestPropertyModel per schema property, handing each this model, the shared RestTypeResolver and
 * the settings. The base class name and each property's type are not stored. They are resolved
 * through that resolver each time they are read.
 */
using System.Collections.Generic;
using System.Linq;
using NJsonSchema;
using NJsonSchema.CodeGeneration;
using NJsonSchema.CodeGeneration.CSharp;
using NJsonSchema.CodeGeneration.Models;

namespace Renravel.Common.Utility.ExternalBehavior.RestService
{
    /// <summary>
    /// The NJsonSchema class model of one REST schema, as read by RestServiceUtil.
    /// </summary>
    public class RestClassTemplateModel : ClassTemplateModelBase
    {
        private readonly RestTypeResolver _resolver;
        private readonly JsonSchema _schema;

        public RestClassTemplateModel(string typeName, CSharpGeneratorSettings settings, RestTypeResolver resolver, JsonSchema schema, object rootObject)
            : base(resolver, schema, rootObject)
        {
            ClassName = typeName;
            _resolver = resolver;
            _schema = schema;
            // ToList materializes the properties once, so Properties is fixed at construction and
            // keeps the schema's property order.
            Properties = schema.ActualProperties.Values.Select(property => new RestPropertyModel(property, this, resolver, settings)).ToList();
        }

        public override string ClassName { get; }

        /// <summary>
        /// No name hint is passed, so the inherited schema's type name is whatever the resolver
        /// gives for it on its own.
        /// </summary>
        public string BaseClassName => _schema.InheritedSchema == null ? null : _resolver.Resolve(_schema.InheritedSchema, null);

        public List<RestPropertyModel> Properties { get; }

        public class RestPropertyModel : PropertyModelBase
        {
            private readonly JsonSchemaProperty _property;
            private readonly RestTypeResolver _resolver;

            public RestPropertyModel(JsonSchemaProperty property, ClassTemplateModelBase classTemplateModel, RestTypeResolver resolver, CodeGeneratorSettingsBase settings)
                : base(property, classTemplateModel, resolver, settings)
            {
                _property = property;
                _resolver = resolver;
            }

            public string Name => _property.Name;

            /// <summary>
            /// Computed on every read from the property and the hint from the base class, rather
            /// than stored.
            /// </summary>
            public override string Type => _resolver.Resolve(_property, GetTypeNameHint());

            /// <summary>
            /// HasFlag is true whenever Array is one of the flags, so a type such as array-or-null
            /// also counts as a list.
            /// </summary>
            public bool IsList => _property.ActualTypeSchema.Type.HasFlag(JsonObjectType.Array);
        }
    }
}
