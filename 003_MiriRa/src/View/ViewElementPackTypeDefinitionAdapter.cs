/*
 * Presents a view element pack definition as a type definition that has members. The pack
 * definition is looked up by Id through ViewElementPackDefinitionService, and instances are
 * created through the base class's corresponding type definition. CreateComplexType builds the
 * type by cloning the shared generic element pack type. It then gives the clone the pack's name,
 * namespace and Id, and adds members for each root-level node of the pack's diagram model.
 */
using System;
using Renravel.Common;
using Renravel.Common.Identifiers;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.TypeDefinition;

namespace MiriRa.View
{
    public class ViewElementPackTypeDefinitionAdapter : ViewElementContainerTypeDefinitionAdapter
    {
        public override bool HasMembers => true;

        public override IModelDefinition ModelDefinition => this.ViewElementPackDefinition;

        public override TypeDefinitionClassification Classification => TypeDefinitionClassification.ViewElementPack;

        /// <summary>
        /// Not stored: every read queries the service again with this adapter's Id.
        /// </summary>
        protected virtual IViewElementPackDefinition ViewElementPackDefinition => ViewElementPackDefinitionService.Current.FindById(this.Id);
        
        public ViewElementPackTypeDefinitionAdapter(Identifier modelId, IOperatingContext operatingContext)
            : base(modelId, operatingContext)
        {
        }

        public override object Clone()
        {
            try
            {
                // The clone carries only the Id and operating context, with IsClone set; no other
                // state is copied.
                return new ViewElementPackTypeDefinitionAdapter(this.Id, this.OperatingContext) {IsClone = true};
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "cloning type [{0}]", this);

                throw;
            }
        }
        
        public override TypeDefinitionInstance CreateInstance()
        {
            try
            {
                // Creation is delegated to the corresponding type definition supplied by the base
                // class.
                return this.CorrespondingTypeDefinition.CreateInstance();
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "creating an instance of type [{0}]", this);

                throw;
            }
        }

        /// <summary>
        /// The cast requires the model definition to be a view element pack; any other model type
        /// throws InvalidCastException.
        /// </summary>
        protected override IComplexTypeDefinition CreateComplexType(IModelDefinition modelDefinition, IOperatingContext operatingContext)
        {
            // get the view element pack associated with this type
            var viewElementPackDefinition = (IViewElementPackDefinition) modelDefinition;

            // get a clone of the generic view element pack
            var complexTypeDefinition = (ComplexTypeDefinition)((ICloneable)TypeDefinitionService.Current.FindById(ViewElementDefinitionService.Current.ElementPackViewElementDefinition.Id).InnerTypeDefinition).Clone();

            // give the complex type a name and a namespace so we can find it later
            complexTypeDefinition.SetEffectiveName(modelDefinition.Name);
            // The Id set after the namespace replaces the template's Id, so the clone is
            // identified as this pack rather than the generic element pack.
            complexTypeDefinition.SetEffectiveNamespace(modelDefinition.Namespace);
            ((IChangeableIdentifierProvider)complexTypeDefinition).SetId(modelDefinition.Id);

            // Members are created for each root-level node of the pack's diagram, in the order
            // RootLevelNodes returns them.
            foreach (var viewDiagramNode in viewElementPackDefinition.ViewDiagramModel.RootLevelNodes)
            {
                this.CreateMembersForNode(viewDiagramNode, complexTypeDefinition, modelDefinition, operatingContext);
            }

            return complexTypeDefinition;
        }
    }
}
