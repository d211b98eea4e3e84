/*
 * Contract for navigating to a model definition within a given operating context.
 */
using MiriRa.BoundedContext;
using MiriRa.Common;

namespace Renravel.Infrastructure.Navigation
{
    
    public interface IModelNavigationService
    {
        void Navigate(IModelDefinition modelDefinition, IOperatingContext operatingContext);
    }
}
