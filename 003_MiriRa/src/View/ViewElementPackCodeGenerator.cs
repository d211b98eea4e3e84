using System;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Translation;
using MiriRa.TypeDefinition;

namespace MiriRa.View {
    /// <summary>
    /// Represents a view element pack definition code generator.
    /// </summary>
    [UsedImplicitly]
    public class ViewElementPackCodeGenerator : ViewElementContainerCodeGenerator, IViewElementPackCodeGenerator {
        /// <summary>
        /// Initializes a new instance of the ViewElementPackCodeGenerator class.
        /// </summary>
        /// <param name="referenceTracker">The reference tracker to be used while generating the view element pack.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ViewElementPackCodeGenerator(ReferenceTracker referenceTracker)
            : base(referenceTracker) { }

        /// <summary>
        /// Generates the code for the specified view element pack definition.
        /// </summary>
        /// <param name="viewElementPackDefinition">The definition whose code is to be generated.</param>
        /// <param name="operatingContext">The operating context in which the view element pack is to run.</param>
        /// <returns>The code for the specified view element pack.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public String Generate(IViewElementPackDefinition viewElementPackDefinition,
                IOperatingContext operatingContext) {
            // All IL is written into ilBuilder through the pack writer; the base method reads that
            // builder when it assembles the output.
            try {
                //create the string builder
                var ilBuilder = new System.Text.StringBuilder();

                //create the view element pack IL text writer to target the string builder
                var viewElementPackWriter = new ViewElementPackILTextWriter(new System.IO.StringWriter(ilBuilder), operatingContext);

                //get the type definition representing the view element pack
                TypeDefinitionInstance viewElementPackInstance = CreateViewElementContainerDefinitionInstance(viewElementPackDefinition);

                return base.GenerateViewElementContainer(viewElementPackDefinition, operatingContext, viewElementPackWriter, viewElementPackInstance, ilBuilder);
            }
            catch (Exception ex) {
                ExceptionLogger.LogException(ex, "generating IL for view element pack [{0}]", viewElementPackDefinition);
                throw;
            }
        }

        // Create a TypeDefinitionInstance to represent the specified view element pack definition.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private TypeDefinitionInstance CreateViewElementContainerDefinitionInstance(IViewElementContainerDefinition definition)
        {
            // The cast throws if a view or another container definition is passed, so this helper
            // serves pack definitions only.
            var viewElementPackDefinition = (IViewElementPackDefinition)definition;

            TypeDefinitionInstance viewElementPackInstance = viewElementPackDefinition.CreateInstance();

            var mappingContext = new ViewFieldEditorMappingContext() {
                ReferenceTracker = ReferenceTracker,
                ViewElementContainerDefinition = viewElementPackDefinition
            };

            // Each root-level node must have a matching property on the new instance under its
            // BehaviorAccessElementName; the dictionary indexer throws if the name is missing.
            foreach (ViewDiagramNode rootLevelNode in viewElementPackDefinition.ViewDiagramModel.RootLevelNodes)
            {
                TypeDefinitionInstance childInstance = viewElementPackInstance.PropertyValues[rootLevelNode.BehaviorAccessElementName];
                PopulateInstanceFromNode(rootLevelNode, childInstance, mappingContext);
            }

            return viewElementPackInstance;
        }
    }
}
