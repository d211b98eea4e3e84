/*
 * Contract for work scoped to a named region: dirty-file checks, view model lookup, refresh and
 * source control status, plus maps from open editors to their models or model resources.
 */
using System.Collections.Generic;

using Renravel.Infrastructure.Composition;
using MiriRa.Common;

namespace Renravel.Infrastructure.Region
{
    public interface IRegionService
    {
        bool DirtyFilesExist(string regionName);

        TViewModel FindViewModel<TViewModel>(string regionName) where TViewModel : IViewModel;

        void Refresh(string regionName);

        IDictionary<IEditorViewModel, IModelDefinition> RetrieveOpenModels();

        IDictionary<IEditorViewModel, IModelDefinitionResource> RetrieveOpenModelResources();

        void UpdateSourceControlStatus(string regionName);
    }
}
