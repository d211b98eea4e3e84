using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Project;
using MiriRa.Translation;
using MiriRa.TypeDefinition;

namespace MiriRa.View
{
    [UsedImplicitly]
    public class ViewCodeGenerator : ViewElementContainerCodeGenerator, IViewCodeGenerator
    {
        public ViewCodeGenerator(ReferenceTracker referenceTracker) : base(referenceTracker)
        {
        }

        /// <summary>
        /// The same StringBuilder backs the writer and is passed on, so whatever the writer emits
        /// can be read back from it by the container generator.
        /// </summary>
        public string Generate(IViewDefinition viewDefinition, IOperatingContext operatingContext)
        {
            try
            {
                var builder = new StringBuilder();
                var writer = new ViewILTextWriter(new System.IO.StringWriter(builder), operatingContext, viewDefinition.ViewDefinitionProperties.IsSecurityDisabled);

                var view = CreateViewTypeDefinitionInstance(viewDefinition);

                return GenerateViewElementContainer(viewDefinition, operatingContext, writer, view, builder);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "generating IL for view [{0}]", viewDefinition);
                // A bare throw keeps the original stack trace after the context has been logged.
                throw;
            }
        }

        /// <summary>
        /// The cast assumes the container is an IViewDefinition; any other container fails here
        /// with an InvalidCastException.
        /// </summary>
        private TypeDefinitionInstance CreateViewTypeDefinitionInstance(IViewElementContainerDefinition model)
        {
            var viewDefinition = (IViewDefinition) model;

            var viewInstance = viewDefinition.CreateInstance();
            // The view-level values go onto the instance first; the region loop below then fills
            // the nested region instances.
            viewDefinition.ViewDefinitionProperties.AddValuesToTypeInstance(viewInstance);

            // One mapping context is shared by every region, field and node, so all mappers see
            // the same reference tracker.
            var viewFieldMappingContext = new ViewFieldEditorMappingContext
            {
                ReferenceTracker = ReferenceTracker,
                ViewElementContainerDefinition = viewDefinition
            };

            foreach (var region in viewDefinition.ViewDefinitionRegions)
            {
                // Each region must have a matching property on the view instance, or the indexer
                // lookup fails.
                var regionInstance = viewInstance.PropertyValues[region.RegionName];

                foreach (var field in region.DisplayFieldDetails)
                {
                    var propertyMapper = ViewFieldEditorPropertyMapperFactory.Current.Create(field.EditorType);

                    // The factory may return null for editor types that have no mapper; those
                    // fields are skipped.
                    propertyMapper?.ApplyMapping(regionInstance, region, field, viewFieldMappingContext);
                }

                // Only root-level nodes are visited here, each with the behavior instance named by
                // its BehaviorAccessElementName.
                foreach (var node in region.ViewDiagramModel.RootLevelNodes)
                {
                    var behaviorInstance = regionInstance.PropertyValues[node.BehaviorAccessElementName];

                    PopulateInstanceFromNode(node, behaviorInstance, viewFieldMappingContext);
                }
            }

            return viewInstance;
        }
    }

    public class ViewILTextWriter : ViewElementContainerILTextWriter
    {
        private readonly bool _isSecurityDisabled;

        public override bool IsSecurityDisabled
        {
            get
            {
                if (base.IsSecurityDisabled)
                    return true;

                return _isSecurityDisabled;
            }
        }

        public ViewILTextWriter(System.IO.TextWriter innerWriter, IOperatingContext operatingContext, bool isSecurityDisabled) : base(innerWriter, operatingContext)
        {
            _isSecurityDisabled = isSecurityDisabled;
        }

        public override void WriteStartBlock(string viewQualifiedName, [NotNull]string viewIdentifier)
        {
            try
            {
                Guard.EmptyArgument(viewQualifiedName, nameof(viewQualifiedName));
                Guard.EmptyArgument(viewIdentifier, nameof(viewIdentifier));

                var builder = new StringBuilder();

                builder.AppendFormat("View {0} (Id=\"{1}\")", viewQualifiedName, viewIdentifier);
                if (IsSecurityDisabled)
                {
                    builder.Append(" (NoSecurity)");
                }

                WriteLine(Convert.ToString(builder));
                IncreaseIndent();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "writing start block");
                throw;
            }
        }

        public override void WriteEndBlock()
        {
            try
            {
                // Undoing the indent first puts EndView level with its header; Write adds no line
                // break after it.
                DecreaseIndent();
                Write("EndView");
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "writing end block");
                throw;
            }
        }
    }

    public class TransientViewTypeDefinitionAdapter : ViewTypeDefinitionAdapter
    {
        private readonly IViewDefinition _model;

        public override IModelDefinition ModelDefinition => _model;

        protected override IViewDefinition ViewElementPackDefinition => _model;

        public TransientViewTypeDefinitionAdapter(Identifier modelId, IOperatingContext operatingContext) : base(modelId, operatingContext)
        {
            // The definition is fetched by id at construction and kept for the adapter's lifetime.
            _model = ViewDefinitionService.Current.FindById(modelId);
        }

        /// <summary>
        /// The type of a view that is being edited and not yet saved.
        /// </summary>
        public TransientViewTypeDefinitionAdapter(IViewDefinition model, IOperatingContext operatingContext) : base(model.Id, operatingContext)
        {
            _model = model;
        }
    }
}
