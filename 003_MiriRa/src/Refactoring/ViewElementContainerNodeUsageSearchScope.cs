/*
 * Defines a usage search scope for a view element container that narrows the search to process
 * definitions. Each InScope override answers for one kind of definition: a process is in scope
 * only when its owner's ModelType is Entity or Blank, and every other kind overridden here returns
 * false. The container passed to the constructor is stored in a readonly field.
 */
using Renravel.Common;
using MiriRa.Entity;
using MiriRa.ExternalService;
using MiriRa.Common;
using MiriRa.Localization;
using MiriRa.Process;
using MiriRa.View;
using MiriRa.WebService;

namespace MiriRa.Refactoring
{
	public class ViewElementContainerNodeUsageSearchScope : UsageSearchScope
	{   
		private readonly IViewElementContainerDefinition viewElementContainer;

		public ViewElementContainerNodeUsageSearchScope(IViewElementContainerDefinition viewElementContainer)
		{
			this.viewElementContainer = viewElementContainer;
		}

		protected override bool InScope(IProcessDefinition processDefinition)
		{
			// Owner is dereferenced without a check, so a process without an owner throws here; a
			// process owned by a model of any other type is excluded.
			return processDefinition.Owner.ModelType == ModelType.Entity || processDefinition.Owner.ModelType == ModelType.Blank;
		}

		protected override bool InScope(ILocaleDefinition localeDefinition)
		{
			// Locales, views, entities, view elements, service processes, references, packs and
			// service addresses all return false, so none of these kinds is ever in scope for this
			// search.
			return false;
		}

		protected override bool InScope(IViewDefinition viewDefinition)
		{
			return false;
		}

		protected override bool InScope(IEntityDefinition entityDefinition)
		{
			return false;
		}

        protected override bool InScope(IViewElementDefinition viewElementDefinition)
        {
	        return false;
        }

        protected override bool InScope(ISoapServiceProcessDefinition serviceProcessDefinition)
        {
	        return false;
        }

        protected override bool InScope(IGrpcServiceProcessDefinition serviceProcessDefinition)
        {
	        return false;
        }

        protected override bool InScope(IServiceReferenceDefinition serviceReferenceDefinition)
        {
	        return false;
        }

        protected override bool InScope(IRestServiceProcessDefinition restServiceProcessDefinition)
        {
	        return false;
        }

        protected override bool InScope(IExternalProcessDefinition externalProcessDefinition)
        {
	        return false;
        }

        protected override bool InScope(IExternalReferenceDefinition externalReferenceDefinition)
        {
	        return false;
        }

        protected override bool InScope(IViewElementPackDefinition viewElementPackDefinition)
        {
	        return false;
        }

        protected override bool InScope(IExternalReferenceResource externalReferenceResource)
        {
	        return false;
        }

        protected override bool InScope(IServiceAddress serviceAddress)
        {
	        return false;
        }
	}
}
